/*
 * Upper and lower bound of a range at one bar.
 */
namespace OBVENO.Indicators
{
	public class RangeValue
	{
		public decimal Upper { get; set; }

		public decimal Lower { get; set; }
	}
}
