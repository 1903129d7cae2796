using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class LatitudeToDeclinaisonConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is Double d)
        {
            Int32 degrees = (Int32) d;

            Int32 minutes = (Int32) ((d - degrees) * 60);
            Int32 seconds = (Int32) (((d - degrees) * 60 - minutes) * 60);

            return $"{degrees:00}°{minutes:00}'{seconds:00}\"";
        }

        return value;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }
}
