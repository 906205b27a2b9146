/*
 * How NumericEditorAttribute presents a value; Spin is its default.
 */
namespace BRARIVIA.Attributes.Editors
{
	public enum NumericEditorTypes
	{
		Spin,
		TrackBar
	}
}
