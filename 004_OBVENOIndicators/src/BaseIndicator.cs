/*
 * Abstract base for indicators that compute one value per bar from a source data series and write
 * the results into their own output series. Assigning SourceDataSeries detaches from the old
 * source and clears the outputs. It then hands the new source to nested indicators, recalculates
 * every existing bar, and only then subscribes to the source's Changed event. After that, each
 * changed bar is recomputed through the private Calculate(int). Subclasses supply OnCalculate and
 * may override hooks that run at fixed points of recalculation, source change and disposal. A
 * shared lock keeps a full recalculation and single-bar updates from running at the same time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using OBVENO.Indicators.Editors;
using OBVENO.Indicators.Properties;
using Newtonsoft.Json;
using Utils.Common;
using Utils.Common.Logging;

namespace OBVENO.Indicators
{
	[DataContract]
	public abstract class BaseIndicator : ChartObject, INotifyPropertyChanged, IDisposable, INotifyPanelPropertyChanged
	{
		private string _panel;

		private IDataSeries _sourceDataSeries;

		private string _name;

		private bool _isInitialized;

		/// <summary>
		/// Output series; the first entry is the primary ValueDataSeries created in the
		/// constructor, and the indexer reads and writes it.
		/// </summary>
		private readonly List<IDataSeries> _dataSeries;

		private readonly List<LineSeries> _lineSeries;

		private bool _isVerticalIndicator;

		/// <summary>
		/// Fixed at construction; when true, the SourceDataSeries setter rejects any non-null
		/// source that is not a CandlePartSeries.
		/// </summary>
		private readonly bool _useCandles;

		/// <summary>
		/// Nested indicators registered through Add; they receive this indicator's source, are
		/// recalculated first and are disposed with it. Every access locks the list itself.
		/// </summary>
		protected readonly List<Indicator> UsedIndicators = new List<Indicator>();
		/// <summary>
		/// Serialises the full recalculation loop against per-bar calculations triggered by the
		/// source's Changed event.
		/// </summary>
		private readonly SyncRoot _syncRoot = new SyncRoot();

		[Browsable(false)]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (!(_name == value))
				{
					_name = value;
					RaisePropertyChanged("Name");
					RaisePanelPropertyChanged("Name");
				}
			}
		}

		[Display(ResourceType = typeof(Resources), GroupName = "Drawing")]
		[IgnoreDataMember]
		public List<IDataSeries> DataSeries
		{
			get
			{
				return _dataSeries;
			}
		}

		[Display(ResourceType = typeof(Resources), GroupName = "Lines")]
		[IgnoreDataMember]
		[JsonIgnore]
		public List<LineSeries> LineSeries
		{
			get
			{
				return _lineSeries;
			}
		}

		[Display(ResourceType = typeof(Resources), Name = "Panel", GroupName = "Drawing", Order = 0)]
		[Editor(typeof(IndicatorPanelEditor), typeof(IndicatorPanelEditor))]
		[DataMember]
		public string Panel
		{
			get
			{
				return _panel;
			}
			set
			{
				if (!(_panel == value))
				{
					_panel = value;
					RaisePropertyChanged("Panel");
					RaisePanelPropertyChanged("Panel");
				}
			}
		}

		[Browsable(false)]
		public bool IsVerticalIndicator
		{
			get
			{
				return _isVerticalIndicator;
			}
			set
			{
				_isVerticalIndicator = value;
			}
		}

		[Browsable(false)]
		[IgnoreDataMember]
		[JsonIgnore]
		public bool UseCandles
		{
			get
			{
				return _useCandles;
			}
		}

		[IgnoreDataMember]
		[Browsable(false)]
		public int CurrentBar
		{
			get
			{
				// Equals the number of bars in the source, so it needs a source to be set.
				return SourceDataSeries.Count;
			}
		}

		[Display(ResourceType = typeof(Resources), Name = "SourceDataSeries", GroupName = "Common", Order = 10)]
		[Editor(typeof(IndicatorSourceEditor), typeof(IndicatorSourceEditor))]
		[IgnoreDataMember]
		[JsonIgnore]
		public IDataSeries SourceDataSeries
		{
			get
			{
				return _sourceDataSeries;
			}
			set
			{
				// Assigning the same instance again does nothing, so no recalculation is
				// triggered.
				if (!ReferenceEquals(_sourceDataSeries, value))
				{
					// Null is accepted even for candle indicators, which is how Dispose detaches
					// the source.
					if (UseCandles && value != null && !(value is CandlePartSeries))
					{
						throw new ArgumentException(Resources.IndicatorSourceMustImplementCandlePartSeriesException, "SourceDataSeries");
					}
					if (_sourceDataSeries != null)
					{
						// Handlers are removed before the swap so the old source no longer drives
						// this indicator.
						SourceDataSeries.PropertyChanged -= RaisePropertyChanged;
						SourceDataSeries.Changed -= Calculate;
					}
					Clear();
					_sourceDataSeries = value;
					RaisePropertyChanged("SourceDataSeries");
					RaisePanelPropertyChanged("SourceDataSeries");
					if (_sourceDataSeries != null)
					{
						// Nested indicators get the source before RecalculateValues runs, because
						// that method recalculates them before this indicator's own bars. Handlers
						// are attached only after the full recalculation.
						OnSourceChanged();
						lock (UsedIndicators)
						{
							foreach (Indicator usedIndicator in UsedIndicators)
							{
								usedIndicator.SourceDataSeries = SourceDataSeries;
							}
						}
						RecalculateValues();
						SourceDataSeries.PropertyChanged += RaisePropertyChanged;
						SourceDataSeries.Changed += Calculate;
					}
				}
			}
		}

		/// <summary>
		/// Casts the primary output value to decimal; derived classes store per-bar results through
		/// the protected setter.
		/// </summary>
		public decimal this[int index]
		{
			get
			{
				return (decimal)DataSeries[0][index];
			}
			protected set
			{
				DataSeries[0][index] = value;
			}
		}

		protected BaseIndicator(bool useCandles = false)
		{
			_useCandles = useCandles;
			// The display name of the concrete type is set first, and the primary output series
			// takes that same name.
			Name = GetType().GetDisplayName();
			_dataSeries = new List<IDataSeries>
			{
				new ValueDataSeries(Name)
				{
					VisualType = VisualMode.Line
				}
			};
			_lineSeries = new List<LineSeries>();
			Panel = IndicatorDataProvider.CandlesPanelKey;
		}

		/// <summary>
		/// Clears outputs, recalculates nested indicators, and calls OnRecalculate. It then replays
		/// every source bar in order under the lock, for example a 3-bar source gives Calculate(0,
		/// v0), Calculate(1, v1) and Calculate(2, v2). The finish hook and notifications follow
		/// even when there is no source.
		/// </summary>
		protected virtual void RecalculateValues()
		{
			Clear();
			lock (UsedIndicators)
			{
				foreach (Indicator usedIndicator in UsedIndicators)
				{
					usedIndicator.RecalculateValues();
				}
			}
			OnRecalculate();
			if (SourceDataSeries != null)
			{
				lock (_syncRoot)
				{
					for (int i = 0; i < SourceDataSeries.Count; i++)
					{
						if (DataSeries[0] is ValueDataSeries)
						{
							// When the primary output is a ValueDataSeries, each bar is zeroed
							// just before it is calculated.
							this[i] = decimal.Zero;
						}
						// OnInitialize runs once, before the first bar of the first recalculation
						// with a non-empty source; the flag is not reset here or in Dispose.
						if (!_isInitialized)
						{
							_isInitialized = true;
							OnInitialize();
						}
						Calculate(i, (decimal)SourceDataSeries[i]);
					}
				}
			}
			OnFinishRecalculate();
			// The indicator's Name is passed as the property name to signal that its values were
			// refreshed.
			RaisePropertyChanged(Name);
			RaisePanelPropertyChanged(Name);
		}

		protected virtual void OnInitialize()
		{
		}

		protected virtual void OnRecalculate()
		{
		}

		protected virtual void OnFinishRecalculate()
		{
		}

		/// <summary>
		/// Handler for the source's Changed event that computes one bar from the source value at
		/// that index. The range check sits outside the try, so its exception reaches whoever
		/// raised the event, while calculation errors are only logged.
		/// </summary>
		private void Calculate(int bar)
		{
			if (SourceDataSeries.Count < bar - 1)
			{
				throw new ArgumentOutOfRangeException("bar", string.Format(Resources.IncorrectBarNumberException, SourceDataSeries.Name, bar));
			}
			try
			{
				lock (_syncRoot)
				{
					Calculate(bar, (decimal)SourceDataSeries[bar]);
				}
			}
			catch (Exception ex)
			{
				this.LogError(Resources.ErrorCalculatingValuesException, ex);
			}
		}

		/// <summary>
		/// Wraps OnCalculate and logs any exception, so one failing bar does not stop the
		/// recalculation loop.
		/// </summary>
		protected virtual void Calculate(int bar, decimal value)
		{
			try
			{
				OnCalculate(bar, value);
			}
			catch (Exception ex)
			{
				this.LogError(Resources.Error, ex);
			}
		}

		protected abstract void OnCalculate(int bar, decimal value);

		protected void Add(Indicator indicator)
		{
			lock (UsedIndicators)
			{
				UsedIndicators.Add(indicator);
			}
		}

		/// <summary>
		/// Empties each output series but keeps the series themselves in the list.
		/// </summary>
		protected void Clear()
		{
			foreach (IDataSeries item in DataSeries)
			{
				item.Clear();
			}
		}

		protected virtual void OnSourceChanged()
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Forwards the source's PropertyChanged with this indicator as sender.
		/// </summary>
		protected void RaisePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		public event PropertyChangedEventHandler PanelPropertyChanged;

		protected void RaisePanelPropertyChanged(string name)
		{
			PanelPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		public event Action<int> BarValueChanged;

		protected void RaiseBarValueChanged(int bar)
		{
			BarValueChanged?.Invoke(bar);
		}

		/// <summary>
		/// OnDispose runs first while state is intact. Outputs are then cleared and dropped, the
		/// source setter detaches event handlers, and nested indicators are disposed and forgotten.
		/// </summary>
		public virtual void Dispose()
		{
			OnDispose();
			Clear();
			DataSeries.Clear();
			LineSeries.Clear();
			SourceDataSeries = null;
			lock (UsedIndicators)
			{
				foreach (Indicator usedIndicator in UsedIndicators)
				{
					usedIndicator.Dispose();
				}
				UsedIndicators.Clear();
			}
		}

		protected virtual void OnDispose()
		{
		}

		public override string ToString()
		{
			return this.GetDescription(true, true, false, false);
		}
	}
}
