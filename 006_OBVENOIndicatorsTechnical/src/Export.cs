/*
 * Mirrors five child indicators into this indicator's own series, rounded to five decimals, and
 * once per pass writes every bar's candle data plus those series to a text file. The constructor
 * registers the children and adds the output series; OnCalculate copies child values bar by bar
 * and, on reaching the second-to-last bar, rewrites the whole file starting from bar 0.
 */
using System;

using OBVENO.Indicators;
using OBVENO.Indicators.Filters;
using Utils.Common.Logging;
using System.IO;

namespace OBVENO.Indicators.Technical
{
 public class Export : Indicator
 {
        #region Fields
  private readonly SpeedOfTape indi1 = new();
        private readonly SqueezeMomentum indi2 = new();
        private readonly RSI indi3 = new();
        private readonly KAMA indi4 = new();
        private readonly ATR indi5 = new();
        #endregion
  public Export()
   : base(false)
  {
   // Series 0 is the base series, drawn as a histogram; the series added below take indexes 1 to
   // 5, so "Signal" receives the second child's values and "Values1" to "Values3" receive the next
   // three.
   Panel = IndicatorDataProvider.NewPanel;
   ((ValueDataSeries)DataSeries[0]).VisualType = VisualMode.Histogram;
   DataSeries.Add(new ValueDataSeries("Signal") { VisualType = VisualMode.Line });
   Add(indi1);
   Add(indi2);
   Add(indi3);
   Add(indi4);
   Add(indi5);
   indi1.Type = SpeedOfTape.SpeedOfTapeType.Delta;
   DataSeries
    .Add(new ValueDataSeries("Values1"));
   DataSeries
   .Add(new ValueDataSeries("Values2"));
            DataSeries
   .Add(new ValueDataSeries("Values3"));
            DataSeries
   .Add(new ValueDataSeries("Values4"));
   
  }
  protected override void OnCalculate(int bar, decimal value)
  {
   var v1 = Math.Round( indi1[bar], 5);
   DataSeries[0][bar] = v1;
            var v2 = Math.Round(indi2[bar], 5);
            DataSeries[1][bar] = v2;
            var v3 = Math.Round(indi3[bar], 5);
            DataSeries[2][bar] = v3;
            var v4 = Math.Round(indi4[bar], 5);
            DataSeries[3][bar] = v4;
            var v5 = Math.Round(indi5[bar], 5);
            DataSeries[4][bar] = v5;
            // The export runs only when the second-to-last bar is calculated, so a full
            // recalculation writes the file once; the StreamWriter(string) constructor replaces
            // any earlier file at that path.
            if (bar == this.CurrentBar - 2) {
             LoggerHelper.LogInfo(this,"Text");
             try
    {
     StreamWriter sw = new StreamWriter("C:\\test\\test.txt");
     for (int i = 0; i < this.CurrentBar; i = i + 1)
     {
      IndicatorCandle candleTemp = GetCandle(i);
      string time = Convert.ToString(candleTemp.Time);
      string open = Convert.ToString(candleTemp.Open);
      string high = Convert.ToString(candleTemp.High);
      string low = Convert.ToString(candleTemp.Low);
      string close = Convert.ToString(candleTemp.Close);
      string ask = Convert.ToString(candleTemp.Ask);
      string bid = Convert.ToString(candleTemp.Bid);
      string oi = Convert.ToString(candleTemp.OI);
      string ind1 = Convert.ToString(DataSeries[0][i]);
      string ind2 = Convert.ToString(DataSeries[1][i]);
      string ind3 = Convert.ToString(DataSeries[2][i]);
      string ind4 = Convert.ToString(DataSeries[3][i]);
      string ind5 = Convert.ToString(DataSeries[4][i]);
      // Each line holds 13 space-separated fields: time, open, high, low, close, ask, bid and OI,
      // followed by the five series values for that bar.
      sw.WriteLine($"{time} {open} {high} {low} {close} {ask} {bid} {oi} {ind1} {ind2} {ind3} {ind4} {ind5}");
     }
     sw.Close();
    }
    catch (Exception e)
    {
      // An I/O failure is only printed to the console, and the "End" log entry below is still
      // written.
      Console.WriteLine(e.Message);
    }
    LoggerHelper.LogInfo(this,"End");
            }
  }
  protected override void OnInitialize()
  {
   
  }
 }
}
