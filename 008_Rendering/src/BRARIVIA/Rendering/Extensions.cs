/*
 * Collects small conversion and comparison helpers for the rendering code. They compare floats,
 * doubles, float arrays and arrow caps for equality, measure the distance between points and
 * convert stopwatch ticks to milliseconds or seconds. They also map WPF and Windows Forms input
 * types, and the library's own cursor and text hint enums, to their counterparts. Each method
 * depends only on its arguments, apart from reading Stopwatch.Frequency.
 */
using System;
using System.Drawing;
using System.Windows.Input;
using BRARIVIA.Rendering.Context;

namespace BRARIVIA.Rendering
{
    public static class Extensions
    {
        /// <summary>
        /// It is a more reliable way to compare values whose types are a Singles.
        /// </summary>
        public static bool Compare(this float first, float second)
        {
            // float.Epsilon is the smallest positive float, so this returns true only when the
            // difference is exactly zero. A NaN on either side, or two equal infinities, produce
            // NaN and return false.
            return Math.Abs(first - second) < float.Epsilon;
        }

        /// <summary>
        /// It is a more reliable way to compare values whose types are a Doubles.
        /// </summary>
        public static bool Compare(this double first, double second)
        {
            // double.Epsilon is the smallest positive double, so, as with floats, only a zero
            // difference returns true.
            return Math.Abs(first - second) < double.Epsilon;
        }

        public static bool Compare(this Tools.RenderAdjustableArrowCap first, Tools.RenderAdjustableArrowCap second)
        {
            // Two nulls count as equal and a single null as different; otherwise the cap's own
            // Equals decides.
            if (first == null)
            {
                return second == null;
            }

            if (second == null)
            {
                return false;
            }

            return first.Equals(second);
        }

        /// <summary>
        /// Two null arrays are equal; otherwise both arrays must have the same length and every
        /// pair of elements must pass the float Compare above.
        /// </summary>
        public static bool Compare(this float[] first, float[] second)
        {
            if (first == null)
            {
                return second == null;
            }
            else
            {
                if (second == null)
                {
                    return false;
                }

                if (first.Length != second.Length)
                {
                    return false;
                }

                for (int i = 0; i < first.Length; i++)
                {
                    if (!first[i].Compare(second[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Euclidean distance: from (0,0) to (3,4), dx is 3 and dy is 4, which gives sqrt(25) = 5.
        /// </summary>
        public static double DistanceTo(this System.Windows.Point point1, System.Windows.Point point2)
        {
            double dx = point2.X - point1.X;
            double dy = point2.Y - point1.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static long ConvertTicksToMSec(this long value)
        {
            // Integer division by ticks per millisecond drops fractions: with a frequency of
            // 10,000,000 the divisor is 10,000, and 25,000 ticks give 2 ms.
            return value / (global::System.Diagnostics.Stopwatch.Frequency / 1000);
        }

        public static double ConvertTicksToSec(this long value)
        {
            // Floating-point division keeps fractions: 25,000 ticks at 10,000,000 per second give
            // 0.0025 s.
            return value / (double)global::System.Diagnostics.Stopwatch.Frequency;
        }

        /// <summary>
        /// NULL maps to no cursor, and HSplit shares SizeNS. Default, and any value not listed,
        /// fall back to Arrow.
        /// </summary>
        public static Cursor ToWPFCursor(this StdCursor cursor)
        {
            switch (cursor)
            {
                case StdCursor.NULL:
                    return null;
                case StdCursor.Default:
                    return Cursors.Arrow;
                case StdCursor.Arrow:
                    return Cursors.Arrow;
                case StdCursor.Cross:
                    return Cursors.Cross;
                case StdCursor.Hand:
                    return Cursors.Hand;
                case StdCursor.HSplit:
                    return Cursors.SizeNS;
                case StdCursor.SizeAll:
                    return Cursors.SizeAll;
                case StdCursor.SizeNESW:
                    return Cursors.SizeNESW;
                case StdCursor.SizeNS:
                    return Cursors.SizeNS;
                case StdCursor.SizeWE:
                    return Cursors.SizeWE;
            }
            return Cursors.Arrow;
        }

        /// <summary>
        /// Maps each WPF button one to one; any other value gives None.
        /// </summary>
        public static Control.RenderControlMouseButtons ToMouseButtons(this System.Windows.Input.MouseButton button)
        {
            switch (button)
            {
                case System.Windows.Input.MouseButton.Left:
                    return Control.RenderControlMouseButtons.Left;
                case System.Windows.Input.MouseButton.Middle:
                    return Control.RenderControlMouseButtons.Middle;
                case System.Windows.Input.MouseButton.Right:
                    return Control.RenderControlMouseButtons.Right;
                case System.Windows.Input.MouseButton.XButton1:
                    return Control.RenderControlMouseButtons.XButton1;
                case System.Windows.Input.MouseButton.XButton2:
                    return Control.RenderControlMouseButtons.XButton2;
            }
            return Control.RenderControlMouseButtons.None;
        }

        /// <summary>
        /// Windows Forms buttons is a flags value, so each pressed bit is tested and added; Left
        /// together with Right gives Left | Right.
        /// </summary>
        public static Control.RenderControlMouseButtons ToMouseButtons(this System.Windows.Forms.MouseButtons buttons)
        {
            var retValue = Control.RenderControlMouseButtons.None;
            // None returns early; with no bits set, the checks below would also give None.
            if (buttons == System.Windows.Forms.MouseButtons.None)
            {
                return retValue;
            }
            if ((buttons & System.Windows.Forms.MouseButtons.Left) != 0)
            {
                retValue |= Control.RenderControlMouseButtons.Left;
            }
            if ((buttons & System.Windows.Forms.MouseButtons.Right) != 0)
            {
                retValue |= Control.RenderControlMouseButtons.Right;
            }
            if ((buttons & System.Windows.Forms.MouseButtons.Middle) != 0)
            {
                retValue |= Control.RenderControlMouseButtons.Middle;
            }
            if ((buttons & System.Windows.Forms.MouseButtons.XButton1) != 0)
            {
                retValue |= Control.RenderControlMouseButtons.XButton1;
            }
            if ((buttons & System.Windows.Forms.MouseButtons.XButton2) != 0)
            {
                retValue |= Control.RenderControlMouseButtons.XButton2;
            }
            return retValue;
        }

        /// <summary>
        /// Only Aliased maps to SingleBitPerPixelGridFit; every other hint becomes AntiAlias.
        /// </summary>
        public static System.Drawing.Text.TextRenderingHint ToTextRenderingHint(this RenderTextRenderingHint textRenderingHint)
        {
            if (textRenderingHint == RenderTextRenderingHint.Aliased)
            {
                return System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            }

            return System.Drawing.Text.TextRenderingHint.AntiAlias;
        }
    }
}
