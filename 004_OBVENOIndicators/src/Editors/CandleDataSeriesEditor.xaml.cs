namespace OBVENO.Indicators.Editors
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;

	using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

	public partial class CandleDataSeriesEditor : UserControl, ITypeEditor
	{
		/// <summary>
		/// Typed CandleDataSeries; like the line series editor, this editor only shows the value and offers no way to change it.
		/// </summary>
		public static readonly DependencyProperty SeriesProperty =
			DependencyProperty.Register(
				nameof(Series),
				typeof(CandleDataSeries),
				typeof(CandleDataSeriesEditor),
				new FrameworkPropertyMetadata(default(CandleDataSeries), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public CandleDataSeries Series
		{
			get { return (CandleDataSeries)GetValue(SeriesProperty); }
			set { SetValue(SeriesProperty, value); }
		}



		public CandleDataSeriesEditor()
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
