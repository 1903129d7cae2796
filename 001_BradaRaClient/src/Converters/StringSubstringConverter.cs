/*
 * Cuts a substring from text using the parameter "start" or "start,length", clamping the start to
 * the text's length. Blank text is returned as it is, and the parameter must be a string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class StringSubstringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter,
                          CultureInfo                     language)
    {
        String text = value as String;

        if (String.IsNullOrWhiteSpace(value: text)) { return text; }

        String[] parameterparts = ((String) parameter).Split(',');

        if ((parameterparts == null) || (parameterparts.Length == 0)) { return text; }

        if (parameterparts.Length == 1)
        {
            Int32 startindex = Int32.Parse(s: parameterparts[0]);

            // A start past the end gives an empty string: "abc" with "5" yields "".
            return text.Substring(startIndex: Math.Min(startindex, text.Length));
        }
        else if (parameterparts.Length >= 2)
        {
            Int32 start  = Math.Min(Int32.Parse(s: parameterparts[0]), text.Length);
            Int32 length = Int32.Parse(s: parameterparts[1]);

            // A negative length counts from the text's length. For example, "abcdef" with "1,-2"
            // takes Min(6-2, 6-1) = 4 characters from index 1, giving "bcde"; a positive length is
            // capped at the characters left.
            return length >= 0 ? text.Substring(startIndex: start, length: Math.Min(length, text.Length - start))
                       : text.Substring(startIndex: start, length: Math.Max(0, Math.Min(text.Length + length, text.Length - start)));
        }
        else { return text; }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter,
                              CultureInfo                     language)
    {
        return value;
    }
}
