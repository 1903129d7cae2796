/*
 * Formats an Int32 with the binding's culture and an optional format string taken from the
 * parameter, and parses text back into an Int32.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class IntegerToStringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value == null) { return null; }

        // For example, the parameter "D3" turns 7 into "007"; a blank or non-string parameter uses
        // default formatting.
        if (parameter != null && parameter is String && !String.IsNullOrWhiteSpace(value: (String) parameter))
        {
            return ((Int32) value).ToString(format: (String) parameter, provider: language);
        }
        else { return ((Int32) value).ToString(provider: language); }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        // Text that does not parse, or a number outside the Int32 range, yields null.
        if (value != null && Int32.TryParse(s: value.ToString(), style: NumberStyles.Any, provider: language, result: out Int32 entier))
        {
            return entier;
        }
        else { return null; }
    }
}
