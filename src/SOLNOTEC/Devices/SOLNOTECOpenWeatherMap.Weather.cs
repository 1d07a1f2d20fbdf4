/*
 * Copies one onecall response into Location. Because the request asks for metric units,
 * temperatures are in Celsius and wind speeds in metres per second. Every field is written under a
 * lock on Location. Readings that the response leaves out keep their earlier values, while the
 * gust, conditions, update time, forecast and alerts are replaced each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
    public partial class SOLNOTECOpenWeatherMap
    {
        /// <summary>
        /// Fetches the current conditions, daily forecast and alerts into Location, in metric
        /// units. Returns whether the data came; failed is true only when the key is refused, and
        /// onInvalidToken is then called.
        /// </summary>
        private bool FetchWeather(out bool failed)
        {
            onConsole?.Invoke("FetchWeather");
            failed = false;
            // This makes up to three tries. A non-OK status yields null, so the status is read
            // separately.
            WeatherReport report = http.getJSON<WeatherReport>("data/3.0/onecall?" + QueryString() + "&units=metric", 3);
            HttpStatusCode? status = http.Response?.StatusCode;
            // Only 401 Unauthorized counts as a refused key; other failures, such as a 500, are
            // reported as ordinary errors.
            if (status == HttpStatusCode.Unauthorized)
            {
                failed = true;
                onInvalidToken?.Invoke();
                return false;
            }
            // The status is null when no response came, and it then prints as an empty code.
            if (status != HttpStatusCode.OK || report?.Current == null)
            {
                onError?.Invoke("FetchWeather: " + (int?)status + " " + status);
                return false;
            }

            ForecastSnapshot current = report.Current;
            lock (Location)
            {
                if (current.Temperature.HasValue)
                {
                    Location.temperature = current.Temperature.Value;
                }
                if (current.Humidity.HasValue)
                {
                    // Math.Round uses banker's rounding, so 64.5 becomes 64.
                    Location.humidity = (long)Math.Round(current.Humidity.Value);
                }
                if (current.Pressure.HasValue)
                {
                    Location.pressure = current.Pressure.Value;
                }
                if (current.UvIndex.HasValue)
                {
                    Location.uv = current.UvIndex.Value;
                }
                if (current.WindSpeed.HasValue)
                {
                    Location.windSpeed = current.WindSpeed.Value;
                }
                if (current.WindDirection.HasValue)
                {
                    Location.windDirection = (long)Math.Round(current.WindDirection.Value);
                }
                // The gust is never below the wind speed: a gust of 3.2 with a speed of 4.1 gives
                // 4.1. With no gust, it equals the speed.
                Location.windGust = current.WindGust.HasValue ? Math.Max(current.WindGust.Value, Location.windSpeed) : Location.windSpeed;
                Location.conditions = TitleCase(current.Weather?.FirstOrDefault()?.Description);
                Location.updated = FromUnixTime(current.Time);
                // At most cForecastDays days are kept, in the order received. A missing daily list
                // gives an empty forecast, and a day with no chance of precipitation gets -1.
                Location.forecast = (report.Daily ?? new List<DailyForecast>()).Take(cForecastDays).Select(day => new SOLNOTECWeatherForecast
                {
                    date = FromUnixTime(day.UnixTime).Date,
                    conditions = TitleCase(day.Weather?.FirstOrDefault()?.Description),
                    icon = day.Weather?.FirstOrDefault()?.Icon ?? string.Empty,
                    high = day.TemperatureRange?.Max ?? 0,
                    low = day.TemperatureRange?.Min ?? 0,
                    // The service gives the chance as a fraction, for example 0.35 for 35 %.
                    precipChance = day.PrecipitationChance.HasValue ? (long)Math.Round(day.PrecipitationChance.Value * 100) : -1
                }).ToList();
                // An alert keeps only its event name and end time; its severity, urgency and
                // certainty stay empty.
                Location.alerts = (report.Alerts ?? new List<WeatherAlert>()).Select(alert => new SOLNOTECWeatherAlert
                {
                    summary = alert.EventName ?? string.Empty,
                    expires = FromUnixTime(alert.End)
                }).ToList();
            }
            onConsole?.Invoke("FetchWeather: " + Location);
            return true;
        }
    }
}
