/*
 * Checks that a DrawingLayout keeps its layer cached between frames. Each frame makes a fresh
 * 100x60 bitmap and a BitmapRenderContext for it, then asks the layout whether the layer needs
 * drawing at the given size. Only then does it fill the layer red, and it always blits the layer
 * at a point. The redraws field counts those fills over the frames of one test, so the asserts can
 * tell a blit from a redraw.
 */
using System.Drawing;
using BRARIVIA.Rendering;
using BRARIVIA.Rendering.Context;
using Xunit;

namespace Tests.Rendering
{
	/// <summary>
	/// DrawingLayout cached layers, drawn once and blitted while their size holds.
	/// </summary>
	public class LayoutTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so this count starts at zero in each test.
		/// </summary>
		private int redraws;

		// One frame as a caller draws it: the layer is redrawn only when the layout asks for it.
		private Bitmap Frame(RenderSurface surface, DrawingLayout layout, int width, Point at)
		{
			var bitmap = new Bitmap(100, 60);
			var context = new BitmapRenderContext(bitmap, surface);
			// The height is always 10, so only the width or a Clear of the layout can make this
			// return true.
			if (layout.SetSizeAndCheckIsNeedToRedraw(context, width, 10))
			{
				redraws++;
				var layer = layout.BeginRender(context);
				layer.Clear(Color.Red);
				layout.EndRender(layer);
			}
			context.DrawLayout(layout, at);
			context.EndRender();
			return bitmap;
		}

		[Fact]
		public void LayerIsDrawnOnceAndBlittedAtItsPoint()
		{
			var surface = new RenderSurface((b, s) => new BitmapRenderContext(b, s));
			var layout = new DrawingLayout { Name = "test" };

			using (var first = Frame(surface, layout, 20, new Point(30, 40)))
			using (var second = Frame(surface, layout, 20, new Point(0, 0)))
			{
				// The second frame asks for the same width, so its layer is only blitted and the
				// count stays at one.
				Assert.Equal(1, redraws);
				Assert.Equal(Color.Red.ToArgb(), first.GetPixel(30, 40).ToArgb());
				// A 20x10 layer blitted at (30, 40) covers x 30 to 49 and y 40 to 49, so (49, 49)
				// is its last pixel and (29, 40) and (50, 40) lie just outside it.
				Assert.Equal(Color.Red.ToArgb(), first.GetPixel(49, 49).ToArgb());
				Assert.NotEqual(Color.Red.ToArgb(), first.GetPixel(29, 40).ToArgb());
				Assert.NotEqual(Color.Red.ToArgb(), first.GetPixel(50, 40).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), second.GetPixel(0, 0).ToArgb());
			}
		}

		[Fact]
		public void LayerIsRedrawnAfterResizeOrWhenModified()
		{
			var surface = new RenderSurface((b, s) => new BitmapRenderContext(b, s));
			var layout = new DrawingLayout();

			Frame(surface, layout, 20, Point.Empty).Dispose();
			Frame(surface, layout, 30, Point.Empty).Dispose();
			layout.Clear();
			using (var last = Frame(surface, layout, 30, Point.Empty))
			{
				// Width 20 and then width 30 give two redraws, and Clear forces a third even
				// though the width stays 30.
				Assert.Equal(3, redraws);
				// (29, 9) is the bottom right pixel of a 30x10 layer blitted at the origin.
				Assert.Equal(Color.Red.ToArgb(), last.GetPixel(29, 9).ToArgb());
			}
		}
	}
}
