/*
 * Places buy and sell markers based on a SuperTrend child indicator as live ticks arrive. On each
 * tick it takes the larger of the SuperTrend's two series at the previous bar as a line. A price
 * below the line searches back for the highest close among positive-delta candles, and a price
 * above it searches for the lowest close among negative-delta candles. A signal fires once price
 * moves FilterPips ticks past that close, and _lastSignalIsBuy keeps alerts alternating between
 * buy and sell.
 */
namespace OBVENO.Indicators.Technical
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using OBVENO.Indicators;
	using Utils.Common.Logging;
	using Colors = System.Windows.Media.Colors;

	[DisplayName("Moon Soon")]
	public class MoonSoon : Indicator
	{
		public string BuyAlertFile { get; set; }

		public string SellAlertFile { get; set; }

		private readonly SuperTrend _superTrend = new();

		[Parameter]
		[DisplayName("Time to signal")]
		public int FilterPips
		{
			get => _filterPips;
			set
			{
				// Zero or negative values are ignored, so the previous value stays in effect.
				if (value <= 0)
				{
					return;
				}

				_filterPips = value;
				RecalculateValues();
			}
		}

		[Parameter]
		[Browsable(false)]
		[DisplayName("Volatility")]
		public int Period
		{
			get => _superTrend.Period;
			set
			{
				if (value <= 0)
				{
					return;
				}

				_superTrend.Period = value;
				RecalculateValues();
			}
		}

		private Risk _signals;

		public Risk Signals
		{
			get => _signals;

			set
			{
				_signals = value;

				// Each preset goes through the Period setter, so the values are recalculated; any
				// other Risk value leaves Period unchanged.
				if (_signals == Risk.Low)
				{
					Period = 14;
				}
				else if (_signals == Risk.Medium)
				{
					Period = 30;
				}
				else if (_signals == Risk.High)
				{
					Period = 60;
				}
			}
		}

		int _filterPips = 3;
		Risk _risk = Risk.Medium;

		[DisplayName("Signal Quality")]
		public Risk RiskValue
		{
			get => _risk;
			set
			{
				_risk = value;

				// Each preset goes through the Multiplier setter, which passes the value to the
				// SuperTrend and recalculates.
				if (_risk == Risk.Low)
				{
					Multiplier = 6;
				}
				else if (_risk == Risk.Medium)
				{
					Multiplier = 3.5M;
				}
				else if (_risk == Risk.High)
				{
					Multiplier = 1.7M;
				}
			}
		}

		[Browsable(false)]
		[DisplayName("Filter")]
		public decimal Multiplier
		{
			get => _superTrend.Multiplier;
			set
			{
				_superTrend.Multiplier = value;
				RecalculateValues();
			}
		}

		private readonly ValueDataSeries _downSeries = new("Down")
		{
			Color = Colors.Red,
			VisualType = VisualMode.Block
		};

		private readonly ValueDataSeries _upSeries = new("Up")
		{
			Color = Colors.Green,
			VisualType = VisualMode.Block
		};

		public MoonSoon()
			: base(true)
		{
			Period = 14;
			FilterPips = 10;
			Multiplier = 3.5M;

			// These self-assignments rerun the setters. The Medium default sets Multiplier to 3.5,
			// and the default Low signals value sets Period to 14.
			RiskValue = RiskValue;
			Signals = Signals;
			_superTrend.SourceDataSeries = SourceDataSeries;
			((ValueDataSeries)DataSeries[0]).VisualType = VisualMode.Square;
			DataSeries.Add(_upSeries);
			DataSeries.Add(_downSeries);
			BuyAlertFile = "alert1";
			SellAlertFile = "alert2";
			Add(_superTrend);
		}

		bool? _lastSignalIsBuy;

		protected override void OnCalculate(int bar, decimal value)
		{
			// Clearing the last direction at bar 0 lets the first signal on either side fire.
			if (bar == 0)
			{
				_lastSignalIsBuy = null;
			}
		}

		int _lastSellBar;
		int _lastBuyBar;
		int _lastAlertbar;

		protected override void NewTick(MarketDataArg arg)
		{
			// CurrentBar - 1 is the last completed bar, so this reads index -1 when CurrentBar is
			// 0.
			var atr = Math.Max((decimal)_superTrend.DataSeries[0][CurrentBar - 1], (decimal)_superTrend.DataSeries[1][CurrentBar - 1]);

			if (arg.Price < atr)
			{
				var hightsClose = default(decimal);
				var bar = 0;

				// The scan stops at the first close above the line, so only the latest run below
				// it counts. If no candle qualifies, hightsClose stays 0 and no sell can fire at a
				// positive price.
				for (var i = CurrentBar - 1; i > _lastSellBar; i--)
				{
					var atr2 = Math.Max((decimal)_superTrend.DataSeries[0][i], (decimal)_superTrend.DataSeries[1][i]);

					var candle = GetCandle(i);

					if (candle.Close > atr2)
						break;

					if (candle.Delta > 0 && candle.Close > hightsClose)
					{
						hightsClose = candle.Close;
						bar = i;
					}
				}
				
				// For example, with a highest close of 100.00, FilterPips 10 and TickSize 0.25, a
				// sell fires below 97.50.
				if (_lastSignalIsBuy != false && arg.Price < hightsClose - FilterPips*TickSize)
				{
					_lastSellBar = bar;
					
					_downSeries[CurrentBar - 1] = hightsClose - FilterPips * TickSize;

					// _lastAlertbar is shared by both sides, which limits alerts to one per bar.
					if (_lastAlertbar != CurrentBar - 1)
					{ 
						_lastSignalIsBuy = false;
						AddAlert(SellAlertFile, Instrument, "Sell signal", Colors.Black, Colors.Red);
						_lastAlertbar = CurrentBar - 1;
					}
				}
			}
			
			if (arg.Price > atr)
			{
				decimal lowsClose = default;
				int bar = 0;

				for (var i = CurrentBar - 1; i > _lastBuyBar; i--)
				{
					var atr2 = Math.Max((decimal)_superTrend.DataSeries[0][i], (decimal)_superTrend.DataSeries[1][i]);

					var candle = GetCandle(i);
					
					if (candle.Close < atr2)
						break;

					if (candle.Delta < 0)
					{
						// A zero lowsClose means no candidate has been found yet, so the first
						// negative-delta close is taken.
						if (candle.Close < lowsClose || lowsClose == 0)
						{
							lowsClose = candle.Close;
							bar = i;
						}
					}
				}

				// The default check blocks a buy when the scan found no candidate.
				if (_lastSignalIsBuy != true && lowsClose != default && arg.Price > lowsClose + FilterPips * TickSize)
				{
					_lastBuyBar = bar;
					
					_upSeries[CurrentBar - 1] = lowsClose + FilterPips * TickSize;
					
					if (_lastAlertbar != CurrentBar - 1)
					{ 
						_lastSignalIsBuy = true;
						AddAlert(BuyAlertFile, Instrument, "Buy signal", Colors.Black, Colors.Gray);
						_lastAlertbar = CurrentBar - 1;
					}
				}
			}

			base.NewTick(arg);
		}

		public override string ToString()
		{
			return "Moon Soon";
		}

		public enum Risk
		{
			Low,
			Medium,
			High,
		}
	}
}
