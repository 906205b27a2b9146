/*
 * Feeds one order and five fills into StatisticsManager and DbStatisticsManager and checks the
 * round trips they match, the figure rows and the equity curve. For the database manager it also
 * checks what a second or restarted Cache reloads and how Remove rebuilds the history. The
 * database tests save the portfolio and security to the cache before any statistics are processed,
 * and wait on the cache before opening another one on the same database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Database;
using OBVENO.DataFeedsCore.Statistics;

using Xunit;

namespace Tests.Database
{
    /// <summary>StatisticsManager (its collections are 002's ThreadSafeObservableCollection) and DbStatisticsManager.</summary>
    public class StatisticsTests
    {
        /// <summary>
        /// A point is 4 ticks of 12.5, so one point on one contract is worth 50: the exit from 100
        /// to 101 gives +50.
        /// </summary>
        private static readonly Security Es = new Security { SecurityId = "ES@CME", Code = "ES", Exchange = "CME", TickSize = 0.25m, TickCost = 12.5m };
        private static readonly DateTime Day = DateTime.UtcNow.Date;

        /// <summary>
        /// Commission equals volume, so the five fills cost 2 + 1 + 1 + 1 + 1 = 6; hours past 24
        /// fall on the next day (34 is 10:00 the next day).
        /// </summary>
        private static MyTrade Fill(Portfolio portfolio, string id, OrderDirections side, decimal price, decimal volume, double hours)
            => new MyTrade { Id = id, OrderId = id, Portfolio = portfolio, Security = Es, OrderDirection = side, Price = price, Volume = volume, Time = Day.AddHours(hours), Commission = volume };

        // Long 2 @100 closed by 1 @101 (+50) and 1 @99 (-50); next day short 1 @100 covered @98 (+100).
        private static MyTrade[] Fills(Portfolio portfolio) => new[]
        {
            Fill(portfolio, "1", OrderDirections.Buy, 100, 2, 10), Fill(portfolio, "2", OrderDirections.Sell, 101, 1, 11),
            Fill(portfolio, "3", OrderDirections.Sell, 99, 1, 12), Fill(portfolio, "4", OrderDirections.Sell, 100, 1, 34),
            Fill(portfolio, "5", OrderDirections.Buy, 98, 1, 35),
        };

        [Fact]
        public void StatisticsManager_MatchesFillsFromAWorkerThreadIntoRoundTripsFiguresAndEquity()
        {
            var manager = new StatisticsManager();
            var portfolio = new Portfolio { AccountID = "S1" };
            // Processing runs on a pool thread; the collections are read here only after Wait
            // returns.
            Task.Run(() =>
            {
                manager.Process(new Order { ExtId = 1, Portfolio = portfolio, Security = Es, Time = Day });
                foreach (var fill in Fills(portfolio))
                    manager.Process(fill);
            }).Wait();

            Assert.Single(manager.Orders);
            Assert.Equal(5, manager.MyTrades.Count);
            Assert.Equal(new[] { 50m, -50m, 100m }, manager.HistoryMyTrades.Select(t => t.PnL));
            var figures = manager.Statistics.ToArray();
            Assert.Equal(17, figures.Count(f => !string.IsNullOrEmpty(f.Name)));
            Assert.Equal((3m, 2m, 1m), (figures[0].Total, figures[0].Long, figures[0].Short)); // TotalTrades
            Assert.Equal((100m, 0m, 100m), (figures[1].Total, figures[1].Long, figures[1].Short)); // TotalPnL
            Assert.Equal(50m, figures[3].Total); // MaxDrawdown
            Assert.Equal((2m, 1m), (figures[7].Total, figures[10].Total)); // ProfitTrades, LossTrades
            Assert.Equal(6m, figures[16].Total); // Commission
            // Equity steps to 50, then 50 - 50 = 0, then 0 + 100; its second value at the end is
            // 100 less the 6 of commission.
            Assert.Equal(new[] { 50m, 0m, 100m }, manager.Equity.Select(e => e.Value.Item1));
            Assert.Equal(94m, manager.Equity.Last().Value.Item2);
        }

        [Fact]
        public void DbStatisticsManager_SavesThroughTheCacheReloadsAndRebuildsAfterARemovedFill()
        {
            var cs = TestDb.Create();
            var cache = new Cache(TestDb.Provider, cs);
            cache.Init(true);
            var portfolio = new Portfolio { AccountID = "S2" };
            cache.Save(portfolio, false);
            cache.Save(Es);
            var manager = new DbStatisticsManager(cache);
            // The range from the day before to two days after covers all five fills, including
            // those at 34 and 35 hours.
            manager.LoadStatistics(Day.AddDays(-1), Day.AddDays(2), null, null);
            var fills = Fills(portfolio);
            manager.Process(new Order { ExtId = 1, Id = "1", Portfolio = portfolio, Security = Es, Time = Day.AddHours(10) });
            foreach (var fill in fills)
                manager.Process(fill);
            cache.Wait();

            var reloaded = new Cache(TestDb.Provider, cs);
            reloaded.Init(true);
            var loaded = new DbStatisticsManager(reloaded);
            loaded.LoadStatistics(Day.AddDays(-1), Day.AddDays(2), new[] { "S2" }, null);
            reloaded.Wait();
            Assert.Single(loaded.Orders);
            Assert.Equal(5, loaded.MyTrades.Count);
            // Sorted because the order of the reloaded round trips is not asserted.
            Assert.Equal(new[] { -50m, 50m, 100m }, loaded.HistoryMyTrades.Select(t => t.PnL).OrderBy(p => p));

            // Removing the buy at 98 undoes the +100 short round trip; the row is gone from the
            // table too, leaving four fills.
            manager.Remove(fills[4]);
            Assert.Equal(new[] { 50m, -50m }, manager.HistoryMyTrades.Select(t => t.PnL));
            Assert.Equal(2m, manager.Statistics[0].Total);
            Assert.Equal(4, cache.GetMyTrades(DateTime.MinValue, DateTime.MaxValue, null, null).Count());

            // On a restart Init puts the open short back into the matching queue.
            var restarted = new Cache(TestDb.Provider, cs);
            restarted.Init(true);
            var replay = new DbStatisticsManager(restarted);
            replay.Init();
            replay.LoadStatistics(Day.AddDays(-1), Day.AddDays(2), null, null);
            // The new fill "6" at hour 36 buys 98 against that short: 100 - 98 = 2 points, +100.
            replay.Process(Fill(restarted.GetPortfolio("S2"), "6", OrderDirections.Buy, 98, 1, 36));
            Assert.Equal(new[] { -50m, 50m, 100m }, replay.HistoryMyTrades.Select(t => t.PnL).OrderBy(p => p));
        }

        [Fact]
        public void DbStatisticsManager_RemoveAfterARestartRebuildsOlderFillsInMoney()
        {
            var cs = TestDb.Create();
            var cache = new Cache(TestDb.Provider, cs);
            cache.Init(true);
            var portfolio = new Portfolio { AccountID = "S3" };
            cache.Save(portfolio, false);
            cache.Save(Es);
            var manager = new DbStatisticsManager(cache);
            manager.LoadStatistics(Day.AddDays(-3), Day, null, null);
            // Long 1 @100 closed @101 on the days before (+50); today's open buy is removed after a restart.
            foreach (var fill in new[] { Fill(portfolio, "1", OrderDirections.Buy, 100, 1, -40), Fill(portfolio, "2", OrderDirections.Sell, 101, 1, -20), Fill(portfolio, "3", OrderDirections.Buy, 99, 1, 1) })
                manager.Process(fill);
            cache.Wait();

            var restarted = new Cache(TestDb.Provider, cs);
            restarted.Init(true);
            var replay = new DbStatisticsManager(restarted);
            replay.LoadStatistics(Day.AddDays(-3), Day, null, null);
            // The removed fill is fetched from the restarted cache by account and id; Remove then
            // rebuilds the history from the older fills alone.
            replay.Remove(restarted.TryGetMyTrade("S3", "3", false));
            // Only the long round trip remains: 1 point x 50 = 50.
            Assert.Equal(50m, replay.HistoryMyTrades.Single().PnL);
        }
    }
}
