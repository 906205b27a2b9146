namespace OBVENO.Indicators
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    using Bitmap = System.Drawing.Bitmap;

    /// <summary>
    /// Live link between an indicator and the chart's instrument, ticks, depth and drawing.
    /// </summary>
    public interface IOnlineDataProvider : IKnowFixedProfiles
    {
        string ChartType { get; }
        decimal TickSize { get; }
        string Instrument { get; }
        string TimeFrame { get; }
        string StringFormat { get; }
        string DataPath { get; }
        /// <summary>
        /// Each tick and each order-book depth change arrive as MarketDataArg.
        /// </summary>
        event Action<MarketDataArg> NewTrade;
        event Action<MarketDataArg> MarketDepthChanged;
        event Action<MarketDataArg> BestBidAskChanged;
        /// <summary>
        /// Occurs when the cumulative trade is formed
        /// </summary>
        event Action<CumulativeTrade> NewCumulativeTrade;
        /// <summary>
        /// Occurs when a cumulative trade that is still forming changes
        /// </summary>
        event Action<CumulativeTrade> UpdateCumulativeTrade;
        /// <summary>
        /// Occurs when data on the requested cumulative trades became available
        /// </summary>
        event Action<CumulativeTradesRequest, List<CumulativeTrade>> HistoricalCumulativeTrades;
        /// <summary>
        /// Starts and stops delivery of the market data events.
        /// </summary>
        void Subscribe();
        void Unsubscribe();
        void RedrawChart(RedrawArg redrawArg);
        /// <summary>
        /// Requests the actual cumulative trades data
        /// </summary>
        /// <param name="request">Contains information about from which bar and instrument to request the data and some additional parameters (e.g. bars count)</param>
        void RequestCumulativeTrades(CumulativeTradesRequest request);
        /// <summary>
        /// Tell whether a new session, week or month begins between two times; times are taken as
        /// UTC unless isUtc is false.
        /// </summary>
        bool IsNewSession(DateTime prevTime, DateTime newTime, bool isUtc = true);
        bool IsNewWeek(DateTime prevTime, DateTime newTime, bool isUtc = true);
        bool IsNewMonth(DateTime prevTime, DateTime newTime, bool isUtc = true);
        Bitmap GetScreenshot();
        /// <summary>
        /// Raises an alert for an instrument with a sound file, message and colors.
        /// </summary>
        void AddAlert(string soundFile, string instrument, string message, Color background, Color foreground);
        /// <summary>
        /// Totals for the ask and bid sides of the order book.
        /// </summary>
        decimal CumulativeDomAsks { get; }
        decimal CumulativeDomBids { get; }
        IEnumerable<MarketDataArg> GetMarketDepthSnapshot();
    }
}
