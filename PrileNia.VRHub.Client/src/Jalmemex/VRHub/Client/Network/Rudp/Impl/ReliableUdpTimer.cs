using System;
using System.Threading;

namespace Jalmemex.VRHub.Client.Network.Rudp.Impl
{
	/// <summary>
	/// Work run when the timer fires.
	/// </summary>
	public delegate void TimerRun();

	/// <summary>
	/// Runs a TimerRun on the thread pool once after a delay, or periodically; a new Schedule
	/// replaces the previous one. A run already started when Cancel is called still finishes.
	/// </summary>
	public class ReliableUdpTimer : IDisposable
	{
		private readonly object sync = new object();

		private readonly TimerRun run;

		private Timer timer;

		private int generation;

		private bool periodic;

		public ReliableUdpTimer(TimerRun run)
		{
			this.run = run;
		}

		/// <summary>
		/// True from Schedule until a one-time run starts or Cancel.
		/// </summary>
		public bool IsScheduled
		{
			get
			{
				lock (sync)
				{
					return timer != null;
				}
			}
		}

		public void Schedule(int delay)
		{
			Schedule(delay, Timeout.Infinite);
		}

		public void Schedule(int delay, int period)
		{
			lock (sync)
			{
				Cancel();
				int scheduled = ++generation;
				periodic = period != Timeout.Infinite;
				timer = new Timer(state => Fire(scheduled), null, Math.Max(0, delay), period);
			}
		}

		public void Cancel()
		{
			lock (sync)
			{
				generation++;
				if (timer != null)
				{
					timer.Dispose();
					timer = null;
				}
			}
		}

		public void Dispose()
		{
			Cancel();
		}

		private void Fire(int scheduled)
		{
			lock (sync)
			{
				if (scheduled != generation)
				{
					return;
				}
				if (!periodic)
				{
					timer.Dispose();
					timer = null;
				}
			}
			run();
		}
	}
}
