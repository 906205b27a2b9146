/*
 * Folds closed trades, one at a time, into four running statistics: the sum of losses, the total
 * PnL, a count of close days, and the largest relative drawdown of cumulative PnL. Each OnProcess
 * builds its new result from the current Value, and the stateful classes reset their fields in
 * OnClear.
 */
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Properties;
using OBVENO.DataFeedsCore.Statistics;
using System;
using Utils.Common.Localization;

[LocalizedDisplayName(typeof(Resources), "LossPnL")]
internal sealed class LossPnLStatistic : StatisticsParameter
{
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        // Only negative PnL is added, so a zero or profitable trade leaves the result unchanged.
        return (trade.PnL >= decimal.Zero) ? base.Value : (base.Value + trade.PnL);
    }
}

[LocalizedDisplayName(typeof(Resources), "TotalPnL")]
internal sealed class TotalPnLStatistic : StatisticsParameter
{
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
       return Value  + trade.PnL;
    }
}

[LocalizedDisplayName(typeof(Resources), "TotalDays")]
internal sealed class TotalDaysStatistic : StatisticsParameter
{
    private DateTime lastDay = DateTime.MinValue;

    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        DateTime closeDay = trade.CloseTime.Date;
        // Only a change of day is counted, so trades must arrive grouped by close day: days A, A,
        // B, A give 3.
        if (lastDay == closeDay)
        {
            return this.Value;
        }
        this.lastDay = closeDay;
        return this.Value + decimal.One;
    }

    protected override void OnClear()
    {
        this.lastDay = DateTime.MinValue;
    }
}

[LocalizedDisplayName(typeof(Resources), "MaxRelativeDrawdown")]
internal sealed class MaxRelativeDrawdownStatistic : StatisticsParameter
{
    private decimal cumulativePnL;
    private decimal peakPnL;

    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        this.cumulativePnL += trade.PnL;
        this.peakPnL = Math.Max(this.peakPnL, this.cumulativePnL);
        // Example: PnL +100 then -40 gives peak 100 and cumulative 60, so the drawdown is 0.4. The
        // result stays 0 while the peak is zero.
        return Math.Max(this.Value, ((this.peakPnL - this.cumulativePnL) != decimal.Zero) && (this.peakPnL != decimal.Zero) ? ((this.peakPnL - this.cumulativePnL) / this.peakPnL) : decimal.Zero);
    }

    protected override void OnClear()
    {
        this.cumulativePnL = decimal.Zero;
        this.peakPnL = decimal.Zero;
    }
}
