// Stand-in for WPF's System.Windows.Controls.UserControl and Image (PresentationFramework); not
// the real thing. They only let types whose signatures name them load under Mono: the
// command-buffer and bitmap surfaces (IRenderSurface names RenderControl, a UserControl, and
// Image). Nothing here draws; WPF screens do not run under Mono.
namespace System.Windows.Controls
{
    public class UserControl
    {
    }

    public class Image
    {
    }
}
