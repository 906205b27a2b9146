/*
 * Drives a TestConnector with server-side fills and quotes, and checks the resulting position's
 * volume, average price and PnL. Start connects and defines ES with a 0.25 tick worth 12.5, plus
 * the portfolio A1. Place registers an order and flushes, so the order has the ExtId and Id that
 * later fills refer to. Server messages are followed by Flush before any assertion on their
 * effects.
 */
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.DataFeeds
{
	public class PositionTests
	{
		private static Order Place(TestConnector c, OrderDirections direction, decimal quantity)
		{
			var order = new Order { Portfolio = c.Portfolios.Single(), Security = c.Securities.Single(s => s.Code == "ES"), Direction = direction, QuantityToFill = quantity };
			c.RegisterOrder(order);
			c.Flush();
			return order;
		}

		private static TestConnector Start()
		{
			var c = new TestConnector();
			Assert.True(c.ConnectAndWait());
			// One point is 12.5 / 0.25 = 50 in money.
			c.ServerSecurity("ES", 0.25m, 12.5m);
			c.ServerPortfolio("A1", 0);
			c.Flush();
			return c;
		}

		// Volume, average price, unrealized and realized PnL from fills and quotes; setting an average price.
		[Fact]
		public void FillsAndQuotesGivePositionAndPnL()
		{
			var c = Start();
			c.ServerPosition("A1", "ES", 0);
			c.Flush();
			c.SubscribeToMarketData(c.Securities.Single(), SubscriptionType.Best);
			var buy = Place(c, OrderDirections.Buy, 4);
			var sell = Place(c, OrderDirections.Sell, 3);

			c.ServerFill("A1", "ES", buy.ExtId, buy.Id, "T1", 100, 2);
			c.ServerFill("A1", "ES", buy.ExtId, buy.Id, "T2", 102, 2);
			c.Flush();
			var position = c.Positions.Single();
			Assert.Equal(4, position.Volume);
			// Two lots at 100 and two at 102 average to 101.
			Assert.Equal(101, position.AveragePrice);
			Assert.Equal(PositionAveragePriceValueTypes.CalculatedByAllTrades, position.AveragePriceValueType);

			c.ServerQuote("ES", 103, 103.25m);
			c.Flush();
			// Valued at the bid of 103: (103 - 101) × 4 lots × 50 = 400.
			Assert.Equal(400, position.UnrealizedPnL);

			c.ServerFill("A1", "ES", sell.ExtId, sell.Id, "T3", 104, 3);
			c.Flush();
			// Selling 3 at 104 closes the oldest lots first: (104 - 100) × 2 + (104 - 102) × 1 =
			// 10 points, and 10 × 50 = 500. The one lot left was bought at 102, and (103 - 102) ×
			// 50 = 50 unrealized.
			Assert.Equal(500, position.RealizedPnL);
			Assert.Equal(1, position.Volume);
			Assert.Equal(102, position.AveragePrice);
			Assert.Equal(50, position.UnrealizedPnL);

			Assert.True(c.CanSetPositionAveragePrice(position));
			c.SetPositionAveragePrice(position, 101.5m);
			c.Flush();
			Assert.Equal(101.5m, position.AveragePrice);
			c.Disconnect();
		}

		// A position the server reports as already open has that volume at once and keeps it when fills add to it.
		[Fact]
		public void OpeningVolumeCountsWithFills()
		{
			var c = Start();
			// The server says five are already open, so the one filled lot brings the volume to 6.
			c.ServerPosition("A1", "ES", openVolume: 5);
			var buy = Place(c, OrderDirections.Buy, 1);
			Assert.Equal(5, c.Positions.Single().Volume);
			c.ServerFill("A1", "ES", buy.ExtId, buy.Id, "T1", 100, 1);
			c.Flush();
			Assert.Equal(6, c.Positions.Single().Volume);
			c.Disconnect();
		}

		// Disconnect and Connect rebuild the position from the known fills, each counted once.
		[Fact]
		public void RealizedPnLKeptAfterReconnect()
		{
			var c = Start();
			c.ServerPosition("A1", "ES", 0);
			var buy = Place(c, OrderDirections.Buy, 2);
			var sell = Place(c, OrderDirections.Sell, 2);
			c.ServerFill("A1", "ES", buy.ExtId, buy.Id, "T1", 100, 2);
			c.ServerFill("A1", "ES", sell.ExtId, sell.Id, "T2", 100.75m, 2);
			c.Flush();
			c.Disconnect();
			// WaitConnected(0) checks without waiting, and the loop ends once the connector is
			// down.
			Assert.True(SpinWait.SpinUntil(() => !c.WaitConnected(0), 5000));
			Assert.True(c.ConnectAndWait());
			c.ServerPosition("A1", "ES", 0);
			c.Flush();
			// (100.75 - 100) × 2 × 50 = 75, the same as before the disconnect, so each fill
			// counted only once.
			Assert.Equal(75, c.Positions.Single().RealizedPnL);
			c.Disconnect();
		}
	}
}
