/*
 * Runs Cache against a real database. Each test builds a Cache from TestDb.Provider and a
 * connection string from TestDb.Create, and calls Init before any other call. It then saves
 * entities and often builds a second Cache on the same connection string, which proves the values
 * were stored and the links between entities rebuilt. Writes are queued, so the tests call Wait,
 * or a SetValue with true, before reading back. DatabaseManager is used directly to read a table
 * or to drop one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using LinqToDB;

using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Commissions;
using OBVENO.DataFeedsCore.Database;

using Utils.Common;

using Xunit;

namespace Tests.Database
{
    /// <summary>The entity cache over DatabaseManager on MariaDB.</summary>
    public class CacheTests
    {
        /// <summary>
        /// This shared security is keyed by SecurityId "ES@CME", the string that the lookups and
        /// the GetInt64HashCode check below use. Its expiration is 30 days after today.
        /// </summary>
        private static Security NewSecurity() => new Security { SecurityId = "ES@CME", Code = "ES", Exchange = "CME", TickSize = 0.25m, TickCost = 12.5m, Expiration = DateTime.Today.AddDays(30) };

        [Fact]
        public void Cache_CreatesSchemaAndDefaults_SavesAndReloadsEveryEntity()
        {
            var cs = TestDb.Create();
            var cache = new Cache(TestDb.Provider, cs);
            // Init(true) on this schema seeds defaults. The asserts below fix what the seeding
            // gives: 31 exchanges, 5 roles, and a DemoGroup whose parent is Demo.
            cache.Init(true);

            Assert.Equal(31, cache.GetExchanges().Count);
            Assert.Equal(5, cache.GetUserRoles().Count);
            var demo = cache.GetUserGroups().Single(g => g.Code == "DemoGroup");
            Assert.Equal("Demo", demo.Parent.Code);

            var security = NewSecurity();
            cache.Save(security);
            cache.Save(new SecurityMargin { Security = security, MarginBuy = 500 });
            var role = new UserRole { Name = "Risk" };
            role.Rights.Add(EntityAction.ServerSettings);
            // role.Id, group.Id and commission.Id are read right after these saves to link the
            // next entities, so each save must leave the Id set.
            cache.Save(role, true);
            var group = new UserGroup { Code = "G", Name = "G", ParentId = demo.Id, TradingOptions = new TradingOptions { Leverage = 2 } };
            group.Exchanges.Add(cache.GetExchange("CME"));
            cache.Save(group, true);
            var commission = new CommissionGroup { GroupId = group.Id, Name = "C" };
            commission.Rules.Add(new CommissionGroupItem { TypeName = "PerTrade", Settings = "{}" });
            cache.Save(commission, true);
            var user = new User("trader", "secret") { GroupId = group.Id, RoleId = role.Id };
            cache.Save(user, true);
            var portfolio = new Portfolio { AccountID = "A1", Balance = 1000, UserId = user.Id };
            // The portfolio is first saved without options. Its TradingOptions then point at the
            // commission by CommissionId and it is saved again with three arguments. After reload,
            // Commission resolves that id to the group named "C".
            cache.Save(portfolio, false);
            portfolio.TradingOptions = new TradingOptions { CommissionId = commission.Id };
            cache.Save(portfolio, true, true);

            var time = DateTime.UtcNow;
            cache.Save(new Position { Portfolio = portfolio, Security = security, Volume = 1, AveragePrice = 100 });
            // Order Id "41" and trade Id "42" are numeric strings. With ExtId 7 they are what
            // LastExtId, LastOrderId and LastTradeId report after reload.
            var order = new Order { ExtId = 7, Id = "41", Portfolio = portfolio, Security = security, State = OrderStates.Done, Time = time };
            cache.Save(order);
            // The trade names its order only by OrderId "41", yet the reloaded trade must hand
            // back the very order object that GetOrders returns.
            cache.Save(new MyTrade { Id = "42", OrderId = "41", Portfolio = portfolio, Security = security, Price = 100, Volume = 1, OpenVolume = 1, Time = time });
            cache.Save(new HistoryMyTrade { AccountID = "A1", SecurityId = security.SecurityId, OpenTime = time.AddMinutes(-1), CloseTime = time, PnL = 5 });
            var exchange = new Exchange { Code = "NEWX", Name = "New", ExchangeCode = "NEWX", TimeZone = "UTC", Country = "USA" };
            // The working time runs from Saturday to Sunday, so EndDay comes before StartDay in
            // DayOfWeek order. The reload checks that StartDay survives.
            exchange.WorkingTimes = new System.Collections.Generic.List<WorkingTime> { new WorkingTime { StartDay = DayOfWeek.Saturday, EndDay = DayOfWeek.Sunday } };
            cache.Save(exchange);
            cache.Save(new InstrumentExchange { Code = "ESZ5", ExchangeCode = "NEWX" });
            cache.SetValue("k", "v");
            cache.Save(new News { Time = time, Text = "hello", Portfolio = portfolio });
            cache.Save(new PortfolioViewer { AccountId = "A1", UserId = user.Id }, true);
            cache.Save(new PortfolioChange { AccountId = "A1", Date = time, Value = 3 });
            var state = new PortfolioState { AccountId = "A1", Date = time, Balance = 1000 };
            // One state is for a security the cache never saw (NQ@CME). Both are counted straight
            // from the PositionStates table at the end, bypassing the cache.
            state.Positions.Add(new PositionState { SecurityId = "ES@CME", Volume = 1 });
            state.Positions.Add(new PositionState { SecurityId = "NQ@CME", Volume = 2 });
            cache.Save(state);
            // Wait lets the queued writes reach the database before a second Cache reads it.
            cache.Wait();

            var reloaded = new Cache(TestDb.Provider, cs);
            reloaded.Init(true);
            var p = reloaded.GetPortfolio("A1");
            Assert.Equal(1000, p.Balance);
            Assert.Equal("C", p.TradingOptions.Commission.Name);
            Assert.Equal("trader", p.User.Login);
            Assert.Equal(1, reloaded.GetPositions("A1").Single().Volume);
            var o = reloaded.GetOrders("A1").Single();
            Assert.Same(o, reloaded.GetMyTrades("A1").Single().Order);
            Assert.Equal((7, 41, 42), (reloaded.LastExtId, reloaded.LastOrderId, reloaded.LastTradeId));
            Assert.Equal(5, reloaded.GetHistoryTrades(time.AddHours(-1), time.AddHours(1), new[] { "A1" }, null).Single().PnL);
            var u = reloaded.GetUser(user.Id);
            Assert.Contains(EntityAction.ServerSettings, u.Role.Rights);
            Assert.Equal(2, u.Group.TradingOptions.Leverage);
            Assert.Equal("CME", u.Group.Exchanges.Single().Code);
            Assert.Single(reloaded.GetCommissionGroups(u.Group).Single().Rules);
            Assert.Equal(500, reloaded.TryGetSecurityMargin("ES@CME").MarginBuy);
            Assert.Equal(DayOfWeek.Saturday, reloaded.GetExchange("NEWX").WorkingTimes.Single().StartDay);
            Assert.Equal("NEWX", reloaded.GetInstrumentExchanges().Single().ExchangeCode);
            Assert.Equal("v", reloaded.GetValue("k"));
            Assert.Equal("hello", reloaded.GetNews(time.AddHours(-1), time.AddHours(1)).Single().Text);
            Assert.Same(p, reloaded.GetPortfolioViewers().Single().Portfolio);
            Assert.Equal(3, reloaded.GetPortfolioChanges(time.AddHours(-1), time.AddHours(1)).Single().Value);
            using (var db = new DatabaseManager(TestDb.Provider, cs))
                Assert.Equal(2, db.PositionStates.Count());
        }

        // Rules made in the editor (Rule only) and stored ones charge alike after a save and load.
        [Fact]
        public void CommissionRules_MadeInTheEditor_AreStoredAndCharge()
        {
            var cs = TestDb.Create();
            var cache = new Cache(TestDb.Provider, cs);
            cache.Init(true);
            var commission = new CommissionGroup { Name = "C" };
            // The item gets no TypeName or Settings, only the rule object, so the save has to take
            // what it stores from that object.
            commission.Rules.Add(new CommissionGroupItem { Rule = new PerTradeCommissionRule { Commission = 1.5m } });
            cache.Save(commission, true);

            var stored = new Cache(TestDb.Provider, cs);
            stored.Init(true);
            var group = stored.TryGetCommissionGroup(commission.Id);
            Assert.Equal(1.5m, ((PerTradeCommissionRule)group.Rules.Single().Rule).Commission);
            group.Rules.Add(new CommissionGroupItem { Rule = new PerTradeCommissionRule { Commission = 2 } });
            group.Rules.Add(new CommissionGroupItem { Rule = new PerContractCommissionRule { Commission = 0.5m } });
            stored.Save(group, true);

            var reloaded = new Cache(TestDb.Provider, cs);
            reloaded.Init(true);
            var rules = new CommissionRulesGroup(new Portfolio { AccountID = "A1" });
            rules.Init(reloaded.TryGetCommissionGroup(commission.Id));
            // The expected charge is 1.5 + 2 per trade plus 10 contracts at 0.5, which makes 8.5.
            // The stored rule and both added ones must all charge.
            Assert.Equal(8.5m, rules.Process(new MyTrade { Volume = 10 }));
        }

        [Fact]
        public void Save_NewPortfolioWithNewTradingOptions_StoresThem()
        {
            var cs = TestDb.Create();
            var cache = new Cache(TestDb.Provider, cs);
            cache.Init(true);
            // This call saves a new portfolio and its new options at once. The reload checks that
            // Leverage 3 came along.
            cache.Save(new Portfolio { AccountID = "A4", TradingOptions = new TradingOptions { Leverage = 3 } }, true, true);

            var reloaded = new Cache(TestDb.Provider, cs);
            reloaded.Init(true);
            Assert.Equal(3, reloaded.GetPortfolio("A4").TradingOptions.Leverage);
        }

        [Fact]
        public void Init_RestartedServerLoadsInstrumentExchangesAndPortfoliosWithoutUser()
        {
            var cs = TestDb.Create();
            var cache = new Cache(TestDb.Provider, cs);
            cache.Init(true);
            cache.Save(new InstrumentExchange { Code = "QQ", ExchangeCode = "NYMEX" });
            cache.Save(new Portfolio { AccountID = "A5" }, false, true);
            cache.Save(NewSecurity());
            cache.Wait();

            var restarted = new Cache(TestDb.Provider, cs);
            restarted.Init(true);
            // The lookup passes CME, yet the result's Code is NYMEX, the exchange stored for "QQ".
            Assert.Equal("NYMEX", restarted.TryGetInstrumentExchange("QQ", "CME").Code);
            Assert.Equal("A5", restarted.GetPortfolios().Single().AccountID);

            // A terminal caches the securities it loads with the id that GetSecurity gives them.
            var terminal = new Cache(TestDb.Provider, cs);
            // The terminal cache starts with Init(false) and loads securities through
            // LoadAllSecurities. Each expected Id is the 64-bit hash of the SecurityId string.
            terminal.Init(false);
            terminal.LoadAllSecurities();
            Assert.Equal("ES@CME".GetInt64HashCode(), terminal.GetSecurity("ES@CME").Id);
        }

        [Fact]
        public void Factory_GivesConnectorTheCachedEntities()
        {
            var cache = new Cache(TestDb.Provider, TestDb.Create());
            cache.Init(true);
            IEntityFactory factory = cache;
            var portfolio = factory.GetOrCreatePortfolio("A2", a => new Portfolio { AccountID = a });
            // The factory runs only for a missing key. The throwing factory here proves the cached
            // portfolio comes back.
            Assert.Same(portfolio, factory.GetOrCreatePortfolio("A2", a => throw new InvalidOperationException()));
            var security = factory.GetOrCreateSecurity("ES@CME", id => NewSecurity());
            cache.Save(security);
            var position = factory.GetOrCreatePosition(portfolio, security, (p, s) => new Position { Portfolio = p, Security = s });
            Assert.Same(position, cache.TryGetPosition("A2", "ES@CME"));

            var order = new Order { ExtId = 9, Id = "9", Portfolio = portfolio, Security = security, Time = DateTime.UtcNow };
            // Before the save, the factory's own order is returned. After Save, the same instance
            // is found by ExtId 9 and the throwing factory is never called.
            Assert.Same(order, factory.GetOrCreateOrder(9, id => order));
            cache.Save(order, true);
            Assert.Same(order, factory.GetOrCreateOrder(9, id => throw new InvalidOperationException()));
        }

        [Fact]
        public void WriteQueue_FailedBatchDoesNotDropTheNextWrites()
        {
            var cs = TestDb.Create();
            var cache = new Cache(TestDb.Provider, cs);
            cache.Init(true);
            // The HistoryMyTrade table is dropped beneath the cache, so the ClearHistoryTrades
            // write that follows fails in the database.
            using (var db = new DatabaseManager(TestDb.Provider, cs))
                db.DropTable<HistoryMyTrade>();

            cache.ClearHistoryTrades();
            // The true flag makes the caller wait for this write. Running it on a task turns a
            // lost write into a 20-second timeout instead of a hung test.
            var write = Task.Run(() => cache.SetValue("after", "failure", true));

            Assert.True(write.Wait(TimeSpan.FromSeconds(20)), "the waited write was dropped");
            using (var db = new DatabaseManager(TestDb.Provider, cs))
                Assert.Equal("failure", db.Settings.Single(s => s.Name == "after").Value);
        }

        [Fact]
        public void TryClearCache_DropsOldClosedOrdersAndKeepsActiveOnes()
        {
            // ClearCachePeriod is zero and the entries are two days old, so the test expects the
            // clearing to have run by the time the waited write below returns.
            var cache = new Cache(TestDb.Provider, TestDb.Create()) { ClearCachePeriod = TimeSpan.Zero };
            cache.Init(true);
            var portfolio = new Portfolio { AccountID = "A3" };
            cache.Save(portfolio, false);
            var security = NewSecurity();
            cache.Save(security);
            var old = DateTime.UtcNow.AddDays(-2);
            // Order 1 is Done and its trade has OpenVolume 0. Order 2 is as old but still Active,
            // and only it is expected to stay.
            cache.Save(new Order { ExtId = 1, Id = "1", Portfolio = portfolio, Security = security, State = OrderStates.Done, Time = old });
            cache.Save(new Order { ExtId = 2, Id = "2", Portfolio = portfolio, Security = security, State = OrderStates.Active, Time = old });
            cache.Save(new MyTrade { Id = "1", OrderId = "1", Portfolio = portfolio, Security = security, Volume = 1, OpenVolume = 0, Time = old });
            cache.Wait();
            cache.SetValue("flush", "again", true);

            Assert.Equal(2, cache.GetOrders("A3").Single().ExtId);
            Assert.Empty(cache.GetMyTrades("A3"));
        }
    }
}
