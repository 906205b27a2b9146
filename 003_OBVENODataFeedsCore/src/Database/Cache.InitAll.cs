/*
 * Loads cached state from the database in one WithConnection call, with isServer choosing between
 * a server set and a client set of loaders. The server path first copies the last ext, order and
 * trade id counters from the database, then fills defaults and the server-side caches. The client
 * path loads settings, exchanges, instrument exchanges and portfolios, and then links portfolio
 * groups to their parents.
 */
using System.Linq;
using OBVENO.DataFeedsCore.Database.Remoting;
using LinqToDB;
using Order = OBVENO.DataFeedsCore.Database.Remoting.Order;
using MyTrade = OBVENO.DataFeedsCore.Database.Remoting.MyTrade;
using Security = OBVENO.DataFeedsCore.Database.Remoting.Security;
using Utils.Common.Logging;

namespace OBVENO.DataFeedsCore.Database
{
    public partial class Cache
    {
        public void InitAll(bool isServer)
        {
            WithConnection(
                db =>
                    {
                        if (isServer)
                        {
                            this.LogInfo("Init database for server connection...");

                            LastExtId = db.LastExtId;
                            LastOrderId = db.LastOrderId;
                            LastTradeId = db.LastTradeId;

                            AddDefaults(db);
                            InitSettings(db);
                            InitExchanges(db);
                            InitSecurityMargins(db);
                            InitUserRoles(db);
                            InitCommissionGroups(db);
                            InitUserGroups(db);
                            InitUsers(db);
                            InitPortfolioViewers(db);
                            InitConnectors(db);
                        }
                        else
                        {
                            InitSettings(db);
                            InitExchanges(db);
                            InitInstrumentExchanges(db);
                            InitPortfolios(db);

                            // Each group is added to the Accounts of its parent's cached
                            // portfolio. A group whose parent account is not found in _caches is
                            // skipped by the null check.
                            foreach (var group in db.PortfolioGroups.ToArray())
                            {
                                var parent = _caches.TryGetValue(group.ParentAccountId);
                                parent?.Portfolio.Accounts.Add(group);
                            }
                        }

                        // InitAll ignores this value and returns nothing.
                        return 0;
                    });
        }
    }
}
