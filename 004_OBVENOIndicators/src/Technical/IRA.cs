/*
 * Tracks a price zone read from each evaluated candle's order-flow levels and switches between an
 * up and a down state when price leaves that zone far enough. Each switch is marked with an arrow,
 * a signal line and an optional alert. OnCalculate normally runs one bar behind the live bar: it
 * reads the candle at _cbar, derives candidate bounds by ProcessMode, then either moves the zone
 * in the trend direction (impulse) or flips the trend (reverse). Trend, zone and alert state
 * persist in fields between calls, so bars must arrive in ascending order from bar 0, which resets
 * them. The signal and drawing setters call RecalculateValues so the history is rebuilt.
 */
using System.ComponentModel;
using System.Drawing;
using OBVENO.Indicators;
using obveno = OBVENO.Indicators;
using sdr = System.Drawing;
using OBVENO.Indicators.Drawing;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Color = System.Windows.Media.Color;

namespace OBVENO.Indicators.Technical
{
    [Category("Advanced Trading")]
    public class IRA : Indicator
    {
        /// <summary>
        /// Direction of the current state; notset exists only until the first candle is evaluated,
        /// and because the checks test "not down" it behaves like up.
        /// </summary>
        public enum Trend : int
        {
            down,
            up,
            notset
        }

        /// <summary>
        /// Chooses which candle levels form the zone: A pairs the max-ask price with the
        /// max-negative-delta price, B pairs the max-bid price with the max-positive-delta price.
        /// </summary>
        public enum ProcessMode : int
        {
            A,
            B
        }

        #region privates

        // indicator version
        private const string _ver = "v190225";

        private readonly ValueDataSeries sigDSup;
        private readonly ValueDataSeries sigDSdn;

        /// <summary>
        /// Decides whether OnCalculate looks for an upward impulse or a downward reversal first.
        /// </summary>
        private Trend _curtrend = Trend.notset;

        // settings
        private bool _bardir = true;

        private int _awidth = 1;
        private int _rwidth = 2;
        private Color _acolor = System.Windows.Media.Colors.Blue;
        private Color _dcolor = System.Windows.Media.Colors.Red;
        private Color _rcolor = System.Windows.Media.Colors.Red;
        /// <summary>
        /// _dlen and _rlen are line lengths handed to LineTillTouch; _impulse and _reverse are tick
        /// distances a candle must exceed the zone by to move it or to flip the trend.
        /// </summary>
        private int _dlen = 3;
        private int _rlen = 3;
        private int _impulse = 3;
        private int _reverse = 6;
        private ProcessMode _sigMode;
        private int _sigShift = 5;

        /// <summary>
        /// When true each call evaluates the current bar itself; when false evaluation lags one bar
        /// so only completed candles are judged.
        /// </summary>
        private bool _countTicks;
        private int _cbar;
        /// <summary>
        /// Last candle index that raised an alert, so a candle alerts at most once.
        /// </summary>
        private int _alertBar;
        /// <summary>
        /// _zoneH/_zoneL bound the active zone that breakouts are measured against; _zoneHc/_zoneLc
        /// are the candidates from the evaluated candle and become the active zone whenever a zone
        /// is drawn.
        /// </summary>
        private decimal _zoneH;
        private decimal _zoneL;
        private decimal _zoneHc;
        private decimal _zoneLc;
        #endregion

        // properties
        [DisplayName("Full Reverse")]
        [PropertyOrder(10)]
        public bool Bar_direction
        {
            get { return _bardir; }
            set
            {
                // When true a breakout also needs the candle body in the breakout direction,
                // bullish for up and bearish for down; false accepts any body.
                _bardir = value;
                RecalculateValues();
            }
        }

        [DisplayName("Impulse")]
        [PropertyOrder(15)]
        public int Impulse
        {
            get { return _impulse; }
            set
            {
                // Negative values are ignored and keep the old setting; zero lets any break beyond
                // the zone count as an impulse.
                if (value < 0) return;
                _impulse = value;
                RecalculateValues();
            }
        }

        [DisplayName("Reverse")]
        [PropertyOrder(15)]
        public int Reverse
        {
            get { return _reverse; }
            set
            {
                // Same range rule as Impulse; the value also places the signal line this many
                // ticks beyond the broken zone edge.
                if (value < 0) return;
                _reverse = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName ("Zone Mode")]
        [PropertyOrder(4)]

        public ProcessMode SignalMode
        {
            get => _sigMode;
            set
            {
                _sigMode = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName("Zone S/D line color")]
        [PropertyOrder(10)]
        public Color ZoneColor
        {
            get { return _acolor; }
            set
            {
                _acolor = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName("Zone S/D line width")]
        [PropertyOrder(15)]
        public int ZoneWidth
        {
            get { return _awidth; }
            set
            {
                // Zero is accepted and suppresses zone lines, because the draw helpers skip widths
                // of 0 or less.
                if (value < 0) return;
                _awidth = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName("Zone S/D line length")]
        [PropertyOrder(26)]
        public int Flen
        {
            get { return _dlen; }
            set
            {
                // Lengths below 1 are rejected.
                if (value < 1) return;
                _dlen = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName("Signal level color")]
        [PropertyOrder(30)]
        public Color Rcolor
        {
            get { return _rcolor; }
            set
            {
                _rcolor = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName("Signal level width")]
        [PropertyOrder(32)]
        public int Rwidth
        {
            get { return _rwidth; }
            set
            {
                if (value < 0) return;
                _rwidth = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        [DisplayName("Signal level length")]
        [PropertyOrder(35)]
        public int Rlen
        {
            get { return _rlen; }
            set
            {
                if (value < 1) return;
                _rlen = value;
                RecalculateValues();
            }
        }

        [Category("Drawing")]
        public int SignalArrowShift
        {
            get => _sigShift;
            set
            {
                // No range check: a negative shift puts the arrow on the other side of the candle
                // extreme.
                _sigShift = value;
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

        public IRA()
            : base(true)
        {
            sigDSup = (ValueDataSeries)DataSeries[0];   //because OBVENO internally configages the on-screen value display text, ...
            sigDSup.Name = "Signal buy";
            sigDSup.Color = System.Windows.Media.Colors.Green;
            sigDSup.Width = 1;
            sigDSup.VisualType = VisualMode.UpArrow;
            // The sell series is appended after the base-provided one, so buy is series 0 and sell
            // is series 1.
            sigDSdn = new ValueDataSeries("Signal sell")
            {
                VisualType = VisualMode.DownArrow,
                Color = System.Windows.Media.Colors.Red,
                Width = 1
            };
            DataSeries.Add(sigDSdn);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        /// <summary>
        /// Adds one horizontal line at price from bar; the WPF colour is copied channel by channel
        /// into a System.Drawing colour for the Pen.
        /// </summary>
        public void DrawLine(Color color, int width, int len, int bar, decimal price)
        {
            if (width > 0)
            {
                Pen pen = new Pen(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), width);
                LineTillTouch line = new LineTillTouch(bar, price, pen, len);
                HorizontalLinesTillTouch.Add(line);
            }
        }

        /// <summary>
        /// Draws the zone as two lines, at phigh and plow, sharing one pen; nothing is drawn for
        /// width 0 or less.
        /// </summary>
        public void DrawZoneLines(Color color, int width, int len, int bar, decimal phigh, decimal plow)
        {
            if (width > 0)
            {
                Pen pen = new Pen(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), width);
                LineTillTouch line = new LineTillTouch(bar, phigh, pen, len);
                HorizontalLinesTillTouch.Add(line);
                line = new LineTillTouch(bar, plow, pen, len);
                HorizontalLinesTillTouch.Add(line);
            }
        }

        // main processing function
        protected override void OnCalculate(int bar, decimal value)
        {
            // Bar 0 starts a full (re)calculation, so the evaluation index and alert marker are
            // reset.
            if (bar == 0)
            {
                _cbar = -1;
                _alertBar = 0;
            }

            if (_countTicks)
                _cbar = bar;
            else
            {
                // Lag trace: on bar 0 _cbar is -1, so 0 == -1 + 1 returns; on bar 1 _cbar becomes
                // 0 and candle 0 is evaluated; later calls for bar 1 return, so each completed
                // candle is evaluated once when the next bar appears.
                if (bar == _cbar + 1)
                    return;
                _cbar = bar - 1;
            }
            IndicatorCandle curCandle = GetCandle(_cbar);

            switch (_sigMode)
            {
                case ProcessMode.A:
                    _zoneHc = curCandle.MaxAskPriceInfo.Price;
                    _zoneLc = curCandle.MaxNegativeDeltaPriceInfo.Price;
                    break;
                case ProcessMode.B:
                    _zoneHc = curCandle.MaxBidPriceInfo.Price;
                    _zoneLc = curCandle.MaxPositiveDeltaPriceInfo.Price;
                    break;
            }

            // Keeps _zoneHc >= _zoneLc, because the two source prices can come in either order.
            if (_zoneHc < _zoneLc) // swap
            {
                decimal x = _zoneHc;
                _zoneHc = _zoneLc;
                _zoneLc = x;
            }

            // The first evaluated candle seeds the zone and takes its trend from its own body:
            // Close >= Open starts up with a buy arrow, otherwise down with a sell arrow.
            if (_cbar == 0)
            {
                _zoneH = _zoneHc;
                _zoneL = _zoneLc;
                if (curCandle.Close >= curCandle.Open)
                {
                    _curtrend = Trend.up;
                    sigDSup[_cbar] = curCandle.Low - _sigShift * TickSize;
                }
                else
                {
                    _curtrend = Trend.down;
                    sigDSdn[_cbar] = curCandle.High + _sigShift * TickSize;
                }
                DrawZoneLines(_acolor, _awidth, _dlen, _cbar, _zoneH, _zoneL);
                return;
            }

            if (_curtrend != Trend.down)
            {
                // A candle that breaks above _zoneH in the right direction enters this branch even
                // when the impulse distance is not met, so on that candle the reversal test is not
                // reached.
                if (curCandle.High > _zoneH && (curCandle.Close > curCandle.Open || !_bardir))
                {
                    // Example: TickSize 0.25, _zoneH 100, High 101 gives (101 - 100) / 0.25 = 4
                    // ticks, meeting the default 3, so the zone moves to this candle's levels and
                    // the trend stays.
                    if ((curCandle.High - _zoneH) / TickSize >= _impulse)
                    {
                        DrawZoneLines(_acolor, _awidth, _dlen, _cbar, _zoneHc, _zoneLc);
                        _zoneH = _zoneHc;
                        _zoneL = _zoneLc;
                    }
                }
                else
                {

                    // Example: TickSize 0.25, _zoneL 100, Low 98.25 gives 7 ticks, passing the
                    // default 6, so the trend flips and the signal line goes at 100 - 6 * 0.25 =
                    // 98.5.
                    if (curCandle.Low < _zoneL && (curCandle.Close < curCandle.Open || !_bardir) && (_zoneL - curCandle.Low) / TickSize >= _reverse)
                    {
                        _curtrend = Trend.down;
                        // The signal line uses the old zone, so it must be drawn before the zone
                        // is replaced.
                        DrawLine(_rcolor, _rwidth, _rlen, _cbar, _zoneL - _reverse * TickSize);
                        DrawZoneLines(_acolor, _awidth, _dlen, _cbar, _zoneHc, _zoneLc);
                        _zoneH = _zoneHc;
                        _zoneL = _zoneLc;
                        sigDSdn[_cbar] = curCandle.High + _sigShift * TickSize;
                        if (UseAlert)
                        {
                            // Limits alerts to the newest evaluated candle so recalculating
                            // history raises none for old reversals; with lagging that candle is
                            // CurrentBar - 2.
                            if (_cbar == CurrentBar - (_countTicks ? 1 : 2))
                            {
                                // _alertBar is updated even when the alert is skipped, so the same
                                // candle never alerts twice.
                                if (_cbar != _alertBar)
                                {
                                    AddAlert(AlertFile, Instrument, "Alert" + " Sell: " + AlertMessage, AlertBGColor, AlertForeColor);
                                }
                                _alertBar = _cbar;
                            }
                        }
                    }

                }
            }
            else
            {
                // Down state mirrors the up state: a lower break of at least _impulse ticks moves
                // the zone down, otherwise an upper break of at least _reverse ticks flips to up.
                if (curCandle.Low < _zoneL && (curCandle.Close < curCandle.Open || !_bardir))
                {
                    if ((_zoneL - curCandle.Low) / TickSize >= _impulse)
                    {
                        DrawZoneLines(_acolor, _awidth, _dlen, _cbar, _zoneHc, _zoneLc);
                        _zoneL = _zoneLc;
                        _zoneH = _zoneHc;
                    }
                }
                else
                {
                    if (curCandle.High > _zoneH && (curCandle.Close > curCandle.Open || !_bardir) && (curCandle.High - _zoneH) / TickSize >= _reverse)
                    {
                        _curtrend = Trend.up;
                        // Buy signal line sits _reverse ticks above the old zone high, mirroring
                        // the sell case.
                        DrawLine(_rcolor, _rwidth, _rlen, _cbar, _zoneH + _reverse * TickSize);
                        DrawZoneLines(_acolor, _awidth, _dlen, _cbar, _zoneHc, _zoneLc);
                        _zoneH = _zoneHc;
                        _zoneL = _zoneLc;
                        sigDSup[_cbar] = curCandle.Low - _sigShift * TickSize;
                        if (UseAlert)
                        {
                            // Same newest-candle and once-per-candle rule as the sell alert.
                            if (_cbar == CurrentBar - (_countTicks ? 1 : 2))
                            {
                                if (_cbar != _alertBar)
                                {
                                    AddAlert(AlertFile, Instrument, "Alert" + " Buy: " + AlertMessage, AlertBGColor, AlertForeColor);

                                }
                                _alertBar = _cbar;
                            }
                        }

                    }
                }
            }
        }
    }
}
