/*
 * Runs a trading server inside a connector. Every action is wrapped in a PaperMessage, queued, and
 * run by OnProcess on the queue thread, which is where the price map and the working-order list
 * are changed. Connecting creates one portfolio, the ES security and a flat position. Working
 * orders are checked against the last price when they are registered and whenever SetPrice gives a
 * new price. A filled order leaves the list and is marked done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;

namespace ConnectorExample
{
	/// <summary>A message of the paper "server": what to do on the connector's queue thread.</summary>
	public sealed class PaperMessage
	{
		public Action<PaperMessage> Run;
	}

	/// <summary>
	/// A connector whose server is itself: it accepts its own orders and fills them from the prices
	/// it is given (market orders at once, limit orders once the price reaches them).
	/// </summary>
	public sealed class PaperConnector : BaseConnector<PaperMessage, string, string, SecurityPositionManager>
	{
		public const string Account = "PAPER-1";
		private readonly Dictionary<string, decimal> _prices = new Dictionary<string, decimal>();
		private readonly List<Order> _working = new List<Order>();
		/// <summary>
		/// One counter serves both print ids and fill ids.
		/// </summary>
		private int _tradeId;

		public PaperConnector() : base(1, false)
		{
		}

		public override bool IsSupportedServerOCO => false;
		public override bool IsSupportedStopOrders => false;
		public override bool IsSupportedTradingFunctions => true;
		public override bool IsSupportedRussianMarket => false;
		public override bool IsSupportedAmericanFutures => true;
		public override bool IsSupportedAmericanStocks => false;

		/// <summary>Waits until everything sent so far has been processed.</summary>
		public void Wait()
		{
			using (var done = new ManualResetEventSlim())
			{
				// The queued action sets the event, and the caller blocks until it has run.
				Enqueue(() => done.Set());
				done.Wait();
			}
		}

		/// <summary>A new price: quotes and a print go out, and working orders it reaches are filled.</summary>
		public void SetPrice(string code, decimal price) => Send(m =>
		{
			// Bid and ask are both set to the price with size 10, then a one-lot print at that
			// price follows.
			_prices[code] = price;
			ProcessBestBidAsk(code, DateTime.Now, MarketDataType.Bid, price, 10);
			ProcessBestBidAsk(code, DateTime.Now, MarketDataType.Ask, price, 10);
			ProcessTick(code, ++_tradeId, DateTime.Now, TradeDirection.Between, price, 1);
			// Iterates a copy because TryFill removes filled orders from _working.
			foreach (var order in _working.ToArray())
				TryFill(order, m);
		});

		protected override void OnConnect()
		{
			base.OnConnect();
			Send(m =>
			{
				// Balance 100000, ES with tick size 0.25 and tick cost 12.5, and a position
				// starting at volume 0.
				ProcessPortfolio(Account, Account, m, (x, p) => p.Balance = 100000);
				ProcessSecurity("ES", "ES", m, (x, isNew, s) => { s.Code = "ES"; s.Exchange = "CME"; s.TickSize = 0.25m; s.TickCost = 12.5m; });
				ProcessPosition(Account, "ES", m, (x, isNew, pm) => pm.Update(volume: 0));
			});
			// Connected is reported while the setup message may still be queued.
			OnConnected();
		}

		protected override void OnDisconnect() => OnDisconnected(false);

		protected override void OnProcess(PaperMessage message) => message.Run(message);

		protected override void OnSearchSecurities(SecurityFilter filter) =>
			Send(m => RaiseSearchSecuritiesResult(filter, null, Securities.Filter(filter)));

		protected override void OnSearchSecurities(string securityId)
		{
		}

		protected override void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
		}

		protected override void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
		}

		protected override void OnRegisterOrder(Order order) => Send(m =>
		{
			// The order becomes active with id "P" plus its ExtId before the fill check, so a
			// market order fills within the same message.
			ProcessOrder(Account, order.Security.SecurityId, order.ExtId, m, (x, isNew, o) => { o.Id = "P" + o.ExtId; o.State = OrderStates.Active; o.Time = DateTime.Now; });
			_working.Add(order);
			TryFill(order, m);
		});

		protected override void OnCancelOrder(Order order, long extId) => Send(m =>
		{
			// Removing the order first keeps a later price from filling it.
			_working.Remove(order);
			ProcessOrder(Account, order.Security.SecurityId, extId, m, (x, isNew, o) => o.State = OrderStates.Done);
		});

		protected override SecurityPositionManager CreatePositionManager(Position position) =>
			new SecurityPositionManager(this, position) { CalculateVolume = true, CalculateAveragePrice = true, CalculateOpenedPnL = true, CalculateClosedPnL = true };

		private void Send(Action<PaperMessage> run) => Enqueue(new PaperMessage { Run = run });

		private void TryFill(Order order, PaperMessage m)
		{
			if (!_prices.TryGetValue(order.Security.SecurityId, out var price))
				return;

			// A market order always fills. A buy limit fills at or below its price and a sell
			// limit at or above it: a buy limit at 99 waits at 100 and fills at 99.
			var reached = order.Type == OrderTypes.Market || (order.Direction == OrderDirections.Buy ? price <= order.Price : price >= order.Price);
			if (!reached)
				return;

			_working.Remove(order);
			// A limit order fills at its own price, and the whole unfilled amount fills in one
			// trade.
			var fillPrice = order.Type == OrderTypes.Market ? price : order.Price;
			ProcessMyTrade(Account, order.Security.SecurityId, order.ExtId, order.Id, "F" + ++_tradeId, m, (x, t) => { t.Price = fillPrice; t.Volume = order.Unfilled; t.Time = DateTime.Now; });
			ProcessOrder(order.ExtId, m, (x, o) => { o.Unfilled = 0; o.State = OrderStates.Done; });
		}
	}
}
