/*
 * Draws text by rendering each string into a cached bitmap and copying that bitmap onto a render
 * context, and measures text with cached fonts. MeasureString returns an empty size when no font
 * can be resolved. MeasureStringWithOverhang asks GDI+ for the bounds of one character range that
 * spans the whole string. Each drawing overload fetches a cached bitmap keyed by hint, text, font,
 * color and, in some overloads, layout size and format. It then shifts the target position
 * according to the format's alignment, adds a vertical offset from GetAntiAliasFlag, and passes
 * the result to DrawBitmap, which decides whether anything is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows;
using BRARIVIA.Rendering.Tools;

namespace BRARIVIA.Rendering.Context.GDIPlus
{
    public partial class GDIPlusCachedBitmapTextRenderer : IDisposable, ITextRenderer
    {
        /// <summary>
        /// Virtual so derived renderers can add their own cleanup; resources are released through
        /// CleanResources.
        /// </summary>
        public virtual void Dispose()
        {
            CleanResources();
        }

        public System.Drawing.Size MeasureString(RenderTextRenderingHint textRenderingHint, string s, RenderFont renderFont)
        {
            var font = this.GetCachedFont(renderFont);

            // A font that cannot be resolved yields Size.Empty instead of reaching the measuring
            // helper.
            if (font == null)
            {
                return System.Drawing.Size.Empty;
            }

            return this.MeasureTextSize(textRenderingHint, s, font, null, true);
        }


        public System.Drawing.Rectangle MeasureStringWithOverhang(RenderTextRenderingHint textRenderingHint, string s,
            RenderFont renderFont)
        {
            var font = this.GetCachedFont(renderFont);

            Graphics graphics = this.GetMeasuringGraphics(textRenderingHint);

            StringFormat stringFormatMeasure = new StringFormat();

            //For some reason StringFormat needs mesurable Ranges parameters, so lets send all the characters
            RectangleF layoutRectF = new RectangleF(0, 0, 1000, 1000);
            // A single range from index 0 covering s.Length characters measures the string as one
            // region, so characterRanges[0] holds its combined bounds; the 1000x1000 rectangle is
            // the area GDI+ lays the text out in.
            CharacterRange[] measurableRanges =
            {
                new CharacterRange(0, s.Length)
            };
            stringFormatMeasure.SetMeasurableCharacterRanges(measurableRanges);
            var characterRanges = graphics.MeasureCharacterRanges(s, font, layoutRectF, stringFormatMeasure);

            var rectF = characterRanges[0].GetBounds(graphics);
            // Position is floored and size is ceiled, so the integer rectangle never starts later
            // than the float bounds; e.g. X=1.3 and Width=10.2 become X=1 and Width=11.
            return new System.Drawing.Rectangle((int) Math.Floor(rectF.X), (int) Math.Floor(rectF.Y), (int) Math.Ceiling(rectF.Width),
                (int) Math.Ceiling(rectF.Height));
        }

        public bool GDIPlusDrawString(RenderContext renderContext, RenderTextRenderingHint textRenderingHint, string s,
            RenderFont font,
            System.Drawing.Color color, int x, int y)
        {
            var bitmap = GetCachedBitmap(textRenderingHint, s, font, color, null);

            if (bitmap == null)
            {
                return false;
            }

            // Every overload adds GetAntiAliasFlag for the hint to y, so all overloads place a
            // given bitmap at the same vertical offset.
            return DrawBitmap(renderContext, bitmap, new System.Drawing.Rectangle(x,
                y + GetAntiAliasFlag(textRenderingHint), bitmap.Width, bitmap.Height));
        }

        public bool GDIPlusDrawString(RenderContext renderContext, RenderTextRenderingHint textRenderingHint, string s,
            RenderFont font,
            System.Drawing.Color color, int x, int y,
            RenderStringFormat format)
        {
            var bitmap = GetCachedBitmap(textRenderingHint, s, font, color, format);

            if (bitmap == null)
            {
                return false;
            }

            // (x, y) acts as an anchor point. Center subtracts half the bitmap width with integer
            // division, so x=100 with a 41-pixel bitmap draws from 80. Far subtracts the full
            // width, and Near leaves x unchanged.
            if (format != null)
            {
                switch (format.Alignment)
                {
                    case StringAlignment.Center:
                        x -= bitmap.Width / 2;
                        break;
                    case StringAlignment.Far:
                        x -= bitmap.Width;
                        break;
                }

                switch (format.LineAlignment)
                {
                    case StringAlignment.Center:
                        y -= bitmap.Height / 2;
                        break;
                    case StringAlignment.Far:
                        y -= bitmap.Height;
                        break;
                }
            }

            return DrawBitmap(renderContext, bitmap, new System.Drawing.Rectangle(x,
                y + GetAntiAliasFlag(textRenderingHint), bitmap.Width, bitmap.Height));
        }

        public bool GDIPlusDrawString(RenderContext renderContext, RenderTextRenderingHint textRenderingHint, string s,
            RenderFont font,
            System.Drawing.Color color, System.Drawing.Rectangle layoutRectangle)
        {
            // The layout size is part of the cached bitmap request, so it shapes the rendered
            // bitmap; only the rectangle's origin is used for placement.
            var bitmap = GetCachedBitmap(textRenderingHint, s, font, color, layoutRectangle.Size, null);

            if (bitmap == null)
            {
                return false;
            }

            return DrawBitmap(renderContext, bitmap,
                new System.Drawing.Rectangle(layoutRectangle.X,
                    layoutRectangle.Y + GetAntiAliasFlag(textRenderingHint), bitmap.Width, bitmap.Height));
        }

        public bool GDIPlusDrawString(RenderContext renderContext, RenderTextRenderingHint textRenderingHint, string s,
            RenderFont font,
            System.Drawing.Color color, System.Drawing.Rectangle layoutRectangle,
            RenderStringFormat format)
        {
            var bitmap = GetCachedBitmap(textRenderingHint, s, font, color, layoutRectangle.Size, format);

            if (bitmap == null)
            {
                return false;
            }

            if (format != null)
            {
                MeasureString(textRenderingHint, s, font);

                // The layoutRectangle parameter is a struct copy, so these adjustments never reach
                // the caller.
                switch (format.Alignment)
                {
                    case StringAlignment.Center:
                        // Center places the bitmap mid-rectangle: with X=10, Width=200 and a
                        // 50-pixel bitmap, X becomes 10+75=85, while Far aligns the right edges
                        // and gives 160. A bitmap wider than the rectangle gives a negative offset
                        // and starts left of X.
                        layoutRectangle.X = layoutRectangle.X + (layoutRectangle.Width - bitmap.Width) / 2;
                        break;
                    case StringAlignment.Far:
                        layoutRectangle.X = layoutRectangle.X + layoutRectangle.Width - bitmap.Width;
                        break;
                }

                switch (format.LineAlignment)
                {
                    case StringAlignment.Center:
                        // Vertical alignment uses the same arithmetic on Y and Height as the
                        // horizontal cases above.
                        layoutRectangle.Y = layoutRectangle.Y + (layoutRectangle.Height - bitmap.Height) / 2;
                        break;
                    case StringAlignment.Far:
                        layoutRectangle.Y = layoutRectangle.Y + layoutRectangle.Height - bitmap.Height;
                        break;
                }
            }

            return DrawBitmap(renderContext, bitmap,
                new System.Drawing.Rectangle(layoutRectangle.X,
                    layoutRectangle.Y + GetAntiAliasFlag(textRenderingHint),
                    bitmap.Width, bitmap.Height));
        }

        protected virtual bool DrawBitmap(RenderContext renderContext, Bitmap bitmap, System.Drawing.Rectangle rectangle)
        {
            // Only a BitmapRenderContext is drawn on; a null argument or any other context type
            // returns false without drawing.
            if (renderContext == null || bitmap == null || !(renderContext is BitmapRenderContext))
            {
                return false;
            }
            renderContext.DrawStaticImage(bitmap, rectangle);
            return true;
        }
    }
}
