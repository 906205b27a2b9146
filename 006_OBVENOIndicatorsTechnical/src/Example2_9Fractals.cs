/*
 * Builds buy-limit and sell-limit levels from a nested Fractals indicator's up and down series. On
 * the last bar OnCalculate walks the history forward. Each bar first copies all four output series
 * from the previous bar, so a level persists until replaced. When a fractal value appears three
 * bars back, the code looks back for the latest earlier fractals. It places a level at (up + down)
 * * otkat, but only if the structure and the bar's open allow it. Setting one limit clears the
 * other.
 */
using System;
using System.ComponentModel.DataAnnotations;

using OBVENO.Indicators.Attributes;
using OBVENO.Indicators.Filters;

using Utils.Common.Attributes;
using Utils.Common.Logging;

namespace OBVENO.Indicators.Technical
{
    public class Example2_9Fractals : Indicator
    {
        #region Fields
        /// <summary>
        /// Multiplier applied to the sum of an up and a down fractal. At 0.5 the level is their
        /// midpoint.
        /// </summary>
        private decimal otkat = 0.5m;
        public decimal Otkat
        {
            get => otkat;
            set
            {
                // Zero and negative values are ignored. Values above 1 are accepted and put the
                // level above the sum's midpoint.
                if (value <= 0m)
                    return;

                otkat = value;
                RecalculateValues();
            }
        }
        #endregion


        #region Nested indicators
        private readonly Fractals _indi1 = new Fractals();
        #endregion

        #region Constructor
        public Example2_9Fractals()
            : base(false)
        {
            // The nested indicator is added first. The base's first series is renamed and three
            // more are appended, giving series 0 to 3 used below.
            Add(_indi1);
            ((ValueDataSeries)DataSeries[0]).Name = "Buy-Limit";
            DataSeries.Add(new ValueDataSeries("Sell-Limit"));
            DataSeries.Add(new ValueDataSeries("Long-Position"));
            DataSeries.Add(new ValueDataSeries("Short-Position"));
        }

        #endregion

        #region Protected methods

        protected override void OnCalculate(int bar, decimal value)
        {

            var FractalsUp = (ValueDataSeries)_indi1.DataSeries[0];
            var FractalsDown = (ValueDataSeries)_indi1.DataSeries[1];


            // The history walk runs once, when the final bar is reached.
            if (bar == CurrentBar - 1)
            {
                decimal avgAsk = 0;
                decimal avgBid = 0;

                for (int i = 0; i < CurrentBar; i++)
                {
                    var candle = GetCandle(i);
                    avgAsk = avgAsk + candle.Ask;
                    avgBid = avgBid + candle.Bid;
                }

                avgAsk = avgAsk / CurrentBar;
                avgBid = avgBid / CurrentBar;

                // Declared outside the bar loop, so if a backward search finds nothing, the
                // previous bar's value is kept. Each starts at zero.
                var upFractal = new decimal();
                var prevUpFractal = new decimal();
                var downFractal = new decimal();
                var prevDownFractal = new decimal();

                #region U-FRACTAL


                #region Times and Open price EDIT from FIRST bar (3 in this case)

                try
                {
                    // Starting at 3 keeps the i - 3 lookups inside the series.
                    for (var i = 3; i < CurrentBar; i++)
                    {

                        // Copying the previous value first keeps each level on every bar until a
                        // later condition overwrites it.
                        DataSeries[0][i] = DataSeries[0][i - 1];
                        DataSeries[1][i] = DataSeries[1][i - 1];
                        DataSeries[2][i] = DataSeries[2][i - 1];
                        DataSeries[3][i] = DataSeries[3][i - 1];

                        this.LogInfo($"{GetCandle(i).Time} [0][i]={Convert.ToDecimal(DataSeries[0][i])} prevLow={GetCandle(i - 1).Low} ");




                        // Only a fractal exactly three bars back triggers the check.
                        if (Convert.ToDecimal(_indi1.DataSeries[0][i - 3]) != 0)
                        {
                            upFractal = Convert.ToDecimal(_indi1.DataSeries[0][i - 3]);

                            // Searches back from i - 4 down to index 1. Index 0 is never examined.
                            for (int k = i - 4; k > 0; k--)
                            {
                                if (Convert.ToDecimal(_indi1.DataSeries[0][k]) != 0)
                                {
                                    prevUpFractal = Convert.ToDecimal(_indi1.DataSeries[0][k]);
                                    break;
                                }
                            }

                            for (int k = i - 4; k > 0; k--)
                            {
                                if (Convert.ToDecimal(_indi1.DataSeries[1][k]) != 0)
                                {
                                    prevDownFractal = Convert.ToDecimal(_indi1.DataSeries[1][k]);
                                    break;
                                }
                            }


                            // Needs a known down fractal, an up fractal above the previous one,
                            // and an open above the level. Example: up 110 and down 100 at 0.5
                            // give 105, set only if the open exceeds 105.
                            if ((prevDownFractal > 0 & upFractal > prevUpFractal) && ((upFractal + prevDownFractal) * (otkat) < GetCandle(i).Open))
                            {
                                DataSeries[0][i] = (upFractal + prevDownFractal) * (otkat);
                                DataSeries[1][i] = Convert.ToDecimal(0);
                            }

                        }

                        // Here prevDownFractal holds the new down value and downFractal the
                        // earlier one; the names are the reverse of their use.
                        if (Convert.ToDecimal(_indi1.DataSeries[1][i - 3]) != 0)
                        {
                            prevDownFractal = Convert.ToDecimal(_indi1.DataSeries[1][i - 3]);
                            for (int k = i - 4; k > 0; k--)
                            {
                                if (Convert.ToDecimal(_indi1.DataSeries[1][k]) != 0)
                                {
                                    downFractal = Convert.ToDecimal(_indi1.DataSeries[1][k]);
                                    break;
                                }
                            }
                            for (int k = i - 4; k > 0; k--)
                            {
                                if (Convert.ToDecimal(_indi1.DataSeries[0][k]) != 0)
                                {
                                    upFractal = Convert.ToDecimal(_indi1.DataSeries[0][k]);
                                    break;
                                }
                            }

                            // Needs a known up fractal, a new down fractal below the earlier one,
                            // and an open below the level. Example: up 110 and new down 96 give
                            // 103, set only if the open is under 103.
                            if ((upFractal > 0 & prevDownFractal < downFractal) && ((upFractal + prevDownFractal) * (otkat) > GetCandle(i).Open))
                            {
                                DataSeries[1][i] = (upFractal + prevDownFractal) * (otkat);
                                DataSeries[0][i] = Convert.ToDecimal(0);
                            }

                        }
                    }


                }
                catch
                {
                    // A thrown exception stops the walk. Bars already processed keep the values
                    // they were given.
                    this.LogWarn("Error2");
                }
                #endregion
                #endregion
            }
        }
        #endregion
    }
}
