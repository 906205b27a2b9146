using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBVENO.DataFeedsCore.Commissions;

namespace OBVENO.View.Commissions
{
	/// <summary>
	/// The combo box part is optional; every use of it is null-checked.
	/// </summary>
	[TemplatePart(Name = "PART_NewItemTypesComboBox", Type = typeof(ComboBox))]
	public class RulesCollectionControl : Control
	{
		/// <summary>
		/// Kept so the Loaded handler can be detached when the template is applied again.
		/// </summary>
		ComboBox _newItemTypesComboBox;

		#region DependencyProperty

		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly",
				typeof(bool),
				typeof(RulesCollectionControl),
				new UIPropertyMetadata(false));
		public static readonly DependencyProperty ItemsProperty =
			DependencyProperty.Register("Items",
				typeof(ObservableCollection<object>),
				typeof(RulesCollectionControl),
				new UIPropertyMetadata(null));
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource",
				typeof(IList),
				typeof(RulesCollectionControl),
				new UIPropertyMetadata(null, ItemsSourceChanged));
		public static readonly DependencyProperty ItemsSourceTypeProperty =
			DependencyProperty.Register("ItemsSourceType",
				typeof(Type),
				typeof(RulesCollectionControl),
				new UIPropertyMetadata(null));
		public static readonly DependencyProperty NewItemTypesProperty =
			DependencyProperty.Register("NewItemTypes",
				typeof(List<CommissionRuleType>),
				typeof(RulesCollectionControl),
				new UIPropertyMetadata(null));
		public static readonly DependencyProperty SelectedItemProperty =
			DependencyProperty.Register("SelectedItem",
				typeof(object),
				typeof(RulesCollectionControl),
				new UIPropertyMetadata(null));

		#endregion // DependencyProperty

		#region Constructors

		static RulesCollectionControl()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RulesCollectionControl), 
				new FrameworkPropertyMetadata(typeof(RulesCollectionControl)));
		}

		public RulesCollectionControl()
		{
			// Created per instance: a reference-type default in property metadata would be one
			// collection shared by every control.
			Items = new ObservableCollection<object>();

			// Template buttons raising New pass the rule Type as parameter; Delete passes the
			// entry to remove.
			CommandBindings.Add(new CommandBinding(ApplicationCommands.New, New_Executed, New_CanExecute));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, Delete_Executed, Delete_CanExecute));
		}

		#endregion // Constructors

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether the collection is in readonly mode.
		/// </summary>
		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		/// <summary>
		/// Gets the collection of the edited items.
		/// </summary>
		public ObservableCollection<object> Items
		{
			get { return (ObservableCollection<object>)GetValue(ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}
		/// <summary>
		/// Gets the collectin of the items used as a source.
		/// </summary>
		public IList ItemsSource
		{
			get { return (IList)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = d as RulesCollectionControl;
			if (item != null)
				item.OnItemSourceChanged((IList)e.OldValue, (IList)e.NewValue);
		}

		/// <summary>
		/// Handles changes of the ItemsSource property.
		/// </summary>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		public void OnItemSourceChanged(IList oldValue, IList newValue)
		{
			if (newValue == null)
				return;

			// Another source replaces the copies of the previous one.
			if (oldValue != null)
				Items.Clear();

			// Each source entry is cloned, so edits change only the copies until PersistChanges. A
			// null new list leaves Items unchanged.
			foreach (var item in newValue)
				Items.Add(Clone(item));
		}

		/// <summary>
		/// Gets the type of items used as a source.
		/// </summary>
		/// <remarks>
		/// Source type should have parameterless constructor.
		/// </remarks>
		public Type ItemsSourceType
		{
			get { return (Type)GetValue(ItemsSourceTypeProperty); }
			set { SetValue(ItemsSourceTypeProperty, value); }
		}
		/// <summary>
		/// Gets the types of the items, that could be added to the collection.
		/// </summary>
		public List<CommissionRuleType> NewItemTypes
		{
			get { return (List<CommissionRuleType>)GetValue(NewItemTypesProperty); }
			set { SetValue(NewItemTypesProperty, value); }
		}
		/// <summary>
		/// Gets the SelectedItem.
		/// </summary>
		public object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		#endregion // Properties

		#region Methods

		/// <summary>
		/// Is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate.
		/// In simplest terms, this means the method is called just before a UI element displays in an application.
		/// For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Detach from the previous template's combo box before replacing it, so that one no
			// longer fires the handler.
			if (_newItemTypesComboBox != null)
				_newItemTypesComboBox.Loaded -= SelectFirstNewItemType;

			_newItemTypesComboBox = GetTemplateChild("PART_NewItemTypesComboBox") as ComboBox;

			if (_newItemTypesComboBox != null)
				_newItemTypesComboBox.Loaded += SelectFirstNewItemType;
		}

		private void SelectFirstNewItemType(object sender, RoutedEventArgs e)
		{
			// Preselects the first rule type each time the combo box loads.
			if (_newItemTypesComboBox != null)
				_newItemTypesComboBox.SelectedIndex = 0;
		}

		private void New_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The parameter must be a Type implementing ICommissionRule, or the cast in CreateItem
			// throws InvalidCastException.
			var item = CreateItem((Type)e.Parameter);
			Items.Add(item);
			SelectedItem = item;
		}

		private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var type = e.Parameter as Type;
			// CanExecute starts as false, so a non-Type parameter, a type without a public
			// parameterless constructor, or read-only mode leaves New disabled.
			if (type != null && type.GetConstructor(Type.EmptyTypes) != null && !IsReadOnly)
				e.CanExecute = true;
		}

		private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Removes the first entry equal to the parameter; nothing happens if none matches.
			Items.Remove(e.Parameter);
		}

		private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (e.Parameter != null) && !IsReadOnly;
		}

		private static void CloneValues(object source, object dest)
		{
			// Walks the base chain because GetFields on a derived type omits private fields
			// declared in its bases. The copy is shallow: reference fields point at the same
			// objects as the source.
			for (var type = source.GetType(); type != null; type = type.BaseType)
				foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
					field.SetValue(dest, field.GetValue(source));
		}

		private static object Clone(object source)
		{
			// Needs a public parameterless constructor, else Activator throws
			// MissingMethodException; a null entry throws at GetType.
			var result = Activator.CreateInstance(source.GetType());
			CloneValues(source, result);
			return result;
		}

		private IList CreateItemSource()
		{
			// Returns null when no type is set or it lacks a public parameterless constructor; the
			// cast throws if the type is not an IList.
			if (ItemsSourceType == null)
				return null;

			var constructor = ItemsSourceType.GetConstructor(Type.EmptyTypes);
			if (constructor == null)
				return null;

			return (IList)constructor.Invoke(null);
		}

		/// <summary>
		/// Create a new instance of the item.
		/// </summary>
		/// <param name="type">An ICommissionRule type.</param>
		/// <returns>CommissionGroupItem instance with a new rule.</returns>
		private object CreateItem(Type type)
		{
			var item = new CommissionGroupItem();
			item.Rule = (ICommissionRule)Activator.CreateInstance(type);
			return item;
		}

		/// <summary>
		/// Copy changes to the items source.
		/// </summary>
		public void PersistChanges()
		{
			var itemsSource = GetItemsSource();
			if (itemsSource == null)
				return;

			// Clearing first drops deleted entries. The source then holds the edited copies
			// themselves, not new clones.
			itemsSource.Clear();
			foreach (var item in Items)
				itemsSource.Add(item);
		}

		private IList GetItemsSource()
		{
			// With no source bound, a list of ItemsSourceType is created and stored; its change
			// handler sees an empty list and adds nothing to Items.
			return ItemsSource ?? (ItemsSource = CreateItemSource());
		}

		#endregion // Methods
	}
}
