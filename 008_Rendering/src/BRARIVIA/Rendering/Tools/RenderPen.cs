using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BRARIVIA.Rendering.Tools
{
    public sealed class RenderPen: IEquatable<RenderPen>
    {
        #region Private Fields

        private float _width = 1.0f;
        /// <summary>
        /// Setting DashPattern always overwrites DashStyle, so set DashStyle after the pattern if a
        /// different style is wanted.
        /// </summary>
        private float[] _dashPattern;
        private readonly Color _color;
        private RenderAdjustableArrowCap _customEndCap;
        private RenderAdjustableArrowCap _customStartCap;
        private DashStyle _dashStyle;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Creates an instance of Pen object with specified color.
        /// </summary>
        /// <param name="color">The specified color.</param>
        public RenderPen(Color color)
        {
            _color = color;
        }

        /// <summary>
        /// Creates an instance of Pen object with specified color and width.
        /// </summary>
        /// <param name="color">The specified color.</param>
        /// <param name="width">The specified width.</param>
        public RenderPen(Color color, float width)
            : this(color)
        {
            Width = width;
        }

        /// <summary>
        /// Creates an instance of Pen object with specified color and dash style.
        /// </summary>
        /// <param name="color">The specified color.</param>
        /// <param name="dashStyle">The specified dash style.</param>
        public RenderPen(Color color, DashStyle dashStyle)
            : this(color)
        {
            DashStyle = dashStyle;
        }

        /// <summary>
        /// Creates an instance of Pen object with specified color, width and dash style.
        /// </summary>
        /// <param name="color">The specified color.</param>
        /// <param name="width">The specified width.</param>
        /// <param name="dashStyle">The specified dash style.</param>
        public RenderPen(Color color, float width, DashStyle dashStyle)
            : this(color)
        {
            Width = width;
            DashStyle = dashStyle;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the color of this pen.
        /// </summary>
        public Color Color => _color;

        /// <summary>
        /// Gets the end cap of this pen.
        /// </summary>
        public RenderAdjustableArrowCap CustomEndCap { get => _customEndCap; set => _customEndCap = value; }

        /// <summary>
        /// Gets or sets start cap.
        /// </summary>
        public RenderAdjustableArrowCap CustomStartCap { get => _customStartCap; set => _customStartCap = value; }

        /// <summary>
        /// Gets or sets dash pattern.
        /// In case pattern length less than 2 'DashStyle' property would be setted to 'DashStyle.Solid'.
        /// ArgumentException would be thrown in case some values less or equal zero.
        /// </summary>
        public float[] DashPattern
        {
            get
            {
                return _dashPattern;
            }
            set
            {
                // The array is stored before validation, so after a throw the invalid pattern is
                // still kept.
                _dashPattern = value;
                // A null pattern or one with fewer than two entries falls back to a solid line.
                if (_dashPattern == null || _dashPattern.Length < 2)
                {
                    DashStyle = DashStyle.Solid;
                    return;
                }

                foreach (var item in _dashPattern)
                {
                    if (item <= 0)
                    {
                        Utils.Common.Logging.LoggerHelper.LogError(this,
                            "An ArgumentException exception has occured during trying to set a DashPattern property with" + string.Join(string.Empty, _dashPattern));
                        throw new ArgumentException(string.Format("Array '{0}' must contain positive values.", _dashPattern));
                    }
                }
                // Only a pattern of two or more positive entries switches the pen to Custom.
                DashStyle = DashStyle.Custom;
            }
        }

        /// <summary>
        /// Gets or sets dash style.
        /// </summary>
        public DashStyle DashStyle { get => _dashStyle; set => _dashStyle = value; }

        /// <summary>
        /// Gets or sets pen width.
        /// </summary>
        public float Width
        {
            get
            {
                return _width;
            }
            set
            {
                // Width must be positive; zero or a negative value throws before anything is
                // stored.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("Width", value, "Width must be positive.");

                _width = value;
            }
        }

        /// <inheritdoc />
        public bool Equals(RenderPen other)
        {
            // ReSharper disable once MergeIntoLogicalPattern
            if (other == null) return false;
            // Widths that differ by less than 0.1 count as equal. Caps and patterns are compared
            // through Compare extensions called on possibly null members.
            return Color == other.Color && 
                   DashStyle == other.DashStyle && 
                   Math.Abs(_width - other._width) < 0.1f
                   && CustomStartCap.Compare(other.CustomStartCap)
                   && CustomEndCap.Compare(other.CustomEndCap)
                   && DashPattern.Compare(other.DashPattern);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// True only for an opaque (alpha above 250), solid, capless pen whose width compares equal
        /// to 1.
        /// </summary>
        internal bool IsSimpleSolid()
        {
            // ReSharper disable once MergeSequentialChecks
            return DashStyle == DashStyle.Solid
                   && Color.A > 250
                   && CustomEndCap == null
                   && CustomStartCap == null
                   && _width.Compare(1);
        }

        internal RenderPen Clone()
        {
            // The pattern array is copied, but the caps are shared references. DashStyle is
            // assigned last, so it overrides the style that the DashPattern setter chose.
            return new RenderPen(Color, Width)
            {
                DashPattern = DashPattern?.Clone() as float[],
                CustomStartCap = CustomStartCap,
                CustomEndCap = CustomEndCap,
                DashStyle = DashStyle
            };
        }

        #endregion
    }
}
