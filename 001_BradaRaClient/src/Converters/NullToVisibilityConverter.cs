/*
 * Shows an element when a value is present and collapses it otherwise. Whitespace-only strings
 * count as absent, and the parameter "invert", in any letter case, swaps the result; conversion
 * back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class NullToVisibilityConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        Boolean result = value != null;

        // A boxed nullable arrives either as null or as its underlying value, so the Double? and
        // Int32? checks give true for any Double or Int32.
        if (value is String) { result = !String.IsNullOrWhiteSpace(value: (String) value); }
        else if (value is Double?) { result = ((Double?) value).HasValue; }
        else if (value is Int32?) { result = ((Int32?) value).HasValue; }

        if (parameter is String && !String.IsNullOrWhiteSpace(value: (String) parameter) && parameter.ToString().ToLower() == "invert") { result = !result; }

        if (result) { return Visibility.Visible; }
        else { return Visibility.Collapsed; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotSupportedException(message: "Can't convert back to original collection from a boolean. Use OneWay binding instead.");
    }
}
