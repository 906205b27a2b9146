/*
 * Holds a chart's data for indicators. ChartCandles keeps three lists that grow together: the
 * tick-valued IntCandle records, one Footprint of per-price levels for each, and the
 * IndicatorCandle wrapping each pair with the tick size. Add appends a candle and raises
 * OnNewCandle; Trade updates the last candle and its footprint and raises OnCandleChanged, so Add
 * must come before any Trade. ConsoleChart answers chart queries with empty or null values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OBVENO.Indicators;

namespace ChartHost
{
	/// <summary>
	/// A candle as the chart keeps it: prices in whole ticks, volumes as they are.
	/// </summary>
	public class IntCandle : IIntCandle
	{
		public int Open { get; set; }
		public int High { get; set; }
		public int Low { get; set; }
		public int Close { get; set; }
		public decimal Ask { get; set; }
		public decimal Bid { get; set; }
		public decimal Betweens { get; set; }
		public decimal Delta { get; set; }
		public int Ticks { get; set; }
		public DateTime BeginTime { get; set; }
		public DateTime LastTime { get; set; }
		public decimal Volume { get; set; }
		public decimal OI { get; set; }
		public decimal MaxOI { get; set; }
		public decimal MinOI { get; set; }
		public decimal MaxDelta { get; set; }
		public decimal MinDelta { get; set; }
	}

	/// <summary>
	/// A candle's footprint: volume, ask, bid and ticks per price level.
	/// </summary>
	public class Footprint : ISupportedPriceInfo
	{
		/// <summary>
		/// Sorted by price; a level exists only once Level has been called for that price.
		/// </summary>
		private readonly SortedDictionary<decimal, PriceVolumeInfo> _levels = new SortedDictionary<decimal, PriceVolumeInfo>();

		public PriceVolumeInfo Level(decimal price)
		{
			// Creates the level on first use, so later trades at the same price add to the same
			// object.
			if (!_levels.TryGetValue(price, out var level))
				_levels.Add(price, level = new PriceVolumeInfo { Price = price });
			return level;
		}

		public PriceVolumeInfo GetPriceVolumeInfo(decimal price) => _levels.TryGetValue(price, out var level) ? level : null;

		/// <summary>
		/// Picks the level with the largest value; on ties the lowest price wins because
		/// OrderByDescending keeps the key order, and with no levels the result is null.
		/// </summary>
		private PriceVolumeInfo Max(Func<PriceVolumeInfo, decimal> value) =>
			_levels.Values.OrderByDescending(value).FirstOrDefault();

		public PriceVolumeInfo MaxVolumePriceInfo => Max(l => l.Volume);
		public PriceVolumeInfo MaxTickPriceInfo => Max(l => l.Ticks);
		public PriceVolumeInfo MaxAskPriceInfo => Max(l => l.Ask);
		public PriceVolumeInfo MaxBidPriceInfo => Max(l => l.Bid);
		public PriceVolumeInfo MaxTimePriceInfo => Max(l => l.Time);
		/// <summary>
		/// Ask minus bid: a level with ask 5 and bid 2 scores 3, one with ask 1 and bid 4 scores
		/// -3.
		/// </summary>
		public PriceVolumeInfo MaxPositiveDeltaPriceInfo => Max(l => l.Ask - l.Bid);
		public PriceVolumeInfo MaxNegativeDeltaPriceInfo => Max(l => l.Bid - l.Ask);
	}

	/// <summary>
	/// The chart's candles: history read from the data file, then new candles and trades that
	/// change the forming one.
	/// </summary>
	public class ChartCandles : ICandleCreator
	{
		private readonly decimal _tickSize;
		private readonly List<IntCandle> _intCandles = new List<IntCandle>();
		private readonly List<Footprint> _footprints = new List<Footprint>();

		public ChartCandles(string name, decimal tickSize)
		{
			Name = name;
			_tickSize = tickSize;
		}

		public string Name { get; }

		public List<IndicatorCandle> Candles { get; } = new List<IndicatorCandle>();

		public event Action<IndicatorCandle> OnNewCandle;
		public event Action<IndicatorCandle> OnRemoveCandle;
		public event Action<IndicatorCandle> OnCandleChanged;

		/// <summary>
		/// Converts a price to whole ticks, rounding to the nearest and halves to even: with tick
		/// size 0.25, price 100.10 gives 400.4, which rounds to 400.
		/// </summary>
		public int Ticks(decimal price) => (int)Math.Round(price / _tickSize);

		public void Add(IntCandle candle)
		{
			var footprint = new Footprint();
			_intCandles.Add(candle);
			_footprints.Add(footprint);
			// Index i of all three lists refers to the same candle, which Trade relies on when it
			// takes the last entry of each.
			Candles.Add(new IndicatorCandle(footprint, candle, _tickSize));
			OnNewCandle?.Invoke(Candles[Candles.Count - 1]);
		}

		/// <summary>A footprint level of the last candle.</summary>
		public PriceVolumeInfo Level(decimal price) => _footprints[_footprints.Count - 1].Level(price);

		/// <summary>A trade changes the forming candle and its footprint.</summary>
		public void Trade(MarketDataArg trade)
		{
			// Throws if no candle has been added yet; trades always change the last candle.
			var candle = _intCandles[_intCandles.Count - 1];
			var price = Ticks(trade.Price);
			candle.Close = price;
			// These lines only widen the range, so the candle passed to Add must already have High
			// and Low set in ticks.
			candle.High = Math.Max(candle.High, price);
			candle.Low = Math.Min(candle.Low, price);
			candle.Volume += trade.Volume;
			candle.Ticks++;
			candle.LastTime = trade.Time;

			// The footprint is keyed by the raw trade price, while the candle stores ticks.
			var level = Level(trade.Price);
			level.Volume += trade.Volume;
			level.Ticks++;

			// Buy volume counts as ask, sell volume as bid, anything else as between; only ask and
			// bid enter Delta.
			if (trade.Direction == TradeDirection.Buy)
			{
				candle.Ask += trade.Volume;
				level.Ask += trade.Volume;
			}
			else if (trade.Direction == TradeDirection.Sell)
			{
				candle.Bid += trade.Volume;
				level.Bid += trade.Volume;
			}
			else
			{
				candle.Betweens += trade.Volume;
				level.Between += trade.Volume;
			}

			// Delta is recomputed from the totals, and MaxDelta and MinDelta track its extremes.
			// Starting from 0, a buy of 5 and a sell of 2 give delta 3; a further sell of 4 gives
			// -1, so MaxDelta is 3 and MinDelta is -1.
			candle.Delta = candle.Ask - candle.Bid;
			candle.MaxDelta = Math.Max(candle.MaxDelta, candle.Delta);
			candle.MinDelta = Math.Min(candle.MinDelta, candle.Delta);
			OnCandleChanged?.Invoke(Candles[Candles.Count - 1]);
		}
	}

	/// <summary>
	/// What the chart tells indicators about itself. A console chart has no panes, mouse or
	/// keyboard.
	/// </summary>
	public class ConsoleChart : IChart
	{
		public ConsoleChart(string chartType, string timeFrame)
		{
			ChartType = chartType;
			TimeFrame = timeFrame;
		}

		/// <summary>
		/// No drawing area or input devices: the region is empty and the manager and info objects
		/// are null, so callers must handle null.
		/// </summary>
		public Rectangle Region => Rectangle.Empty;
		public IChartCoordinatesManager CoordinatesManager => null;
		public IMouseLocationInfo MouseLocationInfo => null;
		public IKeyboardInfo KeyboardInfo => null;
		public IChartContainer PriceChartContainer => null;
		public IContainer ChartContainer => null;
		public string StringFormat => "{0:0.00}";
		public string ChartType { get; }
		public string TimeFrame { get; }
		public ChartVisualModes ChartVisualMode => ChartVisualModes.Candles;
	}
}
