/*
 * Binding converter that strips the folder and extension from string values, so "C:\data\m31.fits"
 * gives "m31". Other values, and every ConvertBack input, come back unchanged.
 */
using System;
using System.Windows.Data;
using System.IO;

namespace BradaRa.Client.Converters
{
    public sealed class FileNameToNoExtensionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value != null && value is string str)
            {
                return Path.GetFileNameWithoutExtension(str);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return value;
        }
    }
}
