using System;
using System.IO;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// Debug log: while started, each line is appended to the day's file under
	/// SOLNOTECFile.getSOLNOTECLogger; every line also goes to displayMessage.
	/// </summary>
	public class SOLNOTECLogger
	{
		public Action<string>? displayMessage;

		private readonly object sync = new object();
		private bool started;

		/// <summary>
		/// The file that lines are written to now.
		/// </summary>
		public string fileName { get => Path.Combine(SOLNOTECFile.getSOLNOTECLogger, $"{DateTime.Now:yyyy-MM-dd}.log"); }

		public void Start()
		{
			SOLNOTECFile.EnsureDirectory(SOLNOTECFile.getSOLNOTECLogger);
			lock (sync) { started = true; }
		}

		public void Stop()
		{
			lock (sync) { started = false; }
		}

		public void Log(string message)
		{
			lock (sync)
			{
				if (started) { File.AppendAllText(fileName, $"{DateTime.Now:HH:mm:ss.fff} {message}{Environment.NewLine}"); }
			}
			displayMessage?.Invoke(message);
		}
	}
}
