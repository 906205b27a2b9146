/*
 * Records a mix of drawing calls into a CommandBufferRenderContext, writes the buffer through a
 * BinaryWriter and reads it back, then replays both the recorded and the loaded buffer onto 100×60
 * bitmaps. Pixel checks on the first replay show the commands drew, and a pixel-by-pixel
 * comparison shows the loaded buffer reproduces it exactly.
 */
using System.Drawing;
using System.IO;
using BRARIVIA.Rendering;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Context.CommandBuffer;
using BRARIVIA.Rendering.Context.GDIPlus;
using BRARIVIA.Rendering.Tools;
using Xunit;

namespace Tests.Rendering
{
	/// <summary>
	/// Record through CommandBufferRenderContext, replay onto a bitmap, save and load a buffer.
	/// </summary>
	public class CommandBufferTests
	{
		/// <summary>
		/// Every buffer in the test, the deserialized one included, shares this surface and its
		/// text renderer.
		/// </summary>
		private static CommandBufferSurface NewSurface() =>
			new CommandBufferSurface((size, surface) => new CommandBufferRenderContext(size, surface))
			{
				TextRenderer = new GDIPlusCachedBitmapTextRenderer()
			};

		private static Bitmap Replay(CommandBufferRenderContext buffer)
		{
			var bitmap = new Bitmap(100, 60);
			// EndRender is called before the bitmap is returned, ahead of any GetPixel.
			var target = new BitmapRenderContext(bitmap, new RenderSurface((b, s) => new BitmapRenderContext(b, s)));
			buffer.Render(target);
			target.EndRender();
			return bitmap;
		}

		[Fact]
		public void RecordsReplaysSavesAndLoads()
		{
			var surface = NewSurface();
			var buffer = new CommandBufferRenderContext(new Size(100, 60), surface);
			var layout = new DrawingLayout();
			buffer.Clear(Color.White);
			buffer.FillRectangle(Color.Blue, new Rectangle(0, 0, 10, 10));
			buffer.DrawRectangle(new RenderPen(Color.Red, 2) { DashPattern = new float[] { 2, 1 } }, new Rectangle(20, 0, 20, 20));
			buffer.DrawLine(null, 0, 0, 99, 59);
			buffer.DrawString("Hi", DrawingTests.Font, Color.Black, 50, 0);
			var width = buffer.MeasureString("Hi", DrawingTests.Font).Width;
			// The layout is 20×10, filled green and drawn at (70, 40), so pixel (75, 45) lies
			// inside it.
			layout.SetSizeAndCheckIsNeedToRedraw(buffer, 20, 10);
			var layer = layout.BeginRender(buffer);
			layer.Clear(Color.Green);
			layout.EndRender(layer);
			buffer.DrawLayout(layout, new Point(70, 40));

			var stream = new MemoryStream();
			buffer.Serialize(new BinaryWriter(stream));
			// Rewinds the stream, since the reader starts from its current position, which is the
			// end after writing.
			stream.Position = 0;
			var loaded = CommandBufferRenderContext.Deserialize(new BinaryReader(stream), size => new CommandBufferRenderContext(size, surface));

			using (var replayed = Replay(buffer))
			using (var reloaded = Replay(loaded))
			{
				Assert.True(width > 0);
				Assert.Equal(Color.Blue.ToArgb(), replayed.GetPixel(5, 5).ToArgb());
				// The band x 19..40, y 0..1 covers the dashed top edge of the rectangle at x 20;
				// dashes leave only some pixels red, so AnyPixel is used.
				Assert.True(DrawingTests.AnyPixel(replayed, new Rectangle(19, 0, 22, 2), c => c.ToArgb() == Color.Red.ToArgb()));
				Assert.True(DrawingTests.AnyPixel(replayed, new Rectangle(50, 0, width, 10), c => c.R < 128));
				Assert.Equal(Color.Green.ToArgb(), replayed.GetPixel(75, 45).ToArgb());
				for (var x = 0; x < 100; x++)
					for (var y = 0; y < 60; y++)
						Assert.Equal(replayed.GetPixel(x, y), reloaded.GetPixel(x, y));
			}
		}
	}
}
