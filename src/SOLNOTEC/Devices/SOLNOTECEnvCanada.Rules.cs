using System.Linq;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices {
	public partial class SOLNOTECEnvCanada {

		#region Private Methods

		/// <summary>
		/// A usable site has an id, a name and a point.
		/// </summary>
		/// <param name="feature"></param>
		/// <returns></returns>

		private static bool isUsableSite(GeoFeature feature) =>
			!string.IsNullOrEmpty(feature?.Id) && !string.IsNullOrEmpty(feature.Properties?.Name?.English) && (feature.Geometry?.Coordinates?.Count ?? 0) >= 2;

		/// <summary>
		/// A usable forecast period has a period name.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>

		private static bool isUsableForecast(ForecastItem item) => !string.IsNullOrEmpty(item?.Period?.Name?.English);

		/// <summary>
		/// An active warning is of one of the alert types.
		/// </summary>
		/// <param name="warning"></param>
		/// <returns></returns>

		private static bool isActiveWarning(WarningItem warning) => mAlertTypes.Contains((warning?.Type?.English ?? string.Empty).Trim().ToLowerInvariant());

		/// <summary>
		/// Make an alert of a warning.
		/// </summary>
		/// <param name="warning"></param>
		/// <returns></returns>

		private static SOLNOTECWeatherAlert toAlert(WarningItem warning) => new SOLNOTECWeatherAlert() {
			summary = eventName(warning.Description?.English),
			expires = parseTime(warning.ExpiryTime?.English),
			severity = alertPriority(warning.Type?.English, warning.AlertColourLevel?.English)
		};

		/// <summary>
		/// A word that names the event: one of the alert types.
		/// </summary>
		/// <param name="word"></param>
		/// <returns></returns>

		private static bool isNameWord(string word) => mAlertTypes.Contains(word.ToLowerInvariant());

		/// <summary>
		/// A word for display: its first letter upper case, the rest lower case.
		/// </summary>
		/// <param name="word"></param>
		/// <returns></returns>

		private static string formatWord(string word) => char.ToUpperInvariant(word[0]) + word.Substring(1).ToLowerInvariant();

		#endregion
	}
}
