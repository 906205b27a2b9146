/*
 * This mirrors the bearish Ask study with bullish bars and Bid instead. On the last bar
 * OnCalculate runs GetStatistic, which averages Bid over every candle. It flags bars whose close
 * rose versus the prior close and whose Bid is above that average scaled by percent. For each
 * flagged bar it sums the offsets of the later high, low and close from the signal close, for
 * windows one bar longer each time. PrintResult turns those sums into per-signal averages for odd
 * hold lengths. All shared fields are reset at the start of GetStatistic.
 */
using System;
using System.ComponentModel.DataAnnotations;

using OBVENO.Indicators.Attributes;
using OBVENO.Indicators.Filters;

using Utils.Common.Attributes;
using Utils.Common.Logging;

namespace OBVENO.Indicators.Technical
{
    public class Example2_6sell : Indicator
    {
        #region Fields

        /// <summary>
        /// Extra percentage over the Bid average. The default 125 puts the threshold at 2.25 times
        /// avgBid.
        /// </summary>
        int percent;
        int _round;

        /// <summary>
        /// Indexed by window length j. Slot 0 is never added to, and PrintResult reads only slots 2
        /// through 18.
        /// </summary>
        decimal[] arrHigh = new decimal[20];
        decimal[] arrLow = new decimal[20];
        decimal[] arrClose = new decimal[20];


        int bigBidBars = 0;

        /// <summary>
        /// Not used in the calculation; only avgBid feeds the threshold.
        /// </summary>
        decimal avgAsk = 0;
        decimal avgBid = 0;



        /// <summary>
        /// No bounds check, so zero or negative values simply lower the threshold.
        /// </summary>
        public int _percent
        {
            get => percent;
            set
            {
                percent = value;
                RecalculateValues();
            }
        }

        /// <summary>
        /// Passed to Math.Round as a digit count, which must be 0–28 or Math.Round throws.
        /// </summary>
        public int Round
        {
            get => _round;
            set
            {
                _round = value;
                RecalculateValues();
            }
        }

        #endregion


        #region Constructor
        public Example2_6sell()
            : base(false)
        {
            percent = 125;
            _round = 5;
        }

        #endregion

        #region Protected methods

        protected override void OnCalculate(int bar, decimal value)
        {

            // Only the final bar starts the scan, so the history is walked once per calculation
            // pass.
            if (bar == CurrentBar - 1)
            {


                // первый проход по исходным данным

                GetStatistic();

                PrintResult();

            }



        }


        // первый проход по исходным данным

        void GetStatistic()
        {
            avgBid = 0;

            for (int i = 0; i < CurrentBar; i++)
            {
                var candle = GetCandle(i);
                avgBid = avgBid + candle.Bid;
            }

            // Division is safe here: reaching this point requires CurrentBar ≥ 1.
            avgBid = avgBid / CurrentBar;

            for (int i = 0; i < 20; i++)          // Обнуляем массивы
            {
                arrHigh[i] = 0;
                arrLow[i] = 0;
                arrClose[i] = 0;
            }

            bigBidBars = 0;

            // The range keeps i - 1 at or above 0 and i + 18, the farthest candle read, below
            // CurrentBar - 5.
            for (var i = 1; i < CurrentBar - 23; i++)
            {

                // Big bar 125% avgBid

                var currentCandle = GetCandle(i);
                var prevCandle = GetCandle(i - 1);

                // Worked example: avgBid = 80 and percent = 125 give 80 * 225 / 100 = 180.
                decimal biggerBid = avgBid * (100 + percent) / 100; // Big bar 125% avgBid


                if (currentCandle.Bid > biggerBid && currentCandle.Close > prevCandle.Close) // Бычий бар с большим Bid
                {
                    bigBidBars++;



                    // A failing GetCandle logs a warning. The signal still counts, and partial
                    // slot sums from this bar remain.
                    try
                    {

                        // Extremes start at the signal close itself, so slot 1 gets zero for all
                        // three offsets.
                        var nextHigh = currentCandle.Close;
                        var nextLow = currentCandle.Close;
                        var nextClose = currentCandle.Close;


                        for (var j = 1; j < 20; j++)  // Постепенно расширяем срез. Прибавляем по бару от 1 до 20. 
                        {

                            // Iterates k = 1..j-1, re-scanning from the first bar on each outer
                            // step. Because the extremes persist, slot j ends with the max high
                            // and min low over bars i+1..i+j-1, and the close of bar i+j-1.
                            for (var k = 1; k < j; k++)   // Внутренний цикл. Ищет максимум и минимум внутреннего среза.
                            {

                                var tempCandle = GetCandle(i + k);

                                if (tempCandle.High > nextHigh) nextHigh = tempCandle.High;
                                if (tempCandle.Low < nextLow) nextLow = tempCandle.Low;
                                nextClose = tempCandle.Close;

                            }



                            arrHigh[j] += nextHigh - currentCandle.Close; //Суммируем отклонение максимума внутреннего среза от цены закрытия бара №0. 
                            arrLow[j] += nextLow - currentCandle.Close;  // Аналогично, но для минимума внутреннего среза.
                            arrClose[j] += nextClose - currentCandle.Close;   // Аналогично, но для цены закрытия внутреннего среза.
                        }
                    }
                    catch
                    {
                        this.LogWarn("Error");
                    }
                }
            }
        }


        void PrintResult()
        {
            // Even slots map to odd holds: slot 2 gives Hold=1, slot 18 gives Hold=17.
            for (int i = 2; i < 20; i += 2)    // Перебираем варианты выхода на 1, 3, 5... бар
            {
                // The guard avoids division by zero. Typical is the mean of the three sums over
                // bigBidBars * 3 samples.
                if (bigBidBars != 0) this.LogWarn(
                    $"Hold={i - 1} " +
                    $"Typical={Math.Round((arrHigh[i] + arrLow[i] + arrClose[i]) / (bigBidBars * 3), _round)} " +     // Выводим средние значения.
                    $"avg FH={Math.Round(arrHigh[i] / (decimal)bigBidBars, _round)} " +
                    $"avg FC={Math.Round(arrClose[i] / (decimal)bigBidBars, _round)} " +
                    $"avg FL={Math.Round(arrLow[i] / (decimal)bigBidBars, _round)}");

            }
            // This prints the threshold value, not the raw average. For example, avgBid 80 and
            // percent 125 print bigBid = 180.
            this.LogWarn($"Percent = {percent}%. BigBid Bars = {bigBidBars}, bigBid = {Math.Round(avgBid * (100 + percent) / 100, 1)}");
            this.LogWarn($"{Instrument}, {ChartType}, {TimeFrame}");
        }
        #endregion
    }
}
