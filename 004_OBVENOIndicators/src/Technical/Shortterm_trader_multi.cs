/*
 * Computes a trailing trend level from the bar midpoint and a 30-period ATR, shares it between
 * instances through a static per-instrument dictionary, and signals when a local trend turn agrees
 * with the shared one. An instance in an External mode publishes its latest level as a signed
 * value, positive for up and negative for down. An instance in a Junior mode reads that value on
 * the newest bar and draws arrows plus an optional stop level at the shared level. The ATR
 * multiplier also comes from the mode, and each call evaluates the bar before the one it was
 * called for.
 */
namespace OBVENO.Indicators.Technical
{
    using System.ComponentModel;
    using System.Collections.Generic;
    using Color = System.Windows.Media.Color;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
    using System.Windows.Media;
    using OBVENO.Indicators;
    [DisplayName("Shortterm_trader_multi")]
    [Category("Advanced Trading")]
    public class Shortterm_trader_multi : Indicator
    {
        private const string _ver = "v190319";
        private static bool _signal1static = false;
        /// <summary>
        /// Static, so every instance in the process shares it; keys are instrument names and values
        /// are signed levels.
        /// </summary>
        private static IDictionary<string, decimal> _diTrend = new Dictionary<string, decimal>(20);
        private readonly ValueDataSeries sigDSup;
        private readonly ValueDataSeries sigDSdn, mainTrDS;
        private ProcessMode _sigMode = ProcessMode.Junior_Many_Signals;
        private decimal _levelM;
        private Trend _prevtrend = Trend.notset;
        private Trend _trendM = Trend.notset;
        private Color _zcolor = Colors.Blue;
        private Color _fcolor = Colors.Red;
        private decimal _prevsig;
        private int _sigShift = 1;
        /// <summary>
        /// Bar actually evaluated, one behind the bar OnCalculate was called for.
        /// </summary>
        private int _cbar;
        /// <summary>
        /// False and not changed here, so the one-bar-behind branch is always taken.
        /// </summary>
        private bool _countTicks;
        /// <summary>
        /// True for External modes, which write _diTrend, and false for Junior modes, which read
        /// it.
        /// </summary>
        private bool _signal1;
        private readonly ATR _atr = new ATR();
        private decimal _multiplier = 2;
        /// <summary>
        /// _trend holds the trailing level per bar; _upTrend and _dnTrend copy it into the side the
        /// close is on and leave the other at 0.
        /// </summary>
        private ValueDataSeries _trend = new ValueDataSeries("trend");
        private ValueDataSeries _dnTrend = new ValueDataSeries("Trend Down") { VisualType = VisualMode.Square, Color = Colors.Maroon, Width = 2, ShowZeroValue = false };
        private ValueDataSeries _upTrend = new ValueDataSeries("Trend Up") { VisualType = VisualMode.Square, Color = Colors.Blue, Width = 2, ShowZeroValue = false };

        [DisplayName("Signal Mode"), PropertyOrder(4)]
        public ProcessMode SignalMode
        {
            get { return _sigMode; }
            set
            {
                _sigMode = value;
                // The multiplier is the enum value's last three digits over ten:
                // Junior_Many_Signals 6035 gives 3.5, External_Fewer_signals 4090 gives 9. Values
                // below 6000 are the External modes.
                _multiplier = (decimal)((int)_sigMode % 1000) / 10;
                _signal1 = (int)_sigMode < 6000;
                RecalculateValues();
            }
        }
        [PropertyOrder(90)]
        public int SignalArrowShift { get { return _sigShift; } set { _sigShift = value; } }
        [PropertyOrder(80), DisplayName("Stoploss Level")]
        public bool Stoploss { get; set; } = true;
        [Category("Alert")]
        public string AlertFile { get; set; } = "alert1";
        [Category("Alert")]
        public string AlertMessage { get; set; } = "";
        [Category("Alert")]
        [DisplayName("Color Font")]
        public Color AlertForeColor { get; set; } = Color.FromArgb(255, 247, 249, 249);
        [Category("Alert")]
        [DisplayName("Color BackGround")]
        public Color AlertBGColor { get; set; } = Color.FromArgb(255, 75, 72, 72);
        [Category("Alert")]
        [DisplayName("Active")]
        public bool UseAlert { get; set; }
        public Shortterm_trader_multi()
            : base(true)
        {
            sigDSup = (ValueDataSeries)DataSeries[0];
            sigDSup.Name = "Signal buy";
            sigDSup.Color = Colors.Green;
            sigDSup.Width = 1;
            sigDSup.VisualType = VisualMode.UpArrow;
            sigDSdn = new ValueDataSeries("Signal sell") { VisualType = VisualMode.DownArrow, Color = Colors.Red, Width = 1 };
            DataSeries.Add(sigDSdn);
            mainTrDS = new ValueDataSeries("Stoploss Level") { VisualType = VisualMode.Dots, Color = Colors.Red, Width = 3 };
            DataSeries.Add(mainTrDS);
            Add(_atr);
            _atr.Period = 30;
            // Set here too because the default mode never passes through the setter; the default
            // Junior_Many_Signals gives multiplier 3.5 and reader behaviour.
            _multiplier = (decimal)((int)_sigMode % 1000) / 10;
            _signal1 = (int)_sigMode < 6000;
            if (_signal1)
                _signal1static = _signal1;
        }
        protected override void OnDispose()
        {
            base.OnDispose();
        }
        protected override void OnCalculate(int bar, decimal value)
        {
            if (bar == 0)
            {
                // After this reset the call for bar 1 returns at the next check, so evaluation
                // starts with bar 1 when bar 2 arrives and _cbar - 1 is never below 0.
                _cbar = 0;
                return;
            }
            if (_countTicks)
                _cbar = bar;
            else
            {
                // A repeat call for the same live bar returns here; the first call for a new bar
                // evaluates the bar before it exactly once.
                if (bar == (_cbar + 1))
                    return;
                _cbar = bar - 1;
            }
            // Both sides are cleared first, so at most one holds a value after classification.
            _dnTrend[_cbar] = 0;
            _upTrend[_cbar] = 0;
            var candle = GetCandle(_cbar);
            var prvcndl = GetCandle(_cbar - 1);
            var hl2 = (candle.Low + candle.High) / 2;
            var atr = _atr[_cbar];
            // Bands around the midpoint: with high 110, low 100, ATR 2 and multiplier 3.5, hl2 is
            // 105, up is 112 and dn is 98.
            decimal up = hl2 + atr * _multiplier;
            decimal dn = hl2 - atr * _multiplier;
            // A close crossing above the previous level restarts it at the lower band, and a cross
            // below restarts it at the upper band. Otherwise the level only moves toward price:
            // lifted to dn if it was below, lowered to up if it was above, else carried forward.
            if (candle.Close > _trend[_cbar - 1] && prvcndl.Close <= _trend[_cbar - 1])
                _trend[_cbar] = dn;
            else if (candle.Close < _trend[_cbar - 1] && prvcndl.Close >= _trend[_cbar - 1])
                _trend[_cbar] = up;
            else if (_trend[_cbar - 1] < dn)
                _trend[_cbar] = dn;
            else if (_trend[_cbar - 1] > up)
                _trend[_cbar] = up;
            else
                _trend[_cbar] = _trend[_cbar - 1];
            // A close equal to the level counts for the side the previous close was on relative to
            // the previous level.
            if (candle.Close > _trend[_cbar] || (candle.Close == _trend[_cbar] && prvcndl.Close > _trend[_cbar - 1]))
                _upTrend[_cbar] = _trend[_cbar];
            else if (candle.Close < _trend[_cbar] || (candle.Close == _trend[_cbar] && prvcndl.Close < _trend[_cbar - 1]))
                _dnTrend[_cbar] = _trend[_cbar];


            // Writers publish the latest side as +level for up and −level for down; a new key
            // starts at 0, which readers treat as up.
            if (_signal1)
            {
                if (!_diTrend.ContainsKey(Instrument))
                    _diTrend.Add(Instrument, 0);
                if (_upTrend[_cbar] != 0)
                    _diTrend[Instrument] = _upTrend[_cbar];
                if (_dnTrend[_cbar] != 0)
                    _diTrend[Instrument] = -_dnTrend[_cbar];
            }
            // Only the newest bar goes on to signalling. The early return also skips the
            // _prevtrend update, so _prevtrend changes only on the newest bar and signals are
            // judged on live bars.
            if (bar != CurrentBar - 1)
                return;
            if (!_signal1)
            {
                if (_diTrend.ContainsKey(Instrument))
                {
                    // A level ≥ 0 means the shared trend is up or not yet published; a switch of
                    // the shared side clears _prevsig, so the first signal in the new direction is
                    // not limited.
                    _levelM = _diTrend[Instrument];
                    if (_levelM >= 0M)
                    {
                        if (_trendM != Trend.up)
                        {
                            _trendM = Trend.up;
                            _prevsig = 0;
                        }
                        // A buy needs this instance's previous evaluation to be down, its up level
                        // above the shared level, and no higher than the last buy level since the
                        // shared turn: after a buy at 105, one at 107 is skipped while 104 passes.
                        if (_prevtrend == Trend.down && _upTrend[_cbar] > _levelM
                            && (_prevsig == 0M || _upTrend[_cbar] <= _prevsig))
                        {
                            _prevsig = _upTrend[_cbar];
                            sigDSup[_cbar] = candle.Low - _sigShift * TickSize;
                            if (Stoploss)
                                mainTrDS[_cbar] = _levelM;
                            if (UseAlert)
                                AddAlert(AlertFile, Instrument, "Alert Buy: " + AlertMessage, AlertBGColor, AlertForeColor);
                        }
                    }
                    else
                    {
                        if (_trendM != Trend.down)
                        {
                            _trendM = Trend.down;
                            _prevsig = 0;
                        }
                        // Sell mirrors buy with the shared level negated: with shared −120 the
                        // local down level must be below 120 and at or above the last sell level.
                        if (_prevtrend == Trend.up && _dnTrend[_cbar] > 0 && _dnTrend[_cbar] < -_levelM)
                            if (_prevsig == 0 || _dnTrend[_cbar] >= _prevsig)
                            {
                                _prevsig = _dnTrend[_cbar];
                                sigDSdn[_cbar] = candle.High + _sigShift * TickSize;
                                if (Stoploss)
                                    mainTrDS[_cbar] = -_levelM;
                                if (UseAlert)
                                    AddAlert(AlertFile, Instrument, "Alert Sell: " + AlertMessage, AlertBGColor, AlertForeColor);
                            }
                    }
                }
            }
            // A bar with neither side set counts as down.
            _prevtrend = _upTrend[_cbar] != 0 ? Trend.up : Trend.down;
        }

        public enum ProcessMode
        {
            External_Many_Signals = 1_000 + 17,
            External_Аverage_Signals = 2_000 + 35,
            External_Few_Signals = 3_000 + 60,
            External_Fewer_signals = 4_000 + 90,
            Junior_Many_Signals = 6_000 + 35,
            Junior_Аverage_Signals = 7_000 + 60,
            Junior_Few_Signals = 8_000 + 90,
            Junior_Fewer_Signals = 9_000 + 120
        }
        public enum Trend
        {
            down,
            up,
            notset
        }
    }
}
