/*
 * Keeps one ushort level between Min and Max and reports its changes through onAnalog. Values
 * arrive through updateAnalog, through hold-to-step Raise and Lower, or through a timed Ramp. Each
 * path sets the value under syncUValue, which bumps changeIdentity, and then calls update, which
 * raises the event outside the lock. Static helpers convert between 0 to 100 percent and 0 to
 * 65535.
 */
using System;
using System.Threading;
using System.Timers;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// This class contains analogue processing.
	/// Values are expected to be in any range between Min and Max.
	/// 
	/// Add an event SOLNOTECAnalogChanged to recevie this analgoue object's values.
	/// Pass inputs to updateAnalog.
	/// Ramp and adjust uShortValue.
	/// Update delity and startup timing using properties incrementTimer and startTimer if necessary.
	/// </summary>
	public partial class SOLNOTECAnalog : IDisposable
	{
		public event SOLNOTECAnalogChanged? onAnalog;
		public Action<string, Exception>? onException;

		public const ushort Crestron0Percent = 0;
		/// <summary>
		/// At 658 units per percent, 99 percent is 65142, and only 100 percent maps to the full
		/// 65535.
		/// </summary>
		public const ushort Crestron1Percent = 658;
		public const ushort Crestron99Percent = Crestron1Percent * 99;
		public const ushort Crestron100Percent = 65535;

		private ushort minimum;
		private ushort maximum;
		private ushort timerIncrement;
		private ushort timerStart;
		private ushort uValue;
		private readonly object syncUValue = new object();

		private System.Timers.Timer? timer;
		/// <summary>
		/// Bumped by every stopTimer call; each timer callback compares it with the value it
		/// captured when created.
		/// </summary>
		private int timerIdentity;
		/// <summary>
		/// Set to 1 while a thread is inside update's send loop, and 0 otherwise.
		/// </summary>
		private int updateIdentity;
		/// <summary>
		/// changeIdentity counts value changes, and sentIdentity holds the last count sent, so
		/// equal values mean nothing is pending.
		/// </summary>
		private int changeIdentity;
		private int sentIdentity;

		public SOLNOTECAnalog()
		{
			Min = 0;
			Max = 100;
			incrementTimer = 100;
			startTimer = 250;
		}

		public ushort Min { get => minimum; set => minimum = value; }
		public ushort Max { get => maximum; set => maximum = value; }
		public ushort incrementTimer { get => timerIncrement; set => timerIncrement = value; }
		public ushort startTimer { get => timerStart; set => timerStart = value; }
		/// <summary>
		/// Setting this directly does not bump changeIdentity, so no onAnalog event follows.
		/// </summary>
		public ushort uShortValue
		{
			get { lock (syncUValue) { return uValue; } }
			set { lock (syncUValue) { uValue = value; } }
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", base.ToString(), uShortValue);
		}

		public void Raise(bool press)
		{
			if (press) { holdRaise(true); return; }
			Stop();
		}

		public void Lower(bool press)
		{
			if (press) { holdRaise(false); return; }
			Stop();
		}

		public void updateAnalog(ushort analog)
		{
			lock (syncUValue) { setUValue(analog); }
			update();
		}

		public void Stop()
		{
			lock (syncUValue) { stopTimer(); }
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// Moves to the target over about two seconds: the period is 2000 ms per unit of distance,
		/// floored at 150 ms with several units per tick. From 0 to 10 gives period 200, 1 step and
		/// ten ticks. From 0 to 100 gives period 20, so steps = round(7.5) + 1 = 9 at 150 ms, about
		/// twelve ticks. An equal target still bumps changeIdentity and sends one event.
		/// </summary>
		public void Ramp(ushort target)
		{
			lock (syncUValue)
			{
				stopTimer();

				ushort old = uValue;
				if (target == old) { setUValue(target); }
				else
				{
					double period = 2000d / Math.Abs(target - old);
					int steps = 1;
					if (period < 150)
					{
						steps = (int)Math.Round(150 / period) + 1;
						period = 150;
					}
					bool high = target > old;

					int t = timerIdentity;
					timer = new System.Timers.Timer(period) { AutoReset = true };
					timer.Elapsed += (o, a) =>
					{
						lock (syncUValue)
						{
							// A tick from a timer that has since been stopped or replaced is
							// ignored, because each stopTimer call bumps timerIdentity.
							if (t != timerIdentity) { return; }
							// The sums are ints, so the comparisons cannot wrap, and the last tick
							// lands exactly on the target and stops the timer.
							if (high) { setUValue(uValue + steps < target ? (ushort)(uValue + steps) : target); }
							else { setUValue(uValue - steps > target ? (ushort)(uValue - steps) : target); }
							if (uValue == target) { stopTimer(); }
						}
						update();
					};
					timer.Start();
					return;
				}
			}
			update();
		}

		/// <summary>
		/// CONVERTS A INT(0-100)( INTO CRESTRON 0-65535)
		/// </summary>
		/// <param name="percentage"></param>
		/// <returns></returns>
		public static ushort ToCrestron(int percentage)
		{
			// Values outside 0 to 100 are clamped; for example, 50 gives 32900.
			if (percentage <= 0) { return Crestron0Percent; }
			if (percentage >= 100) { return Crestron100Percent; }
			return (ushort)(percentage * Crestron1Percent);
		}

		/// <summary>
		/// CONVERTS A CRESTRON 0-65535 INTO INT(0-100)
		/// </summary>
		/// <param name="percentage"></param>
		/// <returns></returns>
		public static ushort FromCrestron(ushort percentage)
		{
			if (percentage == Crestron100Percent) { return 100; }
			// Rounds to the nearest percent: 32900 gives 50, and 329 gives 1.
			return (ushort)(percentage / (float)Crestron1Percent + 0.5f);
		}

		public static short Scale(short value, short inLow, short inHigh, short outLow, short outHigh)
		{
			// An empty input range returns outLow instead of dividing by zero. Otherwise the
			// mapping is linear and truncated, for example Scale(5, 0, 10, 0, 100) is 50.
			if (inHigh == inLow) { return outLow; }
			return (short)(((float)(value - inLow) / (inHigh - inLow)) * (outHigh - outLow) + outLow);
		}

		public ushort IncrementCrestron(ushort percentage)
		{
			if (percentage < Max) { percentage++; }
			return percentage;
		}

		public ushort DecrementCrestron(ushort percentage)
		{
			if (percentage > Min) { percentage--; }
			return percentage;
		}

		private void holdRaise(bool raise)
		{
			// Takes one step at once. The one-shot timer, at least 1 ms long, starts only if that
			// step left room before the limit, and it passes its captured identity to
			// timerElapsed.
			lock (syncUValue)
			{
				stopTimer();
				if (incrementHelper(raise))
				{
					int t = timerIdentity;
					timer = new System.Timers.Timer(Math.Max((int)timerStart, 1)) { AutoReset = false };
					timer.Elapsed += (o, a) => timerElapsed(raise, t);
					timer.Start();
				}
			}
			update();
		}
		private bool incrementHelper(bool raise)
		{
			ushort analog = uValue;
			ushort next;
			if (raise) { next = analog < Max ? (ushort)(analog + 1) : Max; }
			else { next = analog > Min ? (ushort)(analog - 1) : Min; }
			setUValue(next);
			// With Max 100 and a value of 99, raising gives 100 and returns false, so no hold
			// timer starts.
			return raise ? next < Max : next > Min;
		}

		private void setUValue(ushort uanalog)
		{
			uValue = uanalog;
			changeIdentity++;
		}

		private void stopTimer()
		{
			// Bumped even when no timer exists, so any tick already queued from a disposed timer
			// is ignored.
			timerIdentity++;
			if (timer == null) { return; }
			timer.Stop();
			timer.Dispose();
			timer = null;
		}

		private void update()
		{
			// Only one thread sends at a time, because the CompareExchange wins only when
			// updateIdentity was 0. A losing caller returns and relies on the winner to send its
			// change. Each pass sends only the newest value, so rapid changes collapse into fewer
			// events.
			while (Interlocked.CompareExchange( ref updateIdentity, 1, 0) == 0)
			{
				try
				{
					while (true)
					{
						ushort analog = 0;
						lock (syncUValue)
						{
							if (changeIdentity == sentIdentity) { break; }
							sentIdentity = changeIdentity;
							analog = uValue;
						}
						try { onAnalog?.Invoke(analog); }
						catch (Exception e) { onException?.Invoke(nameof(SOLNOTECAnalog), e); }
					}
				}
				finally
				{
					Volatile.Write(ref updateIdentity, 0);
				}

				// Rechecked after the flag is released, because a change whose own update lost the
				// race just before the release would otherwise never be sent.
				lock (syncUValue) { if (changeIdentity == sentIdentity) { break; } }
			}
		}
	}
}
