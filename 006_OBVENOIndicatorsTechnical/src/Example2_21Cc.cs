/*
 * Backtests zero crossings of a Coppock curve with a 10-bar period as a stop-and-reverse strategy,
 * on the last bar only, and logs each trade and the totals. An upward cross through zero closes
 * any short and opens a long at the next bar's open. A downward cross closes the long and opens a
 * short. The last entry prices persist in openPrice and closePrice across the loop, so each profit
 * pairs a crossing with the previous opposite one.
 */
namespace OBVENO.Indicators.Technical
{
    using System;

    using Utils.Common.Logging;

    public class Example2_21Cc : Indicator
    {
        /// <summary>
        /// Child indicator registered with Add in the constructor; its first data series is read as
        /// the curve.
        /// </summary>
        private readonly CoppockCurve _indi1 = new CoppockCurve();

        public Example2_21Cc()
                                : base(false)
        {
            this.Add(this._indi1);
            this._indi1.Period = 10;
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            var lineCc = (ValueDataSeries) this._indi1.DataSeries[0];

            // The backtest runs only when the last bar is calculated, and any exception inside it
            // is logged as Error.
            if (bar == this.CurrentBar - 1)
                try
                {
                    var shownShorts = 0;
                    var shownLongs = 0;
                    decimal openPrice = 0;
                    decimal closePrice = 0;
                    decimal shownProfitLongs = 0;
                    decimal shownProfitShorts = 0;
                    for (var i = 0; i < this.CurrentBar - 1; i++)
                    {
                        // Long rule: the previous value is below zero and the current one is at or
                        // above it. Because of >=, landing exactly on zero counts; for example,
                        // -0.4 followed by 0 triggers.
                        if ((lineCc[i - 1] < 0) & (lineCc[i] >= 0))
                        {
                            shownLongs++;
                            openPrice = this.GetCandle(i + 1).Open;
                            // Profit is booked only when both prices are non-zero, which skips the
                            // first signal. Short profit is the short price minus the long price
                            // that covers it.
                            if ((closePrice != 0) && (openPrice != 0))
                            {
                                shownProfitShorts = shownProfitShorts + closePrice - openPrice;
                                LoggerHelper.LogInfo(this,
                                    $"Close short {closePrice - openPrice} Profit shorts = {shownProfitShorts}");
                            }

                            LoggerHelper.LogInfo(this,
                                $"{this.GetCandle(i + 1).Time} Open long {this.GetCandle(i + 1).Open} ");
                        }

                        // The short rule mirrors the long rule: from above zero to zero or below,
                        // e.g. 0.3 followed by -0.1.
                        if ((lineCc[i - 1] > 0) & (lineCc[i] <= 0))
                        {
                            shownShorts++;
                            // Exit and entry prices come from the open of bar i + 1, the first
                            // price after the bar that shows the cross.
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

                    // Average result per trade, over crossings of both kinds.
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
