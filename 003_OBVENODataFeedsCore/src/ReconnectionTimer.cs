/*
 * Retries a connect callback on a fixed period until the connector reports it is connected, and
 * only inside an optional UTC time-of-day window. Start and Stop share a lock and the
 * IsReconnecting flag, so only one timer exists at a time and repeated Start calls are ignored.
 * Each tick either stops everything once connected, skips while outside the window, or invokes the
 * callback.
 */
namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Threading;

	using OBVENO.Common.Logging;

	/// <summary>
	/// Reconnects data feed.
	/// 
	/// </summary>
	public class ReconnectionTimer
	{
		private readonly IDataFeedConnector _connector;

		private readonly Action _connect;

		private readonly object _sync = new object();

		private Timer _timer;

		private TimeSpan _period;

		private TimeSpan _at;

		private TimeSpan _to;

		private bool _isReconnecting;

		public ReconnectionTimer(IDataFeedConnector connector, Action connect)
		{
            if (connector == null) throw new ArgumentNullException("connector");
            if (connect == null) throw new ArgumentNullException("connect");

			this._connector = connector;
			this._connect = connect;
            this.Period = TimeSpan.FromSeconds(15);
		}

		public TimeSpan Period
		{
			get { return _period; }
			set { _period = value; }
		}

		public TimeSpan From
		{
			get { return _at; }
			set { _at = value; }
		}

		public TimeSpan To
		{
			get { return _to; }
			set { _to = value; }
		}

		public bool IsReconnecting
		{
			get { return this._isReconnecting; }
		}

		private void SetIsReconnecting(bool value)
		{
			this._isReconnecting = value;
		}

		public void Start()
		{
			lock (this._sync)
			{
				// A zero period would leave nothing to schedule, so Start just logs and returns.
				if (this.Period == TimeSpan.Zero)
				{
                    this._connector.LogInfo("Tooth cannot work with zero period!");
					return;
				}

				if (this.IsReconnecting)
				{
                    this._connector.LogDebug("Reconnection already scheduled.");
					return;
				}

				this.SetIsReconnecting(true);
                this._connector.LogInfo("Reconnection scheduled every: {0}.", this.Period);

				// This constructor creates the timer with no due time, so it does not fire until
				// the Change call below sets the period.
				this._timer = new Timer(
					o =>
					{
						if (this._connector.IsConnected)
						{
							// Stop takes the same lock and disposes this timer from inside its own
							// callback.
							this.Stop();
							return;
						}

						// Outside the window the tick is skipped, but the timer keeps running.
						if (!this.CanReconnect())
							return;

                        this._connector.LogInfo("Reconnecting by timer...");

						try
						{
							this._connect();
						}
						catch (Exception error)
						{
							this._connector.LogError("Error connection reconnecting", error);
						}
					});

				this._timer.Change(this.Period, this.Period);
			}
		}

		public void Stop()
		{
			lock (this._sync)
			{
				if (!this.IsReconnecting)
					return;

				this.SetIsReconnecting(false);

                this._connector.LogInfo("Reconnection stopped!");

				this._timer.Dispose();
				this._timer = null;
			}
		}

		private bool CanReconnect()
		{
			var now = DateTime.UtcNow.TimeOfDay;

			// Equal bounds, including both left at zero, mean there is no window.
			if (this.From == this.To)
				return true;

			if (this.From < this.To && now >= this.From && now <= this.To)
				return true;

			// From 22:00 and To 06:00 span midnight: 23:30 passes the From test, 03:00 passes the
			// To test, and 12:00 fails both.
			if (this.From > this.To)
			{
				if (now >= this.From || now <= this.To)
					return true;
			}

			return false;
		}
	}
}
