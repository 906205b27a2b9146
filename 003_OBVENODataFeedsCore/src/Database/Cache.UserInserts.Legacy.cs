/*
 * Persists users, roles, user groups with their trading options and commission groups, keeping
 * in-memory dictionaries in step with the ids the database hands back. Each parent is saved first
 * so its id exists before child rows reference it. Child rows are replaced by deleting the old set
 * and inserting the current one. Group hierarchy lookups run over the cached dictionaries through
 * HasParent, while users and settings are read from the database.
 */
using System;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;
using OBVENO.DataFeedsCore.Commissions;
using Utils.Common.Logging;

namespace OBVENO.DataFeedsCore.Database
{
    public partial class Cache : BaseLoggerSource, IEntityFactory
    {
        #region IEntityFactory implementation
        public void InsertUserRole(UserRole role)
        {
            // The callback stores the id it receives on the role and caches the role under it, so
            // role.Id is set before the rights below use it.
            ProcessDb(db => InsertWithIdentityOrUpdate(db, role, t => t.Id, (t, id) =>
            {
                t.Id = id;
                _userRoles.Add(id, t);
            }));

            ProcessDb(db =>
            {
                // Old rights are deleted, then one row per entry in Rights is inserted; an empty
                // Rights leaves the role with none stored.
                db.UserRoleRights.Delete(s => s.UserRoleId == role.Id);

                foreach (var right in role.Rights)
                {
                    Insert(db, new UserRoleRight
                    {
                        UserRoleId = role.Id,
                        Action = right
                    });
                }
            });
        }

        public UserGroup[] GetDescendantGroups(UserGroup parent)
        {
            return _userGroups.Values.Where(g => HasParent(g.Id, parent.Id)).ToArray();
        }

        public User[] GetUsers(UserGroup group)
        {
            return ProcessDb(db =>
            {
                var groups = _userGroups.Values.Where(g => HasParent(g.Id, group.Id)).Select(g => g.Id).ToArray();

                // Matching user ids come from one query, then each user is loaded with GetUser(db,
                // id) on the same connection.
                return db.Users.Where(u => groups.Contains(u.GroupId)).Select(u => u.Id).ToArray()
                    .Select(id => GetUser(db, id)).ToArray();
            });
        }

        public void InsertUser(User user)
        {
            ProcessDb(db => InsertWithIdentityOrUpdate(db, user, t => t.Id, (t, id) =>
            {
                t.Id = id;
                _users.Add(id, t);
            }));
        }

        public User GetUser(string login)
        {
            return ProcessDb(db =>
            {
                var id = db.Execute<long?>("SELECT id FROM users WHERE login = @login", new { login });

                // An unknown login yields null rather than an exception.
                if (id == null)
                    return null;

                return GetUser(id.Value);
            });
        }

        public User GetUser(long id)
        {
            return ProcessDb(db => GetUser(db, id));
        }

        public void InsertGroupTradingOption(UserGroup group, TradingOptions opt)
        {
            // Options are saved before the group so the callback can copy their id into
            // group.TradingOptionsId, which is then stored with the group.
            ProcessDb(db => InsertWithIdentityOrUpdate(db, opt, t => t.Id, (t, id) =>
            {
                t.Id = id;
                group.TradingOptionsId = id;
            }));

            ProcessDb(db =>
            {
                // Routes here, and exchanges below, are replaced by keying on the owner's id, so
                // each step must follow the save that sets that id.
                db.SecurityRoutes.Delete(sec => sec.TradingOptionsId == opt.Id);
                foreach (var sec in opt.SecurityRoutes.GetRoutes())
                    Insert(db, sec);
            });

            ProcessDb(db => InsertWithIdentityOrUpdate(db, group, t => t.Id, 
                (t, id) =>
                {
                    t.Id = id;
                    _userGroups.Add(id, t);
                }
            ));

            ProcessDb(db =>
            {
                db.GroupExchanges.Delete(g => g.GroupId == group.Id);
                foreach (var exangeCode in group.Exchanges)
                    Insert(db, new GroupExchange{
                        Exchange = exangeCode.Code,
                        GroupId = group.Id
                    }
                );
            });
        }
        #endregion

        public string GetConnectionSetting(string name)
        {
            // Null both when no setting has this code and when its Value is null.
            return ProcessDb(k => k.GetTable<SettingsItem>().FirstOrDefault(s => s.Code == name))?.Value;
        }

        private CommissionGroup GetCommissionGroup(Portfolio portfolio)
        {
            return ProcessDb(db =>
            {
                var cg = db.GetCommissionGroupByPortfolio(portfolio.AccountID);
                // A portfolio whose AccountID maps to no commission group yields null.
                if (cg == null)
                    return null;

                return TryGetCommissionGroup(cg.Value);
            });
        }

        public CommissionGroup[] GetCommissionGroups(UserGroup group)
        {
            return _commissionGroups.Values.Where(g => HasParent(g.GroupId, group.Id)).ToArray();
        }

        public void InsertGroupCommissionGroup(UserGroup group, CommissionGroup commissionGroup)
        {
            ProcessDb(db => InsertWithIdentityOrUpdate(db, commissionGroup, t => t.Id, (t, id) =>
            {
                t.Id = id;
                _commissionGroups.Add(id, t);
            }));

            ProcessDb(db =>
            {
                db.CommissionGroupItems.Delete(g => g.GroupId == commissionGroup.Id);
                foreach (var item in commissionGroup.Rules)
                {
                    // Every rule is linked to the commission group's id before insertion,
                    // overriding whatever GroupId it carried.
                    item.GroupId = commissionGroup.Id;
                    Insert(db, item);
                }
            });
        }
    }
}
