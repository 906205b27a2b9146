/*
 * Runs one or more indicator charts from the command line and prints what each computed. Main cuts
 * the arguments at "+" and hands each group to Run, stopping after the first failure. Run looks
 * the indicator up in the IndicatorManager and sets its properties through their type converters.
 * Read turns the data file into a Feed, history already in ChartCandles, and a list of deferred
 * live actions that capture both. Run attaches the provider, replays those actions in file order,
 * and finally Print dumps the per-bar series, alerts, lines, labels and collected log lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using OBVENO.Indicators;
using Utils.Common.Logging;

namespace ChartHost
{
	/// <summary>
	/// Does the chart's part for one indicator: loads the indicator types through the project's
	/// IndicatorManager, attaches the named indicator to the project's IndicatorDataProvider over
	/// the candles of a data file, replays the file's live part, then prints what it computed.
	/// Usage: ChartHost.exe Indicator data-file [Property=Value ...] [+ Indicator data-file ...]
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Collects each logger item as one formatted line, so Print can show the log after the
		/// chart's own output.
		/// </summary>
		private sealed class LogLines : ILoggerListener
		{
			public readonly List<string> Lines = new List<string>();

			public void Add(LoggerItem item) => Lines.Add($"[{item.LogLevel}] {item.Message} ({item.Source})");
		}

		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		/// <summary>
		/// Charts separated by "+" run one after another in one process, as in the terminal, where
		/// indicators of one instrument may share static state.
		/// </summary>
		public static int Main(string[] args)
		{
			var rc = 0;
			var chart = new List<string>();
			// The appended "+" closes the last group, so no trailing "+" is needed: "A f1 + B f2"
			// runs Run([A, f1]) and then Run([B, f2]). Once rc is nonzero, later groups are still
			// gathered but never run.
			foreach (var arg in args.Concat(new[] { "+" }))
			{
				if (arg != "+")
					chart.Add(arg);
				else if (rc == 0)
				{
					rc = Run(chart.ToArray());
					chart.Clear();
				}
			}

			return rc;
		}

		private static int Run(string[] args)
		{
			var baseDir = AppDomain.CurrentDomain.BaseDirectory;
			var manager = new IndicatorManager(Path.Combine(baseDir, "Indicators"));

			// An empty group, such as the one between the two "+" in "A f + + B f", also ends up
			// here and returns 1.
			if (args.Length < 2)
			{
				Console.WriteLine("Usage: ChartHost.exe Indicator data-file [Property=Value ...] [+ Indicator data-file ...]");
				Console.WriteLine("Indicators: " + string.Join(", ", manager.Types.Select(t => t.Type.Name)));
				return 1;
			}

			var log = new LogLines();
			new Logger(Path.Combine(baseDir, "log"), "charthost").AddListener(log);

			// The first type whose CLR type name or display Name matches, ignoring case, is used.
			var type = manager.Types.FirstOrDefault(t => string.Equals(t.Type.Name, args[0], StringComparison.OrdinalIgnoreCase) ||
				string.Equals(t.Name, args[0], StringComparison.OrdinalIgnoreCase));
			if (type == null)
			{
				Console.WriteLine("Unknown indicator " + args[0]);
				return 1;
			}

			var indicator = type.CreateIndicator();
			// Only the first '=' splits, so "Text=a=b" sets Text to "a=b".
			// ConvertFromInvariantString means numbers are written with '.' whatever the machine's
			// culture is.
			foreach (var setting in args.Skip(2).Select(a => a.Split(new[] { '=' }, 2)))
			{
				var property = TypeDescriptor.GetProperties(indicator)[setting[0]];
				if (property == null)
				{
					Console.WriteLine($"{type.Name} has no property {setting[0]}");
					return 1;
				}

				property.SetValue(indicator, property.Converter.ConvertFromInvariantString(setting[1]));
			}

			var (feed, candles, live) = Read(args[1]);
			var provider = new IndicatorDataProvider(candles, manager, feed)
			{
				ChartInfo = new ConsoleChart(feed.ChartType, feed.TimeFrame)
			};

			Console.WriteLine($"{type.Name} ({type.TypeName.Split(',')[0]}) on {candles.Name}: {candles.Candles.Count} candles of history, {live.Count} live events");
			// The live events are replayed only after the indicator has its provider, in the order
			// the file lists them.
			indicator.DataProvider = provider;
			foreach (var e in live)
				e();

			Print(indicator, candles, feed, log);
			indicator.Dispose();
			return 0;
		}

		/// <summary>
		/// Reads the data file: instrument and chart lines, candles with their footprint levels,
		/// then after "live" the candles, trades, depth and cumulative trades to replay.
		/// </summary>
		private static (Feed, ChartCandles, List<Action>) Read(string path)
		{
			Feed feed = null;
			ChartCandles candles = null;
			var live = new List<Action>();
			var isLive = false;

			foreach (var raw in File.ReadAllLines(path))
			{
				// Anything after '#' is dropped, and fields are split on spaces or tabs. Blank and
				// comment-only lines are skipped.
				var f = raw.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (f.Length == 0)
					continue;

				// The field parsers read f only when they are called, and times are taken and kept
				// as UTC.
				decimal D(int i) => decimal.Parse(f[i], Inv);
				DateTime T(int i) => DateTime.Parse(f[i], Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
				MarketDataArg Arg(int time, int price, int volume, MarketDataType dataType, TradeDirection direction) =>
					new MarketDataArg { Time = T(time), Price = D(price), Volume = D(volume), DataType = dataType, Direction = direction };

				switch (f[0])
				{
					// This line has to come before any candle or level line, because those lines
					// use candles.
					case "instrument": // instrument name tick-size chart-type time-frame
						feed = new Feed(f[1], D(2), f[3], f[4]);
						candles = new ChartCandles($"{f[1]} {f[4]}", feed.TickSize);
						break;
					case "live":
						isLive = true;
						break;
					case "candle": // time open high low close volume ask bid maxdelta mindelta ticks oi
						var candle = new IntCandle
						{
							BeginTime = T(1), LastTime = T(1), Open = candles.Ticks(D(2)), High = candles.Ticks(D(3)),
							Low = candles.Ticks(D(4)), Close = candles.Ticks(D(5)), Volume = D(6), Ask = D(7), Bid = D(8),
							Delta = D(7) - D(8), MaxDelta = D(9), MinDelta = D(10), Ticks = (int)D(11), OI = D(12),
							MaxOI = D(12), MinOI = D(12)
						};
						// Betweens is whatever volume is neither ask nor bid: volume 100, ask 60,
						// bid 30 gives 10.
						candle.Betweens = candle.Volume - candle.Ask - candle.Bid;
						// Before the "live" line a candle joins the history at once; after it, the
						// add waits for the replay.
						if (isLive) live.Add(() => candles.Add(candle)); else candles.Add(candle);
						break;
					case "level": // price volume ask bid ticks: a footprint level of the candle above
						// SetLevel parses its fields only when it runs, so a bad number on a live
						// level line shows up during the replay, not while the file is read.
						void SetLevel()
						{
							var level = candles.Level(D(1));
							level.Volume = D(2);
							level.Ask = D(3);
							level.Bid = D(4);
							level.Between = D(2) - D(3) - D(4);
							level.Ticks = (int)D(5);
						}
						if (isLive) live.Add(SetLevel); else SetLevel();
						break;
					case "trade": // time price volume Buy|Sell|Between
						var trade = Arg(1, 2, 3, MarketDataType.Trade, (TradeDirection)Enum.Parse(typeof(TradeDirection), f[4]));
						// Each trade goes to the candles first and then to the feed.
						live.Add(() =>
						{
							candles.Trade(trade);
							feed.Trade(trade);
						});
						break;
					case "depth": // time price volume Ask|Bid
						var depth = Arg(1, 2, 3, (MarketDataType)Enum.Parse(typeof(MarketDataType), f[4]), TradeDirection.Between);
						live.Add(() => feed.Depth(depth));
						break;
					case "cumtrade": // time first-price last-price volume Buy|Sell previous-ask previous-bid new-ask new-bid [their four volumes]
						var time = T(1);
						// Quote volumes are read only when the line has more than ten fields:
						// Quote(6, Ask) takes its price from f[6] and its volume from f[10], and
						// otherwise the volume is 0.
						MarketDataArg Quote(int i, MarketDataType side) =>
							new MarketDataArg { Time = time, Price = D(i), Volume = f.Length > 10 ? D(i + 4) : 0, DataType = side };
						var cumulative = new CumulativeTrade
						{
							Time = time, FirstPrice = D(2), Lastprice = D(3), Volume = D(4),
							Direction = (TradeDirection)Enum.Parse(typeof(TradeDirection), f[5]),
							PreviousAsk = Quote(6, MarketDataType.Ask), PreviousBid = Quote(7, MarketDataType.Bid),
							NewAsk = Quote(8, MarketDataType.Ask), NewBid = Quote(9, MarketDataType.Bid),
							Ticks = new List<MarketDataArg>()
						};
						live.Add(() => feed.Cumulative(cumulative));
						break;
					default:
						// Any other first word stops the run, and the exception carries the raw
						// line.
						throw new FormatException("Unknown line: " + raw);
				}
			}

			return (feed, candles, live);
		}

		private static void Print(Indicator indicator, ChartCandles candles, Feed feed, LogLines log)
		{
			var series = indicator.DataSeries;
			Console.WriteLine("bar time                 open     high     low      close    volume | " +
				string.Join(" | ", series.Select(s => $"{s.Name} ({s.Type})")));
			// There is one row per candle. A series with fewer values than candles prints an empty
			// cell for the missing bars, because Convert.ToString(null) returns an empty string.
			for (var bar = 0; bar < candles.Candles.Count; bar++)
			{
				var c = candles.Candles[bar];
				Console.WriteLine(string.Format(Inv, "{0,3} {1:yyyy-MM-dd HH:mm:ss}  {2,-8} {3,-8} {4,-8} {5,-8} {6,-6} | {7}",
					bar, c.Time, c.Open, c.High, c.Low, c.Close, c.Volume,
					string.Join(" | ", series.Select(s => Convert.ToString(bar < s.Count ? s[bar] : null, Inv)))));
			}

			Console.WriteLine("Alerts:");
			feed.Alerts.ForEach(a => Console.WriteLine("  " + a));
			Console.WriteLine("Lines till touch (first bar, last bar, price, finished, color, width):");
			foreach (var line in indicator.HorizontalLinesTillTouch)
				Console.WriteLine(string.Format(Inv, "  {0} {1} {2} {3} {4} {5}", line.FirstBar, line.SecondBar, line.Price,
					line.Finished, line.Pen.Color.Name, line.Pen.Width));
			Console.WriteLine("Labels:");
			foreach (var label in indicator.Labels.Values)
				Console.WriteLine(string.Format(Inv, "  {0} bar {1} price {2}: {3}", label.Tag, label.Bar, label.TextPrice, label.Text));
			Console.WriteLine($"Trend lines: {indicator.TrendLines.Count}, rectangles: {indicator.Rectangles.Count}");
			Console.WriteLine("Log:");
			log.Lines.ForEach(l => Console.WriteLine("  " + l));
		}
	}
}
