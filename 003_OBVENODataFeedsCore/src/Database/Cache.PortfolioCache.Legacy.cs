/*
 * Extends Cache with database lookups and inserts for trades, portfolio changes and portfolio
 * states, each run through _db.WrapException, and adds two nested helpers. PortfolioCache keeps
 * one portfolio's orders, trades and positions in synchronized dictionaries, with a second order
 * index by string Id that links trades to their orders. Its TryClear prunes old trades first and
 * then orders, so an order still referenced by a kept trade survives. WaitItem lets one thread
 * block until another marks it processed, then rethrows any error recorded through SetError.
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

	public partial class Cache: BaseLoggerSource, IEntityFactory
	{
		public MyTrade TryGetMyTrade(string tradeId)
		{
			return _db.WrapException(this,db => db.MyTrades.FirstOrDefault(x => x.Id == tradeId));
		}

		public PortfolioChange[] TryGetPortfolioChanges(DateTime from, DateTime to)
		{
			// Both bounds are inclusive, so a change dated exactly at from or to is returned.
			return _db.WrapException(this,db => db.PortfolioChanges.Where(x => x.Date >= from && x.Date <= to).ToArray());
		}

		public void AddPortfolioChange(PortfolioChange portfolioChange)
		{
			_db.WrapException(this, db => Insert(db, portfolioChange));
		}
		public void AddPortfolioState(PortfolioState portfolioState)
		{
			// The state is written first so its Id is set before each position copies it into
			// PortfolioStateId; positions are then inserted in a second wrapped call.
			_db.WrapException(this, db => InsertWithIdentityOrUpdate(db, portfolioState, t => t.Id, (t, id) => t.Id = id));
			_db.WrapException(this, db =>
			{
				foreach(var position in portfolioState.Positions)
				{
					position.PortfolioStateId = portfolioState.Id;
					Insert(db, position);
				}
			});
		}

		private sealed class PortfolioCache
		{
			private readonly Cache _cache;
			private readonly Portfolio ownerPortfolio;

			private readonly SyncDictionary<long, Order> _orders = new SyncDictionary<long, Order>();
			private readonly SyncDictionary<string, Order> _ordersById = new SyncDictionary<string, Order>();
			private readonly SyncDictionary<string, MyTrade> _trades = new SyncDictionary<string, MyTrade>();
			private readonly SyncDictionary<string, Position> _positions = new SyncDictionary<string, Position>();

			public PortfolioCache(Cache cache, Portfolio portfolio)
			{
				if(cache == null)
					throw new ArgumentNullException(nameof(cache));
				if(portfolio == null)
					throw new ArgumentNullException(nameof(portfolio));
				_cache = cache;
				ownerPortfolio = portfolio;
			}

			public Portfolio Portfolio => ownerPortfolio;
			public ICollection<Position> Positions => _positions.Cache;
			public ICollection<Order> Orders => _orders.Cache;
			public ICollection<MyTrade> MyTrades => _trades.Cache;

			public bool TryAdd(Order order)
			{
				// GetOrAdd returns the instance already stored under ExtId when there is one, so
				// reference equality shows whether this call stored the given order; a duplicate
				// ExtId returns false and is not indexed.
				var added = ReferenceEquals(_orders.GetOrAdd(order.ExtId, k => order), order);
				if(added)
				{
					// Orders with a blank Id stay out of the Id index; for a repeated Id the first
					// order keeps the entry.
					if(!order.Id.IsNullOrWhiteSpace() && !_ordersById.ContainsKey(order.Id))
						_ordersById.Add(order.Id, order);
				}

				return added;
			}

			public bool TryAdd(MyTrade trade)
			{
				var added = ReferenceEquals(_trades.GetOrAdd(trade.Id, k => trade), trade);
				// Runs even for a duplicate trade, and finds only orders already indexed under
				// this OrderId.
				if(trade.Order == null)
					trade.Order = _ordersById.TryGetValue(trade.OrderId);
				return added;
			}

			public bool TryAdd(Position position)
			{
				return ReferenceEquals(_positions.GetOrAdd(position.SecurityId, k => position), position);
			}

			/// <summary>
			/// Delete orders and myTrade 
			/// </summary>
			public void TryClear()
			{
				var orderIds = new HashSet<string>();
				// The cutoff is ProcessedTradeTime or, when it is null, the start of the current
				// UTC day; trades must be cleared first because they fill orderIds.
				var date = Portfolio.ProcessedTradeTime ?? DateTime.UtcNow.Date;
				TryClearTrades(date, orderIds);
				TryClearOrders(date, orderIds);
			}

			private void TryClearTrades(DateTime date, ISet<string> orderIds)
			{
				var trades =
					_trades.Cache.Where(t =>
					{
						var removed = false;
						// A trade is dropped only when its order is missing or not Active, it is
						// older than the cutoff, and its OpenVolume is 0; each kept trade records
						// its OrderId so its order is kept too.
						if((t.Order == null || t.Order.State != OrderStates.Active) && t.Time < date)
							removed = t.OpenVolume == 0;
						if(!removed)
							orderIds.Add(t.OrderId);
						return removed;
					}).ToArray();
				LoggerHelper.LogDebug(_cache, "Delete trades {0} for portfolio {1}...", trades.Length, Portfolio.AccountID);
				foreach(var t in trades)
					_trades.Remove(t.Id);
			}

			private void TryClearOrders(DateTime date, ISet<string> orderIds)
			{
				var orders =
					_orders.Cache.Where(o =>
					{
						// An order is dropped when it is not Active, older than the cutoff, and no
						// kept trade names its Id.
						if(o.State != OrderStates.Active)
						{
							if(o.Time < date)
								return !orderIds.Contains(o.Id);
						}
						return false;
					}).ToArray();
				LoggerHelper.LogDebug(_cache, "Delete orders {0} for portfolio {1}...", orders.Length, Portfolio.AccountID);
				foreach(var o in orders)
				{
					var extId = o.ExtId;
					_orders.Remove(extId);
					// Keeps the Id index consistent with the ExtId dictionary.
					if(!o.Id.IsNullOrWhiteSpace())
						_ordersById.Remove(o.Id);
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
				return _positions.GetOrAdd(securityId, key => create());
			}
		}

		private sealed class WaitItem
		{
			private bool _processed;
			private Exception _error;
			private readonly object _sync = new object();

			public void SetError(Exception error)
			{
				_error = error;
			}

			/// <summary>
			/// The db argument is not used; only the processed flag is set and one waiter woken.
			/// </summary>
			public void Pulse(DatabaseManager db)
			{
				lock(_sync)
				{
					_processed = true;
					Monitor.Pulse(_sync);
				}
			}

			public void Wait()
			{
				lock(_sync)
				{
					// Checking the flag under the same lock means a Pulse that arrives before Wait
					// is not lost.
					if(!_processed)
						Monitor.Wait(_sync);
				}

				// The error is thrown on the waiting thread, not on the one that recorded it.
				if(_error != null)
					throw _error;
			}
		}
	}
}
