/*
 * Scans the loaded history once at initialization for a four-candle pattern: three consecutive
 * bearish candles after a bullish one, with the latest close still above the bullish candle's
 * open. Each match logs its time, and a final line logs the last bar's time. Starting at index 10
 * keeps beginIndex - 3 in range.
 */
namespace OBVENO.Indicators.Technical
{
	using System;

	using Utils.Common.Logging;

	public class Example2_15Finding : Indicator
	{
		#region Constructor

		public Example2_15Finding()
			: base(false)
		{
		}
		#endregion

		protected override void OnCalculate(int bar, decimal value)
		{ }

		protected override void OnInitialize()
		{
			for (int beginIndex = 10; beginIndex < CurrentBar - 1; beginIndex++)
			{
				if (
				   (GetCandle(beginIndex).Open > GetCandle(beginIndex).Close)
				   &
				   (GetCandle(beginIndex - 1).Open > GetCandle(beginIndex - 1).Close)
				   &
				   (GetCandle(beginIndex - 2).Open > GetCandle(beginIndex - 2).Close)
				   &
				   (GetCandle(beginIndex - 3).Open < GetCandle(beginIndex - 3).Close)
				   &
				   (GetCandle(beginIndex - 3).Open < GetCandle(beginIndex).Close)
				   )
				{
					LoggerHelper.LogInfo(this, $"{GetCandle(beginIndex).Time} YES");
				}
			}
			LoggerHelper.LogInfo(this, $"{GetCandle(CurrentBar - 1).Time} End");
		}

		/// <summary>
		/// Returns the candle's full span, High minus Low.
		/// </summary>
		protected decimal GetRange(int bar)
		{
			decimal Range;
			Range = 0;
			Range = GetCandle(bar).High - GetCandle(bar).Low;
			return Range;
		}
	}
}
