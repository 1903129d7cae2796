namespace BradaRa.Client.Models;

/// <summary>
/// Type d'un fichier d'acquisition lu par <see cref="AstroFile"/>.
/// </summary>
public enum SourceTypes
{
    Unknow,
    Unrecognize,
    Light,
    Flat,
    Dark,
    Bias,
    Video,
}
