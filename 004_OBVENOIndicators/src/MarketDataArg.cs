/*
 * One market data event: price, volume, time, trade direction, data type and open interest.
 */
using System;

namespace OBVENO.Indicators
{
	public class MarketDataArg
	{
		public decimal Price { get; set; }

		public decimal Volume { get; set; }

		public DateTime Time { get; set; }

		public TradeDirection Direction { get; set; }

		public MarketDataType DataType { get; set; }

		public decimal OpenInterest { get; set; }
	}
}
