/*
 * Draws an upper and a lower pivot line and, on the last bar, replays breakouts through them as a
 * long/short system whose results go to the log. A pivot high is the bar Rightbars back when its
 * High is the highest in a window of Leftbars + Rightbars + 1 bars. The upper line then jumps to
 * that High plus Calibre and otherwise carries forward, and the lower line mirrors this with the
 * Lows. The replay keeps its running state in fields and clears them before each pass.
 */
using System;

using OBVENO.Indicators;
using OBVENO.Indicators.Filters;
using Utils.Common.Logging;

namespace OBVENO.Indicators.Technical
{
    public class Example2_13RevPivot : Indicator
    {
     private readonly Highest highline = new Highest();
     private readonly Lowest lowline = new Lowest();
     private readonly EMA average = new EMA();
     private int leftbars=6;
     private int rightbars=3;
     public int Leftbars{
      get
     {
      return leftbars;
     }
     set
     {
      leftbars=value;
      RecalculateValues();
     }
     }
     public int Rightbars{
      get
     {
      return rightbars;
     }
     set
     {
      rightbars=value;
      RecalculateValues();
     }
     }

     private decimal calibre=new decimal(0);
     public decimal Calibre{
      get
     {
      return calibre;
     }
     set
     {
      calibre=value;
      RecalculateValues();
     }
     }
     private decimal kupleno=new decimal(0);
     private decimal prodano=new decimal(0);
     private decimal result1=new decimal(0);
     private decimal result2=new decimal(0);
     private int longs=0;
     private int shorts=0;
     /// <summary>
     /// Replay position: 0 is flat, 1 is long and 2 is short; an entry fires only when the system
     /// is not already in that position.
     /// </summary>
     private int position=0;
     private decimal[] arr_h=new decimal[10];
     private decimal[] arr_l=new decimal[10];

     public Example2_13RevPivot()
         : base(false)
     {
     Add(highline);
     Add(lowline);
     Add(average);
     average.Period = 100;
     ((ValueDataSeries)DataSeries[0]).Name = "Upper Line";
     DataSeries.Add(new ValueDataSeries("Bottom Line"));
     }
     protected override void OnCalculate(int bar, decimal value)
     {
      var high= highline[bar];
      var low= lowline[bar];

      // Until enough bars exist for a full window, both lines take the values of the Highest and
      // Lowest children.
      if (!(bar >leftbars+rightbars))
      {
       DataSeries[0][bar] = high;
       DataSeries[1][bar] = low;
      }
      

      if (bar >leftbars+rightbars & bar<=this.CurrentBar-1 )
      {
       int high_exce=0;
       // The search is seeded with the Close. If no High in the window exceeds it, high_exce stays
       // 0, which with the default bar counts never equals bar - rightbars, so the line carries
       // over.
       decimal high_max=GetCandle(bar).Close;
       // Example with the defaults 6 and 3: at bar 20 the window runs from bar 20 down to bar 11,
       // and the upper line moves only when the highest High is at bar 17. Scanning newest first
       // with a strict comparison keeps the newest of equal highs.
       for (int j =bar; j>bar-(rightbars+leftbars+1);j=j-1)
       {
        if(GetCandle(j).High > high_max)
         {
          high_exce = j;
          high_max=GetCandle(j).High;
         }
       }
       if(high_exce == bar-rightbars) DataSeries[0][bar]=GetCandle(bar-rightbars).High+calibre;
       else DataSeries[0][bar]=DataSeries[0][bar-1];

       int low_exce=0;
       decimal low_max=GetCandle(bar).Close;
       for (int j =bar; j>bar-(rightbars+leftbars+1);j=j-1)
       {
        if(GetCandle(j).Low < low_max)
         {
          low_exce = j;
          low_max=GetCandle(j).Low;
         }
       }
       if(low_exce == bar-rightbars) DataSeries[1][bar]=GetCandle(bar-rightbars).Low-calibre;
       else DataSeries[1][bar]=DataSeries[1][bar-1];

      
      }
      
      
       // The replay starts from scratch on the last bar, so results never build up across
       // recalculations.
       if (bar==this.CurrentBar-1) 
       {
        position=0;
        kupleno=0;
        prodano=0;
        result1=0;
        result2=0;
        longs=0;
        shorts=0;
        for(int i=leftbars+rightbars;i<this.CurrentBar-2; i++)
       {
        decimal dataSeriesHigh = Convert.ToDecimal(DataSeries[0][i]);
        decimal dataSeriesLow = Convert.ToDecimal(DataSeries[1][i]);
        // A long opens at the upper line when the bar's range strictly straddles it; the entry
        // price is the line value, not a candle price.
        if ((GetCandle(i).Low < dataSeriesHigh) & (GetCandle(i).High > dataSeriesHigh) & position != 1)
         {
          longs=longs+1;
          kupleno=dataSeriesHigh;
          position=1;
          // A zero short price means no short has been opened yet, so the first long adds no short
          // result.
          if (prodano != decimal.Zero) result2=result2 + prodano-kupleno;
          LoggerHelper.LogInfo(this,$"{GetCandle(i).Time} Buy Signal. Результат по шорту \t{prodano-kupleno}");
         }
       if ((GetCandle(i).Low < dataSeriesLow) & (GetCandle(i).High > dataSeriesLow) & (position != 2))
        {
         shorts=shorts+1;
         prodano=dataSeriesLow;
         position=2;
         // The long result is the short entry price minus the last long entry price; it is skipped
         // until a long exists.
         if (kupleno != decimal.Zero) result1=result1 + prodano-kupleno;
         LoggerHelper.LogInfo(this,$"{GetCandle(i).Time} Sell Signal. Результат по лонгу \t{prodano-kupleno}");
        }
       }
       try
       {
        // A zero count of longs or shorts gives a per-trade result of 0.
        LoggerHelper.LogInfo(this,$"Итого. Результат на 1 лонг {(longs == 0 ? 0m : Math.Round(result1/(decimal)longs,3))} на 1 шорт {(shorts == 0 ? 0m : Math.Round(result2/(decimal)shorts,3))}");
        LoggerHelper.LogInfo(this,$"Итого. Результат по лонгу {result1} / {longs} по шорт {result2} / {shorts}");
        LoggerHelper.LogInfo(this,$"Итого. Результат Net {result1+result2} / {longs+shorts}");
       }
        catch (Exception)
       {
          throw;
       }
       }
    }

   }
}
