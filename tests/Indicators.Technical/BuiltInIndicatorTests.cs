using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Indicators.Technical
{
	/// <summary>
	/// Each built-in indicator of 004 run by name in the ChartHost on a data file with what it
	/// reads (es.txt: footprint, depth and cumulative trades; es_long.txt: 240 bars and a live
	/// sell-off).
	/// </summary>
	[Collection("ChartHost")]
	public class BuiltInIndicatorTests
	{
		private static bool Any(decimal?[] series) => series.Any(v => v.HasValue && v.Value != 0);

		[Fact]
		public void ObvAddsVolumeOfUpBarsAndSubtractsDownBars()
		{
			var run = ChartHostRun.Run("OBV", "es.txt");

			// Bars 1 and 2 close higher with volumes 895 and 755; bar 6 closes lower with 1850.
			Assert.Equal(new decimal?[] { 0, 895, 1650 }, run.Series(0).Take(3));
			Assert.Equal(5695 - 1850, run.Series(0)[6]);
		}

		[Fact]
		public void TfSignalsMarksTurnsOfTheEmaGap()
		{
			var run = ChartHostRun.Run("TFSignals", "es_long.txt");

			Assert.True(Any(run.Series(1)));
			Assert.True(Any(run.Series(2)));
		}

		/// <summary>
		/// The same signals when every candle arrives after it is attached to an empty chart, also
		/// when each candle opens at its open price and reaches its close with a later trade.
		/// </summary>
		[Fact]
		public void TfSignalsOnAChartThatStartsEmpty()
		{
			var lines = File.ReadAllLines(ChartHostRun.Data("es_long.txt")).Where(l => l != "live").ToList();
			lines.Insert(lines.FindIndex(l => l.StartsWith("instrument")) + 1, "live");
			var file = Path.GetTempFileName();
			File.WriteAllLines(file, lines);
			var run = ChartHostRun.Run("TFSignals", file);

			// candle time open high low close ...: the close becomes the open, then a trade sets it.
			File.WriteAllLines(file, lines.SelectMany(l =>
			{
				var f = l.Split(' ');
				if (f[0] != "candle")
					return new[] { l };
				var close = f[5];
				f[5] = f[2];
				return new[] { string.Join(" ", f), $"trade {f[1]} {close} 0 Between" };
			}));
			var ticked = ChartHostRun.Run("TFSignals", file);
			File.Delete(file);

			var history = ChartHostRun.Run("TFSignals", "es_long.txt");
			Assert.Equal(history.Series(1), run.Series(1));
			Assert.Equal(history.Series(2), run.Series(2));
			Assert.Equal(history.Series(1), ticked.Series(1));
			Assert.Equal(history.Series(2), ticked.Series(2));
		}

		/// <summary>Signals, their till-touch marks and alerts from the last bars' depth.</summary>
		[Theory]
		[InlineData("DOM_Reversal", "ES: Alert Buy:  (sound alert1)")]
		[InlineData("IRA", "ES: Alert Sell:  (sound alert1)")]
		[InlineData("MELROBEX", "ES: Alert Sell:  (sound alert1)")]
		public void SignalIndicatorsDrawArrowsLinesAndAlerts(string indicator, string alert)
		{
			var run = ChartHostRun.Run(indicator, "es.txt", "UseAlert=True");

			Assert.True(Any(run.Series(0)) || Any(run.Series(1)));
			Assert.NotEmpty(run.Section("Lines till touch"));
			Assert.Contains(alert, run.Section("Alerts:"));
		}

		/// <summary>
		/// Without an External instance on the instrument it gives no signal, only its marks (gray under
		/// the last bar); once an External instance has published its volume flag it signals at the
		/// live block start.
		/// </summary>
		[Fact]
		public void MelrobexMultiSignalsOnlyWithTheExternalFlag()
		{
			var alone = ChartHostRun.Run("MELROBEX_multi", "es.txt", "UseAlert=True");
			ChartHostRun.Run("MELROBEX_multi", "es.txt", "SignalMode=External_chart", "Period=1");
			var run = ChartHostRun.Run("MELROBEX_multi", "es.txt", "UseAlert=True");

			Assert.Contains(alone.Section("Lines till touch"), l => l.EndsWith("Gray 3"));
			Assert.Empty(alone.Section("Alerts:"));
			Assert.Equal(5103.75m, run.Series(1)[30]);
			Assert.Contains("ES: Alert Sell:  (sound alert1)", run.Section("Alerts:"));
		}

		[Fact]
		public void ScalperLevelsDrawsZonesFromLargeCumulativeTrades()
		{
			var run = ChartHostRun.Run("Scalper_Levels", "es.txt");

			// A zone line and a filter line per large cumulative trade, from the live bars on.
			var lines = run.Section("Lines till touch");
			Assert.True(lines.Length >= 4);
			Assert.All(lines, l => Assert.True(int.Parse(l.Split(' ')[0]) >= 26));
		}

		/// <summary>NQ_lite keeps the 6 of 12 cumulative trades whose new ask holds 50 or more.</summary>
		[Fact]
		public void ScalperLevelsInAnInstrumentModeFiltersByQuoteVolume()
		{
			var run = ChartHostRun.Run("Scalper_Levels", "es.txt", "InstrumentMode=NQ_lite");

			Assert.Equal(12, run.Section("Lines till touch").Length);
		}

		/// <summary>A calculation error is logged with its exception (a negative Leftbars reads before the first bar).</summary>
		[Fact]
		public void CalculationErrorIsLoggedWithItsException()
		{
			var run = ChartHostRun.Run("Example2_13RevPivot", "es.txt", "Leftbars=-5");

			Assert.Contains("[Error] Error Ошибка: Index was out of range. Must be non-negative and less than the size of the collection.",
				run.Section("Log:"));
		}

		[Fact]
		public void MoonSoonSignalsOnLiveTrades()
		{
			var run = ChartHostRun.Run("MoonSoon", "es_long.txt");

			Assert.Contains("ES: Buy signal (sound alert1)", run.Section("Alerts:"));
			Assert.True(Any(run.Series(1)));
		}

		/// <summary>
		/// An External instance (15-minute chart, down trend) publishes its level; a Junior
		/// instance on the 5-minute chart then signals a sell when its trend flips below that level.
		/// </summary>
		[Fact]
		public void ShorttermJuniorSignalsAgainstTheExternalLevel()
		{
			ChartHostRun.Run("Shortterm_trader_multi", "es_15m.txt", "SignalMode=External_Many_Signals");
			var run = ChartHostRun.Run("Shortterm_trader_multi", "es_long.txt", "UseAlert=True");

			Assert.True(Any(run.Series(1)));
			Assert.True(Any(run.Series(2)));
			Assert.Contains("ES: Alert Sell:  (sound alert1)", run.Section("Alerts:"));
		}
	}
}
