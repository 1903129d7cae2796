/*
 * Maps a bound value to Visible when it holds at least one item and to Collapsed otherwise, and
 * the string parameter "invert" (in any letter case) swaps the result. Null and non-enumerable
 * values count as empty, so they give Collapsed, or Visible when inverted.
 */
using System;
using System.Windows;
using System.Collections;
using System.Windows.Data;
using System.Linq;

namespace BradaRa.Client.Converters
{
    public sealed class EmptyEnumerableToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            bool hasItems = false;

            // Lists are checked first so their Count is read without enumerating them.
            if (value is IList list)
            {
                hasItems = list.Count > 0;
            }
            else if (value is Array array)
            {
                hasItems = array.Length > 0;
            }
            else if (value is IEnumerable enumerable)
            {
                // Any stops at the first element, so at most one item is enumerated; a string also
                // lands here, so "" counts as empty.
                hasItems = enumerable.Cast<object>().Any();
            }

            if (parameter is string && !string.IsNullOrWhiteSpace((string)parameter))
            {
                if (((string)parameter).ToLower() == "invert")
                {
                    hasItems = !hasItems;
                }
            }

            return hasItems ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotSupportedException("Can't convert back to original collection from a boolean. Use OneWay binding instead.");
        }
    }
}
