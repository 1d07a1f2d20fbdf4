namespace SOLNOTEC.Support
{
	/// <summary>
	/// Receives an analogue object's new value.
	/// </summary>
	public delegate void SOLNOTECAnalogChanged(ushort value);

	public partial class SOLNOTECAnalog
	{
		/// <summary>
		/// One step of a held Raise or Lower, started by holdRaise after startTimer ms; it steps
		/// again every incrementTimer ms while the same hold lasts and the value can still move.
		/// </summary>
		private void timerElapsed(bool raise, int identity)
		{
			lock (syncUValue)
			{
				// A tick of a timer that was since stopped or replaced is ignored.
				if (identity != timerIdentity || timer == null) { return; }
				if (incrementHelper(raise))
				{
					timer.Interval = System.Math.Max((int)timerIncrement, 1);
					timer.Start();
				}
				else { stopTimer(); }
			}
			update();
		}
	}
}
