/*
 * Checks the queues that run a connector's messages on worker threads, and an awaitable that moves
 * work onto a Utils queue's thread. Wait enqueues an action that sets an event and blocks for up
 * to five seconds. Because items run in order, everything queued earlier for that connector has
 * been handled once Wait returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using OBVENO.DataFeedsCore;
using Utils.Common.Queue;
using Xunit;

namespace Tests.DataFeeds
{
	public class QueueTests
	{
		private static void Wait(IMessageQueue<string> queue, IDataFeedConnector connector)
		{
			using (var done = new ManualResetEventSlim())
			{
				queue.Enqueue(connector, () => done.Set());
				Assert.True(done.Wait(5000));
			}
		}

		// One worker per connector, messages and actions in order, heartbeats while idle.
		[Fact]
		public void SimpleQueueRunsMessagesActionsAndHeartbeats()
		{
			// A 20 ms heartbeat timeout lets the idle queue beat at least twice within the spin
			// limit.
			var queue = new SimpleMessageQueue<string> { HeartbeatTimeout = TimeSpan.FromMilliseconds(20) };
			var connector = new TestConnector();
			var seen = new List<string>();
			var beats = 0;
			queue.Heartbeat += () => Interlocked.Increment(ref beats);

			// Start registers seen.Add as the handler that receives this connector's string
			// messages.
			queue.Start(connector, seen.Add);
			queue.Enqueue(connector, "a");
			queue.Enqueue(connector, () => seen.Add("action"));
			queue.Enqueue(connector, "b");
			Wait(queue, connector);
			Assert.Equal(new[] { "a", "action", "b" }, seen);
			Assert.True(SpinWait.SpinUntil(() => beats >= 2, 5000));
			queue.Stop(connector);
		}

		// Many connectors share one worker; it stops with the last of them.
		[Fact]
		public void MultiConnectorQueueRoutesEachMessageToItsConnector()
		{
			var queue = new MultiConnectorMessageQueue<string>();
			TestConnector one = new TestConnector(), two = new TestConnector();
			var seen = new List<string>();
			queue.Start(one, m => seen.Add("1" + m));
			queue.Start(two, m => seen.Add("2" + m));
			queue.Enqueue(one, "a");
			queue.Enqueue(two, "b");
			Wait(queue, one);
			// Once connector one is stopped, its "c" is not delivered, while two's "d" still is.
			queue.Stop(one);
			queue.Enqueue(one, "c");
			queue.Enqueue(two, "d");
			Wait(queue, two);
			Assert.Equal(new[] { "1a", "2b", "2d" }, seen);
			queue.Stop(two);
		}

		// QueueAsyncWrap: awaiting it continues on the wrapped Utils queue's thread.
		[Fact]
		public void QueueAsyncWrapResumesOnTheQueueThread()
		{
			var queue = new SingleThreadQueue();
			var wrap = new QueueAsyncWrap(queue);
			queue.Register(wrap);

			async Task<int[]> Work()
			{
				await wrap.SwitchToQueueThreadAsync();
				var first = Thread.CurrentThread.ManagedThreadId;
				// Even after a real delay, the continuation resumes on the queue thread and not on
				// a pool thread.
				await Task.Delay(10);
				return new[] { first, Thread.CurrentThread.ManagedThreadId };
			}

			var ids = Task.Run(Work).Result;
			Assert.Equal(wrap.QueueThreadId, ids[0]);
			Assert.Equal(wrap.QueueThreadId, ids[1]);
			// The test thread is not the queue thread, so the first id shows that a real switch
			// took place.
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, ids[0]);

			// A Send whose callback throws on the queue thread still returns.
			var context = Task.Run(async () => { await wrap.SwitchToQueueThreadAsync(); return SynchronizationContext.Current; }).Result;
			// Send runs inside a pool task, so a hang shows up as the five-second wait failing
			// instead of blocking the test.
			Assert.True(Task.Run(() => context.Send(_ => throw new InvalidOperationException("boom"), null)).Wait(5000));
			queue.UnRegister(wrap);
		}
	}
}
