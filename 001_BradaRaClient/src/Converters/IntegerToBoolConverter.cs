/*
 * Maps an Int32 to true when it is positive; zero, negatives, null and other types give false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class IntegerToBoolConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value != null && value is Int32 && (Int32) value > 0)
        {
            return true;
        }

        return false;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        // True comes back as 1 and anything else as 0, so an original count such as 5 is not
        // restored.
        if (value != null && value is Boolean && (Boolean) value)
        {
            return 1;
        }

        return 0;
    }
}
