using System;
using System.Windows.Data;

namespace BradaRa.Client.Converters
{
    /// <summary>
    /// Date to string converter
    /// </summary>
    public sealed class DateToStringConverter : IValueConverter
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
            // A non-null value must be a boxed DateTime, otherwise the cast throws.
            if (value != null)
            {
                // The parameter is a date format, e.g. "yyyy-MM-dd". Both branches format with the
                // current culture, not the binding culture.
                if (parameter is string && !string.IsNullOrWhiteSpace((string)parameter))
                    return ((DateTime)value).ToString((string)parameter);
                else
                    return ((DateTime)value).ToString();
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
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value != null)
            {
                // DateTime.Parse uses the current culture and throws FormatException on text it
                // cannot read.
                return DateTime.Parse(value.ToString());
            }
            return null;
        }
    }
}
