/*
 * Holds one element property's brush for data contract serialization, keeping it as a XAML string
 * and building the Brush lazily on first read. Bind records the element type and property. While
 * Custom is false, ResetBrush replaces the brush with the styled default taken from a new element
 * of that type.
 */
namespace OBVENO.View.BrushEditors
{
	using System;
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using System.Windows;
	using System.Windows.Media;

	using Utils.Xaml;

	[DataContract]
	public class BrushInfo : INotifyPropertyChanged
	{
		private Brush _brush;
		private string _brushData;
		private bool _custom;
		private Type _type;
		private DependencyProperty _property;

		[IgnoreDataMember]
		public Brush Brush
		{
			get
			{
				if (_brush == null && _brushData != null)
				{
					_brush = _brushData.DeserializeBrush();
				}
				return _brush;
			}
			set
			{
				// Reading Brush here first deserializes any pending data, so an equal value raises
				// no change event.
				if (Brush.IsEqual(value))
				{
					return;
				}
				_brush = value;
				_brushData = null;
				OnPropertyChanged("Brush");
			}
		}

		[DataMember]
		public bool Custom
		{
			get
			{
				return _custom;
			}
			set
			{
				if (_custom == value)
				{
					return;
				}
				_custom = value;
				OnPropertyChanged("Custom");

				// Turning Custom off restores the default brush, while turning it on keeps the
				// current one.
				ResetBrush();
			}
		}

		[DataMember]
		public string BrushData
		{
			get
			{
				return Brush.Serialize();
			}
			set
			{
				_brushData = value;
			}
		}

		public void Bind(FrameworkElement element, DependencyProperty property)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			if (property == null)
			{
				throw new ArgumentNullException("property");
			}

			_type = element.GetType();
			_property = property;

			element.SetBinding(property, this, "Brush", null);
		}

		public void ResetBrush()
		{
			if (_custom || _type == null)
			{
				return;
			}

			// The bound type needs a parameterless constructor, and there must be a running
			// Application.
			FrameworkElement element = (FrameworkElement)Activator.CreateInstance(_type);
			element.Style = (Style)Application.Current.TryFindResource(_type);
			Brush = (Brush)element.GetValue(_property);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
