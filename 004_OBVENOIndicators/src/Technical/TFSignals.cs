/*
 * Marks buy and sell arrows where the gap between a 15-period and a 75-period EMA of closing
 * prices turns back toward wider. Each bar feeds both averages, then reads the gap on the three
 * bars before it. An arrow is placed when that gap reverses and is more than three ticks past
 * zero.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace OBVENO.Indicators.Technical
{
    [DisplayName ("Volume Signals")]
    public class TFSignals : Indicator
    {
        public bool UseAlert { get; set; }
        public string AlertSoundFile { get; set; }

        /// <summary>
        /// Changing the period recalculates all values, so stored averages and arrows follow the
        /// new length.
        /// </summary>
        [DisplayName ("Long-term factor")]
        public int LongEMAPeriod {
            get { return _longema.Period; }
            set {
                _longema.Period = value;
                RecalculateValues ();

            }
        }

        readonly EMA _ema = new EMA () { Period = 15, SourceDataSeries = new ValueDataSeries (string.Empty) };
        readonly EMA _longema = new EMA () { Period = 75, SourceDataSeries = new ValueDataSeries (string.Empty) };
        /// <summary>
        /// Starts at -1 so the first call, for bar 0, is never treated as a repeat.
        /// </summary>
        int _lastbar = -1;

        public TFSignals ()
            : base (true)
        {
            (DataSeries[ 0 ] as ValueDataSeries).VisualType = VisualMode.Hide;
            // Buy and Sell become series 1 and 2, the indices OnCalculate writes arrows into.
            DataSeries.Add (new ValueDataSeries ("Buy") { VisualType = VisualMode.UpArrow, Color = Colors.Green });
            DataSeries.Add (new ValueDataSeries ("Sell") { VisualType = VisualMode.DownArrow });
        }
        protected override void OnCalculate (int bar, decimal value)
        {
            var candle = GetCandle (bar);
            // The incoming value is replaced, so both averages are always fed closes.
            value = candle.Close;

            _ema.Calculate (bar, value);
            _longema.Calculate (bar, value);

            // OnCalculate can run several times for the same bar. Every update moves the averages
            // to the bar's latest close, but the signals are checked on the first call only.
            if (_lastbar == bar)
            {
                return;
            }
            _lastbar = bar;

            // Skipping bars 0–4 keeps the lookback to bar - 3 on existing bars.
            if (bar < 5)
                return;

            var idx = bar - 1;
            var candle1 = GetCandle (idx);
            var candle2 = GetCandle (idx - 1);
            decimal emaPrev = _ema[idx];
            decimal emaCurrent = _ema[idx - 1];
            decimal emaLongPrev = _longema[idx];
            decimal emaLongCurrent = _longema[idx - 1];
            decimal current = emaPrev - emaLongPrev;
            decimal prev = emaCurrent - emaLongCurrent;
            decimal prevOfPrev = _ema[bar - 3] - _longema[bar - 3];
            bool alerted = false;
            // With TickSize 0.25, a gap of 1.0, 0.9 and then 1.2 gives a buy. The gap is positive,
            // rises after falling, and exceeds 0.75.
            if (current > 0 && current > prev && prev <= prevOfPrev && current > TickSize * 3)
            {
                DataSeries[ 1 ][ bar ] = candle1.Low - 3 * TickSize;
                alerted = true;
            }

            if (current < 0 && current < prev && prev >= prevOfPrev && current < -(TickSize * 3))
            {
                DataSeries[ 2 ][ bar ] = candle1.High + 3 * TickSize;
                alerted = true;
            }
            if (alerted && UseAlert)
            {
                // Sound plays only for this bar; other signals are drawn silently.
                if (bar == CurrentBar - 1)
                {
                    try
                    {
                        var player = new System.Media.SoundPlayer ();
                        player.SoundLocation = AlertSoundFile;
                        player.Play ();
                    }
                    catch (Exception)
                    {

                    }
                }
            }

        }
        public override string ToString ()
        {
            return "Volume Signals";
        }
    }
}
