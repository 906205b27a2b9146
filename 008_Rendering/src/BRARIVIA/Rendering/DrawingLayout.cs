/*
 * Describes a layout area with an ID, a name, a size and a modified flag, and opens and closes
 * drawing on it through a render context made by a parent context. Callers pair BeginRender with
 * EndRender on the returned context; EndRender clears Modified, and Clear sets it again.
 * SetSizeAndCheckIsNeedToRedraw combines a size change and the modified flag into one redraw
 * decision. Each thread also keeps its own bitmap context for measuring text without a visible
 * surface.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using BRARIVIA.Rendering.Context;

namespace BRARIVIA.Rendering
{
    public class DrawingLayout
    {
        #region Class data

        /// <summary>
        /// ThreadStatic gives each thread its own measuring context, which MeasureStringInstance
        /// creates on first use, so threads never share one.
        /// </summary>
        [ThreadStatic]
        private static RenderContext measureStringRenderContext;

        /// <summary>
        /// The last ID handed out; each new layout takes the next one.
        /// </summary>
        private static int currentID;

        #endregion

        #region Instance data

        public readonly int ID;

        private bool modified;
        private string name;

        private int width;
        private int height;

        #endregion


        public DrawingLayout()
        {
            // Interlocked.Increment keeps IDs unique across threads; the first layout gets 1.
            ID = Interlocked.Increment(ref currentID);
        }

        #region Class properties

        public static RenderContext MeasureStringInstance
        {
            get
            {
                if (measureStringRenderContext != null)
                {
                    return measureStringRenderContext;
                }

                // A 2x2 32-bit ARGB bitmap backs the context, and the context is stored so later
                // reads on this thread reuse it.
                var g = new BitmapRenderContext(new Bitmap(2, 2, PixelFormat.Format32bppArgb), null);

                measureStringRenderContext = g;

                return measureStringRenderContext;
            }
        }
        #endregion

        #region Instance properties

        public bool Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int Width
        {
            get { return width; }
            private set { width = value; } 
        }

        public int Height
        {
            get { return height; }
            private set { height = value; } 
        }

        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        #endregion

        #region Instance methods

        public RenderContext BeginRender(RenderContext parentRenderContext)
        {
            if (parentRenderContext == null)
            {
                throw new ArgumentNullException("parentRenderContext");
            }

            var renderContext = parentRenderContext.CreateLayoutRenderContext(this);

            if (renderContext == null)
            {
                throw new RenderException("Failed to create layout render context.");
            }

            // These settings are applied before BeginRender: the font anti-aliasing threshold
            // comes from the parent, while the interpolation mode and text hint are fixed values.
            renderContext.SetFontAntiAliasingMinSize(parentRenderContext.FontAntiAliasingMinSize);
            renderContext.SetInterpolationMode(RenderInterpolationModes.NearestNeighbor);
            renderContext.SetTextRenderingHint(RenderTextRenderingHint.AntiAlias);
   
            renderContext.BeginRender();

            return renderContext;
        }

        public void EndRender(RenderContext renderContext)
        {
            if (renderContext == null)
            {
                throw new RenderException("renderContext was null.");
            }

            renderContext.EndRender();

            Modified = false;
        }

        public override string ToString()
        {
            return "DrawingLayout - " + Name;
        }

        #endregion

        #region Other

        public bool SetSizeAndCheckIsNeedToRedraw(RenderContext parentRenderContext, int width, int height)
        {
            // Each side is raised to at least 10, so a request of 5 x 200 stores 10 x 200. A
            // changed size returns true; an unchanged size returns whatever Modified holds.
            width = Math.Max(10, width);
            height = Math.Max(10, height);

            if (Width != width || Height != height)
            {
                Width = width;
                Height = height;

                return true;
            }

            return Modified;
        }

        public void Clear()
        {
            Modified = true;
        }

        #endregion

    }
}
