/*
 * Draws horizontal levels at the last traded price whenever a cumulative trade arrives with enough
 * ask and/or bid volume. CumulativeTrade reads the new and previous ask and bid volumes and tests
 * them against _filterMin according to SignalMode. On a pass it adds zone lines TickZone ticks
 * above and/or below the price plus a length-limited filter line at the price itself, all anchored
 * at CurrentBar - 1. _filterMin comes from InstrumentMode or BidAskMin, whichever was set last;
 * OnCalculate draws nothing.
 */
namespace OBVENO.Indicators.Technical
{
    using System.ComponentModel;
    using System.Drawing;
    using Color = System.Windows.Media.Color;
    using OBVENO.Indicators.Drawing;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
    using System.Windows.Media;
    [DisplayName("Scalper Levels")]
    [Category("Advanced Trading")]
    public class Scalper_Levels : Indicator
    {
        private const string _ver = "v190226";
        private readonly ValueDataSeries vEMADS;
        private readonly ValueDataSeries sigDSpoc;
        private ProcessMode _sigMode;
        private InstrMode _iMode;
        private Color _zcolor = Colors.Blue;
        private Color _fcolor = Colors.Red;
        private int _zwidth = 1;
        private int _fwidth = 2;
        private int _flen = 100;
        private int _tzone = 5;
        /// <summary>
        /// Gates recalculation for most setters: while false, changes to TickZone, BidAskMin and
        /// the drawing options are stored without redrawing, while InstrumentMode and SignalMode
        /// recalculate regardless.
        /// </summary>
        private bool _recalculate;
        /// <summary>
        /// True and not changed here, so the new ask and bid volumes are tested rather than the
        /// previous ones.
        /// </summary>
        private bool _newnumbs = true;
        /// <summary>
        /// Stays 0, so the trade volume check passes any non-negative volume.
        /// </summary>
        private decimal _volMin;
        private decimal _bidaskMin;
        private decimal _filterMin;
        private decimal _newAV;
        private decimal _preAV;
        private decimal _newBV;
        private decimal _preBV;
        [DisplayName("Instrument Mode"), PropertyOrder(3)]
        public InstrMode InstrumentMode
        {
            get { return _iMode; }
            set
            {
                _iMode = value;
                // The threshold is the enum value modulo 10000: GC_lite 10090 gives 90, CL_lite
                // 50240 gives 240, and _not_set_ gives 0, which lets any non-negative volume pass.
                // BidAskMin is zeroed, so its shown value no longer matches the threshold until it
                // is set again.
                _filterMin = (decimal)(int)_iMode % 10000M;
                _bidaskMin = 0;
                RecalculateValues();
            }
        }
        [DisplayName("Signal Mode"), PropertyOrder(4)]
        public ProcessMode SignalMode
        {
            get { return _sigMode; }
            set
            {
                _sigMode = value;
                RecalculateValues();
            }
        }
        [PropertyOrder(10)]
        public int TickZone
        {
            get { return _tzone; }
            set
            {
                // Values below 1 are ignored.
                if (value < 1) return;
                _tzone = value;
                if (_recalculate) RecalculateValues();
            }
        }
        [DisplayName("Signal Quality"), PropertyOrder(25)]
        public decimal BidAskMin
        {
            get { return _bidaskMin; }
            set
            {
                if (value < 0) return;
                // Setting this overrides the threshold taken from InstrumentMode; negative values
                // are ignored.
                _filterMin = _bidaskMin = value;
                if (_recalculate) RecalculateValues();
            }
        }
        [Category("Drawing"), DisplayName("Tzone line color"), PropertyOrder(10)]
        public Color ZoneColor { get { return _zcolor; } set { _zcolor = value; if (_recalculate) RecalculateValues(); } }
        [Category("Drawing"), DisplayName("Tzone line width"), PropertyOrder(15)]
        public int ZoneWidth { get { return _zwidth; } set { if (value < 0) return; _zwidth = value; if (_recalculate) RecalculateValues(); } }
        [Category("Drawing"), DisplayName("Filter line color"), PropertyOrder(20)]
        public Color Fcolor { get { return _fcolor; } set { _fcolor = value; if (_recalculate) RecalculateValues(); } }
        [Category("Drawing"), DisplayName("Filter line width"), PropertyOrder(25)]
        public int Fwidth { get { return _fwidth; } set { if (value < 0) return; _fwidth = value; if (_recalculate) RecalculateValues(); } }
        /// <summary>
        /// Lengths below 10 are ignored; the length is passed only to the filter line.
        /// </summary>
        [Category("Drawing"), DisplayName("Filter line length"), PropertyOrder(26)]
        public int Flen { get { return _flen; } set { if (value < 10) return; _flen = value; if (_recalculate) RecalculateValues(); } }
        [Category("Drawing"), DisplayName("Recalculate Chart"), PropertyOrder(30)]
        public bool Recalculate
        {
            get { return _recalculate; }
            set
            {
                _recalculate = value;
                // Only switching it on redraws; switching it off just stops later setters from
                // redrawing.
                if (_recalculate)
                    RecalculateValues();
            }
        }
        public Scalper_Levels()
            : base(true)
        {
            ((ValueDataSeries)DataSeries[0]).VisualType = VisualMode.Hide;
            sigDSpoc = new ValueDataSeries("Level") { VisualType = VisualMode.Hash, Color = Colors.Blue, Width = 3 };
            vEMADS = new ValueDataSeries("vEMA") { VisualType = VisualMode.Hide };
        }
        protected override void OnDispose()
        {
            base.OnDispose();
        }
        protected override void OnCalculate(int bar, decimal value)
        {
            // Only the last bar gets past this check, and nothing is drawn from bar data; levels
            // come from CumulativeTrade.
            if (bar != (CurrentBar - 1))
                return;
            var candle = GetCandle(bar);
        }
        protected override void CumulativeTrade(CumulativeTrade arg)
        {
            // Volumes are copied into fields for the switch below; with _newnumbs true only the
            // new ones decide.
            MarketDataArg t = arg.NewAsk;
            _newAV = t.Volume;
            t = arg.PreviousAsk;
            _preAV = t.Volume;
            t = arg.NewBid;
            _newBV = t.Volume;
            t = arg.PreviousBid;
            _preBV = t.Volume;
            bool res = arg.Volume >= _volMin;
            if (!res)
                return;

            // Long tests ask volume, Short tests bid volume, Both passes on either: with threshold
            // 90, ask 40 and bid 120, Long fails while Short and Both pass.
            switch (_sigMode)
            {
                case ProcessMode.Long:
                    res = (_newnumbs ? _newAV : _preAV) >= _filterMin;
                    break;
                case ProcessMode.Short:
                    res = (_newnumbs ? _newBV : _preBV) >= _filterMin;
                    break;
                case ProcessMode.Both_Long_Short:
                    res = (_newnumbs ? _newAV : _preAV) >= _filterMin || (_newnumbs ? _newBV : _preBV) >= _filterMin;
                    break;
            }
            // The & evaluates both sides; nothing is drawn when the volume test failed.
            if (_zwidth > 0 & res)
            {
                var _zPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(_zcolor.A, _zcolor.R, _zcolor.G, _zcolor.B), _zwidth);
                // Long and Both draw the upper zone line, Short and Both the lower one: with last
                // price 100, TickSize 0.25 and TickZone 5 they sit at 101.25 and 98.75.
                if (_sigMode != ProcessMode.Short)
                {
                    var _zHor = new LineTillTouch(CurrentBar - 1, arg.Lastprice + _tzone * TickSize, _zPen);
                    HorizontalLinesTillTouch.Add(_zHor);
                }
                if (_sigMode != ProcessMode.Long)
                {
                    var _zHor = new LineTillTouch(CurrentBar - 1, arg.Lastprice - _tzone * TickSize, _zPen);
                    HorizontalLinesTillTouch.Add(_zHor);
                }
            }
            if (_fwidth > 0 & res)
            {
                var _fPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(_fcolor.A, _fcolor.R, _fcolor.G, _fcolor.B), _fwidth);
                // The filter line marks the trade price itself and, unlike the zone lines, takes
                // the Flen length.
                var _fHor = new LineTillTouch(CurrentBar - 1, arg.Lastprice, _fPen, _flen);
                HorizontalLinesTillTouch.Add(_fHor);
            }
        }
        public enum InstrMode
        {
            _not_set_,
            GC_lite = 10090,
            GC_hard = 20120,
            NQ_lite = 30050,
            NQ_hard = 40080,
            CL_lite = 50240,
            CL_hard = 60270,
            NG_lite = 70080,
            NG_hard = 80095,
            DX_lite = 90110,
            DX_hard = 100130,
            FDAX_lite = 110025,
            FDAX_hard = 120030,
            YM_lite = 130030,
            YM_hard = 140040,
            _6E_lite = 150090,
            _6E_hard = 160100,
            _6B_lite = 170090,
            _6B_hard = 180100,
            _6J_lite = 190100,
            _6J_hard = 200120,
        }
        public enum ProcessMode
        {
            Long,
            Short,
            Both_Long_Short
        }
    }
}
