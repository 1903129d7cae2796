using System;
using System.Windows;
using System.Windows.Data;

namespace BradaRa.Client.Converters
{
    /// <summary>
    /// Boolean to visibility converter
    /// </summary>
    public sealed class BoolToVisibilityConverter : IValueConverter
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
            if (value is bool)
            {
                bool isVisible = (bool)value;
                if (parameter is string && !string.IsNullOrWhiteSpace((string)parameter))
                {
                    // "invert" is matched in any letter case. Any other parameter text is ignored.
                    if (((string)parameter).ToLower() == "invert")
                    {
                        isVisible = !isVisible;
                    }
                }
                // False maps to Collapsed, never Hidden, so the element also gives up its layout
                // space.
                return isVisible ? Visibility.Visible : Visibility.Collapsed;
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
            // Hidden and Collapsed both read back as false before inversion is applied.
            if (value is Visibility)
            {
                bool isVisible = false;

                if ((Visibility)value == Visibility.Visible)
                {
                    isVisible = true;
                }

                if (parameter is string && !string.IsNullOrWhiteSpace((string)parameter))
                {
                    if (((string)parameter).ToLower() == "invert")
                    {
                        isVisible = !isVisible;
                    }
                }

                return isVisible;
            }
            return value;
        }
    }
}
