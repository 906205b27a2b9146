/*
 * Choice of drawing price data as candles or as bars, each labeled by a localized resource key.
 */
namespace OBVENO.Indicators
{
	using Utils.Common.Localization;

	public enum CandleVisualMode
	{
		[LocalizedDisplayName(typeof(Properties.Resources), "CandleVisualModeCandles")]
		Candles = 0,
		[LocalizedDisplayName(typeof(Properties.Resources), "CandleVisualModeBars")]
		Bars = 1,
	}
}
