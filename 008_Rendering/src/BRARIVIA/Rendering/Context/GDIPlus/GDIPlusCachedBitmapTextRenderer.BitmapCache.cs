/*
 * Renders strings into transparent 32bpp ARGB bitmaps with GDI+ and keeps each result in nested
 * caches, so repeated draws of the same text reuse one bitmap. A lookup walks a key chain of
 * rendering hint, format settings, font family, style, size, ARGB color, an optional layout size,
 * and finally the text. Only on a miss does it call RenderTextBitmap, which takes font and brush
 * from resourcesCache, measures the text, then allocates a bitmap of exactly that size and draws
 * into it. Unbounded and size-constrained renders are kept in the separate caches bitmapCache and
 * cacheWithSize. Every measurement shares one lazily created Graphics whose hint is overwritten on
 * each call.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using BRARIVIA.Rendering.Tools;
using Utils.Common.Collections;

namespace BRARIVIA.Rendering.Context.GDIPlus
{
    public partial class GDIPlusCachedBitmapTextRenderer : IDisposable, ITextRenderer
    {
        /// <summary>
        /// Maps only the AntiAlias hint to 1; every other hint value yields 0.
        /// </summary>
        private int GetAntiAliasFlag(RenderTextRenderingHint hint)
        {
            switch (hint)
            {
                case RenderTextRenderingHint.AntiAlias:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A null format is keyed as Near/Near alignment with no flags and no trimming, the same
        /// key as a format holding those values.
        /// </summary>
        private Bitmap GetCachedBitmap(RenderTextRenderingHint hint, string text, RenderFont font, Color color,
            RenderStringFormat format)
        {
            // Keying on the ARGB integer lets equal-valued colors share an entry, for example
            // Color.Red and Color.FromArgb(255, 255, 0, 0), which Color.Equals treats as
            // different.
            var colorKey = color.ToArgb();
            var formatAlignment = StringAlignment.Near;
            var  formatLineAlignment = StringAlignment.Near;
            StringFormatFlags formatFlags = 0;
            var formatTrimming = StringTrimming.None;
            if (format != null)
            {
                formatFlags = format.FormatFlags;
                formatTrimming = format.Trimming;
                formatAlignment = format.Alignment;
                formatLineAlignment = format.LineAlignment;
            }
            // The factory runs only for a missing text key. The CachedBitmap wrapper is stored
            // even when RenderTextBitmap returns null, so that result is reused as well.
            return
                bitmapCache.GetOrAdd(hint)
                    .GetOrAdd(formatAlignment)
                    .GetOrAdd(formatLineAlignment)
                    .GetOrAdd(formatFlags)
                    .GetOrAdd(formatTrimming)
                    .GetOrAdd(font.FontFamily)
                    .GetOrAdd(font.Style)
                    .GetOrAdd(font.Size)
                    .GetOrAdd(colorKey)
                    .GetOrAdd(text, _ => new CachedBitmap(RenderTextBitmap(hint, text, font, color, format))).GetBitmap();
        }

        /// <summary>
        /// Same lookup as the unbounded overload, with the layout size added as the last key before
        /// the text, in a separate cache.
        /// </summary>
        private Bitmap GetCachedBitmap(RenderTextRenderingHint hint, string text, RenderFont font, Color color, Size size,
            RenderStringFormat format)
        {
            var colorKey = color.ToArgb();
            var formatAlignment = StringAlignment.Near;
            var formatLineAlignment = StringAlignment.Near;
            StringFormatFlags formatFlags = 0;
            var formatTrimming = StringTrimming.None;
            if (format != null)
            {
                formatAlignment = format.Alignment;
                formatLineAlignment = format.LineAlignment;
                formatFlags = format.FormatFlags;
                formatTrimming = format.Trimming;
            }
            return
                cacheWithSize.GetOrAdd(hint)
                    .GetOrAdd(formatAlignment)
                    .GetOrAdd(formatLineAlignment)
                    .GetOrAdd(formatFlags)
                    .GetOrAdd(formatTrimming)
                    .GetOrAdd(font.FontFamily)
                    .GetOrAdd(font.Style)
                    .GetOrAdd(font.Size)
                    .GetOrAdd(colorKey)
                    .GetOrAdd(size)
                    .GetOrAdd(text, _ => new CachedBitmap(RenderTextBitmap(hint, text, font, color, size, format))).GetBitmap();
        }

        private Font GetCachedFont(RenderFont font)
        {
            return resourcesCache.GetFont(font);
        }

        private SolidBrush GetCachedBrush(Color color)
        {
            return resourcesCache.GetBrush(color);
        }

        /// <summary>
        /// The 2x2 bitmap exists only to provide a Graphics for MeasureString. The hint is
        /// reapplied on every call because measured extents depend on it.
        /// </summary>
        private Graphics GetMeasuringGraphics(RenderTextRenderingHint hint)
        {
            if (sharedGraphics == null)
            {
                sharedBitmap = new Bitmap(2, 2, PixelFormat.Format32bppArgb);
                sharedGraphics = Graphics.FromImage(sharedBitmap);
            }
            sharedGraphics.TextRenderingHint = hint.ToTextRenderingHint();
            return sharedGraphics;
        }

        /// <summary>
        /// Rounding and ceiling differ on fractions: a 10.4 px width gives 10 when rounded and 11
        /// with ceiling. The renderers pass false, so a bitmap is never narrower than the measured
        /// text.
        /// </summary>
        private Size MeasureTextSize(RenderTextRenderingHint hint, string text, Font font, StringFormat format, bool round)
        {
            var size = format == null
                ? GetMeasuringGraphics(hint).MeasureString(text, font)
                : GetMeasuringGraphics(hint).MeasureString(text, font, new PointF(0, 0), format);
            if (round)
                return new Size((int)Math.Round(size.Width), (int)Math.Round(size.Height));
            return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
        }

        /// <summary>
        /// The size is passed as the layout area, so the text wraps within its width and the
        /// returned size reflects that layout.
        /// </summary>
        private Size MeasureTextSize(RenderTextRenderingHint hint, string text, Font font, Size size,
            StringFormat format, bool round)
        {
            var sizeF = format == null
                ? GetMeasuringGraphics(hint).MeasureString(text, font, (SizeF)size)
                : GetMeasuringGraphics(hint).MeasureString(text, font, (SizeF)size, format);
            if (round)
                return new Size((int)Math.Round(sizeF.Width), (int)Math.Round(sizeF.Height));
            return new Size((int)Math.Ceiling(sizeF.Width), (int)Math.Ceiling(sizeF.Height));
        }

        private Bitmap RenderTextBitmap(RenderTextRenderingHint hint, string text, RenderFont font, Color color,
    RenderStringFormat format)
        {
            var f = GetCachedFont(font);
            if (f == null)
                return null;
            var sf = format.ToGDIPlus();
            // Alignment relative to a point positions the text around that point. Forcing
            // Near/Near keeps the glyphs starting at (0,0) inside a bitmap sized exactly to the
            // text, instead of shifting them to negative coordinates.
            if (sf != null)
            {
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Near;
            }
            var size = MeasureTextSize(hint, text, f, sf, false);
            // Bitmap rejects zero dimensions, so a zero-area measurement returns null instead of
            // allocating.
            if (size.Width > 0 && size.Height > 0)
            {
                var bmp = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(bmp))
                {
                    // The same hint used for measuring is applied here, so the drawn glyphs fit
                    // the measured size.
                    g.TextContrast = GetAliasedTextContrast();
                    g.TextRenderingHint = hint.ToTextRenderingHint();
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    // Clearing to transparent leaves only glyph pixels visible when the bitmap is
                    // later composited.
                    g.Clear(Color.Transparent);
                    if (sf == null)
                        g.DrawString(text, f, GetCachedBrush(color), 0, 0);
                    else
                        g.DrawString(text, f, GetCachedBrush(color), new Point(), sf);
                    g.Flush();
                }

                return bmp;
            }
            return null;
        }

        private Bitmap RenderTextBitmap(RenderTextRenderingHint hint, string text, RenderFont font, Color color,
            Size size, RenderStringFormat format)
        {
            var f = GetCachedFont(font);
            if (f == null)
                return null;
            // Alignment is left as given because this overload draws into a rectangle, where
            // alignment acts within that rectangle.
            var sf = format.ToGDIPlus();
            // The bitmap takes the measured size within the constraint, not the requested size
            // itself, so it can be smaller than size.
            var stringSize = MeasureTextSize(hint, text, f, size, sf, false);
            if (stringSize.Width > 0 && stringSize.Height > 0)
            {
                var bmp = new Bitmap(stringSize.Width, stringSize.Height, PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.TextContrast = GetAliasedTextContrast();
                    g.TextRenderingHint = hint.ToTextRenderingHint();
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.Clear(Color.Transparent);
                    if (sf == null)
                        g.DrawString(text, f, GetCachedBrush(color),
                            new Rectangle(0, 0, stringSize.Width, stringSize.Height));
                    else
                        g.DrawString(text, f, GetCachedBrush(color),
                            new Rectangle(0, 0, stringSize.Width, stringSize.Height), sf);
                    g.Flush();
                }
                return bmp;
            }
            return null;
        }
    }
}
