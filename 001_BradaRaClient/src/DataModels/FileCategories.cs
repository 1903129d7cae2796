namespace BradaRa.Client.DataModels;

/// <summary>
/// Catégorie d'un fichier de la source (répertoire, import, export de travail).
/// </summary>
public enum FileCategories
{
    Bias,
    Dark,
    Flat,
    Light,
    Mosaic,
    Video,
    /// <summary>
    /// Global files belong to an equipment, not to a night.
    /// </summary>
    GlobalBias,
    GlobalDark,
    Result,
    Stacked,
}
