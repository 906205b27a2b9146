/*
 * Multi-binding converter for the updater title. The first bound value is a format string that is
 * filled through Put with the next three values. A non-string first value yields null, and fewer
 * than four values throw IndexOutOfRangeException.
 */
using System.Globalization;
using System.Windows.Data;
using Utils.Common;
using Utils.Xaml.Properties;

namespace Utils.Xaml.AutomaticUpdater;

public sealed class AutoUpdaterControlTitleConverter : IMultiValueConverter
{
    object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values[0] is not string format) return null;

        return format.Put(values[1], values[2], values[3]);
    }

    object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
