/*
 * Loads the image a Uri points to into a BitmapImage that is read in full at load time. Load
 * errors are reported and give null, and non-Uri values pass through both ways.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.Converters;

public sealed class ImageUriNoLockLoadConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is Uri uri) { return BitmapFromUri(source: uri); }

        return value;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        return value;
    }

    private static ImageSource BitmapFromUri(Uri source)
    {
        try
        {
            BitmapImage image = new BitmapImage();

            image.BeginInit();
            image.UriSource = source;
            // OnLoad reads the whole image during EndInit, so the source is not held open after
            // conversion; properties must be set between BeginInit and EndInit.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();

            return image;
        }
        catch (Exception ex)
        {
            ex.Log(showMessagebox: true);

            return null;
        }
    }
}
