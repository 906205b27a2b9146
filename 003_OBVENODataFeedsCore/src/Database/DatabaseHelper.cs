/*
 * Computes running daily profit and loss from stored trades, split into real trades (whose order
 * has a routed account) and emulated ones. Days are walked from the first trade to today. Each
 * trade is fed, in time order, into a queue kept per account and security. The PnL and commission
 * that the queue returns are added to totals that carry over from day to day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore.Statistics;
using LinqToDB;
using Utils.Common.Collections;
using Utils.Common.Logging;

namespace OBVENO.DataFeedsCore.Database
{
    public static class DatabaseHelper
    {
        /// <summary>
        /// Each returned record holds totals accumulated since the start, not that day's change
        /// alone.
        /// </summary>
        public static IEnumerable<ServerPnL> CalcPnL(this DatabaseManager db)
        {
            // These queues outlive a single day, so a position opened on one day can be matched by
            // a trade on a later day.
            var emulationMyTradeQueueses = new Dictionary<string, Dictionary<string, MyTradeQueue>>();
            var realMyTradeQueueses = new Dictionary<string, Dictionary<string, MyTradeQueue>>();

            var sList = new List<ServerPnL>();

            // ToDictionary throws if two securities share an id.
            var securities = db.Securities.ToArray().ToDictionary(s => s.SecurityId);

            LoggerHelper.LogDebug(db, "Securities size is {0} elements", securities.Count);

            var lastPnL = db.ServerPnL.OrderByDescending(pnL => pnL.Date).FirstOrDefault();

            LoggerHelper.LogDebug(db, "Last pnl is {0}", lastPnL);

            lastPnL = null;

            // The walk starts on the day of the earliest trade. Without trades it starts on
            // 2015-01-01 and yields only days with zero totals, so the result is empty.
            var start = db.MyTrades.OrderBy(t => t.Time).FirstOrDefault()?.Time.Date ?? new DateTime(2015, 1, 1);

            var serverPnL = new ServerPnL();

            for (var date = start; date <= DateTime.Now.Date; date = date.AddDays(1))
            {
                LoggerHelper.LogDebug(db, "Searching {0}", date);

                var tradesAndIsRealFlags = lastPnL != null
                    ? db.MyTrades
                        .Where(t => t.Time.Date == date || t.OpenVolume > 0)
                        .OrderBy(t => t.Time)
                        .Select(t => new { Trade = t, IsReal = t.Order.RoutedAccountId != null })
                        .ToArray()
                    : db.MyTrades
                        .Where(t => t.Time.Date == date)
                        .OrderBy(t => t.Time)
                        .Select(t => new { Trade = t, IsReal = t.Order.RoutedAccountId != null })
                        .ToArray();

                LoggerHelper.LogDebug(db, "Found {0} trades", tradesAndIsRealFlags.Length);

                // On the first pass Date still holds its default value, so the record takes the
                // start day.
                if (serverPnL.Date == DateTime.MinValue)
                    serverPnL.Date = date;

                // The finished record is stored and a new one begins from the same totals. For
                // example, a RealPnL of 100 on day one and -30 from day two's trades gives day two
                // a RealPnL of 70.
                if (date != serverPnL.Date)
                {
                    sList.Add(serverPnL);

                    serverPnL = new ServerPnL
                    {
                        Date = date,
                        EmulationPnL = serverPnL.EmulationPnL,
                        EmulationCommission = serverPnL.EmulationCommission,
                        RealPnL = serverPnL.RealPnL,
                        RealCommission = serverPnL.RealCommission
                    };
                }

                foreach (var x in tradesAndIsRealFlags)
                {
                    var myTrade = x.Trade;
                    // The indexer throws if a trade refers to a security not loaded above.
                    myTrade.Security = securities[myTrade.SecurityId];

                    // Since lastPnL is null here, each trade enters its queue with its full volume
                    // open.
                    if (lastPnL == null)
                        myTrade.OpenVolume = myTrade.Volume;

                    var historyMyTrades = (x.IsReal ? realMyTradeQueueses : emulationMyTradeQueueses)
                        .GetOrAdd(myTrade.AccountID, k => new Dictionary<string, MyTradeQueue>())
                        .GetOrAdd(myTrade.SecurityId, k => new MyTradeQueue())
                        .Process(myTrade);

                    foreach (var pnl in historyMyTrades)
                    {
                        if (x.IsReal)
                        {
                            serverPnL.RealPnL += pnl.PnL;
                            // A missing commission counts as zero.
                            serverPnL.RealCommission += pnl.Commission ?? 0;
                        }
                        else
                        {
                            serverPnL.EmulationPnL += pnl.PnL;
                            serverPnL.EmulationCommission += pnl.Commission ?? 0;
                        }
                    }
                }

                LoggerHelper.LogDebug(db, "ServerPnL is {0}", serverPnL);
            }

            // Because totals are cumulative, this drops the leading days before any result is
            // booked. It also drops any later day whose four totals all net to exactly zero.
            sList.RemoveAll(pnL => pnL.EmulationPnL == 0 && pnL.EmulationCommission == 0 && pnL.RealPnL == 0 && pnL.RealCommission == 0);

            return sList;
        }
    }
}
