namespace BradaRa.Client.DataModels;

/// <summary>
/// Action de sélection sur une liste de fichiers (voir <see cref="Extensions.ComputeMode"/>).
/// </summary>
public enum SelectionModes
{
    None,
    All,
    Invert,
}
