/*
 * Draws onto a GDI+ Bitmap in two ways: a Graphics object handles shapes, images and text, and a
 * pixel wrapper created on demand handles clears and layout copies. The two share the one bitmap.
 * GetWriteableImage opens the wrapper, and every Graphics-based draw first calls
 * MaterializeWriteableIfNeeded to dispose it, as EndRender also does. The clip field holds the
 * clip in whole pixels; it is recomputed after each clip or transform change, and rectangle and
 * ellipse calls test against it to skip work that falls fully outside. Drawing calls mark the
 * context modified, and DrawLayout takes a whole-canvas copy path only while nothing has been
 * drawn yet.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using BRARIVIA.Rendering;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.GDIPlus;
using BRARIVIA.Rendering.Tools;
using Utils.Common;

/// <summary>
/// Simple Bitmap RenderContext using the blasting fast Writeable API in .NET
/// </summary>
internal sealed class BitmapRenderContext : RenderContext
{
    /// <summary>
    /// The bitmap resource cache to use per rendering
    /// </summary>
    private readonly IDrawingResourcesCache bitmapResourceCache;

    /// <summary>
    /// GDI+ surface over the bitmap, created once in the constructor; its clip and transform are
    /// the source that UpdateClipBounds reads.
    /// </summary>
    private readonly Graphics graphics;

    /// <summary>
    /// Bitmap size captured at construction; UpdateClipBounds caps the clip width and height with
    /// these.
    /// </summary>
    private readonly int width;

    private readonly int height;

    /// <summary>
    /// Kept within the bitmap in device space: x and y are never left of or above it, and width and
    /// height never exceed the bitmap size. Refreshed by SetClip, ResetClip, TranslateTransform and
    /// the constructor.
    /// </summary>
    private Rectangle clip;

    /// <summary>
    /// Target bitmap; it is wrapped by GetWriteableImage for direct pixel work and is the copy
    /// target in DrawLayout's fast path.
    /// </summary>
    private readonly Bitmap renderOverlayBitmap;

    /// <summary>
    /// Optional; when null, DrawLayout and CreateLayoutRenderContext throw instead of drawing.
    /// </summary>
    private readonly RenderSurface renderSurface;

    /// <summary>
    /// Open pixel wrapper, or null when the Graphics path is current; set only by GetWriteableImage
    /// and cleared only by MaterializeWriteableIfNeeded.
    /// </summary>
    private BitmapPixels writeable;

    /// <summary>
    /// Per-thread text renderer that all DrawString and Measure calls delegate to; EndRender asks
    /// it to release unused resources.
    /// </summary>
    private readonly GDIPlusCachedBitmapTextRenderer gdipText;

    public BitmapRenderContext(Bitmap bitmap, RenderSurface surface = null)
    {
        if (bitmap == null)
            throw new ArgumentNullException(nameof(bitmap));

        bitmapResourceCache = SimpleDrawingResourcesCache.Instance;

        gdipText = GDIPlusCachedBitmapTextRenderer.GetThreadInstance();

        this.renderOverlayBitmap = bitmap;
        this.renderSurface = surface;

        // Graphics must exist before UpdateClipBounds and the mode setters below, because all of
        // them read or write it.
        this.graphics = Graphics.FromImage(bitmap);
        this.width = bitmap.Width;
        this.height = bitmap.Height;
        this.SetSize(new Size(this.width, this.height));

        this.UpdateClipBounds();

        // Defaults are nearest-neighbour image scaling and aliased text until a caller changes
        // them.
        SetInterpolationMode(RenderInterpolationModes.NearestNeighbor);

        SetTextRenderingHint(RenderTextRenderingHint.Aliased);
    }

    protected internal override string Name => "GDI+";

    public override Rectangle ClipBounds => this.clip;

    public override int SetInterpolationMode(RenderInterpolationModes mode)
    {
        // The value is cast directly, so RenderInterpolationModes members must share numeric
        // values with GDI+ InterpolationMode.
        graphics.InterpolationMode = (InterpolationMode)mode;

        return 0;
    }

    public override int SetTextRenderingHint(RenderTextRenderingHint mode)
    {
        // The base keeps its own copy of the hint before it is mapped to the GDI+ value.
        base.SetTextRenderingHint(mode);

        graphics.TextRenderingHint = mode.ToTextRenderingHint();

        return 0;
    }

    public override int SetSmoothingMode(RenderSmoothingModes mode)
    {
        // Cast directly, so RenderSmoothingModes values must match GDI+ SmoothingMode.
        graphics.SmoothingMode = (SmoothingMode)mode;

        return 0;
    }

    public override int DrawLine(RenderPen pen, int x1, int y1, int x2, int y2)
    {
        // A null pen draws nothing and leaves the modified state untouched; every draw method
        // returns 0 whatever happens.
        if (pen == null)
            return 0;

        this.UpdateCanvasLine(this.bitmapResourceCache.GetPen(pen), x1, y1, x2, y2);

        this.Modified();

        return 0;
    }

    public override int DrawLines(RenderPen pen, Point[] points)
    {
        if (pen == null)
            return 0;

        this.UpdateCanvasLines(this.bitmapResourceCache.GetPen(pen), points);

        this.Modified();

        return 0;
    }

    public override int DrawRectangle(RenderPen pen, Rectangle r)
    {
        if (pen == null)
            return 0;

        // If Rectangle is outside of Clip - Skip
        var testRectangle = r;
        // Only the visible part is tested, but the full r is drawn, so a partly clipped outline
        // keeps its true edges; e.g. r (-10,-10,20,20) with clip (0,0,100,100) intersects to 10x10
        // and is drawn, while a fully outside r becomes empty and is skipped.
        testRectangle.Intersect(this.clip);

        if (testRectangle.Height < 1 || testRectangle.Width < 1)
            return 0;

        this.UpdateCanvasRectangle(this.bitmapResourceCache.GetPen(pen), r);

        this.Modified();

        return 0;
    }

    public override int DrawEllipse(RenderPen pen, Rectangle r)
    {
        if (pen == null)
            return 0;

        this.UpdateCanvasEllipse(this.bitmapResourceCache.GetPen(pen), r);

        this.Modified();

        return 0;
    }

    public override int DrawPolygon(RenderPen pen, Point[] points)
    {
        if (pen == null)
            return 0;

        // A polygon can only be rendered if there are at least 2 points
        if (points.Length < 2)
            return 0;

        this.UpdateCanvasPolygon(this.bitmapResourceCache.GetPen(pen), points);

        this.Modified();

        return 0;
    }

    public override int Clear(Color color)
    {
        if (this.renderOverlayBitmap != null)
        {
            // Bulk fill writes each pixel with the ARGB value; the wrapper stays open until the
            // next Graphics draw or EndRender.
            GetWriteableImage().Fill(color.ToArgb());
        }
        else // Use direct rendering
        {
            this.graphics.Clear(color);
        }

        this.Modified();

        return 0;
    }

    public override int FillRectangle(Color color, Rectangle r)
    {
        // If Rectangle is outside of Clip - Skip
        var testRectangle = r;
        // The fill is limited to the clipped intersection: r (-5,0,20,10) with clip (0,0,100,100)
        // fills only (0,0,15,10).
        testRectangle.Intersect(this.clip);

        if (testRectangle.Height < 1 || testRectangle.Width < 1)
            return 0;

        this.UpdateCanvasFillRectangle(this.bitmapResourceCache.GetBrush(color), testRectangle);

        this.Modified();

        return 0;
    }

    public override int FillRectangle(Color color, Color color2, Rectangle r, bool horizontal)
    {
        // If Rectangle is outside of Clip - Skip
        var testRectangle = r;
        testRectangle.Intersect(this.clip);

        if (testRectangle.Height < 1 || testRectangle.Width < 1)
            return 0;

        // The gradient spans the full r while only testRectangle is filled, so a clipped fill
        // shows just its part of the colour range; r at x 0..200 clipped to 0..100 fills the first
        // half of the gradient.
        var linearGradient = this.bitmapResourceCache.GetBrush(color, color2, r, horizontal);

        this.UpdateCanvasFillRectangle(linearGradient, testRectangle);

        this.Modified();

        return 0;
    }

    public override int FillPolygon(Color color, Point[] points)
    {
        // No clip test here; GDI+ clips the fill itself.
        this.UpdateCanvasFillPolygon(this.bitmapResourceCache.GetBrush(color), points);

        this.Modified();

        return 0;
    }

    public override int FillPolygon(Color color, Color color2, Point[] points, bool horizontal)
    {
        int minX, maxX, minY, maxY;
        // First throws on an empty array. The bounding box of all points sizes the gradient:
        // points (10,5),(30,20),(0,15) give the rectangle (0,5,30,15).
        var firstPoint = points.First();
        minX = firstPoint.X;
        minY = firstPoint.Y;
        maxX = minX;
        maxY = minY;

        foreach (var point in points)
        {
            minX = Math.Min(minX, point.X);
            maxX = Math.Max(maxX, point.X);
            minY = Math.Min(minY, point.Y);
            maxY = Math.Max(maxY, point.Y);
        }

        var linearGradient = this.bitmapResourceCache.GetBrush(color, color2,
            new Rectangle(minX, minY, maxX - minX, maxY - minY), horizontal);

        this.UpdateCanvasFillPolygon(linearGradient, points);

        this.Modified();

        return 0;
    }

    public override int FillEllipse(Color color, Rectangle r)
    {
        // If Rectangle is outside of Clip - Skip
        var testRectangle = r;
        // As in DrawRectangle, the test uses the intersection but the full r is filled, so a
        // partly visible ellipse keeps its shape.
        testRectangle.Intersect(this.clip);

        if (testRectangle.Height < 1 || testRectangle.Width < 1)
            return 0;

        this.UpdateCanvasFillEllipse(this.bitmapResourceCache.GetBrush(color), r);

        this.Modified();

        return 0;
    }

    public override int DrawFillRectangle(RenderPen pen, Color fillcolor, Rectangle r)
    {
        if (pen == null)
            return 0;

        // The outline is drawn first and the fill is then inset by the pen thickness so it lands
        // inside the stroke.
        this.DrawRectangle(pen, r);
        //// I need this, because the pen width might be pretty thick when rendering on big zoom

        var penThickness = (int)Math.Round(pen.Width);

        // Hack to make rounding work
        var halfOfPenThickness = (penThickness + 1) / 2;
        var zero = (0);

        // Worked example: pen width 3 gives halfOfPenThickness 2, so (0,0,10,10) moves to (2,2);
        // the shrink below is 1+2=3, giving (2,2,7,7). Pen width 4 gives a shift of 2 and a shrink
        // of 4, giving (2,2,6,6).
        r.X = r.X + halfOfPenThickness + zero;
        r.Y = r.Y + halfOfPenThickness + zero;

        // Shrink by another halfOfPenThickness
        halfOfPenThickness = penThickness / 2 + halfOfPenThickness;

        r.Width = r.Width - halfOfPenThickness - (2 * zero);
        r.Height = r.Height - halfOfPenThickness - (2 * zero);

        // The inset rectangle goes through FillRectangle, so it is still clipped and skipped when
        // empty.
        this.FillRectangle(fillcolor, r);

        return 0;
    }

    public override int DrawString(string text, RenderFont font, Color color, int x, int y)
    {
        // Null font or blank text draws nothing; otherwise the context is marked modified only
        // when the text renderer reports that it drew.
        if (font == null || text.IsNullOrWhiteSpace())
            return 0;

        if (gdipText.GDIPlusDrawString(this, this.GetFontAntiAliasingByStateAndSize(font), text, font, color, x,
                y))
            this.Modified();

        return 0;
    }

    public override int DrawString(string text, RenderFont font, Color color, int x, int y, RenderStringFormat format)
    {
        if (font == null || text.IsNullOrWhiteSpace())
            return 0;

        if (gdipText.GDIPlusDrawString(this, this.GetFontAntiAliasingByStateAndSize(font), text, font,
            color, x, y, format))
            this.Modified();

        return 0;
    }

    public override int DrawString(string text, RenderFont font, Color color, Rectangle layoutRectangle)
    {
        if (font == null || text.IsNullOrWhiteSpace())
            return 0;

        if (gdipText.GDIPlusDrawString(this, this.GetFontAntiAliasingByStateAndSize(font), text, font,
            color, layoutRectangle))
            this.Modified();

        return 0;
    }

    public override int DrawString(string text, RenderFont font, Color color, Rectangle layoutRectangle,
        RenderStringFormat format)
    {
        if (font == null || text.IsNullOrWhiteSpace())
            return 0;

        if (gdipText.GDIPlusDrawString(this, this.GetFontAntiAliasingByStateAndSize(font), text, font,
            color, layoutRectangle, format))
            this.Modified();

        return 0;
    }

    public override Size MeasureString(string text, RenderFont font)
    {
        // A null font measures as empty; text is passed through unchecked.
        if (font == null)
            return Size.Empty;

        return this.gdipText.MeasureString(this.GetFontAntiAliasingByStateAndSize(font), text, font);
    }

    public override Rectangle MeasureStringWithOverhang(string text, RenderFont font)
    {
        if (font == null)
            return Rectangle.Empty;

        return this.gdipText.MeasureStringWithOverhang(this.GetFontAntiAliasingByStateAndSize(font), text, font);
    }

    public override int DrawStaticImage(Image image, Rectangle desRect)
    {
        if (image == null)
            return 0;

        // The pixel wrapper is closed before the Graphics draw, as in every Graphics-based path.
        this.MaterializeWriteableIfNeeded();

        this.graphics.DrawImage(image, desRect);

        this.Modified();

        return 0;
    }

    public override int DrawLayout(DrawingLayout layout, Point point = default(Point))
    {
        if (this.renderSurface == null)
            throw new InvalidOperationException(
                "Drawing of Layouts is only allowed on buffered render sessions");

        // Use Command Buffer to render into pixel map
        var renderOverlayMap = this.renderSurface.GetResources().GetCachedBitmap(layout);

        // We can only do layout check when drawing to the canvas
        if (this.renderOverlayBitmap != null)
        {
            // Use Optimized Complete Canvas Renders without any other Draws before
            if (this.IsModified == false)
            {
                // Fast path: with nothing drawn yet, the layout bitmap is copied straight into the
                // canvas pixels instead of being composited.
                var canvasMap = this.renderOverlayBitmap;

                var renderSize = renderOverlayMap.Size;
                var canvasSize = canvasMap.Size;

                // If the sizes differ or the layout is placed off the origin, only the overlap of
                // both sizes is copied, from the layout's origin to point on the canvas.
                if (renderOverlayMap.Size != canvasMap.Size || point != Point.Empty)
                {
                    // The copy size is the smaller of both sizes in each axis: a 300x200 layout on
                    // a 250x250 canvas at point (10,10) copies source (0,0,250,200) to the canvas
                    // rectangle (10,10,250,200).
                    var renderRect = new Rectangle(point,
                        new Size(Math.Min(renderSize.Width, canvasSize.Width),
                            Math.Min(renderSize.Height, canvasSize.Height)));
                    // An empty overlap returns without marking the context modified.
                    if (renderRect.Width < 1 || renderRect.Height < 1)
                        return 0;

                    this.GetWriteableImage()
                        .CopyRegion(renderOverlayMap, new Rectangle(Point.Empty, renderRect.Size), renderRect);
                }
                else
                {
                    this.GetWriteableImage().CopyFrom(renderOverlayMap);
                }

                this.Modified();

                return 0;
            }
        }

        // Fallback, or just use direct .Net Common Rendering
        this.MaterializeWriteableIfNeeded();

        this.graphics.DrawImage(renderOverlayMap, point);

        this.Modified();

        return 0;
    }

    public override int SetClip(Rectangle rect)
    {
        // GDI+ takes the rectangle in the current transformed space; the cached clip is then
        // recomputed from it.
        this.graphics.SetClip(rect);

        this.UpdateClipBounds();

        return 0;
    }

    public override int ResetClip()
    {
        this.graphics.ResetClip();
        this.UpdateClipBounds();
        return 0;
    }

    public override int TranslateTransform(int x, int y)
    {
        // The cached clip must be recomputed because GDI+ reports ClipBounds in the new translated
        // coordinates.
        this.graphics.TranslateTransform(x, y);
        this.UpdateClipBounds();

        return 0;
    }

    public override RenderContext CreateLayoutRenderContext(DrawingLayout layout)
    {
        if (renderSurface == null)
            throw new InvalidOperationException(
                "Creation of Layout RenderContexts are only allowed on buffered render sessions");

        // The layout bitmap is fetched or created, and a new context over it is built by the
        // surface's factory; the same surface is passed on, so that context can also draw layouts.
        var renderOverlayMap = this.renderSurface.GetResources().GetOrCreateBitmap(layout);

        return renderSurface.GetBitmapFactory()(renderOverlayMap, renderSurface);
    }

    protected internal override void EndRender()
    {
        // if we have a commandbuffer, compile what is still needed
        this.MaterializeWriteableIfNeeded();

        this.graphics?.Flush();

        this.gdipText.CleanUnusedResources();
    }

    private void UpdateClipBounds()
    {
        // ClipBounds is a float rectangle in the current transformed space; it is rounded to whole
        // pixels here, and its origin is kept on the bitmap in device space (dx, dy: translation).
        var clipRectangle = this.graphics.ClipBounds;
        // Example: after TranslateTransform(-20,0), dx is -20; a ClipBounds X of 10 becomes device
        // -10, is raised to 0, and is stored back as 20 in transformed space.
        int dx, dy;
        using (var transform = this.graphics.Transform)
        {
            dx = (int)Math.Round(transform.OffsetX);
            dy = (int)Math.Round(transform.OffsetY);
        }

        this.clip = new Rectangle(
            Math.Max((int)Math.Round(clipRectangle.X) + dx, 0) - dx,
            Math.Max((int)Math.Round(clipRectangle.Y) + dy, 0) - dy,
            Math.Min((int)Math.Round(clipRectangle.Width), this.width),
            Math.Min((int)Math.Round(clipRectangle.Height), this.height));
    }

    private BitmapPixels GetWriteableImage()
    {
        // The wrapper is created once and reused by later pixel operations until
        // MaterializeWriteableIfNeeded disposes it.
        if (this.writeable != null) return this.writeable;

        this.writeable = BitmapExtensions.WrapBitmap(this.renderOverlayBitmap);

        return this.writeable;
    }

    private void MaterializeWriteableIfNeeded()
    {
        // Nothing to do when no wrapper is open; after disposal the next GetWriteableImage wraps
        // the bitmap afresh.
        if (this.writeable == null)
            return;

        this.writeable.Dispose();
        this.writeable = null;
    }

    private void UpdateCanvasLine(Pen pen, int x1, int y1, int x2, int y2)
    {
        // The cache may return no pen, in which case nothing is drawn, though the public caller
        // still marks the context modified.
        if (pen == null)
            return;

        // make sure common rendering is up to date
        this.MaterializeWriteableIfNeeded();

        this.graphics.DrawLine(pen, x1, y1, x2, y2);
    }

    private void UpdateCanvasLines(Pen pen, Point[] points)
    {
        if (pen == null)
            return;

        // make sure common rendering is up to date
        this.MaterializeWriteableIfNeeded();

        this.graphics.DrawLines(pen, points);
    }

    private void UpdateCanvasRectangle(Pen pen, Rectangle rectangle)
    {
        if (pen == null)
            return;

        // make sure common rendering is up to date
        this.MaterializeWriteableIfNeeded();

        this.graphics.DrawRectangle(pen, rectangle);
    }

    private void UpdateCanvasEllipse(Pen pen, Rectangle rectangle)
    {
        if (pen == null)
            return;

        // make sure common rendering is up to date
        this.MaterializeWriteableIfNeeded();

        this.graphics.DrawEllipse(pen, rectangle);
    }

    private void UpdateCanvasPolygon(Pen pen, Point[] points)
    {
        if (pen == null)
            return;

        // make sure common rendering is up to date
        this.MaterializeWriteableIfNeeded();

        this.graphics.DrawPolygon(pen, points);
    }

    private void UpdateCanvasFillRectangle(Brush brush, Rectangle rectangle)
    {
        if (brush == null)
            return;

        // make sure common rendering is up to date
        this.MaterializeWriteableIfNeeded();

        this.graphics.FillRectangle(brush,
            new RectangleF(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
    }

    private void UpdateCanvasFillPolygon(Brush brush, Point[] points)
    {
        if (brush == null)
            return;

        // make sure common rendering is up to date
        this.MaterializeWriteableIfNeeded();

        this.graphics.FillPolygon(brush, points);
    }

    private void UpdateCanvasFillEllipse(SolidBrush brush, Rectangle rectangle)
    {
        if (brush == null)
            return;

        // make sure common rendering is up to date
        this.MaterializeWriteableIfNeeded();

        this.graphics.FillEllipse(brush, rectangle);
    }
}
