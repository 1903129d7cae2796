/*
 * Turns an Int32 weather code into a French description, such as 0 to "Ciel clair", 45 to
 * "Brouillard" or 95 to "Orage", using the same code set as WeatherCodeToImageConverter. Unlisted
 * codes, and values that are not Int32 (null included), give "Inconnue".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaRa.Client.Converters;

public sealed class WeatherCodeToStringConverter : IValueConverter
{
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        // Unlike the icon converter, which returns foreign values unchanged, any input that fails
        // this test ends at "Inconnue"; this includes null and a boxed Int64 such as 3.
        if (value is Int32?)
        {
            Int32? weatherCode = (Int32?) value;
            if (weatherCode == null) { return value; }

            // Codes that fall between the listed ones, such as 4 or 50, hit the default arm.
            // Adding a code means adding it here and in the icon switch so labels and icons stay
            // aligned.
            return weatherCode.Value switch
            {
                0  => "Ciel clair",
                1  => "Plutôt dégagé",
                2  => "Partiellement nuageux",
                3  => "Couvert",
                45 => "Brouillard",
                48 => "Brouillard givré",
                51 => "Bruine légère",
                53 => "Bruine modérée",
                55 => "Bruine dense",
                56 => "Bruine verglaçante légère",
                57 => "Bruine verglaçante dense",
                61 => "Pluie faible",
                63 => "Pluie modérée",
                65 => "Pluie forte",
                66 => "Pluie verglaçante légère",
                67 => "Pluie verglaçante forte",
                71 => "Chute de neige légère",
                73 => "Chute de neige modérée",
                75 => "Chute de neige forte",
                77 => "Grains de neige",
                80 => "Averses légères",
                81 => "Averses modérées",
                82 => "Averses violentes",
                85 => "Averses de neige légères",
                86 => "Averses de neige fortes",
                95 => "Orage",
                96 => "Orage avec grêle légère",
                99 => "Orage avec grêle forte",
                _  => "Inconnue"
            };
        }

        return "Inconnue";
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo language)
    {
        throw new NotImplementedException();
    }
}
