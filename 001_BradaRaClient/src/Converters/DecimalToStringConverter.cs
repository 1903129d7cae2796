using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters
{
    /// <summary>
    /// Decimal to string converter
    /// </summary>
    public sealed class DecimalToStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert value
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="targetType">The target type</param>
        /// <param name="parameter">The parameter</param>
        /// <param name="language">The language</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            // A non-null value must be a boxed decimal, otherwise the cast throws.
            if (value != null)
            {
                // Formats with the binding culture, e.g. 1234.5 with "N2" gives "1,234.50" under
                // en-US.
                if (parameter != null
                    && parameter is string format
                    && !string.IsNullOrWhiteSpace(format)
                )
                    return ((decimal)value).ToString(format, language);
                else
                    return ((decimal)value).ToString(language);
            }
            return null;
        }

        /// <summary>
        /// Convert back value
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="targetType">The target type</param>
        /// <param name="parameter">The parameter</param>
        /// <param name="language">The language</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            // NumberStyles.Any accepts currency symbols, group separators, parentheses and
            // exponents in the binding culture. Unparseable text gives null.
            if (value != null && decimal.TryParse(value.ToString(), NumberStyles.Any, language, out decimal outValue))
            {
                return outValue;
            }
            return null;
        }
    }
}
