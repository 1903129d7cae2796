/*
 * Holds the daily block of a weather response as lists with one entry per day. The JSON string
 * lists land in TimeString, SunriseString and SunsetString. The callbacks convert them to and from
 * the DateTime lists Time, Sunrise and Sunset, which the serializer itself ignores.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

#endregion

namespace BradaRa.Client.Models.Weather;

[DataContract]
public sealed class WeatherDailyDTO
{
    [IgnoreDataMember]
    public List<DateTime> Time { get; set; }

    [DataMember(Name = "time")]
    public List<string> TimeString { get; set; }

    [IgnoreDataMember]
    public List<DateTime> Sunrise { get; set; }

    [DataMember(Name = "sunrise")]
    public List<string> SunriseString { get; set; }

    [IgnoreDataMember]
    public List<DateTime> Sunset { get; set; }

    [DataMember(Name = "sunset")]
    public List<string> SunsetString { get; set; }

    #region Serialization methods

    //Correctly parse returned Dates since it's not in this 'standard' format (yyyy-MM-dd) but in the 'custom' one (yyyy-MM-ddTHH:mm)
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        {
            // Each conversion first resets its DateTime list to null, so a missing or empty string
            // list leaves null rather than an empty list; Sunrise and Sunset below follow the same
            // rule.
            Time = null;
            if (TimeString != null && TimeString.Count > 0)
            {
                Time = new List<DateTime>();
                foreach (string dateString in TimeString)
                {
                    // Day entries carry only a date, so they use yyyy-MM-dd and come out at
                    // midnight; an entry in any other shape makes ParseExact throw
                    // FormatException.
                    Time.Add(DateTime.ParseExact(dateString, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
            }
        }

        {
            Sunrise = null;
            if (SunriseString != null && SunriseString.Count > 0)
            {
                Sunrise = new List<DateTime>();
                foreach (string dateString in SunriseString)
                {
                    // Sunrise and sunset strings carry hours and minutes, and ParseExact returns
                    // them with unspecified kind, with no time zone conversion.
                    Sunrise.Add(DateTime.ParseExact(dateString, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture));
                }
            }
        }

        {
            Sunset = null;
            if (SunsetString != null && SunsetString.Count > 0)
            {
                Sunset = new List<DateTime>();
                foreach (string dateString in SunsetString)
                {
                    Sunset.Add(DateTime.ParseExact(dateString, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture));
                }
            }
        }
    }

    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
        {
            // Rebuilt from Time just before writing, so the DateTime lists are what gets
            // serialized; a null or empty Time writes null.
            TimeString = null;
            if (Time != null && Time.Count > 0)
            {
                TimeString = new List<string>();
                foreach (DateTime dateValue in Time)
                {
                    TimeString.Add(dateValue.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
            }
        }

        {
            SunriseString = null;
            if (Sunrise != null && Sunrise.Count > 0)
            {
                SunriseString = new List<string>();
                foreach (DateTime dateValue in Sunrise)
                {
                    SunriseString.Add(dateValue.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture));
                }
            }
        }

        {
            SunsetString = null;
            if (Sunset != null && Sunset.Count > 0)
            {
                SunsetString = new List<string>();
                foreach (DateTime dateValue in Sunset)
                {
                    SunsetString.Add(dateValue.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture));
                }
            }
        }
    }

    #endregion
}
