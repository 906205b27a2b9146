using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace Utils.Xaml;

public static class XamlExtensions
{
    /// <summary>
    /// Runs the action on the dispatcher's thread: at once when already there, otherwise queued
    /// (<paramref name="async"/>) or waited for.
    /// </summary>
    public static void GuiAsync(this Dispatcher dispatcher, Action action, bool async)
    {
        if (dispatcher.CheckAccess())
            action();
        else if (async)
            dispatcher.BeginInvoke(action);
        else
            dispatcher.Invoke(action);
    }

    /// <summary>
    /// Binds the element's property to <paramref name="path"/> of <paramref name="source"/>.
    /// </summary>
    public static BindingExpressionBase SetBinding(this FrameworkElement element, DependencyProperty property, object source, string path, IValueConverter converter = null)
    {
        return element.SetBinding(property, new Binding(path) { Source = source, Converter = converter });
    }
}
