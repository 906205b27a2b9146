/*
 * Kinds of data series; the source picker treats Bars through Volume as candle parts and Indicator
 * separately.
 */
namespace OBVENO.Indicators
{
	public enum DataSeriesType
	{
		Bars = 0,

		Open = 1,

		High = 2,

		Low = 3,

		Close = 4,

		Volume = 5,

		Indicator = 6,

		Line = 7,

		Band = 8,

		Value = 9,

		Candle = 10,

		PriceSelection = 11,

		PaintBars = 12,

		CustomValue = 13,

		Object = 14
	}
}
