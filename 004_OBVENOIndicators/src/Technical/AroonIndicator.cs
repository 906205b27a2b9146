using System;
using System.ComponentModel;
using System.Windows.Media;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Aroon: series 0 (up) is 100 * (Period - bars since the highest high) / Period and series 1
    /// (down) the same for the lowest low, both over the last Period + 1 bars.
    /// </summary>
    [DisplayName("Aroon")]
    public class AroonIndicator : Indicator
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

        public AroonIndicator() : base(true)
        {
            Panel = IndicatorDataProvider.NewPanel;
            var up = (ValueDataSeries)DataSeries[0];
            up.Name = "Aroon Up";
            up.Color = Colors.Green;
            DataSeries.Add(new ValueDataSeries("Aroon Down"));
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            var high = bar;
            var low = bar;

            // Walking back with strict comparisons keeps the most recent bar on ties.
            for (var i = bar - 1; i >= Math.Max(0, bar - _period); i--)
            {
                var candle = GetCandle(i);

                if (candle.High > GetCandle(high).High)
                    high = i;

                if (candle.Low < GetCandle(low).Low)
                    low = i;
            }

            DataSeries[0][bar] = 100m * (_period - (bar - high)) / _period;
            DataSeries[1][bar] = 100m * (_period - (bar - low)) / _period;
        }
    }
}
