/*
 * Computes a simple moving average of the source series into the first data series. On the last
 * bar, it searches past candles for long signals and logs the price moves that followed each one.
 * A signal needs three things: the candle's Ask above the mean Ask raised by a percent, a close
 * above the previous close, and a falling average. Changing either public setting stores it and
 * triggers a recalculation, so the average and report are rebuilt.
 */
namespace OBVENO.Indicators.Technical
{
    using System;

    using Utils.Common.Logging;

    public class Example2_4 : Indicator
    {
        /// <summary>
        /// Percent by which the mean Ask is raised to form the Ask threshold. Each change
        /// recalculates, and the value is not range-checked.
        /// </summary>
        public int _percent
        {
            get
            {
                return this.percent;
            }
            set
            {
                this.percent = value;
                this.RecalculateValues();
            }
        }

        /// <summary>
        /// Averaging period. A value of zero or below returns early, keeping the current period and
        /// skipping the recalculation.
        /// </summary>
        public int Period
        {
            get => this._period;
            set
            {
                if (value <= 0)
                {
                    return;
                }

                this._period = value;
                this.RecalculateValues();
            }
        }

        /// <summary>
        /// Backing value for _percent; at 20, a candle's Ask must exceed 120% of the mean Ask.
        /// </summary>
        private int percent = 20;

        private int _period;

        /// <summary>
        /// Initial period of three, assigned through the property so a recalculation follows.
        /// </summary>
        public Example2_4()
                                : base(false)
        {
            this.Period = 3;
        }

        /// <summary>
        /// Writes the average for each bar it is called with. The statistics block runs only for
        /// bar CurrentBar - 1, after earlier averages exist.
        /// </summary>
        protected override void OnCalculate(int bar, decimal value)
        {
            // Calculate the average of prices
            this.DataSeries[0][bar] = this.SourceDataSeries.CalcAverage(this.Period, bar);

            if (bar == this.CurrentBar - 1)
            {
                decimal shiftAddAsk;

                // Get alarm level
                decimal shiftAddBid;

                {
                    shiftAddAsk = 0;
                    shiftAddBid = 0;
                    // Mean Ask and Bid over all bars so far. For example, four Asks totalling 400
                    // give 100, and with percent 20 the threshold is 120.
                    for (var j = 0; j < this.CurrentBar; j++)
                    {
                        var shiftcandle = this.GetCandle(j);
                        shiftAddAsk += shiftcandle.Ask;
                        shiftAddBid += shiftcandle.Bid;
                    }

                    shiftAddAsk = shiftAddAsk / this.CurrentBar;
                    shiftAddBid = shiftAddBid / this.CurrentBar;
                }

                // Search for signal
                var shown = 0;
                decimal shownProfitH1 =
                        0, shownProfitH2 = 0, shownProfitH3 = 0,
                        shownProfitHmin1 = 0, shownProfitHmin2 = 0, shownProfitHmin3 = 0
                                 ,
                        shownProfitHmax1 = 0, shownProfitHmax2 = 0, shownProfitHmax3 = 0;
                // Begins at 2 for a previous candle and average, and ends 23 bars short of the end
                // so the candle 20 bars ahead normally exists.
                for (var i = 2; i < this.CurrentBar - 23; i++)
                {
                    var candle = this.GetCandle(i);
                    var candlePrev = this.GetCandle(i - 1);

                    // The threshold uses only the mean Ask and the percent, so it is identical for
                    // every i.
                    var ask = shiftAddAsk * (100 + this.percent) / 100;
                    decimal bid = 0;
                    bid = shiftAddBid * (100 + this.percent) / 100;

                    var candleSMA = Convert.ToDecimal(this.DataSeries[0][i]);
                    var candleSMAPrev = Convert.ToDecimal(this.DataSeries[0][i - 1]);

                    // Combines the three tests with &: Ask over the threshold, a rising close, and
                    // an average lower than on the previous bar.
                    if ((candle.Ask > ask) & (candle.Close > candlePrev.Close) & (candleSMA < candleSMAPrev))
                    {
                        shown++;
                        LoggerHelper.LogInfo(this, $"{candle.Time}");
                        // If a later candle cannot be fetched, the warning is logged and shown
                        // keeps the signal. No sum is touched because the fetches come first, so
                        // the averages are diluted.
                        try
                        {
                            var candle1 = this.GetCandle(i + 1); //high low close +1
                            var candle10 = this.GetCandle(i + 10); //high low close +10
                            var candle20 = this.GetCandle(i + 20); //high low close +20

                            // One bar ahead: the high over the entry close, the close change, and
                            // the entry close over the low. For example, close 200 followed by
                            // high 204, low 197 and close 202 adds 4, 2 and 3.
                            shownProfitH1 = shownProfitH1 + (candle1.High - candle.Close);
                            shownProfitH3 = shownProfitH3 + (candle1.Close - candle.Close);
                            shownProfitH2 = shownProfitH2 + (candle.Close - candle1.Low);

                            // Ten bars ahead: extremes from the candles 1 and 10 bars ahead only,
                            // and the close 10 bars ahead.
                            shownProfitHmax1 = shownProfitHmax1 + (Math.Max(candle1.High, candle10.High) -
                                candle.Close);
                            shownProfitHmax3 = shownProfitHmax3 + (candle10.Close - candle.Close);
                            shownProfitHmax2 = shownProfitHmax2 + (candle.Close - Math.Min(candle10.Low, candle1.Low));

                            // Twenty bars ahead: extremes also include the candle 20 bars ahead,
                            // and the close is taken from it.
                            shownProfitHmin1 = shownProfitHmin1 + (Math.Max(Math.Max(candle1.High, candle10.High),
                                candle20.High) - candle.Close);
                            shownProfitHmin3 = shownProfitHmin3 + (candle20.Close - candle.Close);
                            shownProfitHmin2 = shownProfitHmin2 + (candle.Close - Math.Min(
                                Math.Min(candle10.Low, candle1.Low), candle20.Low));
                        }
                        catch
                        {
                            LoggerHelper.LogWarn(this, "Error");
                        }
                    }
                }

                // A line is logged only if shown is non-zero and that group's adverse total is
                // non-zero, so the divisions are defined. PF is the favourable total over the
                // adverse total, e.g. 9 / 6 = 1.5; the averages divide each total by the signal
                // count.
                if ((shown != 0) & (shownProfitHmin2 != 0))
                    LoggerHelper.LogWarn(this,
                        "Longs Hold=20: PF=" + Math.Round(shownProfitHmin1 / shownProfitHmin2, 2) + " avg FH = " +
                        Math.Round(shownProfitHmin1 / shown, 4) + ". avg FC = " + Math.Round(shownProfitHmin3 / shown, 4) + ", avg FL = -" +
                        Math.Round(shownProfitHmin2 / shown, 4));

                if ((shown != 0) & (shownProfitHmax2 != 0))
                    LoggerHelper.LogWarn(this, "Longs Hold=10: PF=" + Math.Round(shownProfitHmax1 / shownProfitHmax2, 2) +
                        " avg FH = " + Math.Round(shownProfitHmax1 / shown, 4) + ". avg FC = " + Math.Round(shownProfitHmax3 / shown, 4) + ", avg FL = -" +
                        Math.Round(shownProfitHmax2 / shown, 4));

                if ((shown != 0) & (shownProfitH2 != 0))
                    LoggerHelper.LogWarn(this, "Longs Hold=1: PF=" + Math.Round(shownProfitH1 / shownProfitH2, 2) +
                        " avg FH = " + Math.Round(shownProfitH1 / shown, 4) + ". avg FC = " + Math.Round(shownProfitH3 / shown, 4) + ", avg FL = -" +
                        Math.Round(shownProfitH2 / shown, 4));

                // Final lines record the signal count, the mean Ask rounded to one decimal, the
                // period and percent, and the instrument, chart type and time frame for comparison
                // across runs.
                LoggerHelper.LogWarn(this, $"Buy Signals = {shown}, avgAsk = {Math.Round(shiftAddAsk, 1)}");
                LoggerHelper.LogWarn(this, $"2_4: candle.Close > candlePrev.Close Filter DOWN = {this.Period}, Percent = {this.percent}%.");
                LoggerHelper.LogWarn(this, this.Instrument + ", " + this.ChartType + ", " + this.TimeFrame);
            }
        }
    }
}
