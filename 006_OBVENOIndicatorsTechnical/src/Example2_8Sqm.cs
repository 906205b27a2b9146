/*
 * Wraps a SqueezeMomentum indicator and, on the last bar, replays its output series as trades. A
 * buy opens where the off series first turns positive after both on and off were zero. A sell
 * opens where the sell arrow first turns negative after both arrows were zero. Each trade closes
 * at the first later bar that meets the matching flat condition. The close-to-close result of
 * longs and shorts goes into one running total, which is logged per trade. Settings flow into the
 * nested indicator only in the constructor, except KCFactor, whose setter writes straight through.
 */
using System;
using System.ComponentModel.DataAnnotations;

using OBVENO.Indicators.Attributes;
using OBVENO.Indicators.Filters;

using Utils.Common.Attributes;
using Utils.Common.Logging;

namespace OBVENO.Indicators.Technical
{
    public class Example2_8Sqm : Indicator
    {
        #region Shared properties
        /// <summary>
        /// Defaults that the constructor copies into the nested SqueezeMomentum.
        /// </summary>
        private int _bbperiod = 16;
        private decimal _bbfactor = 1.5m;

        private int _kcperiod = 16;
        private decimal _kcfactor = 1.5m;

        /// <summary>
        /// Values of zero or less are ignored. Otherwise the field is stored and RecalculateValues
        /// is called.
        /// </summary>
        public int BBPeriod
        {
            get => _bbperiod;
            set
            {
                if (value <= 0)
                    return;

                _bbperiod = value;
                RecalculateValues();
            }
        }

        public decimal BBFactor
        {
            get => _bbfactor;
            set
            {
                if (value <= 0)
                    return;

                _bbfactor = value;
                RecalculateValues();
            }
        }

        public int KCPeriod
        {
            get => _kcperiod;
            set
            {
                if (value <= 0)
                    return;

                _kcperiod = value;
                RecalculateValues();
            }
        }

        /// <summary>
        /// This setter forwards the value straight to the nested indicator with no check. _kcfactor
        /// is not changed, so the getter keeps returning the value set in the field initializer,
        /// and RecalculateValues is not called.
        /// </summary>
        public decimal KCFactor
        {
            get => _kcfactor;

            set
            {
                _indi1.KCMultFactor = value;
            }
        }

        #endregion

        #region Nested indicators
        private readonly SqueezeMomentum _indi1 = new SqueezeMomentum();
        #endregion

        #region Constructor
        public Example2_8Sqm()
            : base(false)
        {
            // Registration comes first, then the four settings are copied from the fields into the
            // nested indicator.
            Add(_indi1); // 1st indi added to THIS. Call it for parameters adjustment. 
            _indi1.BBPeriod = _bbperiod;
            _indi1.BBMultFactor = _bbfactor;
            _indi1.KCPeriod = _kcperiod;
            _indi1.KCMultFactor = _kcfactor;
        }

        #endregion

        #region Protected methods

        protected override void OnCalculate(int bar, decimal value)
        {

            // The indices 0–6 follow the order of the nested indicator's DataSeries. upperBB is
            // read into a local but not used below.
            var sqzOn = (ValueDataSeries)_indi1.DataSeries[0];
            var sqzOff = (ValueDataSeries)_indi1.DataSeries[1];
            var sqzBuyArrow = (ValueDataSeries)_indi1.DataSeries[2];
            var sqzSellArrow = (ValueDataSeries)_indi1.DataSeries[3];
            var sqzBuyPos = (ValueDataSeries)_indi1.DataSeries[4];
            var sqzSellPos = (ValueDataSeries)_indi1.DataSeries[5];
            var upperBB = (ValueDataSeries)_indi1.DataSeries[6];

            // Only the final bar starts the replay, so each pass walks the full history once.
            if (bar == CurrentBar - 1)
            {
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

                int buySignalCount = 0;
                int sellSignalCount = 0;

                // Only TotalProfitClose is added to in this file. The other totals are used only
                // by the summary lines at the end.
                decimal TotalProfitHigh = 0;

                decimal TotalProfitClose = 0;

                decimal TotalStopLow = 0;

                decimal TotalProfitHigh3 = 0;

                decimal TotalProfitClose3 = 0;

                decimal TotalStopLow3 = 0;

                decimal TotalProfitHigh20 = 0;

                decimal TotalProfitClose20 = 0;

                decimal TotalStopLow20 = 0;


                // первый проход по исходным данным


                #region Times and Open price EDIT from FIRST bar (3 in this case)

                try
                {
                    // Starting at 3 keeps the i - 1 reads valid. The bound stops two bars before
                    // the end, leaving room for an exit bar before CurrentBar - 1.
                    for (var i = 3; i < CurrentBar - 2; i++)
                    {

                        var currentCandle = GetCandle(i);

                        // A buy needs off > 0 on this bar with both on and off at zero on the
                        // previous bar. The non-short-circuit & still evaluates every index.
                        if ((sqzOff)[i] > 0m &  (sqzOff)[i - 1] == 0m & (sqzOn)[i - 1] == 0m)
                        {

                            buySignalCount++;

                            this.LogInfo($"{currentCandle.Time} Buy Signal #{buySignalCount} EnterPrice={currentCandle.Close}");

                            try
                            {
                                // The scan starts at the entry bar itself. If no bar meets the
                                // exit test before CurrentBar - 1, the trade adds nothing to the
                                // total.
                                for (var s = i; s < CurrentBar - 1; s++) //Need one bar before OFF 
                                {

                                    // A long exits on the first bar where both arrows were zero
                                    // one bar earlier and both on and off are zero now. Exit minus
                                    // entry close is the profit.
                                    if ((sqzBuyArrow)[s - 1] == 0 & (sqzSellArrow)[s - 1] == 0 & (sqzOn)[s] == 0 & (sqzOff)[s] == 0)
                                    {

                                        TotalProfitClose += GetCandle(s).Close - GetCandle(i).Close;

                                        this.LogInfo($"{GetCandle(s).Time} Exit Buy #{buySignalCount} ExitPrice={GetCandle(s).Close} profit={GetCandle(s).Close - GetCandle(i).Close} Net={TotalProfitClose}");

                                        break;

                                    }


                                }

                            }
                            catch
                            {
                                this.LogWarn("Error");
                            }

                        }



                        // This check runs independently of the buy check, so one bar can open both
                        // a long and a short.
                        if ((sqzSellArrow)[i] < 0 &  (sqzSellArrow)[i - 1] == 0 & (sqzBuyArrow)[i - 1] == 0)
                        {
                            sellSignalCount++;

                        this.LogInfo($"{currentCandle.Time} Sell Signal #{sellSignalCount} EnterPrice={currentCandle.Close}");

                        try
                        {
                            for (int f = i; f < CurrentBar - 1; f++) //Need one bar before OFF 
                            {
                                // A short exits on the first bar where both on and off were zero
                                // one bar earlier and both arrows are zero now. This is the buy
                                // rule with the two pairs of series swapped.
                                if ((sqzOn)[f - 1] == 0 & (sqzOff)[f - 1] == 0 & (sqzBuyArrow)[f] == 0 & (sqzSellArrow)[f] == 0)
                                {

                                        // Short results go into the same total as longs, with the
                                        // entry-minus-exit sign.
                                        TotalProfitClose += GetCandle(i).Close - GetCandle(f).Close;


                                        // The log text still says "Exit Buy", but it carries the
                                        // sell count and the short-side profit.
                                        this.LogInfo($"{GetCandle(f).Time} Exit Buy #{sellSignalCount} ExitPrice={GetCandle(f).Close} profit={GetCandle(i).Close - GetCandle(f).Close} Net={TotalProfitClose}");

                                    break;

                                }


                            }

                        }
                        catch
                        {
                            this.LogWarn("Error");
                        }

                    }
                    }
                }
                catch
                {
                    // An exception outside the inner try ends the whole replay; counts and totals
                    // keep whatever they had reached.
                    this.LogWarn("Error2");
                }
                #endregion

                // Each line prints only when its stop total is non-zero, which also keeps the PF
                // division away from zero.
                if (buySignalCount != 0 & TotalStopLow20 != 0) this.LogWarn($"Longs Hold=15: PF={Math.Round(TotalProfitHigh20 / TotalStopLow20, 2)} avg FH = {Math.Round(TotalProfitHigh20 / buySignalCount, 4)}. avg FC = {Math.Round(TotalProfitClose20 / buySignalCount, 4)}, avg FL = -{Math.Round(TotalStopLow20 / buySignalCount, 4)}");
                if (buySignalCount != 0 & TotalStopLow3 != 0) this.LogWarn($"Longs Hold=5: PF={Math.Round(TotalProfitHigh3 / TotalStopLow3, 2)} avg FH = {Math.Round(TotalProfitHigh3 / buySignalCount, 4)}. avg FC = {Math.Round(TotalProfitClose3 / buySignalCount, 4)}, avg FL = -{Math.Round(TotalStopLow3 / buySignalCount, 4)}");
                if (buySignalCount != 0 & TotalStopLow != 0) this.LogWarn($"Longs Hold=1: PF={Math.Round(TotalProfitHigh / TotalStopLow, 2)} avg FH = {Math.Round(TotalProfitHigh / buySignalCount, 4)}. avg FC = {Math.Round(TotalProfitClose / buySignalCount, 4)}, avg FL = -{Math.Round(TotalStopLow / buySignalCount, 4)}");


                this.LogWarn($"Buy Signals = {buySignalCount} Sell Signals = {sellSignalCount} ");
                // This reads instrument and chart details through InstrumentInfo and ChartInfo.
                this.LogWarn($"{InstrumentInfo.Instrument}, {ChartInfo.ChartType}, {ChartInfo.TimeFrame}");
            }
        }
        #endregion
    }
}
