/*
 * Interface for a cache that hands out GDI+ brushes, pens, string formats and fonts from the
 * library's own render descriptions or from colors.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using BRARIVIA.Rendering.Tools;

namespace BRARIVIA.Rendering.Context.GDIPlus
{
    public interface IDrawingResourcesCache
    {
        SolidBrush GetBrush(Color color);
        LinearGradientBrush GetBrush(Color brush1, Color brush2, Rectangle rect, bool vertical);
        Pen GetPen(RenderPen renderPen);
        StringFormat GetStringFormat(RenderStringFormat renderStringFormat);
        Font GetFont(RenderFont renderFont);
    }
}
