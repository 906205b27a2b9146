/*
 * Tells whether a market data value is a bid, an ask or a trade.
 */
namespace OBVENO.DataFeedsCore
{
	public enum MarketDataType
	{
		Bid,
		Ask,
		Trade
	}
}
