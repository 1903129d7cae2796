/*
 * Colours items by SyncStatus: New is white, Delete red and Update orange, while other members
 * pass through unchanged. ConvertBack maps those three brushes back to their statuses.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using BradaRa.Client.Models;

namespace BradaRa.Client.Converters;

public sealed class SyncStatusToBrushConverter : IValueConverter
{
    /// <summary>
    /// These static instances are shared by all bindings, and they are what ConvertBack compares
    /// against.
    /// </summary>
    private static readonly SolidColorBrush COLOR_NEW = new SolidColorBrush(color: Colors.White);
    private static readonly SolidColorBrush COLOR_DELETE = new SolidColorBrush(color: Colors.Red);
    private static readonly SolidColorBrush COLOR_UPDATE = new SolidColorBrush(color: Colors.Orange);

    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is SyncStatus)
        {
            return(SyncStatus) value switch
            {
                SyncStatus.New    => COLOR_NEW,
                SyncStatus.Delete => COLOR_DELETE,
                SyncStatus.Update => COLOR_UPDATE,
                _                 => value
            };
        }
        else { return value; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is SolidColorBrush)
        {
            // SolidColorBrush has no == overload, so this is a reference test. Only these exact
            // instances map back, and a new brush of the same colour is returned unchanged.
            if ((SolidColorBrush) value == COLOR_NEW) { return SyncStatus.New; }
            if ((SolidColorBrush) value == COLOR_DELETE) { return SyncStatus.Delete; }
            if ((SolidColorBrush) value == COLOR_UPDATE) { return SyncStatus.Update; }
        }

        return value;
    }
}
