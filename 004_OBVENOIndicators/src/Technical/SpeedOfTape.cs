using System.ComponentModel;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Speed of tape: the volume or the delta (by Type) of the candles that began within the last
    /// minute up to this candle's start.
    /// </summary>
    [DisplayName("Speed of Tape")]
    public class SpeedOfTape : Indicator
    {
        private const int _seconds = 60;
        private SpeedOfTapeType _type;

        [Parameter]
        public SpeedOfTapeType Type
        {
            get => _type;
            set
            {
                _type = value;
                RecalculateValues();
            }
        }

        public SpeedOfTape() : base(true)
        {
            Panel = IndicatorDataProvider.NewPanel;
            ((ValueDataSeries)DataSeries[0]).VisualType = VisualMode.Histogram;
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            var from = GetCandle(bar).Time.AddSeconds(-_seconds);
            decimal sum = 0;

            for (var i = bar; i >= 0 && GetCandle(i).Time > from; i--)
                sum += GetValue(GetCandle(i));

            this[bar] = sum;
        }

        private decimal GetValue(IndicatorCandle candle) => _type == SpeedOfTapeType.Delta ? candle.Delta : candle.Volume;

        public enum SpeedOfTapeType
        {
            Volume,
            Delta
        }
    }
}
