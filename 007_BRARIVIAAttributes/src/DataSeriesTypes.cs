/*
 * Lists the four kinds of data series an editor attribute can target.
 */
namespace BRARIVIA.Attributes
{
	public enum DataSeriesTypes
	{
		Band,
		Line,
		Candle,
		Value
	}
}
