namespace BradaRa.Client.DataModels.Imports;

/// <summary>
/// Origine d'un lot de fichiers importés.
/// </summary>
public enum ImportSourceTypes
{
    Global,
    ASIAir,
    Seestar,
    Custom,
}
