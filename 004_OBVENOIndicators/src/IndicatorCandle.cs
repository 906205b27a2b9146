/*
 * Presents a parent candle to indicators with real prices. Open, high, low and close are held on
 * the parent in tick units and are multiplied by the tick size. Volume, bid, ask, delta, open
 * interest and time fields pass through unscaled. Price-level volume lookups do not go to the
 * parent but to a separate provider given at construction.
 */
namespace OBVENO.Indicators
{
	public class IndicatorCandle: Candle, ISupportedPriceInfo
	{
		private readonly ISupportedPriceInfo _dataprovider;
		private readonly IIntCandle _parentCandle;
		private readonly decimal _tickSize;

		/// <summary>
		/// Price is the parent value times the tick size; for example, a parent open of 12345 with
		/// a tick size of 0.25 gives 12345 × 0.25 = 3086.25.
		/// </summary>
		public decimal Open => (decimal) this._parentCandle.Open * this._tickSize;

		public decimal High => (decimal) this._parentCandle.High * this._tickSize;

		public decimal Low => (decimal) this._parentCandle.Low * this._tickSize;

		public decimal Close => (decimal) this._parentCandle.Close * this._tickSize;

		public decimal Volume => this._parentCandle.Volume;

		public decimal Bid => this._parentCandle.Bid;

		public decimal Ask => this._parentCandle.Ask;

		public decimal Betweens => this._parentCandle.Betweens;

		/// <summary>
		/// Ticks is only converted to decimal and is not multiplied by the tick size the way the
		/// four prices are.
		/// </summary>
		public decimal Ticks => (decimal) this._parentCandle.Ticks;

		public decimal Delta => this._parentCandle.Delta;

		public System.DateTime Time => this._parentCandle.BeginTime;

		public System.DateTime LastTime => this._parentCandle.LastTime;

		public decimal MaxDelta => this._parentCandle.MaxDelta;

		public decimal MinDelta => this._parentCandle.MinDelta;

		public decimal MaxOI => this._parentCandle.MaxOI;

		public decimal MinOI => this._parentCandle.MinOI;

		public decimal OI => this._parentCandle.OI;

		public IndicatorCandle(ISupportedPriceInfo dataprovider, IIntCandle parentCandle, decimal tickSize)
		{
			this._dataprovider = dataprovider;
			this._parentCandle = parentCandle;
			this._tickSize = tickSize;
		}

		/// <summary>
		/// When no provider was given, this method and every Max…PriceInfo property return null
		/// instead of throwing, because of the null-conditional access.
		/// </summary>
		public PriceVolumeInfo GetPriceVolumeInfo(decimal price)
		{
			return this._dataprovider?.GetPriceVolumeInfo(price);
		}

		public PriceVolumeInfo MaxVolumePriceInfo => this._dataprovider?.MaxVolumePriceInfo;

		public PriceVolumeInfo MaxTickPriceInfo => this._dataprovider?.MaxTickPriceInfo;

		public PriceVolumeInfo MaxAskPriceInfo => this._dataprovider?.MaxAskPriceInfo;

		public PriceVolumeInfo MaxBidPriceInfo => this._dataprovider?.MaxBidPriceInfo;

		public PriceVolumeInfo MaxTimePriceInfo => this._dataprovider?.MaxTimePriceInfo;

		public PriceVolumeInfo MaxPositiveDeltaPriceInfo => this._dataprovider?.MaxPositiveDeltaPriceInfo;

		public PriceVolumeInfo MaxNegativeDeltaPriceInfo => this._dataprovider?.MaxNegativeDeltaPriceInfo;
	}
}
