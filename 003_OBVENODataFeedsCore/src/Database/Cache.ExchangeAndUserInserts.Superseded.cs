/*
 * Reads and writes securities, margins, exchanges with their working times, user roles with their
 * rights, and user groups with their trading options, each step through GetDatabase. Writes upsert
 * the parent row first and then replace its child rows: every existing child keyed to the parent
 * is deleted and the current collection is inserted. For roles and groups, the identity callback
 * stores the id on the object and records it in _userRoles or _userGroups.
 */
namespace OBVENO.DataFeedsCore.Database
{
	using global::OBVENO.DataFeedsCore;
	using LinqToDB;
	using System;
	using System.Linq;
	using Utils.Common.Logging;

	public abstract partial class Cache<TConnection> : BaseLoggerSource, ICache, IEntityFactory, ILoggerSource
		where TConnection : class, IDatabaseManager
	{
		#region Methods

		#region Security

		public string[] GetExchangeSecurities(string exchange)
			=> GetDatabase<string[]>(db => db.Securities.Where(e => e.Exchange == exchange).Select(e => e.SecurityId).ToArray());

		public Security GetSecurity(string key)
			=> GetDatabase(db => db.Securities.FirstOrDefault(e => e.SecurityId == key));

		public void InsertSecurity(Security security)
			=> GetDatabase(db => InsertOrUpdate(db, security));

		#endregion Security

		#region Margin

		public void InsertSecurityMargin(SecurityMargin margin)
			=> GetDatabase(db => InsertOrUpdate(db, margin));

		#endregion Margin

		#region Exchange

		/// <summary>
		/// An unknown code returns null unless create is given; the created exchange is returned
		/// without being stored. A known exchange gets its working times loaded, sorted by
		/// StartDay.
		/// </summary>
		public Exchange GetExchange(string code, Func<string, Exchange> create = null)
			=> GetDatabase(db =>
			{
				var result = db.Exchanges.FirstOrDefault(e => e.Code == code);

				if (result == null)
				{
					this.LogWarn(AddingCache, code);
					if (create == null)
					{
						return null;
					}
					result = create(code);
				}
				else
				{
					result.WorkingTimes = db.WorkingTimes
						.Where(e => e.Exchange == code)
						.OrderBy(e => e.StartDay).ToList();
				}
				return result;
			});

		public Exchange InsertExchange(Exchange exchange)
		{
			GetDatabase(db => InsertOrUpdate(db, exchange));
			// This runs after the upsert, so the exchange row exists before its working times are
			// rewritten. Each item's Exchange is overwritten with the parent code.
			GetDatabase(db =>
			{
				db.WorkingTimes.Where(e => e.Exchange == exchange.Code).Delete();
				foreach (var item in exchange.WorkingTimes)
				{
					item.Exchange = exchange.Code;
					Insert(db, item);
				}
			});
			return exchange;
		}

		public void InsertInstrumentExchange(InstrumentExchange instrumentExchange)
			=> GetDatabase(db => InsertOrUpdate(db, instrumentExchange));

		public void DeleteExchange(Exchange exchange)
			=> GetDatabase((db) => ((IDatabaseManager)db).Delete(exchange));

		public void DeleteInstrumentExchange(InstrumentExchange instrumentExchange)
			=> GetDatabase((db) => ((IDatabaseManager)db).Delete(instrumentExchange));

		#endregion Exchange

		#region UserRole

		public void InsertUserRole(UserRole role)
		{
			GetDatabase(db => InsertWithIdentityOrUpdate(db, role,
				(t) => t.Id,
				(t, id) =>
				{
					t.Id = id;
					_userRoles.Add(id, t);
				}));
			GetDatabase(db =>
			{
				// This relies on role.Id having been set by the first step. Rights are rewritten
				// in full rather than merged.
				db.UserRoleRights.Where(e => e.UserRoleId == role.Id).Delete();
				foreach (var item in role.Rights)
				{
					Insert(db, new UserRoleRight { UserRoleId = role.Id, Action = item });
				}
			});
		}

		#endregion UserRole

		#region UserGroup

		public void InsertUserGroup(UserGroup group, TradingOptions opt)
		{
			// Options are saved first because the group row, saved later, needs their id in
			// TradingOptionsId.
			GetDatabase(db => InsertWithIdentityOrUpdate(db, opt,
				(t) => t.Id,
				(t, id) =>
				{
					t.Id = id;
					group.TradingOptionsId = id;
				}));
			GetDatabase(db =>
			{
				db.SecurityRoutes.Where(e => e.TradingOptionsId == opt.Id).Delete();
				foreach (var item in opt.SecurityRoutes.GetRoutes())
				{
					Insert(db, item);
				}
			});
			GetDatabase(db => InsertWithIdentityOrUpdate(db, group,
				(t) => t.Id,
				(t, id) =>
				{
					t.Id = id;
					_userGroups.Add(id, t);
				}));
			GetDatabase(db =>
			{
				// Group exchanges are stored by exchange Code only.
				db.GroupExchanges.Where(e => e.GroupId == group.Id).Delete();
				foreach (var item in group.Exchanges)
				{
					Insert(db, new GroupExchange { Exchange = item.Code, GroupId = group.Id });
				}
			});
		}

		#endregion UserGroup

		#endregion Methods
	}
}
