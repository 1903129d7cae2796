/*
 * Root data contract for a weather response, holding location, elevation and time zone data plus
 * the nested current, hourly and daily blocks and the units for the hourly and daily ones.
 * Serializers match members by the JSON names in the DataMember attributes, and any nested block
 * absent from the input stays null.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace BradaRa.Client.Models.Weather;

[DataContract]
public sealed class WeatherDTO
{
    [DataMember(Name = "daily")]
    public WeatherDailyDTO Daily { get; set; }

    [DataMember(Name = "daily_units")]
    public WeatherDailyUnitsDTO DailyUnits { get; set; }

    [DataMember(Name = "elevation")]
    public double Elevation { get; set; }

    [DataMember(Name = "generationtime_ms")]
    public double GenerationTime { get; set; }

    [DataMember(Name = "hourly")]
    public WeatherHourlyDTO Hourly { get; set; }

    /// <summary>
    /// Hourly units use WeatherUnitsDTO, whose member names match those of WeatherHourlyDTO.
    /// </summary>
    [DataMember(Name = "hourly_units")]
    public WeatherUnitsDTO HourlyUnits { get; set; }

    [DataMember(Name = "latitude")]
    public double Latitude { get; set; }

    [DataMember(Name = "longitude")]
    public double Longitude { get; set; }

    [DataMember(Name = "timezone")]
    public string Timezone { get; set; }

    [DataMember(Name = "timezone_abbreviation")]
    public string TimezoneAbbreviation { get; set; }

    [DataMember(Name = "utc_offset_seconds")]
    public int UtcOffsetSeconds { get; set; }

    [DataMember(Name = "current_weather")]
    public WeatherCurrentDTO WeatherCurrent { get; set; }
}
