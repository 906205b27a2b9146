#region Using Directives

using System;
using System.Threading;

using Utils.Common.Logging;

#endregion

namespace Utils.Common
{
	/// <summary>
	/// Reusable timer.
	/// </summary>
	public sealed class ResettableTimer : Disposable
	{
		#region Fields

		private TimeSpan _period;
		private Timer _timer;
		private bool _needReset;

		private readonly SyncRoot _syncRoot = new SyncRoot();

		#endregion

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <remarks>
		/// <see cref="Period"/> is being set to 30 seconds.
		/// </remarks>
		public ResettableTimer()
		{
			Period = TimeSpan.FromSeconds(30);
		}

		/// <summary>
		/// How periodic the timer is. By default 30 secs.
		/// </summary>
		public TimeSpan Period
		{
			get { return _period; }
			set
			{
				_period = value;
				// Changing Period also restarts a running countdown from the new full period.
				_timer?.Change(_period, _period);
			}
		}

		/// <summary>
		/// Subscribe to events.
		/// </summary>
		public event Action Activated;

		/// <summary>
		/// Reset timer.
		/// </summary>
		/// <remarks>
		/// If the periodic event <see cref="Activated"/> did not rised and the timer already is counting, the timer will be reset.
		/// </remarks>
		public void Reset()
		{
			lock (_syncRoot)
			{
				if (_timer != null)
				{
					// A running timer is not restarted here; the next tick only clears this flag,
					// so Activated is delayed by one more period.
					_needReset = true;
				}
				else
				{
					_needReset = false;
					// A new timer is created only when none is running, after the last activation
					// or before the first one.
					_timer = new Timer(OnTimer, null, _period, _period);
				}
			}
		}

		/// <summary>
		/// Swift the timer ahead.
		/// </summary>
		public void Flush()
		{
			lock (_syncRoot)
			{
				if (_timer == null)
					return;

				_needReset = false;
				// With a due time of zero, the callback runs at once and activates, because the
				// reset flag has just been cleared.
				_timer.Change(TimeSpan.Zero, _period);
			}
		}

		private void OnTimer(object state)
		{
			var needActivate = false;

			lock (_syncRoot)
			{
				// A tick queued before the timer was stopped belongs to no countdown.
				if (_timer == null)
					return;

				if (_needReset)
				{
					_needReset = false;
				}
				else
				{
					// disposing is impossible because of _syncRoot
					_timer?.Dispose();
					_timer = null;

					// The timer is one-shot per Reset: it is disposed before Activated is raised,
					// and Reset must be called to arm it again.
					needActivate = true;
				}
			}

			if (!needActivate)
				return;

			try
			{
				// The handler runs outside the lock, so it can call Reset or Flush without
				// deadlocking.
				Activated?.Invoke();
			}
			catch (Exception ex)
			{
				// Handler exceptions are logged so they do not escape on a thread-pool thread,
				// where they would end the process.
				LoggerHelper.LogError(this, "Timer activation failed.", ex);
			}
		}

		/// <summary>
		/// Dispose timer resources.
		/// </summary>
		protected override void OnDisposeManaged()
		{
			lock (_syncRoot)
			{
				if (_timer == null)
					return;

				// A callback that is already queued finds no timer and does not raise Activated
				// after disposal.
				_needReset = true;
				_timer.Dispose();
				_timer = null;
			}
		}
	}
}
