// Stand-in for WPF's System.Windows.Application (PresentationFramework); not the real thing. No WPF
// application runs under Mono, so Current is null and 002's ThreadSafeObservableCollection raises
// its events on the caller's thread.
namespace System.Windows
{
    public class Application : System.Windows.Threading.DispatcherObject
    {
        public static Application Current => null;
    }
}
