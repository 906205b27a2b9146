/*
 * Per-account order, trade and position caching for the database cache. IAccountDataProvider hides
 * where account data comes from: CachedDbAccountDataProvider answers order and trade queries from
 * its per-account arrays, and DbAccountDataProvider queries the connection on every call.
 * PortfolioCache holds one portfolio's orders, trades and positions in synchronized dictionaries
 * and prunes old, settled entries. WaitItem lets one thread block until another marks the item
 * processed, then rethrows any recorded error.
 */
namespace OBVENO.DataFeedsCore.Database
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using Utils.Common;
	using Utils.Common.Collections.Synchronized;
	using Utils.Common.Logging;

	using Commissions;

	public abstract partial class Cache<TConnection> : BaseLoggerSource, ICache, IEntityFactory
		where TConnection : class, IDatabaseManager
	{
		private interface IAccountDataProvider
		{
			IEnumerable<Portfolio> Portfolios { get; }

			IEnumerable<Position> Positions { get; }

			IEnumerable<TradingOptions> TradingOptions { get; }

			IEnumerable<SecurityRoute> SecurityRoutes { get; }

			IEnumerable<Order> GetOrders(string account, Func<Order, bool> filter);

			IEnumerable<MyTrade> GetMyTrades(string account, Func<MyTrade, bool> filter);
		}

		private sealed partial class CachedDbAccountDataProvider : IAccountDataProvider
		{
			public IEnumerable<Order> GetOrders(string account, Func<Order, bool> filter)
			{
				Order[] orders;

				// An account with no stored orders yields an empty sequence rather than null, so
				// callers can enumerate without checks.
				if (!_orders.TryGetValue(account, out orders))
					return Enumerable.Empty<Order>();

				return orders.Where(filter);
			}

			public IEnumerable<MyTrade> GetMyTrades(string account, Func<MyTrade, bool> filter)
			{
				MyTrade[] trades;

				if (!_myTrades.TryGetValue(account, out trades))
					return Enumerable.Empty<MyTrade>();

				return trades.Where(filter);
			}
		}

		private sealed class DbAccountDataProvider : IAccountDataProvider
		{
			private readonly TConnection _db;

			public DbAccountDataProvider(TConnection db)
			{
				if (db == null)
					throw new ArgumentNullException(nameof(db));

				_db = db;
			}

			public IEnumerable<Portfolio> Portfolios => _db.Portfolios;

			public IEnumerable<Position> Positions => _db.Positions;

			public IEnumerable<TradingOptions> TradingOptions => _db.TradingOptions;

			public IEnumerable<SecurityRoute> SecurityRoutes => _db.SecurityRoutes;

			public IEnumerable<Order> GetOrders(string account, Func<Order, bool> filter)
			{
				// The account match is applied to _db.Orders and copied into an array first, so
				// the caller's filter delegate runs over that in-memory snapshot.
				return _db.Orders.Where(o => o.AccountID == account).ToArray().Where(filter);
			}

			public IEnumerable<MyTrade> GetMyTrades(string account, Func<MyTrade, bool> filter)
			{
				return _db.MyTrades.Where(t => t.AccountID == account).ToArray().Where(filter);
			}
		}

		private sealed class PortfolioCache
		{
			private readonly ICache _cache;
			private readonly Portfolio _portfolio;
			/// <summary>
			/// Orders are keyed by ExtId; _ordersById is a second index used to attach trades to
			/// their order through MyTrade.OrderId.
			/// </summary>
			private readonly SyncDictionary<long, Order> _orders = new SyncDictionary<long, Order>();
			private readonly SyncDictionary<string, Order> _ordersById = new SyncDictionary<string, Order>();
			private readonly SyncDictionary<string, MyTrade> _trades = new SyncDictionary<string, MyTrade>();
			private readonly SyncDictionary<string, Position> _positions = new SyncDictionary<string, Position>();

			public PortfolioCache(ICache cache, Portfolio portfolio)
			{
				if (cache == null)
					throw new ArgumentNullException(nameof(cache));

				if (portfolio == null)
					throw new ArgumentNullException(nameof(portfolio));

				_cache = cache;
				_portfolio = portfolio;
			}

			public Portfolio Portfolio => _portfolio;

			public ICollection<Position> Positions => _positions.Cache;

			public ICollection<Order> Orders => _orders.Cache;

			public ICollection<MyTrade> MyTrades => _trades.Cache;

			public bool TryAdd(Order order)
			{
				// GetOrAdd hands back any order already stored under this ExtId, so the reference
				// comparison tells whether this instance was stored. For example, a second order
				// with the same ExtId gets the first one back, isNew is false and the Id index is
				// left alone.
				var isNew = _orders.GetOrAdd(order.ExtId, key => order) == order;

				if (isNew)
				{
					// Orders with a blank Id are not indexed, and an Id already in the index keeps
					// its first order.
					if (!order.Id.IsNullOrWhiteSpace() && !_ordersById.ContainsKey(order.Id))
						_ordersById.Add(order.Id, order);
				}

				return isNew;
			}

			public bool TryAdd(MyTrade trade)
			{
				var isNew = _trades.GetOrAdd(trade.Id, key => trade) == trade;

				// The link is made on the passed trade even when it is a duplicate, and only when
				// Order is still unset.
				if (trade.Order == null)
					trade.Order = _ordersById.TryGetValue(trade.OrderId);

				return isNew;
			}

			public bool TryAdd(Position position)
			{
				return _positions.GetOrAdd(position.SecurityId, key => position) == position;
			}

			public void DeleteAllData()
			{
				_orders.Clear();
				_ordersById.Clear();
				_trades.Clear();
				_positions.Clear();
			}

			public void TryClear()
			{
				var orderIds = new HashSet<string>();
				// The cutoff is the portfolio's processed trade time, or the start of the current
				// UTC day when that is unset.
				var date = Portfolio.ProcessedTradeTime ?? DateTime.UtcNow.Date;

				// Trades are pruned first because the order ids they collect keep the matching
				// orders from being pruned.
				TryClearTrades(date, orderIds);
				TryClearOrders(date, orderIds);
			}

			private void TryClearTrades(DateTime date, ISet<string> orderIds)
			{
				var trades = _trades.Cache.Where(t =>
				{
					// A trade is dropped when its order is missing or not active, it is older than
					// the cutoff and its open volume is zero; any kept trade records its OrderId.
					var remove = (t.Order == null || t.Order.State != OrderStates.Active)
						&& t.Time < date
						&& t.OpenVolume == 0;

					if (!remove)
						orderIds.Add(t.OrderId);

					return remove;
				}).ToArray();

				LoggerHelper.LogDebug((ILoggerSource)_cache, "Removing {0} trades of account {1}.", trades.Length, Portfolio.AccountID);

				foreach (var trade in trades)
					_trades.Remove(trade.Id);
			}

			private void TryClearOrders(DateTime date, ISet<string> orderIds)
			{
				// An order goes only when it is not active, older than the cutoff and not
				// referenced by a kept trade.
				var orders = _orders.Cache
					.Where(o => o.State != OrderStates.Active && o.Time < date && !orderIds.Contains(o.Id))
					.ToArray();

				LoggerHelper.LogDebug((ILoggerSource)_cache, "Removing {0} orders of account {1}.", orders.Length, Portfolio.AccountID);

				foreach (var order in orders)
				{
					_orders.Remove(order.ExtId);

					// Blank ids were never indexed, so there is nothing to remove for them.
					if (!order.Id.IsNullOrWhiteSpace())
						_ordersById.Remove(order.Id);
				}
			}

			public Order TryGetOrder(long extId)
			{
				return _orders.TryGetValue(extId);
			}

			public MyTrade TryGetMyTrade(string tradeId)
			{
				return _trades.TryGetValue(tradeId);
			}

			public Position TryGetPosition(string securityId)
			{
				return _positions.TryGetValue(securityId);
			}

			public Position GetOrCreatePosition(string securityId, Func<Position> create)
			{
				// create is passed as the value factory, so it is only needed when no position
				// exists for the security.
				return _positions.GetOrAdd(securityId, key => create());
			}
		}

		private sealed class WaitItem
		{
			/// <summary>
			/// _processed lets Wait return at once when Pulse ran before Wait took the lock.
			/// </summary>
			private bool _processed;
			private Exception _error;
			private readonly object _sync = new object();

			/// <summary>
			/// The error is read after Wait returns, so it must be set before Pulse is called to
			/// reach the waiting thread.
			/// </summary>
			public void SetError(Exception error)
			{
				_error = error;
			}

			public void Pulse(TConnection db)
			{
				lock (_sync)
				{
					_processed = true;
					Monitor.Pulse(_sync);
				}
			}

			public void Wait()
			{
				lock (_sync)
				{
					if (!_processed)
						Monitor.Wait(_sync);
				}

				if (_error != null)
					throw _error;
			}
		}
	}
}
