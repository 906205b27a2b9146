/*
 * Lists the ways a chart can draw its price data, down to hiding it.
 */
namespace OBVENO.Indicators
{
	public enum ChartVisualModes
	{
		Candles = 0,
		Clusters = 1,
		TransparentCandles = 2,
		Line = 3,
		Bars = 4,
		Hidden = 5
	}
}
