/*
 * Runs one background thread that takes queued entries one at a time and handles them in order: a
 * plain Action is invoked, and anything else is cast to TItem and passed to OnProcess. Messages
 * are turned into TItem values through CreateItem as they are enqueued. Start calls OnStart on
 * every call but creates the worker only when none is running, while Stop calls OnStop and cancels
 * the worker only when OnStop returns true. When HeartbeatTimeout is nonzero, each wait for an
 * entry is capped at that interval, so Heartbeat can fire even when the queue is idle.
 */
namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Concurrent;
	using System.Threading;

	using Utils.Common;
	using Utils.Common.Logging;

	public abstract class BaseMessageQueue<TMessage, TItem> : BaseLoggerSource, IMessageQueue<TMessage>
	{
		/// <summary>
		/// TItem values and raw actions share this one queue, so they run in the order they were
		/// added, and Process tells them apart by type.
		/// </summary>
		private readonly BlockingCollection<object> _messages = new BlockingCollection<object>();
		private CancellationTokenSource _cancellationTokenSource;
		private Thread _worker;
		private DateTime _lastHeartbeat;
		private TimeSpan _heartbeatTimeout;
		private Action _heartbeat;

		protected BaseMessageQueue()
		{
			LoggingLevel = LoggingLevel.Off;
			LoggerName = GetType().GetDisplayName();
		}

		public TimeSpan HeartbeatTimeout
		{
			get { return _heartbeatTimeout; }
			set { _heartbeatTimeout = value; }
		}

		public event Action Heartbeat
		{
			// The compare-exchange loop retries when another thread changed the delegate between
			// the read and the write, so concurrent subscriptions are not lost and no lock is
			// needed.
			add
			{
				Action original;

				do
				{
					original = _heartbeat;
					var newValue = (Action)Delegate.Combine(original, value);

					if (Interlocked.CompareExchange(ref _heartbeat, newValue, original) == original)
						break;
				} while (true);
			}
			remove
			{
				Action original;

				do
				{
					original = _heartbeat;

					var newValue = (Action)Delegate.Remove(original, value);

					if (Interlocked.CompareExchange(ref _heartbeat, newValue, original) == original)
						break;
				} while (true);
			}
		}

		public void Enqueue(IDataFeedConnector connector, TMessage message)
		{
			if (connector == null)
				throw new ArgumentNullException(nameof(connector));

			if (message == null)
				throw new ArgumentNullException(nameof(message));

			_messages.Add(CreateItem(connector, message));
		}

		/// <summary>
		/// The action is not passed to CreateItem; it runs on the worker thread in queue order, and
		/// connector is only checked for null.
		/// </summary>
		public void Enqueue(IDataFeedConnector connector, Action action)
		{
			if (connector == null)
				throw new ArgumentNullException(nameof(connector));

			if (action == null)
				throw new ArgumentNullException(nameof(action));

			_messages.Add(action);
		}

		public void Start(IDataFeedConnector connector, Action<TMessage> handler)
		{
			if (connector == null)
				throw new ArgumentNullException(nameof(connector));
			if (handler == null)
				throw new ArgumentNullException(nameof(handler));

			// OnStart runs before the running-worker check, so every call reaches the derived
			// class even when no new thread is created.
			OnStart(connector, handler);

			if (_worker != null)
				return;

			// Only one worker thread exists; it clears itself on exit, so Start can create a new
			// one after Stop. It reads its own token source, and on exit clears the fields only
			// while they still hold its own, not those of a worker started after Stop.
			var cancellationTokenSource = new CancellationTokenSource();
			_worker = new Thread(() =>
			{
				object item = null;
				var token = cancellationTokenSource.Token;

				while (!token.IsCancellationRequested)
				{
					try
					{
						// HeartbeatTimeout is read on every pass, so a change takes effect on the
						// next loop iteration.
						if (HeartbeatTimeout == TimeSpan.Zero)
						{
							// Take blocks until an entry arrives or the token is cancelled;
							// cancellation throws OperationCanceledException, which ends the loop.
							item = _messages.Take(token);

							if (item == null)
								break;

							this.LogDebug("Redeemed {0}", item);

							Process(item);
						}
						else
						{
							// The wait is truncated to whole milliseconds, so a 1.5 ms timeout
							// waits 1 ms; the heartbeat check below runs whether or not an entry
							// arrived.
							if (_messages.TryTake(out item, (int)HeartbeatTimeout.TotalMilliseconds, token))
							{
								this.LogDebug("Redeemed {0}", item);

								Process(item);
							}

							// With a 10 s timeout and the last beat at t=0, items handled at t=4
							// and t=9 raise nothing, and the first check at or after t=10 fires.
							if ((DateTime.Now - _lastHeartbeat) >= HeartbeatTimeout)
							{
								// _lastHeartbeat starts at DateTime.MinValue, so the first check
								// only records the time and does not raise Heartbeat.
								if (_lastHeartbeat != DateTime.MinValue)
									_heartbeat.SafeInvoke();

								_lastHeartbeat = DateTime.Now;
							}
						}
					}
					catch (OperationCanceledException)
					{
						break;
					}
					catch (Exception ex)
					{
						// An exception from an action or OnProcess is logged and the loop goes on,
						// so one failing entry does not stop the worker.
						this.LogError("Message sender error: {3}/{4}", ex);
					}
				}

				Interlocked.CompareExchange(ref _worker, null, Thread.CurrentThread);
				Interlocked.CompareExchange(ref _cancellationTokenSource, null, cancellationTokenSource);

				// Entries still queued at exit are dropped without being processed.
				while (_messages.TryTake(out item))
				{
				}

				this.LogInfo("Transaction processor stopped.");
			})
			{
				// A background thread does not keep the process alive.
				IsBackground = true,
				Name = "Transaction processor"
			};

			// The token source must be set before Start, so Stop can cancel the new worker.
			_cancellationTokenSource = cancellationTokenSource;
			_worker.Start();

			this.LogInfo("Transaction processor started.");
		}

		public void Stop(IDataFeedConnector connector)
		{
			if (connector == null)
				throw new ArgumentNullException(nameof(connector));

			// When OnStop returns false, the worker keeps running.
			if (!OnStop(connector))
				return;

			if (_worker == null)
				return;

			// stop main loop
			_cancellationTokenSource?.Cancel();
		}

		private void Process(object item)
		{
			if (item is Action action)
				action();
			else
				OnProcess((TItem)item);
		}

		protected abstract TItem CreateItem(IDataFeedConnector connector, TMessage message);

		protected abstract void OnStart(IDataFeedConnector connector, Action<TMessage> handler);

		protected abstract bool OnStop(IDataFeedConnector connector);

		protected abstract void OnProcess(TItem item);
	}
}
