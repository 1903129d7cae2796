/*
 * Turns a SourceTypes value into display text. The Unrecognize member becomes the French word
 * "Inconnu", or null when the binding parameter is the string "empty". Every other member shows
 * its enum name, and values of other types pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BradaRa.Client.Models;

namespace BradaRa.Client.Converters;

public sealed class FileSourceTypeToStringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is SourceTypes sourceType)
        {
            if (sourceType == SourceTypes.Unrecognize)
            {
                if (parameter != null && parameter is String && (String) parameter == "empty") { return null; }
                else { return "Inconnu"; }
            }
            else { return sourceType.ToString(); }
        }
        else { return value; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }
}
