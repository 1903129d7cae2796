using System;
using System.Windows.Data;

namespace BradaRa.Client.Converters
{
    /// <summary>
    /// "Oui/Non" converter
    /// </summary>
    public sealed class BoolToLabelConverter : IValueConverter
    {
        /// <summary>
        /// Convert value
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="targetType">The target type</param>
        /// <param name="parameter">The parameter</param>
        /// <param name="language">The language</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            // Any value that is not a boolean, including null, is passed through unchanged.
            if (value is Boolean)
            {
                if (!(bool)value)
                    return "Non";
                else
                    return "Oui";
            }
            return value;
        }

        /// <summary>
        /// Convert back value
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="targetType">The target type</param>
        /// <param name="parameter">The parameter</param>
        /// <param name="language">The language</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value is String)
            {
                // Only the exact, case-sensitive string "Oui" gives true. Every other string gives
                // false, including "oui" and the empty string.
                return ((string)value == "Oui") ? true : false;
            }
            return value;
        }
    }
}
