/*
 * Reads historical orders, own trades and closed history trades through WithConnection, each call
 * returning a finished array sorted by time. The range queries share one pattern: a time window
 * and ordering applied to the table, then optional account and security filters, where a null list
 * means no filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore.Database.Remoting;
using LinqToDB;
using Order = OBVENO.DataFeedsCore.Database.Remoting.Order;
using MyTrade = OBVENO.DataFeedsCore.Database.Remoting.MyTrade;

namespace OBVENO.DataFeedsCore.Database
{
    public partial class Cache
    {
        // hstory data

        public Order[] GetOrdersHistory(DateTime from, DateTime to, IEnumerable<string> accounts, IEnumerable<string> securities)
        {
            return WithConnection(
                db =>
                {
                    // The lower bound compares full timestamps, but the upper bound compares only
                    // the date part, so the whole of day `to` is included: with `to` at midnight,
                    // a row at 23:59 that same day still matches. Because result is typed
                    // IEnumerable, the later Where calls run as LINQ to Objects over the fetched
                    // rows.
                    IEnumerable<Order> result =
                        db.Orders.Where(
                            t => t.Time >= @from
                                        && t.Time.Date <= to)
                            .OrderBy(t => t.Time);

                    // A null list skips this filter, while an empty list matches nothing.
                    if (accounts != null)
                        result = result.Where(t => accounts.Contains(t.AccountID));

                    if (securities != null)
                        result = result.Where(t => securities.Contains(t.SecurityId));

                    return result.ToArray();
                });
        }

        public MyTrade[] GetMyTradesHistory(DateTime from, DateTime to, IEnumerable<string> accounts, IEnumerable<string> securities)
        {
            return WithConnection(
                db =>
                {
                    IEnumerable<MyTrade> result = db.MyTrades.Where(
                            t => t.Time >= @from
                                        && t.Time.Date <= to)
                        .OrderBy(t => t.Time);

                    if (accounts != null)
                        result = result.Where(t => accounts.Contains(t.AccountID));

                    if (securities != null)
                        result = result.Where(t => securities.Contains(t.SecurityId));

                    return result.ToArray();
                });
        }

        /// <summary>
        /// Returns this account's trades whose Id, read as a number, is greater than tradeId, in
        /// time order.
        /// </summary>
        public MyTrade[] GetMyTradesHistory(string accountId, long tradeId)
        {
            return WithConnection(
                db => db.MyTrades
                    .Where(t => t.AccountID == accountId && long.Parse(t.Id) > tradeId)
                    .OrderBy(t => t.Time)
                    .ToArray());
        }

        public HistoryMyTrade[] GetHistoryMyTradesHistory(DateTime from, DateTime to, IEnumerable<string> accounts, IEnumerable<string> securities)
        {
            return WithConnection(
                db =>
                {
                    // A trade is kept only if it opened on or after `from` and closed on or before
                    // the date of `to`. Results are sorted by close time, not open time.
                    IEnumerable<HistoryMyTrade> result = db.HistoryMyTrades.Where(
                            t => t.OpenTime >= @from
                                       && t.CloseTime.Date <= to)
                        .OrderBy(t => t.CloseTime);

                    if (accounts != null)
                        result = result.Where(t => accounts.Contains(t.AccountID));

                    if (securities != null)
                        result = result.Where(t => securities.Contains(t.SecurityId));

                    return result.ToArray();
                });
        }
    }
}
