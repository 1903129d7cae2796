/*
 * Holds the current-conditions part of a weather response for DataContract serialization. The
 * serialization callbacks convert the time between the JSON string in TimeString and the DateTime
 * in Time.
 */
#region

using System;
using System.Globalization;
using System.Runtime.Serialization;

#endregion

namespace BradaRa.Client.Models.Weather;

[DataContract]
public sealed class WeatherCurrentDTO
{
    [DataMember(Name = "temperature")]
    public double Temperature { get; set; }

    [IgnoreDataMember]
    public DateTime? Time { get; set; }

    [DataMember(Name = "time")]
    public string TimeString { get; set; }

    [DataMember(Name = "weathercode")]
    public int WeatherCode { get; set; }

    [DataMember(Name = "winddirection")]
    public double WindDirection { get; set; }

    [DataMember(Name = "windspeed")]
    public double WindSpeed { get; set; }

    #region Serialization methods

    //Correctly parse returned Dates since it's not in this 'standard' format (yyyy-MM-dd) but in the 'custom' one (yyyy-MM-ddTHH:mm)
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        if (string.IsNullOrWhiteSpace(TimeString))
        {
            // A missing or blank time becomes DateTime.MinValue rather than null, so Time always
            // has a value after deserialization.
            Time = DateTime.MinValue;
        }
        else
        {
            // A string not matching the minute-precision pattern makes ParseExact throw
            // FormatException, which fails deserialization.
            Time = DateTime.ParseExact(TimeString, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
        }
    }

    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
        // Runs just before writing, so TimeString reflects the current Time; a null Time writes a
        // null time member.
        if (Time == null)
        {
            TimeString = null;
        }
        else
        {
            TimeString = Time.Value.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
        }
    }

    #endregion
}
