namespace OBVENO.Indicators.Editors
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;

	using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

	public partial class BandDataSeriesEditor : UserControl, ITypeEditor
	{
		/// <summary>
		/// Typed RangeDataSeries; like the line series editor, this editor only shows the value and offers no way to change it.
		/// </summary>
		public static readonly DependencyProperty SeriesProperty =
			DependencyProperty.Register(
				nameof(Series),
				typeof(RangeDataSeries),
				typeof(BandDataSeriesEditor),
				new FrameworkPropertyMetadata(default(RangeDataSeries), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public RangeDataSeries Series
		{
			get { return (RangeDataSeries)GetValue(SeriesProperty); }
			set { SetValue(SeriesProperty, value); }
		}



		public BandDataSeriesEditor()
		{
			InitializeComponent();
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
}
