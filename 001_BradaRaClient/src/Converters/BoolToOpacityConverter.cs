using System;
using System.Windows.Data;

namespace BradaRa.Client.Converters
{
    /// <summary>
    /// Boolean to opacity converter
    /// </summary>
    public sealed class BoolToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// Convert value
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="targetType">The target type</param>
        /// <param name="parameter">The parameter (if any)</param>
        /// <param name="language">The language</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value is bool)
            {
                // Default opacity for false, used when no parameter is given or when it fails to
                // parse.
                double opacity = 0.5;
                bool isOpaque = (bool)value;
                if (parameter is string && !string.IsNullOrWhiteSpace((string)parameter))
                {
                    // The parameter is parsed with the invariant culture, so "0.3" works under any
                    // UI language. A failed TryParse zeroes the out value, so 0.5 is restored. The
                    // value is not clamped: a parameter of "2" returns 2.
                    if (!double.TryParse((string)parameter, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out opacity))
                        opacity = 0.5;
                }

                if (!isOpaque)
                    return opacity;
            }
            // True and non-boolean values both end here and give full opacity, returned as the int
            // 1.
            return 1;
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
            throw new NotSupportedException();
        }
    }
}
