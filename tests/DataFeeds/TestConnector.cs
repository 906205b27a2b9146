/*
 * A connector whose server side is the test itself. Each Server* method and each order answer
 * wraps its work in a Msg and puts it on the base class's queue through Send. The queue thread
 * hands the Msg back to OnProcess, which runs it with the message itself so the Process* calls
 * receive it. The On* hooks record every request in Calls under a lock, so a test can assert what
 * the framework asked for and in what order. The Connected and Disconnected events drive one wait
 * handle, which ConnectAndWait and WaitConnected block on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;

namespace Tests.DataFeeds
{
	/// <summary>
	/// A server message: what to do on the connector's queue thread (replayed as is when parked).
	/// </summary>
	public sealed class Msg
	{
		public Action<Msg> Run;
	}

	/// <summary>
	/// The caller's part of the connector framework: a connector whose "server" is the test. Orders
	/// are accepted at once; fills, quotes and positions are sent by the test through Server*.
	/// </summary>
	public class TestConnector : BaseConnector<Msg, string, string, SecurityPositionManager>
	{
		/// <summary>
		/// Securities the search can find, mapped from code to tick size; that one value is used as
		/// both tick size and tick cost.
		/// </summary>
		public readonly Dictionary<string, decimal> Known = new Dictionary<string, decimal>();
		/// <summary>
		/// Each entry is one request as text, e.g. "register 7 3/3" for ExtId 7 with 3 to fill and
		/// 3 unfilled; every write locks the list itself.
		/// </summary>
		public readonly List<string> Calls = new List<string>();
		/// <summary>
		/// When false, a new order is answered with the error "rejected" instead of an Active
		/// state.
		/// </summary>
		public bool AcceptOrders = true;
		private readonly ManualResetEventSlim _connected = new ManualResetEventSlim();

		public TestConnector() : base(100, true)
		{
			Connected += () => _connected.Set();
			Disconnected += () => _connected.Reset();
		}

		public override bool IsSupportedServerOCO => false;
		public override bool IsSupportedStopOrders => true;
		public override bool IsSupportedTradingFunctions => true;
		public override bool IsSupportedRussianMarket => false;
		public override bool IsSupportedAmericanFutures => true;
		public override bool IsSupportedAmericanStocks => false;

		public bool ConnectAndWait()
		{
			Connect();
			// Returns false rather than throwing when no Connected event comes within 5 seconds.
			return _connected.Wait(5000);
		}

		public bool WaitConnected(int ms) => _connected.Wait(ms);

		/// <summary>Waits until everything queued so far has been processed.</summary>
		public void Flush()
		{
			using (var done = new ManualResetEventSlim())
			{
				Enqueue(() => done.Set());
				if (!done.Wait(5000))
					throw new TimeoutException();
			}
		}

		/// <summary>A connection drop that asks for reconnection.</summary>
		public void Drop() => OnDisconnected(true);

		/// <summary>
		/// Connects at once with no server to reach: the base runs first, then OnConnected is
		/// called within this same call.
		/// </summary>
		protected override void OnConnect()
		{
			base.OnConnect();
			lock (Calls) Calls.Add("connect");
			OnConnected();
		}

		protected override void OnDisconnect()
		{
			lock (Calls) Calls.Add("disconnect");
			// Passes false where Drop passes true.
			OnDisconnected(false);
		}

		protected override void OnProcess(Msg message) => message.Run(message);

		private void Send(Action<Msg> run) => Enqueue(new Msg { Run = run });

		protected override void OnSearchSecurities(SecurityFilter filter)
		{
			lock (Calls) Calls.Add("search " + filter.Code);
			Send(m =>
			{
				var found = new List<Security>();
				// Matches by code prefix, so a null Code (empty prefix) finds every known
				// security, and "ES" finds both "ES" and "ESM"; ToArray takes the entries before
				// ProcessSecurity runs its callbacks.
				foreach (var kv in Known.Where(k => k.Key.StartsWith(filter.Code ?? "")).ToArray())
					ProcessSecurity(kv.Key, kv.Key, m, (x, isNew, s) => { s.Code = kv.Key; s.TickSize = kv.Value; s.TickCost = kv.Value; found.Add(s); });
				RaiseSearchSecuritiesResult(filter, null, found);
			});
		}

		protected override void OnSearchSecurities(string securityId)
		{
			// A lookup by id is only recorded; no answer is queued.
			lock (Calls) Calls.Add("lookup " + securityId);
		}

		protected override void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			lock (Calls) Calls.Add("sub " + security.Code + " " + subscriptionTypes);
		}

		protected override void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			lock (Calls) Calls.Add("unsub " + security.Code + " " + subscriptionTypes);
		}

		protected override void OnRegisterOrder(Order order)
		{
			lock (Calls) Calls.Add("register " + order.ExtId + " " + order.QuantityToFill + "/" + order.Unfilled);
			// The id is copied before the lambda, which runs later on the queue thread.
			var extId = order.ExtId;
			// An accepted order gets the server id "X" + ExtId (ExtId 7 gives "X7") and Unfilled
			// equal to QuantityToFill.
			if (AcceptOrders)
				ServerOrder(order.Portfolio.AccountID, order.Security.SecurityId, extId, "X" + extId, OrderStates.Active, order.QuantityToFill);
			else
				Send(m => ProcessOrderError(order.Portfolio.AccountID, order.Security.SecurityId, extId, m, "rejected"));
		}

		protected override void OnCancelOrder(Order order, long extId)
		{
			lock (Calls) Calls.Add("cancel " + order.ExtId + " as " + extId);
			// Reported as Done under the extId argument, keeping the order's Id and its current
			// Unfilled.
			ServerOrder(order.Portfolio.AccountID, order.Security.SecurityId, extId, order.Id, OrderStates.Done, order.Unfilled);
		}

		protected override SecurityPositionManager CreatePositionManager(Position position)
		{
			return new SecurityPositionManager(this, position)
			{
				CalculateVolume = true,
				CalculateAveragePrice = true,
				CalculateOpenedPnL = true,
				CalculateClosedPnL = true,
			};
		}

		// What the server sends.

		public void ServerSecurity(string code, decimal tickSize, decimal tickCost) =>
			Send(m => ProcessSecurity(code, code, m, (x, isNew, s) => { s.Code = code; s.TickSize = tickSize; s.TickCost = tickCost; }));

		public void ServerPortfolio(string account, decimal balance) =>
			Send(m => ProcessPortfolio(account, account, m, (x, p) => p.Balance = balance));

		/// <summary>
		/// A null volume or openVolume is passed on to Update as null.
		/// </summary>
		public void ServerPosition(string account, string code, decimal? volume = null, decimal? openVolume = null) =>
			Send(m => ProcessPosition(account, code, m, (x, isNew, pm) => pm.Update(volume: volume, openVolume: openVolume)));

		public void ServerOrder(string account, string code, long extId, string id, OrderStates state, decimal unfilled) =>
			Send(m => ProcessOrder(account, code, extId, m, (x, isNew, o) => { o.Id = id; o.State = state; o.Unfilled = unfilled; }));

		public void ServerFill(string account, string code, long extId, string orderId, string tradeId, decimal price, decimal volume) =>
			Send(m => ProcessMyTrade(account, code, extId, orderId, tradeId, m, (x, t) => { t.Price = price; t.Volume = volume; }));

		public void ServerQuote(string code, decimal bid, decimal ask) =>
			Send(m =>
			{
				// Both sides carry size 1 and local time.
				ProcessBestBidAsk(code, DateTime.Now, MarketDataType.Bid, bid, 1);
				ProcessBestBidAsk(code, DateTime.Now, MarketDataType.Ask, ask, 1);
			});

		public void ServerTick(string code, decimal price, decimal volume, TradeDirection direction) =>
			Send(m => ProcessTick(code, 0, DateTime.Now, direction, price, volume));

		/// <summary>
		/// Every call the framework makes gets back the same depths array.
		/// </summary>
		public void ServerDepth(string code, params MarketDepth[] depths) =>
			Send(m => ProcessMarketDepths(code, s => depths));
	}
}
