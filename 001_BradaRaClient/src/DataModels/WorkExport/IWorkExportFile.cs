namespace BradaRa.Client.DataModels.WorkExport;

/// <summary>
/// Fichier de la source proposé à l'export de travail : File est son nom, FileName son chemin complet.
/// </summary>
public interface IWorkExportFile : IDisposable
{
    string File { get; }

    string FileName { get; }

    bool IsSelected { get; set; }
}
