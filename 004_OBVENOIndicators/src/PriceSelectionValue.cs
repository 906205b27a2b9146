/*
 * One price-range highlight with colors, size, tooltip, side and visual type. It keeps a GDI+
 * brush in step with its WPF selection color.
 */
using Color = System.Windows.Media.Color;
using SolidBrush =  System.Drawing.SolidBrush;

namespace OBVENO.Indicators
{
	public class PriceSelectionValue
	{
		System.Windows.Media.Color _priceSelection = Color.FromArgb(142, 87, 82, 190);
		System.Windows.Media.Color _objectcolor = Color.FromArgb(52, 87, 82, 190);

		public PriceSelectionValue(decimal price)
		{
			// Starts as a single-price range at the given price, with size 10.
			MinimumPrice = MaximumPrice = price;
			Size = 10;
			// Assigning the property to itself runs the setter, so PriceSelectionBrush is built
			// from the default color.
			PriceSelectionColor = PriceSelectionColor;
		}

		public decimal MinimumPrice { get; set; }

		public decimal MaximumPrice { get; set; }

		public int Size { get; set; }

		public string Tooltip { get; set; }

		public SelectionType SelectionSide { get; set; }

		public ObjectType VisualObject { get; set; }

		public System.Windows.Media.Color PriceSelectionColor
		{
			get
			{
				return _priceSelection;
			}
			set
			{
				_priceSelection = value;
				// Copies the ARGB channels into a System.Drawing color; ObjectColor has no such
				// brush.
				PriceSelectionBrush = new SolidBrush(System.Drawing.Color.FromArgb(_priceSelection.A,_priceSelection.R,_priceSelection.G,_priceSelection.B));
			}
		}


		public System.Windows.Media.Color ObjectColor
        {
			get
			{
				return _objectcolor;
			}
			set
			{
				_objectcolor = value;
			}
		}

		public decimal HeightFactor { get; set; }

		public SolidBrush PriceSelectionBrush { get; private set; }
	}

}
