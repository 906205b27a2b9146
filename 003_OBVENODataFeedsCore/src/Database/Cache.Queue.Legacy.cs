/*
 * Keeps account data in memory and writes changes to the database through a background queue.
 * CreatePortfolioCache loads an account's positions, orders and trades into a PortfolioCache and
 * links each one to its portfolio, security and order. Reads go through ProcessDb under the read
 * side of _dbLock. Writes are queued by AddToQueue and run by a 200 ms timer, OnFlush, under the
 * write side of that lock. Items with the same request id run in one transaction, and a queued
 * WaitItem lets a caller block until everything queued before it has been flushed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LinqToDB;
using Newtonsoft.Json;
using Utils.Common;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Logging;

namespace OBVENO.DataFeedsCore.Database
{
	public partial class Cache : BaseLoggerSource, IEntityFactory
	{
		private PortfolioCache CreatePortfolioCache(DatabaseManager db, Portfolio portfolio)
		{
			// The trading day starts at the date of the last processed trade, or at today's UTC
			// date when there is none; it decides which orders and trades are loaded.
			var date = portfolio.ProcessedTradeTime?.Date ?? DateTime.UtcNow.Date;
			LoggerHelper.LogInfo(this, 
				"CreatePortfolioCache: AccountId={0}, Date={1}", 
				portfolio.AccountID, 
				date);

			if (portfolio.TradingOptionsId != null)
			{
				portfolio.TradingOptions = TryGetTradingOptions(db, portfolio.TradingOptionsId.Value);
			}

			InitUserPortfolioViewers(portfolio);

			var cache = new PortfolioCache(this, portfolio);

			// Positions with zero volume and zero realized PnL are left out.
			var positions = db.Positions.Where(p =>
				p.AccountID == portfolio.AccountID 
				&& (p.Volume != 0 || p.RealizedPnL != 0)).ToArray();
			LoggerHelper.LogDebug(this, 
				"CreatePortfolioCache: Loaded {0} positions.", positions.Length);
			foreach (var position in positions)
			{
				position.Portfolio = portfolio;
				position.Security = GetSecurity(position.SecurityId);
				cache.TryAdd(position);
			}

			// An order is loaded if it is still active, or if it was placed on or after the
			// trading day and did not fail.
			var orders = db.Orders.Where(p =>
				p.AccountID == portfolio.AccountID
				&& (
					p.State == OrderStates.Active
					|| (
						p.Time >= date
						&& p.State != OrderStates.Failed
					)
				)).ToArray();
			LoggerHelper.LogDebug(this, 
				"CreatePortfolioCache: Loaded {0} orders.", orders.Length);
			foreach (var order in orders)
			{
				order.Portfolio = portfolio;
				order.Security = GetSecurity(order.SecurityId);
				cache.TryAdd(order);
				
				// This runs one query per loaded order.
				var trades = db.MyTrades.Where(p => p.OrderId == order.Id).ToArray();
				LoggerHelper.LogDebug(this, 
					"CreatePortfolioCache: Loaded {0} trades for order {1}.",
					trades.Length,
					order.Id);
				ProcessTrades(db, portfolio, order, trades, cache);
			}

			// Loads trades from the trading day onward, plus older trades that still have open
			// volume. A trade of an order loaded above can match here as well, and TryAdd is then
			// called for it a second time.
			var singleTrades = db.MyTrades.Where(p =>
				p.AccountID == portfolio.AccountID
				&& (
					(p.Time < date && p.OpenVolume > 0)
					|| p.Time >= date
				)).ToArray();
			LoggerHelper.LogDebug(this, 
				"CreatePortfolioCache: Loaded {0} trades without order.", 
				singleTrades.Length);
			ProcessTrades(db, portfolio, null, singleTrades, cache);

			return cache;
		}

		/// <summary>
		/// When order is null, each trade's order is looked up by OrderId, linked, and added to the
		/// cache. That costs one query per trade, and a trade whose order is not found keeps a null
		/// Order.
		/// </summary>
		private void ProcessTrades(
			DatabaseManager db,
			Portfolio portfolio,
			Order order,
			MyTrade[] trades,
			PortfolioCache cache)
		{
			foreach (var myTrade in trades)
			{
				// tradeOrder is reset from order on every pass, so a lookup for one trade never
				// carries over to the next.
				var tradeOrder = order;
				myTrade.Portfolio = portfolio;
				myTrade.Security = GetSecurity(myTrade.SecurityId);
				myTrade.Order = tradeOrder;
				cache.TryAdd(myTrade);

				if (tradeOrder == null)
				{
					tradeOrder = db.Orders.FirstOrDefault(p => p.Id == myTrade.OrderId);

					if (tradeOrder != null)
					{
						tradeOrder.Portfolio = portfolio;
						tradeOrder.Security = GetSecurity(tradeOrder.SecurityId);
						myTrade.Order = tradeOrder;
						cache.TryAdd(tradeOrder);
					}
				}
			}
		}

		public IEnumerable<News> GetNews(DateTime from, DateTime to)
		{
			// The range is half-open: from is included and to is not.
			return ProcessDb(db => db.News.Where(n =>
				n.Timestamp >= from
				&& n.Timestamp < to
			).ToArray());
		}

		public IEnumerable<News> GetNews(User user, bool unhandled)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			// When unhandled is false, every news item of the user is returned, handled or not.
			return ProcessDb(db => db.UserNews.Where(un =>
				un.UserId == user.Id
				&& (!unhandled || un.HandledTime == null)
			).Select(un => un.News).ToArray());
		}

		public void Save(News news, bool wait = false)
		{
			if (news == null)
			{
				throw new ArgumentNullException("news");
			}

			AddToQueue(db =>
			{
				// Insert logs and swallows errors, so a failing insert does not stop the rest of
				// its batch.
				Insert(db, news);
			}, wait);
		}

		public IEnumerable<Connector> GetConnectors()
		{
			return _connectors.Values.ToArray();
		}

		public Connector GetConnector(long id)
		{
			return _connectors.TryGetValue(id);
		}

		public void Save(Connector connector, bool wait = false)
		{
			// When CheckConsistency is set, saving a second instance that has the id of a cached
			// connector throws. The connector is not added to _connectors here.
			if (CheckConsistency)
			{
				var oldConnector = _connectors.TryGetValue(connector.Id);

				if (oldConnector != null && oldConnector != connector)
				{
					throw new InvalidOperationException(
						"Try save different connector instances with the same id. Getting connector instances from database cause this.");
				}
			}

			AddToQueue(db =>
			{
				db.InsertOrReplaceEx(connector);
			}, wait);
		}

		public ICollection<PortfolioViewer> GetPortfolioViewers() 
		{
			return _portfolioViewers.Values.ToArray();
		}

		public PortfolioViewer TryGetPortfolioViewer(long id)
		{
			return _portfolioViewers.TryGetValue(id);
		}

		public void Save(PortfolioViewer viewer, bool wait = false) 
		{
			if (CheckConsistency)
			{
				var oldViewer = _portfolioViewers.TryGetValue(viewer.Id);

				if (oldViewer != null && oldViewer != viewer)
				{
					throw new InvalidOperationException(
						"Try save different viewer instances with the same id. Getting viewers instances from database cause this.");
				}
			}

			AddToQueue(db =>
			{
				db.InsertOrReplaceEx(viewer);
			}, wait);
		}

		public IEnumerable<ServerPnL> GetServerPnL(DateTime from, DateTime to)
		{
			return ProcessDb(
				db => db.ServerPnLs.Where(p => p.Time >= from && p.Time < to).ToArray());
		}

		/// <summary>
		/// Holding the read lock makes a query wait while a flush batch has the write lock. Errors
		/// are logged and rethrown to the caller.
		/// </summary>
		private T ProcessDb<T>(Func<DatabaseManager, T> action)
		{
			try
			{
                _dbLock.EnterReadLock();
                using (var db = CreateDatabaseManager())
                {
	                return action(db);
				}
			}
			catch (Exception ex)
			{
					LoggerHelper.LogError(this, "Cache.ProcessDb", ex);
					throw;
			}
			finally
			{
				_dbLock.ExitReadLock();
			}
		}

		public void Wait()
		{
			// Id 0 is the id that non-waiting writes use. Because the queue is first-in-first-out,
			// this returns only after every item queued before it has been flushed.
			Wait(0);
		}

		private void Wait(long id)
		{
			// The WaitItem is queued under the same id as the writes it follows, so an error in
			// them reaches the waiter through SetError.
			var waitItem = new WaitItem();
			AddToQueue(id, waitItem.Pulse);
			waitItem.Wait();
		}

		public void WaitInitialized()
		{
			_waitInitialized.Wait();
		}

		private void Insert<T>(DatabaseManager db, T entity)
			where T : class
		{
			try
			{
				db.Insert(entity);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogError(this,
					string.Format(
						"Cannot insert entity {0}. Ignore this because it probably exits.", entity),
					ex);
			}
		}

		private void InsertOrUpdate<T>(DatabaseManager db, T entity)
			where T : class
		{
			try
			{
				db.InsertOrReplace(entity);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogError(this,
					string.Format(
						"Cannot insert or update entity {0}.",
						entity),
					ex);
			}
		}

		private void InsertWithIdentityOrUpdate<T>(
			DatabaseManager db, T entity, Func<T, long> getId, Action<T, long> setId)
			where T :class 
		{
			try
			{
				// An id of 0 marks a new entity: it is inserted, and the generated identity is
				// written back through setId. Any other id is updated in place.
				if (getId(entity) == 0)
				{
					var id = Convert.ToInt64(db.InsertWithIdentity(entity));
					setId(entity, id);
				}
				else
				{
					db.Update(entity);
				}
			}
			catch (Exception ex)
			{
				LoggerHelper.LogError(this,
					string.Format(
						"Cannot insert or update entity {0}.",
						entity),
					ex);
			}
		}

		private void AddToQueue(Action<DatabaseManager> value, bool wait)
		{
			// A fresh id groups this action with the WaitItem queued after it. Without waiting,
			// the action gets id 0 and shares a transaction with neighbouring id-0 items.
			var id = wait ? _idGenerator.GetLong() : 0;
			AddToQueue(id, value);

			if (wait)
			{
				Wait(id);
			}
		}

		/// <summary>
		/// The timer runs every 200 ms and lives while the queue keeps receiving items. A new timer
		/// is not created while one already exists.
		/// </summary>
		private void AddToQueue(long id, Action<DatabaseManager> value)
		{
			lock (_sync)
			{
				_queue.Add(new Tuple<long, Action<DatabaseManager>>(id, value));

				if (_flushTimer != null)
				{
					return;
				}

				var ts = TimeSpan.FromMilliseconds(200);
				_flushTimer = new Timer(OnFlush, null, ts, ts);
			}
		}

		private void OnFlush(object state)
		{
			Tuple<long, Action<DatabaseManager>>[] items;
			lock (_sync)
			{
				// Guards against overlapping timer callbacks while a long flush is still running.
				if (_isFlushing)
				{
					return;
				}

				_isFlushing = true;
				items = _queue.ToArray();
				_queue.Clear();
			}

			try
			{
				if (items.Length > 0)
				{
					FlushItems(items);
					TryClearCache();
				}
				else
				{
					lock (_sync)
					{
						// Items may have arrived after the snapshot was taken, and then the timer
						// is kept. Otherwise it is disposed, and the next AddToQueue starts a new
						// one.
						if (_flushTimer == null || _queue.Count > 0)
						{
							return;
						}

						LoggerHelper.LogDebug(this, "Flush timer disposed.");
						_flushTimer.Dispose();
						_flushTimer = null;
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and not rethrown, because this runs on a timer thread.
				LoggerHelper.LogError(this, "Cache.OnFlush", ex);
			}
			finally
			{
				lock (_sync)
				{
					_isFlushing = false;
				}
			}
		}

		/// <summary>
		/// Example: with [(5,A),(5,B),(5,W),(0,C)], A and B commit in one transaction, W is pulsed,
		/// then C runs on its own. If B throws, A is rolled back too, SkipRequestId stops at W, and
		/// W receives the error.
		/// </summary>
		private void FlushItems(ICollection<Tuple<long, Action<DatabaseManager>>> items)
		{
			LoggerHelper.LogDebug(this, 
				"FlushItems(count={0})", items.Count);
			using (var enumerator = items.GetEnumerator())
			{
				var move = enumerator.MoveNext();

				while (move)
				{
					var current = enumerator.Current;

					if (current == null)
					{
						break;
					}

					var request = current.Item1;
					Exception error = null;

					_dbLock.EnterWriteLock();
					try
					{
						// Returns the item that stopped the batch, or null once the enumerator is
						// exhausted.
						current = FlushItems(enumerator, request);
					}
					catch (Exception ex)
					{
						LoggerHelper.LogError(this, "Cache.OnFlush", ex);
						error = ex;
					}
					finally
					{
						_dbLock.ExitWriteLock();
					}

					if (current == null)
					{
						break;
					}

					if (error != null)
					{
						// Drops the remaining items of the failed request but stops at a WaitItem,
						// so its caller is still released.
						current = SkipRequestId(enumerator, request);

						if (current == null)
						{
							break;
						}
					}

					if (current.Item2.Target is WaitItem)
					{
						((WaitItem)current.Item2.Target).SetError(error);
						// Pulse is called with a null database, because WaitItem actions only
						// signal their waiter.
						current.Item2(null);
						// The enumerator is advanced only after a WaitItem. Any other returned
						// item is already current and starts the next batch.
						move = enumerator.MoveNext();
					}
				}
			}
		}

		private Tuple<long, Action<DatabaseManager>> SkipRequestId(
			IEnumerator<Tuple<long, Action<DatabaseManager>>> enumerator,
			long request)
		{
			var current = enumerator.Current;

			// The starting item is the one that threw, or the one after it, so the loop always
			// moves forward at least once when the ids match.
			while (current.Item1 == request)
			{
				if (!enumerator.MoveNext())
				{
					return null;
				}

				current = enumerator.Current;

				if (current.Item2.Target is WaitItem)
				{
					return current;
				}
			}

			return current;
		}

		private Tuple<long, Action<DatabaseManager>> FlushItems(IEnumerator enumerator, long request)
		{
			var current = (Tuple<long, Action<DatabaseManager>>) enumerator.Current;
			var move = true;

			using (var db = CreateDatabaseManager())
			{
				db.BeginTransaction();

				try
				{
					do
					{
						// A WaitItem ends the batch without being run, so the caller can signal it
						// after the commit.
						if (current.Item2.Target is WaitItem)
						{
							break;
						}

						current.Item2(db);
						move = enumerator.MoveNext();

						if (!move)
						{
							break;
						}

						current = (Tuple<long, Action<DatabaseManager>>) enumerator.Current;
					} while (current.Item1 == request);
					
					db.CommitTransaction();
				}
				catch
				{
					db.RollbackTransaction();
					throw;
				}
			}

			// Null tells the caller that the enumerator is exhausted.
			return move ? current : null;
		}

		private void TryClearCache()
		{
			// Throttles clearing to once per ClearCachePeriod. It is reached only after a flush
			// that had items.
			if (DateTime.UtcNow - _lastClearDate < ClearCachePeriod)
			{
				return;
			}

			_lastClearDate = DateTime.UtcNow;

			LoggerHelper.LogDebug(this, "Clear cache.");
			// The caches are copied under _caches' lock and cleared outside it.
			var caches = _caches.Sync(c => c.Values.ToArray());

			foreach (var pair in caches)
			{
				pair.TryClear();
			}
		}
	}
}
