/*
 * Shows an element when an Int64 is positive and collapses it otherwise; the parameter "invert",
 * in any letter case, swaps the result.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class LongToVisibilityConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value != null && value is Int64)
        {
            Boolean result = (Int64) value > 0;

            // Null or non-Int64 input skips this branch and stays Collapsed even with "invert".
            if (parameter is String && !String.IsNullOrWhiteSpace(value: (String) parameter) && parameter.ToString().ToLower() == "invert") { result = !result; }

            if (result) { return Visibility.Visible; }
            else { return Visibility.Collapsed; }
        }
        else { return Visibility.Collapsed; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        // Returns boxed Int64 values, 1 for Visible and 0 otherwise, the same type that Convert
        // accepts.
        if (value != null && value is Visibility && (Visibility) value == Visibility.Visible) { return 1L; }
        else { return 0L; }
    }
}
