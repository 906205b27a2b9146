namespace OBVENO.Indicators.Drawing
{
	/// <summary>
	/// Rectangle kept in an indicator's drawing list; indicators only clear the list.
	/// </summary>
	public class DrawingRectangle
	{
	}
}
