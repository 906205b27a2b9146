/*
 * Enumerates seven currency codes, with USD at underlying value zero.
 */
namespace OBVENO.DataFeedsCore
{
	public enum Currencies
	{
		USD,
		EUR,
		GBP,
        JPY,
        RUB,
        AUD,
        CHF
	}
}
