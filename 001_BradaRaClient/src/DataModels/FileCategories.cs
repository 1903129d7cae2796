namespace BradaRa.Client.DataModels;

/// <summary>
/// Catégorie d'un fichier de la source (répertoire, import, export de travail).
/// Bias vaut 0 : ImportFilesEditPopupViewModel teste <c>Category == 0</c> pour les biais.
/// </summary>
public enum FileCategories
{
    Bias,
    Dark,
    Flat,
    Light,
    Mosaic,
    Video,
    GlobalBias,
    GlobalDark,
    Result,
    Stacked,
}
