/*
 * Draws two lines offset above and below a KAMA value by a fixed amount. On the last bar it sweeps
 * a range of extra distances and, for each, logs the result of a reversal strategy. That strategy
 * buys when the low reaches the widened lower line and sells when the high reaches the widened
 * upper line. The _cent value is both the line offset and the sweep step, and mTrend alternates
 * the signals so a side cannot repeat until the other side fires.
 */
namespace OBVENO.Indicators.Technical
{
    using System;

    using Utils.Common.Logging;

    public class Example2_23Paralines : Indicator
    {
        /// <summary>
        /// Offset of both lines from KAMA and the step of the distance sweep; setting it triggers a
        /// recalculation.
        /// </summary>
        public decimal _cent
        {
            get
            {
                return this.cent;
            }
            set
            {
                this.cent = value;
                this.RecalculateValues();
            }
        }

        /// <summary>
        /// KAMA source, registered in the constructor and indexed by bar below.
        /// </summary>
        private readonly KAMA indicator1 = new KAMA();

        private decimal cent = 100.0m;

        public Example2_23Paralines()
                                : base(false)
        {
            this.Add(this.indicator1);
            // Adds the series used as DataSeries[1] for the lower line; DataSeries[0], written
            // below as the upper line, is not created here.
            this.DataSeries.Add(new ValueDataSeries("Values"));
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            // KAMA rounded to five decimals, plus or minus cent. For example, 1.234567 with cent
            // 0.01 gives 1.24457 and 1.22457.
            var ul = Math.Round(this.indicator1[bar], 5) + this.cent; // KAMA upper line
            var dl = Math.Round(this.indicator1[bar], 5) - this.cent; // KAMA lower line

            this.DataSeries[0][bar] = ul;
            this.DataSeries[1][bar] = dl;

            if (bar == this.CurrentBar - 1)
            {
                LoggerHelper.LogInfo(this, $"{this.GetCandle(this.CurrentBar - 1).Time}");

                // Tests distances of cent, 2·cent and so on up to 19·cent; with cent 100 that is
                // 100 to 1900 in 19 steps. Every counter and price resets for each distance.
                for (var circle = this.cent; circle < 20 * this.cent; circle += this.cent)
                {
                    var mTrend = 0;
                    var shownLongs = 0;
                    var shownShorts = 0;
                    decimal mPrice = 0;
                    decimal sPrice = 0;
                    decimal shownProfitLongs = 0;
                    decimal shownProfitShorts = 0;
                    // Starts at 2 and ends two bars early; each check also reads bar i - 1.
                    for (var i = 2; i < this.CurrentBar - 2; i++)
                    {
                        // Long rule: the widened lower line was below the previous low and the
                        // current low reaches it. The fill is at the line's price, and the rule is
                        // skipped while already long.
                        if (mTrend != 1) // PrevTrnd=1 
                            if (Convert.ToDecimal(this.DataSeries[1][i - 1]) - circle < this.GetCandle(i - 1).Low) //dl[1] - circle < low[1]
                            {
                                if (Convert.ToDecimal(this.DataSeries[1][i]) - circle >= this.GetCandle(i).Low) //Longs
                                {
                                    shownLongs++;
                                    mPrice = Convert.ToDecimal(this.DataSeries[1][i]) - circle;
                                    mTrend = 1;
                                    // Closes a short at the long entry price; sPrice stays 0 until
                                    // the first short, so no profit is booked before then.
                                    if (sPrice != 0)
                                    {
                                        shownProfitShorts = shownProfitShorts + sPrice - mPrice;
                                    }
                                }
                            }

                        //Shorts 
                        if (mTrend != -1) // PrevTrnd=-1 
                            if (Convert.ToDecimal(this.DataSeries[0][i - 1]) + circle > this.GetCandle(i - 1).High) //ul[1] + circle > high[1]
                            {
                                // Short rule mirrors the long rule against the widened upper line
                                // and the high, and is skipped while already short.
                                if (Convert.ToDecimal(this.DataSeries[0][i]) + circle <= this.GetCandle(i).High) //Shorts
                                {
                                    shownShorts++;
                                    sPrice = Convert.ToDecimal(this.DataSeries[0][i]) + circle;
                                    mTrend = -1;
                                    // Long profit is the short entry price minus the last long
                                    // entry price, e.g. 1.3000 - 1.2900 = 0.0100.
                                    if (mPrice != 0)
                                    {
                                        shownProfitLongs = shownProfitLongs + sPrice - mPrice;
                                    }
                                }
                            }
                    }

                    try
                    {
                        // Tab-separated row: distance, long profit, short profit, long count,
                        // short count and combined profit. The catch rethrows unchanged.
                        LoggerHelper.LogInfo(this,
                            $"{circle} \t{shownProfitLongs} \t{shownProfitShorts} \t{shownLongs} \t{shownShorts} \t{shownProfitLongs+shownProfitShorts}");
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
