namespace Utils.Common.Queue
{
	using System;

	/// <summary>
	/// Контейнер классов, принимающих и обрабатывающих сообщения из очереди.
	/// </summary>
	public class QueueContainer : IQueueContainer
	{
		private readonly IQueue queue;

		/// <summary>
		/// Инициализировать контейнер значениями из базовой реализации наследования.
		/// </summary>
		/// <param name="queue">Очередь сообщений.</param>
		protected QueueContainer(IQueue queue)
		{
			if (queue == null)
				throw new ArgumentNullException(nameof(queue));

			this.queue = queue;
		}

		/// <summary>
		/// Очередь сообщений.
		/// </summary>
		public IQueue Queue => this.queue;

		/// <summary>
		/// Вызвать принудительное обновление.
		/// </summary>
		public void Force()
		{
			// Delegates to the queue; with a NoThreadQueue these calls return at once.
			this.Queue.Force();
		}

		/// <summary>
		/// Вызвать принудительное обновление и ждать завершения.
		/// </summary>
		public void ForceAndWait()
		{
			this.Queue.ForceAndWait();
		}
	}
}
