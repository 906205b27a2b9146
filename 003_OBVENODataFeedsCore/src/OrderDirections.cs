/*
 * Gives an order's side. Buy is 0, so it is the default value.
 */
namespace OBVENO.DataFeedsCore 
{
	public enum OrderDirections
	{
		Buy,
		Sell
	}
}
