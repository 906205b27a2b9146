/*
 * Platform-wide settings for indicators: value area percentage and the data path.
 */
namespace OBVENO.Indicators
{
	public interface IPlatformSettings
	{
		int ValueAreaPercent { get; }
		string DataPath { get; }
	}
}
