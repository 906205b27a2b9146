using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.DataFeeds
{
	public class ConnectorTests
	{
		private static TestConnector Start()
		{
			var c = new TestConnector();
			c.Known["ES"] = 0.25m;
			Assert.True(c.ConnectAndWait());
			return c;
		}

		private static (Portfolio, Security) Setup(TestConnector c)
		{
			c.SearchSecurities(new SecurityFilter { Code = "ES" });
			c.ServerPortfolio("A1", 1000);
			c.ServerPosition("A1", "ES", 0);
			c.Flush();
			return (c.Portfolios.Single(), c.Securities.Single());
		}

		// A caller's connector connects, finds a security, subscribes, trades and disconnects.
		[Fact]
		public void ConnectorRunsOrdersFillsPositionsAndMarketData()
		{
			var c = Start();
			var found = new List<Security>();
			var newOrders = new List<Order>();
			var fills = new List<MyTrade>();
			var quotes = new List<MarketDepth>();
			var ticks = new List<Trade>();
			var depths = new List<MarketDepth>();
			c.SearchSecuritiesResult += (f, e, s) => found.AddRange(s);
			c.NewOrders += o => newOrders.AddRange(o);
			c.NewMyTrades += t => fills.AddRange(t);
			c.BestBidAskUpdates += q => quotes.Add(q);
			c.NewTrades += t => ticks.AddRange(t);
			c.MarketDepthsUpdate += d => depths.AddRange(d);

			var (pf, es) = Setup(c);
			Assert.Same(es, found.Single());

			c.SubscribeToMarketData(es, SubscriptionType.Prints | SubscriptionType.Best | SubscriptionType.Quotes);
			c.SubscribeToMarketData(es, SubscriptionType.Best);
			Assert.Single(c.Calls, "sub ES Prints, Best, Quotes");

			// A print before any quote has no side; after the quote, one at the ask is a buy.
			c.ServerTick("ES", 100, 1, TradeDirection.Between);
			c.ServerQuote("ES", 99, 101);
			c.ServerTick("ES", 101, 1, TradeDirection.Between);
			c.ServerDepth("ES", new MarketDepth { Security = es, Type = MarketDataType.Bid, Price = 99, Volume = 5 });
			c.Flush();
			Assert.Equal(2, quotes.Count);
			Assert.Equal(99, es.BestBidPrice);
			Assert.Equal(TradeDirection.Between, ticks[0].OrderDirection);
			Assert.Equal(TradeDirection.Buy, ticks[1].OrderDirection);
			Assert.Single(depths);

			var order = new Order { Portfolio = pf, Security = es, Direction = OrderDirections.Buy, Price = 100, QuantityToFill = 2 };
			c.RegisterOrder(order);
			c.Flush();
			Assert.Same(order, newOrders.Single());
			Assert.Equal(OrderStates.Active, order.State);
			Assert.Equal("X" + order.ExtId, order.Id);

			c.ServerFill("A1", "ES", order.ExtId, order.Id, "T1", 100, 2);
			c.Flush();
			Assert.Equal("T1", fills.Single().Id);
			var position = c.Positions.Single();
			Assert.Equal(2, position.Volume);
			Assert.Equal(100, position.AveragePrice);

			// Modify = cancel, then the replacement for what is left.
			var resting = new Order { Portfolio = pf, Security = es, Direction = OrderDirections.Sell, Price = 105, QuantityToFill = 3 };
			c.RegisterOrder(resting);
			c.Flush();
			var replacement = new Order { Portfolio = pf, Security = es, Direction = OrderDirections.Sell, Price = 104 };
			c.ModifyOrder(resting, replacement);
			c.Flush();
			c.Flush();
			Assert.Equal(OrderStates.Done, resting.State);
			Assert.Equal(OrderStates.Active, replacement.State);
			// The replacement is sent for what is left of the cancelled order, all of it unfilled.
			Assert.Contains("register " + replacement.ExtId + " 3/3", c.Calls);

			c.CancelOrder(replacement);
			c.Flush();
			Assert.Equal(OrderStates.Done, replacement.State);
			// Each order is listed once, though cancels add it under their own ids too.
			Assert.Equal(new[] { order, resting, replacement }, c.Orders.OrderBy(o => o.ExtId));

			c.Disconnect();
			Assert.True(SpinWait.SpinUntil(() => !c.IsConnected, 5000));
		}

		private sealed class SlowCancelConnector : TestConnector
		{
			protected override void OnCancelOrder(Order order, long extId)
			{
				lock (Calls) Calls.Add("cancel " + order.ExtId);
			}
		}

		// A modified order that fills in part before its cancel is confirmed: the replacement waits.
		[Fact]
		public void ModifyWaitsForTheCancelBeforeSendingTheReplacement()
		{
			var c = new SlowCancelConnector();
			c.Known["ES"] = 0.25m;
			Assert.True(c.ConnectAndWait());
			var (pf, es) = Setup(c);
			var resting = new Order { Portfolio = pf, Security = es, Direction = OrderDirections.Sell, Price = 105, QuantityToFill = 3 };
			c.RegisterOrder(resting);
			c.Flush();
			var replacement = new Order { Portfolio = pf, Security = es, Direction = OrderDirections.Sell, Price = 104 };
			c.ModifyOrder(resting, replacement);
			c.Flush();
			c.ServerOrder("A1", "ES", resting.ExtId, resting.Id, OrderStates.Active, 2);
			c.Flush();
			lock (c.Calls) Assert.DoesNotContain(c.Calls, s => s.StartsWith("register " + replacement.ExtId));
			c.ServerOrder("A1", "ES", resting.ExtId, resting.Id, OrderStates.Done, 2);
			c.Flush();
			lock (c.Calls) Assert.Contains("register " + replacement.ExtId + " 2/2", c.Calls);
			c.Disconnect();
		}

		// Messages that arrive before their security, portfolio or order are parked and replayed.
		[Fact]
		public void ParkedMessagesReplayWhenTheirEntityArrives()
		{
			var c = Start();
			var (pf, es) = Setup(c);
			var fills = new List<MyTrade>();
			c.NewMyTrades += t => fills.AddRange(t);

			// Fills of two unknown orders wait apart; each comes back with its own order.
			c.ServerFill("A1", "ES", 555, "Y555", "T5", 100, 1);
			c.ServerFill("A1", "ES", 556, "Y556", "T6", 101, 1);
			c.Flush();
			Assert.Empty(fills);
			c.ServerOrder("A1", "ES", 555, "Y555", OrderStates.Active, 0);
			c.Flush();
			Assert.Equal("T5", fills.Single().Id);
			c.ServerOrder("A1", "ES", 556, "Y556", OrderStates.Active, 0);
			c.Flush();
			Assert.Equal(new[] { "T5", "T6" }, fills.Select(f => f.Id));

			// An order for an unknown security asks for it once and waits.
			c.ServerOrder("A1", "NQ", 600, "Y600", OrderStates.Active, 1);
			c.ServerOrder("B2", "ES", 601, "Y601", OrderStates.Active, 1);
			c.Flush();
			Assert.Null(c.TryGetOrder(600));
			Assert.Contains("lookup NQ", c.Calls);
			c.ServerSecurity("NQ", 0.25m, 5);
			c.ServerPortfolio("B2", 10);
			c.Flush();
			Assert.Equal("NQ", c.TryGetOrder(600).Security.Code);
			Assert.Equal("B2", c.TryGetOrder(601).Portfolio.AccountID);
			c.Disconnect();
		}

		// A drop with reconnection connects again and searches and subscribes again.
		[Fact]
		public void ReconnectsAndResubscribes()
		{
			var c = Start();
			var (pf, es) = Setup(c);
			c.SubscribeToMarketData(es, SubscriptionType.Prints);
			var disconnected = 0;
			c.Disconnected += () => disconnected++;

			c.Drop();
			Assert.Equal(1, disconnected);
			Assert.True(c.WaitConnected(5000));
			Assert.True(SpinWait.SpinUntil(() => { lock (c.Calls) return c.Calls.Count(s => s == "sub ES Prints") == 2; }, 5000));
			lock (c.Calls)
				Assert.Equal(2, c.Calls.Count(s => s == "connect"));
			c.Disconnect();
		}

		// Orders are refused while disconnected or when the server rejects them; a second modify in flight fails.
		[Fact]
		public void OrderErrorsAreReported()
		{
			var c = new TestConnector();
			var failed = new List<string>();
			c.OrdersRegisterFailed += (e, o) => failed.Add(e);
			c.RegisterOrder(new Order { Portfolio = new Portfolio(), Security = new Security(), QuantityToFill = 1 });
			Assert.Single(failed);

			Assert.True(c.ConnectAndWait());
			c.Known["ES"] = 1;
			var (pf, es) = Setup(c);
			c.AcceptOrders = false;
			var order = new Order { Portfolio = pf, Security = es, QuantityToFill = 1 };
			c.RegisterOrder(order);
			c.Flush();
			Assert.Equal(OrderStates.Failed, order.State);
			Assert.Equal("rejected", failed.Last());

			// A fresh order must not carry an exchange id.
			c.RegisterOrder(new Order { Portfolio = pf, Security = es, Id = "Z", QuantityToFill = 1 });
			Assert.Equal(3, failed.Count);
			c.Disconnect();
		}
	}
}
