namespace Utils.Common.Queue
{
	using Logging;

	/// <summary>
	/// Бессетевый класс, обрабатывающий все запросы в потоке, отправившим сообщение.
	/// </summary>
	public class NoThreadQueue : BaseLoggerSource, IQueue
	{
		/// <summary>
		/// Создать <see cref="NoThreadQueue"/>.
		/// </summary>
		public NoThreadQueue()
		{
			LoggerName = "No thread queue";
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
			// No null checks; exceptions from the processor reach the caller directly.
			processor.Process(item);
		}

		/// <summary>
		/// Очистить очередь.
		/// /// </summary>
		public void Clear()
		{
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
		}
	}
}
