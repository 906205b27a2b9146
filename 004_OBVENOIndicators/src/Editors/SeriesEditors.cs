namespace OBVENO.Indicators.Editors
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;

	using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

	/// <summary>
	/// Property-grid editor of a series, like <see cref="LineDataSeriesEditor"/>: it only shows the
	/// value and offers no way to change it.
	/// </summary>
	public class DataSeriesEditor<TSeries> : UserControl, ITypeEditor
	{
		public static readonly DependencyProperty SeriesProperty =
			DependencyProperty.Register(
				nameof(Series),
				typeof(TSeries),
				typeof(DataSeriesEditor<TSeries>),
				new FrameworkPropertyMetadata(default(TSeries), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public TSeries Series
		{
			get { return (TSeries)GetValue(SeriesProperty); }
			set { SetValue(SeriesProperty, value); }
		}

		public DataSeriesEditor()
		{
			var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
			text.SetBinding(TextBlock.TextProperty, new Binding(nameof(Series)) { Source = this });
			Content = text;
		}

		public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
		{
			// Two-way so the displayed series follows the property item's Value.
			BindingOperations.SetBinding(
				this,
				SeriesProperty,
				new Binding("Value")
				{
					Source = propertyItem,
					ValidatesOnExceptions = true,
					ValidatesOnDataErrors = true,
					Mode = BindingMode.TwoWay
				});
			return this;
		}
	}

	public class ValueDataSeriesEditor : DataSeriesEditor<ValueDataSeries>
	{
	}

	public class BandDataSeriesEditor : DataSeriesEditor<RangeDataSeries>
	{
	}

	public class CandleDataSeriesEditor : DataSeriesEditor<CandleDataSeries>
	{
	}
}
