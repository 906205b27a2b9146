using System.Globalization;
using System.Windows.Data;

namespace Utils.Xaml.Converters;

/// <summary>
/// Turns true into false and back, both ways; a value that is not a bool leaves the target unchanged.
/// </summary>
public sealed class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool b ? !b : Binding.DoNothing;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool b ? !b : Binding.DoNothing;
    }
}
