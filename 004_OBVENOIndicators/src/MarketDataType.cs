/*
 * Kinds of market data update: bid, ask or trade, numbered 0 to 2.
 */
namespace OBVENO.Indicators
{
	public enum MarketDataType
	{
		Bid,
		Ask,
		Trade
	}
}
