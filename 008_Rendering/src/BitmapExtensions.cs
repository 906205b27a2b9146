/*
 * Wraps a bitmap in a BitmapPixels accessor and locks it before returning it.
 */
using System.Drawing;

internal static class BitmapExtensions
{
    public static BitmapPixels WrapBitmap(this Bitmap bitmap)
    {
        var pixels = new BitmapPixels(bitmap);
        pixels.Lock();
        return pixels;
    }
}
