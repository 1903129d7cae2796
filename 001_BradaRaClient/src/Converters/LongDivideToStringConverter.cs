/*
 * Divides an Int64 by a divisor from the parameter and renders the quotient as text, with an
 * optional format after a semicolon, as in "1000;N0". ConvertBack removes dots from the text,
 * parses it with the invariant culture and multiplies by the same divisor. Non-Int64 input gives
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class LongDivideToStringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value != null && parameter != null && value is Int64 && parameter is String && !String.IsNullOrWhiteSpace(value: (String) parameter))
        {
            String[] values = ((String) parameter).Split(';');

            Int64 entier = (Int64) value;

            Int64 coef = Int64.Parse(s: values[0]);

            if (coef == 0) { return "0"; }

            Int64 result = entier / coef;

            // For example, 1234567 with "1000;N0" gives 1234, formatted by the current culture,
            // such as "1,234".
            if (values.Length > 1) { return result.ToString(format: values[1]); }
            else { return result.ToString(); }
        }
        else { return null; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value != null)
        {
            String[] values = ((String) parameter).Split(';');

            Int64 coef = Int64.Parse(s: values[0]);

            if (coef == 0) { return 0; }

            // Dots are stripped before parsing, so "1.234" becomes 1234 and returns 1234000 with
            // divisor 1000; text that does not parse gives null.
            if (Int64.TryParse(s: value.ToString().Replace(oldValue: ".", newValue: ""), style: NumberStyles.Any, provider: CultureInfo.InvariantCulture, result: out Int64 entier))
            {
                return entier * coef;
            }
        }

        return null;
    }
}
