/*
 * The mode for SelectFileEditorAttribute; Open is the value when the property is never set.
 */
namespace BRARIVIA.Attributes.Editors
{
	public enum SelectFileTypes
	{
		Open,
		Save
	}
}
