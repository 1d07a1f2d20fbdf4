/*
 * Fetches a point forecast for one latitude/longitude and copies the current readings and a
 * day-by-day forecast into a METLocation, which callers receive through onAdd and then onUpdate.
 * Link releases any earlier client and timer, builds a new HTTP client with a User-Agent header,
 * creates the location, polls once and starts a timer whose pollTimedout callback polls again
 * every cPollSeconds. pollMET is the fetch path shared by Link, pollTimedout and refresh, and it
 * writes Location inside a lock. During timed polling the location goes offline only after
 * cOfflineFailures failures in a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
   public class CPLLCMETNorway : SOLNOTECBaseActions
   {
      public const string cBaseUrl = "https://api.met.no/weatherapi/";

      /// <summary>
      /// Period of the timer that drives pollTimedout: 1800 seconds is one poll every 30 minutes.
      /// </summary>
      public const int cPollSeconds = 1800;

      /// <summary>
      /// Number of failed timed polls in a row before the location is marked offline; one success
      /// resets the count.
      /// </summary>
      public const int cOfflineFailures = 3;

      /// <summary>
      /// Upper limit on the number of calendar days that forecast keeps.
      /// </summary>
      public const int cForecastDays = 7;

      private double mLatitude;

      private double mLongitude;

      private METLocation mLocation;

      private JsonHttpClient mHttp;

      private SOLNOTECPolling mPolling;

      /// <summary>
      /// Counts failed timed polls in a row; pollTimedout resets it on success, and neither refresh
      /// nor Link changes it.
      /// </summary>
      private int mFailures;

      /// <summary>
      /// Link sends this as a default header, so a new UserAgent value takes effect only at the
      /// next Link.
      /// </summary>
      private string mUserAgent = "YOUR_USER_AGENT";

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

      public METLocation Location
      {
         get { return mLocation; }
      }

      private void setLocation(METLocation pValue)
      {
         mLocation = pValue;
      }

      public override String ToString()
      {
         return "CPLLCMETNorway";
      }

      /// <summary>
      /// Passes the new console sink to every helper that already exists, so this may be called
      /// before or after Link.
      /// </summary>
      public void setConsole(Action<String> console)
      {
         onConsole = console;
         onConsole?.Invoke("CPLLCMETNorway::setConsole");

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
      /// Returns true only when setup finishes; any exception, including one from the first poll,
      /// goes to onException and gives false. Coordinates are rounded to four decimals, e.g.
      /// 59.913868 becomes 59.9139.
      /// </summary>
      public bool Link(double latitude, double longitude)
      {
         onConsole?.Invoke($"CPLLCMETNorway::Link Linking with {latitude}, {longitude}...");

         try
         {
            // Releases the timer and client of an earlier Link, so linking again does not leave
            // two pollers running.
            Dispose();

            setLatitude(Math.Round(latitude, 4));
            setLongitude(Math.Round(longitude, 4));
            isLinked = false;

            mHttp = new JsonHttpClient(false, true);
            mHttp.onConsole = onConsole;
            mHttp.onException = onException;
            mHttp.Link(cBaseUrl, 0, JsonHttpClient.HTTPS);

            mHttp.AddDefaultHeader("User-Agent", UserAgent);

            onBegin?.Invoke();

            // The location must exist before the first poll, because pollMET writes into it and
            // setOnlineStatus dereferences it; its key is "lat,lon" with dot decimals, e.g.
            // "59.9139,10.7522".
            setLocation(new METLocation(dotNumber(Latitude) + "," + dotNumber(Longitude)));
            Location.onConsole = onConsole;
            Location.onException = onException;

            // The first poll sets the status directly, so a failure here marks the location
            // offline at once instead of after cOfflineFailures; onAdd still fires.
            setOnlineStatus(pollMET());

            onAdd?.Invoke(Location);

            mPolling = new SOLNOTECPolling();
            mPolling.onConsole = onConsole;
            mPolling.onException = onException;
            mPolling.onTimedout = pollTimedout;
            mPolling.Start(cPollSeconds);

            isLinked = true;

            onEnd?.Invoke();

            return true;
         }
         catch (Exception ex)
         {
            onException?.Invoke($"CPLLCMETNorway::Link", ex);

            return false;
         }
      }

      /// <summary>
      /// Only the timer and client are released; coordinates and Location stay readable. The fields
      /// are nulled even when a Dispose call throws, so a later refresh returns early.
      /// </summary>
      public override void Dispose()
      {
         onConsole?.Invoke($"CPLLCMETNorway::Dispose");

         try
         {
            mPolling?.Dispose();
            mHttp?.Dispose();
         }
         catch (Exception ex)
         {
            onException?.Invoke($"CPLLCMETNorway::Dispose", ex);
         }

         mPolling = null;
         mHttp = null;
      }

      /// <summary>
      /// Invariant culture keeps a dot as the decimal separator, e.g. 10.75 gives "10.75" and not
      /// "10,75", both in the query string and in the location key.
      /// </summary>
      private static String dotNumber(double value)
      {
         return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// On success it resets the failure count, tells the poller Succeeded and marks the location
      /// online. On failure it tells the poller Failed and marks it offline only on the third
      /// failure in a row. onUpdate fires in both cases.
      /// </summary>
      private void pollTimedout()
      {
         onConsole?.Invoke("CPLLCMETNorway::pollTimedout");

         var ok = pollMET();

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

      /// <summary>
      /// A manual poll outside the timer: success marks the location online, but failure neither
      /// counts toward cOfflineFailures nor marks it offline. Does nothing before Link or after
      /// Dispose.
      /// </summary>
      public void refresh()
      {
         onConsole?.Invoke($"CPLLCMETNorway::refresh");

         if ((mHttp == null) || (Location == null))
         {
            return;
         }

         if (pollMET())
         {
            setOnlineStatus(true);
         }

         onUpdate?.Invoke(Location);
      }

      private void setOnlineStatus(bool online)
      {
         onConsole?.Invoke($"CPLLCMETNorway::setOnlineStatus {online}");

         Location.isAvailable = online;
         isOnline = online;
      }

      /// <summary>
      /// Returns false and raises onError when the status is not OK, the response is missing or the
      /// timeseries is empty. Otherwise the first entry that has instant details supplies the
      /// current readings.
      /// </summary>
      private bool pollMET()
      {
         onConsole?.Invoke($"CPLLCMETNorway::pollMET");

         var response = mHttp.getJSON<PropertiesWrapper>($"locationforecast/2.0/compact?lat={dotNumber(Latitude)}&lon={dotNumber(Longitude)}", 3);

         var status = mHttp.Response?.StatusCode;
         if ((status != System.Net.HttpStatusCode.OK) || (response?.Properties?.Timeseries == null) || (response.Properties.Timeseries.Count == 0))
         {
            onError?.Invoke($"CPLLCMETNorway::pollMET Error retrieving {cBaseUrl}. Status: {(Int32?)status}, {status}");
            return false;
         }

         var entries = response.Properties.Timeseries.Where(e => e.Data?.Instant?.Details != null).ToList();
         var first = entries.First();
         var current = first.Data.Instant.Details;

         lock (Location)
         {
            // Each reading is set only when present, so a missing value keeps the value from the
            // previous poll.
            if (current.AirTemperature.HasValue)
            {
               Location.temperature = current.AirTemperature.Value;
            }

            if (current.RelativeHumidity.HasValue)
            {
               // Humidity and wind direction are stored as whole numbers, e.g. 72.6 becomes 73.
               Location.humidity = (long)Math.Round(current.RelativeHumidity.Value);
            }

            if (current.SeaLevelPressure.HasValue)
            {
               Location.pressure = current.SeaLevelPressure.Value;
            }

            if (current.WindSpeed.HasValue)
            {
               Location.windSpeed = current.WindSpeed.Value;
            }

            if (current.WindFromDirection.HasValue)
            {
               Location.windDirection = (long)Math.Round(current.WindFromDirection.Value);
            }

            if (current.UltravioletIndexClearSky.HasValue)
            {
               Location.uv = current.UltravioletIndexClearSky.Value;
            }

            // Gust is never below wind speed: a gust of 3.0 with speed 4.5 gives 4.5, and no gust
            // gives the speed.
            Location.windGust = (current.WindGust.HasValue) ? Math.Max(current.WindGust.Value, Location.windSpeed) : Location.windSpeed;
            Location.conditions = words(symbol(first));
            // A missing update time parses to DateTime.MinValue.
            Location.updated = parseTime(response.Properties.Meta?.UpdatedAt);
            Location.forecast = forecast(entries);
         }

         onConsole?.Invoke($"CPLLCMETNorway::pollMET {Location}");

         return true;
      }

      /// <summary>
      /// Groups entries by the local calendar date of their time and keeps the first cForecastDays
      /// groups in series order. Conditions come from the day's first entry with a six-hour block,
      /// and the icon from the day's first entry. High is the largest instant air temperature and
      /// low is the smallest six-hour minimum; each is double.MinValue when the day has no such
      /// value.
      /// </summary>
      private static List<SOLNOTECWeatherForecast> forecast(List<TimedData> series)
      {
            return series.GroupBy(e => parseTime(e.Time).Date).Take(cForecastDays).Select(day =>
            {
               var conditions = day.FirstOrDefault(e => e.Data?.Next6Hours != null);
               var source = day.First();

               return new SOLNOTECWeatherForecast
               {
                  date = day.Key,
                  conditions = words(symbol(conditions)),
                  icon = symbol(source),
                  high = day.Select(e => e.Data?.Instant?.Details?.AirTemperature).Where(e => e.HasValue).Select(e => e.Value).DefaultIfEmpty(double.MinValue).Max(),
                  low = day.Select(e => e.Data?.Next6Hours?.Details?.AirTemperatureMin).Where(e => e.HasValue).Select(e => e.Value).DefaultIfEmpty(double.MinValue).Min()
               };
         }).ToList();
      }

      /// <summary>
      /// Uses the one-hour symbol code first, then the six-hour, then the twelve-hour code; a null
      /// entry or no code gives an empty string.
      /// </summary>
      private static String symbol(TimedData entry)
      {
         var code = entry?.Data?.Next1Hours?.Summary?.SymbolCode;

         if (code == null)
         {
            code = (entry?.Data?.Next6Hours?.Summary?.SymbolCode) ?? (entry?.Data?.Next12Hours?.Summary?.SymbolCode) ?? String.Empty;
         }

         return code;
      }

      /// <summary>
      /// words tests these prefixes in array order and takes the first match, so a name must come
      /// before any shorter name that is a prefix of it.
      /// </summary>
      private static readonly String[] cSymbolWords =
      {
         "heavysnowshowersandthunder", "heavysnowshowers", "lightssnowshowers", "heavyrainandthunder", "heavyrainshowersandthunder", "heavysleetandthunder",
         "heavysleetshowersandthunder", "heavysnowandthunder", "lightrainandthunder", "lightrainshowersandthunder",
         "lightsleetandthunder", "snow", "lightsleetshowersandthunder"
      };

      /// <summary>
      /// A matched prefix found here is replaced by its mapped text instead of the capitalized
      /// form.
      /// </summary>
      private static readonly Dictionary<string, string> cSymbolAlias = new Dictionary<string, string>
      {
         {"heavysnowshowers", "heavy_snow_shower"},
         {"lightssnowshowers", "light_snow_shower"}
      };

      /// <summary>
      /// Keeps the text before the first underscore, lowercases it, and then repeatedly strips the
      /// first prefix from cSymbolWords that matches. Each match adds its alias, "snow" unchanged,
      /// or the match with a capital first letter. Unmatched text is added as it is and ends the
      /// loop. Example: "snowxyz_day" becomes "snowxyz", then gives "snow" and "xyz", and returns
      /// "snow xyz". A null or empty symbol returns an empty string.
      /// </summary>
      public static string words(string symbol)
      {
         var state = (symbol ?? String.Empty).Split('_')[0].ToLowerInvariant();
         var words = new List<string>();

         while (state.Length > 0)
         {
            var candidate = cSymbolWords.FirstOrDefault(e => state.StartsWith(e));
            if (candidate == null)
            {
               words.Add(state);
               break;
            }

            words.Add(cSymbolAlias.TryGetValue(candidate, out var alias) ? alias : candidate == "snow" ? candidate : $"{Char.ToUpperInvariant(candidate[0])}{candidate.Substring(1)}");
            state = state.Substring(candidate.Length);
         }

         return String.Join(" ", words);
      }

      /// <summary>
      /// AssumeUniversal treats a time without an offset as UTC before converting it to local time;
      /// empty or unparseable text gives DateTime.MinValue.
      /// </summary>
      private static DateTime parseTime(string value)
      {
         return (String.IsNullOrEmpty(value) || !DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var offset)) ? DateTime.MinValue : offset.LocalDateTime;
      }
   }
}
