/*
 * Interface for measuring text as a size or as a bounding rectangle, under a given aliasing hint
 * and font.
 */
using System.Drawing;
using BRARIVIA.Rendering.Tools;

namespace BRARIVIA.Rendering.Context.GDIPlus
{
    public interface ITextRenderer
    {
        Size MeasureString(RenderTextRenderingHint textRenderingHint, string s, RenderFont renderFont);
        Rectangle MeasureStringWithOverhang(RenderTextRenderingHint textRenderingHint, string s, RenderFont renderFont);
    }
}
