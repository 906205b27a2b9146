// Stand-in for the Extended WPF Toolkit's DateTimePicker (Xceed.Wpf.Toolkit); not the real library.
// It is WPF's DatePicker with the toolkit's Value and Format names.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
	public enum DateTimeFormat
	{
		FullDateTime,
		LongDate,
		ShortDate
	}

	public class DateTimePicker : DatePicker
	{
		/// <summary>The picked date: the same property as SelectedDate.</summary>
		public static readonly DependencyProperty ValueProperty = SelectedDateProperty;

		public static readonly DependencyProperty FormatProperty =
			DependencyProperty.Register("Format", typeof(DateTimeFormat), typeof(DateTimePicker),
				new UIPropertyMetadata(DateTimeFormat.FullDateTime, (d, e) =>
					((DateTimePicker)d).SelectedDateFormat = (DateTimeFormat)e.NewValue == DateTimeFormat.ShortDate ? DatePickerFormat.Short : DatePickerFormat.Long));

		public DateTime? Value
		{
			get => SelectedDate;
			set => SelectedDate = value;
		}

		public DateTimeFormat Format
		{
			get => (DateTimeFormat)GetValue(FormatProperty);
			set => SetValue(FormatProperty, value);
		}
	}
}
