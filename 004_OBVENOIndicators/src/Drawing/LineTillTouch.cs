using System.Drawing;

namespace OBVENO.Indicators.Drawing
{
	/// <summary>
	/// Horizontal line from a bar at a price that runs until a later bar touches the price, or for
	/// Length bars when Length is above 0.
	/// </summary>
	public class LineTillTouch
	{
		public LineTillTouch(int bar, decimal price, Pen pen, int length = 0)
		{
			FirstBar = bar;
			SecondBar = bar;
			Price = price;
			Pen = pen;
			Length = length;
		}

		public int FirstBar { get; }

		public int SecondBar { get; private set; }

		public decimal Price { get; }

		public Pen Pen { get; }

		public int Length { get; }

		public bool Finished { get; private set; }

		/// <summary>
		/// Ends the line at bar when the bar's range holds the price or the length is used up;
		/// otherwise the line reaches lastBar.
		/// </summary>
		public void CheckIfTouched(decimal high, decimal low, int bar, int lastBar)
		{
			if (Finished || bar <= FirstBar)
				return;

			if (low <= Price && Price <= high || Length > 0 && bar - FirstBar >= Length)
			{
				SecondBar = bar;
				Finished = true;
				return;
			}

			SecondBar = lastBar > bar ? lastBar : bar;
		}
	}
}
