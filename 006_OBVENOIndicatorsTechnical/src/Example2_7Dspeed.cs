/*
 * Adds a SpeedOfTape indicator in Delta mode and, on the last bar, scans the history for bars
 * where its value jumped by more than Change over the previous bar. For each such bar it adds up
 * favourable and adverse moves from the signal close to later bars, at three horizons. It then
 * logs a profit factor and per-signal averages for each horizon. All totals are locals, so each
 * pass starts from zero. The Ask and Bid averages are computed before the scan.
 */
using System;
using System.ComponentModel.DataAnnotations;

using OBVENO.Indicators.Attributes;
using OBVENO.Indicators.Filters;

using Utils.Common.Attributes;
using Utils.Common.Logging;

namespace OBVENO.Indicators.Technical
{
    public class Example2_7Dspeed : Indicator
    {
        #region Fields
        /// <summary>
        /// Feeds only the biggerAsk and biggerBid values computed in the scan, which the signal
        /// test does not read.
        /// </summary>
        int percent = 20;
        int _period;
        int _change;

        private readonly SpeedOfTape _tape1 = new SpeedOfTape();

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
        /// Values of zero or less are ignored, leaving the previous period in place.
        /// </summary>
        public int Period
        {
            get => _period;
            set
            {
                if (value <= 0)
                    return;

                _period = value;
                RecalculateValues();
            }
        }

        /// <summary>
        /// Minimum one-bar rise in the tape value that counts as a signal. Values of zero or less
        /// are ignored.
        /// </summary>
        public int Change
        {
            get => _change;
            set
            {
                if (value <= 0)
                    return;

                _change = value;
                RecalculateValues();
            }
        }

        #endregion

        #region Constructor
        public Example2_7Dspeed()
            : base(false)
        {
            Period = 3;
            Change = 100;

            // The nested indicator is registered before its type is set to Delta. OnCalculate
            // reads its values by bar index through tap1.
            Add(_tape1);
            _tape1.Type = SpeedOfTape.SpeedOfTapeType.Delta;
        }

        #endregion

        #region Protected methods

        protected override void OnCalculate(int bar, decimal value)
        {
            var tap1 = _tape1;

            // Everything below runs once, on the final bar.
            if (bar == CurrentBar - 1)
            {
                // первый проход по исходным данным


                decimal avgAsk = 0;
                decimal avgBid = 0;

                for (int i = 0; i < CurrentBar; i++)
                {
                    var candle = GetCandle(i);
                    avgAsk = avgAsk + candle.Ask;
                    avgBid = avgBid + candle.Bid;
                }

                avgAsk = avgAsk / CurrentBar;
                avgBid = avgBid / CurrentBar;

                // These three groups hold sums for the one-bar, three-bar and twenty-bar horizons.
                // Stop sums are stored as positive distances below the signal close.
                int SignalCount = 0;

                decimal TotalProfitHigh = 0;

                decimal TotalProfitClose = 0;

                decimal TotalStopLow = 0;



                decimal TotalProfitHigh3 = 0;

                decimal TotalProfitClose3 = 0;

                decimal TotalStopLow3 = 0;

                decimal TotalProfitHigh20 = 0;

                decimal TotalProfitClose20 = 0;

                decimal TotalStopLow20 = 0;




                // второй проход по исходным данным

                for (var i = 2; i < CurrentBar - 23; i++)
                {


                    var currentCandle = GetCandle(i);
                    var prevCandle = GetCandle(i - 1);

                    decimal biggerAsk = avgAsk * (100 + percent) / 100;
                    decimal biggerBid = avgBid * (100 + percent) / 100;

                    var comparison = Convert.ToDecimal(DataSeries[0][i]);

                    var prevComparison = Convert.ToDecimal(DataSeries[0][i - 1]);


                    // Worked example: tape values 340 then 460 differ by 120, which passes the
                    // default Change of 100.
                    if ((tap1[i] - tap1[i - 1]) > Change)
                    {
                        SignalCount++;

                        this.LogInfo($"{currentCandle.Time}");


                        // If any candle read fails, a warning is logged. SignalCount is already
                        // incremented, and totals added before the failure stay.
                        try
                        {
                            var nextCandle = GetCandle(i + 1);  // If we enter at Close of Signal Bar
                            var next3Candle = GetCandle(i + 3);  // If we need stopLoss for 2 bars
                            var next20Candle = GetCandle(i + 20);



                            TotalProfitHigh += nextCandle.High - currentCandle.Close;
                            TotalStopLow += currentCandle.Close - nextCandle.Low;
                            TotalProfitClose += nextCandle.Close - currentCandle.Close;

                            // This horizon looks only at bars i+1 and i+3; bar i+2 is not read.
                            TotalProfitHigh3 += Math.Max(nextCandle.High, next3Candle.High) - currentCandle.Close;
                            TotalProfitClose3 += next3Candle.Close - currentCandle.Close;
                            TotalStopLow3 += currentCandle.Close - Math.Min(next3Candle.Low, nextCandle.Low);

                            // The twenty-bar figures use only bars i+1, i+3 and i+20, not every
                            // bar in between.
                            TotalProfitHigh20 += Math.Max(Math.Max(nextCandle.High, next3Candle.High), next20Candle.High) - currentCandle.Close;
                            TotalProfitClose20 += next20Candle.Close - currentCandle.Close;
                            TotalStopLow20 += currentCandle.Close - Math.Min(Math.Min(next3Candle.Low, nextCandle.Low), next20Candle.Low);
                        }
                        catch
                        {
                            this.LogWarn("Error");
                        }
                    }


                }


                // PF is favourable over adverse. For example, 30 / 12 gives 2.5. Checking the stop
                // total for zero also keeps the division safe. The "Hold=5" line below reports the
                // three-bar sums.
                if (SignalCount != 0 & TotalStopLow20 != 0) this.LogWarn($"Longs Hold=20: PF={Math.Round(TotalProfitHigh20 / TotalStopLow20, 2)} avg FH = {Math.Round(TotalProfitHigh20 / SignalCount, 4)}. avg FC = {Math.Round(TotalProfitClose20 / SignalCount, 4)}, avg FL = -{Math.Round(TotalStopLow20 / SignalCount, 4)}");
                if (SignalCount != 0 & TotalStopLow3 != 0) this.LogWarn($"Longs Hold=5: PF={Math.Round(TotalProfitHigh3 / TotalStopLow3, 2)} avg FH = {Math.Round(TotalProfitHigh3 / SignalCount, 4)}. avg FC = {Math.Round(TotalProfitClose3 / SignalCount, 4)}, avg FL = -{Math.Round(TotalStopLow3 / SignalCount, 4)}");
                if (SignalCount != 0 & TotalStopLow != 0) this.LogWarn($"Longs Hold=1: PF={Math.Round(TotalProfitHigh / TotalStopLow, 2)} avg FH = {Math.Round(TotalProfitHigh / SignalCount, 4)}. avg FC = {Math.Round(TotalProfitClose / SignalCount, 4)}, avg FL = -{Math.Round(TotalStopLow / SignalCount, 4)}");


                // Logged even when no signal was found.
                this.LogWarn($"Buy Signals = {SignalCount} ");
                this.LogWarn($"{Instrument}, {ChartType}, {TimeFrame}");
            }
        }
        #endregion
    }
}
