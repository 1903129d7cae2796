/*
 * Formats a Double of degrees as a right ascension in hours, minutes and seconds; other values
 * pass through.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class LongitudeToRightAscensionConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is Double d)
        {
            // Fifteen degrees make one hour, and each part is truncated: 202.5 gives 13.5 hours,
            // shown as 13h30m00s.
            Double totalHours = d / 15.0;

            Int32 heures = (Int32) totalHours;

            Int32 minutes = (Int32) ((totalHours - heures) * 60);
            Int32 seconds = (Int32) (((totalHours - heures) * 60 - minutes) * 60);

            return $"{heures:00}h{minutes:00}m{seconds:00}s";
        }

        return value;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }
}
