/*
 * Lets the user edit a list of commission rules in a separate modal window. The advanced settings
 * button opens a RulesCollectionWindow owned by the main window, hands it the rule types from the
 * service provider, and binds its ItemsSource to this control's list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using OBVENO.DataFeedsCore.Commissions;
using Utils.Common;

namespace OBVENO.View.Commissions
{
	/// <summary>
	/// Interaction logic for RulesCollectionEditor.xaml
	/// </summary>
	public partial class RulesCollectionEditor : UserControl
	{
        #region DependencyProperty

		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource",
				typeof(IList),
				typeof(RulesCollectionEditor),
				new UIPropertyMetadata(null));

        #endregion // DependencyProperty

		#region Constructors

		public RulesCollectionEditor()
		{
			InitializeComponent();
		}

		#endregion // Constructors

		#region Properties

		/// <summary>
		/// Gets the items source.
		/// </summary>
		public IList ItemsSource
		{
			get { return (IList)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		#endregion //Properties

		#region Methods

		private void AdvancedSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			var rulesTypes = ServiceProvider.Get<List<CommissionRuleType>>();

			var window = new RulesCollectionWindow
			{
				NewItemTypes = rulesTypes,
				Owner = Application.Current.MainWindow
			};
			// The bound window edits copies of the items. Its OK handler then clears and refills
			// this same list in place, so this control sees the saved rules.
			BindingOperations.SetBinding(window, RulesCollectionWindow.ItemsSourceProperty,
				new Binding("ItemsSource") { Source = this });

			// ShowDialog blocks until the window closes through OK or Cancel.
			window.ShowDialog();
		}

		#endregion Methods
	}
}
