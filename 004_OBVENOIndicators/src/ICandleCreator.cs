namespace OBVENO.Indicators
{
	using System.Collections.Generic;

	/// <summary>
	/// Used to create candles by your own rules.
	/// </summary>
	public interface ICandleCreator
	{
		/// <summary>
		/// Display name of the candle creator.
		/// </summary>
		string Name { get; }
		List<IndicatorCandle> Candles { get; }
		/// <summary>
		/// Raised for each candle added, removed or changed in Candles.
		/// </summary>
		event System.Action<IndicatorCandle> OnNewCandle;
		event System.Action<IndicatorCandle> OnRemoveCandle;
		event System.Action<IndicatorCandle> OnCandleChanged;
	}
}
