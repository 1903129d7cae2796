/*
 * Reports whether a value is present. Non-null objects give true, strings count only when they
 * hold non-whitespace text, and the parameter "invert" flips the answer; conversion back is
 * refused.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class NullToBooleanConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        Boolean result = value != null;

        // For example, " " gives false, and with "invert" it gives true.
        if (value is String) { result = !String.IsNullOrWhiteSpace(value: (String) value); }

        if (parameter is String && !String.IsNullOrWhiteSpace(value: (String) parameter) && parameter.ToString().ToLower() == "invert") { result = !result; }

        if (result) { return true; }
        else { return false; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotSupportedException(message: "Can't convert back to original collection from a boolean. Use OneWay binding instead.");
    }
}
