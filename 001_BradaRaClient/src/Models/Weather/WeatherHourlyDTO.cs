/*
 * Holds the hourly block of a weather response: measurement lists next to the list of hour
 * timestamps in Times. Only the time list needs conversion, and the callbacks map it between the
 * JSON strings in TimesString and the DateTime values in Times.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

#endregion

namespace BradaRa.Client.Models.Weather;

[DataContract]
public sealed class WeatherHourlyDTO
{
    [DataMember(Name = "apparent_temperature")]
    public List<double> ApparentTemperature { get; set; }

    [DataMember(Name = "cloudcover")]
    public List<int> CloudCover { get; set; }

    [DataMember(Name = "cloudcover_high")]
    public List<int> CloudCoverHigh { get; set; }

    [DataMember(Name = "cloudcover_low")]
    public List<int> CloudCoverLow { get; set; }

    [DataMember(Name = "cloudcover_mid")]
    public List<int> CloudCoverMid { get; set; }

    [DataMember(Name = "precipitation")]
    public List<double> Precipitation { get; set; }

    [DataMember(Name = "precipitation_probability")]
    public List<double> PrecipitationProbability { get; set; }

    [IgnoreDataMember]
    public List<DateTime> Times { get; set; }

    [DataMember(Name = "time")]
    public List<string> TimesString { get; set; }

    [DataMember(Name = "weathercode")]
    public List<int> WeatherCode { get; set; }

    #region Serialization methods

    //Correctly parse returned Dates since it's not in this 'standard' format (yyyy-MM-dd) but in the 'custom' one (yyyy-MM-ddTHH:mm)
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        // Times is reset to null first, so a missing or empty time list yields null instead of a
        // stale or empty list.
        Times = null;
        if (TimesString != null && TimesString.Count > 0)
        {
            Times = new List<DateTime>();
            foreach (string dateString in TimesString)
            {
                // Each entry must match yyyy-MM-ddTHH:mm exactly, with no seconds; anything else
                // makes ParseExact throw and fails deserialization.
                Times.Add(DateTime.ParseExact(dateString, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture));
            }
        }
    }

    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
        // Rebuilt from Times just before writing; a null or empty Times writes a null time member.
        TimesString = null;
        if (Times != null && Times.Count > 0)
        {
            TimesString = new List<string>();
            foreach (DateTime dateValue in Times)
            {
                TimesString.Add(dateValue.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture));
            }
        }
    }

    #endregion
}
