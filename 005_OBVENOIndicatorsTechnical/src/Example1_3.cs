/*
 * Counts rising and falling candles over indexes 0 through CurrentBar - 1 during initialization
 * and logs both totals; the per-bar calculation is empty.
 */
namespace OBVENO.Indicators.Technical
{
    using Utils.Common.Logging;

    public class Example1_3 : Indicator
    {
        protected override void OnCalculate(int bar, decimal value)
        {
        }

        protected override void OnInitialize()
        {
            int upBars = 0;
            int downBars = 0;

            for (var i = 0; i < this.CurrentBar; i++)
            {
                IndicatorCandle bar = this.GetCandle(i);

                // A close equal to the open counts as a down bar, so the two totals always sum to
                // CurrentBar, or to zero when CurrentBar is not positive.
                if (bar.Close > bar.Open)
                    upBars++;
                else
                    downBars++;
            }

            this.LogInfo($"Quantity of Upbars {upBars}");
            this.LogInfo($"Quantity of Downbars {downBars}");
        }
    }
}
