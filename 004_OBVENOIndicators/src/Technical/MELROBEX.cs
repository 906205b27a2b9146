/*
 * Marks, at fixed clock boundaries, the price level of the heaviest bar since the previous
 * boundary, and draws a buy or sell arrow from where the boundary bar opens against that level.
 * OnCalculate keeps an exponential average of the per-bar value from DV and detects a boundary
 * from the candle time according to SignalMode. On a boundary it scans back to the previous
 * boundary to find the peak bar and the window sum. The peak bar's level is plotted and drawn as a
 * line that runs until price touches it; if the peak beats the average times VolEMAFactor, the
 * side of the open picks the arrow. _prevSigBar, _curSigBar, _nextSigBar and _alertBar carry state
 * between calls and are reset on bar 0, so bars must arrive in ascending order from 0.
 */
namespace OBVENO.Indicators.Technical
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using Color = System.Windows.Media.Color;
    using OBVENO.Indicators.Drawing;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
    using System.Windows.Media;
    [DisplayName("MELROBEX")]
    [Category("Advanced Trading")]
    public class MELROBEX : Indicator
    {
        private const string _ver = "v190519";
        /// <summary>
        /// Exponential average of DV per bar, written for every bar in OnCalculate and read at the
        /// peak bar when deciding res.
        /// </summary>
        private readonly ValueDataSeries vEMADS;
        private readonly ValueDataSeries sigDSup;
        private readonly ValueDataSeries sigDSdn;
        /// <summary>
        /// Level price written at the peak bar of each evaluated window.
        /// </summary>
        private readonly ValueDataSeries sigDSpoc;
        private ProcessMode _sigMode = ProcessMode.Daytrade_M5;
        private VDMode _vdMode;
        /// <summary>
        /// Bars between a clock boundary and the bar evaluated; it is not assigned here, so it
        /// stays 0 and the boundary bar itself is evaluated.
        /// </summary>
        private int _sigBarShift;
        private Color _pColor = Colors.Blue;
        private bool _POCLfilter = true;
        private int _POCwidth = 2;
        /// <summary>
        /// Ticks of dead band around the level; at 0 the open only has to differ from the level to
        /// give an arrow.
        /// </summary>
        private int _pocZone;
        private int _sigShift = 20;
        /// <summary>
        /// Period 180 gives a smoothing factor of 2/181, about 0.011 per bar; a period of 0 skips
        /// both the average and the quality test.
        /// </summary>
        private int _volEMAPeriod = 180;
        private decimal _volEMAFactor = 1M;
        /// <summary>
        /// _prevSigBar is where the next scan stops (inclusive), _curSigBar the last evaluated
        /// boundary bar, which blocks a repeat call on the same bar, and _nextSigBar the bar to
        /// evaluate.
        /// </summary>
        private int _prevSigBar;
        private int _curSigBar;
        private int _nextSigBar;
        private int _maxVolBar;
        /// <summary>
        /// Last bar that produced an arrow, so one live bar raises at most one alert.
        /// </summary>
        private int _alertBar;
        /// <summary>
        /// _volMin and _volSumMin stay 0 here, so their checks in res pass for any non-negative
        /// values.
        /// </summary>
        private decimal _volMin;
        private decimal _volSumMin;
        private decimal _curMaxVol;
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

        [Category("Drawing"), DisplayName("VD Mode"), PropertyOrder(3)]
        public VDMode VD_Mode { get { return _vdMode; } set { _vdMode = value; RecalculateValues(); } }
        [Category("Drawing"), DisplayName("SignalMode"), PropertyOrder(4)]
        public ProcessMode SignalMode
        {
            get { return _sigMode; }
            set
            {
                _sigMode = value;
                RecalculateValues();
            }
        }
        [Category("Drawing"), DisplayName("Signal quality"), PropertyOrder(5)]
        public decimal VolEMAFactor
        {
            get { return _volEMAFactor; }
            set
            {
                // Negative factors are ignored and the previous value is kept.
                if (value < 0)
                    return;
                _volEMAFactor = value;
                RecalculateValues();
            }
        }
        [Category("Drawing"), DisplayName("Best Level filter"), PropertyOrder(6)]
        public bool POCLfilter { get { return _POCLfilter; } set { _POCLfilter = value; RecalculateValues(); } }
        [Category("Drawing"), DisplayName("Best Level line color"), PropertyOrder(10)]
        public Color POCcolor { get { return _pColor; } set { _pColor = value; RecalculateValues(); } }
        [Category("Drawing"), DisplayName("Best Level line width"), PropertyOrder(15)]
        public int POCwidth { get { return _POCwidth; } set { _POCwidth = value; RecalculateValues(); } }
        [Category("Drawing")]
        public int SignalArrowShift
        {
            get { return _sigShift; }
            set
            {
                _sigShift = value;
                RecalculateValues();
            }
        }
        [Category("Alert")]
        [DisplayName("Active")]
        public bool UseAlert { get; set; }
        public MELROBEX()
            : base(true)
        {
            sigDSup = (ValueDataSeries)DataSeries[0];
            sigDSup.Name = "Signal buy";
            sigDSup.Color = Colors.Green;
            sigDSup.Width = 1;
            sigDSup.VisualType = VisualMode.UpArrow;
            sigDSdn = new ValueDataSeries("Signal sell") { VisualType = VisualMode.DownArrow, Color = Colors.Red, Width = 1 };
            DataSeries.Add(sigDSdn);
            sigDSpoc = new ValueDataSeries("Best Level") { VisualType = VisualMode.Hash, Color = Colors.Blue, Width = 3 };
            vEMADS = new ValueDataSeries("vEMA") { VisualType = VisualMode.Hide };
        }
        protected override void OnDispose()
        {
            base.OnDispose();
        }
        /// <summary>
        /// Per-bar value the indicator ranks: total volume, or the magnitude of the bar's minimum
        /// and/or maximum delta. For Delta_Absolute a bar with MinDelta -300 and MaxDelta 120 gives
        /// 300. Any other mode value returns 0.
        /// </summary>
        public decimal DV(IndicatorCandle cBar)
        {
            decimal curVol = 0;
            switch (_vdMode)
            {
                case VDMode.Volume: curVol = cBar.Volume; break;
                case VDMode.Delta_Absolute: curVol = Math.Max(Math.Abs(cBar.MinDelta), Math.Abs(cBar.MaxDelta)); break;
                case VDMode.Delta_Negative: curVol = Math.Abs(cBar.MinDelta); break;
                case VDMode.Delta_Positive: curVol = Math.Abs(cBar.MaxDelta); break;
            }
            return curVol;
        }
        protected override void OnCalculate(int bar, decimal value)
        {
            var candle = GetCandle(bar);
            var info = candle.MaxVolumePriceInfo;
            if (_volEMAPeriod > 0)
            {
                if (bar == 0)
                {
                    // Bar 0 seeds the average with its own value.
                    vEMADS[bar] = DV(candle);
                }
                else
                {
                    // Recurrence new = DV·α + (1−α)·previous with α = 2/(period+1); with period
                    // 180, previous 1000 and DV 1181 this gives 2362/181 + 179000/181, about 1002.
                    vEMADS[bar] = DV(candle) * (2M / (1 + _volEMAPeriod)) + (1 - 2M / (1 + _volEMAPeriod)) * vEMADS[bar - 1];
                }
            }
            if (bar == 0)
            {
                // A pass starting at bar 0 resets the markers, so the first window scans back to
                // bar 0.
                _prevSigBar = _curSigBar = _nextSigBar = _alertBar = 0;
                return;
            }
            // Each mode picks boundaries by candle time: Daytrade_M5 on the hour, Swing_M30 on
            // even hours, Shortterm_S30 every 5 minutes and Shortterm2_S30 every 10 minutes, each
            // needing second 0. A bar whose time is not exactly on a boundary is never one.
            switch (_sigMode)
            {
                case ProcessMode.Daytrade_M5:
                    if (candle.Time.Minute == 0)
                        if (candle.Time.Second == 0)
                        {
                            _nextSigBar = bar + _sigBarShift;
                        }
                    break;
                case ProcessMode.Swing_M30:
                    if (candle.Time.Hour % 2 == 0)
                        if (candle.Time.Minute == 0)
                            if (candle.Time.Second == 0)
                            {
                                _nextSigBar = bar + _sigBarShift;
                            }
                    break;
                case ProcessMode.Shortterm_S30:
                    if (candle.Time.Minute % 5 == 0)
                        if (candle.Time.Second == 0)
                        {
                            _nextSigBar = bar + _sigBarShift;
                        }
                    break;
                case ProcessMode.Shortterm2_S30:
                    if (candle.Time.Minute % 10 == 0)
                        if (candle.Time.Second == 0)
                        {
                            _nextSigBar = bar + _sigBarShift;
                        }
                    break;
            }
            if (bar == _nextSigBar)
            {
                // OnCalculate can run again on the same live bar; this keeps a window from being
                // scanned and drawn twice.
                if (bar == _curSigBar)
                    return;
                _curSigBar = bar;
                _curMaxVol = 0;
                decimal sumVol = 0, curVol = 0;
                IndicatorCandle cBar;
                bool res;
                // The scan runs from the bar before the boundary back to the previous boundary,
                // inclusive, so that boundary bar belongs to both neighbouring windows. The strict
                // > keeps the latest bar among equal peaks. If every bar's DV is 0, _maxVolBar
                // keeps its earlier value.
                for (int j = bar - 1; j >= _prevSigBar; j--)
                {
                    cBar = GetCandle(j);
                    curVol = DV(cBar);
                    sumVol += curVol;
                    if (curVol > _curMaxVol)
                    {
                        _maxVolBar = j;
                        _curMaxVol = curVol;
                    }
                }
                cBar = GetCandle(_maxVolBar);
                // The level is taken from the peak bar and matches the ranked value: the
                // max-volume price, or the price of the largest negative or positive delta.
                switch (_vdMode)
                {
                    case VDMode.Volume: info = cBar.MaxVolumePriceInfo; break;
                    case VDMode.Delta_Absolute:
                        // The sign test reads cBar, so the side of the delta level is chosen by
                        // the peak bar's delta.
                        if (Math.Abs(cBar.MinDelta) > Math.Abs(cBar.MaxDelta)) info = cBar.MaxNegativeDeltaPriceInfo;
                        else info = cBar.MaxPositiveDeltaPriceInfo;
                        break;
                    case VDMode.Delta_Negative: info = cBar.MaxNegativeDeltaPriceInfo; break;
                    case VDMode.Delta_Positive: info = cBar.MaxPositiveDeltaPriceInfo; break;
                }
                sigDSpoc[_maxVolBar] = info.Price;
                // The peak must reach the average at the peak bar times VolEMAFactor: with average
                // 1000 and factor 1.5 it needs 1500 or more. The average at the peak bar already
                // includes that bar's own value.
                res = sumVol >= _volSumMin && _curMaxVol >= _volMin && (_volEMAPeriod == 0 || _curMaxVol >= vEMADS[_maxVolBar] * _volEMAFactor);
                // A width of 0 disables the level line; with the filter off every window's level
                // is drawn, with it on only levels that passed res.
                if (POCwidth > 0)
                {
                    if (res && _POCLfilter || !_POCLfilter)
                    {
                        var _pPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(_pColor.A, _pColor.R, _pColor.G, _pColor.B), POCwidth);
                        var _pHor = new LineTillTouch(_maxVolBar, info.Price, _pPen);
                        HorizontalLinesTillTouch.Add(_pHor);
                    }
                }
                if (res)
                {
                    // The boundary bar's open against the level picks the arrow: above the level
                    // plus _pocZone ticks gives buy, below it minus the zone gives sell, and an
                    // open inside the zone gives none. The buy arrow sits _sigShift ticks under
                    // the high, so with TickSize 0.25 and shift 20 it is 5 points lower.
                    if (candle.Open > info.Price + _pocZone * TickSize)
                    {
                        sigDSup[bar] = candle.High - _sigShift * TickSize;

                        // Alerts only for the last bar (CurrentBar - 1) and only once per bar,
                        // because _alertBar is set even when alerts are off.
                        if (UseAlert && bar == (CurrentBar - 1) && bar != _alertBar)
                            AddAlert(AlertFile, Instrument, "Alert Buy: " + AlertMessage, AlertBGColor, AlertForeColor);
                        _alertBar = bar;
                    }
                    else if (candle.Open < info.Price - _pocZone * TickSize)
                    {
                        sigDSdn[bar] = candle.Low + _sigShift * TickSize;
                        if (UseAlert && bar == (CurrentBar - 1) && bar != _alertBar)
                            AddAlert(AlertFile, Instrument, "Alert Sell: " + AlertMessage, AlertBGColor, AlertForeColor);
                        _alertBar = bar;
                    }
                }
                // The next window starts at this boundary whether or not it signalled.
                _prevSigBar = bar;
            }
        }
        public enum ProcessMode
        {
            Swing_M30,
            Daytrade_M5,
            Shortterm_S30,
            Shortterm2_S30
        }
        public enum VDMode
        {
            Volume,
            Delta_Absolute,
            Delta_Negative,
            Delta_Positive
        }
    }
}
