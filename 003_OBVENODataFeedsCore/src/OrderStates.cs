/*
 * Order lifecycle state. None is 0, so it is the value of a state that was never set.
 */
namespace OBVENO.DataFeedsCore 
{
	public enum OrderStates 
	{
		None,
		Active,
		Done,
		Failed
	}
}
