/*
 * Wraps a GDI+ bitmap for the text renderer's cache; every read through GetBitmap calls
 * TouchHolder's Touch before returning the same stored bitmap instance.
 */
using System;
using System.Drawing;

namespace BRARIVIA.Rendering.Context.GDIPlus
{
    #region Implementation ITextRenderer

    public partial class GDIPlusCachedBitmapTextRenderer : IDisposable, ITextRenderer
    {
        private sealed class CachedBitmap : TouchHolder
        {
            private readonly Bitmap bitmap;

            public CachedBitmap(Bitmap bitmap)
            {
                this.bitmap = bitmap;
            }

            public Bitmap GetBitmap()
            {
                Touch();
                return bitmap;
            }
        }
    }
    
    #endregion     
}
