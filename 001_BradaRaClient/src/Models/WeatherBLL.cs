#region

using System.Globalization;
using System.Threading.Tasks;
using BradaRa.Client.Models.Weather;
using BradaRa.Common.RESTEngine;

#endregion

namespace BradaRa.Client.Models;

/// <summary>
/// Service of weather forecast (Open-Meteo /v1/forecast)
/// </summary>
public static class WeatherBLL
{
    private static readonly RESTHelper _service = new RESTHelper("BradaRa", typeof(WeatherBLL).Assembly.GetName().Version.ToString());

    /// <summary>
    /// Forecast of the position for a number of days : hourly values and the daily sunrise and sunset
    /// </summary>
    public static Task<RESTResult<WeatherDTO>> Forecast(double latitude, double longitude, int days)
    {
        string url = RESTHelper.ServerAddress + "v1/forecast"
            + "?latitude=" + latitude.ToString(CultureInfo.InvariantCulture)
            + "&longitude=" + longitude.ToString(CultureInfo.InvariantCulture)
            + "&hourly=apparent_temperature,precipitation,precipitation_probability,weathercode,cloudcover,cloudcover_low,cloudcover_mid,cloudcover_high"
            + "&daily=sunrise,sunset&current_weather=true&timezone=auto"
            + "&forecast_days=" + days.ToString(CultureInfo.InvariantCulture);

        return _service.GetAsync<WeatherDTO>(url);
    }
}
