/*
 * Formats a Double of degrees as signed degrees, minutes and seconds; other values pass through.
 */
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
            Int32 degrees = (Int32) Math.Abs(d);

            // Each part is truncated, not rounded. For example, -12.5 gives 12 degrees, 0.5×60 =
            // 30 minutes and 0 seconds, shown as -12°30'00"; the sign is added once in front.
            Int32 minutes = (Int32) ((Math.Abs(d) - degrees) * 60);
            Int32 seconds = (Int32) (((Math.Abs(d) - degrees) * 60 - minutes) * 60);

            return $"{(d < 0 ? "-" : String.Empty)}{degrees:00}°{minutes:00}'{seconds:00}\"";
        }

        return value;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }
}
