/*
 * Feeds a child VPF indicator's two output lines into a stop-and-reverse replay and logs each
 * bar's line values; on the last bar it logs trade counts and profits. A crossing of the first
 * line above the second opens a long at the next bar's open and closes any short. The opposite
 * crossing does the reverse. The entry prices are carried from one crossing to the next, so each
 * crossing both ends the prior position and starts a new one.
 */
namespace OBVENO.Indicators.Technical
{
    using System;

    using Utils.Common.Logging;

    public class Example2_20VPF : Indicator
    {
        /// <summary>
        /// Child indicator whose DataSeries[0] and DataSeries[1] are read as the buy and sell
        /// lines; it is registered with Add in the constructor.
        /// </summary>
        private readonly VPF _indi1 = new VPF();

        private int Period = 14;

        public int _period
        {
            get => this.Period;
            set
            {
                this.Period = value;
                this.RecalculateValues();
            }
        }

        /// <summary>
        /// Registers the child, then sets its parameters: a 20-bar period, Predict 3 and a band
        /// width of 0.25.
        /// </summary>
        public Example2_20VPF()
                                : base(false)
        {
            this.Add(this._indi1);
            this._indi1.Period = 20;
            this._indi1.Predict = 3;
            this._indi1.BandsWidth = 0.25m;
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            // The casts expect the child's first two series to be ValueDataSeries; indexing them
            // by bar yields the line values.
            var lineBuy = (ValueDataSeries) this._indi1.DataSeries[0];
            var lineSell = (ValueDataSeries) this._indi1.DataSeries[1];
            LoggerHelper.LogInfo(this,
                $"{this.GetCandle(bar).Time} 0={lineBuy[bar]} 1={lineSell[bar]} ");

            // The replay runs once, when the last bar is calculated. Any exception inside it is
            // caught and logged as Error.
            if (bar == this.CurrentBar - 1)
                try
                {
                    var shownShorts = 0;
                    var shownLongs = 0;
                    decimal openPrice = 0;
                    decimal closePrice = 0;
                    decimal shownProfitLongs = 0;
                    decimal shownProfitShorts = 0;
                    // Stops before the last bar because each trade fills at the open of bar i + 1.
                    for (var i = 0; i < this.CurrentBar - 1; i++)
                    {
                        // Long rule: the buy line went from below the sell line at bar i - 1 to
                        // above it at bar i.
                        if ((lineBuy[i] > lineSell[i]) & (lineBuy[i - 1] < lineSell[i - 1]))
                        {
                            shownLongs++;
                            openPrice = this.GetCandle(i + 1).Open;
                            // A short is closed only once both prices are non-zero, so the first
                            // crossing books no profit. Short profit is the short price minus the
                            // buy price; for example, shorting at 105 and buying at 100 adds 5.
                            if ((closePrice != 0) && (openPrice != 0))
                            {
                                shownProfitShorts = shownProfitShorts + closePrice - openPrice;
                                LoggerHelper.LogInfo(this,
                                    $"Close short {closePrice - openPrice} Profit shorts = {shownProfitShorts}");
                            }

                            LoggerHelper.LogInfo(this,
                                $"{this.GetCandle(i + 1).Time} Open long {this.GetCandle(i + 1).Open} ");
                        }

                        // The short rule mirrors the long rule. It sets the exit price for the
                        // open long, whose profit is the exit price minus the long entry price.
                        if ((lineBuy[i] < lineSell[i]) & (lineBuy[i - 1] > lineSell[i - 1]))
                        {
                            shownShorts++;
                            closePrice = this.GetCandle(i + 1).Open;
                            if ((closePrice != 0) && (openPrice != 0))
                            {
                                shownProfitLongs = shownProfitLongs + closePrice - openPrice;
                                LoggerHelper.LogInfo(this,
                                    $"Close long {closePrice - openPrice} Profit longs = {shownProfitLongs}");
                            }

                            LoggerHelper.LogInfo(this,
                                $"{this.GetCandle(i + 1).Time} Open short {this.GetCandle(i + 1).Open}");
                        }
                    }

                    LoggerHelper.LogInfo(this, $"Longs={shownLongs} Profit Longs={Math.Round(shownProfitLongs, 5)}");

                    LoggerHelper.LogInfo(this,
                        $"Shorts={shownShorts} Profit Shorts={Math.Round(shownProfitShorts, 5)}");

                    // Per-trade value divides the combined profit by the number of crossings of
                    // both kinds.
                    LoggerHelper.LogInfo(this,
                        $"Per Trade = {(shownProfitLongs + shownProfitShorts) / (shownLongs + shownShorts)}");
                }
                catch (Exception)
                {
                    LoggerHelper.LogInfo(this, "Error");
                }
        }
    }
}
