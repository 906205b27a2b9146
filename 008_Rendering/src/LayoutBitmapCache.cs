/*
 * Keeps one 32-bit ARGB bitmap per drawing layout, reused while sizes match and replaced when the
 * layout is resized.
 */
using System;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;

using BRARIVIA.Rendering;
using Utils.Common;

internal sealed class LayoutBitmapCache : IDisposable
{
	internal Dictionary<DrawingLayout, Bitmap> layoutBitmaps = new Dictionary<DrawingLayout, Bitmap>();

	public LayoutBitmapCache()
	{
	}

	public Bitmap GetCachedBitmap(DrawingLayout key)
	{
		if (layoutBitmaps.TryGetValue(key, out var res))
		{
			return res;
		}

		return null;
	}

	public Bitmap GetOrCreateBitmap(DrawingLayout key)
	{
		if (layoutBitmaps.TryGetValue(key, out var res))
		{
			// On a size mismatch the old bitmap is disposed and removed, so the Add below cannot
			// hit a duplicate key.
			if (key.Size == res.Size)
			{
				return res;
			}
			else
			{
				res.Dispose();
				layoutBitmaps.Remove(key);
			}
		}

		res = new Bitmap(key.Width, key.Height, PixelFormat.Format32bppArgb);
		layoutBitmaps.Add(key, res);
		return res;
	}

	#region IDisposable Support

	public void Dispose()
	{
		foreach (var (dl, img) in layoutBitmaps)
		{
			// Flags each layout as modified because its cached pixels are discarded.
			dl.Modified = true;
			img.Dispose();
		}

		layoutBitmaps.Clear();
	}

	#endregion
}
