// Stand-in for WPF's System.Windows.Input.KeyEventArgs, MouseEventArgs, RoutedCommand and
// Interop.HwndSource (PresentationCore); not the real thing. Only the types: 004's chart objects
// name KeyEventArgs in their key hooks, which nothing calls under Mono, and its editors (with
// 001's StyledWindow, their base) hold or override members naming the others; they are loaded
// with every type of the indicators assembly.
namespace System.Windows.Input
{
    public class KeyEventArgs : EventArgs
    {
    }

    public class MouseEventArgs : EventArgs
    {
    }

    public class RoutedCommand
    {
    }
}

namespace System.Windows.Interop
{
    public class HwndSource
    {
    }
}
