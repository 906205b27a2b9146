namespace OBVENO.Indicators
{
	/// <summary>
	/// Between is 0, so a default value means neither buy nor sell.
	/// </summary>
	public enum TradeDirection
	{
		/// <summary>
		/// BUY
		/// </summary>
		Buy = 1,

		/// <summary>
		/// SELL
		/// </summary>
		Sell = 2,

		/// <summary>
		/// Between
		/// </summary>
		Between = 0
	}
}
