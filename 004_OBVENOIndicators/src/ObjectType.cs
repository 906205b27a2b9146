/*
 * Serializable shape choices for chart markers: ellipse, triangle, rectangle, diamond, or cluster
 * only. Each is labeled in the UI by a localized resource key.
 */
namespace OBVENO.Indicators
{
    using Utils.Common.Localization;

    [System.Serializable]
	public enum ObjectType
	{
		[LocalizedDisplayName(typeof(Properties.Resources), "Ellipse")]
		Ellipse,
		[LocalizedDisplayName(typeof(Properties.Resources), "Triangle")]
		Triangle,
		[LocalizedDisplayName(typeof(Properties.Resources), "Rectangle")]
		Rectangle,
		[LocalizedDisplayName(typeof(Properties.Resources), "Diamondenum")]
		Diamond,
		[LocalizedDisplayName(typeof(Properties.Resources), "OnlyCluster")]
		OnlyCluster
	}
}
