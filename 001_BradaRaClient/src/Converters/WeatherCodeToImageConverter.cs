/*
 * Maps an Int32 weather code to a pack URI of an icon under Assets/Weather in the application's
 * resources. The 28 listed codes map in ascending order to State01 through State28, and unlisted
 * codes fall back to State01. The result is a Uri rather than a loaded image;
 * ImageUriNoLockLoadConverter shows how such a Uri becomes a BitmapImage.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class WeatherCodeToImageConverter : IValueConverter
{
    /// <summary>
    /// The URIs are built once, when the class is first used, and each conversion returns one of
    /// these shared instances. A pack URI naming a missing file fails only when something loads it.
    /// State01 serves code 0 and also every unlisted code.
    /// </summary>
    private static readonly Uri ICON_STATE01 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State01.png");
    private static readonly Uri ICON_STATE02 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State02.png");
    private static readonly Uri ICON_STATE03 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State03.png");
    private static readonly Uri ICON_STATE04 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State04.png");
    /// <summary>
    /// State05 goes with code 45, the first code after the run 0 to 3, which
    /// WeatherCodeToStringConverter labels "Brouillard".
    /// </summary>
    private static readonly Uri ICON_STATE05 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State05.png");
    private static readonly Uri ICON_STATE06 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State06.png");
    private static readonly Uri ICON_STATE07 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State07.png");
    private static readonly Uri ICON_STATE08 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State08.png");
    private static readonly Uri ICON_STATE09 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State09.png");
    private static readonly Uri ICON_STATE10 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State10.png");
    private static readonly Uri ICON_STATE11 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State11.png");
    private static readonly Uri ICON_STATE12 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State12.png");
    private static readonly Uri ICON_STATE13 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State13.png");
    private static readonly Uri ICON_STATE14 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State14.png");
    private static readonly Uri ICON_STATE15 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State15.png");
    private static readonly Uri ICON_STATE16 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State16.png");
    private static readonly Uri ICON_STATE17 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State17.png");
    private static readonly Uri ICON_STATE18 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State18.png");
    private static readonly Uri ICON_STATE19 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State19.png");
    private static readonly Uri ICON_STATE20 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State20.png");
    private static readonly Uri ICON_STATE21 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State21.png");
    private static readonly Uri ICON_STATE22 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State22.png");
    private static readonly Uri ICON_STATE23 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State23.png");
    private static readonly Uri ICON_STATE24 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State24.png");
    private static readonly Uri ICON_STATE25 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State25.png");
    private static readonly Uri ICON_STATE26 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State26.png");
    private static readonly Uri ICON_STATE27 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State27.png");
    private static readonly Uri ICON_STATE28 = new Uri(uriString: "pack://application:,,,/Assets/Weather/State28.png");

    /// <summary>
    /// Unlisted codes such as 4 or 100 hit the default arm and show State01, the same icon as code
    /// 0, whereas the text converter labels them "Inconnue".
    /// </summary>
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        // Both a boxed Int32 and a boxed non-null Int32? match this test, because a nullable is
        // boxed as its underlying value.
        if (value is Int32?)
        {
            Int32? weatherCode = (Int32?) value;
            if (weatherCode == null) { return value; }

            // The codes are not consecutive, so the icon number is not derived from the code: 3
            // gives State04, 45 gives State05, 61 gives State12 and 99 gives State28. The same
            // code set appears in WeatherCodeToStringConverter, so a new code needs an arm in both
            // switches to keep icons and labels aligned.
            return weatherCode.Value switch
            {
                0  => ICON_STATE01,
                1  => ICON_STATE02,
                2  => ICON_STATE03,
                3  => ICON_STATE04,
                45 => ICON_STATE05,
                48 => ICON_STATE06,
                51 => ICON_STATE07,
                53 => ICON_STATE08,
                55 => ICON_STATE09,
                56 => ICON_STATE10,
                57 => ICON_STATE11,
                61 => ICON_STATE12,
                63 => ICON_STATE13,
                65 => ICON_STATE14,
                66 => ICON_STATE15,
                67 => ICON_STATE16,
                71 => ICON_STATE17,
                73 => ICON_STATE18,
                75 => ICON_STATE19,
                77 => ICON_STATE20,
                80 => ICON_STATE21,
                81 => ICON_STATE22,
                82 => ICON_STATE23,
                85 => ICON_STATE24,
                86 => ICON_STATE25,
                95 => ICON_STATE26,
                96 => ICON_STATE27,
                99 => ICON_STATE28,
                _  => ICON_STATE01
            };
        }

        // Null and values that are not Int32, such as a boxed Int64 code, come back unchanged, so
        // the binding receives no Uri for them.
        return value;
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }
}
