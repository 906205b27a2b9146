/*
 * Two logging hooks: one message is written at initialization, another on every calculate call,
 * ignoring bar and value.
 */
namespace OBVENO.Indicators.Technical
{
    using Utils.Common.Logging;

    public class Example1_1 : Indicator
    {
        protected override void OnInitialize()
        {
            this.LogInfo("Hello World 2");
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            this.LogInfo("Hello World 1");
        }
    }
}
