namespace BradaRa.Client.DataModels;

/// <summary>
/// Nature d'un fichier d'après son extension (voir <see cref="Extensions.GetMediaType"/>).
/// </summary>
public enum MediaType
{
    Unknow,
    Image,
    FIT,
    Video,
    Pixinsight,
}
