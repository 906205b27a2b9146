/*
 * Seeds one security, one order routed to a broker account and six fills over two days, then
 * checks the daily rows CalcPnL returns for their dates, emulated PnL and real PnL with
 * commission.
 */
using System;
using System.Linq;

using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Database;

using Xunit;

namespace Tests.Database
{
    /// <summary>The server PnL history from the MyTrade table.</summary>
    public class CalcPnLTests
    {
        [Fact]
        public void CalcPnL_StartsOnTheFirstTradeDayAndMatchesEachDayInTimeOrder()
        {
            var day = DateTime.Today.AddDays(-2);
            using (var db = new DatabaseManager(TestDb.Provider, TestDb.Create()))
            {
                db.Initialize();
                db.Insert(new Security { SecurityId = "X", Code = "X", Exchange = "N/A", TickSize = 1, TickCost = 1 });
                // Order R carries a routed account; fills with OrderId "-" have no order row.
                db.Insert(new Order { ExtId = 1, Id = "R", AccountID = "A", SecurityId = "X", RoutedAccountId = "broker", Time = day });
                // Row order differs from time order: the table's first row is on the second day, and
                // on the first day the dearer buy comes first by id but second by time.
                db.Insert(new MyTrade { Id = "1", OrderId = "-", AccountID = "A", SecurityId = "X", OrderDirection = OrderDirections.Sell, Price = 120, Volume = 1, Time = day.AddDays(1).AddHours(10) });
                db.Insert(new MyTrade { Id = "2", OrderId = "-", AccountID = "A", SecurityId = "X", OrderDirection = OrderDirections.Buy, Price = 105, Volume = 1, Time = day.AddHours(11) });
                db.Insert(new MyTrade { Id = "3", OrderId = "-", AccountID = "A", SecurityId = "X", OrderDirection = OrderDirections.Buy, Price = 100, Volume = 1, Time = day.AddHours(10) });
                db.Insert(new MyTrade { Id = "4", OrderId = "-", AccountID = "A", SecurityId = "X", OrderDirection = OrderDirections.Sell, Price = 110, Volume = 1, Time = day.AddHours(12) });
                db.Insert(new MyTrade { Id = "5", AccountID = "A", SecurityId = "X", OrderId = "R", OrderDirection = OrderDirections.Buy, Price = 50, Volume = 1, Time = day.AddDays(1).AddHours(9) });
                db.Insert(new MyTrade { Id = "6", AccountID = "A", SecurityId = "X", OrderId = "R", OrderDirection = OrderDirections.Sell, Price = 53, Volume = 1, Time = day.AddDays(1).AddHours(11), Commission = 1 });

                var pnl = db.CalcPnL().ToArray();

                Assert.Equal(new[] { day, day.AddDays(1) }, pnl.Select(p => p.Date));
                // In time order the first day buys 100, buys 105 and sells 110; matching the
                // oldest buy gives 110 - 100 = 10, where id order would give 5.
                Assert.Equal(10, pnl[0].EmulationPnL);
                // Day two's emulated figure adds the carried 105 long, sold at 120, to day one's
                // 10: 10 + 15 = 25. Order R's buy at 50 and sell at 53 give real 3, with
                // commission 1.
                Assert.Equal((25m, 3m, 1m), (pnl[1].EmulationPnL, pnl[1].RealPnL, pnl[1].RealCommission));
            }
        }
    }
}
