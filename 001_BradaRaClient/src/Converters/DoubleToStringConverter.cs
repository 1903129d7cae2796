using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters
{
    /// <summary>
    /// Double to string converter
    /// </summary>
    public sealed class DoubleToStringConverter : IValueConverter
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
            // A non-null value must be a boxed double, otherwise the cast throws.
            if (value != null)
            {
                // The optional format is applied with the binding culture, e.g. 3.14159 with "F2"
                // gives "3.14".
                if (parameter is string && !string.IsNullOrWhiteSpace((string)parameter))
                    return ((double)value).ToString((string)parameter, language);
                else
                    return ((double)value).ToString(language);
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
            // Parsing depends on the culture: with NumberStyles.Any, "1,5" reads as 1.5 under
            // fr-FR but as 15 under en-US. Unparseable text gives null.
            if (value != null && double.TryParse(value.ToString(), NumberStyles.Any, language, out double outValue))
            {
                return outValue;
            }
            return null;
        }
    }
}
