namespace SOLNOTEC.BaseClass {
	/// <summary>
	/// A device shown as a list of buttons.
	/// </summary>
	public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice {

		/// <summary>
		/// Constructor.
		/// </summary>

		public SOLNOTECListButtonsDevice() {}
	}
}
