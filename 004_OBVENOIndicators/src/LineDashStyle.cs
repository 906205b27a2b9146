/*
 * Dash patterns for drawn lines, each labeled in the UI by a localized resource key; the values
 * are implicit, starting at Solid = 0.
 */
namespace OBVENO.Indicators
{
	using Utils.Common.Localization;

	public enum LineDashStyle
	{
		[LocalizedDisplayName(typeof(Properties.Resources), "LineDashStyleSolid")]
		Solid,

		[LocalizedDisplayName(typeof(Properties.Resources), "LineDashStyleDash")]
		Dash,

		[LocalizedDisplayName(typeof(Properties.Resources), "LineDashStyleDot")]
		Dot,

		[LocalizedDisplayName(typeof(Properties.Resources), "LineDashStyleDashDot")]
		DashDot,

		[LocalizedDisplayName(typeof(Properties.Resources), "LineDashStyleDashDotDot")]
		DashDotDot,
	}
}
