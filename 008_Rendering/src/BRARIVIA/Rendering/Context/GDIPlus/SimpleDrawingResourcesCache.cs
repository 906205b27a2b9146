/*
 * Hands out GDI+ brushes, pens, string formats and fonts for drawing, reusing the last object
 * built when the next request asks for an equal one. Each thread gets its own lazily created
 * instance through Instance, so the single-entry "prev" fields are never shared across threads.
 * Brushes, pens and string formats are remembered only one request deep, so alternating two colors
 * builds a new brush on every call. Fonts also go into a nested dictionary that keeps every font
 * built on that thread. Objects come back shared, so disposing or changing one affects later
 * callers that receive the same instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using BRARIVIA.Attributes;
using BRARIVIA.Rendering.Tools;
using Utils.Common.Collections;

namespace BRARIVIA.Rendering.Context.GDIPlus {
  /// <summary>
  /// Simple drawing resources cache.
  /// Non thread-safe implementation.
  /// </summary>
  public class SimpleDrawingResourcesCache : IDrawingResourcesCache {
    /// <summary>
    /// Each pair holds the last requested description and the holder built for it; the holder field
    /// is read only after its partner is found non-null.
    /// </summary>
    Color prevBrushColor;
    BrushHolder prevBrush;
    RenderPen prevPen;
    PenHolder prevPenWrapper;
    RenderStringFormat prevstringFormat;
    StringFormatHolder prevStringFormatWr;
    RenderFont prevFont;
    FontHolder prevFontWrapper;
#region Private Nested Classes

    private sealed class BrushHolder {
      private readonly SolidBrush wrappedItem;

      public BrushHolder(SolidBrush brush) {
        wrappedItem = brush;
      }

      public SolidBrush GetBrush2() {
        return wrappedItem;
      }
    }

    private class PenHolder {
      private readonly Pen wrappedItem;
      public PenHolder(RenderPen renderPen) {
        wrappedItem = renderPen.ToPen();
      }

      public Pen GetPen2() {
        return wrappedItem;
      }

    }

    private sealed class StringFormatHolder {
      private readonly StringFormat wrappedItem;

      /// <summary>
      /// Initializes a new instance of the <see cref="StringFormatHolder">StringFormatHolder</see> class with the specified <see cref="StringFormat">StringFormat</see>.
      /// </summary>
      /// <param name="stringFormat">A <see cref="StringFormat">StringFormat</see> this is a wrapper for.</param>
      public StringFormatHolder(StringFormat stringFormat) {
        wrappedItem = stringFormat;
      }

      /// <summary>
      /// Gets a wrapped <see cref="StringFormat">StringFormat</see>.
      /// </summary>
      public StringFormat GetStringFormat2() {
        return wrappedItem;
      }
    }

    private sealed class FontHolder {
      private readonly System.Drawing.Font wrappedItem;

      public FontHolder(System.Drawing.Font font) {
        wrappedItem = font;
      }

      public System.Drawing.Font GetFont2() {
        return wrappedItem;
      }
    }

    /// <summary>
    /// Records the dash pattern of the pen built from the RenderPen, so a later pattern can be
    /// compared with it.
    /// </summary>
    private class DashPatternPen : PenHolder {
      readonly float[] prevDashPattern;

      public DashPatternPen(RenderPen renderPen) : base(renderPen) {
        prevDashPattern = GetPen2().DashPattern;
      }

      /// <summary>
      /// Both arrays non-null are equal only with the same length and the same values at each
      /// index, so [2, 1] matches [2, 1] but not [2, 1, 1]. If either is null, the result is true
      /// only when both are.
      /// </summary>
      public bool HasSamePattern(float[] dashPattern) {
        if (prevDashPattern != null && dashPattern != null) {
          if (prevDashPattern.Length != dashPattern.Length) {
            return false;
          }
          int max = prevDashPattern.Length;
          for (int i = 0; i < max; i++) {
            if (prevDashPattern[i] != dashPattern[i]) {
              return false;
            }
          }
          return true;
        }
        return prevDashPattern == null && dashPattern == null;
      }


    }

    private sealed class ArrowCapPen : DashPatternPen {
      private readonly float capAdjHeight;
      private readonly float capAdjWidth;
      readonly float capHeight;

      readonly float capWidth;

      public ArrowCapPen(RenderPen renderPen) : base(renderPen) {
        AdjustableArrowCap startCap;
        // A start or end cap that is not an AdjustableArrowCap leaves its width and height at 0.
        if ((startCap = GetPen2().CustomStartCap as AdjustableArrowCap) != null) {
          capAdjWidth = startCap.Width;
          capAdjHeight = startCap.Height;
        }
        var endCap = GetPen2().CustomEndCap as AdjustableArrowCap;
        if (endCap != null) {
          capWidth = endCap.Width;
          capHeight = endCap.Height;
        }
      }

      /// <summary>
      /// Compares exact float values, so caps read as 0 match a request of width 0 and height 0.
      /// </summary>
      public bool MatchesArrowCaps(float width, float height, float widthCap, float heightCap) {
        return (capAdjWidth == width && capAdjHeight == height && capWidth == widthCap && capHeight == heightCap);
      }
    }
#endregion

    /// <summary>
    /// Gets SimpleDrawingResourcesCache instance for current thread
    /// </summary>
    public static SimpleDrawingResourcesCache Instance {
      get {
        // The field is ThreadStatic, so the first access on each thread creates that thread's
        // instance.
        return instance ?? (instance = new SimpleDrawingResourcesCache());
      }
    }

    [ThreadStatic]
    private static SimpleDrawingResourcesCache instance;

    /// <summary>
    /// Fonts are keyed by family, then size, then style. An entry stays for the life of the
    /// thread's instance and is reused whenever all three keys match.
    /// </summary>
    private readonly Dictionary<string, Dictionary<float, Dictionary<FontStyle, SimpleDrawingResourcesCache.FontHolder>>> fonts =
      new Dictionary<string, Dictionary<float, Dictionary<FontStyle, SimpleDrawingResourcesCache.FontHolder>>>();

    private SimpleDrawingResourcesCache() {
      
    }

    #region IDrawingResourcesCache Members

    public SolidBrush GetBrush(Color color) {
      // On the first call prevBrush is null, so a brush is always built, even if the color equals
      // the field's default value.
      if (prevBrush != null && prevBrushColor == color) {
        return prevBrush.GetBrush2();
      }
      prevBrushColor = color;
      prevBrush = new BrushHolder(color.ToBrush());
      return prevBrush.GetBrush2();
    }

    /// <summary>
    /// Not cached: every call builds a new gradient brush running from brush1 to brush2 across
    /// rect.
    /// </summary>
    public LinearGradientBrush GetBrush(Color brush1, Color brush2, Rectangle rect, bool vertical)
    {
        return new LinearGradientBrush(rect, brush1, brush2, vertical ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal);

    }

    public Pen GetPen(RenderPen renderPen) {
      if (renderPen == null) {
        throw new ArgumentNullException("renderPen");
      }
      // A RenderPen that equals the previous one gets the same Pen back. Any other pen replaces
      // the single cached entry.
      if (prevPen != null && prevPen.Equals(renderPen)) {
        return prevPenWrapper.GetPen2();
      }
      prevPen = renderPen;
      prevPenWrapper = new PenHolder(renderPen);
      return prevPenWrapper.GetPen2();
    }

    public StringFormat GetStringFormat(RenderStringFormat renderStringFormat) {
      if (renderStringFormat == null) {
      
        throw new ArgumentNullException("renderStringFormat");
      }
      // Equality here is decided by RenderStringFormat.Equals, while only four of its properties
      // are copied below.
      if (prevstringFormat != null && prevstringFormat.Equals(renderStringFormat)) {
        return prevStringFormatWr.GetStringFormat2();
      }
      prevstringFormat = renderStringFormat;
      // The new StringFormat carries Alignment, FormatFlags, LineAlignment and Trimming from the
      // request.
      return (prevStringFormatWr = new StringFormatHolder(new StringFormat {
                                                                              Alignment = renderStringFormat.Alignment,
                                                                              FormatFlags = renderStringFormat.FormatFlags,
                                                                              LineAlignment = renderStringFormat.LineAlignment,
                                                                              Trimming = renderStringFormat.Trimming
                                                                            })).GetStringFormat2();
    }

    public System.Drawing.Font GetFont(RenderFont renderFont) {
      if (renderFont == null) {
        throw new ArgumentNullException("renderFont");
      }
      // This one-entry check skips the three dictionary lookups when the same font is requested
      // twice in a row.
      if (prevFont != null && prevFont.Equals(renderFont)) {
        return prevFontWrapper.GetFont2();
      }
      prevFont = renderFont;

      // Only the innermost lookup is given a factory, so ToGDIPlus runs only when the family, size
      // and style combination is not stored yet. Requesting family A at size 10 in Bold, then in
      // Regular, builds two fonts under one size entry.
      prevFontWrapper = fonts
        .GetOrAdd(renderFont.FontFamily)
        .GetOrAdd(renderFont.Size)
        .GetOrAdd(renderFont.Style, 
        _=> new FontHolder(renderFont.ToGDIPlus()));

      return prevFontWrapper.GetFont2();
    }
    #endregion

  }
}
