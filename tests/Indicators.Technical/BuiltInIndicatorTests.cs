using System.Linq;
using Xunit;

namespace Tests.Indicators.Technical
{
	/// <summary>
	/// I3: each built-in indicator of 004 run by name in the ChartHost on a data file with what it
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
		/// Without an External instance on the instrument it only marks the last bar (gray); once an
		/// External instance has published its volume flag it signals at the live block start.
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
