/*
 * At clock-based moments, finds the highest-volume candle since the previous moment, draws a line
 * at that candle's maximum-volume price, and places a buy or sell arrow when the current candle
 * opens above or below it with enough volume. Instances share the static _diTrend dictionary keyed
 * by instrument. In External_chart mode an instance only computes a volume EMA and publishes 1 or
 * 0 on the last bar. In other modes it reads that entry to allow or block signals. Window state in
 * _prevSigBar, _curSigBar and _nextSigBar is reset on bar 0, so bars must arrive in ascending
 * order.
 */
using System;
using System.ComponentModel;
using OBVENO.Indicators;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Color = System.Windows.Media.Color;
using System.Drawing;
using System.Collections.Generic;
using OBVENO.Indicators.Drawing;

namespace OBVENO.Indicators.Technical
{
    [DisplayName("MELROBEX_multi")]
    [Category("Advanced Trading")]
    public class MELROBEX_multi : Indicator
    {
        /// <summary>
        /// Each mode except External_chart sets which candle start times open a signal window;
        /// values above 1000 switch the instance to the publishing role.
        /// </summary>
        public enum ProcessMode : int
        {
            Swing_M30 = 0,
            Daytrade_M5 = 1,
            
            Shortterm_S30 = 2,

            Shortterm2_S30 = 3,

            External_chart = 1001
        }

        // indicator version
        private const string _ver = "v190423";

        // privates
        private static IDictionary<string, Decimal> _diTrend = new Dictionary<string, decimal>(20);    // всіх інструментів.
        private ProcessMode _sigMode = ProcessMode.Daytrade_M5;
        /// <summary>
        /// _signal1 marks that the chosen mode publishes; _main_tf marks that this instance
        /// currently owns a _diTrend entry and is cleared in OnCalculate once the mode changes
        /// away.
        /// </summary>
        private bool _signal1, _main_tf;
        /// <summary>
        /// Running volume EMA, used both for publishing and for the signal quality check.
        /// </summary>
        private readonly ValueDataSeries vEMADS;
        private readonly ValueDataSeries sigDSup;
        private readonly ValueDataSeries sigDSdn;
        /// <summary>
        /// Marks the best-level price on each window's max-volume candle.
        /// </summary>
        private readonly ValueDataSeries sigDSpoc;
        private Color _pColor = System.Windows.Media.Colors.Blue;
        private bool _POCLfilter = true;
        private int _POCwidth = 2;
        /// <summary>
        /// Width of the gray line drawn on the last bar when no published entry exists.
        /// </summary>
        private int _idleWidth = 3;
        private int _sigShift = 20;
        /// <summary>
        /// Multiplier on the volume EMA that the window's largest candle volume must reach.
        /// </summary>
        private decimal _volEMAFactor = 1M;
        /// <summary>
        /// Bars between the time trigger and the evaluated bar; 0 evaluates the trigger bar itself.
        /// </summary>
        private int _sigBarShift = 0;
        /// <summary>
        /// EMA period for the consuming role; 0 disables the EMA check.
        /// </summary>
        private int _volEMAPeriod = 180;
        /// <summary>
        /// Half-width in ticks of the band around the best level in which no arrow is drawn.
        /// </summary>
        private int _pocZone = 0;
        /// <summary>
        /// _prevSigBar starts the current window, _curSigBar is the last evaluated signal bar,
        /// _nextSigBar the next bar due.
        /// </summary>
        private int _prevSigBar = 0, _curSigBar = 0, _nextSigBar = 0;
        private int _maxVolBar;
        private int _alertBar;
        /// <summary>
        /// Minimum single-candle and summed window volumes; at 0 any non-negative volume passes.
        /// </summary>
        private decimal _volMin = 0;
        private decimal _volSumMin = 0;
        private decimal _curMaxVol = 0;
        /// <summary>
        /// Exposed as Period: positive values set the publisher's EMA period, 0 stops publishing
        /// updates, and -1 lets signals fire on any bar without a published entry.
        /// </summary>
        private int _extraPeriod = 0;

        // properties
        [Category("Drawing")]
        [DisplayName("SignalMode")]
        [PropertyOrder(4)] 
        public ProcessMode SignalMode
        {
            get => _sigMode;
            set
            {
                // Entering External_chart sets both flags; leaving it clears only _signal1,
                // leaving _main_tf for OnCalculate to detect and withdraw the entry.
                _sigMode = value;
                if ((int)_sigMode > 1000)
                    _signal1 = _main_tf = true;
                else _signal1 = false;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName("Signal quality")]
        [PropertyOrder(5)]
        public decimal VolEMAFactor
        {
            get => _volEMAFactor;
            set
            {
                // Negative factors are ignored; 0 lets the EMA check pass for any volume.
                if (value < 0)
                    return;
                _volEMAFactor = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName("Best Level filter")]
        [PropertyOrder(9)]
        public bool POCLfilter
        {
            get => _POCLfilter;
            set
            {
                _POCLfilter = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName("Best Level line color")]
        [PropertyOrder(10)]
        public Color POCcolor
        {
            get => _pColor;
            set
            {
                _pColor = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName("Best Level line width")]
        [PropertyOrder(15)]
        public int POCwidth
        {
            get => _POCwidth;
            set
            {
                // No range check; 0 or less suppresses the best-level line.
                _POCwidth = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [PropertyOrder(20)]
        public int SignalArrowShift
        {
            get => _sigShift;
            set
            {
                _sigShift = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [PropertyOrder(30)]
        public int Period
        {
            get => _extraPeriod;
            set
            {
                // Values below -1 are ignored.
                if (value < -1)
                    return;
                _extraPeriod = value;
                RecalculateValues();
            }
        }

        [Category("Alert")]
        [DisplayName("Active")]
        public bool UseAlert { get; set; }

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

        // constructor
        public MELROBEX_multi()
            : base(true)
        {
            sigDSup = (ValueDataSeries)DataSeries[0];   //because OBVENO internally configages the on-screen value display text, ...
            sigDSup.Name = "Signal buy";
            sigDSup.Color = System.Windows.Media.Colors.Green;
            sigDSup.Width = 1;
            sigDSup.VisualType = VisualMode.UpArrow;

            // Sell series is appended after the base buy series, making it series 1.
            sigDSdn = new ValueDataSeries("Signal sell")
            {
                VisualType = VisualMode.DownArrow,
                Color = System.Windows.Media.Colors.Red,
                Width = 1
            };
            DataSeries.Add(sigDSdn);

            sigDSpoc = new ValueDataSeries("Best Level")
            {
                VisualType = VisualMode.Hash,
                Color = System.Windows.Media.Colors.Blue,
                Width = 3
            };

            vEMADS = new ValueDataSeries("vEMA")
            {
                VisualType = VisualMode.Hide,
            };

            // Flags follow the default Daytrade_M5, so a new instance starts as a consumer.
            _signal1 = _main_tf = (int)_sigMode > 1000;
        }

        // dispose function - stop processing, clear graphics, etc
        protected override void OnDispose()
        {
             // Withdrawing the entry on disposal stops consumers on the same instrument from
             // reading its last value.
             if (_main_tf && Instrument != null)
                 _diTrend.Remove(Instrument);
             base.OnDispose();
        }

        // main processing function
        protected override void OnCalculate(int bar, decimal value)
        {
            IndicatorCandle curCandle = GetCandle(bar);
            PriceVolumeInfo levels = curCandle.MaxVolumePriceInfo;
            // Publishing role: ensures an entry exists, 0 until the last bar, then maintains only
            // the EMA and returns before any signal logic.
            if (_main_tf)
            {
                if (!_diTrend.ContainsKey(Instrument))
                    _diTrend.Add(Instrument, 0);
                // Mode changed away from External_chart: the entry is withdrawn and this call
                // ends; later calls run the consumer path.
                if (!_signal1)
                {
                    _main_tf = false;
                    _diTrend.Remove(Instrument);
                    return;
                }
                {
                    if (_extraPeriod > 0)
                    {
                        if (bar == 0)
                        {
                            vEMADS[bar] = curCandle.Volume;
                        }
                        else
                        {
                            // EMA with alpha 2 / (n + 1) seeded by bar 0's volume; e.g. n = 3
                            // gives alpha 0.5, so previous EMA 100 and volume 200 give 150, and
                            // 200 >= 150 would publish 1.
                            vEMADS[bar] = curCandle.Volume * (2M / (_extraPeriod + 1)) + (1M - 2M / (_extraPeriod + 1)) * vEMADS[bar - 1];
                        }
                        if (bar == CurrentBar - 1)
                            _diTrend[Instrument] = (curCandle.Volume >= vEMADS[bar]) ? 1 : 0;
                    }
                }
                return;
            }

            if (_volEMAPeriod > 0)
            {
                if (bar == 0)
                {
                    vEMADS[bar] = curCandle.Volume;
                }
                else
                {
                    // Same formula with _volEMAPeriod; the default 180 gives alpha 2 / 181.
                    vEMADS[bar] = curCandle.Volume * (2M / (_volEMAPeriod + 1)) + (1M - 2M / (_volEMAPeriod + 1)) * vEMADS[bar - 1];
                }
            }

            // No publisher for this instrument: on the last bar a short gray line below the candle
            // marks this, unless Period is -1.
            if (!_diTrend.ContainsKey(Instrument))
            {
                if (bar == CurrentBar - 1 && _extraPeriod != -1)
                {

                    Pen pen = new Pen(System.Drawing.Color.Gray, _idleWidth);
                    LineTillTouch line = new LineTillTouch(bar, curCandle.Low - _sigShift * TickSize, pen, 2);
                    HorizontalLinesTillTouch.Add(line);
                }
            }

            // Bar 0 restarts window bookkeeping and never signals.
            if (bar == 0)
            {
                _prevSigBar = _curSigBar = _nextSigBar = _alertBar =0;
                return;
            }
            // Daytrade_M5 triggers at each full hour, Swing_M30 at even full hours, Shortterm_S30
            // every 5 minutes, Shortterm2_S30 every 10 minutes, all at second 0; External_chart
            // has no case.
            switch (_sigMode)
            {
                case ProcessMode.Daytrade_M5:
                    if (curCandle.Time.Minute == 0)
                        if (curCandle.Time.Second == 0)
                        {
                            _nextSigBar = bar + _sigBarShift;
                        }
                    break;
                case ProcessMode.Swing_M30:
                    if (curCandle.Time.Hour % 2 == 0)
                        if (curCandle.Time.Minute == 0)
                            if (curCandle.Time.Second == 0)
                            {
                                _nextSigBar = bar + _sigBarShift;
                            }
                    break;
                case ProcessMode.Shortterm_S30:
                    if (curCandle.Time.Minute % 5 == 0)
                        if (curCandle.Time.Second == 0)
                        {
                            _nextSigBar = bar + _sigBarShift;
                        }
                    break;
                case ProcessMode.Shortterm2_S30:
                    if (curCandle.Time.Minute % 10 == 0)
                        if (curCandle.Time.Second == 0)
                        {
                            _nextSigBar = bar + _sigBarShift;
                        }
                    break;
            }

            if (bar == _nextSigBar)
            {

                // Repeated calls for the same signal bar, such as live-bar updates, are ignored
                // after the first.
                if (bar == _curSigBar)
                    return;

                _curSigBar = bar;
                IndicatorCandle candle;
                _curMaxVol = 0;
                decimal vol = 0;

                // Scans backwards from the previous bar to _prevSigBar inclusive, summing volume;
                // strict > keeps the first maximum found, so among equal volumes the later candle
                // wins.
                for (int i = bar - 1; i >= _prevSigBar; --i)
                {
                    candle = GetCandle(i);
                    vol += candle.Volume;
                    if (candle.Volume > _curMaxVol)
                    { _maxVolBar = i; _curMaxVol = candle.Volume;}
                }

                // levels now refers to the max-volume candle, replacing the value read from the
                // current candle.
                candle = GetCandle(_maxVolBar);
                levels = candle.MaxVolumePriceInfo;
                sigDSpoc[_maxVolBar] = levels.Price;

                // Example: EMA 1000 at the max-volume bar and VolEMAFactor 1.5 require a max
                // volume of at least 1500; the signal also needs the last bar unless Period is -1.
                bool sigOn = (vol >= _volSumMin && _curMaxVol >= _volMin) && (_extraPeriod == -1 || bar == CurrentBar - 1) && (_volEMAPeriod == 0 || (_curMaxVol >= vEMADS[_maxVolBar] * _volEMAFactor));
                // With the filter on, the line is drawn only for qualifying windows; with it off,
                // for every window.
                if (POCwidth > 0)
                    if (sigOn && _POCLfilter || !_POCLfilter)
                    {
                        Pen pen = new Pen(System.Drawing.Color.FromArgb(_pColor.A, _pColor.R, _pColor.G, _pColor.B), _POCwidth);
                        LineTillTouch line = new LineTillTouch(_maxVolBar, levels.Price, pen);
                        HorizontalLinesTillTouch.Add(line);
                    }
                // A consumer obeys the publisher: a published 0 blocks the signal, and a missing
                // entry blocks it unless Period is -1.
                if (!_signal1)
                {
                    if (_diTrend.ContainsKey(Instrument))
                    {
                        if (_diTrend[Instrument] == 0)
                            sigOn = false;
                    }
                    else if (_extraPeriod != -1)
                    {
                        sigOn = false;
                    }
                }
                if (sigOn)
                {
                    {
                        // An open above level plus _pocZone ticks gives buy, below level minus
                        // _pocZone ticks gives sell; an open inside that band gives no arrow.
                        if (curCandle.Open > levels.Price + _pocZone * TickSize)
                        {
                            // The buy arrow sits _sigShift ticks below the high, the sell arrow
                            // _sigShift ticks above the low.
                            sigDSup[bar] = curCandle.High - _sigShift * TickSize;
                            // Alerts only on the last bar and once per bar; _alertBar updates even
                            // when no alert is sent.
                            if (UseAlert && bar == CurrentBar - 1 && bar != _alertBar)
                                AddAlert(AlertFile, Instrument, "Alert Buy: " + AlertMessage, AlertBGColor, AlertForeColor);
                            _alertBar = bar;
                        }
                        else if (curCandle.Open < levels.Price - _pocZone * TickSize)
                        {
                            sigDSdn[bar] = curCandle.Low + _sigShift * TickSize;
                            if (UseAlert && bar == CurrentBar - 1 && bar != _alertBar)
                                AddAlert(AlertFile, Instrument, "Alert Sell: " + AlertMessage, AlertBGColor, AlertForeColor);
                            _alertBar = bar;
                        }
                    }
                }

                // The next window starts at this signal bar, so this bar is counted in the next
                // scan.
                _prevSigBar = bar;
            }
        }
    }
}
