/*
 * Looks up single orders by external id and returns null when no order matches.
 */
using System.Linq;
using OBVENO.DataFeedsCore.Database.Remoting;
using LinqToDB;
using Order = OBVENO.DataFeedsCore.Database.Remoting.Order;

namespace OBVENO.DataFeedsCore.Database
{
    public partial class Cache
    {
        // orders
        public Order GetOrder(long extId)
        {
            return WithConnection(
                db => db.Orders.FirstOrDefault(o => o.ExtId == extId));
        }

        /// <summary>
        /// Matches either ExtId or UserExtId. When several rows match, no ordering decides which
        /// one comes first.
        /// </summary>
        public Order GetOrderByExecutionId(long extId)
        {
            return WithConnection(
                db => db.Orders.FirstOrDefault(o => o.ExtId == extId || o.UserExtId == extId));
        }
    }
}
