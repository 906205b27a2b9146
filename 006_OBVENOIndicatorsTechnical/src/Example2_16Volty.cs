/*
 * Builds ATR bands around each candle and, on the last bar, runs a grid of fixed-stop,
 * fixed-target backtests over them, logging one tab-separated row per stop/target pair.
 * OnCalculate writes the Upper and Bottom lines for every bar, and the backtest reads them one bar
 * late. It enters when a candle straddles a band, traces each trade forward to its exit, and
 * blocks new entries until then. Entries are also gated by a 100-period ATR compared with
 * ATR100period.
 */
namespace OBVENO.Indicators.Technical
{
    using Utils.Common.Logging;

    using System;

    public class Example2_16Volty : Indicator
    {

        #region Fields

        private readonly Highest highline = new Highest();

        private readonly Lowest lowline = new Lowest();

        /// <summary>
        /// Five-period ATR that is added to the High and subtracted from the Low to form the bands.
        /// </summary>
        private readonly ATR average = new ATR();
        /// <summary>
        /// 100-period ATR used only as an entry filter: trades open only while its value is below
        /// atr100period.
        /// </summary>
        private readonly ATR atr100 = new ATR();

        private decimal calibre = 0;

        /// <summary>
        /// Stop distance in ticks; the grid below overwrites it on every run.
        /// </summary>
        private int stoploss = 5;

        private int takeprofit = 5;

        /// <summary>
        /// Threshold compared directly with the ATR(100) value, so it is in price units, not ticks.
        /// </summary>
        private int atr100period = 5;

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
        /// Exit bar of the latest trade. An entry needs i &gt; closed, so trades never overlap, and
        /// no trade opens after a trace that ran out of data, because closed is then CurrentBar -
        /// 1.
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


        public int ATR100period
        {
            get => atr100period;
            set
            {
                atr100period = value;
                RecalculateValues();
            }
        }
        #endregion

        #region Constructor

        public Example2_16Volty()
            : base(false)
        {
            Add(highline);
            Add(lowline);
            Add(average);
            average.Period = 5;
            Add(atr100);
            atr100.Period = 100;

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
                // Upper = High + ATR(5) + calibre ticks and Bottom = Low - ATR(5) - calibre ticks.
                // For example, High 101, ATR 0.8, calibre 2 and tick 0.25 give an upper line of
                // 102.3.
                DataSeries[0][bar] = GetCandle(bar).High + average[bar] + calibre * InstrumentInfo.TickSize;
                DataSeries[1][bar] = GetCandle(bar).Low - average[bar] - calibre * InstrumentInfo.TickSize;
            }

            if (bar == this.CurrentBar - 1)
            {
                // Backtest
                for (int atr100counter = 10; atr100counter < 30; atr100counter += 3)
                {
                    // Targets run from 120 to 159 in steps of 3 (14 values) for each stop from 10
                    // to 28 in steps of 3 (7 values), so 98 backtests run per recalculation.
                    for (int tpcounter = 120; tpcounter < 160; tpcounter += 3)
                    {
                        // The fields are written directly, not through the properties, so no
                        // recalculation is triggered. After the grid finishes they hold 28 and
                        // 159.
                        takeprofit = tpcounter;
                        stoploss = atr100counter;

                        // Each run starts from a clean state so totals from one pair do not carry
                        // into the next. The series marks written below are not cleared, so the
                        // plot keeps marks from all runs.
                        position = 0;
                        shorts = 0;
                        longs = 0;
                        lastbuy = 0;
                        lastsell = 0;
                        closed = 0;
                        kupleno = 0;
                        prodano = 0;
                        result1 = 0;
                        result2 = 0;

                        // Starts at 1 because bands are read at i - 1. The previous bar's band is
                        // used because the current bar's own band is built from its own high and
                        // low.
                        for (int i = 1; i < this.CurrentBar - 2; i++)
                        {
                            var aup = Convert.ToDecimal(DataSeries[0][i - 1]);
                            var adn = Convert.ToDecimal(DataSeries[1][i - 1]);

                            // Long entry needs candle i to straddle the band strictly (Low < band
                            // < High), no long open, the previous trade closed, and ATR(100) under
                            // the threshold. Because position becomes 1 here and 2 on a short,
                            // longs and shorts alternate.
                            if (
                                (GetCandle(i).Low < aup)
                                &&
                                (GetCandle(i).High > aup)
                                &&
                                (position != 1)
                                &&
                                (i > closed)
                                &&
                                (atr100[i] < atr100period)
                                )
                            {
                                longs++;
                                kupleno = aup;
                                lastbuy = i;
                                position = 1;

                                // The entry price is the previous bar's band, e.g. 102.3, not the
                                // candle's open or close.
                                DataSeries[2][i] = kupleno;

                                int j = i + 1;

                                bool iserror = false;
                                while (iserror == false)
                                {
                                    // Running out of data ends the trace and sets closed to the
                                    // last bar, which blocks all later entries. The stop and
                                    // target are still tested on that bar.
                                    if (j >= this.CurrentBar - 1)
                                    {
                                        iserror = true;
                                        closed = this.CurrentBar - 1;
                                    }

                                    // The stop is entry minus stoploss ticks. With stop 10, tick
                                    // 0.25 and entry 102.3, a low of 99.8 or less books -2.5.
                                    if (GetCandle(j).Low <= kupleno - stoploss * InstrumentInfo.TickSize)
                                    {
                                        decimal aa = stoploss * InstrumentInfo.TickSize;
                                        DataSeries[4][j] = kupleno - stoploss * InstrumentInfo.TickSize;
                                        this.result1 = result1 - aa;
                                        closed = j;
                                        iserror = true;
                                    }

                                    if (GetCandle(j).High >= kupleno + takeprofit * InstrumentInfo.TickSize)
                                    {
                                        decimal aa = takeprofit * InstrumentInfo.TickSize;
                                        DataSeries[4][j] = kupleno + takeprofit * InstrumentInfo.TickSize;
                                        this.result1 = result1 + aa;
                                        closed = j;
                                        iserror = true;
                                    }

                                    j++;
                                }
                            }

                            // Short entry mirrors the long on the lower band. It cannot fire on
                            // the same bar as a long, because a finished long sets closed to a
                            // later bar.
                            if (
                                (GetCandle(i).High > adn)
                                &&
                                (GetCandle(i).Low < adn)
                                &&
                                (position != 2)
                                &&
                                (i > closed)
                                &&
                                (atr100[i] < atr100period)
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

                                    // The short stop sits above the entry and the target below,
                                    // and exits are marked in the Closed series.
                                    if (GetCandle(j).High >= prodano + stoploss * InstrumentInfo.TickSize)
                                    {
                                        decimal aa = stoploss * InstrumentInfo.TickSize;
                                        DataSeries[4][j] = prodano + stoploss * InstrumentInfo.TickSize;
                                        this.result2 = result2 - aa;
                                        closed = j;
                                        iserror = true;
                                    }

                                    if (GetCandle(j).Low <= prodano - takeprofit * InstrumentInfo.TickSize)
                                    {
                                        decimal aa = takeprofit * InstrumentInfo.TickSize;
                                        DataSeries[4][j] = prodano - takeprofit * InstrumentInfo.TickSize;
                                        this.result2 = result2 + aa;
                                        closed = j;
                                        iserror = true;
                                    }

                                    j++;
                                }
                            }
                        }

                        try
                        {
                            // Tab-separated so the grid rows can be pasted into a spreadsheet. A
                            // pair with no trades logs an average of zero.
                            LoggerHelper.LogInfo(this, $"SL\t{stoploss}\tTP\t{takeprofit}\tNET\t{Math.Round(result1 + result2, 3)}\t{longs + shorts}\t{(longs + shorts == 0 ? 0m : Math.Round((result1 + result2) / (longs + shorts), 5))}");
                        }
                        catch (Exception) { throw; }
                    }
                }
            }
        }
    }
}
