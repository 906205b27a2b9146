/*
 * Describes the price panel: its visible price range and step, its row and bar sizes, its bar
 * numbers, and methods that turn prices and bar numbers into pixel coordinates.
 */
namespace OBVENO.Indicators
{
	public interface IChartContainer : IContainer
	{
		decimal High { get; }

		decimal Low { get; }

		decimal Step { get; }

		int PriceLevelsCount { get; }

		decimal PriceRowHeight { get; }

		decimal BarsWidth { get; }

		int GetVisibleBarsCount { get; }

		int FirstVisibleBarNumber { get; }

		int LastVisibleBarNumber { get; }

		int TotalBars { get; }

		int GetYByPrice(decimal price, bool isStartOfPriceLevel);

		int GetXByBarNumber(int i);

		int GetXByBar(int bar, bool isStartOfBar = true);
	}
}
