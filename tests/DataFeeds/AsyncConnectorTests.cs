/*
 * Runs an AsyncConnector subclass whose handlers await a short delay, hop to the connector thread,
 * and report through the connector's events. The test connects and waits on IsUp. It searches one
 * security, then registers one priced order and one order without a price. It checks that the
 * search and the accepted order ran on the connector thread and that the rejected order reached
 * OrdersRegisterFailed. Last, it takes the connector thread's SynchronizationContext and checks
 * that a Send whose callback throws still returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.DataFeeds
{
	/// <summary>A caller's async connector: each request awaits its "server", then goes back to the connector thread.</summary>
	public class TestAsyncConnector : AsyncConnector<string, string>
	{
		public readonly List<int> Threads = new List<int>();
		public readonly ManualResetEventSlim IsUp = new ManualResetEventSlim();

		public TestAsyncConnector() : base(1, false)
		{
		}

		public override bool IsSupportedServerOCO => false;
		public override bool IsSupportedStopOrders => false;
		public override bool IsSupportedTradingFunctions => true;
		public override bool IsSupportedRussianMarket => false;
		public override bool IsSupportedAmericanFutures => true;
		public override bool IsSupportedAmericanStocks => false;

		protected override void OnConnect()
		{
			base.OnConnect();
			Login();
		}

		/// <summary>
		/// The portfolio and the connected state are produced on the connector thread after the
		/// delay. IsUp is set only after both, so a test waiting on it can read Portfolios and
		/// IsConnected.
		/// </summary>
		private async void Login()
		{
			await Task.Delay(10);
			await SwitchToConnectorThreadAsync();
			ProcessPortfolio("A1", "A1", (AsyncConnectorMessage)null, (m, p) => { });
			OnConnected();
			IsUp.Set();
		}

		protected override void OnDisconnect() => OnDisconnected(false);

		protected override void OnSearchSecurities(string securityId)
		{
		}

		protected override async Task OnSearchSecuritiesAsync(SecurityFilter filter)
		{
			await Task.Delay(10);
			await SwitchToConnectorThreadAsync();
			Threads.Add(Thread.CurrentThread.ManagedThreadId);
			var found = new List<Security>();
			ProcessSecurity(filter.Code, filter.Code, (AsyncConnectorMessage)null, (m, isNew, s) => found.Add(s));
			RaiseSearchSecuritiesResult(filter, null, found);
		}

		protected override Task OnSubscribeMarketDataAsync(Security security, SubscriptionType subscriptionTypes) => Task.FromResult(0);

		protected override Task OnUnsubscribeMarketDataAsync(Security security, SubscriptionType subscriptionTypes) => Task.FromResult(0);

		protected override async Task OnRegisterOrderAsync(Order order)
		{
			await Task.Delay(10);
			// The throw happens before the thread is recorded, so a rejected order adds nothing to
			// Threads. The test expects this message in OrdersRegisterFailed.
			if (order.Price <= 0)
				throw new InvalidOperationException("bad price");
			await WaitConnectorQueueAsync();
			// The test requires this id to equal ConnectorThreadId, the same as the id recorded by
			// the search.
			Threads.Add(Thread.CurrentThread.ManagedThreadId);
			// Sets the server-style Id from ExtId and marks the order Active; the test waits for
			// that state.
			ProcessOrder(order.ExtId, (AsyncConnectorMessage)null, (m, o) => { o.Id = "A" + o.ExtId; o.State = OrderStates.Active; });
		}

		protected override Task OnCancelOrderAsync(Order order, long extId) => Task.FromResult(0);
	}

	public class AsyncConnectorTests
	{
		// Search and orders through async handlers that resume on the connector thread.
		[Fact]
		public void AsyncHandlersRunOnTheConnectorThread()
		{
			var c = new TestAsyncConnector();
			var results = new ManualResetEventSlim();
			var changed = new List<Order>();
			var failed = new List<string>();
			c.SearchSecuritiesResult += (f, e, s) => results.Set();
			c.OrderChanged += o => changed.Add(o);
			c.OrdersRegisterFailed += (e, o) => failed.Add(e);

			c.Connect();
			Assert.True(c.IsUp.Wait(5000));
			Assert.True(c.IsConnected);

			c.SearchSecurities(new SecurityFilter { Code = "ES" });
			Assert.True(results.Wait(5000));
			var es = c.Securities.Single();

			var order = new Order { Portfolio = c.Portfolios.Single(), Security = es, Price = 10, QuantityToFill = 1 };
			c.RegisterOrder(order);
			// This order gets no Price, and the test expects it to be the single failure.
			c.RegisterOrder(new Order { Portfolio = c.Portfolios.Single(), Security = es, QuantityToFill = 1 });
			// Results arrive on the connector thread after the handlers' delays, so the test polls
			// with a timeout rather than asserting at once.
			Assert.True(SpinWait.SpinUntil(() => order.State == OrderStates.Active && failed.Count == 1, 5000));
			Assert.Equal("bad price", failed.Single());
			Assert.All(c.Threads, id => Assert.Equal(c.ConnectorThreadId, id));
			// There are two entries: the search and the priced order. The failed order throws
			// before recording.
			Assert.Equal(2, c.Threads.Count);

			// A Send whose callback throws on the connector thread still returns.
			var context = Task.Run(async () => { await c.SwitchToConnectorThreadAsync(); return SynchronizationContext.Current; }).Result;
			// Runs in Task.Run with a timeout, so a Send that never returns fails the assertion
			// instead of blocking the test.
			Assert.True(Task.Run(() => context.Send(_ => throw new InvalidOperationException("boom"), null)).Wait(5000));
			c.Disconnect();
		}
	}
}
