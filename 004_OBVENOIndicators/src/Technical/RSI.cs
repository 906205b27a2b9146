using System;
using System.ComponentModel;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Relative strength index over 14 bars with Wilder's smoothing of gains and losses:
    /// 100 - 100 / (1 + average gain / average loss).
    /// </summary>
    [DisplayName("RSI")]
    public class RSI : Indicator
    {
        private const int _period = 14;

        private readonly ValueDataSeries _gain = new ValueDataSeries("Gain");
        private readonly ValueDataSeries _loss = new ValueDataSeries("Loss");

        public RSI() : base(false)
        {
            Panel = IndicatorDataProvider.NewPanel;
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            if (bar == 0)
            {
                _gain[bar] = 0;
                _loss[bar] = 0;
                this[bar] = 50;
                return;
            }

            var diff = value - (decimal)SourceDataSeries[bar - 1];
            // Until Period changes exist the averages are plain means of the changes so far.
            var n = Math.Min(bar, _period);
            _gain[bar] = (_gain[bar - 1] * (n - 1) + Math.Max(diff, 0)) / n;
            _loss[bar] = (_loss[bar - 1] * (n - 1) + Math.Max(-diff, 0)) / n;

            if (_loss[bar] == 0)
                this[bar] = _gain[bar] == 0 ? 50 : 100;
            else
                this[bar] = 100 - 100 / (1 + _gain[bar] / _loss[bar]);
        }
    }
}
