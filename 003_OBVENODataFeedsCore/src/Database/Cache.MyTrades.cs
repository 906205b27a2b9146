/*
 * Looks up one own trade by its string Id and returns the first match, or null when none exists.
 */
using System.Linq;
using OBVENO.DataFeedsCore.Database.Remoting;
using LinqToDB;
using Order = OBVENO.DataFeedsCore.Database.Remoting.Order;

namespace OBVENO.DataFeedsCore.Database
{
    public partial class Cache
    {
        // my trades
        public MyTrade GetMyTade(string tradeId)
        {
            return WithConnection(db => db.MyTrades.FirstOrDefault(t => t.Id == tradeId));
        }
    }
}
