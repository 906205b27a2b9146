using System.ComponentModel;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// Exponential moving average of the source values. It is not candle-based, so values can be
    /// pushed into it with Calculate(bar, value). The first bar takes its own value; each later
    /// bar moves toward the new value by 2 / (Period + 1).
    /// </summary>
    [DisplayName("EMA")]
    public class EMA : Indicator
    {
        private int _period = 10;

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

        public EMA() : base(false)
        {
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            if (bar == 0)
            {
                this[bar] = value;
                return;
            }

            // With Period 3 the factor is 0.5: previous 10 and value 12 give 11.
            var k = 2m / (_period + 1);
            this[bar] = value * k + (1 - k) * this[bar - 1];
        }
    }
}
