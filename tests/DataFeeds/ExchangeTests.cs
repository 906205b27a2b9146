/*
 * Checks that an Exchange converts between UTC and its own time zone, and judges working time,
 * sessions, weeks and months by local time. Daily builds a Monday to Friday 9:30 to 16:00 New York
 * schedule, and Utc makes January 2024 instants to compare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.DataFeeds
{
	public class ExchangeTests
	{
		/// <summary>
		/// Five entries, from day 1 (Monday) to day 5 (Friday), each opening and closing on the
		/// same day.
		/// </summary>
		private static Exchange Daily() => new Exchange
		{
			Code = "TEST",
			TimeZone = "America/New_York",
			WorkingTimes = Enumerable.Range(1, 5).Select(d => new WorkingTime
			{
				StartDay = (DayOfWeek)d, StartTime = new TimeSpan(9, 30, 0), EndDay = (DayOfWeek)d, EndTime = new TimeSpan(16, 0, 0),
			}).ToList(),
		};

		private static DateTime Utc(int day, int hour) => new DateTime(2024, 1, day, hour, 0, 0, DateTimeKind.Utc);

		// Working hours, sessions, weeks and months in the exchange's time zone (2024-01-08 is a Monday; New York is UTC-5).
		[Fact]
		public void SessionsWeeksAndMonthsFollowTheExchangeTime()
		{
			var exchange = Daily();
			// 15:00 UTC less five hours is 10:00 local, which falls inside the 9:30 to 16:00
			// entry; 22:00 UTC is 17:00 local, after the close.
			Assert.Equal(new DateTime(2024, 1, 8, 10, 0, 0), exchange.ToLocalTime(Utc(8, 15)));
			Assert.Equal(Utc(8, 15), exchange.ToUtcTime(new DateTime(2024, 1, 8, 10, 0, 0)));
			Assert.True(exchange.IsWorkingTime(Utc(8, 15)));
			Assert.False(exchange.IsWorkingTime(Utc(8, 22)));

			Assert.False(exchange.IsNewSession(Utc(8, 15), Utc(8, 18)));
			Assert.True(exchange.IsNewSession(Utc(8, 15), Utc(9, 15)));
			// 17:00 local on the same Monday is after the close, but it is expected to be the same
			// session and not a new one.
			Assert.False(exchange.IsNewSession(Utc(8, 15), Utc(8, 22)));

			Assert.False(exchange.IsNewWeek(Utc(8, 15), Utc(12, 15)));
			Assert.True(exchange.IsNewWeek(Utc(12, 15), Utc(15, 15)));
			Assert.False(exchange.IsNewMonth(Utc(8, 15), Utc(31, 15)));
			Assert.True(exchange.IsNewMonth(Utc(31, 15), new DateTime(2024, 2, 1, 15, 0, 0, DateTimeKind.Utc)));
		}

		// The same working-time entry a week later is another session.
		[Fact]
		public void SameEntryNextWeekIsANewSession()
		{
			var weekly = new Exchange { Code = "W", TimeZone = "America/New_York" };
			// With no working times, Monday to Friday stays one session, while Friday to the next
			// Monday starts another.
			Assert.False(weekly.IsNewSession(Utc(8, 15), Utc(12, 15)));
			Assert.True(weekly.IsNewSession(Utc(12, 15), Utc(15, 15)));
			Assert.True(Daily().IsNewSession(Utc(8, 15), Utc(15, 15)));
		}
	}
}
