/*
 * Plots a Parabolic SAR and, on the last bar, replays SAR crossings as alternating long and short
 * entries, each entering at the next bar's open. Each reversal closes the opposite trade and adds
 * its result to the long or short total. It also checks the bars that trade was held for, to build
 * a bad-signal count. The totals and per-trade averages go to the log.
 */
using System;

using OBVENO.Indicators;
using OBVENO.Indicators.Filters;
using Utils.Common.Logging;

namespace OBVENO.Indicators.Technical
{
    public class Example2_12Para : Indicator
    {
     private readonly ParabolicSAR parabolic = new ParabolicSAR();
     public Example2_12Para()
         : base(false)
     {
     Add(parabolic);
     }
     protected override void OnCalculate(int bar, decimal value)
     {
      var v1 = Math.Round(parabolic[bar], 5);
      DataSeries[0][bar] = v1;
      decimal buy = 0;
      decimal sell = 0;
      decimal result1 = 0;
      decimal result2 = 0;
      int t1=0;
      int t2=0;
      // Position flag: 1 after a buy, -1 after a sell and 0 before the first signal, so two buys
      // or two sells never occur in a row.
      int havebuy=0;
      int buyupsell=0;
      int sellupbuy=0;
      int bad=0;
      if (bar == this.CurrentBar-1)
      {
      // The loop stops 2 bars before the end so that GetCandle(i + 1), read for the entry open,
      // stays in range.
      for(int i=2;i<this.CurrentBar-2; i++)
       {
        // A buy fires when the SAR was at or above the close on the previous bar and is below the
        // close on this one.
        if (Convert.ToDecimal(DataSeries[0][i]) < GetCandle(i).Close & Convert.ToDecimal(DataSeries[0][i-1]) >= GetCandle(i-1).Close & havebuy!=1)
         {
          t1 = t1 + 1;
          buy = GetCandle(i + 1).Open;
          havebuy=1;
          buyupsell = i + 1;
          // A sell price of 0 means no short has been opened yet, so the first buy adds no short
          // result.
          if (sell != 0) result2 = result2 + sell - buy;
          LoggerHelper.LogInfo(this, $"{GetCandle(i).Time} Buy Signal {buy}. Результат по шорту \t{sell - buy}");
          
          if (sell != 0)
          {
            bool find4 = true;
            // The earlier sell counts as bad when no bar from its entry up to this bar has a High
            // above the sell price.
            for(int jjj=sellupbuy;jjj<i;jjj++)
            {
            if (GetCandle(jjj).High > sell) find4 = false;
            }
          
            if (find4)
            {
                  LoggerHelper.LogInfo(this, $"{GetCandle(sellupbuy).Time} Bad Sell Signal");
               bad++;
            }
          }
         }

        if (Convert.ToDecimal(DataSeries[0][i]) > GetCandle(i).Close & Convert.ToDecimal(DataSeries[0][i-1]) <= GetCandle(i-1).Close & havebuy!=-1)
         {
          t2 = t2 + 1;
          
          sell = GetCandle(i + 1).Open;
          havebuy=-1;
          sellupbuy=i+1;
          if (buy != 0) result1 = result1 + sell - buy;
          LoggerHelper.LogInfo(this, $"{GetCandle(i).Time} Sell Signal {sell}. Результат по лонгу \t{sell - buy}");
            if (buy != 0)
            {
             bool find3 = true;
             for(int jj=buyupsell;jj<i;jj++)
             {
            if (GetCandle(jj).Low < buy) find3 = false;
             }
          
             if (find3)
             {
              LoggerHelper.LogInfo(this, $"{GetCandle(buyupsell).Time} Bad Buy Signal");
              bad++;
             }
            }
         }

       }
      try
      {
       // With no signals the percentage is reported as 0.
       LoggerHelper.LogInfo(this,$"Итого. Процент плохих сигналов {(t1 + t2 == 0 ? 0 : 100*bad / (t1+t2))} ");
       LoggerHelper.LogInfo(this,$"Итого. Результат по лонгу {result1} / {t1} по шорт {result2} / {t2}");
       // A zero count of longs or shorts is reported as 0 per trade.
       LoggerHelper.LogInfo(this,$"Итого. Результат на 1 лонг {(t1 == 0 ? 0 : Math.Round((result1 / (decimal)t1),3))} на 1 шорт {(t2 == 0 ? 0 : Math.Round((result2 / (decimal)t2),3))}");
      }
      catch (Exception)
      {
          throw;
      }
     }
     }
    }
}
