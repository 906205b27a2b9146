/*
 * Draws the same ATR bands as the grid version and runs a single fixed-stop, fixed-target backtest
 * on the last bar, logging each trade's result and a tab-separated summary. Bands are written for
 * each bar from High and Low, plus or minus ATR(5) and calibre ticks. The backtest enters when a
 * candle straddles the previous bar's band, traces the trade forward to its exit, and allows the
 * next entry only after that exit. StopLoss, TakeProfit and Calibre trigger a full recalculation
 * when set, so each change reruns the backtest.
 */
namespace OBVENO.Indicators.Technical
{
    using System;

    using Utils.Common.Logging;

    public class Example2_17VoltyCurves : Indicator
    {
        #region Fields

        private readonly Highest highline = new Highest();

        private readonly Lowest lowline = new Lowest();

        /// <summary>
        /// Five-period ATR that sets how far the bands sit from each candle's high and low.
        /// </summary>
        private readonly ATR average = new ATR();

        private decimal calibre = 0;

        /// <summary>
        /// Stop and target distances are in ticks and are multiplied by InstrumentInfo.TickSize at
        /// each check.
        /// </summary>
        private int stoploss = 5;

        private int takeprofit = 5;

        // Backtest variants

        private decimal kupleno = 0;

        private decimal prodano = 0;

        private decimal result1 = 0;

        private decimal result2 = 0;

        private int longs = 0;

        private int shorts = 0;

        // Position State

        private int position = 0;
        private int lastbuy = 0;
        private int lastsell = 0;
        /// <summary>
        /// Exit bar of the last trade. New entries need i &gt; closed, so trades never overlap.
        /// </summary>
        private int closed = 0;

        #endregion


        #region Properties

        public decimal Calibre
        {
            get => calibre;
            set
            {
                calibre = value;
                RecalculateValues();
            }
        }

        public int StopLoss
        {
            get => stoploss;
            set
            {
                stoploss = value;
                RecalculateValues();
            }
        }

        public int TakeProfit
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

        public Example2_17VoltyCurves()
            : base(false)
        {
            Add(highline);
            Add(lowline);
            Add(average);
            average.Period = 5;

            ((ValueDataSeries)DataSeries[0]).Name = "Upper Line";
            DataSeries.Add(new ValueDataSeries("Bottom Line"));

            DataSeries.Add(new ValueDataSeries("Kupleno"));

            DataSeries.Add(new ValueDataSeries("Prodano"));

            DataSeries.Add(new ValueDataSeries("Closed"));
        }
        #endregion

        protected override void OnCalculate(int bar, decimal value)
        {
            if (bar <= CurrentBar - 1)
            {
                // Example: High 50, ATR 0.4, calibre 1 and tick 0.1 give an upper band of 50.5.
                // The bottom band mirrors this below the low.
                DataSeries[0][bar] = GetCandle(bar).High + average[bar] + calibre * InstrumentInfo.TickSize;
                DataSeries[1][bar] = GetCandle(bar).Low - average[bar] - calibre * InstrumentInfo.TickSize;
            }

            if (bar == this.CurrentBar - 1)
            {
                // Backtest
                position = 0;
                // State is reset on every pass through the last bar, so each recalculation reports
                // only its own trades.
                shorts = 0;
                longs = 0;
                lastbuy = 0;
                lastsell = 0;
                closed = 0;
                kupleno = 0;
                prodano = 0;
                result1 = 0;
                result2 = 0;

                // Bands are read from i - 1, hence the start at 1. The current bar's band is built
                // from its own extremes.
                for (int i = 1; i < this.CurrentBar - 2; i++)
                {
                    var aup = Convert.ToDecimal(DataSeries[0][i - 1]);
                    var adn = Convert.ToDecimal(DataSeries[1][i - 1]);

                    // Entry needs the candle to strictly straddle the previous upper band, no long
                    // open, and the last trade closed. Since position becomes 1 here and 2 on a
                    // short, entries alternate between long and short.
                    if (
                        (GetCandle(i).Low < aup)
                        &&
                        (GetCandle(i).High > aup)
                        &&
                        (position != 1)
                        &&
                        (i > closed)
                       )
                    {
                        longs++;
                        kupleno = aup;
                        lastbuy = i;
                        position = 1;

                        // The long entry price, which is the band itself, is marked in the Kupleno
                        // series.
                        DataSeries[2][i] = kupleno;

                        int j = i + 1;

                        bool iserror = false;
                        while (iserror == false)
                        {
                            // Out of data: the trace ends and closed moves to the last bar, so no
                            // later bar can enter. The stop and target are still checked on this
                            // bar.
                            if (j >= this.CurrentBar - 1)
                            {
                                iserror = true;
                                closed = this.CurrentBar - 1;
                            }

                            // The loss is checked before the profit. A bar that hits both logs and
                            // books only the loss.
                            if (GetCandle(j).Low <= kupleno - stoploss * InstrumentInfo.TickSize)
                            {
                                decimal aa = stoploss * InstrumentInfo.TickSize;
                                DataSeries[4][j] = kupleno - stoploss * InstrumentInfo.TickSize;
                                this.result1 = result1 - aa;
                                closed = j;
                                iserror = true;
                                // Per-trade log lines carry only the signed amount, e.g. -0.5 for
                                // a 5-tick stop at tick 0.1.
                                LoggerHelper.LogInfo(this, $"-{Math.Round(aa, 3)}");
                            }

                            else if (GetCandle(j).High >= kupleno + takeprofit * InstrumentInfo.TickSize)
                            {
                                decimal aa = takeprofit * InstrumentInfo.TickSize;
                                DataSeries[4][j] = kupleno + takeprofit * InstrumentInfo.TickSize;
                                this.result1 = result1 + aa;
                                closed = j;
                                iserror = true;
                                LoggerHelper.LogInfo(this, $"{Math.Round(aa, 3)}");
                            }

                            j++;
                        }
                    }

                    // Short entry mirrors the long on the lower band. It is skipped on a bar where
                    // a long just opened, since closed is then later than i.
                    if (
                        (GetCandle(i).High > adn)
                        &&
                        (GetCandle(i).Low < adn)
                        &&
                        (position != 2)
                        &&
                        (i > closed)
                       )
                    {
                        shorts++;
                        prodano = adn;
                        lastsell = i;
                        position = 2;

                        DataSeries[3][i] = prodano;

                        int j = i + 1;

                        bool iserror = false;
                        while (iserror == false)
                        {
                            if (j >= this.CurrentBar - 1)
                            {
                                iserror = true;
                                closed = this.CurrentBar - 1;
                            }

                            // Short stop is above the entry and the target below. As with the
                            // long, the stop wins when one bar touches both.
                            if (GetCandle(j).High >= prodano + stoploss * InstrumentInfo.TickSize)
                            {
                                decimal aa = stoploss * InstrumentInfo.TickSize;
                                DataSeries[4][j] = prodano + stoploss * InstrumentInfo.TickSize;
                                this.result2 = result2 - aa;
                                closed = j;
                                iserror = true;
                                LoggerHelper.LogInfo(this, $"-{Math.Round(aa, 3)}");
                            }

                            else if (GetCandle(j).Low <= prodano - takeprofit * InstrumentInfo.TickSize)
                            {
                                decimal aa = takeprofit * InstrumentInfo.TickSize;
                                DataSeries[4][j] = prodano - takeprofit * InstrumentInfo.TickSize;
                                this.result2 = result2 + aa;
                                closed = j;
                                iserror = true;
                                LoggerHelper.LogInfo(this, $"{Math.Round(aa, 3)}");
                            }

                            j++;
                        }
                    }
                }

                try
                {
                    // With zero trades the per-trade value is logged as zero.
                    LoggerHelper.LogInfo(this, $"SL\t{stoploss}\tTP\t{takeprofit}\tNET\t{Math.Round(result1 + result2, 3)}\t{longs + shorts}\t{(longs + shorts == 0 ? 0 : Math.Round((result1 + result2) / (longs + shorts), 5))}");
                }
                catch (Exception) { throw; }
            }
        }
    }
}
