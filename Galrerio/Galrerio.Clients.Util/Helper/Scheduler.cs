/*
 * Wraps System.Timers.Timer behind IScheduler. SetTimer builds a repeating timer that is already
 * running, and the other methods take that timer to stop, restart or dispose it. Each method
 * rejects a null timer or handler, or an interval of zero or less, with a plain Exception.
 */
#region

using Galrerio.Clients.Contract;
using System;
using System.Timers;

#endregion

namespace Galrerio.Clients.Util.Helper
{
	public class Scheduler : IScheduler
	{
		public Timer SetTimer(double interval, ElapsedEventHandler e)
		{
			if (interval <= 0)
				throw new Exception("Timer interval is invalid");
			if (e == null)
				throw new Exception("Timer elapsed event handler is invalid");

			var timer = new Timer(interval);
			timer.Elapsed += e;
			// AutoReset makes the handler fire every interval rather than once, and setting
			// Enabled starts the timer at once.
			timer.AutoReset = true;
			timer.Enabled = true;
			return timer;
		}

		public Timer StopTimer(Timer timer)
		{
			if (timer == null)
				throw new Exception("Timer is invalid");
			timer.Stop();
			return timer;
		}

		public Timer StartTimer(Timer timer)
		{
			if (timer == null)
				throw new Exception("Timer is invalid");
			timer.Start();
			return timer;
		}

		public Timer ResetTimer(Timer timer)
		{
			if (timer == null)
				throw new Exception("Timer is invalid");
			// Stopping before starting begins the interval count again from zero.
			timer.Stop();
			timer.Start();
			return timer;
		}

		public void DisposeTimer(Timer timer)
		{
			if (timer == null)
				throw new Exception("Timer is invalid");
			timer.Stop();
			timer.Dispose();
		}
	}
}
