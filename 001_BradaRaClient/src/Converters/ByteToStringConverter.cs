using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters
{
    /// <summary>
    /// Byte to string converter
    /// </summary>
    public sealed class ByteToStringConverter : IValueConverter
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
            // A non-null value is unboxed straight to byte. A boxed int or any other type throws
            // InvalidCastException.
            if (value != null)
            {
                // The parameter is a numeric format string, e.g. "X2" turns 255 into "FF".
                // Formatting uses the current culture.
                if (parameter is string && !string.IsNullOrWhiteSpace((string)parameter))
                    return ((byte)value).ToString((string)parameter);
                else
                    return ((byte)value).ToString();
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
            // Parsing is invariant and integer-only, so "256", "-1" or "FF" fail and give null.
            if (value != null && byte.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out byte outValue))
            {
                return outValue;
            }
            return null;
        }
    }
}
