/*
 * Names the kinds of entity the core deals with. Values are implicit and run from 0 to 19, so
 * inserting a member renumbers every member after it.
 */
namespace OBVENO.DataFeedsCore
{
	public enum EntityType
	{
		Security,
		SecurityMargin,
		Portfolio,
		Position,
		MarketDepth,
		Trade,
		Order,
		MyTrade,
		News,
		UserRole,
		UserGroup,
		User,
		CommissionGroup,
		WorkingTime,
		Exchange,
		PortfolioChange,
		TradingOptions,
		PortfolioState,
		PositionState,
		Connector
	}
}
