using System;
using System.IO;
using System.Linq;
using ChartHost;
using OBVENO.Indicators;
using OBVENO.Indicators.Technical;
using Xunit;

namespace Tests.Indicators.Technical
{
	/// <summary>
	/// The rules of the standard indicators the others build on, each checked against a value
	/// worked out by hand, on a chart fed through the project's IndicatorDataProvider.
	/// </summary>
	public class StandardIndicatorTests
	{
		private static readonly DateTime Start = new DateTime(2024, 3, 4, 14, 30, 0, DateTimeKind.Utc);

		/// <summary>Candles given as open, high, low, close, volume, ask, bid; step apart.</summary>
		private static IndicatorDataProvider Chart(TimeSpan step, params decimal[][] bars)
		{
			var feed = new Feed("ES", 0.01m, "TimeFrame", "5m");
			var candles = new ChartCandles("ES 5m", feed.TickSize);
			for (var i = 0; i < bars.Length; i++)
			{
				var c = bars[i];
				candles.Add(new IntCandle
				{
					BeginTime = Start + TimeSpan.FromTicks(step.Ticks * i), Open = candles.Ticks(c[0]), High = candles.Ticks(c[1]),
					Low = candles.Ticks(c[2]), Close = candles.Ticks(c[3]), Volume = c[4], Ask = c[5], Bid = c[6], Delta = c[5] - c[6]
				});
			}

			return new IndicatorDataProvider(candles, new IndicatorManager(Path.Combine(Path.GetTempPath(), "ind-empty")), feed);
		}

		/// <summary>Candles that open and close at each close, one point above and below it.</summary>
		private static IndicatorDataProvider Closes(params decimal[] closes) =>
			Chart(TimeSpan.FromMinutes(5), closes.Select(c => new[] { c, c + 1, c - 1, c, 100m, 60m, 40m }).ToArray());

		private static decimal[] Values(Indicator indicator, int series = 0) =>
			Enumerable.Range(0, indicator.CurrentBar).Select(i => Math.Round((decimal)indicator.DataSeries[series][i], 4)).ToArray();

		[Fact]
		public void EmaFollowsPushedValuesAndRecalculatesThemOnANewPeriod()
		{
			var ema = new EMA { Period = 3 };

			// Factor 2 / (3 + 1) = 0.5.
			Assert.Equal(new[] { 10m, 11m, 12.5m }, new[] { ema.Calculate(0, 10), ema.Calculate(1, 12), ema.Calculate(2, 14) });

			ema.Period = 1;
			Assert.Equal(new[] { 10m, 12m, 14m }, Values(ema));
		}

		[Fact]
		public void EmaOnTheCloseSeries()
		{
			var ema = new EMA { Period = 3, DataProvider = Closes(10, 12, 14) };

			Assert.Equal(new[] { 10m, 11m, 12.5m }, Values(ema));
		}

		/// <summary>True ranges 3, 4 (gap up from 11 to a high of 15), 1; Wilder's mean over 2.</summary>
		[Fact]
		public void AtrSmoothsTrueRangesThatIncludeGaps()
		{
			var atr = new ATR
			{
				Period = 2,
				DataProvider = Chart(TimeSpan.FromMinutes(5),
					new[] { 10m, 12m, 9m, 11m, 1, 0, 0 }, new[] { 14m, 15m, 13.5m, 14.5m, 1, 0, 0 }, new[] { 14.5m, 15m, 14m, 14.25m, 1, 0, 0 })
			};

			Assert.Equal(new[] { 3m, 3.5m, 2.25m }, Values(atr));
		}

		[Fact]
		public void HighestAndLowestLookBackTenBars()
		{
			var provider = Closes(5, 9, 1, 2, 3, 4, 5, 6, 7, 8, 2, 3, 4);
			var highest = new Highest { DataProvider = provider };
			var lowest = new Lowest { DataProvider = provider };

			Assert.Equal(new[] { 9m, 8m, 8m }, Values(highest).Skip(10));
			Assert.Equal(new[] { 1m, 1m, 2m }, Values(lowest).Skip(10));
		}

		/// <summary>
		/// Bar 1 moves all the way (efficiency 1: step (2/3)^2 of the gap); bar 2 comes back (no
		/// net change: step (2/31)^2).
		/// </summary>
		[Fact]
		public void KamaStepsByTheSquaredAdaptiveConstant()
		{
			var kama = new KAMA { DataProvider = Closes(10, 11, 10) };

			Assert.Equal(new[] { 10m, 10.4444m, 10.4426m }, Values(kama));
		}

		/// <summary>Bar 2: mean gain (1 + 0) / 2, mean loss (0 + 0.5) / 2, RSI = 100 - 100 / 3.</summary>
		[Fact]
		public void RsiComparesMeanGainsAndLosses()
		{
			var rsi = new RSI { DataProvider = Closes(10, 11, 10.5m) };

			Assert.Equal(new[] { 50m, 100m, 66.6667m }, Values(rsi));
		}

		/// <summary>
		/// The stop stays under the last two lows (10) while new highs raise the factor to 0.06;
		/// at bar 3 it would be 10.15, the low of 9.5 breaks it and it flips to the extreme 12.5.
		/// </summary>
		[Fact]
		public void ParabolicSarTrailsThenFlipsToTheExtreme()
		{
			var sar = new ParabolicSAR
			{
				DataProvider = Chart(TimeSpan.FromMinutes(5), new[] { 10m, 11m, 10m, 11m, 1, 0, 0 }, new[] { 11m, 12m, 10.5m, 12m, 1, 0, 0 },
					new[] { 12m, 12.5m, 11m, 12m, 1, 0, 0 }, new[] { 12m, 12.4m, 9.5m, 9.6m, 1, 0, 0 })
			};

			Assert.Equal(new[] { 10m, 10m, 10m, 12.5m }, Values(sar));
		}

		/// <summary>
		/// Period 1, multiplier 1: bar 0's bands are 10 -+ 2 in an up trend; bar 1 closes at 6.5,
		/// below the lower band 8, and the down line takes the upper band 12.
		/// </summary>
		[Fact]
		public void SuperTrendShowsOnlyTheActiveLine()
		{
			var superTrend = new SuperTrend
			{
				Period = 1,
				Multiplier = 1,
				DataProvider = Chart(TimeSpan.FromMinutes(5), new[] { 10m, 11m, 9m, 10m, 1, 0, 0 }, new[] { 10m, 10m, 6m, 6.5m, 1, 0, 0 })
			};

			Assert.Equal(new[] { 8m, 0m }, Values(superTrend, 0));
			Assert.Equal(new[] { 0m, 12m }, Values(superTrend, 1));
		}

		/// <summary>
		/// Closes 1, 2, 3 (ranges of 2): Bollinger 2 -+ 2 * sqrt(2/3) inside Keltner 2 -+ 1.5 * 2,
		/// so the squeeze is on; deviations 0, 0.5, 1 give a regression value of 1.
		/// </summary>
		[Fact]
		public void SqueezeMomentumSplitsMomentumBySqueeze()
		{
			var squeeze = new SqueezeMomentum { BBPeriod = 3, BBMultFactor = 2, KCPeriod = 3, KCMultFactor = 1.5m, DataProvider = Closes(1, 2, 3) };

			Assert.Equal(1m, Values(squeeze, 0)[2]);
			Assert.Equal(new[] { 0m, 0m, 0m }, new[] { 1, 2, 3 }.Select(k => Values(squeeze, k)[2]));
			Assert.Equal(3.633m, Math.Round(Values(squeeze, 6)[2], 3));
		}

		/// <summary>Candles 30 s apart: the minute up to each candle holds it and the one before.</summary>
		[Fact]
		public void SpeedOfTapeSumsTheLastMinute()
		{
			var speed = new SpeedOfTape
			{
				Type = SpeedOfTape.SpeedOfTapeType.Delta,
				DataProvider = Chart(TimeSpan.FromSeconds(30), new[] { 1m, 1, 1, 1, 20, 15, 5 }, new[] { 1m, 1, 1, 1, 10, 3, 7 },
					new[] { 1m, 1, 1, 1, 10, 8, 2 }, new[] { 1m, 1, 1, 1, 5, 3, 2 })
			};

			Assert.Equal(new[] { 10m, 6m, 2m, 7m }, Values(speed));
			speed.Type = SpeedOfTape.SpeedOfTapeType.Volume;
			Assert.Equal(15m, speed[3]);
		}

		/// <summary>Rates of change (14 + 11 bars, from the first bar here) 0, 20, 42; weights 1, 2.</summary>
		[Fact]
		public void CoppockCurveWeighsTheSummedRatesOfChange()
		{
			var coppock = new CoppockCurve { Period = 2, DataProvider = Closes(100, 110, 121) };

			Assert.Equal(new[] { 0m, 13.3333m, 34.6667m }, Values(coppock));
		}

		/// <summary>Highs 2, 6, 3, 4, 5, 3 and lows 0, 4, 1, 2, 3, 1 over period 5.</summary>
		[Fact]
		public void AroonCountsBarsSinceTheExtremes()
		{
			var aroon = new AroonIndicator { Period = 5, DataProvider = Closes(1, 5, 2, 3, 4, 2) };

			Assert.Equal(new[] { 40m, 20m }, Values(aroon, 0).Skip(4));
			Assert.Equal(new[] { 20m, 0m }, Values(aroon, 1).Skip(4));
		}

		[Fact]
		public void FractalsMarkTheMiddleOfFiveBars()
		{
			var fractals = new Fractals { DataProvider = Closes(1, 2, 5, 2, 1, 3) };

			Assert.Equal(new[] { 0m, 0m, 6m, 0m }, Values(fractals, 0).Take(4));
			Assert.Equal(new[] { 0m, 0m, 0m, 0m }, Values(fractals, 1).Take(4));
		}

		/// <summary>Closes 1, 2, 3 read one bar ahead: 4, less the width 0.5; volume-weighted mean 2.25.</summary>
		[Fact]
		public void VpfComparesTheForecastWithTheVolumeWeightedMean()
		{
			var vpf = new VPF
			{
				Period = 3,
				Predict = 1,
				BandsWidth = 0.5m,
				DataProvider = Chart(TimeSpan.FromMinutes(5), new[] { 1m, 1, 1, 1, 100, 0, 0 }, new[] { 2m, 2, 2, 2, 100, 0, 0 },
					new[] { 3m, 3, 3, 3, 200, 0, 0 })
			};

			Assert.Equal(3.5m, Values(vpf, 0)[2]);
			Assert.Equal(2.25m, Values(vpf, 1)[2]);
		}
	}
}
