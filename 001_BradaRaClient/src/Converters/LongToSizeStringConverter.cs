/*
 * Renders an Int64 byte count in decimal steps of 1000 with the units o, Ko, Mo and Go; non-Int64
 * values show "--".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class LongToSizeStringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value != null && value is Int64)
        {
            Int64 size = (Int64) value;

            if (size < 1000) { return size.ToString() + " o"; }
            // One decimal is shown using the current culture: 1500 becomes "1.5 Ko" or "1,5 Ko"
            // depending on the decimal separator, while 999 stays "999 o".
            if (size < 1000000) { return(size / 1000.0).ToString(format: "0.0") + " Ko"; }
            if (size < 1000000000) { return(size / 1000000.0).ToString(format: "0.0") + " Mo"; }

            return(size / 1000000000.0).ToString(format: "0.0") + " Go";
        }

        return "--";
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        return value;
    }
}
