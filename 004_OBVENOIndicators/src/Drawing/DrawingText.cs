namespace OBVENO.Indicators.Drawing
{
	/// <summary>
	/// Text label at a bar and price, with the instrument's tick size it was made for.
	/// </summary>
	public class DrawingText : BaseDrawingText
	{
		public enum TextAlign
		{
			Left,
			Center,
			Right
		}

		public DrawingText(decimal tickSize)
		{
			TickSize = tickSize;
		}

		public decimal TickSize { get; }

		public decimal TextPrice { get; set; }

		public TextAlign Align { get; set; }
	}
}
