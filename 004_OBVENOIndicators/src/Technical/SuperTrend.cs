using System.ComponentModel;
using System.Windows.Media;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// SuperTrend: bands at the bar's median price plus and minus Multiplier times ATR(Period).
    /// The lower band only rises and the upper band only falls while price stays inside them; a
    /// close beyond the previous opposite band flips the trend. Series 0 is the up line (the lower
    /// band, set only in an up trend) and series 1 the down line (the upper band, set only in a
    /// down trend); the inactive line is 0.
    /// </summary>
    [DisplayName("SuperTrend")]
    public class SuperTrend : Indicator
    {
        private readonly ATR _atr = new ATR();
        private decimal _multiplier = 3;

        private readonly ValueDataSeries _upper = new ValueDataSeries("Upper");
        private readonly ValueDataSeries _lower = new ValueDataSeries("Lower");
        private readonly ValueDataSeries _trend = new ValueDataSeries("Trend");

        [Parameter]
        public int Period
        {
            get => _atr.Period;
            set
            {
                if (value <= 0)
                    return;

                _atr.Period = value;
                RecalculateValues();
            }
        }

        [Parameter]
        public decimal Multiplier
        {
            get => _multiplier;
            set
            {
                _multiplier = value;
                RecalculateValues();
            }
        }

        public SuperTrend() : base(true)
        {
            var up = (ValueDataSeries)DataSeries[0];
            up.Name = "Up Trend";
            up.Color = Colors.Green;
            up.ShowZeroValue = false;
            DataSeries.Add(new ValueDataSeries("Down Trend") { Color = Colors.Red, ShowZeroValue = false });
            _atr.Period = 10;
            Add(_atr);
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            var candle = GetCandle(bar);
            var median = (candle.High + candle.Low) / 2;
            var upper = median + _multiplier * _atr[bar];
            var lower = median - _multiplier * _atr[bar];

            if (bar == 0)
            {
                _upper[bar] = upper;
                _lower[bar] = lower;
                _trend[bar] = 1;
            }
            else
            {
                var prevClose = GetCandle(bar - 1).Close;
                _upper[bar] = upper < _upper[bar - 1] || prevClose > _upper[bar - 1] ? upper : _upper[bar - 1];
                _lower[bar] = lower > _lower[bar - 1] || prevClose < _lower[bar - 1] ? lower : _lower[bar - 1];

                if (_trend[bar - 1] < 0 && candle.Close > _upper[bar - 1])
                    _trend[bar] = 1;
                else if (_trend[bar - 1] > 0 && candle.Close < _lower[bar - 1])
                    _trend[bar] = -1;
                else
                    _trend[bar] = _trend[bar - 1];
            }

            DataSeries[0][bar] = _trend[bar] > 0 ? _lower[bar] : 0m;
            DataSeries[1][bar] = _trend[bar] < 0 ? _upper[bar] : 0m;
        }
    }
}
