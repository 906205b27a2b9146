/*
 * Keeps rendered text bitmaps in two nested dictionary caches, keyed by rendering hint, two
 * alignments, format flags, trimming, a string, font style, a float, an int and a final string
 * key. One cache also keys by Size. Scratch bitmap, graphics and a renderer instance are held per
 * thread. CleanUnusedResources runs both prune passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Utils;

namespace BRARIVIA.Rendering.Context.GDIPlus
{
    /// <summary>
    /// This class enables high quality text rendering using System.Drawing.Graphics
    /// and stores rendered images in a cache.
    /// </summary>
    public partial class GDIPlusCachedBitmapTextRenderer : IDisposable, ITextRenderer
    {
        /// <summary>
        /// Reads TextContrast from the aliased measuring graphics and adds one, so a contrast of 4
        /// yields 5.
        /// </summary>
        private int GetAliasedTextContrast()
        {
            return this.GetMeasuringGraphics(RenderTextRenderingHint.Aliased).TextContrast + 1;
        }

        /// <summary>
        /// ThreadStatic gives every thread its own slot, starting null on each thread.
        /// </summary>
        [ThreadStatic]
        private static Bitmap sharedBitmap;

        [ThreadStatic]
        private static Graphics sharedGraphics;

        private readonly IDrawingResourcesCache resourcesCache;

        public GDIPlusCachedBitmapTextRenderer(IDrawingResourcesCache gdiResourcesCache = null)
        {
            // A null argument falls back to the shared SimpleDrawingResourcesCache singleton.
            resourcesCache = gdiResourcesCache ?? SimpleDrawingResourcesCache.Instance;
        }

        [ThreadStatic]
        private static GDIPlusCachedBitmapTextRenderer threadInstance;

        /// <summary>
        /// Creates the renderer lazily on a thread's first call and returns that same object on
        /// later calls from that thread, so threads never share one instance.
        /// </summary>
        internal static GDIPlusCachedBitmapTextRenderer GetThreadInstance()
        {
            var result = threadInstance;
            if (result == null) threadInstance = result 
                = new GDIPlusCachedBitmapTextRenderer(null);
            return result;
        }

        public virtual void CleanUnusedResources()
        {
            // One list instance is handed to both passes, Prune first and then PruneSized.
            var toRemove = new List<string>();
            Prune(toRemove);
            PruneSized(toRemove);
        }

        /// <summary>
        /// A lookup walks ten levels, each level fixing one key, until it reaches the CachedBitmap.
        /// </summary>
        private readonly Dictionary<RenderTextRenderingHint,
            Dictionary<StringAlignment,
            Dictionary<StringAlignment,
            Dictionary<StringFormatFlags,
            Dictionary<StringTrimming,
            Dictionary<string,
            Dictionary<FontStyle,
            Dictionary<float,
            Dictionary<int,
            Dictionary<string, CachedBitmap>>>>>>>>>> bitmapCache
            = new Dictionary<RenderTextRenderingHint,
                Dictionary<StringAlignment,
                Dictionary<StringAlignment,
                Dictionary<StringFormatFlags,
                Dictionary<StringTrimming,
                Dictionary<string,
                Dictionary<FontStyle,
                Dictionary<float,
                Dictionary<int,
                Dictionary<string, CachedBitmap>>>>>>>>>>();

        /// <summary>
        /// Same key chain with a Size level before the final string, so equal text at different
        /// sizes gets separate entries.
        /// </summary>
        private readonly Dictionary<RenderTextRenderingHint,
            Dictionary<StringAlignment,
            Dictionary<StringAlignment,
            Dictionary<StringFormatFlags,
            Dictionary<StringTrimming,
            Dictionary<string,
            Dictionary<FontStyle,
            Dictionary<float,
            Dictionary<int,
            Dictionary<Size,
            Dictionary<string, CachedBitmap>>>>>>>>>>>
            cacheWithSize
            = new Dictionary<RenderTextRenderingHint,
                Dictionary<StringAlignment,
                Dictionary<StringAlignment,
                Dictionary<StringFormatFlags,
                Dictionary<StringTrimming,
                Dictionary<string,
                Dictionary<FontStyle,
                Dictionary<float,
                Dictionary<int,
                Dictionary<Size,
                Dictionary<string, CachedBitmap>>>>>>>>>>>();
    }
}
