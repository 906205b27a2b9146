/*
 * Helpers shared by the indicator code: windowed sum, average, maximum and minimum over a series;
 * feeding a value into an indicator; converting between LineDashStyle and the GDI+ DashStyle; and
 * the padding list access used by the list-backed series.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Drawing = System.Drawing;
using Drawing2D = System.Drawing.Drawing2D;

namespace OBVENO.Indicators
{
	public static class Extensions
	{
		public static decimal CalcAverage(this IDataSeries series, int period, int bar)
		{
			// The window ends at bar and holds up to period items, cut off at index 0: period 3 at
			// bar 1 gives start 0 and count 2, covering items 0 and 1.
			var startPeriod = Math.Max(0, bar - period + 1);
			var count = Math.Min(bar + 1, period);
			var avr = default(decimal);
			for (var i = startPeriod; i < startPeriod + count; i++)
			{
				// Every item is cast to decimal, so the series must hold decimal values.
				avr += (decimal)series[i];
			}
			// Divides by the cut-off count, so early bars average only the items that exist.
			return avr / count;
		}

		public static decimal CalcSum(this IDataSeries series, int period, int bar)
		{
			var startPeriod = Math.Max(0, bar - period + 1);
			var count = Math.Min(bar + 1, period);
			var sum = default(decimal);
			for (var i = startPeriod; i < startPeriod + count; i++)
			{
				sum += (decimal)series[i];
			}
			return sum;
		}

		public static decimal MAX(this IDataSeries series, int period, int bar)
		{
			var startPeriod = Math.Max(0, bar - period + 1);
			var count = Math.Min(bar + 1, period);
			var res = default(decimal);
			var firstCheck = false;
			for (var i = startPeriod; i < startPeriod + count; i++)
			{
				// firstCheck forces the first item in the window to be taken, so the result does
				// not depend on the starting zero.
				if ((decimal)series[i] > res || firstCheck == false)
				{
					res = (decimal)series[i];
					firstCheck = true;
				}
			}
			return res;
		}

		public static decimal MIN(this IDataSeries series, int period, int bar)
		{
			var startPeriod = Math.Max(0, bar - period + 1);
			var count = Math.Min(bar + 1, period);
			var res = default(decimal);
			var firstCheck = false;
			for (var i = startPeriod; i < startPeriod + count; i++)
			{
				if ((decimal)series[i] < res || firstCheck == false)
					res = (decimal)series[i];
				firstCheck = true;
			}
			return res;
		}

		public static decimal Calculate(this Indicator indicator, int bar, decimal value)
		{
			// Creates an unnamed value series as the source on first use, writes value at bar,
			// then returns the indicator's value at that bar.
			if (indicator.SourceDataSeries == null)
				indicator.SourceDataSeries = new ValueDataSeries(string.Empty);
			
			indicator.SourceDataSeries[bar] = value;
			return indicator[bar];
		}

		public static Drawing2D.DashStyle To(this LineDashStyle style)
		{
			switch (style)
			{
				case LineDashStyle.Solid:
					return Drawing2D.DashStyle.Solid;

				case LineDashStyle.Dash:
					return Drawing2D.DashStyle.Dash;

				case LineDashStyle.Dot:
					return Drawing2D.DashStyle.Dot;

				case LineDashStyle.DashDot:
					return Drawing2D.DashStyle.DashDot;

				case LineDashStyle.DashDotDot:
					return Drawing2D.DashStyle.DashDotDot;
				default:
					throw new ArgumentOutOfRangeException("style");
			}
		}

		public static LineDashStyle To(this Drawing2D.DashStyle style)
		{
			switch (style)
			{
				case Drawing2D.DashStyle.Solid:
					return LineDashStyle.Solid;

				case Drawing2D.DashStyle.Dash:
					return LineDashStyle.Dash;

				case Drawing2D.DashStyle.Dot:
					return LineDashStyle.Dot;

				case Drawing2D.DashStyle.DashDot:
					return LineDashStyle.DashDot;

				case Drawing2D.DashStyle.DashDotDot:
					return LineDashStyle.DashDotDot;
				default:
					throw new ArgumentOutOfRangeException("style");
			}
		}

		internal static T SafeGetAt<T>(this IList<T> list, int index) where T : new()
		{
			// A negative index is treated as 0, and the list is padded with new T() until the
			// index exists. That padding is null for Color?, an empty list for list elements and a
			// zeroed object for classes.
			if (index < 0)
				index = 0;

			while (index > list.Count - 1)
			{
				list.Add(new T());
			}

			return list[index];
		}

		internal static void SafeSetAt<T>(this IList<T> list, int index, T value) where T : new()
		{
			if (index < 0)
				index = 0;

			while (index > list.Count - 1)
			{
				list.Add(new T());
			}

			list[index] = value;
		}
	}
}
