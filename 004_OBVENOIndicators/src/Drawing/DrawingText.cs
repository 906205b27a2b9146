namespace OBVENO.Indicators.Drawing
{
	/// <summary>
	/// Text label at a price; the tick size turns pixel offsets the chart asks for into prices.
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
