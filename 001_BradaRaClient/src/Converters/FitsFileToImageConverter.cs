/*
 * Turns a bound file path into a displayable image when its media type is FIT. The primary header
 * data unit is read, stretched linearly between fixed black and white points into a Windows
 * bitmap, and re-encoded as JPEG in memory for a BitmapImage. Any other value gives null, and
 * ConvertBack hands the value back unchanged.
 */
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using TA.ObjectOrientedAstronomy.FlexibleImageTransportSystem;

namespace BradaRa.Client.Converters;

/// <summary>
/// Image d'un fichier FITS (light, mosaïque) lue et étirée comme dans FitsCheckerPopupViewModel
/// </summary>
public sealed class FitsFileToImageConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is String path && path.GetMediaType() == MediaType.FIT) { return ImageFromFits(path: path); }

        return null;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        return value;
    }

    private static ImageSource ImageFromFits(String path)
    {
        try
        {
            FitsHeaderDataUnit primaryHdu;
            using (var stream = File.OpenRead(path))
            {
                // The asynchronous read is awaited synchronously because Convert must return its
                // result directly, and the file stream is closed as soon as the unit has been
                // read.
                primaryHdu = new FitsReader(stream).ReadPrimaryHeaderDataUnit().GetAwaiter().GetResult();
            }

            var histogram = new HistogramStretch { StretchMethod = HistogramShape.Linear, WhitePoint = 32000, BlackPoint = 6000 };
            using (var bmp = BitmapConverter.ToWindowsBitmap(primaryHdu, histogram))
            {
                var memory = new MemoryStream();
                bmp.Save(memory, ImageFormat.Jpeg);
                var image = new BitmapImage();
                image.BeginInit();
                // Save leaves the stream position at its end, so it is rewound for BitmapImage to
                // read the JPEG from the first byte.
                memory.Seek(0, SeekOrigin.Begin);
                image.StreamSource = memory;
                image.EndInit();

                return image;
            }
        }
        catch (Exception ex)
        {
            // On any read or conversion failure, the error is logged with a message box and the
            // binding receives null, which shows no image.
            ex.Log(showMessagebox: true);

            return null;
        }
    }
}
