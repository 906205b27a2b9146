namespace Utils.Common.Queue
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using Collections;
	using Logging;

	/// <summary>
	/// Класс, реализующий временную очередь, в которой сообщения, добавленные в течение указантного промежутка времени будут обработаны одним блоком.
	/// </summary>
	public class TimerQueue : BaseLoggerSource, IQueue
	{
		#region Private fields

		#region Timer thread

		private Timer timer;
		private bool isProcessing;
		private bool isChangedPeriod;
		private int attemptsLeft;

		#endregion

		#region Synchronize

		private readonly List<Tuple<IQueueProcessor, IQueueItem>> items = new List<Tuple<IQueueProcessor, IQueueItem>>();
		private readonly SyncRoot syncRoot = new SyncRoot();

		#endregion

		#region Properties

		private TimeSpan period;
		private TimeSpan forcedPeriod;
		private int attemptsCount;

		#endregion

		#endregion

		/// <summary>
		/// Создать <see cref="TimerQueue"/>.
		/// </summary>
		public TimerQueue()
		{
			this.Period = TimeSpan.FromSeconds(1);
			this.ForcedPeriod = TimeSpan.FromMilliseconds(100);
			this.AttemptsCount = 3;
		}

		#region IQueue implementaion

		/// <summary>
		/// Период запроса.
		/// </summary>
		public TimeSpan Period
		{
			get { return this.period; }
			set { this.period = value; }
		}

		/// <summary>
		/// Частый период запроса, когда нужно форсированно запросить данные.
		/// </summary>
		public TimeSpan ForcedPeriod
		{
			get { return this.forcedPeriod; }
			set { this.forcedPeriod = value; }
		}

		/// <summary>
		/// Количество попыток частого наблюдния команд.
		/// </summary>
		public int AttemptsCount
		{
			get { return this.attemptsCount; }
			set { this.attemptsCount = value; }
		}

		/// <summary>
		/// Зарегистрировать обработчик очереди.
		/// </summary>
		/// <param name="processor">Обработчик очереди.</param>
		public void Register(IQueueProcessor processor)
		{
		}

		/// <summary>
		/// Отменить регистрацию очереди.
		/// </summary>
		/// <param name="processor">Обработчик очереди.</param>
		public void UnRegister(IQueueProcessor processor)
		{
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

			lock (this.syncRoot)
			{
				// Each new message resets the empty-tick countdown.
				this.attemptsLeft = this.AttemptsCount;

				this.items.Add(new Tuple<IQueueProcessor, IQueueItem>(processor, item));

				// While the timer exists, the item joins the next tick.
				if (this.timer != null)
					return;

				this.CheckTimerPeriod(this.Period);
			}
		}

		/// <summary>
		/// Очистить очередь.
		/// /// </summary>
		public void Clear()
		{
			lock (this.syncRoot)
			{
				this.items.RemoveAll(t => !(t.Item1 is WaitQueueItem));
			}
		}

		/// <summary>
		/// Вызвать принудительное обновление.
		/// </summary>
		public void Force()
		{
			lock (this.syncRoot)
			{
				if (this.items.Count == 0)
					return;

				this.CheckTimerPeriod();
			}
		}

		/// <summary>
		/// Вызвать принудительное обновление и ждать завершения.
		/// </summary>
		public void ForceAndWait()
		{
			var sync = new WaitQueueItem();

			lock (this.syncRoot)
			{
				this.items.Add(new Tuple<IQueueProcessor, IQueueItem>(sync, sync));

				this.CheckTimerPeriod();
			}

			sync.Wait();
		}
		#endregion

		/// <summary>
		/// Проконтролировать период.
		/// </summary>
		/// <param name="period">Таймаут между запросами команд.</param>
		private void CheckTimerPeriod(TimeSpan period)
		{
			if (this.timer == null)
				this.timer = new Timer(this.DoTimer, null, period, this.Period);
			else
				this.timer.Change(period, this.Period);
		}

		/// <summary>
		/// Проконтролировать период передавместо текущего период форсированного обновления.
		/// </summary>
		private void CheckTimerPeriod()
		{
			if (this.isProcessing)
			{
				// The timer cannot be changed during a run, so the change is deferred to the end
				// of that run.
				this.isChangedPeriod = true;
				return;
			}

			this.CheckTimerPeriod(this.ForcedPeriod);
		}

		/// <summary>
		/// Вызыается при каждом таймаута запроса команд.
		/// </summary>
		private void DoTimer(object state)
		{
			Tuple<IQueueProcessor, IQueueItem>[] items;

			lock (this.syncRoot)
			{
				// Overlapping ticks are skipped so batches never run concurrently.
				if (this.isProcessing)
					return;

				this.isProcessing = true;

				// Items are taken under the lock and processed outside it, so producers are not
				// blocked.
				items = this.items.CopyAndClear().CastToArray();
			}

			try
			{
				this.LogInfo("Processing {0} Items.", items.Length);

				if (items.Length == 0)
				{
					lock (this.syncRoot)
					{
						// With the default of 3 attempts and a one-second period, the timer stops
						// after about three empty seconds.
						this.attemptsLeft--;

						if (this.attemptsLeft > 0)
							return;

						this.LogInfo("Остановка периодического потока работы с командами.");
						this.timer.Dispose();
						this.timer = null;
					}
				}
				else
				{
					this.ProcessItems(items);
				}
			}
			catch (Exception ex)
			{
				this.LogError("При таймауте произошла ошибка.", ex);
			}
			finally
			{
				this.LogInfo("{0} Items processed.", items.Length);

				lock (this.syncRoot)
				{
					if (this.isChangedPeriod)
					{
						this.isChangedPeriod = false;

						// Applies a deferred force, so the next batch runs after ForcedPeriod
						// instead of a full Period.
						this.CheckTimerPeriod(this.ForcedPeriod);
					}

					this.isProcessing = false;
					this.syncRoot.Pulse();
				}
			}
		}

		/// <summary>
		/// Обработать сообщения.
		/// </summary>
		private void ProcessItems(IEnumerable<Tuple<IQueueProcessor, IQueueItem>> items)
		{
			foreach (var tuple in items)
			{
				try
				{
					// Each item is guarded separately, so one failure does not stop the rest of
					// the batch.
					tuple.Item1.Process(tuple.Item2);
				}
				catch (Exception ex)
				{
					this.LogError(string.Format("{0}: При обработке сообщения произошла ошибка.", tuple.Item1), ex);
				}
			}
		}
	}
}
