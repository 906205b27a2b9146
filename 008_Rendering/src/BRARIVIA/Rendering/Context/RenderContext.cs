using System;
using System.Drawing;
using BRARIVIA.Rendering.Tools;

namespace BRARIVIA.Rendering.Context
{
    /// <summary>
    /// Base for drawing backends. Draw and fill methods return an int status, and the default
    /// implementations here return 0.
    /// </summary>
    public abstract class RenderContext : MarshalByRefObject
    {
        protected internal abstract string Name { get; }

        /// <summary>
        /// This will override SetTextRenderingHint in <see cref="GetFontAntiAliasingByStateAndSize"/> in case font size exceed
        /// <see cref="FontAntiAliasingMinSize"/>
        /// </summary>
        private RenderTextRenderingHint textRenderingHint;
        public abstract Rectangle ClipBounds
        {
            get;
        }
        public Size Size { get { return size; } }
        private Size size;
        /// <summary>
        /// This stores the size only. It does not resize any backend surface or mark the context
        /// modified.
        /// </summary>
        internal void SetSize(Size size)
        {
            this.size = size;
        }
        private bool isModified;
        protected internal virtual bool IsModified
        {
            get
            {
                return isModified;
            }
        }
        internal virtual void SetModified(bool modified)
        {
            isModified = modified;
        }
        private float fontAntiAliasingMinSize;
        public virtual float FontAntiAliasingMinSize
        {
            get
            {
                return fontAntiAliasingMinSize;
            }
        }
        /// <summary>
        /// Zero or a negative value turns off size-based anti-aliasing.
        /// </summary>
        internal virtual void SetFontAntiAliasingMinSize(float minSize)
        {
            fontAntiAliasingMinSize = minSize;
        }
        /// <summary>
        /// Always true in the base. ThrowIfInvalid relies on overrides to report a disposed parent.
        /// </summary>
        protected internal virtual bool IsValid
        {
            get
            {
                return true;
            }
        }

        public static bool UseTestFramework { get; set; }
        public abstract int SetInterpolationMode(RenderInterpolationModes interpolationMode);
        public abstract int SetSmoothingMode(RenderSmoothingModes smoothingMode);
        /// <summary>
        ///		Draws a line connecting two points.
        /// </summary>
        public abstract int DrawLine(RenderPen pen, int x1, int y1, int x2, int y2);
        /// <summary>
        ///		Draws a series of line segments that connect an array of points.
        /// </summary>
        public abstract int DrawLines(RenderPen pen, Point[] points);
        /// <summary>
        ///		Draws the outline of a rectangle.
        /// </summary>
        public abstract int DrawRectangle(RenderPen pen, Rectangle rect);
        /// <summary>
        ///		Draws the outline of the specified ellipse defined by a bounding rectangle.
        /// </summary>
        public abstract int DrawEllipse(RenderPen pen, Rectangle rect);
        /// <summary>
        ///		Draws the outline of a polygon defined by an array of points.
        /// </summary>
        public abstract int DrawPolygon(RenderPen pen, Point[] points);
        /// <summary>
        ///		Clears the entire drawing surface and fills it with the specified background color.
        /// </summary>
        public abstract int Clear(Color color);
        /// <summary>
        ///		Fills the interior of a <see cref="Rectangle" />.
        /// </summary>
        public abstract int FillRectangle(Color brush, Rectangle rect);
        /// <summary>
        /// The two-color fill defaults to a horizontal gradient.
        /// </summary>
        public int FillRectangle(Color brush1, Color brush2, Rectangle rect)
        {
            return FillRectangle(brush1, brush2, rect, false);
        }
        public abstract int FillRectangle(Color brush1, Color brush2, Rectangle rect, bool vertical);
        public virtual int DrawFillRectangle(RenderPen pen, Color brush, Rectangle rect)
        {
            // The outline and the inset run only for a visible pen. A null or fully transparent
            // pen leaves the fill covering the whole rectangle.
            if (pen != null && pen.Color.A != 0)
            {
                DrawRectangle(pen, rect);
                // Example: a pen width of 3 gives half1 = 2 and half2 = 3. The fill then starts 2
                // px in and is 3 px narrower and shorter, so it sits inside the stroke.
                int width = (int)Math.Round(pen.Width);
                int half1 = (width + 1) / 2;
                int adjust = 0;
                rect.X += half1 + adjust;
                rect.Y += half1 + adjust;
                int half2 = half1 + width / 2;
                rect.Width -= half2 + 2 * adjust;
                rect.Height -= half2 + 2 * adjust;
            }
            // A fully transparent brush skips the fill and returns 0.
            return brush.A != 0 ? FillRectangle(brush, rect) : 0;
        }
        /// <summary>
        ///		Fills the interior of a polygon defined by an array of points.
        /// </summary>
        public abstract int FillPolygon(Color brush, Point[] points);
        public abstract int FillPolygon(Color brushStart, Color brushEnd, Point[] points, bool vertical);
        /// <summary>
        /// The default fills the histogram as a single polygon. Backends may override this with a
        /// specialized path.
        /// </summary>
        public virtual int FillHistogram(Color brush, Point[] points)
        {
            return FillPolygon(brush, points);
        }

        /// <summary>
        ///		Fills the interior of an ellipse defined by a bounding rectangle.
        /// </summary>
        public abstract int FillEllipse(Color brush, Rectangle rect);
        /// <summary>
        ///		Draws the specified text string at the specified location with the specified <see cref="Font" /> 
        ///		and <see cref="Brush" />.
        /// </summary>
        public abstract int DrawString(string s, RenderFont font, Color brush, int x, int y);
        /// <summary>
        /// Draws the specified text string at the specified location with the specified <see cref="Font" />
        /// and <see cref="Brush" /> using the specified <see cref="StringFormat" />
        /// </summary>
        public abstract int DrawString(string s, RenderFont font, Color brush, int x, int y, RenderStringFormat format);
        /// <summary>
        /// Draws the specified text string in the specified rectangle with the specified <see cref="Font" /> and <see cref="Brush" />
        /// </summary>
        public abstract int DrawString(string s, RenderFont font, Color brush, Rectangle layoutRectangle);
        public abstract int DrawString(string s, RenderFont font, Color brush, Rectangle layoutRectangle,
        RenderStringFormat format);
        public abstract Size MeasureString(string text, RenderFont font);
        public abstract Rectangle MeasureStringWithOverhang(string text, RenderFont renderFont);
        public abstract int DrawStaticImage(Image image, Rectangle dest);
        public abstract int DrawLayout(DrawingLayout layout, Point point = default(Point));
        public abstract int SetClip(Rectangle rect);
        public abstract int ResetClip();
        public abstract int TranslateTransform(int dx, int dy);
        /// <summary>
        /// This only stores the hint for GetFontAntiAliasingByStateAndSize and returns 0. Overrides
        /// that apply it to a device should still call base so the fallback stays in sync.
        /// </summary>
        public virtual int SetTextRenderingHint(RenderTextRenderingHint textRenderingHint)
        {
            this.textRenderingHint = textRenderingHint;
            return 0;
        }
        /// <summary>
        /// Fonts at or above FontAntiAliasingMinSize always get AntiAlias. A null font or a minimum
        /// of zero or less falls back to the hint stored by SetTextRenderingHint.
        /// </summary>
        protected internal virtual RenderTextRenderingHint GetFontAntiAliasingByStateAndSize(RenderFont font)
        {
            if (font == null ||
                FontAntiAliasingMinSize <= 0)
            {
                return textRenderingHint;
            }
            return font.Size >= FontAntiAliasingMinSize ? RenderTextRenderingHint.AntiAlias : textRenderingHint;
        }

        /// <summary>
        /// Setting the flag is one-way here. Only SetModified(false) clears it.
        /// </summary>
        protected internal virtual void Modified()
        {
            SetModified(true);
        }
        protected internal virtual void BeginRender()
        {
        }
        protected internal virtual void EndRender()
        {
        }

        protected internal virtual int Flush()
        {
            return 0;
        }

        /// <summary>
        /// Returns a context that draws into the given layout, for later use with DrawLayout.
        /// </summary>
        public abstract RenderContext CreateLayoutRenderContext(DrawingLayout layout);

        /// <summary>
        /// Call this before touching backend resources. It throws RenderException when IsValid is
        /// false.
        /// </summary>
        protected internal void ThrowIfInvalid()
        {
            if (!IsValid)
                throw new RenderException("Parent was disposed.");
        }
    }
}
