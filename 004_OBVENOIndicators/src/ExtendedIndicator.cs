/*
 * Base class for chart indicators that links an indicator to a data provider, relays market-data
 * and trading events to overridable hooks, and keeps the lines, rectangles and text labels it
 * draws. Setting DataProvider moves every event subscription from the old provider to the new one.
 * It also picks a default source series and hands the same provider to child indicators. Rendering
 * goes through Draw, which calls OnRender only for layouts the subclass has subscribed to. The
 * ICustomTypeDescriptor part reshapes the property-grid view: it hides some properties, expands
 * each visible series into its own entry, and moves display orders into per-category bands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using OBVENO.DataFeedsCore;
using OBVENO.Indicators.Drawing;
using OBVENO.Indicators.Properties;
using Newtonsoft.Json;
using BRARIVIA.Rendering.Context;
using Utils.Common;
using Utils.Common.Collections;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Logging;

namespace OBVENO.Indicators
{
	[DataContract]
	public abstract class ExtendedIndicator : BaseIndicator, ICustomTypeDescriptor
	{
		/// <summary>
		/// Base display order for the category bands below; the four mapped groups start at
		/// 1,000,000, 1,010,000, 1,020,000 and 1,030,000.
		/// </summary>
		private const int _offset = 1000000;
		/// <summary>
		/// Width of one category band, and also the highest display order that
		/// UpdatePropertiesOrder still shifts into a band.
		/// </summary>
		private const int _offsetStep = 10000;

		private static readonly Dictionary<string, int> _categoryOffset = new Dictionary<string, int>
		{
			{ nameof (ProfileIndicators), _offset },
			{ nameof (IndicatorsCategories.RealTimeIndicators), _offset + _offsetStep },
			{ nameof (IndicatorsCategories.Footprint), _offset + 2 * _offsetStep },
			{ nameof (IndicatorsCategories.Profile), _offset + 3 * _offsetStep }
		};

		private bool _denyToChangePanel;
		private IIndicatorContainer _container;
		private IIndicatorDataProvider _dataProvider;
		/// <summary>
		/// Layouts this indicator renders in; Draw compares each requested layout against these
		/// bits. Until SubscribeToDrawingEvents is called, it holds only LatestBar.
		/// </summary>
		private DrawingLayouts _drawingFlags = DrawingLayouts.LatestBar;
		private bool _showDescription = true;

		private bool _drawAbovePrice;
		private bool _enableCustomDrawing;

		private readonly List<LineTillTouch> _horizontalLines = new List<LineTillTouch>();
		private readonly List<TrendLine> _trends = new List<TrendLine>();
		private readonly List<DrawingRectangle> _rectangles = new List<DrawingRectangle>();
		/// <summary>
		/// Keyed by tag, so adding a label with an existing tag replaces that label instead of
		/// adding a second one.
		/// </summary>
		private SyncDictionary<string, DrawingText> _labels = new SyncDictionary<string, DrawingText>();

		protected ExtendedIndicator(bool useCandles = false) : base(useCandles)
		{
		}

		/// <summary>
		/// Denies to possibility to change panel type of indicator
		/// </summary>
		[DataMember]
		[Browsable(false)]
		public bool DenyToChangePanel
		{
			get
			{
				// A vertical indicator always reports true, whatever was stored, so its panel can
				// never be changed from the property grid.
				if (!IsVerticalIndicator)
					return this._denyToChangePanel;

				return true;
			}
			set
			{
				this._denyToChangePanel = value;
				this.RaisePropertyChanged(nameof (DenyToChangePanel));
				this.RaisePanelPropertyChanged(nameof (DenyToChangePanel));
			}
		}

		[IgnoreDataMember]
		[JsonIgnore]
		[Browsable(false)]
		public bool DrawAbovePrice
		{
			get => _drawAbovePrice;
			set => _drawAbovePrice = value;
		}

		[JsonIgnore]
		[Browsable(false)]
		[IgnoreDataMember]
		public bool EnableCustomDrawing
		{
			get => _enableCustomDrawing;
			protected set => _enableCustomDrawing = value;
		}

		[Parameter, Display(ResourceType = typeof(Resources), Name = nameof(Resources.ShowDescription))]
		public bool ShowDescription
		{
			get => _showDescription;
			set
			{
				_showDescription = value;
				RaisePropertyChanged(nameof(ShowDescription));
				RaisePanelPropertyChanged(nameof(ShowDescription));
			}
		}

		[JsonIgnore]
		[IgnoreDataMember]
		[Browsable(false)]
		public IIndicatorContainer Container
		{
			get => _container;
			set
			{
				_container = value;
				OnContainerChanged(_container);
			}
		}

		[IgnoreDataMember]
		[JsonIgnore]
		[Browsable(false)]
		public IIndicatorDataProvider DataProvider
		{
			get => _dataProvider;
			set
			{
				// Returns early when the same provider is set again, so event handlers are not
				// attached twice. This also stops a child that is reached by two paths in
				// OnDataProviderChanged from being reprocessed.
				if (_dataProvider == value)
					return;

				var oldValue = _dataProvider;

				_dataProvider = value;

				// Change notifications are raised before the handlers are moved, so listeners
				// already see the new provider while OnDataProviderChanged runs.
				RaisePropertyChanged(nameof(DataProvider));
				RaisePanelPropertyChanged(nameof(DataProvider));

				OnDataProviderChanged(oldValue, _dataProvider);
			}
		}

		[JsonIgnore]
		[Browsable(false)]
		[IgnoreDataMember]
		public List<LineTillTouch> HorizontalLinesTillTouch => _horizontalLines;

		[JsonIgnore]
		[Browsable(false)]
		[IgnoreDataMember]
		public List<TrendLine> TrendLines => _trends;

		[JsonIgnore]
		[Browsable(false)]
		[IgnoreDataMember]
		public List<DrawingRectangle> Rectangles => _rectangles;

		/// <summary>
		/// Thread-safe collection of visible labels
		/// </summary>
		[IgnoreDataMember]
		[Browsable(false)]
		[JsonIgnore]
		public SyncDictionary<string, DrawingText> Labels
		{
			get => _labels;
			set => _labels = value;
		}

		protected virtual void OnContainerChanged(IIndicatorContainer container)
		{
		}

		/// <summary>
		/// Detaches every handler from the old provider and unsubscribes its online feed, then
		/// attaches the same handlers to the new one and subscribes. If either provider is null,
		/// its half is skipped. Setting null (as Dispose does) only detaches.
		/// </summary>
		protected virtual void OnDataProviderChanged(IIndicatorDataProvider oldDataProvider, IIndicatorDataProvider newDataProvider)
		{
			if (oldDataProvider != null)
			{
				if (oldDataProvider.OnlineDataProvider != null)
				{
					oldDataProvider.OnlineDataProvider.NewCumulativeTrade -= OnCumulativeTrade;
					oldDataProvider.OnlineDataProvider.UpdateCumulativeTrade -= OnUpdateCumulativeTrade;
					oldDataProvider.OnlineDataProvider.MarketDepthChanged -= MarketDepthChanged;
					oldDataProvider.OnlineDataProvider.NewTrade -= OnNewTrade;
					oldDataProvider.OnlineDataProvider.BestBidAskChanged -= OnBestBidAskChanged;
					oldDataProvider.OnlineDataProvider.HistoricalCumulativeTrades -= OnCumulativeTradesResponse;
					oldDataProvider.OnlineDataProvider.FixedProfileReceived -= OnFixedProfilesResponse;

					oldDataProvider.OnlineDataProvider.Unsubscribe();
				}

				if (oldDataProvider.TradingManager != null)
				{
					oldDataProvider.TradingManager.PortfolioChanged -= TradingInfo_PortfolioChanged;
					oldDataProvider.TradingManager.PositionChanged -= TradingInfo_PositionChanged;
					oldDataProvider.TradingManager.NewOrder -= TradingInfo_NewOrder;
					oldDataProvider.TradingManager.OrderChanged -= TradingInfo_OrderChanged;
					oldDataProvider.TradingManager.NewMyTrade -= TradingInfo_NewMyTrade;
					oldDataProvider.TradingManager.OrderRegisterFailed -= TradingManager_OrderRegisterFailed;
					oldDataProvider.TradingManager.OrderCancelFailed -= TradingManager_OrderCancelFailed;
				}
			}

			if (newDataProvider != null)
			{
				if (newDataProvider.OnlineDataProvider != null)
				{
					newDataProvider.OnlineDataProvider.NewCumulativeTrade += OnCumulativeTrade;
					newDataProvider.OnlineDataProvider.UpdateCumulativeTrade += OnUpdateCumulativeTrade;
					newDataProvider.OnlineDataProvider.MarketDepthChanged += MarketDepthChanged;
					newDataProvider.OnlineDataProvider.NewTrade += OnNewTrade;
					newDataProvider.OnlineDataProvider.BestBidAskChanged += OnBestBidAskChanged;
					newDataProvider.OnlineDataProvider.HistoricalCumulativeTrades += OnCumulativeTradesResponse;
					newDataProvider.OnlineDataProvider.FixedProfileReceived += OnFixedProfilesResponse;

					newDataProvider.OnlineDataProvider.Subscribe();
				}

				if (newDataProvider.TradingManager != null)
				{
					newDataProvider.TradingManager.PortfolioChanged += TradingInfo_PortfolioChanged;
					newDataProvider.TradingManager.PositionChanged += TradingInfo_PositionChanged;
					newDataProvider.TradingManager.NewOrder += TradingInfo_NewOrder;
					newDataProvider.TradingManager.OrderChanged += TradingInfo_OrderChanged;
					newDataProvider.TradingManager.NewMyTrade += TradingInfo_NewMyTrade;
					newDataProvider.TradingManager.OrderRegisterFailed += TradingManager_OrderRegisterFailed;
					newDataProvider.TradingManager.OrderCancelFailed += TradingManager_OrderCancelFailed;
				}
			}

			// A default source series is chosen only if none is set yet: the first Bars series
			// when candles are used, otherwise the first Close series. If no series of that type
			// exists, the result stays null.
			if (newDataProvider != null && SourceDataSeries == null)
			{
				SourceDataSeries = UseCandles ?
					newDataProvider.CandlesDataSeries.FirstOrDefault(e => e.Type == DataSeriesType.Bars) :
					newDataProvider.CandlesDataSeries.FirstOrDefault(e => e.Type == DataSeriesType.Close);
			}

			// Child indicators share the parent's provider; the lock guards UsedIndicators while
			// it is enumerated.
			lock (UsedIndicators)
			{
				foreach (var indicator in UsedIndicators)
					indicator.DataProvider = newDataProvider;
			}

			// Reflection finds child indicators stored in fields of the runtime type and passes
			// the provider on to them too. Private fields declared only in base classes are not
			// returned by this GetFields call.
			var fields = GetType().GetFields(System.Reflection.BindingFlags.NonPublic |
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

			foreach (var field in fields)
			{
				if (field.GetValue(this) is ExtendedIndicator indicator)
				{
					indicator.DataProvider = newDataProvider;
				}
			}
		}

		/// <summary>
		/// Every trading-event relay below wraps its hook in try/catch and logs the error. An
		/// exception in a subclass override therefore never leaves the trading manager's event
		/// call.
		/// </summary>
		private void TradingInfo_PortfolioChanged(Portfolio portfolio)
		{
			try
			{
				OnPortfolioChanged(portfolio);
			}
			catch (Exception exception)
			{
				this.LogError("TradingInfo_PortfolioChanged", exception);
			}
		}

		private void TradingInfo_PositionChanged(Position position)
		{
			try
			{
				OnPositionChanged(position);
			}
			catch (Exception exception)
			{
				this.LogError("TradingInfo_PositionChanged", exception);
			}
		}

		private void TradingInfo_NewOrder(Order order)
		{
			try
			{
				OnNewOrder(order);
			}
			catch (Exception exception)
			{
				this.LogError("TradingInfo_NewOrder", exception);
			}
		}

		private void TradingInfo_OrderChanged(Order order)
		{
			try
			{
				OnOrderChanged(order);
			}
			catch (Exception exception)
			{
				this.LogError("TradingInfo_OrderChanged", exception);
			}
		}

		private void TradingInfo_NewMyTrade(MyTrade myTrade)
		{
			try
			{
				OnNewMyTrade(myTrade);
			}
			catch (Exception exception)
			{
				this.LogError("TradingInfo_NewMyTrade", exception);
			}
		}

		private void TradingManager_OrderRegisterFailed(Order order, string error)
		{
			try
			{
				OnOrderRegisterFailed(order, error);
			}
			catch (Exception exception)
			{
				this.LogError("TradingManager_OrderRegisterFailed", exception);
			}
		}

		private void TradingManager_OrderCancelFailed(Order order, string error)
		{
			try
			{
				OnOrderCancelFailed(order, error);
			}
			catch (Exception exception)
			{
				this.LogError("TradingManager_OrderCancelFailed", exception);
			}
		}

		/// <summary>
		/// Empty hooks for subclasses to override; they run only while a provider with a
		/// TradingManager is attached.
		/// </summary>
		protected virtual void OnPortfolioChanged(Portfolio portfolio)
		{
		}

		protected virtual void OnPositionChanged(Position position)
		{
		}

		protected virtual void OnNewOrder(Order order)
		{
		}

		protected virtual void OnOrderChanged(Order order)
		{
		}

		protected virtual void OnNewMyTrade(MyTrade myTrade)
		{
		}

		protected virtual void OnOrderRegisterFailed(Order order, string message)
		{
		}

		protected virtual void OnOrderCancelFailed(Order order, string message)
		{
		}

		/// <summary>
		/// Renders only if every bit of the requested layout is in the subscribed flags. With the
		/// default LatestBar, a LatestBar request renders; a request combining LatestBar with
		/// another flag does not.
		/// </summary>
		public void Draw(RenderContext context, DrawingLayouts layout)
		{
			if ((_drawingFlags & layout) == layout)
				OnRender(context, layout);
		}

		protected virtual void OnRender(RenderContext context, DrawingLayouts layout)
		{
		}	

		/// <summary>
		/// Replaces the flags rather than adding to them, so the call must list every layout the
		/// indicator wants.
		/// </summary>
		protected void SubscribeToDrawingEvents(DrawingLayouts flags)
		{
			_drawingFlags = flags;
		}

		/// <summary>
		/// Does nothing when no provider or online provider is attached.
		/// </summary>
		protected void RedrawChart(RedrawArg redrawArg = null)
		{
			DataProvider?.OnlineDataProvider?.RedrawChart(redrawArg);
		}

		protected void AddAlert(string soundFile, string instrument, string message, Color background,
			Color foreground)
		{
			DataProvider?.AddAlert(soundFile, instrument, message, background, foreground);
		}

		/// <summary>
		/// Needs DataProvider to be set, because the tick size passed to the new label comes from
		/// its instrument info. The label is stored under its tag, replacing any earlier one, and
		/// returned so the caller can adjust it further.
		/// </summary>
		protected DrawingText AddText(string tag, string text, bool isAbovePrice, int bar, decimal price,
			int yOffset, int xOffset, System.Drawing.Color textColor, System.Drawing.Color outlineColor,
			System.Drawing.Color fillColor, float fontSize, DrawingText.TextAlign align, bool autoSize = false)
		{
			var item = new DrawingText(DataProvider.InstrumentInfo.TickSize)
			{
				FillColor = fillColor,
				Bar = bar,
				Outlinecolor = outlineColor,
				TextPrice = price,
				Tag = tag,
				Text = text,
				Textcolor = textColor,
				YOffset = yOffset,
				IsAbovePrice = isAbovePrice,
				FontSize = fontSize,
				Align = align,
				XOffset = xOffset,
				AutoSize = autoSize
			};

			if (_labels.ContainsKey(tag))
			{
				_labels[tag] = item;
			}
			else
			{
				_labels.Add(tag, item);
			}

			return item;
		}

		protected override void RecalculateValues()
		{
			// Drawn objects are cleared before the base recalculation, so the Calculate passes
			// that follow rebuild them from scratch instead of adding duplicates.
			TrendLines.Clear();
			HorizontalLinesTillTouch.Clear();
			Rectangles.Clear();
			Labels.Clear();
			
			base.RecalculateValues();
		}

		protected IndicatorCandle GetCandle(int bar)
		{
			return this.GetIndicatorCandle(bar);
		}

		/// <summary>
		/// Before the base calculation, each unfinished horizontal line is tested against this
		/// bar's high and low, and may mark itself finished. The candle is fetched once, and only
		/// when at least one line is still open.
		/// </summary>
		protected override void Calculate(int bar, decimal value)
		{
			// The open lines are copied to an array first, so the loop works on a fixed set while
			// CheckIfTouched changes their state.
			var trendLines = HorizontalLinesTillTouch
				.Where(e => !e.Finished)
				.ToArray();

			if (trendLines.Any())
			{
				var indCandle = GetCandle(bar);

				foreach (var trendLine in trendLines)
				{
					// CurrentBar - 1 is passed along with the bar being checked.
					trendLine.CheckIfTouched(indCandle.High, indCandle.Low, bar, CurrentBar - 1);
				}
			}

			base.Calculate(bar, value);
		}

		public override void Dispose()
		{
			Labels.Clear();
			// Setting null runs OnDataProviderChanged(old, null). This detaches all handlers,
			// unsubscribes the online feed and clears the provider on child indicators.
			DataProvider = null;
			base.Dispose();
		}

		/// <summary>
		/// Market-data hooks, called by the online provider's events once a provider is attached;
		/// all are empty by default.
		/// </summary>
		protected virtual void OnNewTrade(MarketDataArg trade)
		{
		}

		protected virtual void OnBestBidAskChanged(MarketDataArg depth)
		{
		}

		protected virtual void MarketDepthChanged(MarketDataArg depth)
		{
		}

		protected virtual void OnCumulativeTrade(CumulativeTrade trade)
		{
		}

		protected virtual void OnUpdateCumulativeTrade(CumulativeTrade trade)
		{
		}

		protected virtual void OnCumulativeTradesResponse(CumulativeTradesRequest request,
			IEnumerable<CumulativeTrade> cumulativeTrades)
		{
		}

		/// <summary>
		/// Needs an attached provider with an online provider. The answer comes back through
		/// OnCumulativeTradesResponse.
		/// </summary>
		protected void RequestForCumulativeTrades(CumulativeTradesRequest request)
		{
			DataProvider.OnlineDataProvider.RequestCumulativeTrades(request);
		}

		protected virtual void OnFixedProfilesResponse(IndicatorCandle fixedProfile, FixedProfilePeriods period)
		{
		}

		/// <summary>
		/// Needs an attached provider with an online provider. The result comes back through
		/// OnFixedProfilesResponse.
		/// </summary>
		protected void GetFixedProfile(FixedProfileRequest request)
		{
			DataProvider.OnlineDataProvider.GetFixedProfile(request);
		}

		/// <summary>
		/// Each passthrough hands true to TypeDescriptor, which tells it to skip the custom
		/// descriptor; otherwise these calls would re-enter this implementation and recurse.
		/// </summary>
		AttributeCollection ICustomTypeDescriptor.GetAttributes()
			=> TypeDescriptor.GetAttributes(this, true);

		string ICustomTypeDescriptor.GetClassName()
			=> TypeDescriptor.GetClassName(this, true);

		string ICustomTypeDescriptor.GetComponentName()
			=> TypeDescriptor.GetComponentName(this, true);

		TypeConverter ICustomTypeDescriptor.GetConverter()
			=> TypeDescriptor.GetConverter(this, true);

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
			=> TypeDescriptor.GetDefaultEvent(this, true);

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
			=> TypeDescriptor.GetDefaultProperty(this, true);

		object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
			=> TypeDescriptor.GetEditor(this, editorBaseType, true);

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(System.Attribute[] attributes)
			=> TypeDescriptor.GetEvents(this, attributes, true);

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
			=> TypeDescriptor.GetEvents(this, true);

		/// <summary>
		/// The attribute filter is ignored; the same reshaped list is returned as for the
		/// parameterless call.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
			=> ((ICustomTypeDescriptor)this).GetProperties();

		/// <summary>
		/// Builds the property-grid view: only browsable properties, with some removed by state,
		/// each list of series replaced by one entry per visible series, and display orders moved
		/// into category bands. Each First call requires the property it looks for to be present,
		/// or it throws.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			var pdc = TypeDescriptor.GetProperties(this, true).OfType<PropertyDescriptor>().Where(e => e.IsBrowsable)
				.ToList();

			// With candles as the source, the single data-series picker is removed, because the
			// source is chosen automatically.
			if (UseCandles)
			{
				pdc.Remove(pdc.First(e => e.PropertyType == typeof(IDataSeries)));
			}

			// When DenyToChangePanel is set, the Panel selector is removed.
			if (DenyToChangePanel)
			{
				pdc.Remove(pdc.First(e => e.Name == "Panel"));
			}

			// ShowDescription is hidden on the candles panel and for vertical indicators.
			if (Panel == IndicatorDataProvider.CandlesPanelKey || IsVerticalIndicator)
			{
				pdc.Remove(pdc.First(e => e.Name == nameof(ShowDescription)));
			}

			// The List<IDataSeries> property is swapped for one expandable entry per non-hidden
			// series, grouped under the list property's category.
			var dataSeriesPropertyDescr = pdc.First(e => e.PropertyType == typeof(List<IDataSeries>));

			pdc.Remove(dataSeriesPropertyDescr);

			pdc.AddRange(DataSeries.Where(e => !e.IsHidden)
				.Select(e => CreateDataSeriesPropertyDescriptor(dataSeriesPropertyDescr, e)));

			// The LineSeries list is expanded in the same way.
			var lineSeriesPropertyDescr = pdc.First(e => e.PropertyType == typeof(List<LineSeries>));

			pdc.Remove(lineSeriesPropertyDescr);

			pdc.AddRange(LineSeries.Where(e => !e.IsHidden)
				.Select(e => CreateDataSeriesPropertyDescriptor(lineSeriesPropertyDescr, e)));

			return new PropertyDescriptorCollection(UpdatePropertiesOrder(pdc));
		}
		
		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
			=> this;

		/// <summary>
		/// Builds the descriptor for one series. It uses the editor declared on the series type, if
		/// any, plus an expandable converter so the series' own properties can be edited. It also
		/// takes the resource type and group of the list property it replaces, falling back to that
		/// property's Category.
		/// </summary>
		private static PropertyDescriptor CreateDataSeriesPropertyDescriptor(
			PropertyDescriptor baseProperty, IDataSeries series)
		{
			var editorAttr = series.GetType().GetAttribute<EditorAttribute>();
			var typeConverterAttr = new TypeConverterAttribute(typeof(ExpandableObjectConverter));
			var baseDisplayAttr = GetDisplayAttribute(baseProperty);

			var displayAttr = new DisplayAttribute
			{
				ResourceType = baseDisplayAttr?.ResourceType,
				GroupName = baseDisplayAttr?.GroupName ?? baseProperty.Category
			};

			return new DataSeriesPropertyDescriptor(series, editorAttr, typeConverterAttr, displayAttr);
		}

		private static DisplayAttribute GetDisplayAttribute(PropertyDescriptor pd)
			=> pd.Attributes.OfType<DisplayAttribute>().FirstOrDefault();

		/// <summary>
		/// Shifts small display orders into the band of the property's group, or its category when
		/// no GroupName is set. Example: a property in group "Footprint" with Order 5 gets
		/// 1,020,000 + 5 = 1,020,005. Orders above _offsetStep are left as they are.
		/// </summary>
		private static PropertyDescriptor[] UpdatePropertiesOrder(List<PropertyDescriptor> props)
		{
			foreach (var prop in props)
			{
				var display = GetDisplayAttribute(prop);

				if (display == null)
					continue;

				// An unset order counts as 0, so it is moved to the start of its band.
				var order = display.GetOrder().GetValueOrDefault();

				if (order <= _offsetStep)
				{
					var offset = _categoryOffset.TryGetValue(display.GroupName ?? prop.Category);
					// This writes to the DisplayAttribute instance in place. For a mapped group, a
					// later pass leaves the value alone, because it now exceeds _offsetStep.
					display.Order = offset + order;
				}
			}
			
			return props.ToArray();
		}

		#region DataSeriesPropertyDescriptor

		/// <summary>
		/// Shows one series object as a property of its own. Its name, display name and description
		/// all come from the series name, and its value is the series itself.
		/// </summary>
		private sealed class DataSeriesPropertyDescriptor : PropertyDescriptor
		{
			private readonly IDataSeries _series;

			public DataSeriesPropertyDescriptor(IDataSeries series, params System.Attribute[] attributes) : base(
				series.Name, new System.Attribute[] { })
			{
				if (series == null)
					throw new ArgumentNullException(nameof(series));

				this._series = series;
				// The editor attribute may be null when the series type declares none, so null
				// entries are dropped here.
				AttributeArray = attributes.Where(e => e != null).ToArray();
			}

			/// <summary>
			/// Reset and serialization both report false, so the grid never offers a reset and
			/// never shows these entries as changed.
			/// </summary>
			public override bool CanResetValue(object component) => false;

			public override object GetValue(object component)
				=> _series;

			public override void ResetValue(object component)
			{
			}

			/// <summary>
			/// The value is never replaced; changes happen inside the series object through its
			/// expandable converter.
			/// </summary>
			public override void SetValue(object component, object value) 
			{
			}

			public override bool ShouldSerializeValue(object component)
				=> false;

			public override Type ComponentType => null;

			public override bool IsReadOnly => false;

			public override Type PropertyType => _series.GetType();

			public override string Name => _series.Name;

			public override string DisplayName => _series.Name;

			public override string Description => _series.Name;

			public override AttributeCollection Attributes
				=> new AttributeCollection(AttributeArray);
		}

		#endregion
	}
}
