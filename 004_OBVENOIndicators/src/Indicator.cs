using System.ComponentModel;
using Newtonsoft.Json;

namespace OBVENO.Indicators
{
	/// <summary>
	/// Base of every indicator: the chart's instrument and chart details, and the market data
	/// handlers under the names the indicators override.
	/// </summary>
	// Settings are saved through Newtonsoft: opting out here keeps the indicators' own parameters,
	// which carry no [DataMember], where the bases' [DataContract] alone would drop them.
	[JsonObject(MemberSerialization.OptOut)]
	public abstract class Indicator : ExtendedIndicator
	{
		protected Indicator(bool useCandles = false) : base(useCandles)
		{
		}

		[Browsable(false)]
		[JsonIgnore]
		public IInstrumentInfo InstrumentInfo => DataProvider?.InstrumentInfo;

		[Browsable(false)]
		[JsonIgnore]
		public IChart ChartInfo => DataProvider?.ChartInfo;

		[Browsable(false)]
		[JsonIgnore]
		public decimal TickSize => InstrumentInfo?.TickSize ?? 0;

		[Browsable(false)]
		[JsonIgnore]
		public string Instrument => InstrumentInfo?.Instrument;

		[Browsable(false)]
		[JsonIgnore]
		public string ChartType => ChartInfo?.ChartType;

		[Browsable(false)]
		[JsonIgnore]
		public string TimeFrame => ChartInfo?.TimeFrame;

		protected override void OnNewTrade(MarketDataArg trade) => NewTick(trade);

		protected override void MarketDepthChanged(MarketDataArg depth) => DepthChanged(depth);

		protected override void OnCumulativeTrade(CumulativeTrade trade) => CumulativeTrade(trade);

		protected virtual void NewTick(MarketDataArg arg)
		{
		}

		protected virtual void DepthChanged(MarketDataArg arg)
		{
		}

		protected virtual void CumulativeTrade(CumulativeTrade arg)
		{
		}
	}
}
