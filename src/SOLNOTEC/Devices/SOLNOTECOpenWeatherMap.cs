/*
 * Connects one latitude/longitude pair to the OpenWeatherMap web API and keeps its weather current
 * by polling. Link disposes any earlier session, stores the trimmed key and rounded coordinates,
 * opens a JSON client, resolves a display name by reverse geocoding and fetches the weather once.
 * Only when that fetch does not fail does it announce the location and start the poll timer. Each
 * tick refetches and reports an update, and the location is marked offline only after
 * cOfflineFailures failures in a row. Dispose stops the timer first, then the client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
    public partial class SOLNOTECOpenWeatherMap : SOLNOTECBaseActions
    {
        public const string cBaseUrl = "https://api.openweathermap.org/";

        public const int cPollSeconds = 600;

        /// <summary>
        /// With 3, one or two failures in a row leave the online state unchanged, and the third
        /// marks the location offline.
        /// </summary>
        public const int cOfflineFailures = 3;

        public const int cForecastDays = 7;

        private double currentLatitude;

        private double currentLongitude;

        private OwmLocation currentLocation;

        private JsonHttpClient http;

        private SOLNOTECPolling polling;

        private int failureCount;

        private int pollInterval = cPollSeconds;

        private string token = string.Empty;

        public SOLNOTECOpenWeatherMap()
        {
        }

        public double Latitude
        {
            get
            {
                return currentLatitude;
            }
        }

        private void SetLatitude(double value)
        {
            currentLatitude = value;
        }

        public double Longitude
        {
            get
            {
                return currentLongitude;
            }
        }

        private void SetLongitude(double value)
        {
            currentLongitude = value;
        }

        public OwmLocation Location
        {
            get
            {
                return currentLocation;
            }
        }

        private void SetLocation(OwmLocation value)
        {
            currentLocation = value;
        }

        public override int pollingSeconds
        {
            get
            {
                return pollInterval;
            }
            set
            {
                pollInterval = value;
            }
        }

        public override string ToString()
        {
            return Location?.Name ?? "OpenWeatherMap";
        }

        /// <summary>
        /// Objects that already exist get the callback now, and the ones Link creates later copy
        /// onConsole, so calling this before or after Link reaches them all.
        /// </summary>
        public void setConsole(Action<string> console)
        {
            onConsole = console;
            onConsole?.Invoke("OpenWeatherMap");
            if (http != null)
            {
                http.onConsole = console;
            }
            if (polling != null)
            {
                polling.onConsole = console;
            }
            if (Location != null)
            {
                Location.onConsole = console;
            }
        }

        /// <summary>
        /// Returns true only when the first fetch did not fail. A null or blank key raises
        /// onInvalidToken and returns false before any request is made. An exception goes to
        /// onException and also returns false.
        /// </summary>
        public bool Link(string apiKey, double latitude, double longitude)
        {
            onConsole?.Invoke(string.Format("Link: {0} {1}", latitude, longitude));
            try
            {
                // Disposing first lets Link be called again for new coordinates or a new key
                // without an old timer still polling.
                Dispose();
                token = (apiKey?.Trim() ?? string.Empty);
                // Rounding to four decimals gives the ID and every query one fixed text, e.g.
                // 45.421530 becomes 45.4215.
                SetLatitude(Math.Round(latitude, 4));
                SetLongitude(Math.Round(longitude, 4));
                isLinked = false;
                if (token == string.Empty)
                {
                    onInvalidToken?.Invoke();
                    return false;
                }
                http = new JsonHttpClient(false, true);
                http.onConsole = onConsole;
                http.onException = onException;
                http.Link("api.openweathermap.org", 0, "openweathermap");
                onBegin?.Invoke();
                // The name lookup goes through http, so the client must be linked before this
                // line.
                SetLocation(new OwmLocation(Format(Latitude) + "," + Format(Longitude), FetchName()));
                Location.onConsole = onConsole;
                Location.onException = onException;
                bool failed = false;
                bool available = FetchWeather(out failed);
                // If the first fetch failed, no location is announced, no timer starts and
                // isLinked stays false.
                if (!failed)
                {
                    SetAvailable(available);
                    onAdd?.Invoke(Location);
                    polling = new SOLNOTECPolling();
                    polling.onConsole = onConsole;
                    polling.onException = onException;
                    polling.onTimedout = OnTimedOut;
                    polling.Start(Math.Max(pollingMin, pollingSeconds));
                    isLinked = true;
                }
                onEnd?.Invoke();
                return !failed;
            }
            catch (Exception ex)
            {
                onException?.Invoke("Link", ex);
            }
            return false;
        }

        /// <summary>
        /// The timer is disposed first so that no tick starts on a closed client. Both fields are
        /// nulled even if disposal throws, which makes refresh return early afterwards.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("Dispose");
            try
            {
                polling?.Dispose();
                http?.Dispose();
            }
            catch (Exception ex)
            {
                onException?.Invoke("Dispose", ex);
            }
            polling = null;
            http = null;
        }

        private static string Format(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private string QueryString()
        {
            return "lat=" + Format(Latitude) + "&lon=" + Format(Longitude) + "&appid=" + Uri.EscapeDataString(token);
        }

        /// <summary>
        /// Asks for one reverse-geocoding match and returns "Name, State", or "Name, Country" when
        /// there is no state, e.g. "Ottawa, Ontario". With no usable match, the coordinate pair
        /// itself becomes the name.
        /// </summary>
        private string FetchName()
        {
            onConsole?.Invoke("FetchName");
            List<LocationInfo> list = http.getJSON<List<LocationInfo>>("geo/1.0/reverse?" + QueryString() + "&limit=1", 3);
            LocationInfo info = (list != null) ? list.FirstOrDefault() : null;
            string result;
            if (info == null || string.IsNullOrEmpty(info.Name))
            {
                result = Format(Latitude) + "," + Format(Longitude);
            }
            else
            {
                if (!string.IsNullOrEmpty(info.State))
                {
                    result = info.Name + ", " + info.State;
                }
                else
                {
                    result = info.Name + ", " + info.Country;
                }
            }
            return result;
        }

        /// <summary>
        /// A success clears the failure count and marks the location online. A failure counts up
        /// and marks it offline on the third in a row. The timer is told the outcome either way,
        /// and onUpdate fires after every tick.
        /// </summary>
        private void OnTimedOut()
        {
            onConsole?.Invoke("Timedout");
            bool failed;
            if (FetchWeather(out failed))
            {
                failureCount = 0;
                polling?.Succeeded();
                SetAvailable(true);
            }
            else
            {
                polling?.Failed();
                failureCount++;
                if (failureCount >= cOfflineFailures)
                {
                    SetAvailable(false);
                }
            }
            onUpdate?.Invoke(Location);
        }

        /// <summary>
        /// Runs one immediate fetch outside the timer, and is skipped before Link or after Dispose.
        /// A failure here neither counts toward going offline nor marks the location offline.
        /// </summary>
        public void refresh()
        {
            onConsole?.Invoke("refresh");
            if (http == null || Location == null)
            {
                return;
            }
            bool failed;
            if (FetchWeather(out failed))
            {
                SetAvailable(true);
            }
            onUpdate?.Invoke(Location);
        }

        private void SetAvailable(bool value)
        {
            onConsole?.Invoke("SetAvailable: " + value.ToString());
            Location.isAvailable = value;
            isOnline = value;
        }

        /// <summary>
        /// Zero or negative seconds return DateTime.MinValue. Otherwise the seconds after the Unix
        /// epoch are taken in UTC and shifted to local time.
        /// </summary>
        private static DateTime FromUnixTime(long seconds)
        {
            if (seconds > 0L)
            {
                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                epoch = epoch.AddSeconds(seconds);
                return epoch.ToLocalTime();
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Lowercasing first matters because ToTitleCase leaves all-caps words alone, so "LIGHT
        /// RAIN" becomes "Light Rain". Null or empty input gives the empty string.
        /// </summary>
        private static string TitleCase(string text)
        {
            string result;
            if (!string.IsNullOrEmpty(text))
            {
                result = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());
            }
            else
            {
                result = string.Empty;
            }
            return result;
        }
    }
}
