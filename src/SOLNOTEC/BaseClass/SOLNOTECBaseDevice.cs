using System;

namespace SOLNOTEC.BaseClass {
	/// <summary>
	/// Identity and availability of a device, with its console and exception callbacks.
	/// </summary>
	public class SOLNOTECBaseDevice {

		#region Properties

		public string ID { get; set; } = string.Empty;

		public string Name { get; set; } = string.Empty;

		public string Manufacturer { get; set; } = string.Empty;

		public string Model { get; set; } = string.Empty;

		public string URL { get; set; } = string.Empty;

		public bool isAvailable { get; set; } = false;

		#endregion

		#region Actions

		public Action<string> onConsole;

		public Action<string, Exception> onException;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>

		public SOLNOTECBaseDevice() {}
	}
}
