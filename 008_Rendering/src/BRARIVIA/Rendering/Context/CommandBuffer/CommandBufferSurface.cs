/*
 * Serves as the surface for command-buffer contexts, holding the text renderer and error collector
 * they use and the factory that makes them. BeginRender records the requested size and makes a
 * fresh context through the factory. EndRender and the windowing, WPF and lifecycle members do
 * nothing, and IsNeedToRedraw always reports false.
 */
using System;
using BRARIVIA.Rendering.Context.GDIPlus;
using BRARIVIA.Rendering.Control;

namespace BRARIVIA.Rendering.Context.CommandBuffer;

public class CommandBufferSurface : IRenderSurface
{
    private ITextRenderer _textRenderer;
    private ExceptionCollector _errorCollector;
    private System.Drawing.Size _size;

    private readonly Func<System.Drawing.Size, CommandBufferSurface, CommandBufferRenderContext> _createContextFactory;

    /// <summary>
    /// The factory is required because BeginRender and nested layout contexts are both made through
    /// it.
    /// </summary>
    public CommandBufferSurface(Func<System.Drawing.Size, CommandBufferSurface, CommandBufferRenderContext> createContextFactory)
    {
        if (createContextFactory == null)
        {
            throw new ArgumentNullException(nameof(createContextFactory));
        }

        _createContextFactory = createContextFactory;
    }

    public string Name => "Command buffer surface";

    public ITextRenderer TextRenderer
    {
        get => _textRenderer;
        set => _textRenderer = value;
    }

    public ExceptionCollector ErrorCollector
    {
        get => _errorCollector;
        set => _errorCollector = value;
    }

    public System.Drawing.Size Size => _size;

    private void SetSize(System.Drawing.Size size) => _size = size;

    /// <summary>
    /// Contexts call this to make nested layout contexts on the same surface.
    /// </summary>
    internal Func<System.Drawing.Size, CommandBufferSurface, CommandBufferRenderContext> GetContextFactory() => _createContextFactory;

    public bool IsNeedToRedraw(int width, int height) => false;

    public void SetWindowsFormsHandle(nint controlHandle)
    {
    }

    public void Initialize(RenderControl parent, double dpiXScale, double dpiYScale)
    {
    }

    /// <summary>
    /// Every call returns a new context; none are reused between calls.
    /// </summary>
    public RenderContext BeginRender(int width, int height)
    {
        SetSize(new System.Drawing.Size(width, height));
        return GetContextFactory().Invoke(Size, this);
    }

    public int EndRender(RenderContext renderContext) => 0;

    public void WpfOnRender(System.Windows.Controls.Image image, System.Windows.Size renderScale)
    {
    }

    public void DeInit()
    {
    }

    public void Reset()
    {
    }
}
