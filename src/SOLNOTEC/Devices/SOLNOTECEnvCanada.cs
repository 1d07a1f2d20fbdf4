using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices {
	public partial class SOLNOTECEnvCanada : SOLNOTECBaseActions {

		#region Properties

		public string UserAgent { get; set; } = @"SOLNOTEC/1.0 (SIMPL# driver; info@weather-driver.example)";

		public double Latitude { get; private set; } = 0;

		public double Longitude { get; private set; } = 0;

		public string CityId { get; private set; } = string.Empty;

		public EcLocation Location { get; private set; } = null;

		#endregion

		#region Constants

		public const string cBaseUrl = @"https://api.weather.gc.ca/";
		public const string cCollection = @"collections/citypageweather-realtime/items";

		public const int cPollSeconds = 300;
		public const int cOfflineFailures = 3;
		public const int cForecastDays = 7;

		public const double cSearchDegrees = 0.5;
		public const double cWideDegrees = 3.0;

		#endregion

		#region Events

		public Action onLocationNotFound;

		#endregion

		#region Variables

		private JsonHttpClient mHttp = null;

		private SOLNOTECPolling mOnline = null;

		private int mFailures = 0;

		/// <summary>
		/// Order matters only as the lookup list; alertPriority checks the same keys itself.
		/// </summary>
		private static readonly string[] mAlertTypes = new string[] { ResourceCache.Get(-179637660), ResourceCache.Get(-179637743), ResourceCache.Get(-179637758) };

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>

		public SOLNOTECEnvCanada() {}

		/// <summary>
		/// Represent this instance as a string.
		/// </summary>
		/// <returns></returns>

		public override string ToString() => Location?.Name ?? @"n/a";

		/// <summary>
		/// Set a console function and push it through all dependency classes.
		/// </summary>
		/// <param name="console"></param>

		public void setConsole(Action<string> console) {

			onConsole = console;
			onConsole?.Invoke(@"setConsole(Action<string> console)"); //@@TRACE

			if (mHttp != null) mHttp.onConsole = console;
			if (mOnline != null) mOnline.onConsole = console;
			if (Location != null) Location.onConsole = console;
		}

		/// <summary>
		/// Link to a location and start the online polling.
		/// </summary>
		/// <param name="latitude">Latitude</param>
		/// <param name="longitude">Longitude</param>
		/// <returns></returns>

		public bool Link(double latitude, double longitude) {

			onConsole?.Invoke($@"Link({latitude}, {longitude})"); //@@TRACE
			try {
				// Drops any previous poller and HTTP client so a repeated Link never leaves two
				// timers polling.
				Dispose();

				// Rounded to four decimals, about 11 m, before building the search box and
				// distances.
				Latitude = Math.Round(latitude, 4);
				Longitude = Math.Round(longitude, 4);
				isLinked = false;
				Location = null;
				CityId = string.Empty;

				mHttp = new JsonHttpClient(false, true);
				mHttp.onConsole = onConsole;
				mHttp.onException = onException;
				mHttp.Link(cBaseUrl, 0, cCollection);
				// The service expects an identifying User-Agent; requests may be refused without
				// one.
				mHttp.AddDefaultHeader(@"User-Agent", UserAgent);

				onBegin?.Invoke();

				var _bLinked = Search();

				if (_bLinked) {

					// A failed first fetch still links and starts polling, but marks the device
					// offline.
					setOnline(Fetch());

					// Raised only after the first refresh, so subscribers receive a populated
					// device.
					onAdd?.Invoke(Location);

					mOnline = new SOLNOTECPolling();
					mOnline.onConsole = onConsole;
					mOnline.onException = onException;
					mOnline.onTimedout = Timedout;
					mOnline.Start(cPollSeconds);

					isLinked = true;
				}

				onEnd?.Invoke();

				return _bLinked;

			} catch (Exception ex) {

				onException?.Invoke(@"Link()", ex);
			}

			// Reached only when an exception was thrown; onEnd is then not raised.
			return false;
		}

		/// <summary>
		/// Dispose of all dependency classes.
		/// </summary>

		public override void Dispose() {

			onConsole?.Invoke(@"Dispose()"); //@@TRACE

			try {

				mOnline?.Dispose();
				mHttp?.Dispose();

			} catch (Exception ex) { onException?.Invoke(@"Dispose()", ex); }

			// Cleared even when Dispose throws, so refresh() and Link see no half-disposed client.
			mOnline = null;
			mHttp = null;
		}

		/// <summary>
		/// Turn a warning description into a readable event name.
		/// </summary>
		/// <param name="description"></param>
		/// <returns></returns>

		public static string eventName(string description) {

			var _text = (description ?? string.Empty).Trim();
			// Text after the separator becomes the leading words, followed by the filtered words
			// before it; the + 3 assumes the separator is three characters long.
			var _split = _text.IndexOf(ResourceCache.Get(-179636399), StringComparison.Ordinal);

			if (_split < 0) return formatWords(_text);

			var _prefix = string.Join(@" ", _text.Substring(0, _split).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(isNameWord));

			return formatWords(_text.Substring(_split + 3) + @" " + _prefix);
		}

		/// <summary>
		/// Manually refresh the data without waiting for the poller.
		/// </summary>

		public void refresh() {

			onConsole?.Invoke(@"refresh()"); //@@TRACE

			// Nothing to fetch before a successful Link; also guards setOnline, which dereferences
			// Location.
			if (mHttp == null || Location == null) return;

			// A failed manual refresh does not set offline or count towards the failure limit;
			// only the poller does.
			if (Fetch()) setOnline(true);

			onUpdate?.Invoke(Location);
		}

		#region Private Methods

		/// <summary>
		/// Invariant decimal formatting for the bbox query string.
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>

		private static string dec(double v) => v.ToString(CultureInfo.InvariantCulture);

		/// <summary>
		/// Find the nearest forecast site, widening the search box if none is found.
		/// The search is bbox based, so the nearest site is computed after the
		/// fetch rather than by the service.
		/// </summary>
		/// <returns></returns>

		private bool Search() {

			onConsole?.Invoke($@"Search() lat {Latitude} lon {Longitude}"); //@@TRACE

			// Tries a 0.5 degree half-width box, about 1 by 1 degree, then a 3 degree one, 6 by 6
			// degrees, and stops at the first box holding a usable site.
			foreach (var _half in new double[] { cSearchDegrees, cWideDegrees }) {

				// bbox order is min longitude, min latitude, max longitude, max latitude,
				// formatted invariantly so a comma decimal separator cannot corrupt the list.
				var _envelope = dec(Longitude - _half) + @"," + dec(Latitude - _half) + @"," +
					dec(Longitude + _half) + @"," + dec(Latitude + _half);

				var _result = mHttp.getJSON<GeoFeatureCollection>(cCollection + @"?bbox=" + _envelope, 3);

				// A failed request ends the search without trying the wider box and without
				// raising onLocationNotFound.
				if (!requestSucceeded(@"Search()")) return false;

				var _station = (_result?.Features ?? new List<GeoFeature>())
					.Where(isUsableSite)
					.OrderBy(nearest)
					.FirstOrDefault();

				if (_station != null) {

					CityId = _station.Id ?? string.Empty;
					Location = new EcLocation(CityId, _station.Properties?.Name?.English ?? CityId);

					Location.onConsole = onConsole;
					Location.onException = onException;
					// Set directly here; Location.isAvailable is set later by setOnline.
					isOnline = true;

					onConsole?.Invoke(@"Search() located " + CityId + @" " + Location.Name); //@@TRACE
					return true;
				}
			}

			onLocationNotFound?.Invoke();
			return false;
		}

		/// <summary>
		/// Squared flat earth distance from the search location, true pythagorean
		/// within the bbox. Longitude is compressed by the cosine of the latitude.
		/// </summary>
		/// <param name="latitude"></param>
		/// <param name="longitude"></param>
		/// <returns></returns>

		private double distance(double latitude, double longitude) {

			// One degree of longitude shrinks with latitude: at 45 degrees a 1 degree longitude
			// offset counts as about 0.707 degrees.
			var _lon = (longitude - Longitude) * Math.Cos(Latitude * Math.PI / 180d);
			var _lat = latitude - Latitude;

			// Left squared; ordering is unchanged so no square root is needed.
			return (_lon * _lon) + (_lat * _lat);
		}

		/// <summary>
		/// Distance of a site from the search location.
		/// </summary>
		/// <param name="feature"></param>
		/// <returns></returns>

		private double nearest(GeoFeature feature) => distance(feature.Geometry.Coordinates[1], feature.Geometry.Coordinates[0]);

		/// <summary>
		/// Handle a timed out poll.
		/// </summary>

		private void Timedout() {

			onConsole?.Invoke(@"Timedout()"); //@@TRACE

			if (Fetch()) {

				// Any success resets the count, so only consecutive failures take the device
				// offline.
				mFailures = 0;
				mOnline?.Succeeded();
				setOnline(true);

			} else {

				mOnline?.Failed();

				// With cOfflineFailures at 3, the third failed poll in a row, about 15 minutes at
				// 300 seconds, sets offline; further failures keep it offline.
				if (++mFailures >= cOfflineFailures) setOnline(false);
			}

			onUpdate?.Invoke(Location);
		}

		/// <summary>
		/// Fetch the current conditions, forecast and warnings of the located site.
		/// </summary>
		/// <returns></returns>

		private bool Fetch() {

			onConsole?.Invoke(ResourceCache.Get(-179637243) + CityId); //@@TRACE

			var _result = mHttp.getJSON<ForecastResponse>(ResourceCache.Get(-179637216) + CityId + ResourceCache.Get(-179636234), 3);

			if (!requestSucceeded(ResourceCache.Get(-179636248)) || _result?.Properties == null) return false;

			var _data = _result.Properties;
			var _current = _data.CurrentConditions;
			var _location = Location;

			// Readers locking the same device never see a half updated reading; requires Location
			// to be non-null.
			lock (_location) {

				if (_current != null) {

					var _speed = _current.Wind?.Speed?.Value?.EnglishValue;
					var _gust = _current.Wind?.Gust?.Value?.EnglishValue;

					_location.conditions = _current.Condition?.English ?? string.Empty;

					var _temperature = _current.Temperature?.Value?.EnglishValue;
					if (_temperature.HasValue) _location.temperature = _temperature.Value;

					var _humidity = _current.RelativeHumidity?.Value?.EnglishValue;
					if (_humidity.HasValue) _location.humidity = (long)Math.Round(_humidity.Value);

					// kPa to hPa
					var _pressure = _current.Pressure?.Value?.EnglishValue;
					// For example 101.3 kPa becomes 1013 hPa.
					if (_pressure.HasValue) _location.pressure = _pressure.Value * 10d;

					// km/h to m/s
					if (_speed.HasValue) _location.windSpeed = _speed.Value / 3.6;

					var _bearing = _current.Wind?.Bearing?.Value?.EnglishValue;
					if (_bearing.HasValue) _location.windDirection = (long)Math.Round(_bearing.Value);

					// Gust is never reported below the sustained speed; with no gust it equals the
					// speed.
					_location.windGust = _gust.HasValue ? Math.Max(_gust.Value / 3.6, _location.windSpeed) : _location.windSpeed;
					// Falls back to the document update time; an unparsable time gives
					// DateTime.MinValue.
					_location.updated = parseTime(_current.Timestamp?.English ?? _data.LastUpdated);
					_location.StationName = _current.Station?.Value?.English ?? string.Empty;
				}

				_location.forecast = toForecast(_data.ForecastGroup?.Forecasts);
				_location.alerts = toAlerts(_data.Warnings);
			}

			onConsole?.Invoke(string.Format(ResourceCache.Get(-179636328), _location)); //@@TRACE
			return true;
		}

		/// <summary>
		/// Fold the day and night periods into forecast days.
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>

		private static List<SOLNOTECWeatherForecast> toForecast(List<ForecastItem> items) {

			var _days = new List<SOLNOTECWeatherForecast>();

			if (items == null) return _days;

			// The first period is dated today whether it is a day or a night period.
			var _date = DateTime.Today;
			var _first = true;

			foreach (var _item in items.Where(isUsableForecast)) {

				var _night = (_item.Period?.Name?.English ?? string.Empty).EndsWith(ResourceCache.Get(-179636294), StringComparison.OrdinalIgnoreCase);

				// Only a day period after the first advances the date, so a night shares the date
				// of the day before it.
				if (!_night && !_first) _date = _date.AddDays(1d);
				_first = false;

				// First non-null temperature of the period, or 0 when none is present.
				var _temperature = (_item.Temperatures?.Temperatures?
					.Select(t => t?.Value?.EnglishValue)
					.FirstOrDefault(v => v.HasValue)).GetValueOrDefault();

				var _chance = parseChance(_item.AbbreviatedForecast?.PrecipChance);
				var _last = _days.LastOrDefault();

				// double.MinValue marks a day still waiting for its night low; it is filled once
				// only.
				if (_night && _last != null && _last.date == _date && _last.low == double.MinValue) {

					_last.low = _temperature;
					_last.precipChance = Math.Max(_last.precipChance, _chance);

				} else {

					_days.Add(new SOLNOTECWeatherForecast() {
						date = _date,
						conditions = _item.AbbreviatedForecast?.Summary?.English ?? string.Empty,
						icon = _item.AbbreviatedForecast?.Icon?.Url ?? string.Empty,
						high = _temperature,
						low = _night ? _temperature : double.MinValue,
						precipChance = _chance
					});
				}
			}

			foreach (var _day in _days) {
				// A day without a following night period keeps its high as the low.
				if (_day.low == double.MinValue) _day.low = _day.high;
			}

			// Periods are folded first, so seven entries cover seven calendar days.
			return _days.Take(cForecastDays).ToList();
		}

		/// <summary>
		/// Read a precipitation chance, either plain or wrapped in an object.
		/// </summary>
		/// <param name="token"></param>
		/// <returns>-1 when unknown</returns>

		private static long parseChance(JToken token) {

			// Cast to object so the null test is not routed through JToken operator overloads.
			if ((object)token == null) return -1;

			var _value = token.Type == JTokenType.Object ? token.SelectToken(ResourceCache.Get(-179636314)) : token;
			double _chance;

			// Invariant parsing so a decimal point reads correctly under any culture; for example
			// 40.0 gives 40.
			if ((object)_value == null || !double.TryParse(_value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out _chance)) return -1;

			return (long)Math.Round(_chance);
		}

		/// <summary>
		/// Convert the warnings into alerts.
		/// </summary>
		/// <param name="warnings"></param>
		/// <returns></returns>

		private static List<SOLNOTECWeatherAlert> toAlerts(List<WarningItem> warnings) =>
			(warnings ?? new List<WarningItem>()).Where(isActiveWarning).Select(toAlert).ToList();

		/// <summary>
		/// Format each word of a text.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>

		private static string formatWords(string text) =>
			string.Join(@" ", (text ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(formatWord));

		/// <summary>
		/// Map a warning type, or else its priority, onto an alert priority.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="priority"></param>
		/// <returns></returns>

		private static string alertPriority(string type, string priority) {

			var _type = (type ?? string.Empty).Trim().ToLowerInvariant();

			// The warning type takes precedence; the priority is used only when the type matches
			// none of these.
			if (_type == ResourceCache.Get(-179637758)) return ResourceCache.Get(-179636385);
			if (_type == ResourceCache.Get(-179637743)) return ResourceCache.Get(-179636407);
			if (_type == ResourceCache.Get(-179637660)) return ResourceCache.Get(-179636358);

			var _priority = (priority ?? string.Empty).Trim().ToLowerInvariant();

			if (_priority == ResourceCache.Get(-179636379)) return ResourceCache.Get(-179636407);
			if (_priority == ResourceCache.Get(-179636457)) return ResourceCache.Get(-179636358);

			return ResourceCache.Get(-179636477);
		}

		/// <summary>
		/// Parse a service timestamp into local time.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>

		private static DateTime parseTime(string text) {

			DateTimeOffset _time;

			// Text without an offset is read as UTC before conversion to local time.
			if (string.IsNullOrEmpty(text) || !DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out _time)) return DateTime.MinValue;

			return _time.LocalDateTime;
		}

		/// <summary>
		/// Set both online states together, so the driver and its location can
		/// never disagree about reachability.
		/// </summary>
		/// <param name="online"></param>

		private void setOnline(bool online) {

			onConsole?.Invoke($@"setOnline({online})"); //@@TRACE
			// Throws if Location is null; callers reach it only after Search has succeeded.
			Location.isAvailable = online;
			isOnline = online;
		}

		/// <summary>
		/// Check the status of the last response; any other than OK is reported through onError.
		/// </summary>
		/// <param name="stage"></param>
		/// <returns></returns>

		private bool requestSucceeded(string stage) {

			var _code = mHttp?.Response?.StatusCode;

			onConsole?.Invoke($@"requestSucceeded({stage}) [{_code}]"); //@@TRACE

			// Any code other than 200, or no response at all, counts as a failure and is reported
			// through onError.
			if (_code == HttpStatusCode.OK) return true;

			onError?.Invoke($@"{stage} failed [{(int?)_code} {_code}]");
			return false;
		}

		#endregion
	}
}
