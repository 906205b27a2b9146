/*
 * Plain open, high, low and close prices of one candle.
 */
namespace OBVENO.Indicators
{
	public class Candle
	{
		public decimal Open { get; set; }

		public decimal High { get; set; }

		public decimal Low { get; set; }

		public decimal Close { get; set; }
	}
}
