/*
 * Gives an indicator what it reads from the host: its name, the chart, platform settings, live
 * data, candle series, panel names, market depth, instrument info and trading access. The three
 * IsNew methods take a previous and a new time and return a bool for a new session, week or month.
 * AddAlert takes a sound file, instrument, message and two colours.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using OBVENO.DataFeedsCore;

namespace OBVENO.Indicators
{
    public interface IIndicatorDataProvider
    {
        string Name { get; }
        IChart ChartInfo { get; }
        IPlatformSettings GlobalPlatformSettings { get; }
        IOnlineDataProvider OnlineDataProvider { get; }
        ObservableCollection<CandlePartSeries> CandlesDataSeries { get; }
        ObservableCollection<string> Panels { get; }
        MarketDepthInfoProvider MarketDepthInfoProvider { get; }
        /// <summary>
        /// The only settable member, so the instrument info can be replaced after creation.
        /// </summary>
        IInstrumentInfo InstrumentInfo { get; set; }
        ITradingManager TradingManager { get; }
        bool IsNewSession(DateTime prevTime, DateTime newTime);
        bool IsNewWeek(DateTime prevTime, DateTime newTime);
        bool IsNewMonth(DateTime prevTime, DateTime newTime);
        void AddAlert(string soundFile, string instrument, string message, Color background, Color foreground);
    }
}
