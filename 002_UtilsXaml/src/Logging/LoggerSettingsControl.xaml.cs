using System.Windows.Controls;

namespace Utils.Xaml.Logging;

/// <summary>
/// Tree of logger sources with a level picker each.
/// </summary>
public partial class LoggerSettingsControl : UserControl
{
    public LoggerSettingsControl()
    {
        InitializeComponent();
    }

    public LoggerSettingsViewModel Model
    {
        get => (LoggerSettingsViewModel)DataContext;
        set => DataContext = value;
    }
}
