/*
 * Turns order-book depth into reversal arrows. DepthChanged stores the signed resting volume at
 * each price in an array centred on the first live bar's open. On each new live bar, OnCalculate
 * scans the price range touched by depth updates and runs two state machines per price, one for
 * the ask side and one for the bid side. A price that holds qualifying volume for BarsCnt bars
 * becomes a Level, and becomes Cross1 once the previous bar trades ZoneProb ticks past it. When
 * price then retraces BackPro times the furthest excursion, an arrow is placed on the previous bar
 * and an alert may be raised. Historical bars only measure the price range that sizes the arrays.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;
using OBVENO.Indicators.Drawing;
using Color = System.Windows.Media.Color;
using Pen = System.Drawing.Pen;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace OBVENO.Indicators.Technical
{
    [DisplayName("DOM Reversal")]
    [Category("Advanced Trading")]
    public class DOM_Reversal : Indicator
    {
        private const string _ver = "v190526";
        /// <summary>
        /// The array length is the historical range in ticks times this factor; with the reference
        /// index in the middle, about 5.5 range-widths above and below the first live open fit.
        /// </summary>
        private const int RANGE_FACTOR = 11;
        /// <summary>
        /// Buy arrows reuse default series 0, and sell arrows use a second series added by the
        /// constructor.
        /// </summary>
        private readonly ValueDataSeries sigDSup;
        private readonly ValueDataSeries sigDSdn;
        private bool _recalculate;
        private decimal _volMin;
        private Color _zcolor = Colors.Blue;
        private Color _fcolor = Colors.Red;
        private decimal _backPro = 1.0m;
        private int _zwidth = 2;
        private int _zlen = 3;
        private int _zProb = 3;
        private int _azone = 35;
        private int _barcnt = 3;
        /// <summary>
        /// The last bar whose predecessor was scanned, so the level scan runs once per new bar
        /// however many updates that bar gets.
        /// </summary>
        private int _prevbar;
        /// <summary>
        /// Shared by buy and sell, so at most one alert fires per bar.
        /// </summary>
        private int _alertBar;

        /// <summary>
        /// Stays true until the first live bar allocates the arrays; DepthChanged ignores updates
        /// while it is set.
        /// </summary>
        private bool _firstPass = true;

        // alert
        [Category("Alert")] public string AlertFile { get; set; } = "alert1";
        [Category("Alert")] public string AlertMessage { get; set; } = "";

        [Category("Alert")]
        [DisplayName("Color Font")]
        public Color AlertForeColor { get; set; } = Color.FromArgb(255, 247, 249, 249);

        [Category("Alert")]
        [DisplayName("Color BackGround")]
        public Color AlertBGColor { get; set; } = Color.FromArgb(255, 75, 72, 72);

        [Category("Alert")]
        [DisplayName("Active")]
        public bool UseAlert { get; set; }

        /// <summary>
        /// Per-price states for ask (a) and bid (b) levels, indexed like _DOM.
        /// </summary>
        private LvStat[] _astat;
        private LvStat[] _bstat;

        /// <summary>
        /// The furthest excursion in ticks past a Level or Cross1 level; the reversal threshold is
        /// this value times BackPro.
        /// </summary>
        private int[] _adist;
        private int[] _bdist;
        private int[] _alevs1st;
        private int[] _blevs1st;
        /// <summary>
        /// The number of bars a level has held qualifying volume; reaching BarsCnt promotes it to
        /// Level.
        /// </summary>
        private int[] _alevs;
        private int[] _blevs;
        /// <summary>
        /// Raised by DepthChanged for each qualifying update during a bar, then reset by
        /// OnCalculate to 1 or 0 from the resting volume at bar change.
        /// </summary>
        private int[] _alevs0;
        private int[] _blevs0;
        /// <summary>
        /// The latest depth volume per price: positive for ask, negative for bid.
        /// </summary>
        private decimal[] _DOM;

        private int _domLen;
        private int _indref;
        /// <summary>
        /// These bound the indices touched by depth updates, so the scan skips cells that were
        /// never filled.
        /// </summary>
        private int _indlow;
        private int _indhigh;
        private decimal _pref;
        private int _gTicks;
        private decimal _glow;
        private decimal _ghigh;

        /// <summary>
        /// NotSet means no progress, Counting means volume was seen, Level means volume was seen
        /// for BarsCnt bars, and Cross1 means price went ZoneProb ticks past the level.
        /// </summary>
        public enum LvStat
        {
            NotSet,
            Counting,
            Level,
            Cross1
        }

        [DisplayName("Volume Filter")]
        [PropertyOrder(20)]
        public decimal VolMin
        {
            get => _volMin;
            set
            {
                // A value of 0 lets any positive volume qualify.
                if (value < 0) return;
                _volMin = value;
                if (_recalculate) RecalculateValues();
            }
        }

        [DisplayName("Bar mark color")]
        [PropertyOrder(10)]
        [Category("Drawing")]
        public Color BarmarkColor
        {
            get => _zcolor;
            set
            {
                _zcolor = value;
                if (_recalculate) RecalculateValues();
            }
        }

        [DisplayName("Bar mark width")]
        [PropertyOrder(15)]
        [Category("Drawing")]
        public int BarmarkWidth
        {
            get => _zwidth;
            set
            {
                if (value < 0) return;
                _zwidth = value;
                if (_recalculate) RecalculateValues();
            }
        }

        [DisplayName("Bar mark length")]
        [PropertyOrder(16)]
        [Category("Drawing")]
        public int Zlen
        {
            get => _zlen;
            set
            {
                if (value < 1) return;
                _zlen = value;
                if (_recalculate) RecalculateValues();
            }
        }

        [DisplayName("Level Length")]
        [PropertyOrder(22)]
        public int BarsCnt
        {
            get => _barcnt;
            set
            {
                if (value < 1) return;
                _barcnt = value;
                if (_recalculate) RecalculateValues();
            }
        }

        [DisplayName("Recalculate Chart")]
        [PropertyOrder(30)]
        [Category("Drawing")]
        public bool Recalculate
        {
            get => _recalculate;
            set
            {
                // While true, the filter and drawing setters also trigger a full recalculation.
                _recalculate = value;
                if (_recalculate) RecalculateValues();
            }
        }

        [DisplayName("Signal Activation")]
        [PropertyOrder(50)]
        public int ZoneProb
        {
            get => _zProb;
            set
            {
                // ZoneProb and ActiveZone only store the value, which applies from the next
                // scanned bar.
                if (value < 1) return;
                _zProb = value;
            }
        }

        [DisplayName("Reversal Ratio")]
        [PropertyOrder(55)]
        public decimal BackPro
        {
            get => _backPro;
            set
            {
                if (value < 0.1m) return;
                _backPro = value;
                if (_recalculate) RecalculateValues();
            }
        }

        [DisplayName("Signal Search Zone")]
        [PropertyOrder(60)]
        public int ActiveZone
        {
            get => _azone;
            set
            {
                if (value < 10) return;
                _azone = value;
            }
        }

        public DOM_Reversal() : base(true)
        {
            // Add signal
            ((ValueDataSeries)DataSeries[0]).VisualType = VisualMode.Hide;
            sigDSup = ((ValueDataSeries)DataSeries[0]);
            sigDSup.Name = "Signal buy";
            sigDSup.Color = System.Windows.Media.Colors.Green;
            sigDSup.Width = 1;
            sigDSup.VisualType = VisualMode.UpArrow;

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

        protected override void OnCalculate(int bar, decimal value)
        {
            var candle = GetCandle(bar);

            // Bar 0 starts every pass, including a recalculation, so the arrays are reallocated on
            // the last bar.
            if (bar == 0)
            {
                _prevbar = 0;
                _alertBar = 0;
                _firstPass = true;
                _glow = candle.Low;
                _ghigh = candle.High;
            }

            // Bars other than CurrentBar - 1 get no depth scan and only widen the low/high range.
            if (bar != CurrentBar - 1)
            {
                if (candle.Low < _glow)
                    _glow = candle.Low;
                if (candle.High > _ghigh)
                    _ghigh = candle.High;
                return;
            }

            if (_firstPass)
            {
                // For example, a range of 100.00–110.00 with a tick of 0.25 gives 40 ticks, a
                // domLen of 440 and a reference index of 220 priced at the open. Math.Max keeps a
                // flat history from giving empty arrays.
                _gTicks = Math.Max(1, (int)((_ghigh - _glow) / TickSize));
                _domLen = _gTicks * RANGE_FACTOR;

                _alevs = new int[_domLen];
                _blevs = new int[_domLen];
                _alevs1st = new int[_domLen];
                _blevs1st = new int[_domLen];
                _alevs0 = new int[_domLen];
                _blevs0 = new int[_domLen];
                _adist = new int[_domLen];
                _bdist = new int[_domLen];
                _astat = new LvStat[_domLen];
                _bstat = new LvStat[_domLen];
                _DOM = new decimal[_domLen];

                _astat = new LvStat[_domLen];
                _adist = new int[_domLen];

                _pref = candle.Open;
                _indref = _domLen / 2;
                _indlow = _indhigh = _indref;
                _firstPass = false;
            }

            if (bar == _prevbar) return;
            _prevbar = bar;

            // Levels are judged against the bar that just closed, and arrows go on bar - 1.
            var prev_candle = GetCandle(bar - 1);

            for (int i = _indhigh; i >= _indlow; i--)
            {
                // Index 220 with _pref at 100.00 and a tick of 0.25 is 100.00, and index 224 is
                // 101.00.
                decimal lev_price = _pref + (i - _indref) * TickSize;

                // sell
                if (_astat[i] == LvStat.Cross1 &&
                    (int)((lev_price - prev_candle.Low) / TickSize) >= _adist[i] * _backPro)
                {
                    // Sell reversal. For a level of 100.00, an excursion of 4 ticks and BackPro
                    // 1.0, a previous low of 99.00 gives (100.00 - 99.00) / 0.25 = 4 >= 4, so the
                    // arrow is drawn and the level resets.
                    _astat[i] = LvStat.NotSet;
                    _adist[i] = 0;
                    _alevs[i] = 0;
                    sigDSdn[bar - 1] = lev_price;

                    if (UseAlert && bar != _alertBar)
                    {
                        AddAlert(AlertFile, Instrument, "Alert Sell: " + AlertMessage, AlertBGColor, AlertForeColor);
                        _alertBar = bar;
                    }
                }
                else if ((int)(Math.Abs(prev_candle.Close - lev_price) / TickSize) > _azone)
                {
                    // A close more than ActiveZone ticks away discards this level's progress.
                    _astat[i] = LvStat.NotSet;
                    _adist[i] = 0;
                    _alevs[i] = 0;
                }
                else
                {
                    if (_alevs0[i] > 0)
                    {
                        // print
                        if (_zwidth > 0)
                        {
                            // The WPF color is converted for the System.Drawing pen; width 0 stops
                            // the marks but not the counting.
                            var myPen = new Pen(System.Drawing.Color.FromArgb(_zcolor.A, _zcolor.R, _zcolor.G, _zcolor.B), _zwidth);
                            var lineTillTouch = new LineTillTouch(bar - 1, lev_price, myPen, _zlen);
                            HorizontalLinesTillTouch.Add(lineTillTouch);
                        }

                        if (_astat[i] == LvStat.NotSet)
                        {
                            _alevs1st[i] = bar - 1;
                            _astat[i] = LvStat.Counting;
                        }

                        _alevs[i]++;
                        // The test is equality, so promotion happens once, and later bars keep
                        // counting without changing the state.
                        if (_alevs[i] == _barcnt)
                        {
                            _astat[i] = LvStat.Level;
                        }
                    }

                    if (_astat[i] == LvStat.Level || _astat[i] == LvStat.Cross1)
                    {
                        // The ticks the previous high reached above the ask level, truncated
                        // toward zero.
                        int close_lev = (int)((prev_candle.High - lev_price) / TickSize);
                        if (_astat[i] == LvStat.Level && close_lev >= _zProb)
                        {
                            _astat[i] = LvStat.Cross1;
                        }

                        if (close_lev > _adist[i])
                        {
                            _adist[i] = close_lev;
                        }
                    }

                    // A level still in the book at bar change counts toward the next bar even
                    // without new updates.
                    _alevs0[i] = (_DOM[i] > 0 && _DOM[i] >= _volMin) ? 1 : 0;
                }

                // buy
                if (_bstat[i] == LvStat.Cross1 &&
                    (int)((prev_candle.High - lev_price) / TickSize) >= _bdist[i] * _backPro)
                {
                    // Buy mirrors sell: the excursion is the previous low below a bid level, and
                    // the reversal is the high coming back up.
                    _bstat[i] = LvStat.NotSet;
                    _bdist[i] = 0;
                    _blevs[i] = 0;
                    sigDSup[bar - 1] = lev_price;

                    if (UseAlert && bar != _alertBar)
                    {
                        AddAlert(AlertFile, Instrument, "Alert Buy: " + AlertMessage, AlertBGColor, AlertForeColor);
                        _alertBar = bar;
                    }
                }
                else if ((int)(Math.Abs(prev_candle.Close - lev_price) / TickSize) > _azone)
                {
                    _bstat[i] = LvStat.NotSet;
                    _bdist[i] = 0;
                    _blevs[i] = 0;
                }
                else
                {
                    if (_blevs0[i] > 0)
                    {
                        // print
                        if (_zwidth > 0)
                        {
                            var myPen = new Pen(System.Drawing.Color.FromArgb(_zcolor.A, _zcolor.R, _zcolor.G, _zcolor.B), _zwidth);
                            var lineTillTouch = new LineTillTouch(bar - 1, lev_price, myPen, _zlen);
                            HorizontalLinesTillTouch.Add(lineTillTouch);
                        }

                        if (_bstat[i] == LvStat.NotSet)
                        {
                            _blevs1st[i] = bar - 1;
                            _bstat[i] = LvStat.Counting;
                        }

                        _blevs[i]++;
                        if (_blevs[i] == _barcnt)
                        {
                            _bstat[i] = LvStat.Level;
                        }
                    }

                    if (_bstat[i] == LvStat.Level || _bstat[i] == LvStat.Cross1)
                    {
                        // The ticks the previous low reached below the bid level.
                        int close_lev = (int)((lev_price - prev_candle.Low) / TickSize);
                        if (_bstat[i] == LvStat.Level && close_lev >= _zProb)
                        {
                            _bstat[i] = LvStat.Cross1;
                        }

                        if (close_lev > _bdist[i])
                        {
                            _bdist[i] = close_lev;
                        }
                    }

                    // Bid volume is stored negative, so it is negated before the filter test.
                    _blevs0[i] = (_DOM[i] < 0 && -_DOM[i] >= _volMin) ? 1 : 0;
                }
            }
        }

        protected override void DepthChanged(MarketDataArg arg)
        {
            if (_firstPass)
                return;

            // The index is the reference index plus the tick offset, truncated toward zero; with
            // _pref at 100.00 and a tick of 0.25, a price of 101.50 maps to _indref + 6.
            int arrayInd = _indref + (int)((arg.Price - _pref) / TickSize);
            if (arrayInd >= _domLen || arrayInd < 0)
                return;

            // Widening the bounds lets the next scan reach this price.
            if (_indhigh < arrayInd)
                _indhigh = arrayInd;

            if (_indlow > arrayInd)
                _indlow = arrayInd;

            _DOM[arrayInd] = (arg.DataType == MarketDataType.Ask) ? arg.Volume : -arg.Volume;

            // Each qualifying update adds one, but OnCalculate only tests whether the count is
            // above zero.
            if (arg.Volume > 0 && arg.Volume >= _volMin)
            {
                if (arg.DataType == MarketDataType.Ask)
                    _alevs0[arrayInd]++;
                else
                    _blevs0[arrayInd]++;
            }
        }
    }
}
