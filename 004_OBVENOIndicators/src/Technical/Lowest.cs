using System.ComponentModel;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Lowest source value over the last bars (fewer at the start of the chart).
    /// </summary>
    [DisplayName("Lowest")]
    public class Lowest : Indicator
    {
        private const int _period = 10;

        public Lowest() : base(false)
        {
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            this[bar] = SourceDataSeries.MIN(_period, bar);
        }
    }
}
