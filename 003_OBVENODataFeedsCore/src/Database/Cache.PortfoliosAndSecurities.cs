/*
 * Partial of the generic cache that seeds a new database with default reference data, links
 * portfolio viewers to their users and portfolios, keeps LinqToDB tracing in step with the logging
 * level, and implements the ICache members for portfolios, orders, trades, securities, margins and
 * exchanges. Reads come either from the per-account portfolio caches reached through
 * GetPortfolioCache and _caches, or from direct queries run through ProcessDb. Writes and deletes
 * are queued through AddToQueue as actions that receive a connection. Security and margin lookups
 * go through _securities and _securityMargins, so callers get the cached instance for an id.
 */
namespace OBVENO.DataFeedsCore.Database
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using LinqToDB;
    using LinqToDB.Data;

    using Newtonsoft.Json;

    using Utils.Common;
    using Utils.Common.Collections.Synchronized;
    using Utils.Common.Logging;

    using Task = System.Threading.Tasks.Task;

    public abstract partial class Cache<TConnection> : BaseLoggerSource, ICache, IEntityFactory
        where TConnection : class, IDatabaseManager
    {
        #region Methods

        /// <summary>
        /// Loads every viewer not flagged as deleted and links each one both ways: the viewer gets
        /// its user and portfolio, and the viewer is added to the user's and the portfolio's viewer
        /// lists. The user comes from GetUser with this connection, and the portfolio from the
        /// cached portfolio for the viewer's account.
        /// </summary>
        private void InitPortfolioViewers(TConnection db)
        {
            var viewers = db.PortfolioViewers.Where(x => !x.IsDeleted).ToArray();
            
            Utils.Common.Logging.LoggerHelper.LogDebug(this, $"Loaded {viewers.Length} viewers");

            foreach (var viewer in viewers)
            {
                viewer.User = GetUser(db, viewer.UserId);
                viewer.Portfolio = GetPortfolio(viewer.AccountId);

                viewer.User.PortfolioViewers.Add(viewer);
                viewer.Portfolio.Viewers.Add(viewer);

                // Each viewer is also registered under its own Id, so it can be found without
                // walking users or portfolios.
                _portfolioViewers.Add(viewer.Id, viewer);
            }
        }

        private void AddDefaults(TConnection db)
        {
            // The database_version setting marks a seeded database, so seeding runs at most once;
            // it is written last, inside the same transaction, so a failed seed leaves no marker
            // and is tried again next time.
            if (db.Settings.FirstOrDefault(x => x.Name == "database_version") != null)
            {
                return;
            }

            try
            {
                db.BeginTransaction();

                var exchanges = new[]
                {
                    "ADX",
                    "BSE",
                    "CBOT",
                    "CFE",
                    "CME",
                    "CMEGLOBEX",
                    "DFM",
                    "DIFX",
                    "ECBOT",
                    "EUREX",
                    "FKSE",
                    "HKEX",
                    "ICEEUR",
                    "ICEUS",
                    "JSE",
                    "LSE",
                    "MATIF",
                    "MIAX",
                    "N/A",
                    "NASDAQ",
                    "NSE",
                    "NYBOT",
                    "NYMEX",
                    "NYSE",
                    "NYSELIFFE",
                    "SGX",
                    "SGXD",
                    "SIBEX",
                    "SMFE",
                    "SNFE",
                    "TSE"
                };

                // Each exchange gets its code as Code, Name and ExchangeCode alike, with the same
                // country and New York time zone for all of them.
                for (var index = 0; index < exchanges.Length; index++)
                {
                    var s = exchanges[index];
                    db.Insert(new Exchange { Code = s, Name = s, ExchangeCode = s , Country="United states", TimeZone = "America/New_York"});
                }

                // Roles, right and groups as in Cache.PortfoliosAndSecurities.Legacy.cs: ids 1 are
                // the first role, group and trading options inserted here.
                db.Insert(new UserRole { Name = "Administrator" });
                db.Insert(new UserRole { Name = "Observer" });
                db.Insert(new UserRole { Name = "Trader" });
                db.Insert(new UserRole { Name = "Manager" });
                db.Insert(new UserRole { Name = "Client" });

                db.Insert(new UserRoleRight { UserRoleId = 1, Action = EntityAction.ServerSettings });

                db.Insert(new TradingOptions());
                db.Insert(new UserGroup { ParentId = null, Code = "Demo", Name = "Demo" });
                // ParentId 1 points at the Demo group inserted just above, and TradingOptionsId 1
                // at the trading options row inserted before it.
                db.Insert(new UserGroup { ParentId = 1, TradingOptionsId = 1, Code = "DemoGroup", Name = "Demo Group", LastPortfolioNumber = 573 });
                db.InsertOrReplace(new SettingsItem { Name = "database_version", Value = DatabaseManager.Version });
                db.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Any failure rolls back everything inserted so far, including the exchanges, so
                // the database is either fully seeded or not seeded at all; the exception is
                // logged and not rethrown.
                this.LogError("Error adding default records", ex);

                db.RollbackTransaction();
            }
        }

        private void SetLogLevel()
        {
            // LinqToDB tracing is set through static members of DataConnection, so the setting
            // applies to the whole process and the cache that calls this last decides it.
            var logLevel = this.GetLoggingLevel();

            if (logLevel == Utils.Common.Logging.LoggingLevel.Debug)
            {
                // At Debug level, SQL trace lines are passed to this cache's debug log; at any
                // other level tracing is off and the writer does nothing.
                DataConnection.TurnTraceSwitchOn(TraceLevel.Info);
                DataConnection.WriteTraceLine = (s, s1, l) => this.LogDebug("Writing line {0}", s);
            }
            else
            {
                DataConnection.TurnTraceSwitchOn(TraceLevel.Off);
                DataConnection.WriteTraceLine = (s, s1, l) => { };
            }
        }

        protected override void RaiseLoggingSettingsChanged()
        {
            // The base raises this for a change of name or level; tracing follows the level.
            this.SetLogLevel();
            base.RaiseLoggingSettingsChanged();
        }

        #endregion

        #region ICache

        public ICollection<Portfolio> GetPortfolios()
        {
            // The values are copied into an array inside Sync, so the caller gets a snapshot that
            // does not change when portfolios are added or removed later.
            return _caches.Sync(x => x.Values.Select(v => v.Portfolio).ToArray());
        }

        public Portfolio GetPortfolio(string accountId)
        {
            return accountId == null
                       ? throw new ArgumentNullException(nameof(accountId))
                       : this.GetPortfolioCache(accountId).Portfolio;
        }

        public Portfolio TryGetPortfolio(string accountId)
        {
            return accountId == null
                       ? throw new ArgumentNullException(nameof(accountId))
                       : this.GetPortfolioCache(accountId, null)?.Portfolio;
        }

        public ICollection<Position> GetPositions(string accountId)
        {
            return this.GetPortfolioCache(accountId).Positions;
        }

        public ICollection<Position> GetPositions()
        {
            // Gathers the positions of every cached account into one array, a snapshot taken
            // inside Sync.
            return _caches.Sync(x => x.SelectMany(c => c.Value.Positions).ToArray());
        }

        public ICollection<Order> GetOrders(string accountId)
        {
            return this.GetPortfolioCache(accountId).Orders;
        }

        public ICollection<MyTrade> GetMyTrades(string accountId)
        {
            return this.GetPortfolioCache(accountId).MyTrades;
        }

        public IEnumerable<MyTrade> GetPositionMyTrdades(Position position)
        {
            // Uses only trades held in the account's cache, filtered by the position's security;
            // trades not loaded into the cache are not searched.
            return GetPortfolioCache(position.AccountID).MyTrades
                                                        .Where(mt => mt.SecurityId == position.SecurityId)
                                                        .ToArray();
        }

        public IEnumerable<MyTrade> GetOpenedMyTrades()
        {
            // A trade is open while part of its volume is not closed yet (as OpenTradeFilter).
            return this.ProcessDb(db => db.MyTrades.Where(t => t.OpenVolume > 0).ToArray());
        }

        public IEnumerable<Order> GetOrders(
            DateTime from,
            DateTime to,
            IEnumerable<string> accounts,
            IEnumerable<string> securities)
        {
            // Both ends of the time range are inclusive. A null accounts or securities list means
            // no filter on that field, while an empty list matches nothing; for example accounts
            // null and securities ["X"] gives all orders on X in the range for every account.
            return this.ProcessDb(
                       db =>
                       {
                           var orders = db.Orders
                                          .Where(o => o.Time >= from && o.Time <= to);
                           if (accounts != null)
                           {
                               orders = orders.Where(o => accounts.Contains(o.AccountID));
                           }

                           if (securities != null)
                           {
                               orders = orders.Where(o => securities.Contains(o.SecurityId));
                           }

                           // ToArray runs the query inside ProcessDb, so the rows are read while
                           // its connection is still in use.
                           return orders.ToArray();
                       });
        }

        public IEnumerable<MyTrade> GetMyTrades(
            DateTime from,
            DateTime to,
            IEnumerable<string> accounts,
            IEnumerable<string> securities)
        {
            // Same filtering rules as the orders query: inclusive time bounds, and null lists mean
            // no account or security filter.
            return this.ProcessDb(
                       db =>
                       {
                           var trades = db.MyTrades
                                          .Where(t => t.Time >= from && t.Time <= to);
                           if (accounts != null)
                           {
                               trades = trades.Where(o => accounts.Contains(o.AccountID));
                           }

                           if (securities != null)
                           {
                               trades = trades.Where(o => securities.Contains(o.SecurityId));
                           }

                           return trades.ToArray();
                       });
        }

        public IEnumerable<MyTrade> GetMyTrades(string accountId, long tradeId)
        {
            // Trade ids are stored as strings, so the numeric id is formatted with the invariant
            // culture to match them; 42 becomes "42" whatever the current culture is.
            var id = tradeId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return ProcessDb(db => 
                db.MyTrades.Where(o => o.AccountID == accountId && o.Id == id).ToArray());
        }

        public IEnumerable<HistoryMyTrade> GetHistoryTrades(
            DateTime from,
            DateTime to,
            IEnumerable<string> accounts,
            IEnumerable<string> securities)
        {
            return this.ProcessDb(
                       db =>
                       {
                           // Only trades opened on or after from and closed on or before to are
                           // returned, so a trade opened before from is left out even when it
                           // closed inside the range.
                           var trades = db.HistoryMyTrades
                                          .Where(t => t.OpenTime >= from && t.CloseTime <= to);

                           if (accounts != null)
                           {
                               trades = trades.Where(o => accounts.Contains(o.AccountID));
                           }

                           if (securities != null)
                           {
                               trades = trades.Where(o => securities.Contains(o.SecurityId));
                           }

                           return trades.ToArray();
                       });
        }

        public Order TryGetOrder(string accountId, long extId, bool searchInDb)
        {
            // The account cache is checked first; the database is queried only when the order is
            // not cached and searchInDb is true.
            var cache = this.GetPortfolioCache(accountId);

            var order = cache.TryGetOrder(extId);

            if (order != null || !searchInDb)
            {
                return order;
            }

            // The database lookup matches on ExtId alone, and a found order is added to the
            // account's cache so the next lookup hits the cache.
            order = this.ProcessDb(db => db.Orders.FirstOrDefault(o => o.ExtId == extId));

            if (order != null)
            {
                cache.TryAdd(order);
            }

            return order;
        }

        public MyTrade TryGetMyTrade(string accountId, string tradeId, bool searchInDb)
        {
            // Same lookup order as TryGetOrder: cache first, then the database only if searchInDb
            // is set, matching on the trade id alone.
            var cache = this.GetPortfolioCache(accountId);

            var trade = cache.TryGetMyTrade(tradeId);

            if (trade != null || !searchInDb)
            {
                return trade;
            }

            trade = this.ProcessDb(db => db.MyTrades.FirstOrDefault(o => o.Id == tradeId));

            if (trade != null)
            {
                // A trade found in the database is added to the account's cache for later lookups.
                cache.TryAdd(trade);
            }

            return trade;
        }

        public Position TryGetPosition(string accountId, string securityId)
        {
            return this.GetPortfolioCache(accountId).TryGetPosition(securityId);
        }

        public void DeletePortfolioData(Portfolio portfolio)
        {
            if (portfolio == null)
            {
                throw new ArgumentNullException(nameof(portfolio));
            }

            // The cached data is cleared at once; the database rows are removed by the queued
            // action below, and true is passed as the wait argument.
            this.GetPortfolioCache(portfolio.AccountID).DeleteAllData();
            this.AddToQueue(
                db =>
                {
                    this.LogDebug("DeletePortfolioData {0}", portfolio.AccountID);
                    // The body of Cache.PortfolioHistory.Superseded.cs Delete: a server deletes
                    // changes and snapshots, a client the round trips; both then delete trades,
                    // orders and positions.
                    if (_isServer)
                    {
                        db.PortfolioChanges.Where(z => z.AccountId == portfolio.AccountID).Delete();
                        // Position states hold no account id, so they are found through a join
                        // with their portfolio states; they are deleted before the portfolio
                        // states, because once those rows are gone the join finds nothing.
                        db.PositionStates
                            .Join(db.PortfolioStates, pos => pos.PortfolioStateId, port => port.Id, (pos, c) => new { pos, c })
                            .Where(z => z.c.AccountId == portfolio.AccountID)
                            .Select(z => z.pos).Delete();
                        db.PortfolioStates.Where(z => z.AccountId == portfolio.AccountID).Delete();
                    }
                    else
                    {
                        db.HistoryMyTrades.Where(z => z.AccountID == portfolio.AccountID).Delete();
                    }
                    db.MyTrades.Where(z => z.AccountID == portfolio.AccountID).Delete();
                    db.Orders.Where(z => z.AccountID == portfolio.AccountID).Delete();
                    db.Positions.Where(z => z.AccountID == portfolio.AccountID).Delete();
                }, true);
        }

        public IEnumerable<PortfolioChange> GetPortfolioChanges(DateTime from, DateTime to)
        {
            return this.ProcessDb(db => db.PortfolioChanges.Where(c => c.Date >= from && c.Date <= to).ToArray());
        }

        public void Save(PortfolioChange portfolioChange, bool wait = false)
        {
            if (portfolioChange == null)
            {
                throw new ArgumentNullException(nameof(portfolioChange));
            }

            this.AddToQueue(
                db =>
                {
                    this.LogDebug("Cache: save change portfolio to database {0}", portfolioChange);
                    // A change has no key, so it is inserted.
                    db.Insert(portfolioChange);
                }, wait);
        }

        public void Save(PortfolioState portfolioState, bool wait = false)
        {
            if (portfolioState == null)
            {
                throw new ArgumentNullException(nameof(portfolioState));
            }

            // The body of Cache.PortfolioHistory.Superseded.cs InsertPortfolioState: the state gets
            // its identity first, since each position copies it as its PortfolioStateId.
            AddToQueue(
                db =>
                    {
                        this.LogDebug("Cache: save portfolio to database {0}", portfolioState);
                        // InsertWithIdentityOrUpdate is handed a getter and a setter for Id, so
                        // the identity it obtains can be written back to the state before the
                        // positions read it.
                        InsertWithIdentityOrUpdate(db, portfolioState, t => t.Id, (t, id) => t.Id = id);
                        foreach (var state in portfolioState.Positions)
                        {
                            state.PortfolioStateId = portfolioState.Id;
                            Insert(db, state);
                        }
                    }, wait);
        }

        public ICollection<Security> LoadAllSecurities()
        {
            // Every security row is read fresh from the database on each call.
            var securities = ProcessDb(db =>db.Securities.ToArray());

            foreach (var security in securities)
            {
                // GetOrAdd keeps any instance already cached, so live references are not replaced
                // by freshly loaded rows. A newly cached security gets its hash-derived Id, as in
                // GetSecurity.
                _securities.GetOrAdd(security.SecurityId, key =>
                {
                    security.Id = key.GetInt64HashCode();
                    return security;
                });
            }

            // The returned array holds the freshly loaded rows; for a security that was already
            // cached, the instance in _securities is a different object from the one returned
            // here.
            return securities;
        }

        public ICollection<Security> GetSecurities()
        {
            // Returns database rows without touching _securities, so these objects are not the
            // cached instances and their Id is not set here.
            return ProcessDb(db => db.Securities.ToArray());
        }

        public ICollection<Security> GetPositionSecurities()
        {
            // Keeps securities that have at least one position row in the database, for any
            // account.
            return ProcessDb(db => db.Securities
                .Where(x => db.Positions.Any(v => x.SecurityId == v.SecurityId)).ToArray());
        }

        public IEnumerable<Security> GetSecurities(string code, string exchange)
        {
            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            if (exchange == null)
            {
                throw new ArgumentNullException(nameof(exchange));
            }

            // Code is matched as a substring and exchange exactly; only the ids are read, and each
            // is resolved through GetSecurity, so the cached instances are returned. The Select is
            // deferred, so GetSecurity runs only when the result is enumerated, with a database
            // query for each security not yet cached.
            return ProcessDb(db =>
                    db.Securities.Where(s => s.Code.Contains(code) && s.Exchange == exchange).Select(s => s.SecurityId)
                        .ToArray()).Select(GetSecurity);
        }

        public IEnumerable<Security> GetSecuritiesByExchange(string exchange)
        {
            if (exchange == null)
            {
                throw new ArgumentNullException(nameof(exchange));
            }

            // Exact exchange match; like GetSecurities, ids are resolved lazily through
            // GetSecurity.
            return ProcessDb(db =>
                    db.Securities.Where(s =>s.Exchange == exchange).Select(s => s.SecurityId)
                        .ToArray()).Select(GetSecurity);
        }

        public Security GetSecurity(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            // The database is queried only when the id is not yet cached; an id with no row raises
            // InvalidOperationException and nothing is cached for it.
            return this._securities.GetOrAdd(
                id, key =>
                    {
                        var security = ProcessDb(db => db.Securities.FirstOrDefault(s => s.SecurityId == key));

                        if (security == null)
                        {
                            throw new InvalidOperationException(
                                $"Security with key {key} not found in database");
                        }

                        // Id is a 64-bit value derived from the SecurityId string, the same way
                        // LoadAllSecurities sets it.
                        security.Id = security.SecurityId.GetInt64HashCode();

                        return security;
                    });
        }

        public void Save(IEnumerable<Security> securities, bool wait = false)
        {
            // Each security is queued as its own save, and the wait flag applies to each one.
            foreach (var security in securities)
            {
                this.Save(security, wait);
            }
        }

        public void Save(Security security, bool wait = false)
        {
            // With consistency checks on, saving a second object under a SecurityId that is
            // already cached is rejected before anything is queued. A security not yet cached is
            // saved but not added to _securities here.
            if (this.CheckConsistency)
            {
                var existsSecurity = this._securities.TryGetValue(security.SecurityId);

                if (existsSecurity != null && !ReferenceEquals(existsSecurity, security))
                {
                    throw new InvalidOperationException(
                        "Trying to change the object of the security is forbidden. New object is not saved to the database");
                }
            }

            this.AddToQueue(
                db =>
                    {
                        this.LogDebug("Cache: save security to database {0}", security);
                        // InsertOrReplace writes a new row or overwrites the existing row with the
                        // same key.
                        db.InsertOrReplace(security);
                    }, wait);
        }

        public ICollection<SecurityMargin> GetSecurityMargins()
        {
            // Returns a snapshot array of the margins held in memory; the database is not read.
            return this._securityMargins.Values.ToArray();
        }

        public SecurityMargin TryGetSecurityMargin(string securityId)
        {
            return securityId == null ? throw new ArgumentNullException(nameof(securityId)) : this._securityMargins.TryGetValue(securityId);
        }

        public void Save(SecurityMargin margin, bool wait = false)
        {
            if (this.CheckConsistency)
            {
                // GetOrAdd both checks and registers: a margin not yet cached is added, so with
                // checks on, saving also fills the cache, while with checks off the cache is left
                // unchanged.
                var oldMargin = this._securityMargins.GetOrAdd(margin.SecurityId, securityId => margin);

                // A different object already cached for the same security is rejected before
                // anything is queued.
                if (oldMargin != null && !ReferenceEquals(oldMargin, margin))
                {
                    throw new InvalidOperationException(
                        "Trying to change the object of the security margin is forbidden. New object is not saved to the database");
                }
            }

            this.AddToQueue(
                db =>
                    {
                        this.LogDebug("Cache: save security margin to database {0}", margin);
                        db.InsertOrReplace(margin);
                    }, wait);
        }

        public ICollection<Exchange> GetExchanges()
        {
            // Exchanges come from the in-memory map, while GetInstrumentExchanges below reads the
            // database on every call.
            return this._exchanges.Values.ToArray();
        }

        public ICollection<InstrumentExchange> GetInstrumentExchanges()
        {
            return ProcessDb(db => db.InstrumentExchanges.ToArray());
        }

        #endregion
    }
}
