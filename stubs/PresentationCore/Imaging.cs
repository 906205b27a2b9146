// Stand-in for WPF's System.Windows.Media.Imaging.WriteableBitmap (PresentationCore); not the real
// thing. Only the type: the bitmap surface holds one for the WPF screen, which does not run
// under Mono.
namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap
    {
    }
}
