using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using Utils.Common.Logging;
using Utils.Common.Network;
using Xunit;

namespace Tests.Network
{
	/// <summary>
	/// ReconnectionTimer retries a failing connect with its back-off, only within its window.
	/// </summary>
	public class ReconnectionTimerTests
	{
		private static ReconnectionTimer Failing(BlockingCollection<long> attempts, Stopwatch clock)
		{
			ReconnectionTimer timer = null;
			var calls = 0;
			// Each failed connect starts the timer again, as Client does when its session closes.
			timer = new ReconnectionTimer(new BaseLoggerSource(), () => false, () =>
			{
				attempts.Add(clock.ElapsedMilliseconds);
				// Four attempts are all a test waits for; a later restart would race with its Stop.
				if (++calls < 4)
					timer.Start();
			});
			return timer;
		}

		[Fact]
		public void RetriesWithBackOff()
		{
			var attempts = new BlockingCollection<long>();
			var clock = Stopwatch.StartNew();
			var timer = Failing(attempts, clock);
			timer.Periods.Clear();
			timer.Periods.Add(0, TimeSpan.FromMilliseconds(100));
			timer.Periods.Add(2, TimeSpan.FromMilliseconds(500));

			timer.Start();
			var times = new List<long>();
			for (var i = 0; i < 4; i++)
				times.Add(attempts.Next());
			timer.Stop();

			Assert.InRange(times[1] - times[0], 50, 450);
			Assert.True(times[2] - times[1] >= 550, "no back-off: " + string.Join(",", times));
			Assert.InRange(times[3] - times[2], 400, 1000);
			Assert.Equal(TimeSpan.Zero, timer.Period);
		}

		[Fact]
		public void RetriesOnlyWithinTimeWindow()
		{
			var attempts = new BlockingCollection<long>();
			var timer = Failing(attempts, Stopwatch.StartNew());
			timer.Periods[0] = TimeSpan.FromMilliseconds(50);
			var now = DateTime.UtcNow.TimeOfDay.TotalHours;
			timer.From = TimeSpan.FromHours((now + 1) % 24);
			timer.To = TimeSpan.FromHours((now + 2) % 24);

			timer.Start();
			Assert.False(attempts.TryTake(out _, 400), "connect outside the window");

			// A window that holds the present time (ending before it, past midnight).
			timer.From = TimeSpan.FromHours((now + 23) % 24);
			timer.To = TimeSpan.FromHours((now + 22.5) % 24);
			attempts.Next();
			timer.Stop();
		}
	}
}
