namespace Utils.Common.Queue
{
	using System;

	/// <summary>
	/// Элемент очереди, обрабатывающий <see cref="Wait"/>.
	/// </summary>
	public class WaitQueueItem : IQueueItem, IQueueProcessor
	{
		private readonly SyncRoot syncRoot = new SyncRoot();

		/// <summary>
		/// Создать <see cref="WaitQueueItem"/>.
		/// </summary>
		public WaitQueueItem()
		{
		}

		/// <summary>
		/// Пульсировать <see cref="Wait"/>.
		/// </summary>
		/// <param name="error">Ошибка.</param>
		public void Pulse(Exception error = null)
		{
			this.syncRoot.Pulse(error);
		}

		/// <summary>
		/// Ождать завершения <see cref="Pulse"/>.
		/// </summary>
		public void Wait()
		{
			this.syncRoot.Wait();
		}

		/// <summary>
		/// Zero opts the marker out of heartbeats, so ProcessHeartbeat is never reached through the
		/// queue.
		/// </summary>
		TimeSpan IQueueProcessor.HeartbeatTimeout => TimeSpan.Zero;

		void IQueueProcessor.Process(IQueueItem item)
		{
			// Reaching the marker means every message queued before it has been handled.
			this.Pulse();
		}

		void IQueueProcessor.ProcessHeartbeat()
		{
			throw new NotSupportedException();
		}
	}
}
