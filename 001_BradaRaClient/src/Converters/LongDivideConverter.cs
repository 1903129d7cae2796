/*
 * Divides an Int64 by an integer given as the string parameter, and multiplies by it on the way
 * back. A zero divisor gives 0 both ways, and other inputs pass through.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class LongDivideConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value != null && parameter != null && value is Int64 && parameter is String && !String.IsNullOrWhiteSpace(value: (String) parameter))
        {
            Int64 entier = (Int64) value;

            // A non-numeric parameter makes Int64.Parse throw a FormatException.
            Int64 coef = Int64.Parse(s: (String) parameter);

            if (coef == 0) { return 0; }

            // Integer division truncates: 1999 with the parameter "1000" shows as 1, and
            // ConvertBack turns 1 into 1000, so the remainder is lost.
            return entier / coef;
        }
        else { return value; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value != null && parameter != null && value is Int64 && parameter is String && !String.IsNullOrWhiteSpace(value: (String) parameter))
        {
            Int64 entier = (Int64) value;

            Int64 coef = Int64.Parse(s: (String) parameter);

            if (coef == 0) { return 0; }

            return entier * coef;
        }
        else { return value; }
    }
}
