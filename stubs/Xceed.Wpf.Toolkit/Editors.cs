// Stand-in for the Extended WPF Toolkit's property grid editors (Xceed.Wpf.Toolkit); not the real library.
using System.Windows;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
	/// <summary>Builds the editor element for one property item.</summary>
	public interface ITypeEditor
	{
		FrameworkElement ResolveEditor(PropertyItem propertyItem);
	}

	/// <summary>An editor of type <typeparamref name="T"/> whose <see cref="ValueProperty"/> is bound to the item's Value.</summary>
	public abstract class TypeEditor<T> : ITypeEditor where T : FrameworkElement, new()
	{
		protected T Editor;

		protected DependencyProperty ValueProperty;

		public virtual FrameworkElement ResolveEditor(PropertyItem propertyItem)
		{
			Editor = new T();
			SetValueDependencyProperty();
			ResolveValueBinding(propertyItem);
			return Editor;
		}

		protected abstract void SetValueDependencyProperty();

		protected virtual void ResolveValueBinding(PropertyItem propertyItem)
		{
			BindingOperations.SetBinding(Editor, ValueProperty, new Binding("Value")
			{
				Source = propertyItem,
				Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
			});
		}
	}
}
