namespace Utils.Common.Queue
{
	using System;
	using System.Linq;
	using Collections.Synchronized;
	using Logging;

	/// <summary>
	/// Базовый класс потоковой очереди.
	/// </summary>
	public abstract class BaseThreadQueue : BaseLoggerSource, IQueue
	{
		/// <summary>
		/// Per-processor state recording when that processor last received a heartbeat.
		/// </summary>
		private sealed class RegisterToken
		{
			private readonly IQueueProcessor processor;
			private DateTime lastHeartbeatTime;

			public RegisterToken(IQueueProcessor processor)
			{
				this.processor = processor;
			}

			public IQueueProcessor Processor => this.processor;

			public DateTime LastHeartbeatTime
			{
				get { return this.lastHeartbeatTime; }
				set { this.lastHeartbeatTime = value; }
			}
		}

		private readonly SyncList<RegisterToken> processors = new SyncList<RegisterToken>();
		private readonly SyncRoot hearbeatProcessorSyncRoot = new SyncRoot();
		/// <summary>
		/// Stays at MaxValue until the first registration; after that it is at most one minute.
		/// </summary>
		private TimeSpan hearbeatTime = TimeSpan.MaxValue;
		private DateTime lastHeartbeatTime;
		private bool isProcessHearbeat;
		private bool breakProcess;

		/// <summary>
		/// Период отправки сообщений менеджмента.
		/// </summary>
		public TimeSpan HeartbeatTimeout => this.hearbeatTime;

		/// <summary>
		/// Зарегистрировать обработчик очереди.
		/// </summary>
		/// <param name="processor">Обработчик очереди.</param>
		public void Register(IQueueProcessor processor)
		{
			if (processor == null)
				throw new ArgumentNullException(nameof(processor));

			bool isFirst;

			lock (this.processors)
			{
				this.processors.Add(new RegisterToken(processor));
				isFirst = this.processors.Count == 1;
			}

			this.RecalcHeartbeatTime();

			// The worker starts only on the first registration; later ones share it.
			if (isFirst)
				this.OnStartProcessThread();
		}

		/// <summary>
		/// Отменить регистрацию очереди.
		/// </summary>
		/// <param name="processor">Обработчик очереди.</param>
		public void UnRegister(IQueueProcessor processor)
		{
			if (processor == null)
				throw new ArgumentNullException(nameof(processor));

			// Unknown processors are ignored, but the heartbeat is still recalculated and the
			// thread stop check still runs.
			var registerToken = this.processors.FirstOrDefault(i => Equals(i.Processor, processor));

			if (registerToken != null)
				this.processors.Remove(registerToken);

			this.RecalcHeartbeatTime();

			if (this.processors.Count == 0)
				this.OnStopProcessThread();
		}

		/// <summary>
		/// Вызывается при старте потока обработчика очереди.
		/// </summary>
		protected abstract void OnStartProcessThread();

		/// <summary>
		/// Вызывается при остановке потока обработчика очереди.
		/// </summary>
		protected abstract void OnStopProcessThread();

		/// <summary>
		/// Вызыается при каждом новом поступившим сообщении.
		/// </summary>
		/// <param name="processor">Обработчик сообщения.</param>
		/// <param name="item">Объект сообщения для обработки.</param>
		protected abstract void OnProcess(IQueueProcessor processor, IQueueItem item);

		/// <summary>
		/// Очистить очередь.
		/// /// </summary>
		public void Clear()
		{
			// The flag makes the worker drop queued messages until the wait marker is reached,
			// which empties the queue.
			this.breakProcess = true;
			this.ForceAndWait();
			this.breakProcess = false;
		}

		/// <summary>
		/// Вызвать принудительное обновление.
		/// </summary>
		public void Force()
		{
		}

		/// <summary>
		/// Вызвать принудительное обновление и ждать завершения.
		/// </summary>
		public void ForceAndWait()
		{
			// Without a registered processor no worker runs to reach the marker, so there is
			// nothing to wait for.
			if (this.processors.Count == 0)
				return;

			var sync = new WaitQueueItem();

			// The marker acts as both processor and item, so it passes the break check and
			// releases the waiter.
			this.Process(sync, sync);
			sync.Wait();
		}

		/// <summary>
		/// Добавить сообщение в очередь обработки.
		/// </summary>
		/// <param name="processor">Обработчик сообщения.</param>
		/// <param name="item">Объект сообщения для обработки.</param>
		public void Process(IQueueProcessor processor, IQueueItem item)
		{
			if (processor == null)
				throw new ArgumentNullException(nameof(processor));

			if (item == null)
				throw new ArgumentNullException(nameof(item));

			this.LogDebug("Process: {0}, {1}", processor, item);
			this.OnProcess(processor, item);
		}

		/// <summary>
		/// Обработать сообщение.
		/// </summary>
		/// <param name="processor">Обработчик сообщения.</param>
		/// <param name="msg">Объект сообщения для обработки.</param>
		protected bool OnProcessMessage(IQueueProcessor processor, IQueueItem msg)
		{
			// While clearing, every ordinary message is discarded; only wait markers are run.
			if (this.breakProcess && !(processor is WaitQueueItem))
				return false;

			this.LogDebug("OnProcessMessage: {0}, {1}", processor, msg);
			processor.Process(msg);

			return true;
		}

		/// <summary>
		/// Вызов потоковой обработки сообщений менеджмента.
		/// </summary>
		protected void TryProcessHeartbeat()
		{
			var now = DateTime.Now;

			lock (this.hearbeatProcessorSyncRoot)
			{
				// Skips the pass if another pass is already running or if the shortest interval
				// has not yet elapsed.
				if (this.isProcessHearbeat || (now - this.lastHeartbeatTime) < this.hearbeatTime)
					return;

				this.isProcessHearbeat = true;
				this.lastHeartbeatTime = DateTime.Now;
			}

			foreach (var token in this.processors.Cache)
			{
				var hearbeatTime = token.Processor.HeartbeatTimeout;
				var lastHeartbeatTime = token.LastHeartbeatTime;

				// A zero interval turns heartbeats off for that processor.
				if (hearbeatTime == TimeSpan.Zero || (now - lastHeartbeatTime) < hearbeatTime)
					continue;

				token.LastHeartbeatTime = now;

				// The first eligible pass only records the time, so a processor's first heartbeat
				// comes one interval after that pass.
				if (lastHeartbeatTime != DateTime.MinValue)
					token.Processor.ProcessHeartbeat();
			}

			lock (this.hearbeatProcessorSyncRoot)
			{
				this.isProcessHearbeat = false;
			}
		}

		private void RecalcHeartbeatTime()
		{
			// One minute is the upper bound, so the shared interval never exceeds it.
			var ht = TimeSpan.FromMinutes(1);

			foreach (var token in this.processors.Cache)
			{
				if (token.Processor.HeartbeatTimeout != TimeSpan.Zero && token.Processor.HeartbeatTimeout < ht)
					ht = token.Processor.HeartbeatTimeout;
			}

			this.hearbeatTime = ht;
		}
	}
}
