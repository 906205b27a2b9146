/*
 * Each GetOrCreate method takes a key and a delegate that builds the entity from that key. Trade
 * and MarketDepth have no key and can only be created.
 */
namespace OBVENO.DataFeedsCore
{
	using System;

	public interface IEntityFactory
	{
		Security GetOrCreateSecurity(string id, Func<string, Security> create);

		Portfolio GetOrCreatePortfolio(string accountId, Func<string, Portfolio> create);

		Position GetOrCreatePosition(Portfolio portfolio, Security security, Func<Portfolio, Security, Position> create);

		Order GetOrCreateOrder(long extId, Func<long, Order> create);

		MyTrade GetOrCreateMyTrade(string id, Func<string, MyTrade> create);

		Trade CreateTrade();

		MarketDepth CreateMarketDepth();
	}
}
