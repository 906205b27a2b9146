/*
 * Keeps timestamped integer samples in a FIFO queue and reports the sum, average and maximum of
 * those within the window. Every public method takes the queue's lock and trims expired samples
 * first, so reads drop old values even when no Update has arrived for a while.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Utils.Common.Network
{
	/// <summary>
	/// Sum, average and maximum of the values reported within the last <c>window</c>.
	/// </summary>
	public sealed class MovingAverage
	{
		private readonly TimeSpan _window;
		private readonly Queue<KeyValuePair<DateTime, int>> _samples = new Queue<KeyValuePair<DateTime, int>>();

		public MovingAverage(TimeSpan window)
		{
			_window = window;
		}

		public void Update(int value)
		{
			lock (_samples)
			{
				_samples.Enqueue(new KeyValuePair<DateTime, int>(DateTime.UtcNow, value));
				Trim();
			}
		}

		public long GetSum()
		{
			lock (_samples)
			{
				Trim();
				return _samples.Sum(s => (long)s.Value);
			}
		}

		public double GetAverage()
		{
			lock (_samples)
			{
				Trim();
				// Average and Max throw on an empty sequence, hence the explicit 0; Sum already
				// gives 0 when empty.
				return _samples.Count == 0 ? 0 : _samples.Average(s => (double)s.Value);
			}
		}

		public int GetMax()
		{
			lock (_samples)
			{
				Trim();
				return _samples.Count == 0 ? 0 : _samples.Max(s => s.Value);
			}
		}

		private void Trim()
		{
			// Example: window 10 s, samples at 0 s, 5 s and 12 s, called at 14 s: from is 4 s, so
			// only the 0 s sample is dequeued.
			var from = DateTime.UtcNow - _window;

			while (_samples.Count > 0 && _samples.Peek().Key < from)
				_samples.Dequeue();
		}
	}
}
