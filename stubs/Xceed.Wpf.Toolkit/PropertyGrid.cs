// Stand-in for the Extended WPF Toolkit's PropertyGrid (Xceed.Wpf.Toolkit); not the real library.
// It lists the browsable properties of SelectedObject (ordered by PropertyOrder) and gives each an
// editor: an EditorTemplateDefinition for the exact property type, else the ITypeEditor named by an
// EditorAttribute, else a nested grid of an [ExpandableObject] value's properties, else a plain box.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
	public class PropertyGrid : Control
	{
		public static readonly DependencyProperty SelectedObjectProperty =
			DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid),
				new UIPropertyMetadata(null, (d, e) => ((PropertyGrid)d).UpdateProperties()));

		private static readonly DependencyPropertyKey PropertiesPropertyKey =
			DependencyProperty.RegisterReadOnly("Properties", typeof(IList), typeof(PropertyGrid), new UIPropertyMetadata(null));

		public static readonly DependencyProperty PropertiesProperty = PropertiesPropertyKey.DependencyProperty;

		static PropertyGrid()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(typeof(PropertyGrid)));
		}

		public object SelectedObject
		{
			get => GetValue(SelectedObjectProperty);
			set => SetValue(SelectedObjectProperty, value);
		}

		public IList Properties => (IList)GetValue(PropertiesProperty);

		public Collection<EditorTemplateDefinition> EditorDefinitions { get; } = new Collection<EditorTemplateDefinition>();

		private void UpdateProperties()
		{
			var instance = SelectedObject;
			var items = new List<PropertyItem>();
			if (instance != null)
				foreach (var descriptor in TypeDescriptor.GetProperties(instance).Cast<PropertyDescriptor>()
							 .Where(p => p.IsBrowsable)
							 .OrderBy(p => p.Attributes.OfType<PropertyOrderAttribute>().Select(a => a.Order).DefaultIfEmpty(int.MaxValue).First()))
					items.Add(CreateItem(instance, descriptor));
			// The list is flat here, with no grouping by Category. By default the toolkit grid
			// shows properties in categories (IsCategorized).
			SetValue(PropertiesPropertyKey, items);
		}

		private PropertyItem CreateItem(object instance, PropertyDescriptor descriptor)
		{
			var item = new PropertyItem
			{
				Instance = instance,
				PropertyDescriptor = descriptor,
				DisplayName = descriptor.DisplayName,
				Description = descriptor.Description,
				IsReadOnly = descriptor.IsReadOnly,
			};
			BindingOperations.SetBinding(item, PropertyItem.ValueProperty,
				new Binding(descriptor.Name) { Source = instance, Mode = descriptor.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay });
			item.Editor = ResolveEditor(item);
			return item;
		}

		private FrameworkElement ResolveEditor(PropertyItem item)
		{
			var descriptor = item.PropertyDescriptor;
			var definition = EditorDefinitions.FirstOrDefault(d => d.TargetProperties != null &&
				d.TargetProperties.Cast<object>().Any(t => (t as TargetPropertyType)?.Type == descriptor.PropertyType || Equals(t, descriptor.Name)));
			if (definition?.EditingTemplate?.LoadContent() is FrameworkElement templated)
			{
				// The template's bindings ("Value", "IsReadOnly") resolve against the property item.
				templated.DataContext = item;
				return templated;
			}

			var editorType = descriptor.Attributes.OfType<EditorAttribute>()
				.Select(a => Type.GetType(a.EditorTypeName, false))
				.FirstOrDefault(t => t != null && typeof(ITypeEditor).IsAssignableFrom(t));
			if (editorType != null)
				return ((ITypeEditor)Activator.CreateInstance(editorType)).ResolveEditor(item);

			var mode = item.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
			FrameworkElement editor;
			// The attribute may sit on the property or on its type; the nested grid uses these editors.
			if (descriptor.Attributes.OfType<ExpandableObjectAttribute>().Any())
			{
				var nested = new PropertyGrid();
				foreach (var editorDefinition in EditorDefinitions)
					nested.EditorDefinitions.Add(editorDefinition);
				nested.SetBinding(SelectedObjectProperty, new Binding("Value") { Source = item });
				editor = nested;
			}
			else if (descriptor.PropertyType == typeof(bool))
			{
				editor = new CheckBox { IsEnabled = !item.IsReadOnly };
				editor.SetBinding(ToggleButtonIsChecked, new Binding("Value") { Source = item, Mode = mode });
			}
			else if (descriptor.PropertyType.IsEnum)
			{
				editor = new ComboBox { ItemsSource = Enum.GetValues(descriptor.PropertyType), IsEnabled = !item.IsReadOnly };
				editor.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding("Value") { Source = item, Mode = mode });
			}
			else
			{
				// Numbers, dates and colours also fall through to a TextBox in this stub. The
				// toolkit grid gives them its up-down and colour-picker editors by default.
				editor = new TextBox { IsReadOnly = item.IsReadOnly };
				editor.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = item, Mode = mode });
			}
			return editor;
		}

		private static readonly DependencyProperty ToggleButtonIsChecked = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
	}

	/// <summary>One row of the grid: the edited property of <see cref="Instance"/> and its editor.</summary>
	public class PropertyItem : Control
	{
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(object), typeof(PropertyItem),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(PropertyItem), new UIPropertyMetadata(false));

		public static readonly DependencyProperty DisplayNameProperty =
			DependencyProperty.Register("DisplayName", typeof(string), typeof(PropertyItem), new UIPropertyMetadata(null));

		public static readonly DependencyProperty EditorProperty =
			DependencyProperty.Register("Editor", typeof(FrameworkElement), typeof(PropertyItem), new UIPropertyMetadata(null));

		static PropertyItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyItem), new FrameworkPropertyMetadata(typeof(PropertyItem)));
		}

		public object Value
		{
			get => GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public bool IsReadOnly
		{
			get => (bool)GetValue(IsReadOnlyProperty);
			set => SetValue(IsReadOnlyProperty, value);
		}

		public string DisplayName
		{
			get => (string)GetValue(DisplayNameProperty);
			set => SetValue(DisplayNameProperty, value);
		}

		public FrameworkElement Editor
		{
			get => (FrameworkElement)GetValue(EditorProperty);
			set => SetValue(EditorProperty, value);
		}

		public string Description { get; set; }

		public object Instance { get; set; }

		public PropertyDescriptor PropertyDescriptor { get; set; }
	}

	/// <summary>An editor given as a template for the properties named in <see cref="TargetProperties"/>.</summary>
	public class EditorTemplateDefinition
	{
		/// <summary>Property names, or <see cref="TargetPropertyType"/> for every property of a type.</summary>
		public IList TargetProperties { get; set; }

		public DataTemplate EditingTemplate { get; set; }
	}

	public class TargetPropertyType
	{
		public Type Type { get; set; }
	}
}
