/*
 * Mutable description of text layout: horizontal and vertical alignment, format flags and
 * trimming. It gives value equality over those four fields, so two separately built instances with
 * the same settings are equal and hash alike, and Clone makes an independent copy.
 */
using System.Drawing;

namespace BRARIVIA.Rendering.Tools
{
    public sealed class RenderStringFormat : System.IEquatable<RenderStringFormat>
    {
        public RenderStringFormat()
        {
        }

        private StringAlignment _alignment;
        private StringFormatFlags _stringFormatFlags;
        private StringAlignment _lineAlignment;
        /// <summary>
        /// Trimming starts as Character while the other fields start at their enum zero values.
        /// </summary>
        private StringTrimming _trimming = StringTrimming.Character;
        public StringAlignment Alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }

        public StringFormatFlags FormatFlags
        {
            get { return _stringFormatFlags; }
            set { _stringFormatFlags = value; }
        }

        public StringAlignment LineAlignment
        {
            get { return _lineAlignment; }
            set { _lineAlignment = value; }
        }

        public StringTrimming Trimming
        {
            get { return _trimming; }
            set { _trimming = value; }
        }

        public override string ToString()
        {
            // Format indices are out of argument order: {2} is Alignment and {1} is LineAlignment,
            // so each label still prints its own value.
            return string.Format("FormatFlags:{0} Alignment:{2} LineAlignment:{1} Trimming:{3}", FormatFlags, LineAlignment, Alignment, Trimming);
        }

        #region Равенство
        public bool Equals(RenderStringFormat other)
        {
            if (other == null) return false;
            var format = this;
            if (ReferenceEquals(format, other)) return true;
            // All four fields must match; these are the same fields GetHashCode mixes, so equal
            // objects get equal hashes.
            return Alignment == other.Alignment && FormatFlags == other.FormatFlags && LineAlignment == other.LineAlignment && Trimming == other.Trimming;
        }

        /// <summary>
        /// All four fields are enum values, so setting them on a new instance gives a copy that
        /// later changes to either side do not affect.
        /// </summary>
        public RenderStringFormat Clone()
        {
            var clone = new RenderStringFormat();
            clone.FormatFlags = FormatFlags;
            clone.Trimming = Trimming;
            clone.Alignment = Alignment;
            clone.LineAlignment = LineAlignment;

            return clone;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            // A null or a different type fails the as-cast and yields false.
            var font = obj as RenderStringFormat;
            if (font == null) return false;

            return Equals(font);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 can overflow; unchecked makes it wrap instead of throwing. For a
            // fresh instance (Near=0, no flags, Near=0, Character=1) the steps give 0, 0, 0, then
            // 0^1 = 1.
            unchecked
            {
                var result = (int)Alignment;
                result = (result * 397) ^ (int)FormatFlags;
                result = (result * 397) ^ (int)LineAlignment;
                result = (result * 397) ^ (int)Trimming;
                return result;
            }
        }
        #endregion
    }
}
