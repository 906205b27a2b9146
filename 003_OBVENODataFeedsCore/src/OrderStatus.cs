/*
 * Execution status of an order. None is 0, and a partial fill is separate from a full fill.
 */
namespace OBVENO.DataFeedsCore 
{
	public enum OrderStatus
	{
		None,
		Placed,
		Filled,
		PartlyFilled,
		Canceled
	}
}
