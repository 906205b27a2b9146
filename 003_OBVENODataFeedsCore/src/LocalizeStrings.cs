namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Texts that entity descriptions are formatted with.
	/// </summary>
	internal static class LocalizeStrings
	{
		/// <summary>
		/// Order id, order ExtId, trade id, direction, security, price, volume.
		/// </summary>
		public const string TradeDescription = "Trade {2} of order {0} ({1}): {3} {4} {6} @ {5}";
	}
}
