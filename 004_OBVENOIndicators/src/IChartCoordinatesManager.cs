/*
 * Lets callers shift the price axis by a count of ticks.
 */
namespace OBVENO.Indicators
{
	public interface IChartCoordinatesManager
	{
		void ScrollPrice(int ticksCount);
	}
}
