/*
 * Shows a SyncStatus as a French label ("Nouveau", "Suppression" or "Mise à jour"), and
 * ConvertBack maps those exact strings back to New, Delete and Update. Other members, other
 * strings and other types pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BradaRa.Client.Models;

namespace BradaRa.Client.Converters;

public sealed class SyncStatusToStringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is SyncStatus)
        {
            return(SyncStatus) value switch
            {
                SyncStatus.New    => "Nouveau",
                SyncStatus.Delete => "Suppression",
                SyncStatus.Update => "Mise à jour",
                _                 => value
            };
        }
        else { return value; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is String)
        {
            // Matching is exact, so "nouveau", or a label with extra spaces, comes back as the
            // same string.
            return(String) value switch
            {
                "Nouveau"       => SyncStatus.New,
                "Suppression"   => SyncStatus.Delete,
                "Mise à jour"   => SyncStatus.Update,
                _ => value
            };
        }
        else { return value; }
    }
}
