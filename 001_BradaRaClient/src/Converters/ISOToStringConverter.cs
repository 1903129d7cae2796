/*
 * Shows an Int64 ISO setting as its number, or as "Auto" for zero and negatives; other value types
 * pass through.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class ISOToStringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is Int64 iso)
        {
            // Any value below 1, for example 0 or -1, reads as "Auto".
            if (iso < 1) { return "Auto"; }

            return iso.ToString();
        }

        return value;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }
}
