/*
 * Keeps a catalogue of concrete Indicator subclasses found in its own assembly and in DLLs at the
 * top level of a plugin folder, and turns indicators into settings strings and back. Save writes
 * the indicator's serialized settings, the style of each data series, its line series and where
 * its source data comes from. Load looks the type up in the catalogue, so only registered types
 * can be restored, then reapplies those styles by series name. An indicator whose source is
 * another indicator is saved and restored recursively, with its settings string nested inside the
 * parent's.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using Utils.Common.Logging;
using Utils.Common.Serialization;

namespace OBVENO.Indicators
{
	public class IndicatorManager
	{
		/// <summary>
		/// One saved data series: its assembly-qualified type name and its own serialized settings,
		/// so Load can rebuild it as the right class.
		/// </summary>
		[DataContract]
		private sealed class DataSeriesInfo
		{
			[DataMember]
			public string Type { get; set; }

			[DataMember]
			public string Settings { get; set; }
		}

		/// <summary>
		/// Top-level record of a saved indicator; SourceSeries and SourceSeriesId are filled only
		/// when SourceType is Indicator.
		/// </summary>
		[DataContract]
		private sealed class IndicatorInfo
		{
			[DataMember]
			public string Type { get; set; }

			[DataMember]
			public string Settings { get; set; }

			[DataMember]
			public DataSeriesType SourceType { get; set; }

			[DataMember]
			public string SourceSeries { get; set; }

			[DataMember]
			public int SourceSeriesId { get; set; }

			[DataMember]
			public System.Collections.Generic.List<DataSeriesInfo> DataSeries { get; set; }

			[DataMember]
			public System.Collections.Generic.List<LineSeries> LineSeries { get; set; }

			[DataMember]
			public bool ShowDescription { get; set; }
		}

		/// <summary>
		/// Observable, so a bound list can follow added types. Entries are not de-duplicated, and
		/// Load takes the first one whose type name matches.
		/// </summary>
		public ObservableCollection<IndicatorTypeInfo> Types {get;}

		public IndicatorManager(string pluginPath = "Indicators")
		{
			// The folder is created if missing, so the scan below finds no files instead of
			// failing on a missing directory.
			if (!Directory.Exists(pluginPath))
			{
				Directory.CreateDirectory(pluginPath);
			}

			Types = new ObservableCollection<IndicatorTypeInfo>();
			// Built-in indicators are registered ahead of plugins. Unlike plugin files, a failure
			// while scanning this assembly is not caught and escapes the constructor.
			LoadTypes(GetType().Assembly);
			LoadTypes(pluginPath);
		}

		private void LoadTypes(string pluginPath)
		{
            // Only the folder itself is searched, not its subfolders.
            var files = Directory.GetFiles(pluginPath, "*.dll", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                // Each file is handled on its own, so a DLL that cannot be loaded or whose types
                // cannot be read is logged and skipped while the remaining files are still
                // scanned.
                try
                {
                    LoadTypes(Assembly.LoadFrom(file));
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogError(this, "Error loading indicators from '{0}': {1}", file, ex);
                }
            }
		}

		private void LoadTypes(Assembly assembly)
		{
			// This is the same test AddIndicatorType applies, so types passed from here never make
			// it throw.
			var types = assembly.GetTypes()
				.Where(t => ((typeof(Indicator).IsAssignableFrom(t)) && (!t.IsAbstract)));
			foreach (var type in types)
				AddIndicatorType(type);
		}

		public void AddIndicatorType(Type type)
		{
			if (!typeof(Indicator).IsAssignableFrom(type) || type.IsAbstract)
			{
				throw new InvalidOperationException("Тип " + type.FullName + " не является индикатором.");
			}

			// When an attribute is missing, the name and the description fall back to the short
			// type name; a class Foo with neither attribute is listed with name "Foo" and
			// description "Foo".
			var name = type.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true).OfType<System.ComponentModel.DisplayNameAttribute>();
			var description = type.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true).OfType<System.ComponentModel.DescriptionAttribute>();

			this.Types.Add(new IndicatorTypeInfo
			{
				TypeName = type.AssemblyQualifiedName,
				Name = name.FirstOrDefault()?.DisplayName ?? type.Name,
				Description = description.FirstOrDefault()?.Description ?? type.Name,
				Type = type,
			});
		}

		/// <summary>
		/// Load indicator from settings string
		/// </summary>
		public Indicator Load(string settings, IIndicatorDataProvider dataProvider)
		{
			// The outer record holds the indicator's own settings as a second serialized string,
			// which is deserialized next using the concrete type found in the catalogue.
			var main = settings.Deserialize<IndicatorInfo>();
			// Matching is exact string equality on the assembly-qualified name written by Save, so
			// a type that is not registered, or whose assembly name differs, fails here.
			var type = Types.FirstOrDefault(t => t.TypeName == main.Type);
			if (type == null)
				throw new InvalidOperationException("Couldn't find indicator type " + main.Type + ".");

			var indicator = main.Settings.Deserialize<Indicator>(type.Type);
			if (indicator == null)
			{
				throw new InvalidOperationException($"Can't create object with type {type.Type}.");
			}
			
			
			
			// Display and series styles are applied to the freshly deserialized indicator before
			// its provider and source are attached.
			indicator.ShowDescription = main.ShowDescription;
			LoadDataSeries(main, indicator);
			LoadLineSeries(main, indicator);
			indicator.DataProvider = dataProvider;

			switch (main.SourceType)
			{
				case DataSeriesType.Candle:
				case DataSeriesType.Bars:
				case DataSeriesType.Open:
				case DataSeriesType.High:
				case DataSeriesType.Low:
				case DataSeriesType.Close:
				case DataSeriesType.Line:
				case DataSeriesType.Volume:
					// For candle-based sources, the first provider series with the same type is
					// used; if there is none, the source is left null.
					indicator.SourceDataSeries = dataProvider.CandlesDataSeries.FirstOrDefault(s => s.Type == main.SourceType);
					break;
				case DataSeriesType.Indicator:
					// The nested settings string is loaded by a recursive call with the same
					// provider, and SourceSeriesId picks which output of that indicator feeds this
					// one.
					indicator.SourceDataSeries = new IndicatorSeries(Load(main.SourceSeries, dataProvider), main.SourceSeriesId);
					break;
				default:
					// Any other source type, such as Value or Band, cannot be restored and throws.
					throw new ArgumentOutOfRangeException();
			}

			return indicator;
		}

		private static void LoadLineSeries(IndicatorInfo info, Indicator indicator)
		{
			// Saved line series are matched by name, and ToDictionary throws if two saved entries
			// share a name. Saved entries with no live counterpart are ignored, and live series
			// with no saved entry keep their defaults.
			var lineSeries = info.LineSeries.ToDictionary(s => s.Name);
			foreach (var series in indicator.LineSeries)
			{
				if (lineSeries.TryGetValue(series.Name, out var value))
				{
					// Only style and the constant value are copied onto the indicator's own series
					// objects; the deserialized objects are then discarded.
					series.UseScale = value.UseScale;
					series.Color = value.Color;
					series.LineDashStyle = value.LineDashStyle;
					series.Value = value.Value;
					series.Width = value.Width;
				}
			}
		}

		private static void LoadDataSeries(IndicatorInfo info, Indicator indicator)
		{
			var series = info.DataSeries.Select(seriesInfo =>
				{
					// With throwOnError false an unknown name yields null, which is turned here
					// into an exception that names the missing type.
					var type = Type.GetType(seriesInfo.Type, false);
					if (type == null)
						throw new InvalidOperationException("Couldn't find dataseries type " + seriesInfo.Type);
					return seriesInfo.Settings.Deserialize<IDataSeries>(type);
				}).ToDictionary(s => s.Name);
			foreach (var dataSeries in indicator.DataSeries)
			{
				if (series.TryGetValue(dataSeries.Name, out var value))
				{
					// The saved series' type decides which properties are copied, and the live
					// series is cast to the same class, so a live series of another kind under the
					// same name throws InvalidCastException. Only visual settings are transferred;
					// the live series keeps its own values.
					if (value.Type == DataSeriesType.Indicator || value.Type == DataSeriesType.Value)
					{
						var valueSeries = (ValueDataSeries)value;
						var valueDataSeries = (ValueDataSeries)dataSeries;
						valueDataSeries.Color = valueSeries.Color;
						valueDataSeries.Digits = valueSeries.Digits;
						valueDataSeries.LineDashStyle = valueSeries.LineDashStyle;
						valueDataSeries.ScaleIt = valueSeries.ScaleIt;
						valueDataSeries.ShowCurrentValue = valueSeries.ShowCurrentValue;
						valueDataSeries.StringFormat = valueSeries.StringFormat;
						valueDataSeries.VisualType = valueSeries.VisualType;
						valueDataSeries.Width = valueSeries.Width;
					}

					if (value.Type == DataSeriesType.Band)
					{
						var rangeDataSeries = (RangeDataSeries)value;
						var rangeSeries = (RangeDataSeries)dataSeries;
						rangeSeries.RangeColor = rangeDataSeries.RangeColor;
						rangeSeries.Visible = rangeDataSeries.Visible;
						rangeSeries.ScaleIt = rangeDataSeries.ScaleIt;
					}

					if (value.Type == DataSeriesType.PriceSelection)
					{
						var priceDataSeries = (PriceSelectionDataSeries)value;
						((PriceSelectionDataSeries)dataSeries).Visible = priceDataSeries.Visible;
					}
					if (value.Type == DataSeriesType.PaintBars)
					{
						var priceDataSeries = (PaintbarsDataSeries)value;
						((PaintbarsDataSeries)dataSeries).Visible = priceDataSeries.Visible;
					}

					if (value.Type == DataSeriesType.Candle)
					{
						var candleDataSeries = (CandleDataSeries)value;
						var candleSeries = (CandleDataSeries)dataSeries;
						candleSeries.UpCandleColor = candleDataSeries.UpCandleColor;
						candleSeries.DownCandleColor = candleDataSeries.DownCandleColor;
						candleSeries.BorderColor = candleDataSeries.BorderColor;
						candleSeries.Visible = candleDataSeries.Visible;
						candleSeries.ScaleIt = candleDataSeries.ScaleIt;
						candleSeries.Mode = candleDataSeries.Mode;
					}
				}
			}
		}
		/// <summary>
		/// Save indicator to settings string
		/// </summary>
		public string Save(Indicator indicator)
		{
			var type = indicator.GetType();
			// Every data series is stored with its concrete type, so LoadDataSeries can
			// deserialize it without knowing the class in advance.
			var dataSeriesInfo = indicator.DataSeries.Select(s =>
			{
				var seriesType = s.GetType();
				return new DataSeriesInfo {Type = seriesType.AssemblyQualifiedName, Settings = s.Serialize(seriesType)};
			}).ToList();
			// Settings is the indicator serialized as its runtime type. The LineSeries list is
			// stored as it is and is written through its data-member properties.
			IndicatorInfo main = new IndicatorInfo
			{
				Type = type.AssemblyQualifiedName,
				Settings = indicator.Serialize(type),
				SourceType = indicator.SourceDataSeries.Type,
				DataSeries = dataSeriesInfo,
				LineSeries = indicator.LineSeries,
				ShowDescription = indicator.ShowDescription
			};
			// A source indicator is saved whole and nested as a string. For example, a moving
			// average of an RSI of candles gives an RSI record inside the moving average's record,
			// and the RSI's own SourceType is a candle series.
			if (main.SourceType == DataSeriesType.Indicator)
			{
				var series = (IndicatorSeries)indicator.SourceDataSeries;
				main.SourceSeries = Save(series.Indicator);
				main.SourceSeriesId = series.SeriesId;
			}

			// The record is serialized once more, so the result is a string that holds other
			// serialized strings.
			return main.Serialize();
		}
	}
}
