/*
 * Persists users, commission groups, settings, orders, trades and portfolios, and reads users,
 * settings and commission groups back, with each database step wrapped in its own ProcessDb call.
 * Identity-based saves copy the generated id onto the entity through a callback. For users and
 * commission groups, that callback also registers the entity in an in-memory dictionary. Child
 * rows such as commission rules, security routes and portfolio accounts are replaced by deleting
 * the stored ones and inserting the current ones. That replacement runs in a later ProcessDb call
 * than the parent save, so the parent's id is already set.
 */
using System.Collections.Concurrent;
using System.Linq;
using OBVENO.DataFeedsCore.Commissions;
using OBVENO.DataFeedsCore.Exceptions;
using LinqToDB;
using MoreLinq;
using Utils.Common.Logging;

namespace OBVENO.DataFeedsCore.Database
{
    public abstract partial class Cache<TConnection> : BaseLoggerSource, ICache, IEntityFactory
        where TConnection : class, IDatabaseManager
    {
        #region ICache Members

        #region Users

        public User[] GetUsers(UserGroup group)
        {
            return ProcessDb(db =>
            {
                // Collects the ids of cached groups for which HasParent(g.Id, group.Id) is true;
                // users are then matched on membership in this array.
                var groups = _userGroups.Values.Where(
                    g => HasParent(g.Id, group.Id)).Select(g => g.Id).ToArray();

                // Only ids are read from the table, and each user is then loaded through
                // GetUser(db, i) on the same connection.
                return db.Users.Where(t => groups.Contains(t.GroupId)).Select(t => t.Id).ToArray().Select(i => GetUser(db, i)).ToArray();
            });
        }

        public User GetUser(string login)
        {
            // Yields null when no row has this login; otherwise the user is loaded by id through
            // GetUser(long), which makes a second ProcessDb call.
            return ProcessDb(db => db.Users.Where(x => x.Login == login).FirstOrDefault()?.Id is { } id ? GetUser(id) : null);
        }

        public User GetUser(long id)
        {
            return ProcessDb(db => GetUser(db, id));
        }

        public virtual void SaveUser(User user)
        {
            ProcessDb(db => InsertWithIdentityOrUpdate(db, user, t => t.Id, (t, id) =>
                {
                    // The new id is written onto the user before it is stored in _users under that
                    // id.
                    t.Id = id;
                    _users.Add(id, t);
                }));
        }

        #endregion Users

        #region Commissions

        public CommissionGroup TryGetCommissionGroupByPortfolio(Portfolio portfolio)
        {
            return ProcessDb(db =>
                db.GetCommissionGroupByPortfolio(portfolio.AccountID) is { } id
                    ? TryGetCommissionGroup(id)
                    : null);
        }

        public void SaveCommissionGroup(CommissionGroup commissionGroup)
        {
            ProcessDb(db => InsertWithIdentityOrUpdate(db, commissionGroup, t => t.Id, (t, id) =>
                {
                    t.Id = id;
                    _commissionGroups.Add(id, t);
                }));

            ProcessDb(db =>
            {
                // Rules are replaced wholesale, keyed on the group id set by the save above, and
                // each rule is stamped with that id before insertion.
                db.CommissionGroupItems.Delete(t => t.GroupId == commissionGroup.Id);

                foreach (var commissionGroupItem in commissionGroup.Rules)
                {
                    commissionGroupItem.GroupId = commissionGroup.Id;

                    Insert(db, commissionGroupItem);
                }
            });
        }

        #endregion Commissions

        public void SetSetting(string name, string value)
        {
            ProcessDb(db => InsertOrUpdate(db, new SettingsItem { Name = name, Value = value }));
        }

        public string GetSetting(string name)
        {
            // A missing setting gives null rather than throwing.
            return ProcessDb(db => db.Settings.FirstOrDefault(x => x.Name == name))?.Value;
        }

        #region Orders

        public void SaveOrder(Order order)
        {
            ProcessDb(db => InsertOrUpdate(db, order));
        }

        public void SaveMyTrade(MyTrade trade)
        {
            ProcessDb(db => InsertOrUpdate(db, trade));
        }

        public void SaveMyTradeHistory(HistoryMyTrade trade)
        {
            // History trades get their generated id but, unlike users, are not added to any cache.
            ProcessDb(db => InsertWithIdentityOrUpdate(db, trade, t => t.Id, (t, id) => t.Id = id));
        }

        #endregion Orders

        #region Portfolios

        public void SavePortfolio(Portfolio portfolio)
        {
            var opt = portfolio.Options;

            // Options and their routes are saved first so that TradingOptionsId is known before
            // the portfolio row is written.
            if (opt != null)
            {
                ProcessDb(db => InsertWithIdentityOrUpdate(db, opt, t => t.Id, (t, id) =>
                    {
                        t.Id = id;
                        portfolio.TradingOptionsId = id;
                    }));

                ProcessDb(db =>
                {
                    // Uses opt.Id, which the identity save above has just filled in.
                    db.SecurityRoutes.Delete(t => t.TradingOptionsId == opt.Id);

                    foreach (var securityRoute in opt.SecurityRoutes.GetRoutes())
                    {
                        Insert(db, securityRoute);
                    }
                });
            }

            ProcessDb(db =>
            {
                portfolio.CommissionRulesGroup?.SaveState();

                // Without options, the reference is cleared so the portfolio row does not keep an
                // earlier options id.
                if (opt == null)
                    portfolio.TradingOptionsId = null;

                InsertOrUpdate(db, portfolio);
            });

            ProcessDb(db =>
            {
                // Account rows under this portfolio are deleted and rewritten from
                // portfolio.Accounts.
                db.PortfolioGroups.Delete(t => t.ParentAccountId == portfolio.AccountID);

                foreach (var portfolioGroup in portfolio.Accounts)
                {
                    Insert(db, portfolioGroup);
                }
            });
        }

        #endregion Portfolios

        #endregion ICache Members
    }
}
