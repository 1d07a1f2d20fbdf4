namespace SOLNOTEC.BaseClass {
	/// <summary>
	/// A device that reads temperature, humidity and pressure; each has flag states whether the
	/// matching value is read.
	/// </summary>
	public class SOLNOTECSensorDevice : SOLNOTECBaseDevice {

		#region Properties

		public bool isCelsius { get; set; } = true;

		public string pressureUnits { get; set; } = string.Empty;

		public bool hasTemperature { get; set; } = false;

		public double temperature { get; set; } = 0;

		public bool hasHumidity { get; set; } = false;

		public long humidity { get; set; } = 0;

		public bool hasPressure { get; set; } = false;

		public double pressure { get; set; } = 0;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>

		public SOLNOTECSensorDevice() {}
	}
}
