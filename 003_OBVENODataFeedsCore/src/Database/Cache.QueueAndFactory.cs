/*
 * Keeps an in-memory cache of account data in step with the database. It builds per-account caches
 * from a data provider and reads through short-lived connections under a shared read lock. Writes
 * are queued as actions tagged with a request id, and a 200 ms timer drains the queue. Consecutive
 * entries with the same id run in one transaction under the write lock, and a wait marker queued
 * after them lets a caller block until that transaction commits or fails. The factory methods
 * return entities the cache already holds, or link rows loaded from the database to their
 * account's cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using OBVENO.DataFeedsCore.Commissions;

using JetBrains.Annotations;

using MoreLinq;

using Utils.Common;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Logging;

#pragma warning disable 618
namespace OBVENO.DataFeedsCore.Database
{
    public abstract partial class Cache<TConnection> : BaseLoggerSource, ICache, IEntityFactory
        where TConnection : class, IDatabaseManager
    {
        #region Methods

        /// <summary>
        /// Loads the account's positions, its active orders and the orders (not failed) from the
        /// processed trade date on (today in UTC if unset) with their trades, and the other trades
        /// from that day on or still open (the filters of Cache.Queue.Legacy.cs).
        /// </summary>
        private PortfolioCache CreatePortfolioCache([NotNull] IAccountDataProvider dataProvider,
            [NotNull] Portfolio portfolio)
        {
            // Without a processed trade time the cutoff is the start of the current UTC day.
            var date = portfolio.ProcessedTradeTime ?? DateTime.UtcNow.Date;

            this.LogInfo("Creating cache for {0}, for trades {1:d} and after", portfolio.AccountID, date);
            // A portfolio that already holds its options (a new one not yet stored has id 0) keeps them.
            if (portfolio.TradingOptionsId != null && portfolio.TradingOptions == null)
                portfolio.TradingOptions = TryGetTradingOptions(dataProvider, (long)portfolio.TradingOptionsId);

            InitUserPortfolioViewers(portfolio);

            var cache = new PortfolioCache(this, portfolio);

            var accountId = portfolio.AccountID;
            var positions = dataProvider.Positions.Where(e => e.AccountID == accountId).ToArray();
            this.LogDebug("Copy {0} positions", positions.Length);
            // Each position is linked to this portfolio and its security before it enters the
            // cache.
            foreach (var position in positions)
            {
                position.Portfolio = portfolio;
                position.Security = GetSecurity(position.SecurityId);
                cache.TryAdd(position);
            }

            // The filter compares against date.Date, so only the calendar day counts. A
            // ProcessedTradeTime of 2024-03-05 14:00 includes orders placed on 2024-03-05.
            foreach (var order in dataProvider.GetOrders(accountId, e => e.State == OrderStates.Active
                || (e.Time >= date.Date && e.State != OrderStates.Failed)))
            {
                order.Portfolio = portfolio;
                order.Security = GetSecurity(order.SecurityId);
                cache.TryAdd(order);

                // Trades of each order are loaded by its Id and get this order as their Order, so
                // ProcessTrades does no further order lookup for them.
                var trades = dataProvider.GetMyTrades(accountId, t => t.OrderId == order.Id);
                ProcessTrades(dataProvider, portfolio, order, trades, cache);
            }
            // Trades before the cutoff day are kept only while they still have open volume, and
            // every trade on or after it is loaded. For example, a trade from two days before the
            // cutoff with OpenVolume 0 is skipped, and one with OpenVolume 3 is kept. This query
            // can return trades already loaded above; here they pass with no order, so their order
            // is looked up again.
            var myTrades = dataProvider.GetMyTrades(accountId, e => (e.Time < date.Date && e.OpenVolume > 0)
                    || e.Time >= date.Date);
            ProcessTrades(dataProvider, portfolio, null, myTrades, cache);
            return cache;
        }

        /// <summary>
        /// When order is null, each trade not linked to a cached order looks up its own order by Id
        /// (as in Cache.Queue.Legacy.cs).
        /// </summary>
        private void ProcessTrades([NotNull] IAccountDataProvider dataProvider, [NotNull] Portfolio portfolio,
            Order order, IEnumerable<MyTrade> trades, [NotNull] PortfolioCache cache)
        {
            // Each trade is linked to the portfolio, its security and the given order, then
            // cached. Only when no order was given is the provider queried for the trade's order
            // by OrderId; a found order is linked the same way and cached, and otherwise the trade
            // keeps a null Order.
            foreach (var myTrade in trades)
            {
                var tradeOrder = order;
                myTrade.Portfolio = portfolio;
                myTrade.Security = GetSecurity(myTrade.SecurityId);
                myTrade.Order = tradeOrder;
                cache.TryAdd(myTrade);

                if (myTrade.Order != null)
                    continue;

                tradeOrder = dataProvider.GetOrders(portfolio.AccountID, e => e.Id == myTrade.OrderId).FirstOrDefault();
                if (tradeOrder == null)
                    continue;
                tradeOrder.Portfolio = portfolio;
                tradeOrder.Security = GetSecurity(tradeOrder.SecurityId);
                myTrade.Order = tradeOrder;
                cache.TryAdd(tradeOrder);
            }
        }

        public IEnumerable<News> GetNews(DateTime from, DateTime to)
        {
            // Both bounds are inclusive.
            return ProcessDb(db => db.News.Where(e => e.Time >= from && e.Time <= to).ToArray());
        }

        public IEnumerable<News> GetNews([NotNull] User user, bool unhandled)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            // With unhandled set, only news whose Rejected equals false is returned; otherwise all
            // news of portfolios owned by the user is returned.
            return ProcessDb(db => db.News.Where(e => e.Portfolio.UserId == user.Id && (!unhandled || e.Rejected == false)).ToArray());
        }

        public void Save([NotNull] News news, bool wait = false)
        {
            if (news == null)
                throw new ArgumentNullException(nameof(news));

            // News has an identity key, which InsertOrReplace cannot fill.
            AddToQueue(db => InsertWithIdentityOrUpdate(db, news, t => t.Id, (t, id) => t.Id = id), wait);
        }

        public ICollection<PortfolioViewer> GetPortfolioViewers()
            => _portfolioViewers.Values.ToArray();

        public PortfolioViewer TryGetPortfolioViewer(long id)
            => _portfolioViewers.TryGetValue(id);

        public void Save([NotNull] PortfolioViewer viewer, bool wait = false)
        {
            // Rejects saving an object when the cache already maps its Id to a different instance.
            if (CheckConsistency)
            {
                var savedViewer = _portfolioViewers.TryGetValue(viewer.Id);
                if (savedViewer != null && !ReferenceEquals(savedViewer, viewer))
                    throw new InvalidOperationException("Viewers mismatch");
            }

            // A viewer with Id 0 is inserted and gets its new key written back; any other Id is
            // updated.
            AddToQueue(db => InsertWithIdentityOrUpdate(db, viewer, t => t.Id, (t, id) => t.Id = id), wait);
        }

        public IEnumerable<ServerPnL> GetServerPnL(DateTime from, DateTime to)
        {
            return ProcessDb(db => db.ServerPnL.Where(e => e.Date >= from && e.Date <= to).ToArray());
        }

        /// <summary>
        /// Queues a wait marker under id 0, the id shared by all writes queued without waiting. It
        /// blocks until the flush reaches the marker, and because markers are reached in queue
        /// order, the writes queued before it have been run or skipped by then.
        /// </summary>
        public void Wait() => Wait(0);

        private void Wait(long id)
        {
            // The marker's Pulse is queued under the request's id, so FlushItems reaches it right
            // after that request's actions. FlushItems passes it the transaction's error and then
            // invokes it, and item.Wait blocks until then.
            var item = new WaitItem();
            AddToQueue(id, item.Pulse);
            item.Wait();
        }

        public void WaitInitialized()
        {
            _waitInitialized.Wait();
        }

        #region Db

        /// <summary>
        /// Each call opens its own connection under the read lock and disposes it afterwards. The
        /// action must therefore materialize its query, as the ToArray calls do, before it returns.
        /// Any failure is logged and rethrown as DatabaseException.
        /// </summary>
        protected T ProcessDb<T>(Func<TConnection, T> action)
        {
            TConnection db = null;
            T result;

            try
            {
                TryEnterReadLock();
                db = CreateDatabaseManager();

                result = action(db);
            }
            catch (Exception e)
            {
                this.LogError("Transaction error", e);
                throw new DatabaseException("Operation not completed", e);
            }
            finally
            {
                db?.Dispose();
                TryExitReadLock();
            }
            return result;
        }

        protected void Insert<T>(TConnection db, T entity) where T : class
        {
            // Failures are logged and swallowed, so the queued transaction around this call still
            // commits and a waiting caller gets no error.
            try
            {
                db.Insert(entity);
            }
            catch (Exception e)
            {
                this.LogError($"Insert entity {entity} error", e);
            }
        }

        protected void InsertOrUpdate<T>(TConnection db, T entity) where T : class
        {
            // Failures are logged and swallowed, as in Insert, so the surrounding transaction
            // still commits.
            try
            {
                db.InsertOrReplace(entity);
            }
            catch (Exception e)
            {
                this.LogError($"InsertOrUpdate entity {entity} error", e);
            }
        }

        protected void InsertWithIdentityOrUpdate<T>(TConnection db, T entity, Func<T, long> getId, Action<T, long> setId)
            where T : class
        {
            // An id of 0 marks a new row: it is inserted and the generated key is written back
            // through setId. For example, a news item with Id 0 might receive 57, and a later save
            // of the same object then updates row 57. Failures are logged and swallowed.
            try
            {
                if (getId.Invoke(entity) == 0)
                {
                    var id = Convert.ToInt64(db.InsertWithIdentity(entity));

                    setId.Invoke(entity, id);
                }
                else
                {
                    db.Update(entity);
                }
            }
            catch (Exception e)
            {
                this.LogError($"InsertWithIdentityOrUpdate entity {entity} error", e);
            }
        }

        protected void AddToQueue(Action<TConnection> value, bool wait)
        {
            // A waiting save gets a fresh id, so its actions and its marker form one request;
            // other saves share id 0.
            var waitId = wait ? _idGenerator.GetLong() : 0;
            AddToQueue(waitId, value);
            if (wait)
                Wait(waitId);
        }

        /// <summary>
        /// Starts a 200 ms repeating timer on the first write. While a timer exists, new entries
        /// wait for its next tick.
        /// </summary>
        protected void AddToQueue(long id, Action<TConnection> value)
        {
            lock (_sync)
            {
                _queue.Add(new Tuple<long, Action<TConnection>>(id, value));
                // An existing timer picks this entry up on its next tick. OnFlush disposes the
                // timer after an idle tick, and the next add creates a new one.
                if (_flushTimer != null)
                    return;

                var period = TimeSpan.FromMilliseconds(200);
                _flushTimer = new Timer(OnFlush, null, period, period);
            }
        }

        private void OnFlush(object state)
        {
            Tuple<long, Action<TConnection>>[] items;

            lock (_sync)
            {
                // Timer callbacks can overlap when a flush runs longer than the period. An
                // overlapping tick returns at once and leaves the queue for a later tick.
                if (_isFlushing)
                    return;

                _isFlushing = true;
                // The snapshot is taken and the queue cleared under the lock, so writers can keep
                // queuing while the snapshot is written outside it.
                items = _queue.ToArray();
                _queue.Clear();
            }

            try
            {
                if (items.Length != 0)
                {
                    FlushItems(items);
                    TryClearCache();
                }
                else
                {
                    lock (_sync)
                    {
                        // A tick with nothing to do disposes the timer, unless entries arrived
                        // after the snapshot was taken.
                        if(_flushTimer == null || _queue.Count > 0)
                            return;
                        this.LogDebug("Dispose timer");
                        _flushTimer.Dispose();
                        _flushTimer = null;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged here so the exception does not escape on the timer thread.
                this.LogError("OnFlush error", e);
            }
            finally
            {
                lock (_sync)
                    _isFlushing = false;
            }
        }

        private void FlushItems(ICollection<Tuple<long, Action<TConnection>>> items)
        {
            // Walks the snapshot one request at a time. The inner FlushItems writes each run of
            // same-id entries in one transaction under the write lock and returns the entry it
            // stopped at. After a failure, the rest of that request's entries are skipped. A wait
            // marker then receives the error, or null on success, and is invoked to release its
            // caller.
            this.LogDebug("Process {0} requests", items.Count);

            var enumerator = items.GetEnumerator();
            var hasItem = enumerator.MoveNext();
            while (hasItem)
            {
                var item = enumerator.Current;
                if (item == null)
                    break;

                var request = item.Item1;

                Exception error = null;
                TryEnterWriteLock();
                try
                {
                    item = FlushItems(enumerator, request);
                }
                catch (Exception e)
                {
                    this.LogError("OnFlush error", e);
                    error = e;
                }
                finally
                {
                    TryExitWriteLock();
                }

                if (item == null)
                    break;
                if (error != null)
                {
                    // For example, with A, B and a marker all under id 0, if B throws then A is
                    // rolled back with it. SkipRequestId then moves from B to the marker, which
                    // receives the error.
                    item = SkipRequestId(enumerator, request);
                    if (item == null)
                        break;
                }

                // A non-marker item here is the first entry of the next request, and the loop runs
                // again with the enumerator already on it.
                if (item.Item2.Target is WaitItem waitItem)
                {
                    waitItem.SetError(error);
                    item.Item2.Invoke(null);
                    hasItem = enumerator.MoveNext();
                }
            }
        }

        /// <summary>
        /// Advances past entries of the failed request and returns the first WaitItem reached or
        /// the first entry of the next request, or null if the snapshot ends first.
        /// </summary>
        private Tuple<long, Action<TConnection>> SkipRequestId
            (IEnumerator<Tuple<long, Action<TConnection>>> enumerator, long request)
        {
            // Starts from the enumerator's current entry, which is where the failed transaction
            // stopped.
            var item = enumerator.Current;
            while (item.Item1 == request)
            {
                if (!enumerator.MoveNext())
                    return null;

                item = enumerator.Current;
                if (item.Item2.Target is WaitItem)
                    return item;
            }
            return item;
        }

        private Tuple<long, Action<TConnection>> FlushItems
            ([NotNull] IEnumerator enumerator, long request)
        {
            var item = (Tuple<long, Action<TConnection>>)enumerator.Current;

            var moved = true;
            // Runs entries from the current one while their id equals request, stopping before a
            // wait marker without running it. For example, with entries (5, insert) and (5,
            // marker), the insert runs, the loop stops at the marker, the transaction commits and
            // the marker is returned. Null means the snapshot ran out. Any exception rolls back
            // the whole run and is rethrown as DatabaseException.
            using (var db = CreateDatabaseManager())
            {
                db.BeginTransaction();
                try
                {
                    do
                    {
                        if (item.Item2.Target is WaitItem)
                            break;

                        item.Item2(db);
                        moved = enumerator.MoveNext();
                        if (!moved)
                            break;

                        item = (Tuple<long, Action<TConnection>>)enumerator.Current;
                    } while (item.Item1 == request);

                    db.CommitTransaction();
                }
                catch (Exception e)
                {
                    db.RollbackTransaction();
                    throw new DatabaseException("Error while transaction", e);
                }
            }

            return moved ? item : null;
        }

        private void TryClearCache()
        {
            // Clears at most once per ClearCachePeriod. The timestamp is set before clearing, and
            // the caches are snapshotted under their lock and then cleared outside it.
            if (DateTime.UtcNow - _lastClearDate < ClearCachePeriod)
                return;
            _lastClearDate = DateTime.UtcNow;

            this.LogDebug("Clear caches");
            foreach (var cache in _caches.Sync(e => e.Values.ToArray()))
                cache.TryClear();
        }

        #endregion

        #region Locks

        /// <summary>
        /// When _dbLock is null these calls do nothing, and reads and queued writes are not kept
        /// apart.
        /// </summary>
        private void TryEnterReadLock() => _dbLock?.EnterReadLock();

        private void TryExitReadLock() => _dbLock?.ExitReadLock();

        private void TryEnterWriteLock()
        {
            _dbLock?.EnterWriteLock();
        }

        private void TryExitWriteLock()
        {
            _dbLock?.ExitWriteLock();
        }

        #endregion

        #region Override methods

        public override string ToString() => GetType().Name;

        #endregion

        #endregion

        #region Factory

        public Security GetOrCreateSecurity(string id, Func<string, Security> create)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            if (create == null)
                throw new ArgumentNullException(nameof(create));

            // Returns the security held under id, or the one create builds for it, which is added.
            return _securities.GetOrAdd(id, create);
        }

        public Portfolio GetOrCreatePortfolio(string accountId, Func<string, Portfolio> create)
            => GetPortfolioCache(accountId, create).Portfolio;

        public Position GetOrCreatePosition(Portfolio portfolio, Security security, Func<Portfolio, Security, Position> create)
            => GetPortfolioCache(portfolio.AccountID)
              .GetOrCreatePosition(security.SecurityId, () => create(portfolio, security));

        public Order GetOrCreateOrder(long extId, Func<long, Order> create)
        {
            // The order is looked up in the database by ExtId first. An unknown ExtId returns
            // whatever create builds, without caching it. For a known one, an order the account's
            // cache already holds is returned in place of the freshly loaded row.
            var order = ProcessDb(db => db.Orders.FirstOrDefault(e => e.ExtId == extId));
            if (order == null)
                return create(extId);

            var portfolio = GetPortfolioCache(order.AccountID);

            var result = portfolio.TryGetOrder(extId);
            if (result != null)
                return result;

            order.Portfolio = portfolio.Portfolio;
            order.Security = GetSecurity(order.SecurityId);

            portfolio.TryAdd(order);
            return order;
        }

        public MyTrade GetOrCreateMyTrade(string tradeId, Func<string, MyTrade> create)
        {
            // Works like GetOrCreateOrder, but matches the trade's Id.
            var trade = ProcessDb(db => db.MyTrades.FirstOrDefault(e => e.Id == tradeId));
            if (trade == null)
                return create(tradeId);

            var portfolio = GetPortfolioCache(trade.AccountID);

            var result = portfolio.TryGetMyTrade(tradeId);
            if (result != null)
                return result;

            trade.Portfolio = portfolio.Portfolio;
            trade.Security = GetSecurity(trade.SecurityId);

            portfolio.TryAdd(trade);
            return trade;
        }

        public Trade CreateTrade() => new Trade();

        public MarketDepth CreateMarketDepth() => new MarketDepth();

        #endregion
    }
}
