using System;
using System.Collections.Generic;
using System.Globalization;

namespace Utils.Common
{
    /// <summary>
    /// TimeExtensions使用说明：
    /// 一、将DateTime实例转换为UNIX时间戳的方法：
    ///     var ut = instance.ToUnixTimestamp();
    /// 二、将UNIX时间戳转换为DateTime实例的方法：
    ///     var instance = ut..FromUnixTimestamp();
    /// </summary>
    public static partial class DateTimeExtensions
    {
        #region 私有成员

        // 获取此站点的 UTC 纪元。
        private static readonly DateTime Epoch = new DateTime(1970, 01, 01, 0, 0, 0, 0);

        #endregion

        #region 公开成员

        /// <summary>
        /// 获取指定时间在UNIX时间轴上的秒数。
        /// </summary>
        /// <param name="time">指定时间。</param>
        /// <remarks>
        /// Unix时间戳是从1970年1月1日（UTC/GMT的午夜）开始所经过的秒数，
        /// 不考虑闰秒。
        /// </remarks>
        public static Int32 ToUnixTimestamp(this DateTime time)
        {
            // Times before 1970 give 0 instead of a negative value.
            if (time < Epoch)
            {
                return 0;
            }
            // DateTime.MaxValue is far beyond the Int32 range, so it maps to Int32.MaxValue; other
            // times past 2038-01-19 03:14:07 make Convert.ToInt32 throw.
            if (time == DateTime.MaxValue)
            {
                return Int32.MaxValue;
            }

            // Floor drops part seconds: 1.9 s after the epoch gives 1. The epoch has Unspecified
            // kind, so input is taken as UTC with no conversion.
            return Convert.ToInt32(Math.Floor((time - Epoch).TotalSeconds));
        }

        /// <summary>
        /// 获取指定UNIX时间所对应的时间。
        /// </summary>
        /// <param name="timestamp">指定UNIX时间。</param>
        /// <remarks>
        /// Unix时间戳是从1970年1月1日（UTC/GMT的午夜）开始所经过的秒数，
        /// 不考虑闰秒。
        /// </remarks>
        public static DateTime FromUnixTimestamp(this Int32 timestamp)
        {
            // Negative values become large after the unsigned cast: -1 reads as 4294967295
            // seconds, near the year 2106.
            return FromUnixTimestamp((UInt32)timestamp);
        }

        /// <summary>
        /// 获取指定UNIX时间所对应的时间（用于阻止与Int32重载方法冲突）。
        /// </summary>
        /// <param name="timestamp">指定UNIX时间。</param>
        /// <remarks>
        /// Unix时间戳是从1970年1月1日（UTC/GMT的午夜）开始所经过的秒数，
        /// 不考虑闰秒。
        /// </remarks>
        public static DateTime FromUnixTimestamp(this UInt32 timestamp)
        {
            return Epoch.AddSeconds(timestamp);
        }

        /// <summary>
        /// 获取指定时间在UNIX时间轴上的秒数（精确到毫秒）。
        /// </summary>
        /// <param name="time">指定时间。</param>
        /// <remarks>
        /// Unix时间戳是从1970年1月1日（UTC/GMT的午夜）开始所经过的秒数，
        /// 不考虑闰秒。
        /// </remarks>
        public static Int64 ToUnixTimestampMs(this DateTime time)
        {
            return Convert.ToInt64(Math.Floor((time - Epoch).TotalMilliseconds));
        }

        /// <summary>
        /// 获取指定UNIX时间所对应的时间（精确到毫秒）。
        /// </summary>
        /// <param name="timestamp">指定UNIX时间。</param>
        /// <remarks>
        /// Unix时间戳是从1970年1月1日（UTC/GMT的午夜）开始所经过的秒数，
        /// 不考虑闰秒。
        /// </remarks>
        public static DateTime FromUnixTimestampMs(this Int64 timestamp)
        {
            return Epoch.AddMilliseconds(timestamp);
        }

        /// <summary>
        /// 获取指定时间是当年的第几周（依据现在的日历）。
        /// </summary>
        /// <param name="time">指定的时间。</param>
        /// <returns>当年的第几周。</returns>
        public static Int32 GetWeekOfYear(this DateTime time)
        {
            // FirstDay with Monday: week 1 is the week holding January 1, and weeks begin on
            // Monday.
            return
                CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(
                    time, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        }

        /// <summary>
        /// 获取距离目标时间最近的指定星期几。
        /// </summary>
        /// <param name="from">指定的目标时间。</param>
        /// <param name="dayOfWeek">指定的星期。</param>
        /// <returns>如果目标时间的星期即为指定的星期的话，返回目标时间。</returns>
        public static DateTime GetNearestDay(this DateTime from, DayOfWeek dayOfWeek)
        {
            // Returns the next matching day strictly after from unless from is that day; the time
            // of day is always dropped.
            if (from.DayOfWeek == dayOfWeek)
            {
                return from.Date;
            }
            var fromDOW = (Int32)from.DayOfWeek;
            var dowInLIne = (Int32)dayOfWeek;
            // Example: from Friday (5), wanting Monday (1) gives 1+7-5 = 3 days ahead.
            if (dowInLIne <= fromDOW)
            {
                dowInLIne = dowInLIne + 7;
            }
            return
                from.Date.AddDays(dowInLIne - fromDOW);
        }

        /// <summary>
        /// 获取指定时间所在月份的任意指定星期几日期。
        /// </summary>
        /// <param name="date">指定的时间。</param>
        /// <param name="dayOfWeek">指定的星期。</param>
        /// <param name="index">指定的索引（即第几个星期几，从1开始）。</param>
        /// <returns>指定时间所在月份的任意指定星期几的日期。</returns>
        public static DateTime GetDayInMonth(this DateTime date, DayOfWeek dayOfWeek, Int32 index)
        {
            var first = new DateTime(date.Year, date.Month, 1);
            var firstDow = (Int32)first.DayOfWeek;
            var dowInLIne = (Int32)dayOfWeek;
            // Example: month starts Wednesday (3), second Monday: 1+7 = 8, +7 = 15, minus 3 gives
            // 12 days, the 13th. A large index runs into the next month.
            if (dowInLIne < firstDow)
            {
                dowInLIne = dowInLIne + 7;
            }
            dowInLIne = dowInLIne + (index - 1) * 7;
            var days = dowInLIne - firstDow;

            return first.AddDays(days);
        }

        /// <summary>
        /// 获取指定时间所在星期的开始时间。
        /// </summary>
        /// <param name="date">指定时间。</param>
        /// <param name="startOfWeek">指定的星期几的开始（如中国，可以指定为<see cref="DayOfWeek.Monday"/>）。</param>
        /// <returns>指定时间所在星期的开始时间。</returns>
        public static DateTime GetStartOfWeek(this DateTime date, DayOfWeek startOfWeek)
        {
            // Adding 7 keeps the result from going negative: Sunday (0) with a Monday start gives
            // (0-1+7)%7 = 6 days back.
            var diff = ((Int32)date.DayOfWeek - (Int32)startOfWeek + 7) % 7;
            return date.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// 将指定的时间按照指定的Ticks粒度向下取整。
        /// </summary>
        /// <param name="time">指定的时间。</param>
        /// <param name="ticks">指定的Ticks粒度。</param>
        /// <returns>时间向下取整之后得到的结果。</returns>
        public static DateTime RoundToTicks(this DateTime time, Int64 ticks)
        {
            // Ticks must not be zero, or % throws. Example: 10:07:30 with a 5 minute step gives
            // 10:05:00.
            return new DateTime(time.Ticks - time.Ticks % ticks, time.Kind);
        }

        /// <summary>
        /// 将指定的时间按照指定的时间间隔向上取整折算为新的时间点。
        /// </summary>
        /// <param name="time">指定的时间。</param>
        /// <param name="d">指定的时间间隔。</param>
        /// <returns>时间向上取整之后得到的结果（若无小数部分，则时间保留不变）。</returns>
        public static DateTime RoundUp(this DateTime time, TimeSpan d)
        {
            var halfedTicks = time.Ticks % d.Ticks;
            // Times already on a boundary stay as they are; 10:07 with 5 minutes gives 10:10.
            var deltaTicks = halfedTicks != 0 ? d.Ticks - halfedTicks : 0;
            return new DateTime(time.Ticks + deltaTicks, time.Kind);
        }

        /// <summary>
        /// 将指定的时间按照指定的时间间隔向下取整折算为新的时间点。
        /// </summary>
        /// <param name="time">指定的时间。</param>
        /// <param name="d">指定的时间间隔。</param>
        /// <returns>时间向下取整之后得到的结果。</returns>
        public static DateTime RoundDown(this DateTime time, TimeSpan d)
        {
            return new DateTime(time.Ticks - time.Ticks % d.Ticks, time.Kind);
        }

        /// <summary>
        /// 获取当天的结束时间。
        /// </summary>
        /// <param name="time">指定的时间。</param>
        /// <returns>与目标时间同一天的最后一个时间。</returns>
        public static DateTime ToEndDayTime(this DateTime time)
        {
            // The last tick of the day, 23:59:59.9999999, so <= checks cover the whole day.
            return time.Date.AddDays(1).AddTicks(-1);
        }

        /// <summary>
        /// 判断两个时间是否在精确到秒的粒度下相同。
        /// </summary>
        /// <param name="value1">第一个时间。</param>
        /// <param name="value2">第二个时间。</param>
        public static Boolean CompareBySeconds(this DateTime value1, DateTime value2)
        {
            // True when the times are less than one second apart, not when they share the same
            // whole second: 10:00:00.9 and 10:00:01.1 count as equal.
            return Math.Abs((value1 - value2).TotalSeconds) < 1;
        }

        public static bool CompareByMilliseconds(this DateTime value1, DateTime value2)
        {
            return Math.Abs((value1 - value2).TotalMilliseconds) < 1;
        }

        /// <summary>
        /// 遍历指定两个时间内的日期。
        /// </summary>
        /// <param name="from">开始时间。</param>
        /// <param name="to">结束时间。</param>
        /// <returns>指定两个时间内的日期的枚举器。</returns>
        public static IEnumerable<DateTime> GetRange(this DateTime from, DateTime to)
        {
            // Steps by days from the given time of day; if to is earlier in the day, that final
            // day is left out.
            for (var time = from; time <= to; time = time.AddDays(1))
            {
                yield return time;
            }
        }

        /// <summary>
        /// 判断时间是否处于指定的时间段范围内的时间。
        /// </summary>
        /// <param name="time">指定的时间。</param>
        /// <param name="from">开始。</param>
        /// <param name="to">结束。</param>
        /// <returns>时间是否处于指定的时间段范围内的时间。</returns>
        public static Boolean IsInTimeRange(this DateTime time, TimeSpan from, TimeSpan to)
        {
            // When from >= to the range is treated as wrapping past midnight: from "from" to the end
            // of the day, or from the start of the day to "to", both end points included.
            if (from < to)
            {
                return (time >= time.Date + from) && (time <= time.Date + to);
            }
            return (time >= time.Date + from) || (time <= time.Date + to);
        }

        /// <summary>
        /// 将时间的类型转换成本地类型。
        /// </summary>
        /// <param name="time">指定的时间。</param>
        /// <returns>表示相同时间的本地时间实例。</returns>
        public static DateTime ToLocalKind(this DateTime time)
        {
            if (time.Kind == DateTimeKind.Local)
            {
                return time;
            }
            // Ticks are kept as they are, so only the Kind changes; the clock time is not
            // converted.
            return new DateTime(time.Ticks, DateTimeKind.Local);
        }

        /// <summary>
        /// 将时间的类型转换成未指定类型。
        /// </summary>
        /// <param name="time">指定的时间。</param>
        /// <returns>表示相同时间的未指定时间实例。</returns>
        public static DateTime ToUnspecifiedKind(this DateTime time)
        {
            if (time.Kind == DateTimeKind.Unspecified)
            {
                return time;
            }
            return new DateTime(time.Ticks, DateTimeKind.Unspecified);
        }

        #endregion
    }
}
