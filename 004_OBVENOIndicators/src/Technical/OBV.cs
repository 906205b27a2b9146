/*
 * Keeps a running volume total in its own panel: starting from 0, each bar adds its volume when
 * the close rises, subtracts it when the close falls, and carries the prior value when the close
 * is unchanged.
 */
using System.ComponentModel;

namespace OBVENO.Indicators.Technical
{
    /// <summary>
    /// OBV indicator.
    /// A non-oscillator indicator starting at 0.
    /// Self-defined constants for formula calculation:
    /// UP: 1; DOWN: -1; NO CHANGE: 0; start: 0
    /// </summary>
    [DisplayName("OBV")]
    public class OBV : Indicator
    {
        public OBV() : base(false)
        {
            Panel = IndicatorDataProvider.NewPanel;
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            //set default start value = 0.
            if (bar == 0)
            {
                this[bar] = 0;
                return;
            }

            decimal currentClose, previousClose, currentVol;

            currentClose = GetCandle(bar).Close;
            previousClose = GetCandle(bar - 1).Close;
            currentVol = GetCandle(bar).Volume;

            if (currentClose > previousClose)
            {
                // For example, a previous value of 500 and a higher close with volume 120 gives
                // 620, while a lower close would give 380.
                this[bar] = this[bar - 1] + currentVol;
                return;
            }

            if (currentClose < previousClose)
            {
                this[bar] = this[bar - 1] - currentVol;
                return;
            }

            // Only equal closes reach here, so the total carries forward unchanged.
            if (currentClose == previousClose)
            {
                this[bar] = this[bar - 1];
                return;
            }
        }
    }
}
