using System;
using System.ComponentModel;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Wilder's parabolic stop and reverse. The stop moves toward the extreme point by the
    /// acceleration factor (0.02, raised by 0.02 at each new extreme up to 0.2), never enters the
    /// last two bars' range, and flips to the extreme point when price crosses it.
    /// </summary>
    [DisplayName("Parabolic SAR")]
    public class ParabolicSAR : Indicator
    {
        private const decimal _step = 0.02m;
        private const decimal _maxStep = 0.2m;

        private readonly ValueDataSeries _trend = new ValueDataSeries("Trend");
        private readonly ValueDataSeries _ep = new ValueDataSeries("Extreme");
        private readonly ValueDataSeries _af = new ValueDataSeries("Factor");

        public ParabolicSAR() : base(true)
        {
            ((ValueDataSeries)DataSeries[0]).VisualType = VisualMode.Dots;
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            var candle = GetCandle(bar);

            // The first bar starts an up trend with the stop at its low.
            if (bar == 0)
            {
                _trend[bar] = 1;
                _ep[bar] = candle.High;
                _af[bar] = _step;
                this[bar] = candle.Low;
                return;
            }

            var prev = GetCandle(bar - 1);
            var prev2 = GetCandle(Math.Max(0, bar - 2));
            var up = _trend[bar - 1] > 0;
            var ep = _ep[bar - 1];
            var af = _af[bar - 1];
            var sar = this[bar - 1] + af * (ep - this[bar - 1]);

            if (up)
            {
                sar = Math.Min(sar, Math.Min(prev.Low, prev2.Low));

                if (candle.Low < sar)
                {
                    up = false;
                    sar = ep;
                    ep = candle.Low;
                    af = _step;
                }
                else if (candle.High > ep)
                {
                    ep = candle.High;
                    af = Math.Min(af + _step, _maxStep);
                }
            }
            else
            {
                sar = Math.Max(sar, Math.Max(prev.High, prev2.High));

                if (candle.High > sar)
                {
                    up = true;
                    sar = ep;
                    ep = candle.High;
                    af = _step;
                }
                else if (candle.Low < ep)
                {
                    ep = candle.Low;
                    af = Math.Min(af + _step, _maxStep);
                }
            }

            _trend[bar] = up ? 1 : -1;
            _ep[bar] = ep;
            _af[bar] = af;
            this[bar] = sar;
        }
    }
}
