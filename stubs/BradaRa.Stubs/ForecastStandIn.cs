// Stand-in for the Open-Meteo forecast API (/v1/forecast): answers for the latitude, longitude and forecast_days asked,
// with the hourly and daily fields asked, hourly and daily times from today in this machine's time zone (taken as the
// place's own for timezone=auto), sunrise and sunset computed for the place and the date. Its weather is plain values:
// the cloud cover of a day is 20 % more than the day before (0, 20, 40, 60, 80, 0...), the weather code follows it,
// 10 °C, no precipitation.

using System.Globalization;
using System.Net;
using System.Text.Json;

namespace BradaRa.Stubs;

public static class ForecastStandIn
{
    private const string TIME = "yyyy-MM-ddTHH:mm";

    public static void Forecast(HttpListenerContext context)
    {
        var query = context.Request.QueryString;
        // A missing or non-numeric latitude or longitude throws here, whereas Open-Meteo replies
        // 400 with an error reason.
        double latitude = double.Parse(query["latitude"], CultureInfo.InvariantCulture);
        double longitude = double.Parse(query["longitude"], CultureInfo.InvariantCulture);
        // Parameters other than these and the variable lists, such as temperature_unit or
        // past_days, are ignored here, while Open-Meteo applies them.
        int days = int.Parse(query["forecast_days"] ?? "7", CultureInfo.InvariantCulture);
        DateTime today = DateTime.Today;
        // The machine's offset is used whatever timezone is asked; Open-Meteo answers in GMT when
        // no timezone is given.
        TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(today);

        // Hourly values (hour index from today 00:00)
        Func<int, int> cloud = h => h / 24 * 20 % 100;
        Dictionary<string, (string Unit, Func<int, object> Value)> hourlyFields = new()
        {
            ["apparent_temperature"] = ("°C", h => 10.0),
            ["precipitation"] = ("mm", h => 0.0),
            ["precipitation_probability"] = ("%", h => 0),
            ["cloudcover"] = ("%", h => cloud(h)),
            ["cloudcover_low"] = ("%", h => cloud(h)),
            ["cloudcover_mid"] = ("%", h => 0),
            ["cloudcover_high"] = ("%", h => 0),
            ["weathercode"] = ("wmo code", h => WeatherCode(cloud(h))),
        };
        Dictionary<string, (string Unit, Func<DateTime, object> Value)> dailyFields = new()
        {
            ["sunrise"] = ("iso8601", d => Sun(d, latitude, longitude, TimeZoneInfo.Local.GetUtcOffset(d), true).ToString(TIME, CultureInfo.InvariantCulture)),
            ["sunset"] = ("iso8601", d => Sun(d, latitude, longitude, TimeZoneInfo.Local.GetUtcOffset(d), false).ToString(TIME, CultureInfo.InvariantCulture)),
        };

        Dictionary<string, object> answer = new()
        {
            ["latitude"] = latitude,
            ["longitude"] = longitude,
            ["generationtime_ms"] = 0.1,
            ["utc_offset_seconds"] = (int)offset.TotalSeconds,
            ["timezone"] = TimeZoneInfo.Local.Id,
            ["timezone_abbreviation"] = TimeZoneInfo.Local.StandardName,
            ["elevation"] = 0.0,
        };
        if (query["current_weather"] == "true")
        {
            int hour = (int)(DateTime.Now - today).TotalHours;
            answer["current_weather"] = new { temperature = 10.0, windspeed = 0.0, winddirection = 0.0, weathercode = WeatherCode(cloud(hour)), time = today.AddHours(hour).ToString(TIME, CultureInfo.InvariantCulture) };
        }

        List<string> hourly = (query["hourly"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
        List<string> daily = (query["daily"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
        // Only these eight hourly and two daily variables are known, so others that Open-Meteo
        // serves, such as temperature_2m, get the 400 error here.
        string unknown = hourly.Where(f => !hourlyFields.ContainsKey(f)).Concat(daily.Where(f => !dailyFields.ContainsKey(f))).FirstOrDefault();
        if (unknown != null)
        {
            StandInServer.Reply(context.Response, 400, "application/json", JsonSerializer.Serialize(new { error = true, reason = "Cannot initialize WeatherVariable from invalid String value " + unknown }));
            return;
        }
        if (hourly.Count > 0)
        {
            Dictionary<string, object> values = new() { ["time"] = Enumerable.Range(0, days * 24).Select(h => today.AddHours(h).ToString(TIME, CultureInfo.InvariantCulture)) };
            Dictionary<string, object> units = new() { ["time"] = "iso8601" };
            foreach (string field in hourly)
            {
                values[field] = Enumerable.Range(0, days * 24).Select(hourlyFields[field].Value);
                units[field] = hourlyFields[field].Unit;
            }
            answer["hourly_units"] = units;
            answer["hourly"] = values;
        }
        if (daily.Count > 0)
        {
            Dictionary<string, object> values = new() { ["time"] = Enumerable.Range(0, days).Select(d => today.AddDays(d).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)) };
            Dictionary<string, object> units = new() { ["time"] = "iso8601" };
            foreach (string field in daily)
            {
                values[field] = Enumerable.Range(0, days).Select(d => dailyFields[field].Value(today.AddDays(d)));
                units[field] = dailyFields[field].Unit;
            }
            answer["daily_units"] = units;
            answer["daily"] = values;
        }
        StandInServer.Reply(context.Response, 200, "application/json", JsonSerializer.Serialize(answer));
    }

    /// <summary>
    /// Sunrise or sunset of the date at the place, local time (NOAA solar equations; polar days and nights clamped)
    /// </summary>
    public static DateTime Sun(DateTime date, double latitude, double longitude, TimeSpan offset, bool sunrise)
    {
        double gamma = 2 * Math.PI / 365 * (date.DayOfYear - 1);
        double equation = 229.18 * (0.000075 + 0.001868 * Math.Cos(gamma) - 0.032077 * Math.Sin(gamma) - 0.014615 * Math.Cos(2 * gamma) - 0.040849 * Math.Sin(2 * gamma));
        double declination = 0.006918 - 0.399912 * Math.Cos(gamma) + 0.070257 * Math.Sin(gamma) - 0.006758 * Math.Cos(2 * gamma)
            + 0.000907 * Math.Sin(2 * gamma) - 0.002697 * Math.Cos(3 * gamma) + 0.00148 * Math.Sin(3 * gamma);
        double phi = latitude * Math.PI / 180;
        double cosHour = Math.Cos(90.833 * Math.PI / 180) / (Math.Cos(phi) * Math.Cos(declination)) - Math.Tan(phi) * Math.Tan(declination);
        double hourAngle = Math.Acos(Math.Clamp(cosHour, -1, 1)) * 180 / Math.PI;
        double minutes = 720 - 4 * (longitude + (sunrise ? hourAngle : -hourAngle)) - equation;
        return date.Date.AddMinutes(minutes).Add(offset);
    }

    private static int WeatherCode(int cloud)
    {
        return cloud < 20 ? 0 : cloud < 50 ? 1 : cloud < 80 ? 2 : 3;
    }
}
