using System;
using System.ComponentModel;
using System.Windows.Media;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Volume price forecast. Over the last Period bars it fits a least-squares line to the closes
    /// and reads it Predict bars ahead; series 0 (buy line) is that forecast less BandsWidth, and
    /// series 1 (sell line) is the volume-weighted average close of the same bars. The buy line
    /// above the sell line means even the lowered forecast lies above the traded average.
    /// </summary>
    [DisplayName("VPF")]
    public class VPF : Indicator
    {
        private int _period = 20;
        private int _predict = 3;
        private decimal _bandsWidth;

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

        [Parameter]
        public int Predict
        {
            get => _predict;
            set
            {
                _predict = value;
                RecalculateValues();
            }
        }

        [Parameter]
        public decimal BandsWidth
        {
            get => _bandsWidth;
            set
            {
                _bandsWidth = value;
                RecalculateValues();
            }
        }

        public VPF() : base(true)
        {
            var buy = (ValueDataSeries)DataSeries[0];
            buy.Name = "Buy Line";
            buy.Color = Colors.Green;
            DataSeries.Add(new ValueDataSeries("Sell Line"));
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            var start = Math.Max(0, bar - _period + 1);
            var n = bar - start + 1;
            decimal sx = 0, sy = 0, sxy = 0, sxx = 0, pv = 0, volume = 0;

            for (var x = 0; x < n; x++)
            {
                var candle = GetCandle(start + x);
                sx += x;
                sy += candle.Close;
                sxy += x * candle.Close;
                sxx += x * x;
                pv += candle.Close * candle.Volume;
                volume += candle.Volume;
            }

            var slope = n == 1 ? 0 : (n * sxy - sx * sy) / (n * sxx - sx * sx);
            var intercept = (sy - slope * sx) / n;

            DataSeries[0][bar] = intercept + slope * (n - 1 + _predict) - _bandsWidth;
            DataSeries[1][bar] = volume == 0 ? sy / n : pv / volume;
        }
    }
}
