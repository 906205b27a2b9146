using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using OBVENO.DataFeedsCore;

namespace OBVENO.View.SecurityRoutes
{
	/// <summary>
	/// Table of security routes. It edits copies of the routes in ItemsSource; PersistChanges puts
	/// the edited copies into ItemsSource in their place.
	/// </summary>
	public class SecurityRoutesControl : Control
	{
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register(nameof(ItemsSource), typeof(IList), typeof(SecurityRoutesControl),
				new UIPropertyMetadata(null, (d, e) => ((SecurityRoutesControl)d).OnItemsSourceChanged((IList)e.NewValue)));

		static SecurityRoutesControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SecurityRoutesControl), new FrameworkPropertyMetadata(typeof(SecurityRoutesControl)));
		}

		public IList ItemsSource
		{
			get => (IList)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		/// <summary>
		/// The edited copies.
		/// </summary>
		public ObservableCollection<SecurityRoute> Items { get; } = new ObservableCollection<SecurityRoute>();

		public void PersistChanges()
		{
			var itemsSource = ItemsSource;
			if (itemsSource == null)
				return;

			itemsSource.Clear();
			foreach (var item in Items)
				itemsSource.Add(item);
		}

		private void OnItemsSourceChanged(IList newValue)
		{
			Items.Clear();
			if (newValue == null)
				return;

			foreach (SecurityRoute item in newValue)
				Items.Add(Clone(item));
		}

		private static SecurityRoute Clone(SecurityRoute source)
		{
			// A shallow copy of every field, the base classes' included.
			var result = (SecurityRoute)Activator.CreateInstance(source.GetType());
			for (var type = source.GetType(); type != null; type = type.BaseType)
				foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
					field.SetValue(result, field.GetValue(source));
			return result;
		}
	}
}
