/*
 * Keeps in-memory dictionaries of exchanges, instrument exchanges, user roles, user groups, users,
 * commission groups, settings and per-account portfolio caches, backed by a database reached
 * through ProcessDb. Reads check a dictionary first and fall back to a database query, caching
 * what they load. Writes update the dictionary first, then pass one or more lambdas to AddToQueue,
 * which runs the database work. A save that spans several tables takes one id from _idGenerator
 * when wait is true, gives it to each of its queued steps, and then calls Wait with it. Several
 * Save overloads reject with InvalidOperationException a second instance for a key that is already
 * cached; some do this only when CheckConsistency is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using LinqToDB;
using Utils.Common;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Logging;
using OBVENO.DataFeedsCore.Commissions;

namespace OBVENO.DataFeedsCore.Database
{
    public abstract partial class Cache<TConnection> : BaseLoggerSource, ICache, IEntityFactory where TConnection : class, IDatabaseManager
    {
        #region Exchanges
        /// <summary>
        /// Looks the code up in the cache, then in the database. If neither has it, builds a
        /// placeholder that uses the code as Code, ExchangeCode and Name, with UTC time zone and
        /// USA country, and saves it without waiting. Because the callback always yields an
        /// exchange, this overload never returns null.
        /// </summary>
        [NotNull]
        public Exchange GetExchange([NotNull] string code)
        {
            if(code == null)
                throw new ArgumentNullException(nameof(code));
            return GetExchange(code, key =>
            {
                var exchange = new Exchange
                {
                    Code = key,
                    ExchangeCode = key,
                    Name = key,
                    TimeZone = "UTC",
                    Country = "USA"
                };
                // Save puts the placeholder into _exchanges through GetOrAdd, so the ContainsKey
                // check in the private GetExchange finds it and does not add it a second time.
                Save(exchange, false);
                return exchange;
            });
        }

        /// <summary>
        /// Runs the same cache-then-database lookup with no create callback, so an unknown code
        /// returns null and nothing is saved.
        /// </summary>
        [CanBeNull]
        public Exchange TryGetExchange([NotNull] string code)
        {
            if(code == null)
                throw new ArgumentNullException(nameof(code));
            return GetExchange(code, null);
        }
        #endregion

        #region InstrumentExchanges
        /// <summary>
        /// Prefers the exchange mapped to the instrument. Only when no InstrumentExchange is cached
        /// for the instrument does it fall back to the exchange cached under code. Neither branch
        /// reads the database, so an exchange that has not yet been loaded into _exchanges yields
        /// null.
        /// </summary>
        public Exchange TryGetInstrumentExchange([NotNull] string instrument, [NotNull] string code)
        {
            if(instrument == null)
                throw new ArgumentNullException(nameof(instrument));
            if(code == null)
                throw new ArgumentNullException(nameof(code));
            var instrumentExchange = _instrumentExchanges.TryGetValue(instrument);
            return instrumentExchange is null ? _exchanges.TryGetValue(code) : instrumentExchange.Exchange;
        }

        /// <summary>
        /// Reads only the cache and returns null for an instrument that has no cached mapping.
        /// </summary>
        public InstrumentExchange TryGetInstrumentExchange([NotNull] string instrument)
        {
            if(instrument == null)
                throw new ArgumentNullException(nameof(instrument));
            return _instrumentExchanges.TryGetValue(instrument);
        }
        #endregion

        #region Details
        /// <summary>
        /// The check, the load and the add all happen under _exchanges.SyncRoot. A second caller
        /// asking for the same missing code waits, then finds the first caller's result in the
        /// cache instead of querying or creating again.
        /// </summary>
        [NotNull]
        private Exchange GetExchange([NotNull] string code, [CanBeNull] Func<string, Exchange> create)
        {
            lock(_exchanges.SyncRoot)
            {
                var exchange = _exchanges.TryGetValue(code);
                if(exchange != null)
                    return exchange;
                // As in Cache.PortfoliosAndSecurities.Legacy.cs: the stored row, else the create
                // callback, else null.
                exchange = ProcessDb(db => db.Exchanges.FirstOrDefault(i => i.Code == code) ?? create?.Invoke(code));
                // The create callback may already have put the exchange in the dictionary, as the
                // public GetExchange callback does through Save, so Add runs only when the key is
                // still absent.
                if(exchange != null && !_exchanges.ContainsKey(code))
                    _exchanges.Add(code, exchange);
                return exchange;
            }
        }

        /// <summary>
        /// GetOrAdd returns the instance already cached under the code, or this one when there is
        /// none. A different instance under the same code throws InvalidOperationException. Unlike
        /// the role, group, user and commission checks, this one does not depend on
        /// CheckConsistency.
        /// </summary>
        public void Save([NotNull] Exchange exchange, bool wait = false)
        {
            var exchange1 = _exchanges.GetOrAdd(exchange.Code, k => exchange);
            if(exchange1 != null)
            {
                if(!ReferenceEquals(exchange1, exchange))
                    throw new InvalidOperationException();
            }
            // Id 0 means nobody waits. When waiting, both writes share one id, so Wait returns only
            // after the exchange row and its working times have been written
            // (Cache.ExchangeAndUserInserts.Superseded.cs InsertExchange: the working times are
            // replaced wholesale).
            var id        = wait ? _idGenerator.GetLong() : 0;
            AddToQueue(id, db => InsertOrUpdate(db, exchange));
            AddToQueue(id, db =>
            {
                // The working-time rows for the code are deleted and rewritten from
                // exchange.WorkingTimes. Each item's Exchange is stamped with the code first, so
                // items built without it still land under this exchange. An empty list leaves the
                // exchange with no working times.
                db.WorkingTimes.Where(e => e.Exchange == exchange.Code).Delete();
                foreach(var item in exchange.WorkingTimes)
                {
                    item.Exchange = exchange.Code;
                    Insert(db, item);
                }
            });
            if(wait)
                Wait(id);
        }

        /// <summary>
        /// Applies the same one-instance-per-code rule as exchanges, then queues a single upsert.
        /// Here wait goes straight to AddToQueue instead of through a shared id.
        /// </summary>
        public void Save([NotNull] InstrumentExchange instrumentExchange, bool wait = false)
        {
            var instrumentExchange1 = _instrumentExchanges.GetOrAdd(instrumentExchange.Code, k => instrumentExchange);
            if(instrumentExchange1 != null)
            {
                if(!ReferenceEquals(instrumentExchange1, instrumentExchange))
                    throw new InvalidOperationException();
            }
            AddToQueue(db => InsertOrUpdate(db, instrumentExchange), wait);
        }

        public void Remove([NotNull] Exchange exchange)
        {
            // Drops the exchange from the cache, then deletes its row
            // (Cache.ExchangeAndUserInserts.Superseded.cs DeleteExchange).
            _exchanges.Remove(exchange.Code);
            // The cache entry is gone at once, but the delete is only queued. A GetExchange call
            // made before that step runs can still find the row and load it back into _exchanges.
            AddToQueue(db => db.Delete(exchange), false);
        }

        public void Remove([NotNull] InstrumentExchange instrumentExchange)
        {
            // The instrument mapping leaves the cache immediately; deleting the row is queued
            // without waiting.
            _instrumentExchanges.Remove(instrumentExchange.Code);
            AddToQueue(db => db.Delete(instrumentExchange), false);
        }
        #endregion

        #region User roles
        public ICollection<UserRole> GetUserRoles()
        {
            // Returns a snapshot array, so callers can enumerate it while roles are being added.
            return _userRoles.Values.ToArray();
        }

        [NotNull]
        public UserRole GetUserRole(long id)
        {
            // Roles are served only from the cache; an id not cached throws instead of querying
            // the database.
            return _userRoles.TryGetValue(id) ?? throw new InvalidOperationException($"Unknown UserRole {id}");
        }

        [CanBeNull]
        public UserRole TryGetUserRole(long id)
        {
            return _userRoles.TryGetValue(id);
        }

        public void Save([NotNull] UserRole role, bool wait = false)
        {
            // With CheckConsistency on, a different instance already cached under role.Id throws.
            if(CheckConsistency)
            {
                var role1 = _userRoles.TryGetValue(role.Id);
                if(role1 != null && !ReferenceEquals(role1, role))
                    throw new InvalidOperationException();
            }
            // As Cache.ExchangeAndUserInserts.Superseded.cs InsertUserRole: the role gets its
            // identity first, since its rights are keyed by role.Id; a new role joins the cache
            // under its new id.
            var id = wait ? _idGenerator.GetLong() : 0;
            AddToQueue(id, db => InsertWithIdentityOrUpdate(db, role, t => t.Id, (t, newId) =>
            {
                t.Id = newId;
                _userRoles.Add(newId, t);
            }));
            AddToQueue(id, db =>
            {
                // Rights are deleted by role.Id and rewritten from role.Rights, one UserRoleRight
                // per action. role.Id is read when the step runs, after the previous step's
                // callback has had the chance to set a new id. An empty Rights collection leaves
                // no rights rows.
                db.UserRoleRights.Where(e => e.UserRoleId == role.Id).Delete();
                foreach(var item in role.Rights)
                    Insert(db, new UserRoleRight { UserRoleId = role.Id, Action = item });
            });
            if(wait)
                Wait(id);
        }
        #endregion

        #region User groups
        /// <summary>
        /// Loads the options row by id. It resolves Commission from the cached commission groups,
        /// which gives null when the group is not cached. It then replaces SecurityRoutes with the
        /// routes whose TradingOptionsId matches, clearing first so routes from an earlier load do
        /// not remain.
        /// </summary>
        [CanBeNull, ItemCanBeNull]
        private TradingOptions TryGetTradingOptions([NotNull] IDatabaseManager db, long id)
        {
            var options = db.TradingOptions.FirstOrDefault(t => t.Id == id);
            if(options != null)
            {
                if(options.CommissionId != null)
                    options.Commission = TryGetCommissionGroup(options.CommissionId.Value);
                options.SecurityRoutes.Clear();
                options.SecurityRoutes.Add(db.SecurityRoutes.Where(r => r.TradingOptionsId == options.Id).ToArray());
            }
            return options;
        }

        /// <summary>
        /// Does the same work as the overload above, reading the options and routes from an
        /// IAccountDataProvider instead of a database connection.
        /// </summary>
        [CanBeNull, ItemCanBeNull]
        private TradingOptions TryGetTradingOptions([NotNull] IAccountDataProvider provider, long id)
        {
            var options = provider.TradingOptions.FirstOrDefault(t => t.Id == id);
            if(options != null)
            {
                if(options.CommissionId != null)
                    options.Commission = TryGetCommissionGroup(options.CommissionId.Value);
                options.SecurityRoutes.Clear();
                options.SecurityRoutes.Add(provider.SecurityRoutes.Where(r => r.TradingOptionsId == options.Id).ToArray());
            }
            return options;
        }

        [NotNull]
        public ICollection<UserGroup> GetUserGroups()
        {
            // Unlike the overload below, this returns the Values collection itself rather than a
            // ToArray snapshot.
            return _userGroups.Values;
        }

        [NotNull]
        public ICollection<UserGroup> GetUserGroups([NotNull] UserGroup parent)
        {
            if(parent == null)
                throw new ArgumentNullException(nameof(parent));
            // Returns the parent itself and every cached group whose ParentId chain reaches it.
            // Example: with groups 1 (root), 2 (parent 1) and 3 (parent 2), parent 1 yields 1, 2
            // and 3, and parent 2 yields 2 and 3.
            return _userGroups.Values.Where(group => HasParent(group.Id, parent.Id)).ToArray();
        }

        /// <summary>
        /// Climbs one ParentId link per call, and each level scans all cached groups. A group
        /// counts as its own parent. The walk stops with false at a group that has no parent or
        /// whose parent is not cached. Trace for HasParent(3, 1): group 3 has ParentId 2, which is
        /// not 1, so it recurses to HasParent(2, 1); there ParentId equals 1, so the result is
        /// true.
        /// </summary>
        private bool HasParent(long groupId, long parentId)
        {
            var group = _userGroups.Values.FirstOrDefault(g => g.Id == groupId);
            if(group == null)
                return false;
            if(group.Id == parentId)
                return true;
            if(group.ParentId == null)
                return false;
            if(group.ParentId == parentId)
                return true;
            return HasParent(group.ParentId.Value, parentId);
        }

        [NotNull]
        public UserGroup GetUserGroup(long id)
        {
            // Cache-only lookup that throws for an unknown id instead of returning null.
            return _userGroups.TryGetValue(id) ?? throw new InvalidOperationException($"Unknown UserGroup {id}");
        }

        [CanBeNull]
        public UserGroup TryGetUserGroup(long id)
        {
            return _userGroups.TryGetValue(id);
        }

        public void Save([NotNull] UserGroup group, bool wait = false)
        {
            // With CheckConsistency on, a different instance cached under group.Id throws.
            if(CheckConsistency)
            {
                UserGroup group1 = _userGroups.TryGetValue(group.Id);
                if(group1 != null && !ReferenceEquals(group1, group))
                    throw new InvalidOperationException();
            }
            // As Cache.ExchangeAndUserInserts.Superseded.cs InsertUserGroup: options first, so the
            // group row holds their new id; routes and exchanges are replaced wholesale.
            var id = wait ? _idGenerator.GetLong() : 0;
            var @opt = group.TradingOptions;
            if(@opt != null)
            {
                AddToQueue(id, db => InsertWithIdentityOrUpdate(db, @opt, t => t.Id, (t, newId) =>
                {
                    t.Id = newId;
                    group.TradingOptionsId = newId;
                }));
                AddToQueue(id, db =>
                               {
                                   // @opt.Id is read when this step runs, not when it is queued.
                                   // By then the previous step's callback may have given a new
                                   // options row its id. Each route is stamped with that id before
                                   // it is inserted.
                                   db.SecurityRoutes.Where(e => e.TradingOptionsId == @opt.Id).Delete();
                                   foreach(var item in @opt.SecurityRoutes.GetRoutes())
                                   {
                                       item.TradingOptionsId = @opt.Id;
                                       Insert(db, item);
                                   }
                               });
            }
            AddToQueue(id, db => InsertWithIdentityOrUpdate(db, group, t => t.Id, (t, newId) =>
            {
                t.Id = newId;
                _userGroups.Add(newId, t);
            }));
            AddToQueue(id, db =>
            {
                // Only each exchange's Code is stored in GroupExchanges; the rows are keyed by
                // group.Id as it stands when the step runs.
                db.GroupExchanges.Where(e => e.GroupId == group.Id).Delete();
                foreach(var item in group.Exchanges)
                    Insert(db, new GroupExchange { Exchange = item.Code, GroupId = group.Id });
            });

            if(wait)
                Wait(id);
        }
        #endregion

        #region Users
        [NotNull, ItemNotNull]
        public ICollection<User> GetUsers([NotNull] UserGroup group)
        {
            if(group == null)
                throw new ArgumentNullException(nameof(group));
            // Queries the database on every call without touching _users. The returned users do
            // not have Role, Group or portfolios filled in.
            return ProcessDb(db =>
            {
                return db.Users.Where(u => u.GroupId == group.Id).ToArray();
            });
        }

        [CanBeNull]
        public User GetUser([NotNull] string login)
        {
            // Always queries the database, bypassing _users, and does not add the result to the
            // cache, so repeated calls return separate instances. It fills Role, Group and
            // portfolios but not portfolio viewers. GetUserRole and GetUserGroup throw when the
            // user's role or group is not cached.
            return ProcessDb(db =>
            {
                var user = db.Users.FirstOrDefault(u => u.Login == login);
                if(user is null)
                    return null;
                user.Role = GetUserRole(user.RoleId);
                user.Group = GetUserGroup(user.GroupId);
                InitUserPortfolios(db, user);
                return user;
            });
        }

        [CanBeNull]
        public User GetUser(long id)
        {
            // Only a cache miss opens a database call, which goes through the overload below.
            var user = _users.TryGetValue(id);
            if(user != null)
                return user;
            return ProcessDb(db => GetUser(db, id));
        }

        [CanBeNull]
        protected User GetUser(TConnection db, long id)
        {
            // Checks the cache again because this overload can also be called with a connection
            // the caller already holds. A user loaded from the database gets Role, Group,
            // portfolios and portfolio viewers set before it is added to _users.
            var user = _users.TryGetValue(id);
            if(user != null)
                return user;
            user = db.Users.FirstOrDefault(u => u.Id == id);
            if(user == null)
                return null;
            user.Role = GetUserRole(user.RoleId);
            user.Group = GetUserGroup(user.GroupId);
            InitUserPortfolios(db, user);
            InitUserPortfolioViewers(user);
            _users.Add(id, user);
            return user;
        }

        public void Save([NotNull] User user, bool wait = false)
        {
            // With CheckConsistency on, a different instance cached under user.Id throws;
            // otherwise a single upsert is queued, with wait passed straight to AddToQueue.
            if(CheckConsistency)
            {
                var cachedUser = _users.TryGetValue(user.Id);
                if(cachedUser != null && !ReferenceEquals(cachedUser, user))
                    throw new InvalidOperationException();
            }

            // As Cache.UserAndPortfolioSaves.Superseded.cs SaveUser: a new user gets its identity
            // and joins the cache.
            AddToQueue(db => InsertWithIdentityOrUpdate(db, user, t => t.Id, (t, id) =>
            {
                t.Id = id;
                _users.Add(id, t);
            }), wait);
        }
        #endregion

        #region CommissionGroups
        [NotNull, ItemNotNull]
        public ICollection<CommissionGroup> GetCommissionGroups([NotNull] UserGroup group)
        {
            // Returns a snapshot of the cached commission groups whose GroupId equals group.Id; it
            // never reads the database.
            return _commissionGroups.Values.Where(i => i.GroupId == group.Id).ToArray();
        }

        [CanBeNull]
        public CommissionGroup TryGetCommissionGroup(long id)
        {
            // Cache-only lookup; an unknown id returns null.
            return _commissionGroups.TryGetValue(id);
        }

        [CanBeNull]
        public CommissionGroup TryGetCommissionGroup([NotNull] Portfolio portfolio)
        {
            if(portfolio == null)
                throw new ArgumentNullException(nameof(portfolio));
            // Reads the database on every call (Cache.UserAndPortfolioSaves.Superseded.cs
            // TryGetCommissionGroupByPortfolio): the portfolio's trading options name the group,
            // which comes from the cache.
            return ProcessDb(db => db.GetCommissionGroupByPortfolio(portfolio.AccountID) is { } id ? TryGetCommissionGroup(id) : null);
        }

        public void Save(CommissionGroup commissionGroup, bool wait = false)
        {
            if(CheckConsistency)
            {
                // With CheckConsistency on, a different instance cached under the same Id throws.
                var cachedCommissionGroup = _commissionGroups.TryGetValue(commissionGroup.Id);

                if(cachedCommissionGroup != null && !ReferenceEquals(cachedCommissionGroup, commissionGroup))
                    throw new InvalidOperationException();
            }
            // As Cache.UserAndPortfolioSaves.Superseded.cs SaveCommissionGroup: the group gets its
            // identity first, then its rules are replaced wholesale under that id.
            var id = wait ? _idGenerator.GetLong() : 0;
            AddToQueue(id, db => InsertWithIdentityOrUpdate(db, commissionGroup, t => t.Id, (t, newId) =>
            {
                t.Id = newId;
                _commissionGroups.Add(newId, t);
            }));
            AddToQueue(id, db =>
            {
                // Rules are deleted by commissionGroup.Id as read when the step runs. Each rule is
                // stamped with that GroupId before it is inserted.
                db.CommissionGroupItems.Delete(t => t.GroupId == commissionGroup.Id);
                foreach(var commissionGroupItem in commissionGroup.Rules)
                {
                    commissionGroupItem.GroupId = commissionGroup.Id;
                    Insert(db, commissionGroupItem);
                }
            });
            if(wait)
                Wait(id);
        }
        #endregion
        public string GetValue([NotNull] string name)
        {
            if(name == null)
                throw new ArgumentNullException(nameof(name));
            // The first call for a name queries Settings and stores the result through GetOrAdd.
            // Later calls for that name are answered from _settings without the database.
            return _settings.GetOrAdd(name, key => ProcessDb(db => db.Settings.FirstOrDefault(i => i.Name == key)?.Value));
        }

        public void SetValue([NotNull] string name, [NotNull] string value, bool wait = false)
        {
            if(name == null)
                throw new ArgumentNullException(nameof(name));
            if(value == null)
                throw new ArgumentNullException(nameof(value));
            // The cache is updated before the upsert is queued, so GetValue returns the new value
            // even before the row is written.
            _settings[name] = value;
            AddToQueue(db => InsertOrUpdate(db, new SettingsItem { Name = name, Value = value }), wait);
        }

        #region Orders
        public void Save([NotNull] Order order, bool wait = false)
        {
            // GetPortfolioCache throws when the account's portfolio is neither cached nor in the
            // database. A TryAdd that returns false is tolerated unless CheckConsistency is set,
            // and the row is upserted either way.
            if(!GetPortfolioCache(order.AccountID).TryAdd(order))
            {
                if(CheckConsistency)
                    throw new InvalidOperationException();
            }
            // The row is keyed by ExtId.
            AddToQueue(db => InsertOrUpdate(db, order), wait);
        }
        #endregion

        #region MyTrades
        public void Save([NotNull] MyTrade trade, bool wait = false)
        {
            // Follows the same pattern as orders: the account's portfolio must be known, and a
            // rejected TryAdd throws only under CheckConsistency.
            if(!GetPortfolioCache(trade.AccountID).TryAdd(trade))
            {
                if(CheckConsistency)
                    throw new InvalidOperationException();
            }
            AddToQueue(db => InsertOrUpdate(db, trade), wait);
        }

        public void Save([NotNull] HistoryMyTrade trade, bool wait = false)
        {
            // History trades are kept in no cache. The callback only writes the assigned identity
            // back into the trade.
            AddToQueue(db => InsertWithIdentityOrUpdate(db, trade, t => t.Id, (t, id) => t.Id = id), wait);
        }
        #endregion

        #region Portfolio
        public void Save([NotNull] Portfolio portfolio, bool extended, bool wait = false)
        {
            // Passes a callback that returns this portfolio, so an account missing from the
            // database gets a cache built around this instance. When the cached portfolio is a
            // different instance and CheckConsistency is off, the save still goes ahead.
            var portfolioCache = GetPortfolioCache(portfolio.AccountID, key => portfolio);
            if(!ReferenceEquals(portfolio, portfolioCache.Portfolio))
            {
                if(CheckConsistency)
                    throw new InvalidOperationException();
            }
            // As Cache.UserAndPortfolioSaves.Superseded.cs SavePortfolio: on an extended save the
            // options come first, so a new one gets its id into TradingOptionsId before the
            // portfolio row; routes and sub-accounts are replaced wholesale, and clearing the
            // options persists a null id.
            var id = wait ? _idGenerator.GetLong() : 0;
            var @opt = portfolio.TradingOptions;
            if(extended && @opt != null)
            {
                AddToQueue(id, db => InsertWithIdentityOrUpdate(db, @opt, t => t.Id, (t, newId) =>
                {
                    t.Id = newId;
                    portfolio.TradingOptionsId = newId;
                }));
                AddToQueue(id, db =>
                               {
                                   db.SecurityRoutes.Delete(t => t.TradingOptionsId == @opt.Id);
                                   foreach(var securityRoute in @opt.SecurityRoutes.GetRoutes())
                                   {
                                       securityRoute.TradingOptionsId = @opt.Id;
                                       Insert(db, securityRoute);
                                   }
                               });
            }
            AddToQueue(id, db =>
            {
                // This check runs inside the queued step, so the null is written just before the
                // portfolio row is upserted.
                if(extended && @opt == null)
                    portfolio.TradingOptionsId = null;
                InsertOrUpdate(db, portfolio);
            });
            if(extended)
            {
                AddToQueue(id, db =>
                {
                    // Sub-account rows under this parent account are deleted and
                    // portfolio.Accounts are inserted as they are, without the stamping that
                    // routes and rules receive.
                    db.PortfolioGroups.Delete(t => t.ParentAccountId == portfolio.AccountID);
                    foreach(var portfolioGroup in portfolio.Accounts)
                        Insert(db, portfolioGroup);
                });
            }
            if(wait)
                Wait(id);
        }
        #endregion

        #region Positions
        public void Save([NotNull] Position position, bool wait = false)
        {
            // Follows the same pattern as orders: the account's portfolio must be known, and a
            // rejected TryAdd throws only under CheckConsistency.
            if(!GetPortfolioCache(position.AccountID).TryAdd(position))
            {
                if(CheckConsistency)
                    throw new InvalidOperationException();
            }
            AddToQueue(db => InsertOrUpdate(db, position), wait);
        }
        #endregion

        #region Trades cleanup
        public void Remove([NotNull] MyTrade trade)
        {
            // Deletes the trade's row; the portfolio cache is not touched.
            AddToQueue(db => db.Delete(trade), false);
        }

        public void ClearHistoryTrades()
        {
            // Deletes every row of the history trades table without waiting.
            AddToQueue(db => db.HistoryMyTrades.Delete(), false);
        }

        public void ClearMyTrades()
        {
            // Deletes every trade row in the database; trades already held in portfolio caches
            // stay there.
            AddToQueue(db => db.MyTrades.Delete(), false);
        }

        public void ClearOrders()
        {
            // Deletes every order row in the database; orders already held in portfolio caches
            // stay there.
            AddToQueue(db => db.Orders.Delete(), false);
        }
        #endregion

        #region Portfolios
        /// <summary>
        /// The create callback throws, so an account that is neither cached nor stored raises
        /// InvalidOperationException naming the account and never returns null.
        /// </summary>
        private PortfolioCache GetPortfolioCache([NotNull] string accountId)
        {
            return GetPortfolioCache(accountId, key => throw new InvalidOperationException($"Unknown portfolio {key}"));
        }

        [NotNull]
        private PortfolioCache GetPortfolioCache([NotNull] string accountId, [NotNull] Func<string, Portfolio> create)
        {
            if(accountId == null)
                throw new ArgumentNullException(nameof(accountId));
            // Lookup, load and add run under _caches.SyncRoot, so one account gets only one
            // PortfolioCache even when callers race.
            lock(_caches.SyncRoot)
            {
                var portfolioCache = _caches.TryGetValue(accountId);
                if(portfolioCache != null)
                    return portfolioCache;
                portfolioCache = ProcessDb(db =>
                {
                    // When the portfolio row is missing, create supplies one: either the caller's
                    // instance or the exception above, and the result is cached for the account.
                    // Without create (TryGetPortfolio) an unknown account gives null.
                    var portfolio = db.Portfolios.FirstOrDefault(i => i.AccountID == accountId) ?? create?.Invoke(accountId);
                    return portfolio == null ? null : CreatePortfolioCache(db, portfolio);
                });
                // Only a non-null result is cached, so a later call for a still-unknown account
                // queries the database again.
                if(portfolioCache != null)
                    _caches.Add(accountId, portfolioCache);
                return portfolioCache;
            }
        }

        /// <summary>
        /// Takes no lock and does no database lookup. On a cache miss it builds the cache from the
        /// given provider and portfolio and adds it under portfolio.AccountID.
        /// </summary>
        [NotNull]
        private PortfolioCache GetPortfolioCache([NotNull] IAccountDataProvider dataProvider, [NotNull] Portfolio portfolio)
        {
            if(portfolio == null)
                throw new ArgumentNullException(nameof(portfolio));
            var portfolioCache = _caches.TryGetValue(portfolio.AccountID);
            if(portfolioCache != null)
                return portfolioCache;
            portfolioCache = CreatePortfolioCache(dataProvider, portfolio);
            _caches.Add(portfolio.AccountID, portfolioCache);
            return portfolioCache;
        }

        [NotNull]
        private PortfolioCache CreatePortfolioCache([NotNull] TConnection db, [NotNull] Portfolio portfolio)
        {
            // Wraps the connection in a DbAccountDataProvider, so database loads and provider
            // loads both build through the same provider-based overload.
            return CreatePortfolioCache(new DbAccountDataProvider(db), portfolio);
        }
        #endregion
    }
}
