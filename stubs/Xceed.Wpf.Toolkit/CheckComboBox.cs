// Stand-in for the Extended WPF Toolkit's CheckComboBox (Xceed.Wpf.Toolkit); not the real library.
// A drop-down of check boxes: ticking one adds its item to SelectedItems and calls
// OnItemSelectionChanged; changing SelectedItems in code updates the ticks.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
	public class CheckComboBox : ItemsControl
	{
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(CheckComboBox), new UIPropertyMetadata(null));

		public static readonly DependencyProperty ValueMemberPathProperty =
			DependencyProperty.Register("ValueMemberPath", typeof(string), typeof(CheckComboBox), new UIPropertyMetadata(null));

		private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();

		static CheckComboBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckComboBox), new FrameworkPropertyMetadata(typeof(CheckComboBox)));
		}

		public CheckComboBox()
		{
			_selectedItems.CollectionChanged += OnSelectedItemsChanged;
		}

		/// <summary>
		/// In this stub Text is a plain property that selection never updates. The toolkit's
		/// CheckComboBox shows the selected items in Text.
		/// </summary>
		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public string ValueMemberPath
		{
			get => (string)GetValue(ValueMemberPathProperty);
			set => SetValue(ValueMemberPathProperty, value);
		}

		public IList SelectedItems => _selectedItems;

		protected override DependencyObject GetContainerForItemOverride() => new CheckBox();

		protected override bool IsItemItsOwnContainerOverride(object item) => item is CheckBox;

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);
			var box = (CheckBox)element;
			box.IsChecked = _selectedItems.Contains(item);
			box.Click -= OnItemClick;
			box.Click += OnItemClick;
		}

		/// <summary>Called when the user ticks or unticks an item.</summary>
		protected virtual void OnItemSelectionChanged(ItemSelectionChangedEventArgs e)
		{
		}

		private void OnItemClick(object sender, RoutedEventArgs e)
		{
			var box = (CheckBox)sender;
			var item = ItemContainerGenerator.ItemFromContainer(box);
			var isSelected = box.IsChecked == true;
			if (isSelected)
				_selectedItems.Add(item);
			else
				_selectedItems.Remove(item);
			OnItemSelectionChanged(new ItemSelectionChangedEventArgs(this, item, isSelected));
		}

		private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (var item in Items)
				if (ItemContainerGenerator.ContainerFromItem(item) is CheckBox box)
					box.IsChecked = _selectedItems.Contains(item);
		}
	}
}

namespace Xceed.Wpf.Toolkit.Primitives
{
	public class ItemSelectionChangedEventArgs : RoutedEventArgs
	{
		public ItemSelectionChangedEventArgs(object source, object item, bool isSelected)
			: base(null, source)
		{
			Item = item;
			IsSelected = isSelected;
		}

		public object Item { get; }

		public bool IsSelected { get; }
	}
}
