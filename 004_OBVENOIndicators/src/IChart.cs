/*
 * Describes a chart to indicators: its coordinate, mouse and keyboard helpers, its containers, and
 * the chart's format, type, timeframe and visual mode.
 */
namespace OBVENO.Indicators
{
	public interface IChart : IContainer
	{
		IChartCoordinatesManager CoordinatesManager { get; }
		IMouseLocationInfo MouseLocationInfo { get; }
		IKeyboardInfo KeyboardInfo { get; }
		IChartContainer PriceChartContainer { get; }
		IContainer ChartContainer { get; }
		string StringFormat { get; }
		string ChartType { get; }
		string TimeFrame { get; }
		ChartVisualModes ChartVisualMode { get; }
	}
}
