using System.ComponentModel;
using System.Windows.Media;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Williams fractals: a bar whose high is above the highs of the two bars on each side is an
    /// up fractal, one whose low is below theirs a down fractal. A fractal is known two bars
    /// later; series 0 then holds the high and series 1 the low at the fractal bar, otherwise 0.
    /// </summary>
    [DisplayName("Fractals")]
    public class Fractals : Indicator
    {
        public Fractals() : base(true)
        {
            var up = (ValueDataSeries)DataSeries[0];
            up.Name = "Up Fractal";
            up.VisualType = VisualMode.DownArrow;
            up.Color = Colors.Green;
            up.ShowZeroValue = false;
            DataSeries.Add(new ValueDataSeries("Down Fractal") { VisualType = VisualMode.UpArrow, ShowZeroValue = false });
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            if (bar < 4)
                return;

            var mid = GetCandle(bar - 2);
            var isUp = true;
            var isDown = true;

            for (var i = bar - 4; i <= bar; i++)
            {
                if (i == bar - 2)
                    continue;

                var candle = GetCandle(i);
                isUp &= candle.High < mid.High;
                isDown &= candle.Low > mid.Low;
            }

            DataSeries[0][bar - 2] = isUp ? mid.High : 0m;
            DataSeries[1][bar - 2] = isDown ? mid.Low : 0m;
        }
    }
}
