using System.ComponentModel;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Highest source value over the last bars (fewer at the start of the chart).
    /// </summary>
    [DisplayName("Highest")]
    public class Highest : Indicator
    {
        private const int _period = 10;

        public Highest() : base(false)
        {
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            this[bar] = SourceDataSeries.MAX(_period, bar);
        }
    }
}
