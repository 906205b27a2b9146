/*
 * Draws each frame into a GDI+ bitmap and publishes it through a WPF WriteableBitmap shown by an
 * Image. BeginRender takes a monitor lock, resizes the bitmap when needed (disposing the cached
 * layout bitmaps), builds a context through the factory and starts it. EndRender finishes that
 * context, copies the pixels into the WriteableBitmap and releases the lock. The two calls must
 * therefore be paired on the same thread. WpfOnRender then points the Image at the current
 * WriteableBitmap.
 */
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.GDIPlus;
using BRARIVIA.Rendering.Control;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Media.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using WpfPixelFormats = System.Windows.Media.PixelFormats;

internal sealed class RenderSurface : IRenderSurface
{
    // Source
    readonly Func<Bitmap, RenderSurface, BitmapRenderContext> emitNewContext;
    /// <summary>
    /// Taken in the constructor from the instance belonging to the constructing thread.
    /// </summary>
    readonly ITextRenderer gdiTextRenderer;
    /// <summary>
    /// Non-null only between BeginRender and EndRender; a BeginRender call made in that window
    /// returns this same context.
    /// </summary>
    RenderContext renderContext;
    readonly object syncLock = new object();
    /// <summary>
    /// Disposed by Reset, which runs on DeInit and whenever the draw bitmap is recreated.
    /// </summary>
    readonly LayoutBitmapCache resources = new LayoutBitmapCache();

    // Target
    WriteableBitmap WpfBitmap;
    RenderControl wfsRenderControl;
    double dpiHorizontal;
    /// <summary>
    /// Scale factors that are multiplied by 96 for the WriteableBitmap; 1.5 gives 144 DPI.
    /// </summary>
    double dpiVirtical;

    // Context - Depended
    Bitmap drawTarget;

    // Neutral
    ExceptionCollector errorHandler;
    /// <summary>
    /// The clamped size from the last BeginRender, recorded even when the bitmap is reused.
    /// </summary>
    Size controlSize;

    public string Name { get { return StringLookup.ek(-2053898418); } }

    Bitmap DrawTarget { get { return drawTarget; } set { drawTarget = value; } }

    /// <summary>
    /// Falls back to 0 while no bitmap exists yet.
    /// </summary>
    int DrawTargetWidth { get { return DrawTarget?.Width ?? 0; } }

    int DrawTargetHeight { get { return DrawTarget?.Height ?? 0; } }

    internal LayoutBitmapCache GetResources()
    {
        return resources;
    }

    internal Func<Bitmap, RenderSurface, BitmapRenderContext> GetBitmapFactory()
    {
        return emitNewContext;
    }

    public ITextRenderer TextRenderer { get { return gdiTextRenderer; } }

    public ExceptionCollector ErrorCollector { get { return errorHandler; } set { errorHandler = value; } }

    public System.Drawing.Size Size { get { return controlSize; } private set { controlSize = value; } }

    public RenderSurface(Func<Bitmap, RenderSurface, BitmapRenderContext> emitRc)
    {
        emitNewContext = emitRc;
        gdiTextRenderer = GDIPlusCachedBitmapTextRenderer.GetThreadInstance();
    }

    /// <summary>
    /// Applies the same minimum of 10 as CheckPreConditionAndReset, so both agree. A request of 0×5
    /// is treated as 10×10 and returns true only if the bitmap is missing or not 10×10.
    /// </summary>
    public bool IsNeedToRedraw(int currentWidth, int currentHeight)
    {
        // Case avoid zero bitmap exception.
        currentWidth = Math.Max(10, currentWidth);
        currentHeight = Math.Max(10, currentHeight);

        return DrawTarget == null || ((DrawTarget.Width != currentWidth) || (DrawTarget.Height != currentHeight));
    }

    public void SetWindowsFormsHandle(IntPtr handle) { }

    public void Initialize(RenderControl renderControl, double dpiHorizontal, double dpiVirtical)
    {
        wfsRenderControl = renderControl;
        this.dpiHorizontal = dpiHorizontal;
        this.dpiVirtical = dpiVirtical;
    }

    public void DeInit()
    {
        Reset();
    }

    public void Reset()
    {
        GetResources().Dispose();
    }

    public RenderContext BeginRender(int virtualWidth, int virtualHeight)
    {
        // The lock is not released here; EndRender releases it. Other threads block until then,
        // and a repeat call on the owning thread re-enters the lock.
        Monitor.Enter(syncLock);

        // Case already processing Render.
        if (renderContext != null)
        {
            return renderContext;
        }

        // Makes sure DrawTarget exists at the clamped size before the factory receives it.
        CheckPreConditionAndReset(virtualWidth, virtualHeight);

        renderContext = GetBitmapFactory()(DrawTarget, this);

        // Each new context is set to nearest-neighbour interpolation and aliased text before
        // drawing begins.
        renderContext.SetInterpolationMode(RenderInterpolationModes.NearestNeighbor);
        renderContext.SetTextRenderingHint(RenderTextRenderingHint.Aliased);

        renderContext.BeginRender();
        return renderContext;
    }

    /// <summary>
    /// Ends the frame that BeginRender started: finishes the context, copies the bitmap into the
    /// WPF bitmap and releases the lock BeginRender took. A null context (BeginRender failed) only
    /// releases the lock.
    /// </summary>
    public int EndRender(RenderContext renderContext)
    {
        try
        {
            if (renderContext != null)
            {
                renderContext.EndRender();
                // Called only after EndRender, so the finished frame is the one copied. LockSource
                // re-enters syncLock, which this thread already holds.
                LockSource();
            }
        }
        finally
        {
            // Cleared even if EndRender throws, so the next BeginRender builds a fresh context and
            // the lock is not left held.
            this.renderContext = null;
            Monitor.Exit(syncLock);
        }
        return 0;
    }

    public void WpfOnRender(System.Windows.Controls.Image image, System.Windows.Size tSize)
    {
        // If bitmap is not created or changed.
        if (image.Source != WpfBitmap)
        {
            image.Source = WpfBitmap;
        }
    }

    void LockSource()
    {
        lock (syncLock)
        {
            // When WpfBitmap is null, each lifted comparison is null != width, which is true, so
            // the first call always creates it.
            if (WpfBitmap?.PixelWidth != this.DrawTarget.Width
                || WpfBitmap?.PixelHeight != this.DrawTarget.Height)
            {
                WpfBitmap = new WriteableBitmap(this.DrawTarget.Width, this.DrawTarget.Height,
                    96 * dpiHorizontal, 96 * dpiVirtical, WpfPixelFormats.Bgra32, null);

                // Requests a new WPF render pass so that WpfOnRender can swap the Image source to
                // the new bitmap.
                wfsRenderControl.InvalidateVisual();
            }

            // Runs every frame. A Format32bppArgb bitmap stores its bytes in B, G, R, A order in
            // memory, matching Bgra32.
            this.DrawTarget.CopyTo(WpfBitmap);
        }
    }

    /// <summary>
    /// Returns true when a new bitmap was created.
    /// </summary>
    bool CheckPreConditionAndReset(int currentWidth, int currentHeight)
    {
        // Case avoid zero bitmap exception.
        currentWidth = Math.Max(10, currentWidth);
        currentHeight = Math.Max(10, currentHeight);

        this.Size = new Size(currentWidth, currentHeight);

        var requireInitializeGdiBitmap = DrawTarget == null
            || ((DrawTarget.Width != currentWidth) || (DrawTarget.Height != currentHeight));

        if (requireInitializeGdiBitmap)
        {
            // After a new bitmap is created, Reset disposes the layout bitmap cache.
            DrawTarget = new Bitmap(currentWidth, currentHeight, PixelFormat.Format32bppArgb);
            Reset();

            return true;
        }
        return false;
    }
}
