/*
 * Market data request flags that combine bit by bit. For example, Best | Quotes is 6, and None (0)
 * requests nothing.
 */
namespace OBVENO.DataFeedsCore
{
	using System;

	[Flags]
	public enum SubscriptionType
	{
		None = 0,
		Prints = 1,
		Best = 2,
		Quotes = 4
	}
}
