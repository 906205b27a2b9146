/*
 * Passes market data to indicators: the host calls Trade, Depth and Cumulative, and each raises
 * the matching event. Depth keeps an order book keyed by price and reports changes of the best
 * quotes. Cumulative trades are also kept in a list, which RequestCumulativeTrades filters.
 * Session, week and month checks compare calendar dates, and alerts are stored as text lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using OBVENO.Indicators;
using Bitmap = System.Drawing.Bitmap;

namespace ChartHost
{
	/// <summary>
	/// The live feed: instrument details, and the trades, depth and cumulative trades of the data
	/// file replayed one by one after the history is loaded. Alerts are kept as text lines.
	/// </summary>
	public class Feed : IOnlineDataProvider
	{
		/// <summary>
		/// One entry per price, with bids and asks in the same map; keys ascend, so in a normal
		/// book the bids sit below the asks.
		/// </summary>
		private readonly SortedDictionary<decimal, MarketDataArg> _book = new SortedDictionary<decimal, MarketDataArg>();

		public Feed(string instrument, decimal tickSize, string chartType, string timeFrame)
		{
			Instrument = instrument;
			TickSize = tickSize;
			ChartType = chartType;
			TimeFrame = timeFrame;
		}

		public string ChartType { get; }
		public decimal TickSize { get; }
		public string Instrument { get; }
		public string TimeFrame { get; }
		public string StringFormat => "{0:0.00}";
		public string DataPath => AppDomain.CurrentDomain.BaseDirectory;

		public List<CumulativeTrade> CumulativeTrades { get; } = new List<CumulativeTrade>();
		public List<string> Alerts { get; } = new List<string>();
		public int Subscriptions { get; private set; }

		public event Action<MarketDataArg> NewTrade;
		public event Action<MarketDataArg> MarketDepthChanged;
		public event Action<MarketDataArg> BestBidAskChanged;
		public event Action<CumulativeTrade> NewCumulativeTrade;
		public event Action<CumulativeTrade> UpdateCumulativeTrade;
		public event Action<CumulativeTradesRequest, List<CumulativeTrade>> HistoricalCumulativeTrades;
		public event Action<IndicatorCandle, FixedProfilePeriods> FixedProfileReceived;

		/// <summary>
		/// Only counts calls; nothing else reads the count here.
		/// </summary>
		public void Subscribe() => Subscriptions++;

		public void Unsubscribe() => Subscriptions--;

		public void Trade(MarketDataArg trade) => NewTrade?.Invoke(trade);

		/// <summary>
		/// A depth line sets the volume at a price (0 removes it); a change of the best bid or ask
		/// is reported as well.
		/// </summary>
		public void Depth(MarketDataArg depth)
		{
			// The best quotes are taken before and after the change, so BestBidAskChanged is
			// raised only when one of them actually moves.
			var bestBefore = Best();
			// Volume 0 deletes the level; any other volume replaces the entry at that price,
			// whichever side it was on.
			if (depth.Volume == 0)
				_book.Remove(depth.Price);
			else
				_book[depth.Price] = depth;
			MarketDepthChanged?.Invoke(depth);
			var best = Best();
			// Compares references, so a new depth object at the best price counts as a change even
			// with equal volume. An ask update reports the best ask, any other the best bid, and
			// that value is null when its side is empty.
			if (best.Item1 != bestBefore.Item1 || best.Item2 != bestBefore.Item2)
				BestBidAskChanged?.Invoke(depth.DataType == MarketDataType.Ask ? best.Item2 : best.Item1);
		}

		/// <summary>
		/// The best bid is the highest-priced bid (last in ascending order); the best ask is the
		/// lowest-priced ask (first).
		/// </summary>
		private Tuple<MarketDataArg, MarketDataArg> Best() => Tuple.Create(
			_book.Values.Where(d => d.DataType == MarketDataType.Bid).LastOrDefault(),
			_book.Values.FirstOrDefault(d => d.DataType == MarketDataType.Ask));

		public void Cumulative(CumulativeTrade trade)
		{
			CumulativeTrades.Add(trade);
			NewCumulativeTrade?.Invoke(trade);
		}

		public void RedrawChart(RedrawArg redrawArg)
		{
		}

		public void RequestCumulativeTrades(CumulativeTradesRequest request)
		{
			// Both ends of the time and volume ranges are inclusive, and the answer is raised at
			// once through HistoricalCumulativeTrades.
			var trades = CumulativeTrades.Where(t => t.Time >= request.BegingTime && t.Time <= request.EndTime &&
				t.Volume >= request.MinVolume && t.Volume <= request.MaxVolume).ToList();
			HistoricalCumulativeTrades?.Invoke(request, trades);
		}

		public void GetFixedProfile(FixedProfileRequest request) =>
			throw new NotSupportedException("The data file holds no fixed profiles.");

		/// <summary>
		/// isUtc is not used: a new session is any change of calendar date.
		/// </summary>
		public bool IsNewSession(DateTime prevTime, DateTime newTime, bool isUtc = true) => prevTime.Date != newTime.Date;

		/// <summary>
		/// Weeks start on Monday, and week 1 is the first with four days in the new year. The
		/// seven-day test catches times with the same week number in different years.
		/// </summary>
		public bool IsNewWeek(DateTime prevTime, DateTime newTime, bool isUtc = true) =>
			Week(prevTime) != Week(newTime) || (newTime - prevTime).TotalDays >= 7;

		public bool IsNewMonth(DateTime prevTime, DateTime newTime, bool isUtc = true) =>
			prevTime.Year != newTime.Year || prevTime.Month != newTime.Month;

		private static int Week(DateTime time) =>
			CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

		public Bitmap GetScreenshot() => throw new NotSupportedException("A console chart has no picture.");

		public void AddAlert(string soundFile, string instrument, string message, Color background, Color foreground) =>
			Alerts.Add($"{instrument}: {message} (sound {soundFile})");

		/// <summary>
		/// Sums the volume of every ask level in the book; the bid total below works the same way.
		/// </summary>
		public decimal CumulativeDomAsks => _book.Values.Where(d => d.DataType == MarketDataType.Ask).Sum(d => d.Volume);

		public decimal CumulativeDomBids => _book.Values.Where(d => d.DataType == MarketDataType.Bid).Sum(d => d.Volume);

		public IEnumerable<MarketDataArg> GetMarketDepthSnapshot() => _book.Values.ToList();
	}
}
