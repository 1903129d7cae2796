/*
 * Lists the anomaly kinds a diagnostic can report: empty or invalid database content, files
 * expected for a category but missing, and files present on disk but not referenced, for the same
 * categories.
 */
namespace BradaRa.Client.DataModels;

/// <summary>
/// Type d'anomalie relevée par le diagnostic (AssistanceViewModel, DiagnosticItemDataModel).
/// </summary>
public enum ReportType
{
    DBTargetEmpty,
    DBNightEmpty,
    DBResultInvalid,
    FileMisssingBias,
    FileMisssingDark,
    FileMisssingFlat,
    FileMisssingLight,
    FileMisssingMosaic,
    FileMisssingGlobalBias,
    FileMisssingGlobalDark,
    FileMisssingResult,
    FileNotReferenced,
    FileNotReferencedBias,
    FileNotReferencedDark,
    FileNotReferencedFlat,
    FileNotReferencedLight,
    FileNotReferencedMosaic,
    FileNotReferencedGlobalBias,
    FileNotReferencedGlobalDark,
    FileNotReferencedResult,
}
