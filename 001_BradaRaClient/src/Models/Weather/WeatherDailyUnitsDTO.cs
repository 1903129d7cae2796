/*
 * Holds the unit labels the weather response gives for the daily time, sunrise and sunset lists.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace BradaRa.Client.Models.Weather;

[DataContract]
public sealed class WeatherDailyUnitsDTO
{
    [DataMember(Name = "time")]
    public string Time { get; set; }

    [DataMember(Name = "sunrise")]
    public string Sunrise { get; set; }

    [DataMember(Name = "sunset")]
    public string Sunset { get; set; }
}
