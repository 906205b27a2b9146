/*
 * Runs a forward-move study on the last bar. It flags bars whose Volume exceeds BigVolume while
 * the Close falls below the previous Close, then measures the outcome 1, 5 and 10 bars ahead.
 * Series 0 holds a Period-bar average of the source series for every bar. Each setter reruns the
 * study through RecalculateValues, and the totals, the per-signal averages and the instrument and
 * chart details go to the log.
 */
using System;
using System.Linq;

using OBVENO.Indicators;
using OBVENO.Indicators.Filters;
using Utils.Common.Logging;

namespace OBVENO.Indicators.Technical
{
    public class Example2_11 : Indicator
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
     /// <summary>
     /// A bar must trade strictly more than this volume to be flagged; the default is 20.
     /// </summary>
     public int BigVolume {
     get
     {
      return bigvolume;
     }
     set
     {
      bigvolume = value;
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
     private int bigvolume = 20;
     public Example2_11()
         : base(false)
     {
     Period = 3;
     }
     protected override void OnCalculate(int bar, decimal value)
     {
         this.DataSeries[0][bar] = SourceDataSeries.CalcAverage(Period, bar);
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
       // On this path CurrentBar is at least 1, so the averages never divide by zero.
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
       // The scan starts at 2 so that the previous candle exists. The end bound, 23 bars short of
       // CurrentBar, leaves more room than the 10 bars of look-ahead used here.
       for(int i=2;i<this.CurrentBar-23; i++)
       {
       IndicatorCandle candle = GetCandle(i);
       IndicatorCandle candlePrev = GetCandle(i-1);
       decimal percentAsk=avgAsk * (100+percent)/100;
       decimal percentBid=avgBid * (100+percent) / 100;
       decimal dataSeriesNow = Convert.ToDecimal(DataSeries[0][i]);
       decimal dataSeriesPrev = Convert.ToDecimal(DataSeries[0][i-1]);
          // Example: with BigVolume at 20, a bar with a volume of 35 that closes at 99 after a
          // close of 100 is flagged, while a volume of exactly 20 is not.
          if (candle.Volume > bigvolume & candle.Close < candlePrev.Close  )
          {
           longs = longs + 1;
        LoggerHelper.LogInfo(this, $"{candle.Time} Signal {longs}");   
        try
        {
         // All three forward lookups run before any sum changes. A failed lookup therefore adds
         // nothing to the sums, but the signal stays counted in longs.
         IndicatorCandle candle1forward = GetCandle(i + 1);
         IndicatorCandle candle5forward = GetCandle(i + 5);
         IndicatorCandle candle10forward = GetCandle(i + 10);
         
            //Hold = 1
         result_signal1 = result_signal1 + candle1forward.High - candle.Close;
            resultFC1 = resultFC1 + candle1forward.Close - candle.Close;
            result_signal2 = result_signal2 + candle.Close - candle1forward.Low;
   
            //Hold=5
         result_signal3 = result_signal3 + Math.Max(candle1forward.High, candle5forward.High) - candle.Close;
            resultFC2 = resultFC2 + candle5forward.Close - candle.Close;
            result_signal4 = result_signal4 + candle.Close - Math.Min(candle5forward.Low, candle1forward.Low);

            //Hold=10
            result_signal5 = result_signal5 + Math.Max(Math.Max(candle1forward.High, candle5forward.High),candle10forward.High) - candle.Close;
            resultFC3 = resultFC3 + candle10forward.Close - candle.Close;
            result_signal6 = result_signal6 + candle.Close - Math.Min(Math.Min(candle5forward.Low, candle1forward.Low),candle10forward.Low);
            // Logs each signal's close-to-close change at the three horizons; these match the
            // amounts just added to the FC sums.
            LoggerHelper.LogInfo(this, $"FC1 {candle1forward.Close - candle.Close} FC2= {candle5forward.Close - candle.Close} FC3={candle10forward.Close - candle.Close}");
        }
        catch
        {
            LoggerHelper.LogWarn(this, "Error");
        }
   
          }

       }
       // Each summary line is skipped when nothing was flagged or when its low sum is zero, since
       // PF divides by that sum; the average low is printed with a leading minus sign.
       if (longs != 0 & result_signal6 != decimal.Zero) LoggerHelper.LogWarn(this,$"Longs Hold=10: PF={Math.Round((result_signal5 / result_signal6),2)} avg FH = {Math.Round((result_signal5 / longs),4)}. avg FC = {Math.Round((resultFC3 / longs),4)}, avg FL = -{Math.Round((result_signal6 / longs),4)}");
       if (longs != 0 & result_signal4 != decimal.Zero) LoggerHelper.LogWarn(this,$"Longs Hold=5: PF={Math.Round((result_signal3 / result_signal4),2)} avg FH = {Math.Round((result_signal3 / longs),4)}. avg FC = {Math.Round((resultFC2 / longs),4)}, avg FL = -{Math.Round((result_signal4 / longs),4)}");
       if (longs != 0 & result_signal2 != decimal.Zero) LoggerHelper.LogWarn(this,$"Longs Hold=1: PF={Math.Round((result_signal1 / result_signal2),2)} avg FH = {Math.Round((result_signal1 / longs),4)}. avg FC = {Math.Round((resultFC1 / longs),4)}, avg FL = -{Math.Round((result_signal2 / longs),4)}");
       LoggerHelper.LogWarn(this,$"Buy Signals = {longs}"); 
       LoggerHelper.LogWarn(this,$"2_1: candle.Close < candlePrev.Close Filter UP = {Period}, Percent = {percent}%.");
       LoggerHelper.LogWarn(this,$"{InstrumentInfo.Instrument}, {ChartInfo.ChartType}, {ChartInfo.TimeFrame}");
      }
     }
    }
}
