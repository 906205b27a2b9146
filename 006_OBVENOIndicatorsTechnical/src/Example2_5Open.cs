/*
 * On the last bar only, OnCalculate runs GetStatistic and then PrintResult over the whole loaded
 * history. GetStatistic averages Ask across every candle and picks bearish bars whose Ask is above
 * that average scaled by percent. For each picked bar it adds up how far later highs, lows and
 * closes moved from that bar's close, using windows of growing length. PrintResult divides those
 * sums by the signal count and logs averages for hold lengths 1, 3, … 17. GetStatistic resets the
 * arrays, average and counter on each run, so repeated passes do not add up.
 */
using System;
using System.ComponentModel.DataAnnotations;

using OBVENO.Indicators.Attributes;

using Utils.Common.Attributes;
using Utils.Common.Logging;

namespace OBVENO.Indicators.Technical
{
    public class Example2_5Open : Indicator
    {
        #region Fields

        /// <summary>
        /// Extra percentage added on top of the Ask average. With the default 125, the threshold is
        /// 225% of the average, not 125%.
        /// </summary>
        int percent;
        int _round;

        /// <summary>
        /// Slot j holds sums for the window that ends at bar i+j-1. Slot 0 stays zero, and only
        /// even slots are printed.
        /// </summary>
        decimal[] arrHigh = new decimal[20];
        decimal[] arrLow = new decimal[20];
        decimal[] arrClose = new decimal[20];


        /// <summary>
        /// Number of signal bars found. It is the divisor for every printed average.
        /// </summary>
        int bigAskBars = 0;

        decimal avgAsk = 0;

        /// <summary>
        /// Any int is accepted. A value of -100 or lower makes the threshold zero or negative, so
        /// every bearish bar passes the Ask test.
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
        /// Used as the digits argument of Math.Round, which throws ArgumentOutOfRangeException
        /// outside 0–28.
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
        public Example2_5Open()
            : base(false)
        {
            percent = 125;
            _round = 5;
        }

        #endregion

        #region Protected methods

        protected override void OnCalculate(int bar, decimal value)
        {

            // Earlier bars do nothing. The full-history scan runs once, when the last bar is
            // reached.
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
            avgAsk = 0;

            for (int i = 0; i < CurrentBar; i++)
            {
                var candle = GetCandle(i);
                avgAsk = avgAsk + candle.Ask;
            }

            // CurrentBar is at least 1 here, because bar equals CurrentBar - 1 and bar is not
            // negative.
            avgAsk = avgAsk / CurrentBar;


            for (int i = 0; i < 20; i++)          // Обнуляем массивы
            {
                arrHigh[i] = 0;
                arrLow[i] = 0;
                arrClose[i] = 0;

            }


            bigAskBars = 0;


            // Starting at 1 keeps i - 1 valid. The bound CurrentBar - 23 keeps the farthest read,
            // i + 18, inside the data. For example, with CurrentBar = 100, i stops at 76 and reads
            // up to bar 94.
            for (var i = 1; i < CurrentBar - 23; i++)
            {

                var currentCandle = GetCandle(i);
                var prevCandle = GetCandle(i - 1);
                // Worked example: avgAsk = 200 and percent = 125 give 200 * 225 / 100 = 450.
                decimal biggerAsk = avgAsk * (100 + percent) / 100;

                if (currentCandle.Ask > biggerAsk && currentCandle.Close < prevCandle.Close) // Медвежий бар с большим Ask
                {
                    bigAskBars++;

                    // If GetCandle throws, bigAskBars has already been incremented, and any slot
                    // sums added before the throw stay in the arrays.
                    try
                    {

                        var nextCandle = GetCandle(i + 1);  // If we enter at Open
                        // The extremes start at the next bar's open, but the offsets below are
                        // measured from the signal bar's close.
                        var nextHigh = nextCandle.Open;
                        var nextLow = nextCandle.Open;
                        var nextClose = nextCandle.Open;


                        for (var j = 1; j < 20; j++)  // Постепенно расширяем срез. Прибавляем по бару от 1 до 20. 
                        {

                            // When j = 1 this loop does not run, so slot 1 uses only the open. The
                            // extremes carry over from one j to the next, so each pass gives the
                            // running max and min over bars i+1..i+j-1. nextClose ends as the
                            // close of bar i+j-1.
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
            // Hold = i - 1 because slot i covers bars i+1 through i+i-1. For example, slot 2
            // covers just the one bar after the signal.
            for (int i = 2; i < 20; i += 2)    // Перебираем варианты выхода на 1, 3, 5... бар
            {
                // Skipped when there are no signals, which avoids dividing by zero. Typical
                // averages the three sums. For example, 4 signals with sums 8, -4 and 2 give 6 /
                // 12 = 0.5.
                if (bigAskBars != 0) this.LogWarn(
                    $"Hold={i - 1} " +
                    $"Typical={Math.Round((arrHigh[i] + arrLow[i] + arrClose[i]) / (bigAskBars * 3), _round)} " +     // Выводим средние значения.
                    $"avg FH={Math.Round(arrHigh[i] / (decimal)bigAskBars, _round)} " +
                    $"avg FC={Math.Round(arrClose[i] / (decimal)bigAskBars, _round)} " +
                    $"avg FL={Math.Round(arrLow[i] / (decimal)bigAskBars, _round)}");

            }
            // Logged even when there are no signals, with the average rounded to one decimal.
            this.LogWarn($"Percent = {percent}%. BigAsk Bars = {bigAskBars}, avgAsk = {Math.Round(avgAsk, 1)}");
            this.LogWarn($"{Instrument}, {ChartType}, {TimeFrame}");
        }
        #endregion
    }
}
