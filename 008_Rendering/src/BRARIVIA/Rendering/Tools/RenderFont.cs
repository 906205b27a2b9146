using System;
using System.Drawing;

namespace BRARIVIA.Rendering.Tools
{
    /// <summary>
    /// Stores the font size in points whatever unit was given. Unit therefore always reports Point,
    /// and charset and pclStream are discarded.
    /// </summary>
    public sealed class RenderFont: IEquatable<RenderFont>
    {
        #region Private Fields

        private readonly float _size;
        private readonly string _font;
        private readonly FontStyle _style;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes an instance of a 'Font' class.
        /// </summary>
        /// <param name="font">Font name.</param>
        /// <param name="size">Font size.</param>
        /// <param name="style">Font style.</param>
        /// <param name="unit">Font units.</param>
        /// <param name="charset">Font charset (not used).</param>
        /// <param name="pclStream">Not used.</param>
        public RenderFont(string font, float size, FontStyle style, GraphicsUnit unit, byte charset, bool pclStream)
        {
            _font = font;
            _style = style;

            //Вычисляем то какого размера должен быть шрифт.
            float inches;
            // Each unit is first turned into inches and then into points. For example, 12 pixels
            // becomes 12/96 = 0.125 inches, which is 9 points; 9 points stays 9.
            switch (unit)
            {
                case GraphicsUnit.Display:
                    inches = size / 100f;
                    break;
                case GraphicsUnit.Document:
                    inches = size / 300f;
                    break;
                case GraphicsUnit.Inch:
                    inches = size;
                    break;
                case GraphicsUnit.Millimeter:
                    inches = size / 25.4f;
                    break;
                case GraphicsUnit.World:
                case GraphicsUnit.Pixel:
                    inches = size / 96f;
                    break;
                case GraphicsUnit.Point:
                    inches = size / 72f;
                    break;
                // Units not listed here are treated as inches.
                default:
                    inches = size;
                    break;
            }

            _size = inches * 72f;
        }

        /// <summary>
        /// A font whose size is given in points.
        /// </summary>
        public RenderFont(string font, float size, FontStyle style)
            : this(font, size, style, GraphicsUnit.Point, 1, false)
        {
        }

        public RenderFont(string font, float size, FontStyle style, GraphicsUnit unit, byte charset)
            : this(font, size, style, unit, charset, false)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Якщо Bold == true, то встановлений жирний шрифт в інакшому випадку не жирний.
        /// </summary>
        public bool Bold => (_style & FontStyle.Bold) != 0;

        /// <summary>
        /// Gets the name of FontFamily.
        /// </summary>
        public string FontFamily => _font;

        /// <summary>
        /// Якщо Italic == true, то встановлений шрифт курсив в упротивному випадку не курсив.
        /// </summary>
        public bool Italic => (_style & FontStyle.Italic) != 0;

        /// <summary>
        /// Gets font size.
        /// </summary>
        public float Size => _size;

        /// <summary>
        /// Gets the font style.
        /// </summary>
        public FontStyle Style => _style;

        /// <summary>
        /// Gets the font unit.
        /// </summary>
        public GraphicsUnit Unit => GraphicsUnit.Point;

        #endregion

        #region Public Methods

        public bool Equals(RenderFont other)
        {
            if (other == null) return false;
            // Size is compared with the Compare extension, not with ==, so the result depends on
            // that helper's tolerance.
            return FontFamily == other.FontFamily && Style == other.Style && Size.Compare(other.Size);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("fontFamily:{0},style:{1},size:{2}", FontFamily, Style, Size);
        }

        #endregion
    }
}
