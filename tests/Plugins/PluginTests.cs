using System;
using System.IO;
using System.Linq;
using OBVENO.Indicators;
using Tests.Indicators.Technical;
using Xunit;

namespace Tests.Plugins
{
	/// <summary>
	/// The example indicators of 005 and 006, loaded by the ChartHost's IndicatorManager from
	/// its Indicators folder, run by name on es_long.txt (240 bars and a live sell-off).
	/// </summary>
	[Collection("ChartHost")]
	public class PluginTests
	{
		private static readonly Lazy<IndicatorManager> Manager = new Lazy<IndicatorManager>(() =>
			new IndicatorManager(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Indicators")));

		private static void AssertPlugin(string indicator) =>
			Assert.StartsWith("OBVENO.Indicators.Technical.Examples",
				Manager.Value.Types.Single(t => t.Type.Name == indicator).Type.Assembly.GetName().Name);

		/// <summary>Each logs what it computed: its statistics or its backtest over the history.</summary>
		[Theory]
		[InlineData("Example1_1", "", "Hello World 2")]
		[InlineData("Example1_2", "", "Last bar is Bullish")]
		[InlineData("Example1_3", "", "Quantity of Upbars 122")]
		[InlineData("Example1_4", "", "Total Bearish Length 91")]
		[InlineData("Example2_1", "", "Buy Signals = 0, avgAsk = 803.4")]
		[InlineData("Example2_2", "", "Longs Hold=10: PF=0.18")]
		[InlineData("Example2_3", "", "Buy Signals = 55")]
		[InlineData("Example2_4", "", "Buy Signals = 12")]
		[InlineData("Example2_5Open", "_percent=20", "Hold=9 Typical=-3.41667")]
		[InlineData("Example2_6sell", "_percent=20", "Hold=9 Typical=5.625")]
		[InlineData("Example2_7Dspeed", "", "Buy Signals = 98")]
		[InlineData("Example2_8Sqm", "", "Buy Signals = 1 Sell Signals = 1")]
		[InlineData("Example2_9Fractals", "", "[0][i]=5170.000 prevLow=5201.75")]
		[InlineData("Example2_11", "", "FC1 2.75 FC2= 4.25 FC3=6.50")]
		[InlineData("Example2_12Para", "", "Результат по лонгу 62.75 / 5 по шорт 43.75 / 6")]
		[InlineData("Example2_13RevPivot", "", "Результат Net 48.75 / 4")]
		[InlineData("Example2_14RevPivotPlus", "", "Buy Signal 1")]
		[InlineData("Example2_15Finding", "", "YES")]
		[InlineData("Example2_16Volty", "", "SL\t10\tTP\t120\tNET\t60.00\t3\t20.00")]
		[InlineData("Example2_17VoltyCurves", "", "SL\t5\tTP\t5\tNET\t5.00\t8\t0.625")]
		[InlineData("Example2_18Aroon", "", "Longs=4 Shorts=5 Profit=95.75")]
		[InlineData("Example2_19Super", "", "Shorts=3 Profit Shorts=34.75")]
		[InlineData("Example2_20VPF", "", "Longs=3 Profit Longs=57.00")]
		[InlineData("Example2_21Cc", "", "Shorts=2 Profit Shorts=33.75")]
		[InlineData("Example2_22CoppockReversal", "", "Shorts=15 Profit Shorts=7.50")]
		[InlineData("Example2_23Paralines", "_cent=0.25", "4.25 \t-10.05604 \t-15.06944 \t2 \t3 \t-25.12548")]
		public void PluginLogsItsResults(string indicator, string setting, string expected)
		{
			AssertPlugin(indicator);

			var run = setting.Length == 0
				? ChartHostRun.Run(indicator, "es_long.txt")
				: ChartHostRun.Run(indicator, "es_long.txt", setting);

			Assert.Contains(run.Section("Log:"), l => l.Contains(expected) && l.EndsWith($"(OBVENO.Indicators.Technical.{indicator})"));
		}

		/// <summary>
		/// A backtest with no long reports zero per trade, starts from zero on each pass over the
		/// history, and counts a short that falls to its exit as a gain.
		/// </summary>
		[Fact]
		public void BacktestsCountEachTradeOnceWithItsSign()
		{
			Assert.Contains("[Info] Итого. Результат на 1 лонг 0 на 1 шорт 0 (OBVENO.Indicators.Technical.Example2_13RevPivot)",
				ChartHostRun.Run("Example2_13RevPivot", "es.txt").Section("Log:"));
			Assert.Equal("[Info] Итого NET: 35.00 / 8 на 1 сделку 4.375 (OBVENO.Indicators.Technical.Example2_14RevPivotPlus)",
				ChartHostRun.Run("Example2_14RevPivotPlus", "es_long.txt").Section("Log:").Last(l => l.Contains("Итого NET")));
			Assert.Contains(ChartHostRun.Run("Example2_8Sqm", "es_long.txt").Section("Log:"), l => l.Contains("ExitPrice=5175.00 profit=25.00 Net=25.00"));
		}

		/// <summary>
		/// Export plots its five child indicators and writes every candle with them to
		/// C:\test\test.txt, whose folder must exist as on Windows. Under Mono with MONO_IOMAP=all
		/// that is C:/test/test.txt in the working folder; without it, a file of that name there.
		/// </summary>
		[Fact]
		public void ExportWritesCandlesWithIndicatorValues()
		{
			AssertPlugin("Export");
			const string file = "C:\\test\\test.txt";
			Directory.CreateDirectory("C:/test");
			File.Delete(file);

			var run = ChartHostRun.Run("Export", "es_long.txt");

			var rows = File.ReadAllLines(file);
			File.Delete(file);
			Directory.Delete("C:", true);
			Assert.Equal(240, rows.Length);
			// Time (two fields), OHLC, ask, bid, open interest, five values; the first candle.
			Assert.Equal(new[] { "5150.00", "5150.25", "5150.00", "5150.25", "1570", "645", "120004" }, rows[0].Split(' ').Skip(2).Take(7));
			Assert.Equal(14, rows[0].Split(' ').Length);
			Assert.Equal(new[] { "Text", "End" }, run.Section("Log:").Take(2).Select(l => l.Split(' ')[1]));
			Assert.True(run.Series(2).Count(v => v > 0) > 200);
		}
	}
}
