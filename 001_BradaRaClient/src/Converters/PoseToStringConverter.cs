/*
 * Shows an Int64 count as milliseconds below 1000 and as seconds otherwise; other values pass
 * through both ways.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class PoseToStringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value != null && value is Int64)
        {
            Int64 pose = (Int64) value;

            if (pose < 1000) { return $"{pose} ms"; }

            // 1500 becomes "1.5 s", with the decimal separator following the current culture; 999
            // stays "999 ms".
            return $"{pose / 1000.0} s";
        }

        return value;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        return value;
    }
}
