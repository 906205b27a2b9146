/*
 * Packages one path through a nested cache of cached bitmaps into a single composite value. The
 * cache is a chain of dictionaries keyed in turn by rendering hint, two string alignments, format
 * flags, trimming, a string, font style, a float, an int and a final string, ending at a
 * CachedBitmap. Each KeyValuePair in the path holds one level's key and the dictionary for the
 * next level down. CreateKey joins the already gathered upper levels with the font style level
 * without touching any dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
namespace BRARIVIA.Rendering.Context.GDIPlus
{
    public partial class GDIPlusCachedBitmapTextRenderer : IDisposable, ITextRenderer
    {
        private sealed partial class CacheIndex
        {
            /// <summary>
            /// The head argument carries six levels, from the rendering hint entry down to the
            /// string entry, wrapped in the Couple2, global Pair, Pair3, Duo and Twin types exactly
            /// as declared; fontStyleLevel supplies the seventh. The types chain by value and key:
            /// for example, a head whose last entry holds a Dictionary&lt;FontStyle, ...&gt; pairs
            /// with a fontStyleLevel whose key is a FontStyle from that dictionary. Nothing here
            /// compares the two arguments, so whether they really belong together depends on how
            /// the caller obtained them.
            /// </summary>
            internal Pair5<
                Twin<Duo<Pair3<global::Pair<Couple2<
                    KeyValuePair<RenderTextRenderingHint, Dictionary<StringAlignment, Dictionary<StringAlignment, Dictionary<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>>>,
                    KeyValuePair<StringAlignment, Dictionary<StringAlignment, Dictionary<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>>>,
                    KeyValuePair<StringAlignment, Dictionary<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>>,
                    KeyValuePair<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>,
                    KeyValuePair<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>,
                    KeyValuePair<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>,
                KeyValuePair<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>
                CreateKey(
                Twin<Duo<Pair3<global::Pair<Couple2<
                    KeyValuePair<RenderTextRenderingHint, Dictionary<StringAlignment, Dictionary<StringAlignment, Dictionary<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>>>,
                    KeyValuePair<StringAlignment, Dictionary<StringAlignment, Dictionary<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>>>,
                    KeyValuePair<StringAlignment, Dictionary<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>>,
                    KeyValuePair<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>,
                    KeyValuePair<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>,
                    KeyValuePair<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>
                head,
                KeyValuePair<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>
                fontStyleLevel)
            {
                // Passes both arguments as given to the Pair5 constructor and returns the new
                // instance. The float, int and final string levels stay inside fontStyleLevel's
                // dictionary rather than becoming entries of the result, so a lookup still has to
                // walk those three levels to reach a CachedBitmap.
                return new Pair5<
                    Twin<Duo<Pair3<global::Pair<Couple2<
                        KeyValuePair<RenderTextRenderingHint, Dictionary<StringAlignment, Dictionary<StringAlignment, Dictionary<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>>>,
                        KeyValuePair<StringAlignment, Dictionary<StringAlignment, Dictionary<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>>>,
                        KeyValuePair<StringAlignment, Dictionary<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>>,
                        KeyValuePair<StringFormatFlags, Dictionary<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>>,
                        KeyValuePair<StringTrimming, Dictionary<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>>,
                        KeyValuePair<string, Dictionary<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>>,
                    KeyValuePair<FontStyle, Dictionary<float, Dictionary<int, Dictionary<string, CachedBitmap>>>>>(head, fontStyleLevel);
            }
        }
    }
}
