/*
 * Order price types. Limit is 0, so it is the default, and Unknown comes last.
 */
namespace OBVENO.DataFeedsCore 
{
	public enum OrderTypes
	{
		Limit,
		Market,
		Stop,
		StopLimit,
		Unknown
	}
}
