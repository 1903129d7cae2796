/*
 * Shows an element for each recognised source type and collapses it for SourceTypes.Unrecognize.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BradaRa.Client.Models;

namespace BradaRa.Client.Converters;

public sealed class FileSourceTypeToVisibilityConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is SourceTypes type) { return type == SourceTypes.Unrecognize ? Visibility.Collapsed : Visibility.Visible; }

        // Values that are not SourceTypes, null included, fall through to Visible, so only
        // Unrecognize hides the element.
        return Visibility.Visible;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }
}
