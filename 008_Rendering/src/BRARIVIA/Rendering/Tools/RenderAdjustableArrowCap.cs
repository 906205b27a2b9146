using System;

namespace BRARIVIA.Rendering.Tools
{
    /// <summary>
    /// AdjustableArrowCap
    /// </summary>
    public sealed class RenderAdjustableArrowCap: IEquatable<RenderAdjustableArrowCap>
    {
        #region Private Fields

        private readonly float _height;
        private readonly float _width;
        private readonly bool _filled;

        #endregion

        #region Internal Constructors

        /// <summary>
        /// The constructors are internal, so instances come only from this assembly.
        /// </summary>
        internal RenderAdjustableArrowCap(float width, float height, bool isFilled)
        {
            _width = width;
            _height = height;
            _filled = isFilled;
        }

        /// <summary>
        /// A filled cap, as GDI+ makes by default.
        /// </summary>
        internal RenderAdjustableArrowCap(float width, float height)
            : this(width, height, true)
        {
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Метод который позволяет узнать закрашен треугольник или нет.
        /// </summary>
        internal bool IsFilled()
        {
            return _filled;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the height of the arrow.
        /// </summary>
        public float Height => _height;

        /// <summary>
        /// Gets the width of the arrow.
        /// </summary>
        public float Width => _width;

        #endregion

        /// <inheritdoc />
        public bool Equals(RenderAdjustableArrowCap other)
        {
            if (other == null) return false;
            // The comparison uses only width and height; the filled flag is ignored, so a filled
            // cap and a hollow cap of the same size count as equal.
            return Width.Compare(other.Width) && Height.Compare(other.Height);
        }
    }
}
