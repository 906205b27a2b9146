namespace OBVENO.Indicators.Drawing
{
	/// <summary>
	/// Trend line kept in an indicator's drawing list; indicators only clear the list.
	/// </summary>
	public class TrendLine
	{
	}
}
