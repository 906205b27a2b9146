namespace Utils.Common.Queue
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	/// <summary>
	/// Пул потоков, создающих потоки один за одним в строгой последовательности.
	/// </summary>
	public class SerialThreadPool
	{
		private readonly Queue<Action> queue = new Queue<Action>();
		private readonly SyncRoot syncRoot = new SyncRoot();
		private bool isProcessing;

		/// <summary>
		/// Добавить действие в пул потоков.
		/// </summary>
		/// <param name="action">Действие в потоке.</param>
		public void Process(Action action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			lock (this.syncRoot)
			{
				this.queue.Enqueue(action);

				if (this.isProcessing)
					return;

				this.isProcessing = true;
				// Starts the chain while holding the lock; later actions are queued and picked up
				// by the continuations.
				this.Process((Task)null);
			}
		}

		void Process(Task obj)
		{
			lock (this.syncRoot)
			{
				if (this.queue.Count > 0)
				{
					var action = this.queue.Dequeue();

					// The continuation runs even when the action faults, so one failure does not
					// stall the chain.
					Task.Factory.StartNew(action).ContinueWith(this.Process);
				}
				else
				{
					// Cleared under the lock, so the next Process call restarts the chain.
					this.isProcessing = false;
				}
			}
		}
	}
}
