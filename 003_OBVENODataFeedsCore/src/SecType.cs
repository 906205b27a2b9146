/*
 * Instrument classes. Future is 0, and values follow declaration order up to 4.
 */
namespace OBVENO.DataFeedsCore
{
	public enum SecType
	{
		Future,
		Forex,
		Stock,
		Bitcoin,
		CryptoFutures,
	}
}
