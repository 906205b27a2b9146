/*
 * Keeps in-memory copies of exchanges, user roles, user groups, users, commission groups, settings
 * and per-account portfolio data, and pushes every change to the database through AddToQueue.
 * Reads look in the in-memory dictionaries first and, where the code loads from the database, run
 * inside ProcessDb; users loaded that way get their role, group, portfolio system, portfolios and
 * viewers attached before they are added to _users. Saves with several database steps take one id
 * from _idGenerator (0 when not waiting) and pass it to every AddToQueue call, so a single
 * Wait(num) covers them all. Orders, trades and positions go through a PortfolioCache per account,
 * which is created under a lock on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore.Commissions;
using OBVENO.DataFeedsCore.Properties;
using LinqToDB;
using MoreLinq;
using Utils.Common;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Logging;
using Utils.Common.Threading;
using Utils.Xaml.Controls;

namespace OBVENO.DataFeedsCore.Database
{
	public partial class Cache : BaseLoggerSource, IEntityFactory
	{
		#region Exchange

		/// <summary>
		/// GetOrAdd stores the given instance when the code is new; if another instance already
		/// sits under that code, this throws whatever CheckConsistency says, so a cached exchange
		/// is never replaced by a second object.
		/// </summary>
		public void Save(InstrumentExchange instrumentExchange, bool wait = false)
		{
			var exchange = _instrumentExchanges.GetOrAdd(instrumentExchange.Code, key => instrumentExchange);

			if(exchange != null && exchange != instrumentExchange)
				throw new InvalidOperationException(Resources.CacheInstrumentExchangeUpdateError);

			AddToQueue(db => db.Execute(instrumentExchange.Save), wait);
		}

		/// <summary>
		/// The entry leaves memory at once, but the database delete is only queued and never
		/// awaited.
		/// </summary>
		public void Remove(Exchange exchange)
		{
			_exchanges.Remove(exchange.Code);

			AddToQueue(db => db.Execute(exchange.Delete), false);
		}

		public void Remove(InstrumentExchange instrumentExchange)
		{
			_instrumentExchanges.Remove(instrumentExchange.Code);

			AddToQueue(db => db.Execute(instrumentExchange.Delete), false);
		}

		#endregion

		#region UserRole

		public ICollection<UserRole> GetUserRoles()
		{
			return _userRoles.Values.ToArray();
		}

		public UserRole GetUserRole(long id)
		{
			return _userRoles.TryGetValue(id)
				?? throw new InvalidOperationException(string.Format(Resources.UserRoleNotFoundById, id));
		}

		public UserRole TryGetUserRole(long id)
		{
			return _userRoles.TryGetValue(id);
		}

		/// <summary>
		/// Throws only when CheckConsistency is set and a different instance has the same id; the
		/// role is not added to _userRoles here. The insert-or-save step and the row update are
		/// queued under the same id, in that order.
		/// </summary>
		public void Save(UserRole role, bool wait = false)
		{
			if(CheckConsistency)
			{
				var role2 = _userRoles.TryGetValue(role.Id);

				if(role2 != null && role2 != role)
					throw new InvalidOperationException(Resources.CacheUserRoleUpdateError);
			}

			var num = wait ? _idGenerator.GetLong() : 0L;

			AddToQueue(num, db => db.Execute(role.Save));
			AddToQueue(num, db => db.Roles.Where(p=>p.Id == role.Id).Update(p => role));

			if(wait)
				Wait(num);
		}

		#endregion

		#region TradingOptions

		/// <summary>
		/// Returns null when no row matches. The commission comes from the in-memory commission
		/// groups, so it stays null if that group is not cached. Security routes are cleared first
		/// so a reused object never keeps stale routes.
		/// </summary>
		private TradingOptions TryGetTradingOptions(DatabaseManager db, long id)
		{
			var options = db.TradingOptions.FirstOrDefault(item => item.Id == id);

			if(options != null)
			{
				if(options.CommissionId != null)
					options.Commission = TryGetCommissionGroup(options.CommissionId.Value);

				var tradingOptions = options;

				tradingOptions.SecurityRoutes.Clear();
				tradingOptions.SecurityRoutes.Add(db.SecurityRoutes.Where(item => item.TradingOptionsId == options.Id).ToArray());
			}

			return options;
		}

		#endregion

		#region UserGroup

		public ICollection<UserGroup> GetUserGroups()
		{
			return _userGroups.Values;
		}

		/// <summary>
		/// A group counts as its own descendant: with groups 1 (root), 2 (parent 1) and 3 (parent
		/// 2), passing group 1 returns 1, 2 and 3.
		/// </summary>
		public ICollection<UserGroup> GetUserGroups(UserGroup parent)
		{
			if(parent == null)
				throw new ArgumentNullException(Resources.CacheParentCannotBeNull);

			return _userGroups.Values.Where(group => HasParent(group.Id, parent.Id)).ToArray();
		}

		/// <summary>
		/// Walks up the ParentId chain one level per call. It stops with false when a group id is
		/// not cached or the top is reached, and with true when the id or its parent equals
		/// parentId.
		/// </summary>
		private bool HasParent(long groupId, long parentId)
		{
			var parent = _userGroups.Values.FirstOrDefault(item => item.Id == groupId);

			if(parent == null)
				return false;

			if(parent.Id == parentId)
				return true;

			if(parent.ParentId == null)
				return false;

			return parent.ParentId.Value == parentId || HasParent(parent.ParentId.Value, parentId);
		}

		public UserGroup GetUserGroup(long id)
		{
			return _userGroups.TryGetValue(id)
				?? throw new InvalidOperationException(string.Format(Resources.UserGroupNotFoundById, id));
		}

		public UserGroup TryGetUserGroup(long id)
		{
			return _userGroups.TryGetValue(id);
		}

		/// <summary>
		/// When the group has trading options, the options and their security routes are queued
		/// before the group row, all under one wait id.
		/// </summary>
		public void Save(UserGroup group, bool wait = false)
		{
			if(CheckConsistency)
			{
				var group2 = _userGroups.TryGetValue(group.Id);

				if(group2 != null && group2 != group)
					throw new InvalidOperationException(Resources.CacheUserRoleUpdateError);
			}

			var num = wait ? _idGenerator.GetLong() : 0L;

			var opt = group.TradingOptions;

			if(opt != null)
			{
				AddToQueue(num, db => db.Execute(opt.Save));
				AddToQueue(num, db => db.SaveSecurityRoutes(opt));
			}

			AddToQueue(num, db => db.Execute(group.Save));
			AddToQueue(num, db => db.UserGroups.Where(p => p.Id == group.Id).Update(p => group));

			if(wait)
				Wait(num);
		}

		#endregion

		#region User

		public ICollection<User> GetUsers(UserGroup group)
		{
			if(group == null)
				throw new ArgumentNullException(Resources.CacheGroupCannotBeNull);

			return ProcessDb(db =>
			{
				// Users are loaded from the database on every call; a user already cached under the
				// same id is returned as is, so callers share one instance per id.
				var users = db.Users.Where(item => item.GroupId == group.Id).ToArray()
					.Select(item => _users.TryGetValue(item.Id) ?? item).ToArray();

				// Cached users are shared instances that are already set up, so only newly loaded
				// ones are initialised and added.
				foreach(var user in users)
				{
					if(_users.ContainsKey(user.Id))
						continue;

					// The group comes from the argument, not a lookup, so the object the caller
					// passed is the one attached.
					user.Group = group;
					user.Role = GetUserRole(user.RoleId);

					if(user.PortfolioSystemId != null)
						user.PortfolioSystem = TryGetPortfolioSystem(db, user.PortfolioSystemId.Value);

					InitUserPortfolios(db, user);
					InitUserPortfolioViewers(user);

					_users.Add(user.Id, user);
				}

				return users;
			});
		}

		/// <summary>
		/// Users flagged System are excluded. The database is queried even when the user is cached,
		/// and the cached instance is returned if there is one. GetUserRole and GetUserGroup throw
		/// when the role or group is not in memory.
		/// </summary>
		public User GetUser(string login)
		{
			return ProcessDb(
				db =>
				{
					var user = db.Users.FirstOrDefault(item => item.Username == login && !item.System);

					if(user == null)
						return null;

					var exUser = _users.TryGetValue(user.Id);

					if(exUser != null)
						return exUser;

					user.Role = GetUserRole(user.RoleId);
					user.Group = GetUserGroup(user.GroupId);

					if(user.PortfolioSystemId != null)
						user.PortfolioSystem = TryGetPortfolioSystem(db, user.PortfolioSystemId.Value);

					InitUserPortfolios(db, user);
					InitUserPortfolioViewers(user);

					_users.Add(user.Id, user);
					return user;
				});
		}

		/// <summary>
		/// The in-memory hit skips the database entirely. Unlike the login lookup, system users are
		/// not filtered out.
		/// </summary>
		public User GetUser(long id)
		{
			var user = _users.TryGetValue(id);
			if(user != null) return user;

			return ProcessDb(db =>
			{
				user = db.Users.FirstOrDefault(item => item.Id == id);

				if(user == null)
					return null;

				user.Role = GetUserRole(user.RoleId);
				user.Group = GetUserGroup(user.GroupId);

				if(user.PortfolioSystemId != null)
					user.PortfolioSystem = TryGetPortfolioSystem(db, user.PortfolioSystemId.Value);

				InitUserPortfolios(db, user);
				InitUserPortfolioViewers(user);

				_users.Add(user.Id, user);

				return user;
			});
		}

		/// <summary>
		/// Runs inside a caller's ProcessDb callback on the same connection. Unlike the public
		/// overload, it does not load the portfolio system.
		/// </summary>
		private User GetUser(DatabaseManager db, long id)
		{
			var user = _users.TryGetValue(id);

			if(user != null)
				return user;

			user = db.Users.FirstOrDefault(item => item.Id == id);

			if(user == null)
				return null;

			user.Role = GetUserRole(user.RoleId);
			user.Group = GetUserGroup(user.GroupId);
			InitUserPortfolios(db, user);
			InitUserPortfolioViewers(user);

			_users.Add(id, user);
			return user;
		}

		/// <summary>
		/// Only checked and queued; the user is not put into _users.
		/// </summary>
		public void Save(User user, bool wait = false)
		{
			if(CheckConsistency)
			{
				var user2 = _users.TryGetValue(user.Id);

				if(user2 != null && user2 != user)
					throw new InvalidOperationException(Resources.CacheUserRoleUpdateError);
			}

			AddToQueue(db => db.Execute(user.Save), wait);
		}

		#endregion

		#region CommissionGroup

		public ICollection<CommissionGroup> GetCommissionGroups(UserGroup group)
		{
			return _commissionGroups.Values.Where(item => item.UserGroupId == group.Id).ToArray();
		}

		public CommissionGroup TryGetCommissionGroup(long id)
		{
			return _commissionGroups.TryGetValue(id);
		}

		/// <summary>
		/// Always reads from the database, not _commissionGroups. It tries the portfolio's user
		/// group, then the group of the portfolio's user, or a commission group whose Id equals
		/// portfolio.Id when that user is missing. On a match it also loads the trading options,
		/// sets their commission, exchange fee and routes, and assigns them to
		/// portfolio.TradingOptions.
		/// </summary>
		public CommissionGroup TryGetCommissionGroup(Portfolio portfolio)
		{
			if(portfolio == null)
				throw new ArgumentNullException(Resources.CachePortfolioCannotBeNull);

			return ProcessDb(db =>
			{
				var item = db.CommissionGroups.FirstOrDefault(item2 => item2.UserGroupId == portfolio.UserGroupId);

				if(item == null)
				{
					var user = GetUser(db, portfolio.UserId);

					if(user == null)
					{
						item = db.CommissionGroups.FirstOrDefault(item2 => item2.Id == portfolio.Id);
					}
					else
					{
						var userGroup = GetUserGroup(user.GroupId);
						item = db.CommissionGroups.FirstOrDefault(item2 => item2.UserGroupId == userGroup.Id);
					}
				}

				if(item != null)
				{
					var tradingOpt = db.TradingOptions.FirstOrDefault(item2 => item2.Id == portfolio.TradingOptionsId);

					if(tradingOpt != null)
					{
						tradingOpt.Commission = item;

						if(tradingOpt.ExchangeFeeId != null)
							tradingOpt.ExchangeFee = db.CommissionGroups.FirstOrDefault(item2 => item2.Id == tradingOpt.ExchangeFeeId.Value);

						tradingOpt.SecurityRoutes.Clear();
						tradingOpt.SecurityRoutes.Add(db.SecurityRoutes.Where(item2 => item2.TradingOptionsId == tradingOpt.Id).ToArray());

						portfolio.TradingOptions = tradingOpt;
					}
				}

				return item;
			});
		}

		public void Save(CommissionGroup commissionGroup, bool wait = false)
		{
			if(CheckConsistency)
			{
				var commissionGroup2 = _commissionGroups.TryGetValue(commissionGroup.Id);

				if(commissionGroup2 != null && commissionGroup2 != commissionGroup)
					throw new InvalidOperationException(Resources.CacheCommissionGroupUpdateError);
			}

			var num = wait ? _idGenerator.GetLong() : 0L;

			AddToQueue(num, db => db.Execute(commissionGroup.Save));
			AddToQueue(num, db => db.CommissionGroups.Where(p => p.Id == commissionGroup.Id).Update(p => commissionGroup));

			if(wait)
				Wait(num);
		}

		#endregion

		#region Settings

		/// <summary>
		/// The first read of a name queries the database inside the GetOrAdd factory; later reads
		/// are served from _settings.
		/// </summary>
		public string GetValue(string name)
		{
			if(name == null)
				throw new ArgumentNullException(Resources.CacheNameCannotBeNull);

			return _settings.GetOrAdd(name, key =>
			{
				string str = null;
				ProcessDb(db => str = db.Setting.FirstOrDefault(item => item.Name == key)?.Value);

				return str;
			});
		}

		/// <summary>
		/// Memory is updated before the write is queued, so GetValue sees the new value at once
		/// even when wait is false.
		/// </summary>
		public void SetValue(string name, string value, bool wait = false)
		{
			if(name == null)
				throw new ArgumentNullException(Resources.CacheNameCannotBeNull);

			if(value == null)
				throw new ArgumentNullException(Resources.CacheValueCannotBeNull);

			_settings[name] = value;

			AddToQueue(db => { db.Save(new Settings {Name = name, Value = value}); }, wait);
		}

		#endregion

		#region Order

		/// <summary>
		/// GetPortfolioCache throws if the account has no portfolio in memory or in the database. A
		/// duplicate order throws only under CheckConsistency; otherwise it is still saved to the
		/// database.
		/// </summary>
		public void Save(Order order, bool wait = false)
		{
			if(!GetPortfolioCache(order.AccountID).TryAdd(order))
			{
				if(CheckConsistency)
					throw new InvalidOperationException(Resources.CacheOrderAlreadyExistsInCache);
			}

			AddToQueue(db => db.Execute(order.Save), wait);
		}

		#endregion

		#region Trade

		public void Save(MyTrade trade, bool wait = false)
		{
			if(!GetPortfolioCache(trade.AccountID).TryAdd(trade))
			{
				if(CheckConsistency)
					throw new InvalidOperationException(Resources.CacheTradeAlreadyExistsInCache);
			}

			AddToQueue(db => db.Execute(trade.Save), wait);
		}

		/// <summary>
		/// History trades are never cached, only persisted.
		/// </summary>
		public void Save(HistoryMyTrade trade, bool wait = false)
		{
			AddToQueue(db => db.Execute(trade.Save), wait);
		}

		#endregion

		#region Portfolio

		/// <summary>
		/// A PortfolioCache may be created from this portfolio only when IsSystemPortfolio is not
		/// false. A mismatch with the cached portfolio throws only under CheckConsistency.
		/// </summary>
		public void Save(Portfolio portfolio, bool extended, bool wait = false)
		{
			var portfolioCache = GetPortfolioCache(portfolio.AccountID, key =>
			{
				if(portfolio.IsSystemPortfolio == false)
					throw new InvalidOperationException(Resources.CachePortfolioNotFoundForAccountId_ + key + Resources.CreatePortfolioWasForbidden);

				return portfolio;
			});

			if(portfolio != portfolioCache.Portfolio)
			{
				if(CheckConsistency)
					throw new InvalidOperationException(Resources.CachePortfolioCacheAndGitventPortfolioDifferent);
			}

			var num = wait ? _idGenerator.GetLong() : 0L;
			var opt = portfolio.TradingOptions;
			// Captured now so the queued steps use the options as they are at call time, even if
			// the portfolio changes before the queue runs.
			var optId = portfolio.TradingOptionsId;

			if(extended && opt != null)
			{
				AddToQueue(num, db => db.Execute(opt.Save));
				AddToQueue(num, db => db.SaveSecurityRoutes(opt));
			}

			AddToQueue(num, db => db.Execute(portfolio.Save));

			// With extended set, the queue order is: options and routes, portfolio row, portfolio
			// extensions, then a delete of the old options row. That delete is queued only when
			// the options were removed but the portfolio still holds an id.
			if(extended)
			{
				AddToQueue(num, db => db.SavePortfolioExts(portfolio));

				if(opt == null && optId != null)
					AddToQueue(num, db => db.TradingOptions.Where(item => item.Id == optId).Delete());
			}

			if(wait)
				Wait(num);
		}

		#endregion

		#region Position

		/// <summary>
		/// Handled like orders and trades: duplicates throw only under CheckConsistency and are
		/// always queued for the database.
		/// </summary>
		public void Save(Position position, bool wait = false)
		{
			if(!GetPortfolioCache(position.AccountID).TryAdd(position))
			{
				if(CheckConsistency)
					throw new InvalidOperationException(Resources.CacheTradeAlreadyExistsInCache);
			}

			AddToQueue(db => db.Execute(position.Save), wait);
		}
		#endregion

		/// <summary>
		/// Only the database row is deleted; the trade stays in its PortfolioCache.
		/// </summary>
		public void Remove(MyTrade trade)
		{
			AddToQueue(db => db.Execute(trade.Delete), false);
		}

		/// <summary>
		/// These clears empty whole tables without waiting and leave in-memory portfolio caches
		/// untouched.
		/// </summary>
		public void ClearHistoryTrades()
		{
			AddToQueue(db => db.HistoryMyTrades.Delete(), false);
		}

		public void ClearMyTrades()
		{
			AddToQueue(db => db.MyTrades.Delete(), false);
		}

		public void ClearOrders()
		{
			AddToQueue(db => db.Orders.Delete(), false);
		}

		private PortfolioCache GetPortfolioCache(string accountId)
		{
			return GetPortfolioCache(accountId, key =>
				throw new InvalidOperationException(Resources.CachePortfolioNotFoundForAccountId_ + key + Resources.CreatePortfolioWasForbidden));
		}

		/// <summary>
		/// The lock makes the lookup and creation one step, so concurrent callers for the same
		/// account get a single PortfolioCache. A portfolio missing from the database comes from
		/// create, which may throw instead.
		/// </summary>
		private PortfolioCache GetPortfolioCache(string accountId, Func<string, Portfolio> create)
		{
			if(accountId == null)
				throw new ArgumentNullException(Resources.CacheAccountCannotBeNull);

			lock(_caches.SyncRoot)
			{
				var cache = _caches.TryGetValue(accountId);

				if(cache != null)
					return cache;

				cache = ProcessDb(db =>
				{
					var portfolio = db.Portfolios.FirstOrDefault(p => p.AccountID == accountId) ?? create(accountId);

					if(portfolio.TradingOptionsId != null)
						portfolio.TradingOptions = TryGetTradingOptions(db, portfolio.TradingOptionsId.Value);

					return new PortfolioCache(this, portfolio, db);
				});

				// Only a non-null cache is stored, so a later call will try again to load it.
				if(cache != null)
					_caches.Add(accountId, cache);

				return cache;
			}
		}
	}
}
