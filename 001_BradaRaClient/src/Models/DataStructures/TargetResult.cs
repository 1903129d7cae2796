namespace BradaRa.Client.Models.DataStructures;

/// <summary>
/// Cible lue dans un nom de fichier (voir <see cref="DataModels.Extensions.GetTarget"/>).
/// </summary>
public sealed class TargetResult
{
    public bool IsMosaic { get; set; }

    public bool IsSub { get; set; }

    public long MosaicX { get; set; }

    public long MosaicY { get; set; }

    public string Name { get; set; }
}
