/*
 * Shows a window hosting a render control, which draws ten prices as a filled line chart with the
 * last value. Once the mouse has moved, crosshair lines follow it. The mouse handler stores the
 * position and invalidates the control, which triggers Render again.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using FontStyle = System.Drawing.FontStyle;
using Point = System.Drawing.Point;
using BRARIVIA.Rendering;
using BRARIVIA.Rendering.Context;
using BRARIVIA.Rendering.Control;
using BRARIVIA.Rendering.Tools;

namespace RenderWindow
{
    /// <summary>
    /// One window holding a RenderControl: the Render event draws a price line and a cross at the
    /// mouse, which the mouse events move.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var prices = new[] { 10, 14, 12, 18, 16, 22, 19, 25, 21, 27 };
            var font = new RenderFont("Segoe UI", 10, FontStyle.Regular);
            // A negative X means no mouse position is known yet, so no crosshair is drawn.
            var mouse = new Point(-1, -1);
            var control = new RenderControl(RenderContextType.GDIPlus);

            control.Render += context =>
            {
                var size = context.Size;
                context.Clear(Color.White);
                // Spreads the points across the width inside 20-pixel margins and places each
                // price up from the bottom, scaled by the highest price; with integer division,
                // width 480 puts index 9 at x = 20 + 9 × 440 / 9 = 460.
                var points = prices.Select((price, i) => new Point(
                    20 + i * (size.Width - 40) / (prices.Length - 1),
                    size.Height - 20 - price * (size.Height - 40) / prices.Max())).ToArray();
                // Adding the two bottom corners closes the polygon, so the area under the line is
                // filled.
                context.FillPolygon(Color.LightSteelBlue, Color.White,
                    points.Concat(new[] { new Point(points.Last().X, size.Height - 20), new Point(points[0].X, size.Height - 20) }).ToArray(), true);
                context.DrawLines(new RenderPen(Color.SteelBlue, 2), points);
                context.DrawString($"Last: {prices.Last()}", font, Color.Black, 10, 10);
                if (mouse.X >= 0)
                {
                    context.DrawLine(RenderPens.Gray, mouse.X, 0, mouse.X, size.Height);
                    context.DrawLine(RenderPens.Gray, 0, mouse.Y, size.Width, mouse.Y);
                }
            };
            control.RenderControlMouseMove += (sender, e) =>
            {
                mouse = e.Location;
                control.SetCursor(StdCursor.Cross);
                control.Invalidate();
            };

            new Application().Run(new Window { Title = "RenderWindow", Width = 480, Height = 320, Content = control });
        }
    }
}
