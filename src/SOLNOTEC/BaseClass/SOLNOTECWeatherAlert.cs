using System;

namespace SOLNOTEC.BaseClass {
	/// <summary>
	/// Holds one weather alert.
	/// </summary>

	public class SOLNOTECWeatherAlert {

		#region Properties

		public string summary { get; set; } = string.Empty;

		/// <summary>
		/// DateTime.MinValue when the source gives no expiry.
		/// </summary>
		public DateTime expires { get; set; } = DateTime.MinValue;

		public string severity { get; set; } = string.Empty;

		public string urgency { get; set; } = string.Empty;

		public string certainty { get; set; } = string.Empty;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>

		public SOLNOTECWeatherAlert() {}

		/// <summary>
		/// Represent this instance as a string.
		/// </summary>
		/// <returns></returns>

		public override string ToString() => String.Format(@"{0} - {1} {2} {3} until {4}", summary, severity, urgency, certainty, expires);
	}

	/// <summary>
	/// The kind of an individual weather sensor.
	/// </summary>

	public enum SOLNOTECWeatherSensorKind {
	}
}
