/*
 * Dialog that lets the user pick an input series for an indicator from two tree branches that fill
 * on demand: the data provider's candle parts, and the output series of each available indicator
 * type. Each unfilled node holds one placeholder string so it shows an expander, and expanding it
 * replaces the placeholder with real items. When the tree's item containers are generated, the
 * incoming Series is found and selected, and _isInitializing mutes the selection handler during
 * that step. The OK command needs a non-null Series and closes with DialogResult true.
 */
namespace OBVENO.Indicators.Editors
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using OBVENO.View;

	/// <summary>
	/// Логика взаимодействия для IndicatorSourceWindow.xaml
	/// </summary>
	public partial class IndicatorSourceWindow : StyledWindow
	{
		public static readonly RoutedCommand OkCommand = new RoutedCommand();

		public static readonly DependencyProperty DataProviderProperty =
			DependencyProperty.Register(nameof(DataProvider), typeof(IndicatorDataProvider), typeof(IndicatorSourceWindow));

		public static readonly DependencyProperty SeriesProperty =
			DependencyProperty.Register(nameof(Series), typeof(IDataSeries), typeof(IndicatorSourceWindow), new PropertyMetadata(SeriesPropertyChanged));

		public static readonly DependencyProperty SourceIndicatorProperty =
			DependencyProperty.Register(nameof(SourceIndicator), typeof(Indicator), typeof(IndicatorSourceWindow));

		/// <summary>
		/// True only while ItemContainerGenerator_StatusChanged preselects the incoming series, so
		/// TreeView_OnSelectedItemChanged leaves Series and the property grid alone during that.
		/// </summary>
		private bool _isInitializing;

		public IndicatorDataProvider DataProvider
		{
			get { return (IndicatorDataProvider)GetValue(DataProviderProperty); }
			set { SetValue(DataProviderProperty, value); }
		}

		/// <summary>
		/// Whenever Series becomes an IndicatorSeries, including one assigned before the window is
		/// shown, the property grid switches to that series' indicator.
		/// </summary>
		private static void SeriesPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			((IndicatorSourceWindow)sender).OnSeriesPropertyChanged((IDataSeries)args.NewValue);
		}

		public IDataSeries Series
		{
			get { return (IDataSeries)GetValue(SeriesProperty); }
			set { SetValue(SeriesProperty, value); }
		}

		public Indicator SourceIndicator
		{
			get { return (Indicator)GetValue(SourceIndicatorProperty); }
			set { SetValue(SourceIndicatorProperty, value); }
		}

		public IndicatorSourceWindow()
		{
			InitializeComponent();
			TrieView.ItemContainerGenerator.StatusChanged += this.ItemContainerGenerator_StatusChanged;
			// Placeholder children: the Expanded handlers treat a single string item as a node
			// that has not been filled yet.
			TwCandles.Items.Add("");
			TwIndicators.Items.Add("");
		}

		private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (_isInitializing)
			{
				return;
			}
			// A Tag may hold a CandlePartSeries, an IndicatorSeries, or an IndicatorTypeInfo for
			// an indicator-type node. Series is cleared first, so it stays null for non-series
			// nodes, and that keeps OK disabled.
			var selectedItem = ((TreeViewItem)((TreeView)sender).SelectedItem).Tag;
			PropertyGrid.SelectedObject = null;
			this.Series = null;
			var candleSeries = selectedItem as CandlePartSeries;
			if (candleSeries != null)
			{
				Series = candleSeries;
			}
			var indicatorSeries = selectedItem as IndicatorSeries;
			if (indicatorSeries != null)
			{
				Series = indicatorSeries;
				PropertyGrid.SelectedObject = indicatorSeries.Indicator;
			}
		}

		private void OnSeriesPropertyChanged(IDataSeries series)
		{
			var indicatorSeries = series as IndicatorSeries;
			if (indicatorSeries != null)
			{
				PropertyGrid.SelectedObject = indicatorSeries.Indicator;
			}
		}

		private void ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
		{
			// StatusChanged fires for several generator states; preselection waits until the
			// containers exist.
			if (TrieView.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				return;
			}

			if (this.Series == null)
			{
				return;
			}

			_isInitializing = true;

			// Candle-part types select the candle item whose Tag is the same series instance.
			// Indicator series find the provider's type info for the indicator's runtime type,
			// fill that node, and select the child at position SeriesId.
			switch (Series.Type)
			{
				case DataSeriesType.Bars:
				case DataSeriesType.Open:
				case DataSeriesType.High:
				case DataSeriesType.Low:
				case DataSeriesType.Close:
				case DataSeriesType.Volume:
					// The loop below can only match once this branch's placeholder has been
					// replaced by series items.
					TwCandles.IsExpanded = true;
					foreach (TreeViewItem item in TwCandles.Items)
					{
						if (item.Tag == Series)
						{
							item.IsSelected = true;
							item.BringIntoView();
						}
					}
					break;
				case DataSeriesType.Indicator:
					TwIndicators.IsExpanded = true;
					var indicatorSeries = (IndicatorSeries)Series;
					// Matches on the exact runtime type; the result is null if the provider lists
					// no such type.
					var indicatorType = DataProvider.Indicators.FirstOrDefault(t => t.Type == indicatorSeries.Indicator.GetType());
					foreach (TreeViewItem item in TwIndicators.Items)
					{
						if (item.Tag == indicatorType)
						{
							InitIndicatorTreeItem(item);
							TwIndicators.IsExpanded = true;
							// Counts the node's child items until it reaches SeriesId; for
							// example, SeriesId 2 selects the third child.
							int i = 0;
							foreach (TreeViewItem sourceItem in item.Items)
							{
								if (i != indicatorSeries.SeriesId)
								{
									i++;
									continue;
								}
								sourceItem.IsSelected = true;
								sourceItem.BringIntoView();
								break;
							}
						}
					}
					break;
				default:
					// Any other series type, such as Line, Band or Value, throws.
					throw new ArgumentOutOfRangeException();
			}

			_isInitializing = false;
		}

		private void TwCandles_OnExpanded(object sender, RoutedEventArgs e)
		{
			TreeViewItem item = (TreeViewItem)e.Source;
			// Expanded bubbles up from nested items, so e.Source is the item actually expanded.
			// Anything other than a lone placeholder string means the item was already filled.
			if (item.Items.Count != 1 || !(item.Items[0] is string))
			{
				return;
			}
			item.Items.Clear();
			// Every candle series except the whole-bar one is listed, headed by its DataSeriesType
			// and tagged with the series instance, so preselection can match it by reference.
			foreach (var series in DataProvider.CandlesDataSeries.Where(s => s.Type != DataSeriesType.Bars))
			{
				item.Items.Add(new TreeViewItem { Header = series.Type, Tag = series });
			}
		}

		private void TwIndicators_OnExpanded(object sender, RoutedEventArgs e)
		{
			TreeViewItem item = (TreeViewItem)e.Source;
			if (item.Items.Count != 1 || !(item.Items[0] is string))
			{
				return;
			}
			item.Items.Clear();
			// Indicator types are sorted by name, and each gets its own placeholder so its series
			// are built only when it is expanded.
			foreach (var indicator in DataProvider.Indicators.OrderBy(i => i.Name))
			{
				var indicatorItem = new TreeViewItem { Header = indicator.Name, Tag = indicator };
				indicatorItem.Items.Add("");
				item.Items.Add(indicatorItem);
			}
		}

		private void TwIndicatorSeries_OnExpanded(object sender, RoutedEventArgs e)
		{
			InitIndicatorTreeItem((TreeViewItem)e.Source);
		}

		private void InitIndicatorTreeItem(TreeViewItem item)
		{
			if (item.Items.Count != 1 || !(item.Items[0] is string))
			{
				return;
			}

			// Creates a fresh instance of the tagged indicator type and attaches the dialog's
			// provider before its DataSeries list is read.
			var indicator = (Indicator)Activator.CreateInstance(((IndicatorTypeInfo)item.Tag).Type);
			indicator.DataProvider = DataProvider;

			item.Items.Clear();
			// Only series that match the source indicator's mode are offered: candle series when
			// it uses candles, non-candle series otherwise. Each IndicatorSeries keeps its index
			// in the full list; with series [line, candle, line] and UseCandles false, the items
			// carry indexes 0 and 2.
			for (int i = 0; i < indicator.DataSeries.Count; i++)
			{
				if (SourceIndicator.UseCandles && indicator.DataSeries[i] is CandleDataSeries
					|| !SourceIndicator.UseCandles && !(indicator.DataSeries[i] is CandleDataSeries))
				{
					var seriesItem = new TreeViewItem { Header = indicator.DataSeries[i].Name, Tag = new IndicatorSeries(indicator, i) };
					item.Items.Add(seriesItem);
				}
			}
		}

		#region Store

		private void OkCommand_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// OK stays enabled only while a series is chosen, whether picked in the tree or passed
			// in by the caller.
			e.CanExecute = Series != null;
		}

		private void OkCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Makes ShowDialog return true, which the caller uses as the signal to take Series.
			DialogResult = true;
			Close();
		}

		#endregion
	}
}
