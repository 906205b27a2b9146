/*
 * Backtests turning points of a Coppock curve with a 10-bar period, rather than zero crossings, as
 * a stop-and-reverse strategy evaluated on the last bar. A trough opens a long and closes any
 * short at the next bar's open; a peak does the reverse. The last long and short prices are kept
 * across the loop, so each profit pairs a turn with the previous opposite turn. Each trade and the
 * final totals are written to the log.
 */
namespace OBVENO.Indicators.Technical
{
    using System;

    using Utils.Common.Logging;

    public class Example2_22CoppockReversal : Indicator
    {
        /// <summary>
        /// Curve source, registered with Add; its first data series is read each time the report
        /// runs.
        /// </summary>
        private readonly CoppockCurve _indi1 = new CoppockCurve();

        public Example2_22CoppockReversal()
                                : base(false)
        {
            this.Add(this._indi1);
            this._indi1.Period = 10;
        }

        protected override void OnCalculate(int bar, decimal value)
        {
            var lineCc = (ValueDataSeries)this._indi1.DataSeries[0];

            // The whole backtest runs once, when the last bar is calculated, and any exception
            // inside it is logged as Error.
            if (bar == this.CurrentBar - 1)
                try
                {
                    var shownShorts = 0;
                    var shownLongs = 0;
                    decimal openPrice = 0;
                    decimal closePrice = 0;
                    decimal shownProfitLongs = 0;
                    decimal shownProfitShorts = 0;
                    // Starts at 3, so lineCc[i - 2] never reads below index 1.
                    for (var i = 3; i < this.CurrentBar - 1; i++)
                    {
                        // Trough: the curve fell into bar i - 1 and rose at bar i, e.g. 5, 3, 4.
                        // Equal neighbouring values never match, so flat stretches give no signal.
                        if ((lineCc[i - 2] > lineCc[i - 1]) & (lineCc[i - 1] < lineCc[i]))
                        {
                            shownLongs++;
                            // The fill uses the open of bar i + 1, the first price after the bar
                            // that confirms the turn.
                            openPrice = this.GetCandle(i + 1).Open;
                            // A short is closed only once both prices are non-zero; its profit is
                            // the short price minus this long price, e.g. 105 - 100 = 5.
                            if ((closePrice != 0) && (openPrice != 0))
                            {
                                shownProfitShorts = shownProfitShorts + closePrice - openPrice;
                                LoggerHelper.LogInfo(this,
                                    $"Close short {closePrice - openPrice} Profit shorts = {shownProfitShorts}");
                            }

                            LoggerHelper.LogInfo(this,
                                $"{this.GetCandle(i + 1).Time} Open long {this.GetCandle(i + 1).Open} ");
                        }

                        // Peak: the curve rose into bar i - 1 and fell at bar i, e.g. 3, 5, 4.
                        if ((lineCc[i - 2] < lineCc[i - 1]) & (lineCc[i - 1] > lineCc[i]))
                        {
                            shownShorts++;
                            closePrice = this.GetCandle(i + 1).Open;
                            if ((closePrice != 0) && (openPrice != 0))
                            {
                                // Long profit is this short price minus the last long price.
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

                    // Per-trade value divides the combined profit by the total count of troughs
                    // and peaks.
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
