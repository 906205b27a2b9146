/*
 * Wraps a 32-bit-per-pixel Bitmap so its pixels can be reached directly as ints through a pointer.
 * Lock calls LockBits on the whole image and keeps the BitmapData, an int pointer to Scan0 and the
 * stride in ints. Unlock, Dispose or the returned BitmapLock releases that lock. Fill takes the
 * lock itself if it is not already held, while CopyRegion and CopyFrom use the pointer or Scan0
 * kept from an earlier Lock. Bulk copies and byte fills go through memcpy and memset imported from
 * msvcrt.dll.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

internal sealed unsafe class BitmapPixels : IDisposable
{
    private readonly Bitmap bitmap;
    private BitmapData bitmapData;
    /// <summary>
    /// Scan0 of the current lock, cast to int*, so each pixel is one element; it is set on every
    /// Lock.
    /// </summary>
    private int* pixels;
    private readonly int width;
    private readonly int height;
    /// <summary>
    /// Row pitch in ints, set to BitmapData.Stride / 4 on each lock.
    /// </summary>
    private int stride;
    private bool locked;

    /// <summary>
    /// Both Memcpy overloads bind to the same native memcpy, one taking IntPtr and one taking raw
    /// pointers. In both, count is in bytes.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr Memcpy(IntPtr destination, IntPtr source, ulong count);

    [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr Memcpy(void* destination, void* source, ulong count);

    [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr Memset(void* destination, int value, ulong count);

    public BitmapPixels(Bitmap bitmap)
    {
        if (bitmap == null)
        {
            throw new ArgumentNullException(StringLookup.ek(-2053900288));
        }
        // Only 32-bit formats are accepted, because every pixel is read and written as one int.
        if (Image.GetPixelFormatSize(bitmap.PixelFormat) != 32)
        {
            throw new ArgumentException(StringLookup.ek(-2053900273), StringLookup.ek(-2053900227));
        }
        this.bitmap = bitmap;
        // Size is read once here, and the other methods use these values rather than asking the
        // bitmap again.
        width = bitmap.Width;
        height = bitmap.Height;
    }

    public int GetWidth()
    {
        return width;
    }

    public int GetHeight()
    {
        return height;
    }

    public IntPtr GetScan0()
    {
        return bitmapData.Scan0;
    }

    public int GetStride()
    {
        return stride;
    }

    private void SetStride(int value)
    {
        stride = value;
    }

    public bool IsLocked()
    {
        return locked;
    }

    private void SetLocked(bool value)
    {
        locked = value;
    }

    /// <summary>
    /// Releases the lock only if one is held, so calling Dispose twice, or on an instance that was
    /// never locked, does nothing.
    /// </summary>
    public void Dispose()
    {
        if (IsLocked())
        {
            Unlock();
        }
    }

    /// <summary>
    /// Locks the full bitmap for read and write; a second call before Unlock throws. Put the
    /// returned BitmapLock in a using block to unlock at the end of its scope.
    /// </summary>
    public BitmapLock Lock()
    {
        if (IsLocked())
        {
            throw new InvalidOperationException(StringLookup.ek(-2053900216));
        }
        return Lock(ImageLockMode.ReadWrite);
    }

    public void Unlock()
    {
        if (!IsLocked())
        {
            throw new InvalidOperationException(StringLookup.ek(-2053900164));
        }
        // UnlockBits needs the BitmapData that LockBits returned, which is why that object is kept
        // in a field.
        bitmap.UnlockBits(bitmapData);
        SetLocked(false);
    }

    public void Fill(int color)
    {
        // Records whether this call took the lock, so a lock the caller already holds is left in
        // place.
        bool lockedHere = false;
        if (!IsLocked())
        {
            Lock();
            lockedHere = true;
        }
        int count = GetWidth() * GetHeight();
        int* pointer = pixels;
        int lowByte = color & 255;
        // When all four bytes of color are equal, such as 0xFFFFFFFF or 0, a byte-wise memset
        // gives the same ints and is used instead of the loop.
        if (lowByte == (color >> 8 & 255) && lowByte == (color >> 16 & 255) && lowByte == (color >> 24 & 255))
        {
            // Length is rows times stride in ints times 4 bytes, so row padding is covered too;
            // 100 rows with a stride of 64 ints clears 25,600 bytes.
            Memset(pixels, lowByte, (ulong)(GetHeight() * GetStride() * 4));
            if (lockedHere)
            {
                Unlock();
            }
            return;
        }
        // The unrolled loop writes eight ints per pass and the second loop writes the rest; 1,003
        // pixels give 125 passes plus 3 single writes. This path writes width*height ints one
        // after another from the start of the buffer.
        int remainder = count % 8;
        count /= 8;
        while (count-- > 0)
        {
            *pointer++ = color;
            *pointer++ = color;
            *pointer++ = color;
            *pointer++ = color;
            *pointer++ = color;
            *pointer++ = color;
            *pointer++ = color;
            *pointer++ = color;
        }
        while (remainder-- > 0)
        {
            *pointer++ = color;
        }
        if (lockedHere)
        {
            Unlock();
        }
    }

    public void CopyRegion(Bitmap source, Rectangle sourceRectangle, Rectangle destinationRectangle)
    {
        // Copying a bitmap onto itself is rejected, because the source gets its own separate
        // BitmapPixels wrapper below.
        if (source == bitmap)
        {
            throw new ArgumentException(StringLookup.ek(-2053898319), StringLookup.ek(-2053898256));
        }
        Rectangle sourceBounds = new Rectangle(0, 0, source.Width, source.Height);
        Rectangle destinationBounds = new Rectangle(0, 0, GetWidth(), GetHeight());
        // Nothing is copied if any rectangle is empty, if the source rectangle misses the source
        // image, or if the destination rectangle misses this image.
        if (sourceRectangle.Width <= 0 || sourceRectangle.Height <= 0 || destinationRectangle.Width <= 0 || destinationRectangle.Height <= 0 || !sourceBounds.IntersectsWith(sourceRectangle) || !destinationRectangle.IntersectsWith(destinationBounds))
        {
            return;
        }
        // The source area is clipped three ways: to the source image, to the destination
        // rectangle's size, and to the part that lands inside this image (this image's bounds
        // shifted into source coordinates).
        sourceBounds = Rectangle.Intersect(sourceRectangle, sourceBounds);
        sourceBounds = Rectangle.Intersect(sourceBounds, new Rectangle(sourceRectangle.X, sourceRectangle.Y, destinationRectangle.Width, destinationRectangle.Height));
        destinationBounds = Rectangle.Intersect(destinationRectangle, destinationBounds);
        sourceBounds = Rectangle.Intersect(sourceBounds, new Rectangle(-destinationRectangle.X + sourceRectangle.X, -destinationRectangle.Y + sourceRectangle.Y, GetWidth(), GetHeight()));
        // Each copy extent is the smaller of the clipped source and clipped destination extents.
        int copyWidth = Math.Min(sourceBounds.Width, destinationBounds.Width);
        int copyHeight = Math.Min(sourceBounds.Height, destinationBounds.Height);
        if (copyWidth == 0 || copyHeight == 0)
        {
            return;
        }
        int sourceLeft = sourceBounds.Left;
        int sourceTop = sourceBounds.Top;
        // The destination origin moves by as much as clipping moved the source origin; a source
        // rectangle at X 10 clipped to X 12, with destination X 50, gives a destination left of
        // 52.
        int destinationLeft = destinationRectangle.X + sourceLeft - sourceRectangle.X;
        int destinationTop = destinationRectangle.Y + sourceTop - sourceRectangle.Y;
        using (BitmapPixels sourcePixels = BitmapExtensions.WrapBitmap(source))
        {
            ulong rowBytes = (ulong)copyWidth * 4ul;
            for (int row = 0; row < copyHeight; row++)
            {
                // These offsets count ints because pixels is int*: column plus row times stride in
                // ints. rowBytes, by contrast, is in bytes, as memcpy expects.
                long sourceOffset = sourceLeft + (sourceTop + row) * sourcePixels.GetStride();
                long destinationOffset = destinationLeft + (destinationTop + row) * GetStride();
                Memcpy(pixels + destinationOffset, sourcePixels.pixels + sourceOffset, rowBytes);
            }
        }
    }

    public void CopyFrom(Bitmap source)
    {
        using (BitmapPixels sourcePixels = BitmapExtensions.WrapBitmap(source))
        {
            // The byte count comes only from the source's height and stride, and the bytes go
            // straight to this bitmap's Scan0.
            Memcpy(GetScan0(), sourcePixels.GetScan0(), (ulong)(sourcePixels.GetHeight() * sourcePixels.GetStride() * 4));
        }
    }

    private BitmapLock Lock(ImageLockMode mode)
    {
        Rectangle area = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
        return Lock(mode, area);
    }

    private BitmapLock Lock(ImageLockMode mode, Rectangle area)
    {
        // Asks for the bitmap's own pixel format, so the pointer sees the stored 32-bit layout.
        bitmapData = bitmap.LockBits(area, mode, bitmap.PixelFormat);
        pixels = (int*)bitmapData.Scan0;
        SetStride(bitmapData.Stride / 4);
        SetLocked(true);
        return new BitmapLock(this);
    }

    /// <summary>
    /// Handle returned by Lock. Disposing it unlocks the owner only if the owner is still locked,
    /// so an earlier explicit Unlock does not make it throw.
    /// </summary>
    public struct BitmapLock : IDisposable
    {
        private readonly BitmapPixels owner;

        public BitmapLock(BitmapPixels owner)
        {
            this.owner = owner;
        }

        public BitmapPixels Owner()
        {
            return owner;
        }

        public void Dispose()
        {
            if (Owner().IsLocked())
            {
                Owner().Unlock();
            }
        }
    }
}
