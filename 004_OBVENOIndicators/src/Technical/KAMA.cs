using System;
using System.ComponentModel;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Kaufman's adaptive moving average: the efficiency ratio (net change over the summed bar
    /// changes of the last 10 bars) picks a smoothing constant between the EMA(2) and EMA(30)
    /// factors, and its square is the step toward the new value.
    /// </summary>
    [DisplayName("KAMA")]
    public class KAMA : Indicator
    {
        private const int _period = 10;
        private const decimal _fast = 2m / 3;
        private const decimal _slow = 2m / 31;

        public KAMA() : base(false)
        {
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            if (bar == 0)
            {
                this[bar] = value;
                return;
            }

            var start = Math.Max(0, bar - _period);
            var change = Math.Abs(value - (decimal)SourceDataSeries[start]);
            var volatility = 0m;

            for (var i = start + 1; i <= bar; i++)
                volatility += Math.Abs((decimal)SourceDataSeries[i] - (decimal)SourceDataSeries[i - 1]);

            var er = volatility == 0 ? 0 : change / volatility;
            var sc = er * (_fast - _slow) + _slow;
            this[bar] = this[bar - 1] + sc * sc * (value - this[bar - 1]);
        }
    }
}
