/*
 * Part of the entity cache that returns existing trading objects or creates new ones. Securities
 * come from _securities; portfolios and positions come from per-account portfolio caches. Orders
 * and trades are first looked up in the database. On a hit, the account's portfolio cache is
 * checked so an already tracked instance is returned. Otherwise the database record is linked to
 * its portfolio and security and then added.
 */
namespace OBVENO.DataFeedsCore.Database {
	using System;
	using System.Linq;

	using Utils.Common.Collections.Synchronized;
	using Utils.Common.Logging;

	public partial class Cache: BaseLoggerSource, IEntityFactory {

		private DatabaseManager CreateDatabaseManager() {
			// An explicit Provider wins; otherwise a null ProviderName selects the
			// configuration-name constructor.
			return Provider != null ? new(Provider, ConnectionString) : ProviderName == null ? new(ConfigurationName) : new DatabaseManager(ProviderName, ConnectionString);
		}

		public override string ToString() {
			return "Cache [Worker ]";
		}

		public Security GetOrCreateSecurity(string id, Func<string, Security> create) {
			if (id == null) {
				throw new ArgumentNullException("id");
			}

			if (create == null) {
				throw new ArgumentNullException("create");
			}

			return _securities.GetOrAdd(id, create);
		}

		public Portfolio GetOrCreatePortfolio(string accountId, Func<string, Portfolio> create) {
			var cache = this.GetPortfolioCache(accountId, create);
			return cache.Portfolio;
		}

		public Position GetOrCreatePosition(Portfolio portfolio, Security security, Func<Portfolio, Security, Position> create) {
			// Positions are keyed by security id inside the portfolio's cache.
			return this.GetPortfolioCache(portfolio.AccountID).GetOrCreatePosition(security.SecurityId, () => create(portfolio, security));
		}

		public Order GetOrCreateOrder(long extId, Func<long, Order> create) {
			var dbOrder = this.ProcessDb(db => db.Orders.FirstOrDefault(o => o.ExtId == extId));

			if (dbOrder == null) {
				// Database miss: the factory result is returned without being added to any cache.
				return create(extId);
			}

			var cache = this.GetPortfolioCache(dbOrder.AccountID);
			var tradingOrder = cache.TryGetOrder(extId);

			if (tradingOrder != null) {
				return tradingOrder;
			}

			dbOrder.Portfolio = cache.Portfolio;
			dbOrder.Security = this.GetSecurity(dbOrder.SecurityId);

			cache.TryAdd(dbOrder);
			return dbOrder;
		}

		public MyTrade GetOrCreateMyTrade(string tradeId, Func<string, MyTrade> create) {
			var dbMyTrade = this.ProcessDb(db => db.MyTrades.FirstOrDefault(t => t.TradeId == tradeId));

			if (dbMyTrade == null) {
				return create(tradeId);
			}

			var cache = this.GetPortfolioCache(dbMyTrade.AccountID);
			var tradingMyTrade = cache.TryGetMyTrade(tradeId);

			if (tradingMyTrade != null) {
				return tradingMyTrade;
			}

			// Links are set before TryAdd so the cached trade already carries them.
			dbMyTrade.Portfolio = cache.Portfolio;
			dbMyTrade.Security = this.GetSecurity(dbMyTrade.SecurityId);

			cache.TryAdd(dbMyTrade);
			return dbMyTrade;
		}
	}
}
