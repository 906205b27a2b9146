/*
 * Code-behind for the updater details control; it only loads its XAML-defined content.
 */
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace Utils.Xaml.AutomaticUpdater;

public partial class AutoUpdaterDetailsControl : UserControl
{
    public AutoUpdaterDetailsControl()
    {
        InitializeComponent();
    }
}
