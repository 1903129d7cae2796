/*
 * Formats a count with one of two composite format strings set on the converter, where {0}
 * receives the value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class PluralConverter : IValueConverter
{
    public String SingularFormat { get; set; }
    public String PluralFormat   { get; set; }

    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        // Only counts above 1 are plural: 2 uses PluralFormat, while 1, 0, negatives and null
        // (which Convert.ToInt32 turns into 0) use SingularFormat.
        if (System.Convert.ToInt32(value: value) > 1) return String.Format(provider: culture, format: PluralFormat, arg0: value);

        return String.Format(provider: culture, format: SingularFormat, arg0: value);
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) { throw new NotImplementedException(); }
}
