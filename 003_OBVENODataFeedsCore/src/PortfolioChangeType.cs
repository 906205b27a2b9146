/*
 * Kinds of manual change to a portfolio. Only the two balance changes have localized names;
 * ChangeLeverage is hidden from browsable lists.
 */
namespace OBVENO.DataFeedsCore
{
	using System.ComponentModel;

	using Utils.Common.Localization;

	using OBVENO.DataFeedsCore.Properties;

	public enum PortfolioChangeType
	{
		[LocalizedDisplayName(typeof(Resources), "IncreaseBalance")]
		IncreaseBalance = 0,
		[LocalizedDisplayName(typeof(Resources), "ReduceBalance")]
		ReduceBalance,
		/// <summary>
		/// ChangeLeverage is pinned to 2 and stays a valid value even though it is hidden.
		/// </summary>
		[Browsable(false)]
		ChangeLeverage = 2
	}
}
