/*
 * Formats a Single for display with the binding's culture and an optional format string taken from
 * the parameter, and parses text back into a Single.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class FloatToStringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value == null) { return null; }

        // A blank or non-string parameter falls back to default formatting; the cast below expects
        // the value to be a boxed Single.
        if (parameter != null && parameter is String && !String.IsNullOrWhiteSpace(value: (String) parameter))
        {
            return ((Single) value).ToString(format: (String) parameter, provider: language);
        }
        else { return ((Single) value).ToString(provider: language); }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        // NumberStyles.Any accepts signs, grouping separators and currency symbols; text that does
        // not parse yields null.
        if (value != null && Single.TryParse(s: value.ToString(), style: NumberStyles.Any, provider: language, result: out Single parsed))
        {
            return parsed;
        }
        else { return null; }
    }
}
