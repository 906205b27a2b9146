/*
 * Loads reference and account data from a database into synchronized in-memory dictionaries keyed
 * by id or code, and exposes the connection settings and counters the rest of the class works
 * from. A caller builds the cache from a configuration name, a provider name with a connection
 * string, or a provider object, then calls Init. Init first runs the database update step and then
 * fills every dictionary inside one ProcessDb call, in an order where later loaders resolve links
 * through entries that earlier ones stored. Whether Init succeeds or throws, its finally block
 * pulses _waitInitialized so that threads blocked on it are released, and IsInitialized only turns
 * true when every loader has completed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore.Commissions;
using LinqToDB.Configuration;
using LinqToDB.Data;
using LinqToDB.DataProvider;
using LinqToDB.Mapping;
using MoreLinq;
using Utils.Common;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Logging;

namespace OBVENO.DataFeedsCore.Database
{
    public partial class Cache : BaseLoggerSource, IEntityFactory
    {
        private Timer _flushTimer;
        private bool _isFlushing;
        private DateTime _lastClearDate;

        private readonly DataProviderBase dataProvider;
        private readonly string configurationName;
        private readonly string providerName;
        private readonly string connectionString;
        private long extIdValue;
        private long orderIdValue;
        private long tradeIdValue;
        private bool initializedFlag;
        private TimeSpan clearCachePeriodValue;
        private bool checkConsistencyFlag;

        /// <summary>
        /// Shared defaults for the two public constructors that chain here: cached data is cleared
        /// every six hours and consistency checking starts on.
        /// </summary>
        private Cache()
        {
            ClearCachePeriod = TimeSpan.FromHours(6);
            CheckConsistency = true;
        }

        public Cache(string configurationName)
            : this()
        {
            // Only the configuration name is checked; the provider and connection string fields
            // stay null on this path.
            if (configurationName == null)
                throw new ArgumentNullException("configurationName");

            LoggerName = "Cache";

            this.configurationName = configurationName;
        }

        public Cache(string providerName, string connectionString)
            : this()
        {
            // A null connection string is accepted here, unlike in the provider-object
            // constructor.
            if (providerName == null)
                throw new ArgumentNullException("providerName");

            LoggerName = "Cache";

            this.providerName = providerName;
            this.connectionString = connectionString;
        }

        public Cache(DataProviderBase provider, string connectionString)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");
            if (connectionString == null)
                throw new ArgumentNullException("connectionString");

            LoggerName = "Cache";

            dataProvider = provider;
            this.connectionString = connectionString;

            this.LogInfo("Initialized.");
        }


        /// <summary>
        /// Portfolio caches keyed by account id; InitPortfolios fills this before users are linked
        /// to their portfolios.
        /// </summary>
        private readonly SyncDictionary<string, PortfolioCache> _caches = new SyncDictionary<string, PortfolioCache>();
        private readonly SyncDictionary<long, CommissionGroup> _commissionGroups = new SyncDictionary<long, CommissionGroup>();
        private readonly SyncDictionary<long, User> _users = new SyncDictionary<long, User>();
        private readonly SyncDictionary<long, UserRole> _userRoles = new SyncDictionary<long, UserRole>();
        private readonly SyncDictionary<long, UserGroup> _userGroups = new SyncDictionary<long, UserGroup>();
        private readonly SyncDictionary<string, Exchange> _exchanges = new SyncDictionary<string, Exchange>();
        private readonly SyncDictionary<string, InstrumentExchange> _instrumentExchanges = new SyncDictionary<string, InstrumentExchange>();
        private readonly SyncDictionary<string, Security> _securities = new SyncDictionary<string, Security>();
        private readonly SyncDictionary<string, SecurityMargin> _securityMargins = new SyncDictionary<string, SecurityMargin>();
        private readonly SyncDictionary<long, Connector> _connectors = new SyncDictionary<long, Connector>();
        private readonly SyncDictionary<long, PortfolioViewer> _portfolioViewers = new SyncDictionary<long, PortfolioViewer>();

        public DataProviderBase Provider => dataProvider;

        public string ConfigurationName => configurationName;

        public string ProviderName => providerName;

        public string ConnectionString => connectionString;

        /// <summary>
        /// The id counters below have private setters, so only this class can move them.
        /// </summary>
        public long LastExtId
        {
            get { return extIdValue; }
            private set { extIdValue = value; }
        }

        public long LastOrderId
        {
            get { return orderIdValue; }
            private set { orderIdValue = value; }
        }

        public long LastTradeId
        {
            get { return tradeIdValue; }
            private set { tradeIdValue = value; }
        }

        public bool IsInitialized
        {
            get { return initializedFlag; }
            private set { initializedFlag = value; }
        }

        public TimeSpan ClearCachePeriod
        {
            get { return clearCachePeriodValue; }
            set { clearCachePeriodValue = value; }
        }

        public bool CheckConsistency
        {
            get { return checkConsistencyFlag; }
            set { checkConsistencyFlag = value; }
        }

        private void SetLogLevel()
        {
            // DataConnection's trace switch and WriteTraceLine are static, so this setting reaches
            // every LinqToDB connection in the process, not just this cache.
            if (this.GetLoggingLevel() == LoggingLevel.Debug)
            {
                DataConnection.TurnTraceSwitchOn(TraceLevel.Info);
                // At Debug level, each LINQ trace line is sent to this cache's debug log, and the
                // second delegate argument is ignored.
                DataConnection.WriteTraceLine = (s, s1) => { this.LogDebug("LINQ: {0}", s); };
            }
            else
            {
                DataConnection.TurnTraceSwitchOn(TraceLevel.Off);
                // Any other level turns tracing off and installs a no-op writer, so earlier debug
                // output stops.
                DataConnection.WriteTraceLine = (message, displayName) => { };
            }
        }

        /// <summary>
        /// Re-applies the LINQ trace setup whenever the logging level changes, then lets the base
        /// class notify its listeners.
        /// </summary>
        protected override void RaiseLoggingSettingsChanged()
        {
            SetLogLevel();

            base.RaiseLoggingSettingsChanged();
        }

        public void Init(bool isServer)
        {
            try
            {
                this.LogInfo("Init database.");
                // A non-null result from the update step is logged; null means there is nothing to
                // report.
                var result = ProcessDb(db => db.UpdateDataBase());
                if (result != null)
                    this.LogInfo("Database updated. Result = {0}", result);

                // Registers a global mapping on the default schema: from here on, TimeSpan values
                // are read and written as VarChar by every connection that uses it.
                MappingSchema.Default.SetDataType(typeof(TimeSpan), LinqToDB.DataType.VarChar);

                // The load order matters: user groups resolve parents and exchanges through the
                // cache, so InitExchanges runs before InitUserGroups; users need roles and groups,
                // and user portfolios are looked up in _caches, so InitPortfolios must run before
                // InitUsers reaches InitUserPortfolios.
                ProcessDb(db =>
                {
                    // The lambda returns 0 only so that it fits ProcessDb's value-returning
                    // signature; the value is discarded.
                    InitCommissionGroups(db);
                    InitUserRoles(db);
                    InitExchanges(db);
                    InitUserGroups(db);
                    InitPortfolios(db);
                    InitUsers(db);
                    InitInstrumentExchanges(db);
                    InitSecurityMargins(db);
                    InitSettings(db);
                    InitConnectors(db);
                    InitPortfolioViewers(db);

                    return 0;
                });

                // Recorded in UTC as the starting point for measuring ClearCachePeriod.
                _lastClearDate = DateTime.UtcNow;

                // Not reached if any loader throws, so a failed Init leaves IsInitialized false
                // even though the finally block still signals waiters.
                IsInitialized = true;
            }
            finally
            {
                // Runs on both success and failure, so waiters must check IsInitialized instead of
                // assuming the load succeeded.
                _waitInitialized.Pulse(null);
            }
        }

        void InitCommissionGroups(DatabaseManager db)
        {
            // Runs one rule query per group; each stored rule carries only GroupId, TypeName and
            // Settings copied from the row, with no other columns.
            foreach (var commission in db.CommissionGroups.ToArray())
            {
                foreach (var rule in db.CommissionGroupItems.Where(gi => gi.GroupId == commission.Id).ToArray())
                    commission.Rules.Add(new CommissionGroupItem { GroupId = rule.GroupId, TypeName = rule.TypeName, Settings = rule.Settings });

                _commissionGroups.Add(commission.Id, commission);
            }
        }

        void InitUserRoles(DatabaseManager db)
        {
            foreach (var userRole in db.UserRoles.ToArray())
            {
                // Collects each role's permitted actions into a hash set, so an action listed
                // twice for the same role counts once.
                userRole.Rights = db.UserRoleRights.Where(i => i.UserRoleId == userRole.Id).Select(i => i.Action).ToHashSet();

                _userRoles.Add(userRole.Id, userRole);
            }
        }

        void InitUserGroups(DatabaseManager db)
        {
            // The groups are materialised once and walked twice: the first pass stores every
            // group, the second resolves links, so a child that comes before its parent in the
            // table still has its parent stored by then.
            var groups = db.UserGroups.ToArray();

            foreach (var userGroup in groups)
            {
                _userGroups.Add(userGroup.Id, userGroup);
            }

            foreach (var userGroup in groups)
            {
                // Trading options are only looked up when the group references them; otherwise
                // TradingOptions keeps whatever value the loaded row had.
                if (userGroup.TradingOptionsId != null)
                    userGroup.TradingOptions = TryGetTradingOptions(db, userGroup.TradingOptionsId.Value);

                if (userGroup.ParentId != null)
                    userGroup.Parent = GetUserGroup(userGroup.ParentId.Value);

                // Exchange codes are read from the group-exchange link table and turned into
                // cached Exchange objects through GetExchange.
                var exchanges = db.GroupExchanges.Where(i => i.GroupId == userGroup.Id).Select(i => i.Exchange).ToArray();

                userGroup.Exchanges.AddRange(exchanges.Select(GetExchange));
            }
        }

        void InitUsers(DatabaseManager db)
        {
            // As with groups, all users are stored before any portfolios are attached, using two
            // passes.
            var users = db.Users.ToArray();

            this.LogDebug("Users: {0}.", users.Length);

            foreach (var user in users)
            {
                user.Role = GetUserRole(user.RoleId);
                user.Group = GetUserGroup(user.GroupId);

                _users.Add(user.Id, user);
            }

            foreach (var user in users)
            {
                InitUserPortfolios(db, user);
            }
        }

        void InitUserPortfolioViewers(User user)
        {
            foreach (var viewer in _portfolioViewers.Cache.Where(pv => pv.UserId == user.Id))
            {
                user.PortfolioViewers.Add(viewer);
            }
        }

        void InitUserPortfolioViewers(Portfolio portfolio)
        {
            foreach (var viewer in _portfolioViewers.Cache.Where(pv => pv.AccountId == portfolio.AccountID))
            {
                portfolio.Viewers.Add(viewer);
            }
        }

        void InitUserPortfolios(DatabaseManager db, User user)
        {
            // Only account ids are taken from the query; each one is resolved to the portfolio
            // object held in the cache, which is then given its owner and added to the user's
            // list.
            foreach (var portfolio in db.Portfolios.Where(p => p.UserId == user.Id).Select(p => p.AccountID).ToArray().Select(GetPortfolio))
            {
                portfolio.User = user;
                user.Portfolios.Add(portfolio);
            }
        }

        void InitPortfolios(DatabaseManager db)
        {
            var portfolios = db.Portfolios.ToArray();

            this.LogDebug("Portfolios: {0}.", portfolios.Length);

            foreach (var portfolio in portfolios)
            {
                // Rows with an account id that is already cached are skipped, so the first row for
                // an account wins.
                if (!_caches.ContainsKey(portfolio.AccountID))
                {
                    try
                    {
                        _caches.Add(portfolio.AccountID, CreatePortfolioCache(db, portfolio));
                    }
                    catch (Exception ex)
                    {
                        // A portfolio that fails to build is logged and left out, so that account
                        // has no entry in _caches and loading goes on with the rest.
                        this.LogError("Portfolio '{0}'. {1}", portfolio.AccountID, ex);
                    }
                }
            }
        }

        void InitExchanges(DatabaseManager db)
        {
            var result = db.Exchanges.ToArray();

            // The exchange dictionary's lock is held for the whole loop, including the
            // per-exchange working-time queries and any Save calls.
            lock (_exchanges.SyncRoot)
            {
                foreach (var item in result)
                {
                    var workingTimes = db.WorkingTimes.Where(wt => wt.Exchange == item.Code).ToList();

                    // Stored working times replace the loaded item's WorkingTimes only when at
                    // least one row exists.
                    if (workingTimes.Count > 0)
                        item.WorkingTimes = workingTimes;

                    _exchanges.Add(item.Code, item);

                    // Exchanges with no stored working times are passed to Save with false after
                    // they have been cached.
                    if (workingTimes.Count == 0)
                    {
                        Save(item, false);
                    }
                }
            }
        }

        void InitInstrumentExchanges(DatabaseManager db)
        {
            foreach (var instrumentExchange in db.InstrumentExchanges.ToArray())
            {
                // Uses the Try lookup, so an instrument whose exchange code is not cached is still
                // stored, with whatever value TryGetExchange returns for a missing code.
                instrumentExchange.Exchange = TryGetExchange(instrumentExchange.ExchangeCode);

                _instrumentExchanges.Add(instrumentExchange.Code, instrumentExchange);
            }
        }


        void InitSecurityMargins(DatabaseManager db)
        {
            // Keeps contract margins and margins whose security has not expired; for example, a
            // non-contract security that expired yesterday is left out. DateTime.Today is the
            // server's local date.
            var marginsArray = db.SecurityMargins.Where(sm => sm.IsContract || sm.Security.Expiration >= DateTime.Today).ToArray();

            // Margins are keyed by SecurityId, so only one margin per security is expected.
            foreach (var securityMargin in marginsArray)
                _securityMargins.Add(securityMargin.SecurityId, securityMargin);
        }

        void InitSettings(DatabaseManager db)
        {
            // Settings are stored as raw name/value strings.
            foreach (var item in db.Settings.ToArray())
            {
                _settings.Add(item.Name, item.Value);
            }
        }

        void InitConnectors(DatabaseManager db)
        {
            var result = db.Connectors.ToArray();

            this.LogDebug("Connectors: {0}.", result.Length);

            foreach (var connector in result)
            {
                // Soft-deleted connectors are skipped and never enter the cache.
                if (!connector.IsDeleted)
                {
                    connector.User = GetUser(db, connector.UserId);

                    _connectors.Add(connector.Id, connector);
                }
            }
        }

        void InitPortfolioViewers(DatabaseManager db)
        {
            // Soft-deleted viewers are filtered out in the query itself.
            var viewers = db.PortfolioViewers.Where(pv => !pv.IsDeleted).ToArray();

            this.LogDebug("Portfolio viewers: {0}.", viewers.Length);

            foreach (var viewer in viewers)
            {
                // Each viewer is linked in both directions, to its user and to its portfolio,
                // before it is cached, so both lookups must return an object.
                viewer.User = GetUser(db, viewer.UserId);
                viewer.Portfolio = GetPortfolio(viewer.AccountId);

                viewer.User.PortfolioViewers.Add(viewer);
                viewer.Portfolio.Viewers.Add(viewer);

                _portfolioViewers.Add(viewer.Id, viewer);
            }
        }

        /// <summary>
        /// Name-to-value settings filled by InitSettings.
        /// </summary>
        readonly SyncDictionary<string, string> _settings = new SyncDictionary<string, string>();
        /// <summary>
        /// Recursive locking lets a thread that already holds this lock take it again without
        /// deadlocking.
        /// </summary>
        readonly ReaderWriterLockSlim _dbLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Pending work entries, each pairing a long value with an action to run against a
        /// DatabaseManager.
        /// </summary>
        private readonly List<Tuple<long, Action<DatabaseManager>>> _queue = new List<Tuple<long, Action<DatabaseManager>>>();
        private readonly object _sync = new object();
        /// <summary>
        /// Signalled by Init's finally block once loading ends, whether it succeeded or failed.
        /// </summary>
        readonly WaitItem _waitInitialized = new WaitItem();
        readonly IdGenerator _idGenerator = new IdGenerator(1);

    }
}
