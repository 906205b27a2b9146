/*
 * Yields every date from from.Date through to.Date and nothing when to precedes from; the check
 * against DateTime.MaxValue's date keeps AddDays from overflowing.
 */
using System;
using System.Collections.Generic;

namespace Utils.Common
{
    public static partial class DateTimeExtensions
    {
        public static IEnumerable<DateTime> EachDay(this DateTime from, DateTime to)
        {
            for (DateTime day = from.Date; day <= to.Date && day < DateTime.MaxValue.Date; day = day.AddDays(1)) yield return day;
        }
    }
}
