/*
 * Maps a font weight name such as "Bold" to the matching FontWeights value; other strings and
 * non-string values pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class StringToFontWeightConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        if (value is String)
        {
            // Names match exactly and case-sensitively, so "bold" is returned as the string
            // "bold". Because the arms mix FontWeight and Object, the result is boxed as Object.
            return(String) value switch
            {
                "Black"      => FontWeights.Black,
                "Bold"       => FontWeights.Bold,
                "ExtraBlack" => FontWeights.ExtraBlack,
                "ExtraBold"  => FontWeights.ExtraBold,
                "ExtraLight" => FontWeights.ExtraLight,
                "Light"      => FontWeights.Light,
                "Medium"     => FontWeights.Medium,
                "Normal"     => FontWeights.Normal,
                "SemiBold"   => FontWeights.SemiBold,
                "Thin"       => FontWeights.Thin,
                _            => value
            };
        }
        else { return value; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }
}
