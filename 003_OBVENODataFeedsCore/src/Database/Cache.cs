/*
 * Loads the trading database into in-memory synchronized dictionaries keyed by id or code, so
 * later lookups can skip the database. Init(bool) runs the database initialization, maps TimeSpan
 * to VarChar in the shared mapping schema, then runs the per-connection Init through ProcessDb. It
 * always releases anyone waiting for initialization, even when a step throws. The per-entity
 * loaders resolve references through dictionaries filled by earlier loaders, so their order
 * matters. Users then load their portfolios and viewers in parallel, sharing one cached account
 * data provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore.Commissions;
using LinqToDB;
using LinqToDB.DataProvider;
using LinqToDB.Mapping;
using LinqToDB.Tools;
using Newtonsoft.Json;
using MoreLinq;
using Utils.Common;
using Utils.Common.Collections;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Logging;
using System.Threading;
using System.Threading.Tasks;

// ReSharper disable AccessToModifiedClosure
namespace OBVENO.DataFeedsCore.Database
{
	/// <summary>
	/// Кэш данных.
	/// </summary>
	/// <typeparam name="TConnection">Тип СУБД.</typeparam>
	public abstract partial class Cache<TConnection> : BaseLoggerSource, ICache, IEntityFactory
		where TConnection : class, IDatabaseManager
	{
		/// <summary>
		/// Создать менеджер соединения с базой.
		/// </summary>
		/// <returns>Менеджер соединения с базой.</returns>
		protected abstract TConnection CreateDatabaseManager();

		/// <summary>
		/// Portfolio caches keyed by the portfolio's AccountID string; the loaders skip an account
		/// that already has an entry.
		/// </summary>
		private readonly SyncDictionary<string, PortfolioCache> _caches = new SyncDictionary<string, PortfolioCache>();
		private readonly SyncDictionary<long, CommissionGroup> _commissionGroups = new SyncDictionary<long, CommissionGroup>();
		private readonly SyncDictionary<long, User> _users = new SyncDictionary<long, User>();
		private readonly SyncDictionary<long, UserRole> _userRoles = new SyncDictionary<long, UserRole>();
		private readonly SyncDictionary<long, UserGroup> _userGroups = new SyncDictionary<long, UserGroup>();
		private readonly SyncDictionary<string, Exchange> _exchanges = new SyncDictionary<string, Exchange>();
		private readonly SyncDictionary<string, InstrumentExchange> _instrumentExchanges= new SyncDictionary<string, InstrumentExchange>();
		private readonly SyncDictionary<string, Security> _securities = new SyncDictionary<string, Security>();
		private readonly SyncDictionary<string, SecurityMargin> _securityMargins = new SyncDictionary<string, SecurityMargin>();
		private readonly SyncDictionary<long, PortfolioViewer> _portfolioViewers = new SyncDictionary<long, PortfolioViewer>();
		private readonly List<Tuple<long, Action<TConnection>>> _queue = new List<Tuple<long, Action<TConnection>>>();
		private readonly object _sync = new object();
		private readonly SyncDictionary<string, string> _settings = new SyncDictionary<string, string>();

		/// <summary>
		/// Pulsed in the finally block of Init(bool), so waiters are released whether
		/// initialization succeeded or failed.
		/// </summary>
		private readonly WaitItem _waitInitialized = new WaitItem();
		/// <summary>
		/// Stays null when the cache runs on a server; Init(bool) creates it only for non-server
		/// use.
		/// </summary>
		private ReaderWriterLockSlim _dbLock;
		private Timer _flushTimer;
		private bool _isFlushing;
		private readonly IdGenerator _idGenerator = new IdGenerator(1);
		/// <summary>
		/// Set to the UTC time at which Init(bool) finished without an exception.
		/// </summary>
		private DateTime _lastClearDate;
		private bool _isServer;

		/// <summary>
		/// Создать <see cref="Cache{TConnection}"/>.
		/// </summary>
		private Cache()
		{
			// Defaults for constructors that chain through this(): the cache clearing period is
			// six hours and consistency checks are on.
			ClearCachePeriod = TimeSpan.FromHours(6);
			CheckConsistency = true;
		}

		/// <summary>
		/// Создать <see cref="Cache{TConnection}"/>.
		/// </summary>
		/// <param name="configurationName">Имя конфигурации.</param>
		public Cache(string configurationName)
			: this()
		{
			// Only the configuration name is required here; a null value throws before any
			// property is set.
			if (configurationName == null)
				throw new ArgumentNullException(nameof(configurationName));

			LoggerName = nameof(Cache<TConnection>);
			ConfigurationName = configurationName;
		}

		/// <summary>
		/// Создать <see cref="Cache{TConnection}"/>.
		/// </summary>
		/// <param name="providerName">Имя провейдера СУБД.</param>
		/// <param name="connectionString">Строка соединения.</param>
		protected Cache(string providerName, string connectionString)
			: this()
		{
			// Only the provider name is checked; a null connection string is accepted as is.
			if (providerName == null)
				throw new ArgumentNullException(nameof(providerName));

			LoggerName = nameof(Cache<TConnection>);

			ProviderName = providerName;
			ConnectionString = connectionString;
		}

		/// <summary>
		/// Создать <see cref="Cache{TConnection}"/>.
		/// </summary>
		/// <param name="provider">СУБД.</param>
		/// <param name="connectionString">Строка соединения.</param>
		protected Cache(IDataProvider provider, string connectionString)
		{
			// This constructor does not chain through this(), and both arguments must be non-null.
			if (provider == null)
				throw new ArgumentNullException(nameof(provider));

			if (connectionString == null)
				throw new ArgumentNullException(nameof(connectionString));

			LoggerName = nameof(Cache<TConnection>);

			Provider = provider;
			ConnectionString = connectionString;

			this.LogInfo("Создан кэш. Подстановка синтаксиса БД.");
		}

		/// <summary>
		/// СУБД.
		/// </summary>
		public IDataProvider Provider { get; }

		/// <summary>
		/// Имя конфигурации.
		/// </summary>
		public string ConfigurationName { get; }

		/// <summary>
		/// Имя провейдера СУБД.
		/// </summary>
		public string ProviderName { get; }

		/// <summary>
		/// Строка соединения.
		/// </summary>
		public string ConnectionString { get; }

		/// <summary>
		/// Последний присвоеный внешнему объекту идентификатор <see cref="IExternalId.Id"/>.
		/// </summary>
		public long LastExtId { get; private set; }

		/// <summary>
		/// Последний присвоеный заявке идентификатор <see cref="Order.Id"/>.
		/// </summary>
		public long LastOrderId { get; private set; }

		/// <summary>
		/// Последний присвоеный сделке идентификатор <see cref="Trade"/>.
		/// </summary>
		public long LastTradeId { get; private set; }

		/// <summary>
		/// Был ли произведен первый запуск.
		/// </summary>
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Период очищения кэша.
		/// </summary>
		public TimeSpan ClearCachePeriod { get; set; }

		/// <summary>
		/// Необходимо ли выполнить соответствующие проверки для работы в MT приложении.
		/// </summary>
		public bool CheckConsistency { get; set; }

		/// <summary>
		/// Инициализировать кэш.
		/// </summary>
		/// <param name="isServer">Работает ли кэш на сервере.</param>
		public void Init(bool isServer)
		{
			// The try/finally ensures _waitInitialized is pulsed even if database initialization
			// or loading throws.
			try
			{
				this.LogInfo("Инициализация кэша.");

				_isServer = isServer;

				// The lock uses a recursion-supporting policy, so the same thread can take it
				// again while already holding it.
				if (!isServer)
					_dbLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

				var result = ProcessDb(db => db.Initialize());

				// The initialization result is logged only when it carries a value.
				if (result.HasValue)
					this.LogInfo("Инициализация БД: {0}.", result);

				// This changes the library-wide default mapping schema, so every TimeSpan column
				// in the process is mapped as VarChar, not only those of this cache.
				MappingSchema.Default.SetDataType(typeof(TimeSpan), DataType.VarChar);

				// Init(TConnection) loads what a server or a terminal needs (defaults, viewers and last
				// ids on a server).
				ProcessDb(Init);

				// These lines run only after every step above succeeded, so a failed Init leaves
				// IsInitialized false even though waiters are released.
				_lastClearDate = DateTime.UtcNow;
				IsInitialized = true;
			}
			finally
			{
				// default(TConnection) is null because TConnection is constrained to a class, so
				// waiters receive no connection.
				_waitInitialized.Pulse(default(TConnection));
			}
		}

		/// <summary>
		/// Дополнительная инициализация.
		/// </summary>
		/// <param name="db">Менеджер соединения с базой.</param>
		protected virtual void OnInit(TConnection db)
		{
		}

		private void InitSecurities(TConnection db)
		{
			foreach (var security in db.Securities.ToArray())
			{
				var item = security;
				// GetOrAdd keeps the first security seen for a SecurityId, so a later duplicate
				// row is ignored instead of replacing it.
				_securities.GetOrAdd(item.SecurityId, key => item);
			}
		}

		private void InitCommissionGroups(TConnection db)
		{
			foreach (var commission in db.CommissionGroups.ToArray())
			{
				var group = commission;

				// Runs one query per commission group and copies only GroupId, TypeName and
				// Settings into new rule objects attached to the group.
				foreach (var item in db.CommissionGroupItems.Where(i => i.GroupId == group.Id).ToArray())
				{
					group.Rules.Add(new CommissionGroupItem
					{
						GroupId = item.GroupId,
						TypeName = item.TypeName,
						Settings = item.Settings
					});
				}

				_commissionGroups.Add(group.Id, group);
			}
		}

		private void InitUserRoles(TConnection db)
		{
			foreach (var role in db.UserRoles.ToArray())
			{
				var userRole = role;

				var rights = db.UserRoleRights
					.Where(r => r.UserRoleId == userRole.Id)
					.Select(r => r.Action)
					.ToArray();

				// A HashSet removes duplicate actions, so a right listed twice for a role is
				// stored once.
				userRole.Rights = new HashSet<EntityAction>(rights);
				_userRoles.Add(userRole.Id, userRole);
			}
		}

		private void InitUserGroups(TConnection db)
		{
			var groups = db.UserGroups.ToArray();

			// All groups are registered before any parent link is resolved, so GetUserGroup finds
			// a parent even when it appears later in the query result.
			foreach (var group in groups)
				_userGroups.Add(group.Id, group);

			foreach (var group in groups)
			{
				var userGroup = group;

				if (userGroup.TradingOptionsId.HasValue)
					userGroup.TradingOptions = TryGetTradingOptions(db, userGroup.TradingOptionsId.Value);

				if (userGroup.ParentId.HasValue)
					userGroup.Parent = GetUserGroup(userGroup.ParentId.Value);

				var exchanges = db.GroupExchanges
					.Where(e => e.GroupId == userGroup.Id)
					.Select(e => e.Exchange)
					.ToArray();

				// Exchange codes are resolved through GetExchange, so the exchange dictionary must
				// already be loaded when this runs.
				userGroup.Exchanges.AddRange(exchanges.Select(code => GetExchange(code)));
			}
		}

		private void InitUsers(TConnection db)
		{
			var users = db.Users.ToArray();

			this.LogDebug("Загрузка пользователей: {0}.", users.Length);

			foreach (var user in users)
			{
				// Role and group come from the dictionaries filled by the role and group loaders,
				// which must run before this one.
				user.Role = GetUserRole(user.RoleId);
				user.Group = GetUserGroup(user.GroupId);
				_users.Add(user.Id, user);
			}

			this.LogInfo("Пользователи загружены.");

			// A single provider instance is shared by every parallel iteration below.
			var dataProvider = new CachedDbAccountDataProvider(db);

			this.LogInfo("Загрузка портфелей пользователей.");

			// Runs one iteration per user. Each iteration changes only its own user's lists but
			// reads the shared portfolio caches and viewer dictionary.
			Parallel.ForEach(users, user =>
			{
				InitUserPortfolios(dataProvider, user);
				InitUserPortfolioViewers(user);
			});
		}

		private void InitUserPortfolioViewers(User user)
		{
			// Scans every cached viewer for each user, matching on UserId.
			foreach (var viewer in _portfolioViewers.Cache.Where(v => v.UserId == user.Id))
				user.PortfolioViewers.Add(viewer);
		}

		private void InitUserPortfolioViewers(Portfolio portfolio)
		{
			// Same scan as for users, but matches viewers by account id.
			foreach (var viewer in _portfolioViewers.Cache.Where(v => v.AccountId == portfolio.AccountID))
				portfolio.Viewers.Add(viewer);
		}

		private void InitUserPortfolios(TConnection db, User user)
		{
			var accounts = db.Portfolios
				.Where(p => p.UserId == user.Id)
				.Select(p => p.AccountID)
				.ToArray();

			// Each account id is turned into a portfolio object through GetPortfolio before it is
			// attached to the user.
			foreach (var portfolio in accounts.Select(account => GetPortfolio(account)))
			{
				portfolio.User = user;
				user.Portfolios.Add(portfolio);
			}
		}

		private void InitUserPortfolios(IAccountDataProvider dataProvider, User user)
		{
			foreach (var portfolio in dataProvider.Portfolios.Where(p => p.UserId == user.Id).ToArray())
			{
				// A portfolio with no cache is skipped, so it is neither linked to the user nor
				// added to the user's list.
				if (GetPortfolioCache(dataProvider, portfolio) == null)
					continue;

				portfolio.User = user;
				user.Portfolios.Add(portfolio);
			}
		}

		private void InitPortfolios(TConnection db)
		{
			var portfolios = db.Portfolios.ToArray();

			this.LogDebug("Загрузка портфелей: {0}.", portfolios.Length);

			foreach (var portfolio in portfolios)
			{
				// An account that already has a cache is skipped. A failure to build one is
				// logged, and loading carries on with the remaining portfolios.
				if (_caches.ContainsKey(portfolio.AccountID))
					continue;

				try
				{
					_caches.Add(portfolio.AccountID, CreatePortfolioCache(db, portfolio));
				}
				catch (Exception ex)
				{
					this.LogError("Ошибка загрузки портфеля {0}: {1}", portfolio.AccountID, ex);
				}
			}
		}

		private void InitExchanges(TConnection db)
		{
			var exchanges = db.Exchanges.ToArray();

			// The lock is held across the whole loop, so other code locking SyncRoot cannot see a
			// partly loaded set of exchanges.
			lock (_exchanges.SyncRoot)
			{
				foreach (var exchange in exchanges)
				{
					var item = exchange;

					// One query per exchange, with its working times ordered by StartDay.
					var workingTimes = db.WorkingTimes
						.Where(t => t.Exchange == item.Code)
						.OrderBy(t => t.StartDay)
						.ToList();

					if (workingTimes.Count > 0)
						item.WorkingTimes = workingTimes;

					_exchanges.Add(item.Code, item);

					if (workingTimes.Count == 0)
						Save(item, false);
				}
			}
		}

		private void InitInstrumentExchanges(TConnection db)
		{
			foreach (var instrumentExchange in db.InstrumentExchanges.ToArray())
			{
				// Uses TryGetExchange rather than GetExchange for the exchange code read from the
				// row.
				instrumentExchange.Exchange = TryGetExchange(instrumentExchange.ExchangeCode);
				_instrumentExchanges.Add(instrumentExchange.Code, instrumentExchange);
			}
		}

		private void InitSecurityMargins(TConnection db)
		{
			// Keeps margins for contracts or for securities expiring today or later, by local
			// date. A non-contract security that expired yesterday is dropped.
			var margins = db.SecurityMargins
				.Where(m => m.IsContract || m.Security.Expiration >= DateTime.Today)
				.ToArray();

			foreach (var margin in margins)
				_securityMargins.Add(margin.SecurityId, margin);
		}

		private void InitSettings(TConnection db)
		{
			// Each setting is stored as a plain name-to-value string pair.
			foreach (var item in db.Settings.ToArray())
				_settings.Add(item.Name, item.Value);
		}
	}
}
