/*
 * Draws shapes, gradients, a clip, translated lines and fills, and text onto a 200×100 bitmap
 * through a BitmapRenderContext, then samples chosen pixels to confirm each call landed where
 * expected. A second test checks that the aliased and anti-aliased hints map to their
 * TextRenderingHint values.
 */
using System.Drawing;
using System.Drawing.Text;
using BRARIVIA.Rendering;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Tools;
using Xunit;

namespace Tests.Rendering
{
	/// <summary>
	/// Drawing on a bitmap through the GDI+ RenderContext.
	/// </summary>
	public class DrawingTests
	{
		internal static readonly RenderFont Font = new RenderFont("DejaVu Sans", 10, FontStyle.Regular);

		/// <summary>
		/// Scans column by column and stops at the first passing pixel; an empty area gives false.
		/// The area must lie within the bitmap, or GetPixel throws.
		/// </summary>
		internal static bool AnyPixel(Bitmap bitmap, Rectangle area, System.Func<Color, bool> test)
		{
			for (var x = area.Left; x < area.Right; x++)
				for (var y = area.Top; y < area.Bottom; y++)
					if (test(bitmap.GetPixel(x, y)))
						return true;
			return false;
		}

		[Fact]
		public void DrawsShapesGradientsClipTranslationAndCachedText()
		{
			using (var bitmap = new Bitmap(200, 100))
			{
				RenderContext context = new BitmapRenderContext(bitmap);
				context.Clear(Color.White);
				context.FillRectangle(Color.Blue, new Rectangle(0, 0, 10, 10));
				context.FillRectangle(Color.Black, Color.White, new Rectangle(10, 0, 50, 10), false);
				context.FillHistogram(Color.Green, new[] { new Point(0, 60), new Point(20, 40), new Point(40, 60) });
				context.FillPolygon(Color.Red, Color.Yellow, new[] { new Point(60, 40), new Point(80, 40), new Point(80, 60), new Point(60, 60) }, true);
				context.DrawEllipse(new RenderPen(Color.Black), new Rectangle(100, 40, 20, 20));
				context.SetClip(new Rectangle(150, 0, 50, 50));
				// Only the part of x 140..160 inside the clip from x 150 is painted: 145 stays
				// white, 155 turns red.
				context.FillRectangle(Color.Red, new Rectangle(140, 0, 20, 10));
				context.ResetClip();
				context.TranslateTransform(100, 80);
				context.DrawLine(new RenderPen(Color.Magenta, 3), 0, 5, 10, 5);
				context.DrawLine(null, 0, 0, 10, 10);
				context.TranslateTransform(-100, -80);
				// After a translation only what is really outside the bitmap is skipped or cut.
				context.TranslateTransform(190, 0);
				// With the offset at 190, x -10..-2 lands at 180..188, so (181, 93) must be orange
				// although the rectangle's own coordinates are negative.
				context.FillRectangle(Color.Orange, new Rectangle(-10, 90, 8, 8));
				context.TranslateTransform(-290, 0);
				// Offset now -100: x 150..250 lands at 50..150, so 140 is orange and 165 stays
				// white.
				context.FillRectangle(Color.Orange, new Rectangle(150, 90, 100, 8));
				// Brings the offset back to zero before the text at (140, 60).
				context.TranslateTransform(100, 0);
				context.DrawString("Text", Font, Color.Black, 140, 60);
				var size = context.MeasureString("Text", Font);
				context.EndRender();

				Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
				// The gradient runs from black at x 10 to white at x 60, so x 12 has less red than
				// x 57.
				Assert.True(bitmap.GetPixel(12, 5).R < bitmap.GetPixel(57, 5).R);
				Assert.Equal(Color.Green.ToArgb(), bitmap.GetPixel(20, 55).ToArgb());
				Assert.True(bitmap.GetPixel(70, 41).G < bitmap.GetPixel(70, 58).G);
				Assert.NotEqual(Color.White.ToArgb(), bitmap.GetPixel(100, 50).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(145, 5).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(155, 5).ToArgb());
				Assert.Equal(Color.Magenta.ToArgb(), bitmap.GetPixel(105, 85).ToArgb());
				Assert.Equal(Color.Orange.ToArgb(), bitmap.GetPixel(181, 93).ToArgb());
				Assert.Equal(Color.Orange.ToArgb(), bitmap.GetPixel(140, 93).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(165, 93).ToArgb());
				Assert.True(size.Width > 10 && size.Height > 5);
				Assert.True(AnyPixel(bitmap, new Rectangle(140, 60, size.Width, size.Height), c => c.R < 128));
			}
		}

		[Fact]
		public void AliasedTextStaysAliased()
		{
			Assert.Equal(TextRenderingHint.SingleBitPerPixelGridFit, RenderTextRenderingHint.Aliased.ToTextRenderingHint());
			Assert.Equal(TextRenderingHint.AntiAlias, RenderTextRenderingHint.AntiAlias.ToTextRenderingHint());
		}
	}
}
