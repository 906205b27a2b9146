/*
 * Stores a Period-bar average of the source series and, on the last bar, runs a single pass over
 * the history. It flags bars whose Ask exceeds the all-bar average Ask by Percent per cent while
 * the Close falls and the average rises. For each flagged bar it sums how price moved 1, 10 and 20
 * bars later, and it logs ratios and per-signal averages of those sums. Both setters call
 * RecalculateValues, so changing Period or _percent reruns the whole study.
 */
using System;
using System.Linq;

using OBVENO.Indicators;
using OBVENO.Indicators.Filters;
using Utils.Common.Logging;

namespace OBVENO.Indicators.Technical
{
    public class Example2_1 : Indicator
    {
     private int _period;
     public int _percent {
     get
     {
      return percent;
     }
     set
     {
      percent = value;
      RecalculateValues();
     }
     }
     public int Period
     {
         get => _period;
         set
         {
             // Zero or negative periods are ignored, and the previous period is kept.
             if (value <= 0)
                 return;

             _period = value;
             RecalculateValues();
         }
     }
     private int percent = 20;
     public Example2_1()
         : base(false)
     {
     Period = 3;
     }
     protected override void OnCalculate(int bar, decimal value)
     {
         this.DataSeries[0][bar] = SourceDataSeries.CalcAverage(Period, bar);
      // Only the last bar triggers the study. Because bar is at least 0, CurrentBar is at least 1
      // here, so the divisions below are never by zero.
      if (bar == this.CurrentBar - 1 )
      {
       decimal avgAsk=new decimal(0);
       decimal avgBid=new decimal(0);
       for(int i=0; i<this.CurrentBar; i++)
       {
        IndicatorCandle candleTemp = GetCandle(i);
        avgAsk = avgAsk + candleTemp.Ask;
        avgBid = avgBid + candleTemp.Bid;
       }
       avgAsk=avgAsk / this.CurrentBar;
       avgBid=avgBid / this.CurrentBar;
       int longs=0;
       decimal result_signal1 = 0;
       decimal result_signal2 = 0;
       decimal result_signal3 = 0;
       decimal result_signal4 = 0;
       decimal result_signal5 = 0;
       decimal result_signal6 = 0;	
       decimal resultFC1 = 0;
       decimal resultFC2 = 0;
       decimal resultFC3 = 0;
       // The scan starts at 2 so that i-1 is valid, and it stops 23 bars before the end so that
       // the candle 20 bars ahead still exists.
       for(int i=2;i<this.CurrentBar-23; i++)
       {
       IndicatorCandle candle = GetCandle(i);
       IndicatorCandle candlePrev = GetCandle(i-1);
       // Example: an avgAsk of 1000 and a percent of 20 give a threshold of 1000 * 120 / 100 =
       // 1200.
       decimal percentAsk=avgAsk * (100+percent)/100;
       decimal percentBid=avgBid * (100+percent) / 100;
       decimal dataSeriesNow = Convert.ToDecimal(DataSeries[0][i]);
       decimal dataSeriesPrev = Convert.ToDecimal(DataSeries[0][i-1]);
          if (candle.Ask > percentAsk & (candle.Close < candlePrev.Close) & (dataSeriesNow > dataSeriesPrev))
          {
           // The count rises before the forward candles are read. A signal whose forward lookup
           // throws therefore still counts toward the averages but adds nothing to the sums.
           longs = longs + 1;
        LoggerHelper.LogInfo(this, $"{candle.Time}");   
        try
        {
         IndicatorCandle candle1forward = GetCandle(i + 1);
         IndicatorCandle candle10forward = GetCandle(i + 10);
         IndicatorCandle candle20forward = GetCandle(i + 20);
         
            //Hold = 1
         result_signal1 = result_signal1 + candle1forward.High - candle.Close;
            resultFC1 = resultFC1 + candle1forward.Close - candle.Close;
            result_signal2 = result_signal2 + candle.Close - candle1forward.Low;
   
            //Hold=10
         result_signal3 = result_signal3 + Math.Max(candle1forward.High, candle10forward.High) - candle.Close;
            resultFC2 = resultFC2 + candle10forward.Close - candle.Close;
            result_signal4 = result_signal4 + candle.Close - Math.Min(candle10forward.Low, candle1forward.Low);

            //Hold=20
            result_signal5 = result_signal5 + Math.Max(Math.Max(candle1forward.High, candle10forward.High),candle20forward.High) - candle.Close;
            resultFC3 = resultFC3 + candle20forward.Close - candle.Close;
            result_signal6 = result_signal6 + candle.Close - Math.Min(Math.Min(candle10forward.Low, candle1forward.Low),candle20forward.Low);
        }
        catch
        {
            LoggerHelper.LogWarn(this, "Error");
        }
   
          }

       }
       // PF divides the summed forward highs by the summed forward lows. Each line is skipped when
       // nothing was flagged or when its divisor is zero.
       if (longs != 0 & result_signal6 != decimal.Zero) LoggerHelper.LogWarn(this,$"Longs Hold=20: PF={Math.Round((result_signal5 / result_signal6),2)} avg FH = {Math.Round((result_signal5 / longs),4)}. avg FC = {Math.Round((resultFC3 / longs),4)}, avg FL = -{Math.Round((result_signal6 / longs),4)}");
       if (longs != 0 & result_signal4 != decimal.Zero) LoggerHelper.LogWarn(this,$"Longs Hold=10: PF={Math.Round((result_signal3 / result_signal4),2)} avg FH = {Math.Round((result_signal3 / longs),4)}. avg FC = {Math.Round((resultFC2 / longs),4)}, avg FL = -{Math.Round((result_signal4 / longs),4)}");
       if (longs != 0 & result_signal2 != decimal.Zero) LoggerHelper.LogWarn(this,$"Longs Hold=1: PF={Math.Round((result_signal1 / result_signal2),2)} avg FH = {Math.Round((result_signal1 / longs),4)}. avg FC = {Math.Round((resultFC1 / longs),4)}, avg FL = -{Math.Round((result_signal2 / longs),4)}");
       LoggerHelper.LogWarn(this,$"Buy Signals = {longs}, avgAsk = {Math.Round(avgAsk,1)}"); 
       LoggerHelper.LogWarn(this,$"2_1: candle.Close < candlePrev.Close Filter UP = {Period}, Percent = {percent}%.");
       LoggerHelper.LogWarn(this,Instrument + ", " + ChartType + ", " + TimeFrame);
      }
     }
    }
}
