using System.Linq;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.DataFeeds
{
	public class DomManagerTests
	{
		private static MarketDepth Ask(decimal price, decimal volume) => new MarketDepth { Type = MarketDataType.Ask, Price = price, Volume = volume };

		// The full book is kept; only changes within the visible depth are reported.
		[Fact]
		public void ReportsOnlyVisibleChanges()
		{
			var dom = new DomManager<MarketDepth> { DepthLevelsCount = 2 };

			var changes = dom.Update(new[] { Ask(101, 1), Ask(102, 2), Ask(103, 3), new MarketDepth { Type = MarketDataType.Bid, Price = 100, Volume = 4 } });
			Assert.Equal(new decimal[] { 101, 102, 100 }, changes.Select(c => c.Price).OrderByDescending(p => p > 100).ThenBy(p => p));
			Assert.Equal(new decimal[] { 101, 102 }, dom.Asks.Select(a => a.Price));

			// Removing the best ask lets the deeper level in.
			changes = dom.Update(new[] { Ask(101, 0) });
			Assert.Equal(new[] { "101:0", "103:3" }, changes.Select(c => c.Price + ":" + c.Volume).OrderBy(s => s));
			Assert.Equal(new decimal[] { 102, 103 }, dom.Asks.Select(a => a.Price));

			// A level below the visible depth changes nothing visible.
			Assert.Empty(dom.Update(new[] { Ask(104, 1) }));
			// Widening the depth shows it.
			dom.DepthLevelsCount = 3;
			Assert.Equal(104, dom.Update(new MarketDepth[0]).Single().Price);

			// A level changed in the batch that pushes it past the depth is reported as removed.
			changes = dom.Update(new[] { Ask(104, 2), Ask(101, 1) });
			Assert.Equal(new[] { "101:1", "104:0" }, changes.Select(c => c.Price + ":" + c.Volume).OrderBy(s => s));
		}
	}
}
