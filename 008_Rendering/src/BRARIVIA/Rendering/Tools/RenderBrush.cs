using System;
using System.Drawing;

namespace BRARIVIA.Rendering.Tools
{
    /// <summary>
    /// Brush implementation.
    /// </summary>
    public sealed class RenderBrush: IEquatable<RenderBrush>
    {
        #region Private Fields

        private readonly Color _startColor;
        private readonly Color _endColor;
        private readonly bool _useEndColor;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Creates an instance of Brush object with specified color.
        /// </summary>
        /// <param name="color">The specified color.</param>
        public RenderBrush(Color color)
        {
            // With a single color, _endColor stays default(Color). It is still compared in Equals,
            // but it is equal for every single-color brush.
            _startColor = color;
            _useEndColor = false;
        }

        /// <summary>
        /// Creates an instance of Brush object with specified colors.
        /// Especially use this constructor to create a gradient brush.
        /// </summary>
        /// <param name="startColor">The specified start color.</param>
        /// <param name="endColor">The specified end color.</param>
        public RenderBrush(Color startColor, Color endColor)
            : this(startColor)
        {
            _endColor = endColor;
            _useEndColor = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the begin color of this brush.
        /// </summary>
        public Color StartColor => _startColor;

        /// <summary>
        /// Gets the end color of this brush.
        /// </summary>
        public Color EndColor => _endColor;

        /// <summary>
        /// Gets whether use end color or not.
        /// </summary>
        public bool UseEndColor => _useEndColor;

        #endregion

        /// <inheritdoc />
        public bool Equals(RenderBrush other)
        {
            if (other == null) return false;
            // Color equality is the System.Drawing struct equality, which also compares name and
            // known-color state, not only the ARGB value.
            return other.StartColor == StartColor && other.EndColor == EndColor && other.UseEndColor == UseEndColor;
        }
    }
}
