/*
 * Seeds default database rows once and serves portfolio, position, order, trade, security, margin
 * and exchange data. Per-account data comes from the cache returned by GetPortfolioCache, and
 * other reads go to the database through ProcessDb. Securities, margins and exchanges are also
 * kept in keyed in-memory maps, and their Save methods compare the passed instance with the one
 * cached under the same key. Writes are handed to AddToQueue; with wait set, related items share
 * an id from _idGenerator and the caller blocks on Wait until they are processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LinqToDB;
using Utils.Common;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Logging;

namespace OBVENO.DataFeedsCore.Database
{
	public partial class Cache : BaseLoggerSource, IEntityFactory
	{
		/// <summary>
		/// The "IsDemo" setting marks seeding as done. It is written last inside the same
		/// transaction, so a failed run rolls back everything and the seeding is tried again on the
		/// next call.
		/// </summary>
		private void AddDefaults(DatabaseManager db)
		{
			if (db.Settings.FirstOrDefault(s => s.Name == "IsDemo") != null)
				return;

			try
			{
				db.BeginTransaction();

				// Each code becomes an Exchange whose Code, Name and ExchangeCode are all the
				// code, with the same country and time zone for every one.
				foreach (var code in new string[]
				{
					"AMEX",
					"ARCA",
					"AUREX",
					"BINARY",
					"BMF",
					"BMFBOVESPA",
					"BVMF",
					"CBOE",
					"CBOT",
					"CBSX",
					"CFE",
					"CLIENT_DIR",
					"CME",
					"COMEX",
					"CSE",
					"DTB",
					"DUKASCOPY",
					"EUREX",
					"EUREX_FLEX",
					"FWB",
					"ICE",
					"ICEEU",
					"ICEEUSOFT",
					"ICEUS",
					"INVALID",
					"ISE",
					"KLSE",
					"LSE",
					"MATIF",
					"MGEX",
					"NASDAQ",
					"NSE",
					"NYBOT",
					"NYMEX",
					"NYSE",
					"NZFOE",
					"OANDA",
					"OMX",
					"OSE_JPN",
					"OTC",
					"PINK",
					"PSE",
					"PSX",
					"PTSE",
					"PURE",
					"SET",
					"SGX",
					"SIMEX",
					"SND",
					"SNFE",
					"TSE",
					"UBSW",
					"XEUR",
					"XTSE"
				})
				{
					db.Insert(new Exchange
					{
						Code = code,
						Name = code,
						ExchangeCode = code,
						Country = "United States",
						TimeZone = "Eastern Standard Time"
					});
				}

				db.Insert(new UserRole { Name = "Administrator" });
				db.Insert(new UserRole { Name = "Observer" });
				db.Insert(new UserRole { Name = "Trader" });
				db.Insert(new UserRole { Name = "Manager" });
				db.Insert(new UserRole { Name = "Client" });

				// The hard-coded ids refer to rows inserted above: role id 1 is meant to be
				// Administrator, the first role inserted. The insert order of these rows therefore
				// matters.
				db.Insert(new UserRoleRight { UserRoleId = 1, Action = EntityAction.ServerSettings });

				db.Insert(new TradingOptions());

				db.Insert(new UserGroup { ParentId = null, Code = "Demo", Name = "Demo" });
				// ParentId 1 and TradingOptionsId 1 point at the "Demo" group and the
				// TradingOptions row inserted just before it.
				db.Insert(new UserGroup { ParentId = 1, TradingOptionsId = 1, Code = "DemoGroup", Name = "Demo Group", LastPortfolioNumber = 573, });

				db.InsertOrReplace(new SettingsItem { Name = "IsDemo", Value = "1" });

				db.CommitTransaction();
			}
			catch (Exception ex)
			{
				// The error is logged and the transaction rolled back, but not rethrown, so the
				// caller carries on without the defaults.
				this.LogError("Error on adding default DB values.", ex);
				db.RollbackTransaction();
			}
		}

		public ICollection<Portfolio> GetPortfolios()
		{
			// Builds an array inside the dictionary's Sync call, so callers get a snapshot they
			// can enumerate outside that synchronization.
			return _caches.Sync(d => d.Values.Select(v => v.Portfolio).ToArray());
		}

		public Portfolio GetPortfolio(string accountId)
		{
			if (accountId == null)
				throw new ArgumentNullException("accountId");

			return GetPortfolioCache(accountId).Portfolio;
		}

		public Portfolio TryGetPortfolio(string accountId)
		{
			if (accountId == null)
				throw new ArgumentNullException("accountId");

			// Passes null as the second argument and turns a null cache into a null portfolio.
			// GetPortfolio instead uses the one-argument overload.
			var cache = GetPortfolioCache(accountId, null);
			return cache == null ? null : cache.Portfolio;
		}

		public ICollection<Position> GetPositions(string accountId)
		{
			return GetPortfolioCache(accountId).Positions;
		}

		public ICollection<Position> GetPositions()
		{
			// Flattens the positions of every account cache into one array while holding the
			// dictionary's synchronization.
			return _caches.Sync(d => d.SelectMany(c => c.Value.Positions).ToArray());
		}

		public ICollection<Order> GetOrders(string accountId)
		{
			return GetPortfolioCache(accountId).Orders;
		}

		public ICollection<MyTrade> GetMyTrades(string accountId)
		{
			return GetPortfolioCache(accountId).MyTrades;
		}

		public IEnumerable<MyTrade> GetPositionMyTrdades(Position position)
		{
			// Picks, from the account's cached trades, only those whose trade security matches the
			// position's security.
			return GetPortfolioCache(position.AccountID).MyTrades.Where(t => t.Trade.SecurityId == position.SecurityId).ToArray();
		}

		public IEnumerable<MyTrade> GetOpenedMyTrades()
		{
			return ProcessDb(db => db.OpenedMyTrades().ToArray());
		}

		public IEnumerable<Order> GetOrders(DateTime from, DateTime to, IEnumerable<string> accounts, IEnumerable<string> securities)
		{
			return ProcessDb(db => db.GetOrders(from, to, accounts, securities));
		}

		public IEnumerable<MyTrade> GetMyTrades(DateTime from, DateTime to, IEnumerable<string> accounts, IEnumerable<string> securities)
		{
			// Both bounds are cut to their date, so 14:30 on a day becomes that day's midnight.
			// GetOrders and GetHistoryTrades pass the full times.
			return ProcessDb(db => db.GetMyTrades(from.Date, to.Date, accounts, securities));
		}

		public IEnumerable<MyTrade> GetMyTrades(string accountId, long tradeId)
		{
			return ProcessDb(db => db.GetMyTrades(accountId, tradeId));
		}

		public IEnumerable<HistoryMyTrade> GetHistoryTrades(DateTime from, DateTime to, IEnumerable<string> accounts, IEnumerable<string> securities)
		{
			return ProcessDb(db => db.GetHistoryTrades(from, to, accounts, securities).ToArray());
		}

		public Order TryGetOrder(string accountId, long extId, bool searchInDb)
		{
			// Looks in the account cache first and goes to the database only when searchInDb is
			// set. An order found there is added to the cache, so the next lookup is served from
			// memory.
			var cache = GetPortfolioCache(accountId);
			var order = cache.TryGetOrder(extId);

			if (order != null || !searchInDb)
				return order;

			order = ProcessDb(db => db.GetOrder(extId));

			if (order != null)
				cache.TryAdd(order);

			return order;
		}

		public MyTrade TryGetMyTrade(string accountId, string tradeId, bool searchInDb)
		{
			var cache = GetPortfolioCache(accountId);
			var trade = cache.TryGetMyTrade(tradeId);

			if (trade != null || !searchInDb)
				return trade;

			// Same cache-then-database path as TryGetOrder, keyed by the string trade id.
			trade = ProcessDb(db => db.GetMyTrade(tradeId));

			if (trade != null)
				cache.TryAdd(trade);

			return trade;
		}

		public Position TryGetPosition(string accountId, string securityId)
		{
			return GetPortfolioCache(accountId).TryGetPosition(securityId);
		}

		public IEnumerable<PortfolioChange> GetPortfolioChanges(DateTime from, DateTime to)
		{
			// As with GetMyTrades, the range is reduced to whole dates before the query.
			return ProcessDb(db => db.GetPortfolioChanges(from.Date, to.Date));
		}

		public void Save(PortfolioChange portfolioChange, bool wait = false)
		{
			if (portfolioChange == null)
				throw new ArgumentNullException("portfolioChange");

			AddToQueue(db => db.AttachPortfolioChange(portfolioChange), wait);
		}

		public void Save(PortfolioState portfolioState, bool wait = false)
		{
			if (portfolioState == null)
				throw new ArgumentNullException("portfolioState");

			// Zero means no transaction. When waiting, a fresh id groups both queued actions so
			// that Wait covers the portfolio and its state, which are queued in that order.
			var transaction = wait ? _idGenerator.GetLong() : 0;

			AddToQueue(transaction, db => db.AttachPortfolio(portfolioState.Portfolio));

			AddToQueue(transaction, db => db.AttachPortfolioState(portfolioState));

			if (wait)
				Wait(transaction);
		}

		public ICollection<Security> LoadAllSecurities()
		{
			var entities = ProcessDb(db => db.Securities.ToArray());

			foreach (var entity in entities)
			{
				// Only entities whose SecurityId is not yet cached are registered, with Id derived
				// from the hash of SecurityId. The returned array still holds every loaded entity,
				// even where the cache keeps another instance for that key.
				_securities.GetOrAdd(entity.SecurityId, key =>
				{
					// Set correct security Id.
					entity.Id = entity.SecurityId.GetInt64HashCode();

					return entity;
				});
			}

			return entities;
		}

		public ICollection<Security> GetSecurities()
		{
			return ProcessDb(db => db.GetSecurities());
		}

		public ICollection<Security> GetPositionSecurities()
		{
			return ProcessDb(db => db.GetPositionSecurities());
		}

		public IEnumerable<Security> GetSecurities(string code, string exchange)
		{
			if (code == null)
				throw new ArgumentNullException("code");

			if (exchange == null)
				throw new ArgumentNullException("exchange");

			// Each database result is passed through GetSecurity, so callers receive the cached
			// instance for that id.
			return ProcessDb(db => db.GetSecurities(code, exchange)).Select(GetSecurity);
		}

		public IEnumerable<Security> GetSecuritiesByExchange(string exchange)
		{
			if (exchange == null)
				throw new ArgumentNullException("exchange");

			return ProcessDb(db => db.GetSecuritiesByExchange(exchange)).Select(GetSecurity);
		}

		public Security GetSecurity(string id)
		{
			if (id == null)
				throw new ArgumentNullException("id");

			// On a cache miss the security is loaded from the database. It throws if no row
			// exists, so unknown ids never leave a null entry in the cache.
			return _securities.GetOrAdd(id, key =>
			{
				var sec = ProcessDb(db => db.Securities
					.FirstOrDefault(s => s.SecurityId == key));

				if (sec == null)
					throw new InvalidOperationException("Can not get security by Id=" + key + ".");

				sec.Id = sec.SecurityId.GetInt64HashCode();

				return sec;
			});
		}

		public void Save(IEnumerable<Security> securities, bool wait = false)
		{
			foreach (var security in securities)
				Save(security, wait);
		}

		public void Save(Security security, bool wait = false)
		{
			if (CheckConsistency)
			{
				// Only checks the cache and does not add to it, so a security not yet cached
				// passes and stays uncached.
				var cacheItem = _securities.TryGetValue(security.SecurityId);

				if (cacheItem != null && cacheItem != security)
					throw new InvalidOperationException("Security instance does not much original.");
			}

			AddToQueue(db => db.AttachSecurity(security), wait);
		}

		public ICollection<SecurityMargin> GetSecurityMargins()
		{
			return _securityMargins.Values.ToArray();
		}

		public SecurityMargin TryGetSecurityMargin(string securityId)
		{
			if (securityId == null)
				throw new ArgumentNullException("securityId");

			return _securityMargins.TryGetValue(securityId);
		}

		public void Save(SecurityMargin margin, bool wait = false)
		{
			if (CheckConsistency)
			{
				// Unlike the security check, this registers the margin when none is cached yet. It
				// then rejects a different instance stored under the same SecurityId.
				var cacheItem = _securityMargins.GetOrAdd(margin.SecurityId, key => margin);

				if (cacheItem != null && cacheItem != margin)
					throw new InvalidOperationException("Margin instance does not much original.");
			}

			AddToQueue(db => db.AttachM(margin), wait);
		}

		public ICollection<Exchange> GetExchanges()
		{
			return _exchanges.Values.ToArray();
		}

		public Exchange GetExchange(string code)
		{
			if (code == null)
				throw new ArgumentNullException("code");

			// Unknown codes get a default exchange that is saved and cached. TryGetExchange passes
			// no factory and gets null instead.
			return GetExchange(code, key =>
			{
				var exchange = new Exchange
				{
					Code = key,
					ExchangeCode = key,
					Name = key,
					TimeZone = "Eastern Standard Time",
					Country = "United States"
				};

				// Save already puts the new exchange into _exchanges, which is why GetExchange
				// checks ContainsKey before adding.
				Save(exchange);

				return exchange;
			});
		}

		public Exchange TryGetExchange(string code)
		{
			if (code == null)
				throw new ArgumentNullException("code");

			return GetExchange(code, null);
		}

		public Exchange TryGetInstrumentExchange(string instrument, string code)
		{
			if (instrument == null)
				throw new ArgumentNullException("instrument");

			if (code == null)
				throw new ArgumentNullException("code");

			var ie = _instrumentExchanges.TryGetValue(instrument);
			// An instrument-specific mapping takes precedence, and the exchange code is used only
			// when the instrument has none.
			return ie == null ? _exchanges.TryGetValue(code) : ie.Exchange;
		}

		public InstrumentExchange TryGetInstrumentExchange(string instrument)
		{
			if (instrument == null)
				throw new ArgumentNullException("instrument");

			return _instrumentExchanges.TryGetValue(instrument);
		}

		private Exchange GetExchange(string code, Func<string, Exchange> create)
		{
			// Holding SyncRoot makes the lookup, database load, creation and insert one step for
			// callers locking the same root, so concurrent calls for one code do not create two
			// exchanges.
			lock (_exchanges.SyncRoot)
			{
				var sec = _exchanges.TryGetValue(code);

				if (sec != null)
					return sec;

				// A stored row wins over the factory, and the factory runs only when the database
				// has no exchange with this code.
				sec = ProcessDb(db => db.Exchanges.FirstOrDefault(s => s.Code == code) ?? (create == null ? null : create(code)));

				if (sec != null && !_exchanges.ContainsKey(code))
					_exchanges.Add(code, sec);

				return sec;
			}
		}

		public void Save(Exchange exchange, bool wait = false)
		{
			// Registers the exchange if its code is new and refuses a different instance for an
			// existing code.
			var cached = _exchanges.GetOrAdd(exchange.Code, key => exchange);

			if (cached != null && cached != exchange)
				throw new InvalidOperationException("Exchange instance does not much original.");

			var transaction = wait ? _idGenerator.GetLong() : 0;

			// The exchange and its boards are queued under one transaction id, so a waiting caller
			// waits for both.
			AddToQueue(transaction, db => db.AttachExchange(exchange));
			AddToQueue(transaction, db => db.AttachBoards(exchange));

			if (wait)
				Wait(transaction);
		}
	}
}
