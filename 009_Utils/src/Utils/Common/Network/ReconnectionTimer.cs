/*
 * Retries a connect callback on a System.Threading.Timer whose interval grows with the number of
 * attempts, optionally only within a daily UTC window. Start arms the timer and allows one
 * attempt. Each tick calls connect at most once and then waits until Start is called again. Stop,
 * also called once isConnected reports true, disposes the timer and resets the attempt count.
 */
namespace Utils.Common.Network
{
	using Logging;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	public class ReconnectionTimer
	{
		private readonly object _sync = new object();
		private readonly ILoggerSource _loggerSource;
		private readonly Func<bool> _isConnected;
		private readonly Action _connect;
		private Timer _timer;
		private bool _inCallback;
		private bool _invokeConnect;
		private int _currentPeriod;

		public ReconnectionTimer(ILoggerSource loggerSource, Func<bool> isConnected, Action connect)
		{
			if (loggerSource == null)
				throw new ArgumentNullException("loggerSource");

			if (isConnected == null)
				throw new ArgumentNullException("isConnected");

			if (connect == null)
				throw new ArgumentNullException("connect");

			_loggerSource = loggerSource;
			_isConnected = isConnected;
			_connect = connect;
			_currentPeriod = 0;

			// Keys are attempt counts at which the interval switches. Enumerated in insertion
			// order, 0–4 attempts wait 1 s, 5–9 wait 5 s, and 10 or more wait 30 s.
			Periods = new Dictionary<int, TimeSpan>
			{
				{ 0, TimeSpan.FromSeconds(1) },
				{ 5, TimeSpan.FromSeconds(5) },
				{ 10, TimeSpan.FromSeconds(30) },
			};

			IsEnabled = true;
		}

		public IDictionary<int, TimeSpan> Periods { get; private set; }
		public TimeSpan Period { get; private set; }

		public bool IsEnabled { get; set; }
		public TimeSpan From { get; set; }
		public TimeSpan To { get; set; }

		public bool IsReconnecting { get; private set; }

		public void Start()
		{
			lock (_sync)
			{
				if (!IsEnabled)
				{
					_loggerSource.LogInfo("ReconnectionTimer is disabled.");
					return;
				}

				// Set even when already reconnecting, so a running timer is allowed one more
				// connect attempt.
				_invokeConnect = true;

				if (IsReconnecting)
				{
					_loggerSource.LogDebug("ReconnectionTimer already reconnecting.");
					return;
				}

				IsReconnecting = true;

				_loggerSource.LogInfo("ReconnectionTimer starting...");

				_timer = new Timer(TimerCallback);

				UpdatePeriod();
			}
		}

		public void Stop()
		{
			lock (_sync)
			{
				if (!IsReconnecting)
					return;

				IsReconnecting = false;
				_currentPeriod = 0;
				_invokeConnect = false;
				Period = TimeSpan.Zero;

				_loggerSource.LogInfo("ReconnectionTimer stopping...");

				_timer.Dispose();
				_timer = null;
			}
		}

		private void TimerCallback(object state)
		{
			lock (_sync)
			{
				// The guard skips a tick that arrives while an earlier one is still running, so
				// connect calls never overlap.
				if (_inCallback)
					return;

				if (!_invokeConnect)
					return;

				_inCallback = true;
			}

			try
			{
				if (_isConnected())
				{
					Stop();
					return;
				}

				if (!IsEnableTime())
					return;

				// A tick that changes the interval only reschedules. For example, after the fifth
				// attempt the next tick switches to 5 s and returns, and the attempt happens a
				// tick later.
				if (UpdatePeriod())
					return;

				_loggerSource.LogDebug("ReconnectionTimer invoke connect...");

				try
				{
					lock (_sync)
					{
						_currentPeriod++;
						_invokeConnect = false;
					}

					_connect();
				}
				catch (Exception ex)
				{
					_loggerSource.LogError("ReconnectionTimer connect error.", ex);
				}
			}
			finally
			{
				lock (_sync)
				{
					_inCallback = false;
				}
			}
		}

		private bool IsEnableTime()
		{
			var time = DateTime.UtcNow.TimeOfDay;

			// Equal bounds, both zero by default, mean no window. From > To wraps past midnight,
			// so a 22:00–06:00 window allows 23:00 but not 12:00.
			if (From == To)
				return true;
			else if (From < To)
			{
				if (time >= From && time <= To)
					return true;
			}
			else if (From > To)
			{
				if (time >= From || time <= To)
					return true;
			}

			return false;
		}

		private bool UpdatePeriod()
		{
			var period = Periods.Last(p => p.Key <= _currentPeriod).Value;
			
			if (Period == period)
				return false;

			// Due time is the old interval minus the new one when positive, otherwise the new
			// interval. From the initial zero to 1 s it is 1 s, and from 1 s to 5 s it is 5 s.
			var dueTime = Period - period;

			if (dueTime < TimeSpan.Zero)
				dueTime = period;

			Period = period;

			_loggerSource.LogInfo("ReconnectionTimer updated recconection period to '{0}'.", Period);

			lock (_sync)
			{
				var timer = _timer;

				if (timer != null)
				{
					timer.Change(dueTime, Period);
				}
			}

			return true;
		}
	}
}
