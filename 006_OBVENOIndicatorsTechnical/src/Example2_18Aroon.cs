namespace OBVENO.Indicators.Technical
{
    using System;

    using Utils.Common.Logging;

    /// <summary>
    /// The Aroon indicator is quite simple but is an effective way 
    /// to identify trend changes in the price of an asset. 
    /// Aroon signals, which range between 0 and 100, indicate whether 
    /// an asset is trending or not, or rangebound.
    /// 
    /// The indicator is comprised of two lines. 
    /// The Aroon up line measures the number of periods since the highest high, 
    /// while the Aroon down line measures the periods since the lowest low. 
    /// 
    /// Crossovers of the two lines can also potentially signal trend reversals. 
    /// </summary>
    public class Example2_18Aroon : Indicator
    {
        #region Variables
            
        /// <summary>
        /// The Aroon period is fixed at 10 in the constructor.
        /// </summary>
        private readonly AroonIndicator _indi1 = new AroonIndicator();
        
        #endregion

        #region Constructor
            
        public Example2_18Aroon()
            : base(false)
        {
            Add(_indi1);

            // Параметры:
            _indi1.Period = 10;
        }
        #endregion

        protected override void OnCalculate(int bar, decimal value)
        {
            var ind1area1 = (ValueDataSeries)_indi1.DataSeries[0];
            var ind1area2 = (ValueDataSeries)_indi1.DataSeries[1];
          
            // The whole history is replayed only when the last bar is calculated, as an
            // always-in-market reversal: each crossover closes the opposite side and opens a new
            // one at the next bar's open.
            if (bar == CurrentBar-1) 
            {
                try
                {
                    int shorts = 0;
                    int longs = 0;
                    decimal open;
                    open = 0;
                    decimal close;
                    close = 0;
                    decimal profit;
                    profit = 0;

                    // The loop starts at 1 because the check reads index i - 1. Any exception is
                    // caught below and only "Error" is logged, so the summary may be skipped.
                    for (int i = 1; i < CurrentBar-1; i++)
                    {
                        if ((ind1area1[i] > ind1area2[i]) & (ind1area1[i-1] < ind1area2[i-1]))
                        {
                            // @Open Long 
                            longs++;
                            open = GetCandle(i + 1).Open;

                            // Zero is used as "no price yet", so the first trade adds no profit.
                            if ((close != 0) & (open != 0))
                            {
                                // The long profit is computed as close - open, where close is the
                                // price from the last short entry. For example, a short at 105
                                // reversed into a long at 100 adds 5.
                                profit += (close - open);
                                LoggerHelper.LogInfo(this, $"Close Short {close - open} Profit = {profit}");
                            }

                            LoggerHelper.LogInfo(this, $"{GetCandle(i + 1).Time} Open long {GetCandle(i + 1).Open} ");
                        }

                        if ((ind1area1[i] < ind1area2[i]) & (ind1area1[i - 1] > ind1area2[i - 1]))
                        {
                            // @Open Short 
                            shorts++;
                            close = GetCandle(i + 1).Open;

                            if ((close != 0) & (open != 0))
                            {
                                profit += (close - open);
                                LoggerHelper.LogInfo(this, $"Close Long {close - open} Profit = {profit}");
                            }

                            LoggerHelper.LogInfo(this, $"{GetCandle(i + 1).Time} Open short {GetCandle(i + 1).Open}");
                        }
                    }

                    LoggerHelper.LogInfo(this, $"Longs={longs} Shorts={shorts} Profit={Math.Round(profit, 5)}");
                    // With no crossovers this divides by zero, and the exception is caught as
                    // "Error".
                    LoggerHelper.LogInfo(this, $"Per Trade = {profit / (longs + shorts)}");
                }
                catch (Exception)
                {
                    LoggerHelper.LogInfo(this, "Error");
                }
            }
        } // end OnCalculate

    } // end class
}
