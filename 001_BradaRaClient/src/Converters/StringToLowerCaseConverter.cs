/*
 * Lower-cases the ToString text of any non-null value with the current culture; null stays null,
 * and ConvertBack returns the text unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class StringToLowerCaseConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value != null) { return value.ToString().ToLower(); }
        else { return value; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        return value;
    }
}
