/*
 * Side of a market trade. Between is 0, so an unset direction reads as Between rather than Buy or
 * Sell.
 */
namespace OBVENO.DataFeedsCore
{
	public enum TradeDirection
	{
		Buy = 1,
		Sell = 2,
		Between = 0
	}
}
