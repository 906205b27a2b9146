/*
 * Declares what a data feed connector can do, a flags enum for which kind of settings it offers,
 * and fixed names for grouping connectors by market. Both flag enums reserve 0 for None.
 */
namespace BRARIVIA.Core
{
	/// <summary>
	/// Features combine bit by bit. For example, MarketData | StopOrders is 1 | 4 = 5, and a test
	/// such as (features &amp; StopOrders) != 0 picks out a single feature.
	/// </summary>
	[System.Flags]
	public enum ConnectorFeatures
	{
		None = 0,
		MarketData = 1,
		Executions = 1 << 1,
		StopOrders = 1 << 2,
		OcoOrders = 1 << 3
	}

	[System.Flags]
	public enum ConnectorSettingsTypes
	{
		None = 0,
		Description = 1,
		Properties = 2,
	}

	public static class ConnectorCategories
	{
		public const string UsAndEuMarkets = "US and EU markets";
		public const string RussianMarket = "Russian market";
		public const string Crypto = "Crypto";
	}
}
