using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media;
using ChartHost;
using OBVENO.Indicators;
using OBVENO.Indicators.Drawing;
using OBVENO.Indicators.Technical;
using Xunit;
using Pen = System.Drawing.Pen;

namespace Tests.Indicators
{
	/// <summary>
	/// An indicator as a plug-in writer makes one: the candle body per bar, three lines till
	/// touch from bar 0, an alert per trade, and the depth and cumulative trades it receives.
	/// </summary>
	public sealed class Probe : Indicator
	{
		public readonly List<MarketDataArg> Depth = new List<MarketDataArg>();
		public readonly List<CumulativeTrade> Cumulative = new List<CumulativeTrade>();

		public Probe() : base(true)
		{
		}

		protected override void OnCalculate(int bar, decimal value)
		{
			var candle = GetCandle(bar);
			this[bar] = candle.Close - candle.Open;

			if (bar == 0)
			{
				// Bar 2's high reaches this price exactly.
				HorizontalLinesTillTouch.Add(new LineTillTouch(0, candle.High + 2, new Pen(System.Drawing.Color.Red)));
				HorizontalLinesTillTouch.Add(new LineTillTouch(0, candle.Low - 10, new Pen(System.Drawing.Color.Red), 2));
				HorizontalLinesTillTouch.Add(new LineTillTouch(0, candle.High + 10, new Pen(System.Drawing.Color.Red)));
			}
		}

		protected override void NewTick(MarketDataArg arg) =>
			AddAlert("alert.wav", Instrument, "trade at " + arg.Price, Colors.Black, Colors.Red);

		protected override void DepthChanged(MarketDataArg arg) => Depth.Add(arg);

		protected override void CumulativeTrade(CumulativeTrade arg) => Cumulative.Add(arg);
	}

	public class IndicatorTests
	{
		private static readonly DateTime Start = new DateTime(2024, 3, 4, 14, 30, 0, DateTimeKind.Utc);

		/// <summary>The chart's part: a feed and candles with open, high, low, close in points.</summary>
		private static (Feed, ChartCandles, IndicatorDataProvider) Chart(params decimal[][] ohlc)
		{
			var feed = new Feed("ES", 0.25m, "TimeFrame", "5m");
			var candles = new ChartCandles("ES 5m", feed.TickSize);
			for (var i = 0; i < ohlc.Length; i++)
				AddCandle(candles, i, ohlc[i]);

			var provider = new IndicatorDataProvider(candles, new IndicatorManager(Path.Combine(Path.GetTempPath(), "ind-empty")), feed)
			{
				ChartInfo = new ConsoleChart(feed.ChartType, feed.TimeFrame)
			};
			return (feed, candles, provider);
		}

		private static void AddCandle(ChartCandles candles, int i, decimal[] c)
		{
			candles.Add(new IntCandle
			{
				BeginTime = Start.AddMinutes(5 * i), Open = candles.Ticks(c[0]), High = candles.Ticks(c[1]),
				Low = candles.Ticks(c[2]), Close = candles.Ticks(c[3]), Volume = 100, Ask = 60, Bid = 40
			});
			candles.Level(c[3]).Volume = 100;
		}

		/// <summary>
		/// History is calculated on attach; a live candle, a trade that changes it, depth and
		/// cumulative trades reach the indicator; trades raise alerts; lines end when touched or
		/// after their length, and the rest run to the last bar.
		/// </summary>
		[Fact]
		public void IndicatorFollowsHistoryThenLiveData()
		{
			var (feed, candles, provider) = Chart(
				new[] { 100m, 102m, 99m, 101m }, new[] { 101m, 102.5m, 100m, 102m }, new[] { 102m, 104m, 101m, 103.5m });
			var probe = new Probe { DataProvider = provider };

			Assert.Equal(new[] { 1m, 1m, 1.5m }, Enumerable.Range(0, 3).Select(i => probe[i]));
			Assert.Equal(1, feed.Subscriptions);

			AddCandle(candles, 3, new[] { 103.5m, 104m, 103m, 104m });
			var trade = new MarketDataArg { Price = 104.25m, Volume = 5, Direction = TradeDirection.Buy, DataType = MarketDataType.Trade };
			candles.Trade(trade);
			feed.Trade(trade);
			feed.Depth(new MarketDataArg { Price = 104.5m, Volume = 30, DataType = MarketDataType.Ask });
			feed.Cumulative(new CumulativeTrade { Lastprice = 104.25m, Volume = 50, Direction = TradeDirection.Buy });

			Assert.Equal(new[] { 1m, 1m, 1.5m, 0.75m }, Enumerable.Range(0, 4).Select(i => probe[i]));
			Assert.Equal(new[] { "ES: trade at 104.25 (sound alert.wav)" }, feed.Alerts);
			Assert.Equal(30m, feed.CumulativeDomAsks);
			Assert.Single(probe.Depth);
			Assert.Single(probe.Cumulative);
			Assert.Equal(new[] { (2, true), (2, true), (3, false) },
				probe.HorizontalLinesTillTouch.Select(l => (l.SecondBar, l.Finished)));

			probe.Dispose();
			Assert.Equal(0, feed.Subscriptions);
		}

		/// <summary>
		/// The manager finds the built-in indicators and those of a plug-in DLL in its folder;
		/// an indicator saved with changed parameters and series styling loads back with them, on
		/// its candle source.
		/// </summary>
		[Fact]
		public void ManagerFindsTypesAndSavedIndicatorLoadsBack()
		{
			var folder = Path.Combine(Path.GetTempPath(), "ind-plugins-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			File.Copy(typeof(Probe).Assembly.Location, Path.Combine(folder, "Tests.dll"));
			var manager = new IndicatorManager(folder);
			Assert.Contains(manager.Types, t => t.Type == typeof(OBV));
			Assert.Contains(manager.Types, t => t.Type.Name == nameof(Probe));

			var (_, _, provider) = Chart(new[] { 100m, 102m, 99m, 101m }, new[] { 101m, 102.5m, 100m, 102m });
			var ira = (IRA)manager.Types.First(t => t.Type == typeof(IRA)).CreateIndicator();
			ira.Impulse = 7;
			ira.ZoneColor = Colors.Green;
			((ValueDataSeries)ira.DataSeries[1]).Color = Colors.Blue;
			ira.DataProvider = provider;

			var loaded = (IRA)manager.Load(manager.Save(ira), provider);

			Assert.Equal(7, loaded.Impulse);
			Assert.Equal(Colors.Green, loaded.ZoneColor);
			Assert.Equal(Colors.Blue, ((ValueDataSeries)loaded.DataSeries[1]).Color);
			Assert.Equal(DataSeriesType.Bars, loaded.SourceDataSeries.Type);
			Assert.Same(provider, loaded.DataProvider);
		}

		/// <summary>
		/// An indicator fed by another indicator's series saves its source with it and loads back
		/// on a new instance of that source.
		/// </summary>
		[Fact]
		public void IndicatorOnIndicatorLoadsBackWithItsSource()
		{
			var manager = new IndicatorManager(Path.Combine(Path.GetTempPath(), "ind-empty"));
			manager.AddIndicatorType(typeof(OBVOnOBV));
			var (_, _, provider) = Chart(new[] { 100m, 102m, 99m, 101m }, new[] { 101m, 102.5m, 100m, 99m });
			var obv = new OBV { DataProvider = provider };
			var probe = new OBVOnOBV { DataProvider = provider };
			probe.SourceDataSeries = new IndicatorSeries(obv, 0);

			var loaded = (OBVOnOBV)manager.Load(manager.Save(probe), provider);

			var source = Assert.IsType<IndicatorSeries>(loaded.SourceDataSeries);
			Assert.IsType<OBV>(source.Indicator);
			Assert.NotSame(obv, source.Indicator);
			Assert.Equal(new[] { obv[0], obv[1] }, new[] { loaded[0], loaded[1] });
		}

		/// <summary>Copies its source: an indicator that takes any series.</summary>
		public sealed class OBVOnOBV : Indicator
		{
			protected override void OnCalculate(int bar, decimal value) => this[bar] = value;
		}
	}
}
