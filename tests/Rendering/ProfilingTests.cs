/*
 * Checks a Profiler that times render calls through context factories wrapped by ProfileTo. A
 * RenderSurface built from the wrapped factory hands out contexts whose Clear and FillRectangle
 * calls are counted under their method names. A RenderControlWatcher reads the same profiler and
 * draws its overlay onto the context. The second test shows that calls made under Lock are not
 * timed and that Reset zeroes the counts.
 */
using System;
using System.Drawing;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Testing;
using Xunit;

namespace Tests.Rendering
{
	/// <summary>
	/// Profiler, ProfileTo proxies and the RenderControlWatcher overlay, as RenderControl joins
	/// them when RenderContext.UseTestFramework is set.
	/// </summary>
	public class ProfilingTests
	{
		/// <summary>
		/// Shared factory that each test wraps with ProfileTo before use.
		/// </summary>
		private static readonly Func<Bitmap, RenderSurface, BitmapRenderContext> Factory = (b, s) => new BitmapRenderContext(b, s);

		[Fact]
		public void ProxiesTimeCallsAndWatcherDrawsTheOverlay()
		{
			var profiler = new Profiler();
			var watcher = new RenderControlWatcher(profiler);
			var surface = new RenderSurface(Factory.ProfileTo(profiler));
			using (var bitmap = new Bitmap(400, 200))
			{
				// The context comes from the profiled factory that the surface was built with, so
				// its calls reach the profiler.
				RenderContext context = surface.GetBitmapFactory()(bitmap, surface);
				watcher.OnRenderReset(context);
				context.Clear(Color.White);
				context.FillRectangle(Color.Blue, new Rectangle(300, 150, 10, 10));
				context.FillRectangle(Color.Blue, new Rectangle(320, 150, 10, 10));
				profiler.CustomCounters["Frames"] = "1";
				watcher.Draw(context, new System.Windows.Size(1, 1), true);
				context.EndRender();

				// The counts match the calls made directly above: two fills and one clear.
				Assert.Equal(2, profiler.Watchers["FillRectangle"].Count);
				Assert.Equal(1, profiler.Watchers["Clear"].Count);
				Assert.False(profiler.Locked);
				// The overlay's dark table covers the top left corner; the chart stays below it.
				var corner = bitmap.GetPixel(2, 2);
				Assert.True(corner.R < 128 && corner.G < 128 && corner.B < 128);
				// (325, 155) lies inside the second blue square, which spans x 320 to 329 and y
				// 150 to 159, far below the overlay in the corner.
				Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(325, 155).ToArgb());
			}
		}

		[Fact]
		public void LockedProfilerTimesNothingAndResetClearsCounts()
		{
			var profiler = new Profiler();
			Func<Bitmap, BitmapRenderContext> factory = b => new BitmapRenderContext(b);
			using (var bitmap = new Bitmap(10, 10))
			{
				var context = factory.ProfileTo(profiler)(bitmap);
				context.Clear(Color.White);
				profiler.Lock();
				// This Clear runs while the profiler is locked, so only the first Clear is
				// counted.
				context.Clear(Color.White);
				profiler.Unlock();
				Assert.Equal(1, profiler.Watchers["Clear"].Count);

				profiler.Reset();
				Assert.Equal(0, profiler.Watchers["Clear"].Count);
			}
		}
	}
}
