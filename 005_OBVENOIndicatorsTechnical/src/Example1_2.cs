/*
 * Looks at one candle during initialization and logs whether it closed above its open; the per-bar
 * calculation does nothing.
 */
namespace OBVENO.Indicators.Technical
{
    using Utils.Common.Logging;

    public class Example1_2 : Indicator
    {
        protected override void OnCalculate(int bar, decimal value)
        {
        }

        protected override void OnInitialize()
        {
            // Get the previous candle
            IndicatorCandle lastBar = this.GetCandle(this.CurrentBar - 1);

            // A candle whose close equals its open falls to the else branch and is logged as
            // bearish.
            if (lastBar.Close > lastBar.Open)
            {
                this.LogInfo("Last bar is Bullish");
            }
            else
            {
                this.LogInfo("Last bar is Bearish");
            }
        }
    }
}
