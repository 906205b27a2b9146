/*
 * Backtests SuperTrend flips on the last bar and logs each trade and the totals. A long opens at
 * the next bar's open when series 0 turns non-zero after a zero bar, and a short opens when series
 * 1 does. Each opening closes the opposite position at that same price. Long and short profits are
 * summed separately, and a per-trade average is logged at the end.
 */
namespace OBVENO.Indicators.Technical
{
    using System;

    using Utils.Common.Logging;

    public class Example2_19Super : Indicator
    {
        #region Variables
            
        private readonly SuperTrend _indi1 = new SuperTrend();

        #endregion

        #region Constructor
            
        public Example2_19Super()
            : base(false)
        {
            Add(_indi1);
            // The SuperTrend period is fixed here, and no property changes it.
            _indi1.Period = 14;
        }
        #endregion

        protected override void OnCalculate(int bar, decimal value)
        {
            var ind1area1 = (ValueDataSeries)_indi1.DataSeries[0];
            var ind1area2 = (ValueDataSeries)_indi1.DataSeries[1];
          
            if (bar == CurrentBar-1) 
            {
                try
                {
                    int shorts = 0;
                    int longs = 0;
                    decimal profitlongs = 0;
                    decimal profitshorts = 0;
                    decimal open;
                    open = 0;
                    decimal close;
                    close = 0;

                    // The loop starts at 1 so the check can read index i - 1. Failures fall into
                    // the catch and are logged only as "Error".
                    for (int i = 1; i < CurrentBar-1; i++)
                    {
                        // A change in series 0 from zero to non-zero counts as a switch to long;
                        // the & evaluates both tests.
                        if ((ind1area1[i] != 0) & (ind1area1[i-1] == 0))
                        {
                            // @Open Long 
                            longs++;
                            // Fills use the next bar's open, which always exists because i stops
                            // at CurrentBar - 2.
                            open = GetCandle(i + 1).Open;

                            // Both prices must be non-zero, so the first signal only records its
                            // price. For example, a short at 105 followed by a long at 100 books 5
                            // into profitshorts.
                            if ((close != 0) & (open != 0))
                            {
                                profitshorts += (close - open);
                                LoggerHelper.LogInfo(this, $"Close short {close - open} Profit shorts = {profitshorts}");
                            }

                            LoggerHelper.LogInfo(this, $"{GetCandle(i + 1).Time} Open long {GetCandle(i + 1).Open} ");
                        }

                        if ((ind1area2[i] != 0) & (ind1area2[i - 1] == 0))
                        {
                            // @Open Short 
                            shorts++;
                            close = GetCandle(i + 1).Open;

                            if ((close != 0) & (open != 0))
                            {
                                // A long's result is exit minus entry; for example, a long at 100
                                // followed by a short at 103 adds 3.
                                profitlongs += (close - open);
                                LoggerHelper.LogInfo(this, $"Close long {close - open} Profit longs = {profitlongs}");
                            }

                            LoggerHelper.LogInfo(this, $"{GetCandle(i + 1).Time} Open short {GetCandle(i + 1).Open}");
                        }
                    }

                    LoggerHelper.LogInfo(this, $"Longs={longs} Profit Longs={Math.Round(profitlongs, 5)}");
                    LoggerHelper.LogInfo(this, $"Shorts={shorts} Profit Shorts={Math.Round(profitshorts, 5)}");
                    // With no signals the divisor is zero and the decimal division throws. The two
                    // total lines are therefore logged first, and then the catch logs Error.
                    LoggerHelper.LogInfo(this, $"Per Trade = {(profitlongs + profitshorts) / (longs + shorts)}");
                }
                catch (Exception)
                {
                    LoggerHelper.LogInfo(this, "Error");
                }
            }
        } // end OnCalculate

    } // end class
}
