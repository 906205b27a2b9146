using System;
using System.ComponentModel;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Average true range with Wilder's smoothing. The true range is the bar's high-low span,
    /// widened to the previous close when the bar gaps away from it.
    /// </summary>
    [DisplayName("ATR")]
    public class ATR : Indicator
    {
        private int _period = 14;

        [Parameter]
        public int Period
        {
            get => _period;
            set
            {
                if (value <= 0)
                    return;

                _period = value;
                RecalculateValues();
            }
        }

        public ATR() : base(true)
        {
            Panel = IndicatorDataProvider.NewPanel;
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            var candle = GetCandle(bar);
            var tr = candle.High - candle.Low;

            if (bar == 0)
            {
                this[bar] = tr;
                return;
            }

            var prevClose = GetCandle(bar - 1).Close;
            tr = Math.Max(tr, Math.Max(Math.Abs(candle.High - prevClose), Math.Abs(candle.Low - prevClose)));

            // Until Period bars exist this is the plain mean of the true ranges so far.
            var n = Math.Min(bar + 1, _period);
            this[bar] = (this[bar - 1] * (n - 1) + tr) / n;
        }
    }
}
