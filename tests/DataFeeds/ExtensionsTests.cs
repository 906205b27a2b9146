/*
 * Exercises helper extensions on orders, securities, dates, subscription flags and ECN names, with
 * one expected result per assertion.
 */
using System;
using System.Linq;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.DataFeeds
{
	public class ExtensionsTests
	{
		// Order status and fill, security filter, price limits, money multiplier, expiration codes, ECN names.
		[Fact]
		public void OrderAndSecurityHelpers()
		{
			// Filled is QuantityToFill minus Unfilled, so 10 - 4 = 6. An active order with part
			// filled is PartlyFilled, a done order with some left is Canceled, and a done order
			// with nothing left is Filled.
			var order = new Order { State = OrderStates.Active, QuantityToFill = 10, Unfilled = 4 };
			Assert.Equal(6, order.Filled());
			Assert.Equal(OrderStatus.PartlyFilled, order.Status());
			order.State = OrderStates.Done;
			Assert.Equal(OrderStatus.Canceled, order.Status());
			order.Unfilled = 0;
			Assert.Equal(OrderStatus.Filled, order.Status());

			var securities = new[]
			{
				new Security { Code = "ESH5", Exchange = "CME" },
				new Security { Code = "NQH5", Exchange = "CME" },
				new Security { Code = "SBER", Exchange = "MOEX" },
			};
			// The code matches case-insensitively on part of the code, so "h5" finds both March
			// contracts; codeFullMatch requires the whole code.
			Assert.Equal(new[] { "ESH5", "NQH5" }, securities.Filter(new SecurityFilter { Code = "h5" }).Select(s => s.Code));
			Assert.Equal("SBER", securities.Filter(new SecurityFilter { Exchange = "moex" }).Single().Code);
			Assert.Empty(securities.Filter(new SecurityFilter { Code = "es" }, codeFullMatch: true));

			var es = securities[0];
			es.TickSize = 0.25m;
			es.TickCost = 12.5m;
			es.MinPrice = 90;
			es.MaxPrice = 110;
			// The multiplier is TickCost / TickSize, so 12.5 / 0.25 = 50; a zero tick size gives 1
			// instead.
			Assert.Equal(50, es.GetMoneyMultiplier());
			Assert.True(es.IsForts());

			var market = new Order { Security = es, Type = OrderTypes.Market, Direction = OrderDirections.Sell };
			// A market sell takes the lower limit of 90 as its price, and the buy stop triggered
			// at 100.1 is expected to be priced at 105.0.
			market.CheckPriceLimits(5);
			Assert.Equal(90, market.Price);
			var stop = new Order { Security = es, Type = OrderTypes.Stop, Direction = OrderDirections.Buy, TriggerPrice = 100.1m };
			stop.CheckPriceLimits(5);
			Assert.Equal(105.0m, stop.Price);
			es.TickSize = 0;
			Assert.Equal(1, es.GetMoneyMultiplier());

			// 21 March 2025 gives the month code H and the last year digit 5.
			Assert.Equal("H5", new DateTime(2025, 3, 21).ToExpiration());
			Assert.Equal(new[] { SubscriptionType.Prints, SubscriptionType.Quotes }, (SubscriptionType.Prints | SubscriptionType.Quotes).GetSubscriptionTypes());

			// LAVA maps to NASDAQ and "none" to NONE, NONE maps back to null, and an unknown name
			// throws.
			Assert.Equal(EcnId.NASDAQ, "LAVA".ToEcn());
			Assert.Equal(EcnId.NONE, "none".ToEcn());
			Assert.Null(EcnId.NONE.ToEcn());
			Assert.Equal("ARCX", EcnId.ARCX.ToEcn());
			Assert.Throws<ArgumentOutOfRangeException>(() => "XXX".ToEcn());
		}
	}
}
