/*
 * Runs a scripted session against the paper connector. It connects and waits for the setup, places
 * market and limit orders, modifies one and cancels another, and moves the price to trigger fills.
 * Every event is printed. Each fill gets its commission from a rules group built when the
 * portfolio arrives.
 */
using System;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Commissions;

namespace ConnectorExample
{
	/// <summary>
	/// Drives a paper connector: orders, fills, the position and its PnL, and commissions from a
	/// commission rules group, printing what the connector reports.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			var connector = new PaperConnector();
			var connected = new ManualResetEventSlim();
			// Set in NewPortfolios; NewMyTrades uses it, so fills must arrive after the portfolio
			// event.
			CommissionRulesGroup commissions = null;
			decimal commissionTotal = 0;

			connector.Connected += () => connected.Set();
			connector.NewPortfolios += ps =>
			{
				// The host sets up the portfolio's commission rules: 1.00 per fill plus 0.50 per contract.
				commissions = new CommissionRulesGroup(ps.First());
				var group = new CommissionGroup { Name = "Default" };
				foreach (ICommissionRule rule in new CommissionRule[] { new PerTradeCommissionRule { Commission = 1 }, new PerContractCommissionRule { Commission = 0.5m } })
					group.Rules.Add(new CommissionGroupItem { Rule = rule });
				commissions.Init(group);
			};
			connector.NewOrders += os => { foreach (var o in os) Console.WriteLine($"new order    #{o.ExtId} {o.Direction} {o.QuantityToFill} {o.Type} {o.Price} -> {o.Status()}"); };
			connector.OrderChanged += o => Console.WriteLine($"order        #{o.ExtId} {o.Status()} (filled {o.Filled()})");
			connector.NewMyTrades += ts =>
			{
				foreach (var t in ts)
				{
					t.Commission = commissions.Process(t);
					commissionTotal += t.Commission.Value;
					Console.WriteLine($"fill         {t.Id} {t.OrderDirection} {t.Volume} @ {t.Price}, commission {t.Commission}");
				}
			};
			connector.PositionsChanged += ps => { foreach (var p in ps) Console.WriteLine($"position     {p.Security.Code} vol {p.Volume} avg {p.AveragePrice} unrealized {p.UnrealizedPnL} realized {p.RealizedPnL}"); };

			// Orders, fills and statistics in the database cache (Storage.cs).
			var storage = Storage.Open(connector);
			connector.Connect();
			// Connected can be raised before the setup message has run, so Wait is needed before
			// Securities and Portfolios hold their single entries.
			connected.Wait();
			connector.Wait();
			var es = connector.Securities.Single();
			var portfolio = connector.Portfolios.Single();
			connector.SubscribeToMarketData(es, SubscriptionType.Best | SubscriptionType.Prints);

			// Each order is registered and then waited on, so its fill check has run before the
			// next step.
			Order Place(OrderDirections direction, decimal quantity, OrderTypes type, decimal price = 0)
			{
				var order = new Order { Portfolio = portfolio, Security = es, Direction = direction, QuantityToFill = quantity, Type = type, Price = price };
				connector.RegisterOrder(order);
				connector.Wait();
				return order;
			}

			// At price 100 the market buy fills at 100 at once; the buy limit at 99 waits until
			// the price reaches 99.
			connector.SetPrice("ES", 100);
			Place(OrderDirections.Buy, 2, OrderTypes.Market);
			var limit = Place(OrderDirections.Buy, 2, OrderTypes.Limit, 99);
			connector.SetPrice("ES", 99);
			connector.Wait();

			// The sell limit at 105 is out of reach; it is modified down to 102, which the next
			// price reaches.
			var target = Place(OrderDirections.Sell, 3, OrderTypes.Limit, 105);
			var lower = new Order { Portfolio = portfolio, Security = es, Direction = OrderDirections.Sell, Type = OrderTypes.Limit, Price = 102 };
			connector.ModifyOrder(target, lower);
			connector.Wait();
			connector.Wait();
			connector.SetPrice("ES", 102);
			connector.Wait();

			// A buy limit at 90 cannot fill at these prices and is cancelled before the price
			// rises to 103.
			var stale = Place(OrderDirections.Buy, 1, OrderTypes.Limit, 90);
			connector.CancelOrder(stale);
			connector.Wait();
			connector.SetPrice("ES", 103);
			connector.Wait();

			var position = connector.Positions.Single();
			Console.WriteLine($"result       {es.Code}: volume {position.Volume}, average {position.AveragePrice}, unrealized {position.UnrealizedPnL}, realized {position.RealizedPnL}, commissions {commissionTotal}, orders {connector.Orders.Count()}, fills {connector.MyTrades.Count()}");
			// Storage is null when no database is configured, and then nothing is reloaded.
			storage?.Reload();
			connector.Disconnect();
		}
	}
}
