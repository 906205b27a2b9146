/*
 * Converts pens, fonts and string formats between System.Drawing and the renderer's own Render
 * types, and builds GDI+ brushes and pens from them. Pens map both ways: ToRender keeps the dash
 * pattern and arrow caps only where the GDI+ pen uses custom styles, and ToPen rebuilds them on a
 * new Pen. CopyTo moves pixels from a GDI+ Bitmap into a WPF WriteableBitmap of identical size.
 * Null inputs to the converters give null, CopyTo returns false on them, and ToPen throws.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Rectangle = System.Drawing.Rectangle;
using Pen = System.Drawing.Pen;
using Utils.Common.Logging;
using BRARIVIA.Rendering.Tools;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using SolidBrush = System.Drawing.SolidBrush;
using StringFormat = System.Drawing.StringFormat;
using Font = System.Drawing.Font;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Brushes = System.Drawing.Brushes;
using AdjustableArrowCap = System.Drawing.Drawing2D.AdjustableArrowCap;
using LineCap = System.Drawing.Drawing2D.LineCap;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using LockMode = System.Drawing.Imaging.ImageLockMode;
using LineJoin = System.Drawing.Drawing2D.LineJoin;

namespace BRARIVIA.Rendering.Context.GDIPlus
{
    public static class GDIPlusExtensions
    {
        public static RenderPen ToRender(this Pen pen)
        {
            if (pen == null)
            {
                return null;
            }
            var resultPen = new RenderPen(pen.Color, pen.Width)
            {
                DashStyle = pen.DashStyle
            };

            // The dash pattern is carried over only for a Custom dash style; for the predefined
            // styles the style value alone describes the dashes.
            if (resultPen.DashStyle == DashStyle.Custom)
            {
                if (pen.DashPattern != null)
                {
                    resultPen.DashPattern = pen.DashPattern;
                }
            }

            // Only AdjustableArrowCap custom caps are translated, keeping their width and height;
            // other custom cap types and the built-in cap styles leave the result's caps unset.
            if (pen.StartCap == LineCap.Custom)
            {
                var startCap = pen.CustomStartCap as AdjustableArrowCap;
                if (startCap != null)
                {
                    resultPen.CustomStartCap = new RenderAdjustableArrowCap(startCap.Width, startCap.Height);
                }
            }

            if (pen.EndCap == LineCap.Custom)
            {
                var endCap = pen.CustomEndCap as AdjustableArrowCap;
                if (endCap != null)
                {
                    resultPen.CustomEndCap = new RenderAdjustableArrowCap(endCap.Width, endCap.Height);
                }
            }

            return resultPen;
        }

        public static RenderFont ToRender(this Font font, double dpiY = 1.0)
        {
            // The incoming dpiY is replaced by 1.0, so the size passes through unchanged: a 12 pt
            // font becomes a RenderFont of size 12.
            dpiY = 1.0;
            return font == null ? null : new RenderFont(
                font.FontFamily.Name, 
                (float)(font.Size/dpiY), 
                font.Style, 
                font.Unit, 
                font.GdiCharSet);
        }

        public static Font ToGDIPlus(this RenderFont font, double dpiY = 1.0)
        {
            // Size is scaled by dpiY: a size of 10 at dpiY 1.5 gives a 15-unit GDI+ Font; style
            // and unit are kept, and the character set is not passed on.
            return font == null ? null : new Font(font.FontFamily, (float)(font.Size * dpiY), font.Style, font.Unit);
        }

        public static RenderStringFormat ToRender(this StringFormat stringFormat)
        {
            if (stringFormat == null)
            {
                return null;
            }

            var result = new RenderStringFormat
            {
                Alignment = stringFormat.Alignment, 
                FormatFlags = stringFormat.FormatFlags, 
                LineAlignment = stringFormat.LineAlignment, 
                Trimming = stringFormat.Trimming
            };
            return result;
        }

        public static StringFormat ToGDIPlus(this RenderStringFormat stringFormat)
        {
            if (stringFormat == null)
            {
                return null;
            }

            var result = new StringFormat
            {
                Alignment = stringFormat.Alignment,
                FormatFlags = stringFormat.FormatFlags,
                LineAlignment = stringFormat.LineAlignment,
                Trimming = stringFormat.Trimming
            };
            return result;
        }

        /// <summary>
        /// Returns false without copying if either bitmap is null or their pixel dimensions differ.
        /// </summary>
        public static bool CopyTo(this Bitmap src, WriteableBitmap dest)
        {
            if (src == null || dest == null || src.Width != dest.PixelWidth ||
                src.Height != dest.PixelHeight)
                return false;

            var targetRect = new Rectangle(0, 0, src.Width, src.Height);
            // Locking in the source's own pixel format hands over the bytes as stored, with no
            // conversion.
            var data = src.LockBits(targetRect, LockMode.ReadOnly, src.PixelFormat);
            var srcBuffer = data.Scan0;
            var srcStride = data.Stride;
            var sourceRect = new Int32Rect(targetRect.X, targetRect.Y, targetRect.Width,
                targetRect.Height);
            dest.Lock();
            // The buffer size is stride times height: a 100x50 bitmap at 32 bits per pixel has
            // stride 400, so 20000 bytes are written.
            dest.WritePixels(sourceRect, srcBuffer, srcStride * src.Height, srcStride);
            dest.Unlock();

            // The source is unlocked only after WritePixels has read from Scan0, because that
            // pointer is valid only while the bits are locked.
            src.UnlockBits(data);
            return true;
        }

        /// <summary>
        /// White and black return the shared brushes from Brushes rather than new instances; every
        /// other color gets a new SolidBrush.
        /// </summary>
        public static SolidBrush ToBrush(this Color color)
        {
            if (color == Color.White)
            {
                return Brushes.White as SolidBrush;
            }
            if (color == Color.Black)
            {
                return Brushes.Black as SolidBrush;
            }
            return new SolidBrush(color);
        }

        public static Pen ToPen(this RenderPen renderPen)
        {
            if (renderPen == null)
            {
                throw new System.ArgumentNullException(nameof(renderPen));
            }

            var pen = new Pen(renderPen.Color, renderPen.Width);
            
            try
            {
                // Patterns with fewer than two entries are skipped and the pen keeps no pattern.
                if (renderPen.DashPattern != null && renderPen.DashPattern.Length > 1)
                {
                    pen.DashPattern = renderPen.DashPattern;
                }
            }
            catch (System.ArgumentException)
            {
                // An ArgumentException from setting the pattern is logged together with the
                // pattern's values and then rethrown to the caller.
                LoggerHelper.LogError(renderPen, $@"Unable to setup Pen.DashPattern ({
                    string.Join(@";", renderPen.DashPattern)}). Possibly, bug in System.Drawing.",
                    new object[]{});
                throw;
            }

            // Set after DashPattern because assigning a pattern switches a GDI+ pen to Custom;
            // this line makes renderPen's DashStyle the final one.
            pen.DashStyle = renderPen.DashStyle;
            if (renderPen.CustomStartCap != null)
            {
                pen.CustomStartCap = new AdjustableArrowCap(renderPen.CustomStartCap.Width, renderPen.CustomStartCap.Height);
            }
            if (renderPen.CustomEndCap != null)
            {
                pen.CustomEndCap = new AdjustableArrowCap(renderPen.CustomEndCap.Width, renderPen.CustomEndCap.Height);
            }
            // Miter limit and line join are fixed for every returned pen, independent of any value
            // in renderPen.
            pen.MiterLimit = 0;
            pen.LineJoin = LineJoin.MiterClipped;

            return pen;
        }
    }
}
