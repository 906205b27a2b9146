/*
 * Contract for a drawing surface that can be hosted through a Windows Forms handle or drawn into a
 * WPF Image. Each frame is framed by BeginRender, which returns a RenderContext, and EndRender,
 * which takes that context back and returns an int.
 */
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.GDIPlus;

namespace BRARIVIA.Rendering.Control
{
    public interface IRenderSurface
    {
        string Name { get; }
        ITextRenderer TextRenderer { get; }
        System.Drawing.Size Size { get; }
        ExceptionCollector ErrorCollector { get; set; }
        bool IsNeedToRedraw(int width, int height);
        void SetWindowsFormsHandle(System.IntPtr controlHandle);
        void Initialize(RenderControl parent, double dpiXScale, double dpiYScale);
        RenderContext BeginRender(int width, int height);
        int EndRender(RenderContext renderContext);
        void WpfOnRender(System.Windows.Controls.Image image, System.Windows.Size renderScale);
        void DeInit();
        void Reset();
    }
}
