/*
 * The mask kinds a MaskAttribute can select; Numeric is that attribute's default.
 */
namespace BRARIVIA.Attributes.Editors
{
	public enum MaskTypes
	{
		None,
		DateTime,
		DateTimeAdvancingCaret,
		Numeric,
		RegEx,
		Regular,
		Simple
	}
}
