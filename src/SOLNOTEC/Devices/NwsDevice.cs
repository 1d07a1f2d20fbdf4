/*
 * Polls a point-based weather service for one latitude/longitude and keeps an NwsLocation filled
 * with the latest station observation, a daily forecast and the active alerts. Link first calls
 * pollPoint; only when that succeeds does it run the station, forecast and alert polls once and
 * start a timer. StationId, Zones and mForecast are state shared by the polls: an empty station id
 * or forecast path makes that poll succeed without a request, and empty Zones makes alerts query
 * by point. Each timer tick polls alerts, polls the station every cObservationPolls ticks and
 * polls the forecast every cForecastPolls ticks, always writing Location inside a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
   public partial class NwsDevice : SOLNOTECBaseActions
   {
      public const string cBaseUrl = "https://api.weather.gov/";

      /// <summary>
      /// With a 120-second tick, the values below mean station polls every 10 minutes and forecast
      /// polls every 60 minutes.
      /// </summary>
      public const int cPollSeconds = 120;

      public const int cObservationPolls = 5;

      public const int cForecastPolls = 30;

      public const int cOfflineFailures = 3;

      public const int cForecastDays = 7;

      /// <summary>
      /// Number of recent observations requested; pollStation takes each reading from the newest
      /// observation that has it.
      /// </summary>
      public const int cObservations = 6;

      /// <summary>
      /// Raised by pollPoint where the service has no such point.
      /// </summary>
      public Action onLocationNotFound;

      private double mLatitude;

      private double mLongitude;

      private NwsLocation mLocation;

      private JsonHttpClient mHttp;

      private SOLNOTECPolling mPolling;

      /// <summary>
      /// Tick counter that Link resets to 0. It is incremented before the modulo tests, so the
      /// first timed station poll happens on tick 5.
      /// </summary>
      private int mPoll;

      private int mFailures;

      private string mUserAgent = "YOUR_USER_AGENT";

      private string mStationId = string.Empty;

      /// <summary>
      /// Used as the zone parameter of the alert query; when empty, alerts are queried by point
      /// instead.
      /// </summary>
      private string mZones = string.Empty;

      /// <summary>
      /// Forecast path that gets "/detailed" appended; when empty, pollForecast succeeds without a
      /// request.
      /// </summary>
      private string mForecast = string.Empty;

      public string UserAgent
      {
         get { return mUserAgent; }
         set { mUserAgent = value; }
      }

      public double Latitude
      {
         get { return mLatitude; }
      }

      private void setLatitude(double pValue)
      {
         mLatitude = pValue;
      }

      public double Longitude
      {
         get { return mLongitude; }
      }

      private void setLongitude(double pValue)
      {
         mLongitude = pValue;
      }

      public string StationId
      {
         get { return mStationId; }
      }

      private void setStationId(string pValue)
      {
         mStationId = pValue;
      }

      public string Zones
      {
         get { return mZones; }
      }

      private void setZones(string pValue)
      {
         mZones = pValue;
      }

      public NwsLocation Location
      {
         get { return mLocation; }
      }

      private void setLocation(NwsLocation pValue)
      {
         mLocation = pValue;
      }

      public override String ToString()
      {
         return Location?.Name ?? "SOLNOTECNws";
      }

      public void setConsole(Action<String> console)
      {
         onConsole = console;
         onConsole?.Invoke("SOLNOTECNws::setConsole");

         if (mHttp != null)
         {
            mHttp.onConsole = console;
         }

         if (mPolling != null)
         {
            mPolling.onConsole = console;
         }

         if (Location != null)
         {
            Location.onConsole = console;
         }
      }

      /// <summary>
      /// Returns the result of pollPoint. When it fails, no timer starts, isLinked stays false and
      /// onAdd is not raised, but onEnd still fires.
      /// </summary>
      public bool Link(double latitude, double longitude)
      {
         onConsole?.Invoke($"SOLNOTECNws::Link Linking with {latitude}, {longitude}...");

         try
         {
            Dispose();

            setLatitude(Math.Round(latitude, 4));
            setLongitude(Math.Round(longitude, 4));
            isLinked = false;

            mHttp = new JsonHttpClient(false, true);
            mHttp.onConsole = onConsole;
            mHttp.onException = onException;
            mHttp.Link(cBaseUrl, 0, JsonHttpClient.HTTPS);

            mHttp.AddDefaultHeader("User-Agent", UserAgent);
            mHttp.AddAcceptHeader("application/geo+json");

            onBegin?.Invoke();

            var ok = pollPoint();

            if (ok)
            {
               // The non-short-circuit | runs all three polls even if one fails; the location is
               // online if any of them succeeded.
               var result = pollStation() | pollForecast() | pollAlerts();

               setOnlineStatus(result);

               onAdd?.Invoke(Location);

               mPoll = 0;
               mPolling = new SOLNOTECPolling();
               mPolling.onConsole = onConsole;
               mPolling.onException = onException;
               mPolling.onTimedout = pollTimedout;
               mPolling.Start(cPollSeconds);

               isLinked = true;
            }

            onEnd?.Invoke();

            return ok;
         }
         catch (Exception ex)
         {
            onException?.Invoke($"SOLNOTECNws::Link", ex);

            return false;
         }
      }

      public override void Dispose()
      {
         onConsole?.Invoke($"SOLNOTECNws::Dispose");

         try
         {
            mPolling?.Dispose();
            mHttp?.Dispose();
         }
         catch (Exception ex)
         {
            onException?.Invoke($"SOLNOTECNws::Dispose", ex);
         }

         mPolling = null;
         mHttp = null;
      }

      /// <summary>
      /// Builds the alert query point with dot decimals, e.g. "38.8894,-77.0352".
      /// </summary>
      private string point()
      {
         return Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Removes the base from an absolute URL that starts with it, ignoring case, so cBaseUrl +
      /// "stations/ABC" gives "stations/ABC". Other URLs come back unchanged, and null or empty
      /// gives an empty string.
      /// </summary>
      private static string endpointPath(string url)
      {
         if (String.IsNullOrEmpty(url))
         {
            return string.Empty;
         }

         if (!url.StartsWith(cBaseUrl, StringComparison.OrdinalIgnoreCase))
         {
            return url;
         }

         return url.Substring(cBaseUrl.Length);
      }

      /// <summary>
      /// On tick 5 this polls alerts and the station; on tick 30 it polls alerts, the station (30 %
      /// 5 == 0) and the forecast. &amp;= still runs the later polls after an earlier failure, and
      /// ok is false if any poll that ran failed.
      /// </summary>
      private void pollTimedout()
      {
         onConsole?.Invoke($"SOLNOTECNws::pollTimedout {mPoll}");

         mPoll++;

         var ok = pollAlerts();

         if (mPoll % cObservationPolls == 0)
         {
            ok &= pollStation();
         }

         if (mPoll % cForecastPolls == 0)
         {
            ok &= pollForecast();
         }

         if (ok)
         {
            mFailures = 0;
            mPolling?.Succeeded();

            setOnlineStatus(true);
         }
         else
         {
            mPolling?.Failed();

            if (++mFailures >= cOfflineFailures)
            {
               setOnlineStatus(false);
            }
         }

         onUpdate?.Invoke(Location);
      }

      public void refresh()
      {
         onConsole?.Invoke($"SOLNOTECNws::refresh");

         if ((mHttp == null) || (Location == null))
         {
            return;
         }

         // & runs all three polls; the location stays online after a failed refresh if it was
         // already available, and failures here are not counted.
         var result = pollAlerts() & pollStation() & pollForecast();
         setOnlineStatus(result || Location.isAvailable);

         onUpdate?.Invoke(Location);
      }

      private void setOnlineStatus(bool online)
      {
         onConsole?.Invoke($"SOLNOTECNws::setOnlineStatus {online}");

         Location.isAvailable = online;
         isOnline = online;
      }

      /// <summary>
      /// Keeps features that have a station and sorts them newest first by timestamp; each reading
      /// then comes from the newest observation that carries it. Pressure is divided by 100 (101325
      /// gives 1013.25) and wind values by 3.6 (36 gives 10).
      /// </summary>
      private bool pollStation()
      {
         onConsole?.Invoke($"SOLNOTECNws::pollStation {StationId}");

         if (StationId == string.Empty)
         {
            return true;
         }

         var response = mHttp.getJSON<ObservationFeatureCollection>($"stations/{StationId}/observations?limit={cObservations}", 3);
         if (!validResponse("pollStation") || (response?.Features == null))
         {
            return false;
         }

         var observations = response.Features.Where(e => e.Properties?.Station != null).Select(e => e.Properties).OrderByDescending(e => parseTime(e.Timestamp)).ToList();
         if (observations.Count == 0)
         {
            return false;
         }

         double? first(System.Func<Observation, Measurement> property)
         {
            return observations.Select(e => property(e)?.Value).FirstOrDefault(e => e.HasValue);
         }

         var temperature = first(e => e.Temperature);
         var humidity = first(e => e.RelativeHumidity);
         var pressure = first(e => e.BarometricPressure);
         var windSpeed = first(e => e.WindSpeed);
         var windGust = first(e => e.WindGust);
         var windDirection = first(e => e.WindDirection);

         // Conditions are always overwritten: the newest text description that is not null, or
         // empty when there is none.
         var conditions = observations.Select(e => e.TextDescription).FirstOrDefault(e => e != null) ?? string.Empty;

         lock (Location)
         {
            Location.conditions = conditions;

            if (temperature.HasValue)
            {
               Location.temperature = temperature.Value;
            }

            if (humidity.HasValue)
            {
               Location.humidity = (long)Math.Round(humidity.Value);
            }

            if (pressure.HasValue)
            {
               Location.pressure = pressure.Value / 100.0;
            }

            if (windSpeed.HasValue)
            {
               Location.windSpeed = windSpeed.Value / 3.6;
            }

            if (windDirection.HasValue)
            {
               Location.windDirection = (long)Math.Round(windDirection.Value);
            }

            Location.windGust = windGust.HasValue ? Math.Max(windGust.Value / 3.6, Location.windSpeed) : Location.windSpeed;

            // The update time is the newest timestamp, even when some readings came from older
            // observations.
            Location.updated = parseTime(observations[0].Timestamp);
         }

         onConsole?.Invoke($"SOLNOTECNws::pollStation got {observations.Count} observations: {conditions}, {temperature}, {humidity}, {pressure}, {windSpeed}, {windGust}, {windDirection}");

         return true;
      }

      /// <summary>
      /// Merges periods into days. A daytime period starts a day with low set to double.MinValue,
      /// and a night period on the same date then fills that low and raises the precipitation
      /// chance. Any other night starts its own day with high equal to low. Example: day 25 then
      /// night 14 on the same date gives high 25, low 14. A missing temperature counts as 0.
      /// </summary>
      private bool pollForecast()
      {
         onConsole?.Invoke($"SOLNOTECNws::pollForecast {mForecast}");

         if (mForecast == string.Empty)
         {
            return true;
         }

         var response = mHttp.getJSON<ForecastFeature>(mForecast + "/detailed", 3);
         if (!validResponse("pollForecast") || (response?.Properties?.Periods == null))
         {
            return false;
         }

         var forecast = new List<SOLNOTECWeatherForecast>();

         foreach (var period in response.Properties.Periods)
         {
            var day = parseTime(period.StartTime).Date;
            var last = forecast.LastOrDefault();
            var temperature = period.Temperature ?? 0;
            var precipChance = (Int64)Math.Round(period.PrecipitationProbability?.Value ?? 0);

            if (!period.IsDaytime && (last != null) && (last.date == day) && (last.low == double.MinValue))
            {
               last.low = temperature;
               last.precipChance = Math.Max(last.precipChance, precipChance);
            }
            else
            {
               forecast.Add(new SOLNOTECWeatherForecast
               {
                  date = day,
                  conditions = period.ShortForecast ?? string.Empty,
                  icon = period.Icon ?? string.Empty,
                  high = temperature,
                  low = period.IsDaytime ? double.MinValue : temperature,
                  precipChance = precipChance
               });
            }
         }

         // A day that no night period completed takes its high as its low.
         foreach (var day in forecast)
         {
            if (day.low == double.MinValue)
            {
               day.low = day.high;
            }
         }

         lock (Location)
         {
            Location.forecast = forecast.Take(cForecastDays).ToList();
         }

         return true;
      }

      private bool pollAlerts()
      {
         onConsole?.Invoke($"SOLNOTECNws::pollAlerts {Zones}");

         // Queries by zone list when Zones is set, otherwise by point.
         var response = mHttp.getJSON<AlertCollection>((Zones == string.Empty) ? $"alerts/active?point={point()}" : $"alerts/active?zone={Zones}", 3);
         if (!validResponse("pollAlerts") || (response == null))
         {
            return false;
         }

         // Features without an Id are skipped; missing text fields become empty strings.
         var alerts = (response.Features ?? new List<AlertFeature>()).Where(e => e.Id != null).Select(e => new SOLNOTECWeatherAlert
         {
            summary = e.Properties.Headline ?? String.Empty,
            expires = parseTime(e.Properties.Expires),
            severity = e.Properties.Severity ?? String.Empty,
            urgency = e.Properties.Urgency ?? String.Empty,
            certainty = e.Properties.Certainty ?? String.Empty
         }).ToList();

         lock (Location)
         {
            Location.alerts = alerts;
         }

         onConsole?.Invoke($"SOLNOTECNws::pollAlerts got {alerts.Count}: {String.Join(", ", alerts)}");

         return true;
      }

      /// <summary>
      /// With DateTimeStyles.None, a time without an offset is read as local time; empty or
      /// unparseable text gives DateTime.MinValue.
      /// </summary>
      private static DateTime parseTime(string value)
      {
         return (String.IsNullOrEmpty(value) || !DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var offset)) ? DateTime.MinValue : offset.LocalDateTime;
      }

      /// <summary>
      /// Reads the status of the shared client's latest response, so it must follow directly after
      /// the getJSON it checks. A missing client or response counts as an error and raises onError.
      /// </summary>
      private bool validResponse(string message)
      {
         var status = mHttp?.Response?.StatusCode;

         onConsole?.Invoke($"SOLNOTECNws::{message} Status: {status}");
         if (status == System.Net.HttpStatusCode.OK)
         {
            return true;
         }

         onError?.Invoke($"SOLNOTECNws::{message} Error retrieving {cBaseUrl}. Status: {(Int32?)status}, {status}");
         return false;
      }
   }
}
