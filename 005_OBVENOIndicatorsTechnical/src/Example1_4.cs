/*
 * Measures runs of same-direction candles during initialization and logs chart details, then the
 * count, total length and average length of bullish runs and of bearish runs. Two loops of the
 * same shape scan indexes 1 to CurrentBar - 1. Each finds the candles where the direction flips
 * and walks forward to measure how long the new direction lasts. The per-bar calculation is empty.
 */
namespace OBVENO.Indicators.Technical
{
    using System;
    using Utils.Common.Logging;

    public class Example1_4 : Indicator
    {
        protected override void OnCalculate(int bar, decimal value)
        {
        }

        protected override void OnInitialize()
        {
            int bulishCounter = 0;
            int bulishLength = 0;
            // Scanning starts at 1 so that GetCandle(i - 1) never asks for index -1.
            int startIndex = 1;


            for (var i = startIndex; i < this.CurrentBar; i++)
            {
                /*======  Calculate Bullish Streaches (by dig) ======*/
                IndicatorCandle bar = this.GetCandle(i);
                IndicatorCandle prevBar = this.GetCandle(i - 1);

                //  if current bar bullish and prev bar Bearish
                if (bar.Close > bar.Open & prevBar.Close < prevBar.Open)
                {
                    int curbarLength = 1;

                    //  Surch for bars till to Bearish close
                    if (i + curbarLength < this.CurrentBar)
                    {
                        while (true)
                        {
                            IndicatorCandle nextBar = this.GetCandle(i + curbarLength);

                            if (nextBar.Close > nextBar.Open)
                                curbarLength++;
                            else
                                break;

                            // Stops once the next index would reach CurrentBar, so a run touching
                            // the last scanned candle is cut there and GetCandle is never called
                            // past CurrentBar - 1.
                            if (i + curbarLength > this.CurrentBar - 1)
                            {
                                break;
                            }
                        }
                    }

                    bulishLength += curbarLength;
                    bulishCounter++;
                }
            }

            //  Chart info
            this.LogInfo("Instrument = " + this.Instrument);
            this.LogInfo("Chart Type = " + this.ChartType);
            this.LogInfo("Timeframe = " + this.TimeFrame);

            //  Bullish / digging:
            this.LogInfo($"Total Bullish {bulishCounter}");
            this.LogInfo($"Total Bullish Length {bulishLength}");

            double bulishDig = Convert.ToDouble(bulishCounter);
            double bulishLengthDig = Convert.ToDouble(bulishLength);

            // Double division: with no runs found this logs NaN instead of throwing, as integer
            // division by zero would.
            this.LogInfo($"Average Bullish Length {bulishLengthDig / bulishDig}");

            int bearishCounter = 0;
            int bearishLength = 0;

            for (var i = startIndex; i < this.CurrentBar; i++)
            {
                /*======  Calculate Bearish Streaches (by dig) ======*/
                IndicatorCandle bar = this.GetCandle(i);
                IndicatorCandle prevBar = this.GetCandle(i - 1);

                //  if current bar Bearish and prev bar Bullish
                if (bar.Close < bar.Open & prevBar.Close > prevBar.Open)
                {
                    int curbarLength = 1;

                    //  Surch for bars till to Bullish close
                    if (i + curbarLength < this.CurrentBar)
                    {
                        while (true)
                        {
                            IndicatorCandle nextBar = this.GetCandle(i + curbarLength);

                            if (nextBar.Close < nextBar.Open)
                                curbarLength++;
                            else
                                break;

                            if (i + curbarLength > this.CurrentBar - 1)
                            {
                                break;
                            }
                        }
                    }

                    bearishLength += curbarLength;
                    bearishCounter++;
                }
            }

            //  Bearish / digging:
            this.LogInfo($"Total Bearish {bearishCounter}");
            this.LogInfo($"Total Bearish Length {bearishLength}");

            double bearishDig = Convert.ToDouble(bearishCounter);
            double bearishLengthDig = Convert.ToDouble(bearishLength);

            // Same NaN result as the bullish average when no bearish run was found.
            this.LogInfo($"Average Bearish Length {bearishLengthDig / bearishDig}");
        }
    }
}
