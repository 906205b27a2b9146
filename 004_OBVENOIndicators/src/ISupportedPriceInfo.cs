/*
 * Price-level statistics: lookup by price, plus the level holding the peak volume, ticks, ask,
 * bid, time, or positive or negative delta.
 */
namespace OBVENO.Indicators
{
	public interface ISupportedPriceInfo
	{
		PriceVolumeInfo GetPriceVolumeInfo(decimal price);
		PriceVolumeInfo MaxVolumePriceInfo { get; }
		PriceVolumeInfo MaxTickPriceInfo { get; }
		PriceVolumeInfo MaxAskPriceInfo { get; }
		PriceVolumeInfo MaxBidPriceInfo { get; }
		PriceVolumeInfo MaxTimePriceInfo { get; }
		PriceVolumeInfo MaxPositiveDeltaPriceInfo { get; }
		PriceVolumeInfo MaxNegativeDeltaPriceInfo { get; }
	}
}
