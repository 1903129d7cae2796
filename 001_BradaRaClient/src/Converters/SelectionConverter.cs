/*
 * Picks a brush from a Boolean: true gives the selection colour and false the normal colour, while
 * values that are not Boolean pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BradaRa.Client.Converters;

public sealed class SelectionConverter : IValueConverter
{
    /// <summary>
    /// Both brushes are static, so every binding that uses this converter shares the same two
    /// instances.
    /// </summary>
    private static readonly SolidColorBrush COLOR_NORMAL = new SolidColorBrush(color: Color.FromRgb(r: 56, g: 54, b: 65));
    private static readonly SolidColorBrush COLOR_SELECTION = new SolidColorBrush(color: Color.FromRgb(r: 194, g: 93, b: 99));

    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is Boolean)
        {
            if ((Boolean) value) { return COLOR_SELECTION; }
            else { return COLOR_NORMAL; }
        }
        else { return value; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }
}
