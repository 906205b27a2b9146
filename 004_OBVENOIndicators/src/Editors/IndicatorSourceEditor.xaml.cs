/*
 * Property-grid editor for an indicator's input series. ResolveEditor remembers the edited
 * indicator and binds Series two-way to the grid item's Value. The Select command opens
 * IndicatorSourceWindow seeded with that indicator, its provider and the current series, and it
 * writes the chosen series back only when the dialog is confirmed.
 */
namespace OBVENO.Indicators.Editors
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;

	using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

	/// <summary>
	/// Логика взаимодействия для IndicatorSourceEditor.xaml
	/// </summary>
	public partial class IndicatorSourceEditor : UserControl, ITypeEditor
	{
		/// <summary>
		/// Set by ResolveEditor; while it is null, CanExecuteSelectCommand keeps the Select command
		/// disabled.
		/// </summary>
		private Indicator _indicator;

		#region Public properties

		/// <summary>
		/// Two-way by default, so assigning Series after the dialog closes also updates the bound
		/// property item.
		/// </summary>
		public static readonly DependencyProperty SeriesProperty =
			DependencyProperty.Register(nameof(Series), typeof(IDataSeries), typeof(IndicatorSourceEditor),
				new FrameworkPropertyMetadata(default(IDataSeries), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public IDataSeries Series
		{
			get { return (IDataSeries)GetValue(SeriesProperty); }
			set { SetValue(SeriesProperty, value); }
		}

		#endregion // Public properties

		/// <summary>
		/// Initializes a new instance of the <see cref="IndicatorSourceEditor"/> class.
		/// </summary>
		public IndicatorSourceEditor()
		{
			this.InitializeComponent();
		}

		public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
		{
			_indicator = propertyItem.Instance as Indicator;
			BindingOperations.SetBinding(this, SeriesProperty,
						new Binding("Value") { Source = propertyItem, ValidatesOnExceptions = true, ValidatesOnDataErrors = true, Mode = BindingMode.TwoWay });
			return this;
		}

		#region Select command

		public static readonly RoutedCommand SelectCommand = new RoutedCommand();

		private void ExecutedSelectCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// The window's DataProvider is typed IndicatorDataProvider, so the indicator's
			// provider is cast explicitly here.
			var dialog = new IndicatorSourceWindow
			{
				DataProvider = (IndicatorDataProvider)_indicator.DataProvider,
				SourceIndicator = _indicator,
				Title = _indicator.Name,
				Series = this.Series,
			};

			// ShowDialog returns a nullable bool; a cancel or close gives false, and only true
			// replaces the bound series.
			if (dialog.ShowDialog() == true)
			{
				Series = dialog.Series;
			}
		}

		private void CanExecuteSelectCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			// Picking a source is allowed only for an indicator that is not set to use candles.
			e.CanExecute = _indicator != null && !_indicator.UseCandles;
		}

		#endregion
	}
}
