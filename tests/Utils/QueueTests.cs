/*
 * Tests the work queues by posting numbered items through a recording processor, then checking the
 * order and the thread ids it saw. SingleThreadQueue and TimerQueue are expected to run items off
 * the caller's thread, and NoThreadQueue to run them inline on it. SerialThreadPool is expected to
 * run actions one at a time. Each test calls ForceAndWait before asserting, and Clear is expected
 * both to drop pending items and to release a caller blocked in ForceAndWait.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Utils.Common.Queue;
using Xunit;

namespace Tests.Utils
{
	/// <summary>
	/// Work queues hand each item to its processor on the queue's own thread, in order.
	/// </summary>
	public class QueueTests
	{
		private sealed class Item : IQueueItem
		{
			public Item(int n) { N = n; }
			public int N { get; }
		}

		private sealed class Processor : IQueueProcessor
		{
			/// <summary>
			/// Concurrent queues because worker threads write while the test thread reads;
			/// enumeration keeps enqueue order, so assertions compare them directly as sequences.
			/// </summary>
			public readonly ConcurrentQueue<int> Done = new ConcurrentQueue<int>();
			public readonly ConcurrentQueue<int> Threads = new ConcurrentQueue<int>();
			/// <summary>
			/// A plain field so Interlocked and Volatile can take it by ref.
			/// </summary>
			public int Heartbeats;

			public TimeSpan HeartbeatTimeout { get; set; }

			public void Process(IQueueItem item)
			{
				Done.Enqueue(((Item)item).N);
				Threads.Enqueue(Thread.CurrentThread.ManagedThreadId);
			}

			public void ProcessHeartbeat() => Interlocked.Increment(ref Heartbeats);
		}

		private sealed class Container : QueueContainer
		{
			public Container(IQueue queue) : base(queue) { }
		}

		private static void Post(IQueue queue, Processor processor, int count)
		{
			// Items are numbered from 1, so a count of 3 should leave Done reading 1, 2, 3.
			for (var i = 1; i <= count; i++)
				queue.Process(processor, new Item(i));
		}

		[Fact]
		public void SingleThreadQueueRunsItemsInOrderOnItsThreadWithHeartbeats()
		{
			var queue = new SingleThreadQueue();
			var processor = new Processor { HeartbeatTimeout = TimeSpan.FromMilliseconds(20) };
			queue.Register(processor);

			Post(queue, processor, 5);
			// The assertions rely on this call returning only after all five items ran; otherwise
			// Done could be partial.
			new Container(queue).ForceAndWait();

			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, processor.Done);
			Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, processor.Threads);
			// A set of the recorded ids with exactly one element means every item ran on the same
			// thread.
			Assert.Single(new HashSet<int>(processor.Threads));

			// Heartbeats arrive asynchronously, so this polls for up to five seconds until at
			// least two have come in.
			var until = DateTime.UtcNow.AddSeconds(5);
			while (Volatile.Read(ref processor.Heartbeats) < 2 && DateTime.UtcNow < until)
				Thread.Sleep(10);
			Assert.True(processor.Heartbeats >= 2);

			queue.UnRegister(processor);
		}

		[Fact]
		public void TimerQueueRunsABatchAndNoThreadQueueRunsInline()
		{
			var timerQueue = new TimerQueue { Period = TimeSpan.FromMilliseconds(50) };
			var processor = new Processor();
			Post(timerQueue, processor, 3);
			timerQueue.ForceAndWait();
			Assert.Equal(new[] { 1, 2, 3 }, processor.Done);
			Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, processor.Threads);

			// Clear keeps the marker of a caller waiting in ForceAndWait.
			var waited = new TimerQueue { ForcedPeriod = TimeSpan.FromMilliseconds(300) };
			// The waiter blocks in ForceAndWait while Clear runs 100 ms later; the bounded Join
			// fails the test if it never returns.
			var waiter = new Thread(waited.ForceAndWait) { IsBackground = true };
			waiter.Start();
			Thread.Sleep(100);
			waited.Clear();
			Assert.True(waiter.Join(5000));

			var inline = new Processor();
			Post(new NoThreadQueue(), inline, 2);
			Assert.Equal(new[] { 1, 2 }, inline.Done);
			// Inline processing records the test thread's id once per item.
			Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.ManagedThreadId }, inline.Threads);
		}

		[Fact]
		public void SerialThreadPoolRunsActionsOneAfterAnother()
		{
			var pool = new SerialThreadPool();
			var order = new ConcurrentQueue<int>();
			// Counts actions in flight; a value above one means two overlapped.
			var running = 0;
			var overlapped = false;
			var done = new ManualResetEventSlim();

			for (var i = 0; i < 10; i++)
			{
				// A per-iteration copy so each closure captures its own number.
				var n = i;
				pool.Process(() =>
				{
					if (Interlocked.Increment(ref running) > 1)
						overlapped = true;
					Thread.Sleep(2);
					order.Enqueue(n);
					Interlocked.Decrement(ref running);
					// The last posted action signals completion.
					if (n == 9)
						done.Set();
				});
			}

			Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
			Assert.False(overlapped);
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, order);
		}

		[Fact]
		public void ClearDropsWaitingItems()
		{
			var queue = new SingleThreadQueue();
			var gate = new ManualResetEventSlim();
			var processor = new Processor();
			var blocker = new BlockingProcessor(gate);
			queue.Register(processor);

			// The blocker holds the worker until the gate opens about 100 ms later, so the three
			// items are still waiting when Clear runs.
			queue.Process(blocker, new Item(0));
			Post(queue, processor, 3);
			ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(100); gate.Set(); });
			queue.Clear();
			queue.ForceAndWait();

			Assert.Empty(processor.Done);
			queue.UnRegister(processor);

			// With no processor registered no worker runs, and neither call waits for one.
			Assert.True(System.Threading.Tasks.Task.Run(() => { queue.Clear(); queue.ForceAndWait(); })
				.Wait(TimeSpan.FromSeconds(5)));
		}

		private sealed class BlockingProcessor : IQueueProcessor
		{
			private readonly ManualResetEventSlim _gate;
			public BlockingProcessor(ManualResetEventSlim gate) { _gate = gate; }
			/// <summary>
			/// Zero timeout, and ProcessHeartbeat does nothing.
			/// </summary>
			public TimeSpan HeartbeatTimeout => TimeSpan.Zero;
			public void Process(IQueueItem item) => _gate.Wait();
			public void ProcessHeartbeat() { }
		}
	}
}
