/*
 * Data holder for one cumulative trade: its first and last price, volume, time and direction, the
 * ticks it was built from, and the ask and bid seen before and after it.
 */
using System;
using System.Collections.Generic;

namespace OBVENO.Indicators
{
	public class CumulativeTrade
	{
		public decimal FirstPrice { get; set; }

		public decimal Lastprice { get; set; }

		public decimal Volume { get; set; }

		public DateTime Time { get; set; }

		public TradeDirection Direction { get; set; }

		public List<MarketDataArg> Ticks { get; set; }

		public MarketDataArg PreviousAsk { get; set; }

		public MarketDataArg PreviousBid { get; set; }

		public MarketDataArg NewAsk { get; set; }

		public MarketDataArg NewBid { get; set; }
	}
}
