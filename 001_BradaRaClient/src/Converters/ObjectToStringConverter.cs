/*
 * Shows any value through its ToString and leaves null as null; ConvertBack returns the text
 * unchanged rather than the original object.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class ObjectToStringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value == null) { return null; }

        return value.ToString();
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        return value;
    }
}
