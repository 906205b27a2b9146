// Stand-in for WPF's System.Windows.Input.KeyEventArgs (PresentationCore); not the real thing.
// Only the type: 004's chart objects name it in their key hooks, which nothing calls under Mono.
namespace System.Windows.Input
{
    public class KeyEventArgs : EventArgs
    {
    }
}
