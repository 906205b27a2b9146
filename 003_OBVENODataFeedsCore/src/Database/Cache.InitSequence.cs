/*
 * Loads the cache from a database connection at start-up. A server copies the stored last
 * external, order and trade ids, adds defaults, loads every entity group in a fixed order, then
 * calls the OnInit hook; other instances load only settings, exchanges and portfolios and then
 * attach portfolio groups.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using JetBrains.Annotations;
using LinqToDB;
using MoreLinq;
using Utils.Common;
using Utils.Common.Attributes;
using Utils.Common.Logging;

namespace OBVENO.DataFeedsCore.Database
{
	public abstract partial class Cache<TConnection> : BaseLoggerSource, ICache, IEntityFactory where TConnection : class, IDatabaseManager
	{
		/// <summary>
		/// Both paths return 0.
		/// </summary>
		protected virtual int Init([NotNull] TConnection db)
		{
			if (_isServer)
			{
				LoggerHelper.LogInfo(this, "Make update from cache files if exists");
				LastExtId = db.LastExtId;
				LastOrderId = db.LastOrderId;
				LastTradeId = db.LastTradeId;
				AddDefaults(db);
				InitSettings(db);
				InitExchanges(db);
				InitInstrumentExchanges(db);
				InitSecurities(db);
				InitSecurityMargins(db);
				InitUserRoles(db);
				InitCommissionGroups(db);
				InitUserGroups(db);
				InitUsers(db);
				InitPortfolios(db);
				InitPortfolioViewers(db);
				OnInit(db);
				return 0;
			}

			InitSettings(db);
			InitExchanges(db);
			InitInstrumentExchanges(db);
			InitPortfolios(db);

			// Groups are read after InitPortfolios so that _caches already holds their parent
			// portfolios; a group whose ParentAccountId is not cached is skipped.
			var accounts = db.PortfolioGroups.ToArray();
			foreach (var account in accounts)
			{
				if (_caches.TryGetValue(account.ParentAccountId, out var c))
				{
					c.Portfolio.Accounts.Add(account);
				}
			}

			return 0;
		}
	}
}
