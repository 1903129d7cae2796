// Stand-in for TA.ObjectOrientedAstronomy's FitsHeaderDataUnit (not served by NuGet): the primary header and data unit
// of a FITS file as FitsReader reads it: the image's size and its physical pixel values (BZERO + BSCALE * stored value).
namespace TA.ObjectOrientedAstronomy.FlexibleImageTransportSystem;

public class FitsHeaderDataUnit
{
    internal int Width { get; }

    internal int Height { get; }

    /// <summary>
    /// Valeurs physiques, ligne par ligne dans l'ordre du fichier (NAXIS1 varie le plus vite)
    /// </summary>
    internal double[] Pixels { get; }

    internal FitsHeaderDataUnit(int width, int height, double[] pixels)
    {
        Width = width;
        Height = height;
        Pixels = pixels;
    }
}
