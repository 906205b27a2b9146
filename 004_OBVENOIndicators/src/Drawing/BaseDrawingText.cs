/*
 * Plain data holder for a text label tied to a bar, with pixel offsets, placement above or below
 * price, three colors, an auto-size flag and a font. Every property but FontSize simply stores its
 * value. ToString gives the text, or empty when none is set.
 */
using System.Drawing;

namespace OBVENO.Indicators.Drawing
{
	public class BaseDrawingText
	{
		private int _xOffset;

		private string _tag;

		private string _text;

		private int _bar;

		private int _yOffset;

		private bool _isAbovePrice;

		private Color _textcolor;

		private Color _outlinecolor;

		private Color _fillColor;

		private bool _autoSize;

		/// <summary>
		/// Default font is 9-point Wingdings until FontSize or TextFont replaces it.
		/// </summary>
		private Font _textFont = new Font("Wingdings", 9f, FontStyle.Regular, GraphicsUnit.Point, 204);

		public int XOffset
		{
			get
			{
				return _xOffset;
			}
			set
			{
				_xOffset = value;
			}
		}

		public string Tag
		{
			get
			{
				return _tag;
			}
			set
			{
				_tag = value;
			}
		}

		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}

		public int Bar
		{
			get
			{
				return _bar;
			}
			set
			{
				_bar = value;
			}
		}

		public int YOffset
		{
			get
			{
				return _yOffset;
			}
			set
			{
				_yOffset = value;
			}
		}

		public bool IsAbovePrice
		{
			get
			{
				return _isAbovePrice;
			}
			set
			{
				_isAbovePrice = value;
			}
		}

		public Color Textcolor
		{
			get
			{
				return _textcolor;
			}
			set
			{
				_textcolor = value;
			}
		}

		public Color Outlinecolor
		{
			get
			{
				return _outlinecolor;
			}
			set
			{
				_outlinecolor = value;
			}
		}

		public Color FillColor
		{
			get
			{
				return _fillColor;
			}
			set
			{
				_fillColor = value;
			}
		}

		public bool AutoSize
		{
			get
			{
				return _autoSize;
			}
			set
			{
				_autoSize = value;
			}
		}

		public float FontSize
		{
			get
			{
				return _textFont.Size;
			}
			set
			{
				// Sizes below 1 are ignored. Otherwise a new font with the current family, regular
				// style and pixel units replaces the old one, so any style or unit of a font
				// assigned through TextFont is not kept.
				if (!(value < 1f))
				{
					TextFont = new Font(_textFont.FontFamily, value, FontStyle.Regular, GraphicsUnit.Pixel, 204);
				}
			}
		}

		public Font TextFont
		{
			get
			{
				return _textFont;
			}
			set
			{
				_textFont = value;
			}
		}

		public override string ToString()
		{
			return Text ?? string.Empty;
		}
	}
}
