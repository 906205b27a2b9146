using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using OBVENO.DataFeedsCore.Commissions;

namespace OBVENO.View.Commissions
{
	/// <summary>
	/// Interaction logic for RulesCollectionWindow.xaml
	/// </summary>
	public partial class RulesCollectionWindow : StyledWindow
	{
		#region DependencyProperties

		/// <summary>
		/// Initializes the <see cref="ItemsSource" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource",
				typeof(IList),
				typeof(RulesCollectionWindow),
				new UIPropertyMetadata(null));

		/// <summary>
		/// Initializes the <see cref="ItemsSourceType" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceTypeProperty =
			DependencyProperty.Register("ItemsSourceType",
				typeof(Type),
				typeof(RulesCollectionWindow),
				new UIPropertyMetadata(null));

		/// <summary>
		/// Initializes the <see cref="NewItemTypes" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty NewItemTypesProperty =
			DependencyProperty.Register("NewItemTypes",
				typeof(List<CommissionRuleType>),
				typeof(RulesCollectionWindow),
				new UIPropertyMetadata(null));

		/// <summary>
		/// Initializes the <see cref="IsReadOnly" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly",
				typeof(bool),
				typeof(RulesCollectionWindow),
				new UIPropertyMetadata(false));

		#endregion DependencyProperties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RulesCollectionWindow" /> class.
		/// </summary>
		public RulesCollectionWindow()
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets the items source — source of the items.
		/// </summary>
		public IList ItemsSource
		{
			get { return (IList)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>
		/// Gets the type of the items source — type of the new source item.
		/// </summary>
		public Type ItemsSourceType
		{
			// Used only when ItemsSource is null: OK then creates a list of this type, which needs
			// a public parameterless constructor.
			get { return (Type)GetValue(ItemsSourceTypeProperty); }
			set { SetValue(ItemsSourceTypeProperty, value); }
		}

		/// <summary>
		/// Gets the new item types.
		/// </summary>
		public List<CommissionRuleType> NewItemTypes
		{
			get { return (List<CommissionRuleType>)GetValue(NewItemTypesProperty); }
			set { SetValue(NewItemTypesProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether the window should be readonly.
		/// </summary>
		public bool IsReadOnly
		{
			// True disables the New and Delete commands in the control.
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		#endregion Properties

		#region Methods

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// Persist before closing; the control's additions and deletions live only in copies
			// until this call.
			rulesCollection.PersistChanges();
			this.Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Closing without PersistChanges discards every addition and deletion; the source list
			// is left untouched.
			this.Close();
		}

		#endregion Methods

	}
}
