// Stand-in for TA.ObjectOrientedAstronomy's BitmapConverter (not served by NuGet): turns the image of a FITS header
// data unit into a grey System.Drawing.Bitmap, the values stretched linearly from the black point (black) to the
// white point (white). The file's first row is the bitmap's top row.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace TA.ObjectOrientedAstronomy.FlexibleImageTransportSystem;

public static class BitmapConverter
{
    public static Bitmap ToWindowsBitmap(FitsHeaderDataUnit hdu, HistogramStretch histogram)
    {
        var grey = Stretch(hdu, histogram);
        var bitmap = new Bitmap(hdu.Width, hdu.Height, PixelFormat.Format24bppRgb);
        var data = bitmap.LockBits(new Rectangle(0, 0, hdu.Width, hdu.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
        var row = new byte[data.Stride];
        for (int y = 0; y < hdu.Height; y++)
        {
            for (int x = 0; x < hdu.Width; x++)
                row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = grey[y * hdu.Width + x];
            Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
        }
        bitmap.UnlockBits(data);
        return bitmap;
    }

    /// <summary>
    /// Niveaux de gris 0-255 : étirement linéaire entre le point noir et le point blanc
    /// </summary>
    private static byte[] Stretch(FitsHeaderDataUnit hdu, HistogramStretch histogram)
    {
        var grey = new byte[hdu.Pixels.Length];
        var range = histogram.WhitePoint - histogram.BlackPoint;
        for (int i = 0; i < grey.Length; i++)
            grey[i] = (byte)Math.Round(Math.Clamp((hdu.Pixels[i] - histogram.BlackPoint) / range * 255, 0, 255));
        return grey;
    }
}
