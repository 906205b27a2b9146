/*
 * Gives indicators access to one chart's data and services. It builds six candle-field series over
 * the candle creator, takes the registered indicator types from the indicator manager, and starts
 * with two panel keys. Questions about the instrument, time frame, format and sessions are passed
 * through to the online data provider. Instrument and market-depth info are built only when that
 * provider is present.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace OBVENO.Indicators
{
	public class IndicatorDataProvider : IIndicatorDataProvider
	{
		public const string NewPanel = "NewPanel";
		public const string CandlesPanelKey = "Chart";

		public string Name { get; private set; }

		/// <summary>
		/// These pass-throughs read the online provider directly, so they need it to be set, unlike
		/// the cumulative DOM values below, which fall back to zero.
		/// </summary>
		public decimal TickSize => OnlineDataProvider.TickSize;

		public string StringFormat => OnlineDataProvider.StringFormat;

		public string Instrument => OnlineDataProvider.Instrument;

		public string ChartType => OnlineDataProvider.ChartType;

		public string TimeFrame => OnlineDataProvider.TimeFrame;

		public string DataPath => OnlineDataProvider.DataPath;

		public IOnlineDataProvider OnlineDataProvider { get; private set; }

		public ObservableCollection<CandlePartSeries> CandlesDataSeries { get; private set; }

		public ObservableCollection<IndicatorTypeInfo> Indicators { get; private set; }

		public ObservableCollection<string> Panels { get; private set; }

		public IChart ChartInfo { get; set; }

		public IInstrumentInfo InstrumentInfo { get; set; }

		public MarketDepthInfoProvider MarketDepthInfoProvider { get; private set; }

		public ITradingManager TradingManager { get; set; }

		public IPlatformSettings GlobalPlatformSettings { get; set; }

		public IndicatorDataProvider(ICandleCreator candleCreator,
			IndicatorManager indicatorManager, IOnlineDataProvider onlineDataProvider)
		{
			OnlineDataProvider = onlineDataProvider;
			Name = candleCreator.Name;
			// The order is Bars, Open, High, Low, Close, Volume, so index 4 is Close; all six
			// share the one candle creator.
			CandlesDataSeries = new ObservableCollection<CandlePartSeries>
			{
				new CandlePartSeries(candleCreator, DataSeriesType.Bars),
				new CandlePartSeries(candleCreator, DataSeriesType.Open),
				new CandlePartSeries(candleCreator, DataSeriesType.High),
				new CandlePartSeries(candleCreator, DataSeriesType.Low),
				new CandlePartSeries(candleCreator, DataSeriesType.Close),
				new CandlePartSeries(candleCreator, DataSeriesType.Volume)
			};
			Indicators = indicatorManager.Types;
			Panels = new ObservableCollection<string> { NewPanel, CandlesPanelKey };

			if (onlineDataProvider != null)
			{
				// The instrument info gets the provider's instrument and tick size, with null and
				// 0 for its other arguments.
				InstrumentInfo = new InstrumentInfo(onlineDataProvider.Instrument, null, onlineDataProvider.TickSize, 0);
				MarketDepthInfoProvider = new MarketDepthInfoProvider(onlineDataProvider);
			}
		}

		public bool IsNewSession(DateTime prevTime, DateTime newTime, bool isUtc = true)
		{
			return OnlineDataProvider.IsNewSession(prevTime, newTime, isUtc);
		}

		public bool IsNewWeek(DateTime prevTime, DateTime newTime, bool isUtc = true)
		{
			return OnlineDataProvider.IsNewWeek(prevTime, newTime, isUtc);
		}

		public bool IsNewMonth(DateTime prevTime, DateTime newTime, bool isUtc = true)
		{
			return OnlineDataProvider.IsNewMonth(prevTime, newTime, isUtc);
		}

		/// <summary>
		/// The interface versions take no isUtc flag and always pass true.
		/// </summary>
		bool IIndicatorDataProvider.IsNewSession(DateTime prevTime, DateTime newTime) => IsNewSession(prevTime, newTime);

		bool IIndicatorDataProvider.IsNewWeek(DateTime prevTime, DateTime newTime) => IsNewWeek(prevTime, newTime);

		bool IIndicatorDataProvider.IsNewMonth(DateTime prevTime, DateTime newTime) => IsNewMonth(prevTime, newTime);

		public void AddAlert(string soundFile, string instrument, string message, Color background, Color foreground)
		{
			OnlineDataProvider.AddAlert(soundFile, instrument, message, background, foreground);
		}

		/// <summary>
		/// Zero when no online provider is set.
		/// </summary>
		public decimal CumulativeDomAsks => OnlineDataProvider?.CumulativeDomAsks ?? decimal.Zero;

		public decimal CumulativeDomBids => OnlineDataProvider?.CumulativeDomBids ?? decimal.Zero;

		/// <summary>
		/// Shown by its name, which is the candle creator's name.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
