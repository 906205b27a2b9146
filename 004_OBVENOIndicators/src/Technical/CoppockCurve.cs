using System;
using System.ComponentModel;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Coppock curve: a Period-bar weighted moving average of the sum of the 14-bar and 11-bar
    /// rates of change (in percent). It oscillates around zero.
    /// </summary>
    [DisplayName("Coppock Curve")]
    public class CoppockCurve : Indicator
    {
        private const int _longRoc = 14;
        private const int _shortRoc = 11;
        private int _period = 10;

        private readonly ValueDataSeries _roc = new ValueDataSeries("ROC");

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

        public CoppockCurve() : base(false)
        {
            Panel = IndicatorDataProvider.NewPanel;
            ((ValueDataSeries)DataSeries[0]).VisualType = VisualMode.Histogram;
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            _roc[bar] = Roc(bar, value, _longRoc) + Roc(bar, value, _shortRoc);

            // Weights 1..n, the newest bar weighing most; fewer bars at the start of the chart.
            var n = Math.Min(bar + 1, _period);
            decimal sum = 0, weights = 0;

            for (var k = 1; k <= n; k++)
            {
                sum += k * _roc[bar - n + k];
                weights += k;
            }

            this[bar] = sum / weights;
        }

        private decimal Roc(int bar, decimal value, int period)
        {
            var prev = (decimal)SourceDataSeries[Math.Max(0, bar - period)];
            return prev == 0 ? 0 : (value - prev) / prev * 100;
        }
    }
}
