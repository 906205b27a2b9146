/*
 * Draws pivot-based support and resistance lines with an EMA filter, then replays the loaded
 * history as a fixed-stop, fixed-target backtest and logs the results. OnCalculate fills the Upper
 * and Bottom lines bar by bar from a window of leftbars + rightbars + 1 candles. On the last bar
 * it resets the running totals and walks the stored lines again to find breakout entries. Each
 * entry is traced forward until its stop or target is reached, and the outcome is added to the
 * long or short total. Every property setter calls RecalculateValues, so any parameter change
 * reruns both the lines and the backtest.
 */
namespace OBVENO.Indicators.Technical
{
    using Utils.Common.Logging;

    using System;

    public class Example2_14RevPivotPlus : Indicator
    {

        #region Fields

        private readonly Highest highline = new Highest();

        private readonly Lowest lowline = new Lowest();

        private readonly EMA average = new EMA();

        /// <summary>
        /// Number of older candles that must lie to the left of a pivot. Together with rightbars it
        /// sets the scan window to leftbars + rightbars + 1 candles, which is 10 with the defaults.
        /// </summary>
        private int leftbars = 6;

        /// <summary>
        /// Candles after the pivot. A pivot is only confirmed this many bars after its own bar, so
        /// the lines lag price by rightbars bars.
        /// </summary>
        private int rightbars = 3;

        /// <summary>
        /// Offset in ticks added above a pivot high and subtracted below a pivot low. A value of 0
        /// places the lines on the extremes themselves.
        /// </summary>
        private decimal calibre = 0;

        /// <summary>
        /// EMA length. It is copied into average both in the constructor and in the Period setter.
        /// </summary>
        private int period = 35;

        /// <summary>
        /// Stop distance in ticks. It is multiplied by InstrumentInfo.TickSize at each check to get
        /// a price distance.
        /// </summary>
        private decimal stoploss = 20;

        /// <summary>
        /// Target distance in ticks, converted to price the same way as the stop.
        /// </summary>
        private decimal takeprofit = 30;

        // Backtest variants

        private decimal kupleno = 0;

        /// <summary>
        /// Entry price of the short being traced; kupleno plays the same role for longs. Each is
        /// read only inside the forward scan that follows its assignment.
        /// </summary>
        private decimal prodano = 0;

        /// <summary>
        /// Running totals and trade counts. They are reset at the start of each backtest replay,
        /// so each full recalculation starts from zero.
        /// </summary>
        private decimal result1 = 0;

        /// <summary>
        /// Sum of short outcomes in price units, kept alongside result1 for the longs.
        /// </summary>
        private decimal result2 = 0;

        private int longs = 0;

        private int shorts = 0;

        // Position State

        private int position = 0;

        #endregion

        #region Properties

        public int Leftbars
        {
            get => leftbars;
            set
            {
                leftbars = value;
                RecalculateValues();
            }
        }

        public int Rightbars
        {
            get => rightbars;
            set
            {
                rightbars = value;
                RecalculateValues();
            }
        }

        public decimal Calibre
        {
            get => calibre;
            set
            {
                calibre = value;
                RecalculateValues();
            }
        }

        public int Period
        {
            get => period;
            set
            {
                period = value;
                average.Period = value;
                RecalculateValues();
            }
        }

        public decimal Stoploss
        {
            get => stoploss;
            set
            {
                stoploss = value;
                RecalculateValues();
            }
        }


        public decimal Takeprofit
        {
            get => takeprofit;
            set
            {
                takeprofit = value;
                RecalculateValues();
            }
        }
        #endregion

        #region Constructor

        public Example2_14RevPivotPlus()
            : base(false)
        {
            Add(highline);
            Add(lowline);
            Add(average);

            // Period is applied here and again whenever the Period property changes.
            average.Period = period;
            ((ValueDataSeries)DataSeries[0]).Name = "Upper Line";
            DataSeries.Add(new ValueDataSeries("Bottom Line"));
            DataSeries.Add(new ValueDataSeries("EMA 100"));

            DataSeries.Add(new ValueDataSeries("Buy"));

            DataSeries.Add(new ValueDataSeries("Sell"));

            DataSeries.Add(new ValueDataSeries("Stop"));
        }
        #endregion

        protected override void OnCalculate(int bar, decimal value)
        {
            // All three helper values are read on every bar, but the Highest and Lowest values are
            // only drawn on the warm-up bars below.
            var currenthigh = highline[bar];
            var currentlow = lowline[bar];
            var currentaverage = average[bar];

            // Warm-up: until the full window fits, the lines are seeded from the Highest and
            // Lowest indicators, so the carry-forward below always finds a previous value.
            if (!(bar > leftbars + rightbars))
            {
                DataSeries[0][bar] = currenthigh;
                DataSeries[1][bar] = currentlow;
                DataSeries[2][bar] = currentaverage;
            }


            if (bar > leftbars + rightbars & bar <= CurrentBar - 1)
            {
                DataSeries[2][bar] = currentaverage;

                // maxindex starts at 0, and 0 can never equal bar - rightbars here because bar >
                // leftbars + rightbars. A window with no high above the current close therefore
                // carries the old level forward.
                var maxindex = 0;
                var maxvalue = GetCandle(bar).Close;
                // Scans from bar back to bar - leftbars - rightbars, newest first. With leftbars 6
                // and rightbars 3 at bar 50, candles 50 down to 41 are checked and the pivot must
                // sit at 47. The strict > keeps the newest of several equal highs.
                for (int i = bar; i > bar - (rightbars + leftbars + 1); i--)
                {
                    if (GetCandle(i).High > maxvalue)
                    {
                        maxindex = i;
                        maxvalue = GetCandle(i).High;
                    }
                }
                // A new resistance level is set only when the window's highest high is exactly
                // rightbars bars back, with newer candles strictly below it and older ones not
                // above it. The level is that high plus calibre ticks, e.g. 101.50 + 2 × 0.25 =
                // 102.00; otherwise the previous level is kept.
                if (maxindex == bar - rightbars)
                    DataSeries[0][bar] = GetCandle(bar - rightbars).High + calibre * InstrumentInfo.TickSize;
                else
                    DataSeries[0][bar] = DataSeries[0][bar - 1];


                // Mirror of the high search for support: it looks for the lowest low below the
                // current close, requires the pivot at bar - rightbars, and lowers the level by
                // calibre ticks.
                var minindex = 0;
                var minvalue = GetCandle(bar).Close;
                for (int i = bar; i > bar - (rightbars + leftbars + 1); i--)
                {
                    if (GetCandle(i).Low < minvalue)
                    {
                        minindex = i;
                        minvalue = GetCandle(i).Low;
                    }
                }
                if (minindex == bar - rightbars)
                    DataSeries[1][bar] = GetCandle(bar - rightbars).Low - calibre * InstrumentInfo.TickSize;
                else
                    DataSeries[1][bar] = DataSeries[1][bar - 1];
            }

            // Backtest

            if (bar == this.CurrentBar - 1)
            {
                // This block runs when the last bar is calculated, after every line value exists.
                // lastbuy and lastsell remember the last traded level, so a level that stays flat
                // for many bars opens only one trade.
                position = 0;
                result1 = 0;
                result2 = 0;
                longs = 0;
                shorts = 0;
                decimal lastbuy;
                lastbuy = 0;
                decimal lastsell;
                lastsell = 0;

                // Starts 5 bars past the warm-up so that i - 1 is always a pivot-computed bar. It
                // stops before CurrentBar - 2 so the forward scan has at least one bar. The loop
                // does not jump to a trade's exit, so simulated trades can overlap.
                for (int i = 5 + leftbars + rightbars; i < this.CurrentBar - 2; i++)
                {
                    var aup = Convert.ToDecimal(DataSeries[0][i]);
                    var adn = Convert.ToDecimal(DataSeries[1][i]);

                    // Long breakout: the previous high was below the resistance and this bar's
                    // high reaches it, the close is above the EMA, and the level differs from the
                    // last one bought.
                    if ((
                        (GetCandle(i - 1).High < aup)
                        &&
                        (GetCandle(i).High >= aup)
                        &&
                        (position != 1)
                        &&
                        (GetCandle(i).Close > average[i])
                        &&
                        (aup != lastbuy)
                        ))
                    {
                        // The entry price is the resistance level itself, not the candle's close,
                        // and the Buy series marks it on bar i.
                        longs++;
                        DataSeries[3][i] = aup;
                        kupleno = aup;
                        lastbuy = aup;

                        LoggerHelper.LogInfo(this, $"{GetCandle(i).Time} Buy Signal {longs}");

                        // Scans forward from the next bar until the stop or target is hit, or the
                        // data runs out. The stop is checked first, so a bar that hits both levels
                        // records only the loss.
                        int j = i + 1;
                        bool iserror = false;
                        while (iserror == false)
                        {
                            // Reaching CurrentBar - 1 ends the scan, but the stop and target are
                            // still tested on that bar before the loop exits.
                            if (j >= this.CurrentBar - 1)
                            {
                                iserror = true;
                                LoggerHelper.LogInfo(this, $"{GetCandle(j).Time} Ответ не найден");
                            }

                            // Long stop is entry minus stoploss ticks. With entry 100, stoploss 20
                            // and tick 0.25 the stop is 95 and the target 107.5, and a stop-out
                            // subtracts 5 from result1.
                            if (GetCandle(j).Low <= kupleno - stoploss * InstrumentInfo.TickSize)
                            {
                                decimal aa = stoploss * InstrumentInfo.TickSize;
                                LoggerHelper.LogInfo(this, $"{GetCandle(j).Time} Убыток. {-1 * aa}");
                                DataSeries[5][j] = kupleno - stoploss * InstrumentInfo.TickSize;
                                this.result1 = result1 - aa;
                                iserror = true;
                            }

                            else if (GetCandle(j).High >= kupleno + takeprofit * InstrumentInfo.TickSize)
                            {
                                decimal aa = takeprofit * InstrumentInfo.TickSize;
                                LoggerHelper.LogInfo(this, $"{GetCandle(j).Time} Профит. {aa}");
                                DataSeries[5][j] = kupleno + takeprofit * InstrumentInfo.TickSize;
                                this.result1 = result1 + aa;
                                iserror = true;
                            }

                            j++;
                        }
                    }
                    // Short breakdown mirrors the long: the low reaches the support from a bar
                    // whose low was above it, the close is below the EMA, and the level differs
                    // from the last one sold.
                    if (
                        (GetCandle(i).Low <= adn)
                        &&
                        (GetCandle(i - 1).Low > adn)
                        &&
                        (position != 2)
                        &&
                        (GetCandle(i).Close < average[i])
                        &&
                        (adn != lastsell)
                        )
                    {
                        shorts++;
                        DataSeries[4][i] = adn;
                        prodano = adn;
                        lastsell = adn;
                        LoggerHelper.LogInfo(this, $"{GetCandle(i).Time} Sell Signal {shorts}");

                        // Forward scan for the short. The stop sits above the entry and the target
                        // below, the stop is checked first, and the same end-of-data rule applies
                        // as for the long.
                        int j = i + 1;

                        bool iserror = false;
                        while (iserror == false)
                        {
                            if (j >= this.CurrentBar - 1)
                            {
                                iserror = true;
                                LoggerHelper.LogInfo(this, $"{GetCandle(j).Time} Ответ не найден");
                            }

                            // Short stop triggers on a high at or above prodano + stoploss ticks.
                            // For example, with entry 100, stoploss 20 and tick 0.25, a high of
                            // 105 books -5 into result2.
                            if (GetCandle(j).High >= prodano + stoploss * InstrumentInfo.TickSize)
                            {
                                decimal aa = stoploss * InstrumentInfo.TickSize;
                                LoggerHelper.LogInfo(this, $"{GetCandle(j).Time} Убыток. {-1 * aa}");
                                DataSeries[5][j] = prodano + stoploss * InstrumentInfo.TickSize;
                                this.result2 = result2 - aa;
                                iserror = true;
                            }

                            else if (GetCandle(j).Low <= prodano - takeprofit * InstrumentInfo.TickSize)
                            {
                                decimal aa = takeprofit * InstrumentInfo.TickSize;
                                LoggerHelper.LogInfo(this, $"{GetCandle(j).Time} Профит. {aa}");
                                DataSeries[5][j] = prodano - takeprofit * InstrumentInfo.TickSize;
                                this.result2 = result2 + aa;
                                iserror = true;
                            }

                            j++;
                        }
                    }
                }
                // If longs, shorts or their sum is zero, the per-trade value is logged as zero;
                // any other exception is rethrown by the catch.
                try
                {
                    LoggerHelper.LogInfo(this, $"Итого по лонгу: {result1} / {longs}, на 1 лонг {(longs == 0 ? 0 : Math.Round(result1 / longs, 5))}");
                    LoggerHelper.LogInfo(this, $"Итого по шорту: {result2} / {shorts}, на 1 шорт {(shorts == 0 ? 0 : Math.Round(result2 / shorts, 5))}");
                    LoggerHelper.LogInfo(this, $"Итого NET: {result1 + result2} / {(longs + shorts)} на 1 сделку {(longs + shorts == 0 ? 0 : Math.Round((result1 + result2) / (longs + shorts), 5))}");
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
    }
}
