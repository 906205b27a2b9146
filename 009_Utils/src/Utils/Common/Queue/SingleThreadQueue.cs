/*
 * Runs queued processor and item pairs on one background thread. The base starts this thread when
 * the first processor registers and cancels it when the last one unregisters. Items posted from
 * other threads wait in a blocking collection. The worker wakes at least once per heartbeat period
 * to let the base check processor heartbeats.
 */
namespace Utils.Common.Queue
{
	using System;
	using System.Collections.Concurrent;
	using System.Threading;
	using Logging;

	/// <summary>
	/// Однопоточная очередь сообщений.
	/// </summary>
	public class SingleThreadQueue : BaseThreadQueue
	{
		#region Private fields

		#region Processing thread

		private CancellationTokenSource cancellation;
		private Thread thread;
		private readonly BlockingCollection<Tuple<IQueueProcessor, IQueueItem>> items = new BlockingCollection<Tuple<IQueueProcessor, IQueueItem>>();

		#endregion

		#endregion

		/// <summary>
		/// Создать <see cref="SingleThreadQueue"/>.
		/// </summary>
		public SingleThreadQueue()
		{
			LoggerName = "Single thread queue";
		}

		#region BaseThreadQueue implementaion

		/// <summary>
		/// Вызывается при старте потока обработчика очереди.
		/// </summary>
		protected override void OnStartProcessThread()
		{
			// A second start without a stop in between is refused.
			if (this.thread != null)
				throw new InvalidOperationException("Поток уже был запущен.");

			this.thread = new Thread(this.ProcessThread) { IsBackground = true, Name = LoggerName ?? string.Empty };
			this.cancellation = new CancellationTokenSource();
			this.thread.Start();
		}

		/// <summary>
		/// Вызывается при остановке потока обработчика очереди.
		/// </summary>
		protected override void OnStopProcessThread()
		{
			if (this.thread == null)
				throw new InvalidOperationException("Поток не был запущен.");

			// The thread is only signalled and not joined, so a processor may still be running
			// when this returns. Items still in the collection stay there for the next start.
			this.cancellation.Cancel();
			this.thread = null;
		}

		/// <summary>
		/// Обработать сообщение.
		/// </summary>
		/// <param name="processor">Обработчик сообщения.</param>
		/// <param name="item">Объект сообщения для обработки.</param>
		protected override void OnProcess(IQueueProcessor processor, IQueueItem item)
		{
			// A call made on the worker itself runs inline. If it were queued, a ForceAndWait
			// issued from inside a processor would wait for a marker that this blocked thread
			// could never take.
			if (Thread.CurrentThread == this.thread)
			{
				processor.Process(item);
				return;
			}

			this.items.Add(Tuple.Create(processor, item));
		}

		#endregion

		/// <summary>
		/// Поток обработки очереди.
		/// </summary>
		private void ProcessThread()
		{
			this.LogInfo("Потоковая обработка очереди сообщений начата.");

			var token = this.cancellation.Token;

			while (!token.IsCancellationRequested)
			{
				try
				{
					// The base caps HeartbeatTimeout at one minute, so the wait is at most 60000
					// ms. Cancelling the token ends the wait with OperationCanceledException,
					// which leaves the loop.
					if (this.items.TryTake(out var tuple, (int)this.HeartbeatTimeout.TotalMilliseconds,
						token))
					{
						// During Clear the base rejects every item except its wait marker.
						// Skipping the heartbeat check then lets the backlog drain quickly.
						if (!this.OnProcessMessage(tuple.Item1, tuple.Item2))
							continue;
					}

					this.TryProcessHeartbeat();
				}
				catch (OperationCanceledException)
				{
					break;
				}
				catch (Exception ex)
				{
					// A failing processor is logged and the loop keeps running.
					this.LogError("При потоковой обработки сообщений менеджмента произошла ошибка.", ex);
				}
			}

			this.LogInfo("Потоковая обработка очереди сообщений закончена.");
		}
	}
}
