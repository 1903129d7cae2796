namespace BradaRa.Client;

/// <summary>
/// Valeurs fixes partagées par les écrans.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Image affichée pour une cible qui n'en a pas.
    /// </summary>
    public static readonly Uri IMAGE_DEFAULT = new Uri("pack://application:,,,/Assets/Images/ImageDefault.png", UriKind.Absolute);

    /// <summary>
    /// Répertoires (sous Datas) du média général : images des catalogues et des cibles Messier.
    /// </summary>
    public static readonly string[] MEDIAS_DIRS_GENERAL = { "Catalogs", "Messier" };

    /// <summary>
    /// Répertoire (sous Datas) des cartes du ciel GAG, un sous-répertoire par magnitude maximale.
    /// </summary>
    public const string MEDIAS_DIR_MAPS = "Maps";

    /// <summary>
    /// Répertoire (sous Datas) du média Caldwell.
    /// </summary>
    public const string MEDIAS_DIR_CALDWELL = "Caldwell";

    /// <summary>
    /// Répertoire (sous Datas) du média IC.
    /// </summary>
    public const string MEDIAS_DIR_IC = "IC";

    /// <summary>
    /// Répertoire (sous Datas) du média NGC.
    /// </summary>
    public const string MEDIAS_DIR_NGC = "NGC";

    /// <summary>
    /// Répertoire (sous Datas) du média SH2.
    /// </summary>
    public const string MEDIAS_DIR_SH2 = "SH2";
}
