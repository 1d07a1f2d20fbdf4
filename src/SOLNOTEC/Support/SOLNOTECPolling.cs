using System;
using System.Threading;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// Calls onTimedout once every period after Start, until Dispose. A tick starts only after
	/// the one before it ended, so ticks never overlap.
	/// </summary>
	public class SOLNOTECPolling : IDisposable
	{
		public Action<string>? onConsole;
		public Action<string, Exception>? onException;
		public Action? onTimedout;

		private readonly object sync = new object();
		private Timer? timer;
		private int period;
		/// <summary>
		/// Polls in a row that failed; 0 after one that succeeded.
		/// </summary>
		private int failures;

		public void Start(int seconds)
		{
			onConsole?.Invoke($"{nameof(SOLNOTECPolling)}.{nameof(Start)} {seconds} s");
			lock (sync)
			{
				timer?.Dispose();
				period = Math.Max(seconds, 1) * 1000;
				timer = new Timer(tick, null, period, Timeout.Infinite);
			}
		}

		public void Succeeded()
		{
			failures = 0;
		}

		public void Failed()
		{
			failures++;
			onConsole?.Invoke($"{nameof(SOLNOTECPolling)} {failures} failed in a row");
		}

		public void Dispose()
		{
			lock (sync)
			{
				timer?.Dispose();
				timer = null;
			}
		}

		private void tick(object? state)
		{
			try { onTimedout?.Invoke(); }
			catch (Exception e) { onException?.Invoke(nameof(SOLNOTECPolling), e); }

			lock (sync) { timer?.Change(period, Timeout.Infinite); }
		}
	}
}
