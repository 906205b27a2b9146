/*
 * Plain holder of volume, bid, ask, tick count, time and other figures at one price.
 */
namespace OBVENO.Indicators
{
	public class PriceVolumeInfo
	{
		public decimal Volume { get; set; }

		public decimal Bid { get; set; }

		public decimal Ask { get; set; }

		public int Ticks { get; set; }

		public decimal Between { get; set; }

		public int Time { get; set; }

		public decimal Price { get; set; }
	}
}
