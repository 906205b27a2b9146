/*
 * Computes trading statistics one closed trade at a time. Each parameter class returns its next
 * value from the current Value and its own running fields in OnProcess, and resets those fields in
 * OnClear. Several are paired: profit and loss counts, day counts and averages, while drawdown and
 * recovery factor each keep the same balance-and-peak state. TradeTimeStamper separately gives
 * trades that share a time on one security distinct times by adding ticks.
 */
using System;
using System.Collections.Generic;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Properties;
using OBVENO.DataFeedsCore.Statistics;
using Utils.Common.Collections;
using Utils.Common.Localization;

[LocalizedDisplayName(typeof(Resources), "ProfitTrades")]
internal sealed class ProfitTradesParameter : StatisticsParameter
{
    /// <summary>
    /// Only a strictly positive PnL counts, so a break-even trade adds to neither this count nor
    /// the loss-trade count.
    /// </summary>
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        return trade.PnL > decimal.Zero ? Value + decimal.One : Value;
    }
}

[LocalizedDisplayName(typeof(Resources), "MaxDrawdown")]
internal sealed class MaxDrawdownParameter : StatisticsParameter
{
    private decimal _balance;

    private decimal _peak;

    /// <summary>
    /// Balance and peak both start at zero, so losses before any gain already count as drawdown.
    /// Example: PnL +100, -30, -50, +200 gives balances 100, 70, 20, 220 with peak 100 until the
    /// last trade, so drawdowns are 0, 30, 80, 0 and the result is 80.
    /// </summary>
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        _balance += trade.PnL;
        _peak = Math.Max(_peak, _balance);
        return Math.Max(Value, _peak - _balance);
    }

    protected override void OnClear()
    {
        _balance = default(decimal);
        _peak = default(decimal);
    }
}

[LocalizedDisplayName(typeof(Resources), "ProfitDays")]
internal sealed class ProfitDaysParameter : StatisticsParameter
{
    private decimal _dayPnL;

    private DateTime _day;

    private bool _isProfitDay;

    /// <summary>
    /// The count follows the sign of each day's running total, adding or taking back one as the
    /// total crosses zero. Example on one day: +10 starts the day as a profit (+1), -15 makes it -5
    /// (-1), +20 makes it 15 (+1). Trades of a day must arrive together, since only the last day is
    /// remembered and a revisited day counts again.
    /// </summary>
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        if (_day != trade.CloseTime.Date) {
            _dayPnL = trade.PnL;
            _day = trade.CloseTime.Date;
            _isProfitDay = _dayPnL > decimal.Zero;
            return _isProfitDay ? (Value + decimal.One) : Value;
        }

        _dayPnL += trade.PnL;
        if (_isProfitDay) {
            _isProfitDay = _dayPnL > decimal.Zero;
            return _isProfitDay ? Value : (Value - decimal.One);
        }

        _isProfitDay = _dayPnL > decimal.Zero;
        return _isProfitDay ? (Value + decimal.One) : Value;
    }

    protected override void OnClear()
    {
        _dayPnL = decimal.Zero;
        // MinValue makes the first trade's date differ from the stored day, so it starts a new
        // day.
        _day = DateTime.MinValue;
        _isProfitDay = false;
    }
}

[LocalizedDisplayName(typeof(Resources), "TotalTrades")]
internal sealed class TotalTradesParameter : StatisticsParameter
{
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        return Value + decimal.One;
    }
}

[LocalizedDisplayName(typeof(Resources), "Commission")]
internal sealed class CommissionParameter : StatisticsParameter
{
    /// <summary>
    /// A trade with no commission adds zero.
    /// </summary>
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        decimal result = Value;
        decimal? commission = trade.Commission;
        return result + (commission ?? decimal.Zero);
    }
}

[LocalizedDisplayName(typeof(Resources), "ProfitPnL")]
internal sealed class ProfitPnLParameter : StatisticsParameter
{
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        return trade.PnL > decimal.Zero ? (Value + trade.PnL) : Value;
    }
}

[LocalizedDisplayName(typeof(Resources), "AvgProfit")]
internal sealed class AverageProfitParameter : StatisticsParameter
{
    private decimal _profitSum;

    private decimal _profitCount;

    /// <summary>
    /// Break-even and losing trades leave Value unchanged, so it stays at its current value until
    /// the first profitable trade.
    /// </summary>
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        if (trade.PnL <= decimal.Zero) {
            return Value;
        }

        _profitSum += trade.PnL;
        _profitCount += decimal.One;
        return _profitSum / _profitCount;
    }

    protected override void OnClear()
    {
        _profitSum = default(decimal);
        _profitCount = default(decimal);
    }
}

[LocalizedDisplayName(typeof(Resources), "RecoveryFactor")]
internal sealed class RecoveryFactorParameter : StatisticsParameter
{
    private decimal _balance;

    private decimal _peak;

    private decimal _maxDrawdown;

    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        _balance += trade.PnL;
        _peak = Math.Max(_peak, _balance);
        _maxDrawdown = Math.Max(_maxDrawdown, _peak - _balance);
        // The ratio is zero until some drawdown exists, and Abs makes a negative balance give a
        // positive ratio too. Example: balance 220 after a maximum drawdown of 80 gives 2.75.
        return (_maxDrawdown == decimal.Zero) ? decimal.Zero : Math.Abs(_balance / _maxDrawdown);
    }

    protected override void OnClear()
    {
        _balance = default(decimal);
        _peak = default(decimal);
        _maxDrawdown = default(decimal);
    }
}

[LocalizedDisplayName(typeof(Resources), "AvgLoss")]
internal sealed class AverageLossParameter : StatisticsParameter
{
    private decimal _lossSum;

    private decimal _lossCount;

    /// <summary>
    /// Break-even trades count here as losses, so the average is zero or negative, and it moves
    /// toward zero when such trades arrive.
    /// </summary>
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        if (trade.PnL > decimal.Zero) {
            return Value;
        }

        _lossSum += trade.PnL;
        _lossCount += decimal.One;
        return _lossSum / _lossCount;
    }

    protected override void OnClear()
    {
        _lossSum = default(decimal);
        _lossCount = default(decimal);
    }
}

[LocalizedDisplayName(typeof(Resources), "ProfitFactor")]
internal sealed class ProfitFactorParameter : StatisticsParameter
{
    private decimal _grossProfit;

    private decimal _grossLoss;

    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        // A break-even trade goes to the loss branch but changes nothing. The factor stays zero
        // until a loss exists. Example: gross profit 300 and gross loss -100 give 3.
        if (trade.PnL > decimal.Zero) {
            _grossProfit += trade.PnL;
        } else {
            _grossLoss += trade.PnL;
        }

        return (_grossLoss == decimal.Zero) ? decimal.Zero : Math.Abs(_grossProfit / _grossLoss);
    }

    protected override void OnClear()
    {
        _grossProfit = default(decimal);
        _grossLoss = default(decimal);
    }
}

[LocalizedDisplayName(typeof(Resources), "LossDays")]
internal sealed class LossDaysParameter : StatisticsParameter
{
    private decimal _dayPnL;

    private DateTime _day;

    private bool _isLossDay;

    /// <summary>
    /// Mirrors the profit-day count with a strictly negative daily total, so a day whose total ends
    /// at zero counts in neither.
    /// </summary>
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        if (_day != trade.CloseTime.Date) {
            _dayPnL = trade.PnL;
            _day = trade.CloseTime.Date;
            _isLossDay = _dayPnL < decimal.Zero;
            return _isLossDay ? (Value + decimal.One) : Value;
        }

        _dayPnL += trade.PnL;
        if (_isLossDay) {
            _isLossDay = _dayPnL < decimal.Zero;
            return _isLossDay ? Value : (Value - decimal.One);
        }

        _isLossDay = _dayPnL < decimal.Zero;
        return _isLossDay ? (Value + decimal.One) : Value;
    }

    protected override void OnClear()
    {
        _dayPnL = decimal.Zero;
        _day = DateTime.MinValue;
        _isLossDay = false;
    }
}

[LocalizedDisplayName(typeof(Resources), "AvgPnL")]
internal sealed class AveragePnLParameter : StatisticsParameter
{
    private decimal _pnlSum;

    private int _count;

    /// <summary>
    /// Every trade counts, including break-even ones. Example: +30, -10, 0 give 20 / 3.
    /// </summary>
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        _count++;
        _pnlSum += trade.PnL;
        return _pnlSum / (decimal)_count;
    }

    protected override void OnClear()
    {
        _pnlSum = default(decimal);
        _count = 0;
    }
}

[LocalizedDisplayName(typeof(Resources), "LossTrades")]
internal sealed class LossTradesParameter : StatisticsParameter
{
    protected override decimal OnProcess(HistoryMyTrade trade)
    {
        return trade.PnL < decimal.Zero ? (Value + decimal.One) : Value;
    }
}

/// <summary>
/// Trades arriving in order with the same time on one security get 0, 1, 2… ticks added, so the
/// first keeps its time and the third moves by two ticks.
/// </summary>
internal sealed class TradeTimeStamper
{
    private sealed class SecurityTimeState
    {
        private DateTime _lastTime;

        private int _counter;

        public DateTime GetLastTime()
        {
            return _lastTime;
        }

        public void SetLastTime(DateTime value)
        {
            _lastTime = value;
        }

        public int GetCounter()
        {
            return _counter;
        }

        public void SetCounter(int value)
        {
            _counter = value;
        }
    }

    private readonly Dictionary<Security, SecurityTimeState> _states = new Dictionary<Security, SecurityTimeState>();

    public void StampTrade(Trade trade)
    {
        if (trade == null) {
            throw new ArgumentNullException("trade");
        }

        SecurityTimeState orAdd = _states.GetOrAdd(trade.Security);
        // The stored time is the unstamped one, so later trades at that same time still match even
        // though earlier ones were moved. A different time resets the counter.
        if (orAdd.GetLastTime() != trade.Time) {
            orAdd.SetLastTime(trade.Time);
            orAdd.SetCounter(0);
        } else {
            orAdd.SetCounter(orAdd.GetCounter() + 1);
            DateTime time = trade.Time;
            trade.Time = time.AddTicks((long)orAdd.GetCounter());
        }
    }

    /// <summary>
    /// After a reset the next trade for every security keeps its time unchanged.
    /// </summary>
    public void Reset()
    {
        _states.Clear();
    }
}
