/*
 * Ways an indicator series can be shown, from lines and histograms to point markers, arrows, an
 * axis value only, or hidden. Each member is labeled by a localized resource key, and explicit
 * values 0 to 10 fix each member's number regardless of declaration order.
 */
namespace OBVENO.Indicators
{
	using Utils.Common.Localization;

	/// <summary>
	/// The presentation mode of the indicator. 
	/// </summary>
	public enum VisualMode
	{
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeLine")]
		Line = 0,
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeHistogram")]
		Histogram = 1,
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeHash")]
		Hash = 2,
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeBlock")]
		Block = 3,
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeCross")]
		Cross = 4,
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeSquare")]
		Square = 5,
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeDots")]
		Dots = 6,
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeUpArrow")]
		UpArrow = 7,
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeDownArrow")]
		DownArrow = 8,
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeOnlyValueOnAxis")]
		OnlyValueOnAxis = 9,
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualModeHide")]
		Hide = 10,
	}
}
