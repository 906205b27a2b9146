/*
 * Holds one mouse event for a render control: the button, click count, wheel delta, position and
 * the keyboard modifiers held at the time. The constructor fixes every value, and only Handled can
 * change afterwards, so a listener can mark the event as consumed. Alt, Control and Shift are read
 * from the single modifiers value rather than stored separately.
 */
using System;
using System.Drawing;

namespace BRARIVIA.Rendering.Control
{
    public class RenderControlMouseEventArgs : EventArgs
    {
        #region Instance data

        private readonly RenderControlKeyModifiers modifiers;
        private readonly int clicks;
        private readonly int delta;
        private readonly int x;
        private readonly int y;
        private readonly RenderControlMouseButtons button;
        private bool handled;

        #endregion

        /// <summary>
        /// Modifiers defaults to None, so a caller that omits it gets false from Alt, Control and
        /// Shift.
        /// </summary>
        public RenderControlMouseEventArgs(
          RenderControlMouseButtons button,
          int clicks,
          int x,
          int y,
          int delta,
          RenderControlKeyModifiers modifiers = RenderControlKeyModifiers.None)
        {
            this.button = button;
            this.clicks = clicks;
            this.delta = delta;
            this.x = x;
            this.y = y;
            this.modifiers = modifiers;
        }

        public RenderControlKeyModifiers Modifiers
        {
            get { return modifiers; }
        }

        
        public int Clicks
        {
            get { return clicks; }
        }

        public int Delta
        {
            get { return delta; }
        }

        public int X
        {
            get { return x; }
        }

        
        public int Y
        {
            get { return y; }
        }

        /// <summary>
        /// Built from X and Y on each read, so every call returns a new Point with the same
        /// coordinates.
        /// </summary>
        public Point Location
        {
            get { return new Point(X, Y); }
        }

        public RenderControlMouseButtons Button
        {
            get { return button; }
        }

        /// <summary>
        /// Returns the same value as Button; there is no separate changed-button value.
        /// </summary>
        public RenderControlMouseButtons ChangedButton
        {
            get { return Button; }
        }

        public virtual bool Alt
        {
            get
            {
                return (Modifiers & RenderControlKeyModifiers.Alt) != 0;
            }
        }

        public bool Control
        {
            get
            {
                return (Modifiers & RenderControlKeyModifiers.Control) != 0;
            }
        }

        public bool Shift
        {
            get
            {
                return (Modifiers & RenderControlKeyModifiers.Shift) != 0;
            }
        }

        /// <summary>
        /// The one writable member; a handler sets it to true to report that it consumed the event.
        /// </summary>
        public bool Handled
        {
            get { return handled; }
            set { handled = value; }
        }
    }
}
