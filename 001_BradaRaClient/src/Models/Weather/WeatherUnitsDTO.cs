/*
 * Holds the unit label strings for the hourly lists, matched to them by the same JSON member names
 * used in WeatherHourlyDTO. WeatherDTO reads this object from hourly_units. Each value is kept as
 * plain text as sent and is not parsed.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace BradaRa.Client.Models.Weather;

[DataContract]
public sealed class WeatherUnitsDTO
{
    [DataMember(Name = "apparent_temperature")]
    public string ApparentTemperature { get; set; }

    [DataMember(Name = "cloudcover")]
    public string CloudCover { get; set; }

    [DataMember(Name = "cloudcover_high")]
    public string CloudCoverHigh { get; set; }

    [DataMember(Name = "cloudcover_low")]
    public string CloudCoverLow { get; set; }

    [DataMember(Name = "cloudcover_mid")]
    public string CloudCoverMid { get; set; }

    [DataMember(Name = "precipitation")]
    public string Precipitation { get; set; }

    [DataMember(Name = "precipitation_probability")]
    public string PrecipitationProbability { get; set; }

    [DataMember(Name = "time")]
    public string Time { get; set; }

    [DataMember(Name = "weathercode")]
    public string WeatherCode { get; set; }

    [DataMember(Name = "windspeed_10m")]
    public string Windspeed10m { get; set; }
}
