/*
 * Each bar first stores its true range, then compares Bollinger bands built from the closes with a
 * Keltner channel built from the stored true ranges to set a squeeze flag. It then stores the
 * close's deviation from a mixed midpoint and regresses the stored deviations into momentum.
 * Momentum is split across four histogram series, and squeeze releases are marked. The private
 * series hold per-bar state that later code reads back, so each must be written for a bar before
 * it is read at that bar. Near the chart start, the close average, the standard deviation and the
 * regression divide by the bars actually present.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Squeeze momentum. The squeeze is on while the Bollinger bands (BBPeriod, BBMultFactor
    /// standard deviations) lie inside the Keltner channel (KCPeriod, KCMultFactor average true
    /// ranges). The momentum is the KCPeriod linear-regression value of the close less the mean of
    /// the channel midpoint (highest high and lowest low) and the average close. Series: 0 positive
    /// momentum with the squeeze on, 1 positive momentum with it off, 2 negative momentum with the
    /// squeeze on, 3 negative momentum with it off, 4 buy and 5 sell marks (low/high of the bar
    /// where the squeeze releases with positive/negative momentum), 6 the upper Bollinger band.
    /// </summary>
    [DisplayName("Squeeze Momentum")]
    public class SqueezeMomentum : Indicator
    {
        private int _bbPeriod = 20;
        private decimal _bbMultFactor = 2;
        private int _kcPeriod = 20;
        private decimal _kcMultFactor = 1.5m;

        /// <summary>
        /// Working series kept out of DataSeries: the true range, the deviation fed to the
        /// regression, and the squeeze flag (1 on, 0 off), which the next bar reads.
        /// </summary>
        private readonly ValueDataSeries _tr = new ValueDataSeries("TR");
        private readonly ValueDataSeries _dev = new ValueDataSeries("Deviation");
        private readonly ValueDataSeries _squeeze = new ValueDataSeries("Squeeze");

        [Parameter]
        public int BBPeriod
        {
            get => _bbPeriod;
            set
            {
                // Rejecting non-positive periods keeps every window at one bar or more. With a
                // period of 0, AverageClose would start past the bar and divide by zero.
                if (value <= 0)
                    return;

                _bbPeriod = value;
                RecalculateValues();
            }
        }

        [Parameter]
        public decimal BBMultFactor
        {
            get => _bbMultFactor;
            set
            {
                _bbMultFactor = value;
                RecalculateValues();
            }
        }

        [Parameter]
        public int KCPeriod
        {
            get => _kcPeriod;
            set
            {
                if (value <= 0)
                    return;

                _kcPeriod = value;
                RecalculateValues();
            }
        }

        [Parameter]
        public decimal KCMultFactor
        {
            get => _kcMultFactor;
            set
            {
                _kcMultFactor = value;
                RecalculateValues();
            }
        }

        public SqueezeMomentum() : base(true)
        {
            Panel = IndicatorDataProvider.NewPanel;
            var on = (ValueDataSeries)DataSeries[0];
            on.Name = "Squeeze On Up";
            on.VisualType = VisualMode.Histogram;
            on.Color = Colors.Blue;
            DataSeries.Add(new ValueDataSeries("Squeeze Off Up") { VisualType = VisualMode.Histogram, Color = Colors.Green });
            DataSeries.Add(new ValueDataSeries("Squeeze On Down") { VisualType = VisualMode.Histogram, Color = Colors.Maroon });
            DataSeries.Add(new ValueDataSeries("Squeeze Off Down") { VisualType = VisualMode.Histogram });
            DataSeries.Add(new ValueDataSeries("Buy") { VisualType = VisualMode.UpArrow, Color = Colors.Green, ShowZeroValue = false });
            DataSeries.Add(new ValueDataSeries("Sell") { VisualType = VisualMode.DownArrow, ShowZeroValue = false });
            DataSeries.Add(new ValueDataSeries("Upper BB") { VisualType = VisualMode.Hide });
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            var candle = GetCandle(bar);
            // The previous close widens the range across a gap: high 10, low 8 and previous close
            // 11 give 11 - 8 = 3.
            _tr[bar] = bar == 0 ? candle.High - candle.Low : Math.Max(candle.High, GetCandle(bar - 1).Close) - Math.Min(candle.Low, GetCandle(bar - 1).Close);

            var bbMiddle = AverageClose(_bbPeriod, bar);
            var bbWidth = _bbMultFactor * StdDevClose(_bbPeriod, bar, bbMiddle);
            var kcMiddle = AverageClose(_kcPeriod, bar);
            var kcWidth = _kcMultFactor * _tr.CalcAverage(_kcPeriod, bar);
            // The comparisons are strict, so a band equal to a channel edge leaves the squeeze
            // off.
            var squeezeOn = bbMiddle - bbWidth > kcMiddle - kcWidth && bbMiddle + bbWidth < kcMiddle + kcWidth;
            _squeeze[bar] = squeezeOn ? 1 : 0;

            decimal highest = candle.High, lowest = candle.Low;

            // Highest and lowest start from this candle, so the loop covers only the KCPeriod - 1
            // earlier bars, giving a window of KCPeriod bars.
            for (var i = Math.Max(0, bar - _kcPeriod + 1); i < bar; i++)
            {
                highest = Math.Max(highest, GetCandle(i).High);
                lowest = Math.Min(lowest, GetCandle(i).Low);
            }

            // With high 12, low 8, kcMiddle 11 and close 11, this gives 11 - (10 + 11) / 2 = 0.5.
            // It must be stored before LinearRegression reads _dev[bar].
            _dev[bar] = candle.Close - ((highest + lowest) / 2 + kcMiddle) / 2;
            var momentum = LinearRegression(_dev, _kcPeriod, bar);

            // Momentum of exactly zero leaves all four histogram series at 0.
            DataSeries[0][bar] = squeezeOn && momentum > 0 ? momentum : 0m;
            DataSeries[1][bar] = !squeezeOn && momentum > 0 ? momentum : 0m;
            DataSeries[2][bar] = squeezeOn && momentum < 0 ? momentum : 0m;
            DataSeries[3][bar] = !squeezeOn && momentum < 0 ? momentum : 0m;

            // A release is the first bar with the squeeze off after a bar with it on. Bar 0 has no
            // previous flag to read.
            var released = bar > 0 && !squeezeOn && _squeeze[bar - 1] != 0;
            DataSeries[4][bar] = released && momentum > 0 ? candle.Low : 0m;
            DataSeries[5][bar] = released && momentum < 0 ? candle.High : 0m;
            DataSeries[6][bar] = bbMiddle + bbWidth;
        }

        private decimal AverageClose(int period, int bar)
        {
            var start = Math.Max(0, bar - period + 1);
            decimal sum = 0;

            for (var i = start; i <= bar; i++)
                sum += GetCandle(i).Close;

            return sum / (bar - start + 1);
        }

        private decimal StdDevClose(int period, int bar, decimal mean)
        {
            var start = Math.Max(0, bar - period + 1);
            decimal sum = 0;

            for (var i = start; i <= bar; i++)
                sum += (GetCandle(i).Close - mean) * (GetCandle(i).Close - mean);

            // This is the population deviation, dividing by the count rather than count - 1. The
            // square root goes through double because decimal has none.
            return (decimal)Math.Sqrt((double)(sum / (bar - start + 1)));
        }

        /// <summary>
        /// Least-squares line through the last period values (fewer at the start), read at the
        /// newest bar.
        /// </summary>
        private static decimal LinearRegression(IDataSeries series, int period, int bar)
        {
            var start = Math.Max(0, bar - period + 1);
            var n = bar - start + 1;

            // With a single value, n * sxx - sx * sx is 0, so the value itself is returned rather
            // than dividing by zero.
            if (n == 1)
                return (decimal)series[bar];

            decimal sx = 0, sy = 0, sxy = 0, sxx = 0;

            for (var x = 0; x < n; x++)
            {
                var y = (decimal)series[start + x];
                sx += x;
                sy += y;
                sxy += x * y;
                sxx += x * x;
            }

            // With values 1, 2, 3: sx = 3, sy = 6, sxy = 8, sxx = 5, so slope = 6 / 6 = 1,
            // intercept = 1, and the line reads 3 at x = 2.
            var slope = (n * sxy - sx * sy) / (n * sxx - sx * sx);
            var intercept = (sy - slope * sx) / n;
            return intercept + slope * (n - 1);
        }
    }
}
