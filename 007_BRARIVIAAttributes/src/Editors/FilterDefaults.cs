namespace BRARIVIA.Attributes.Editors
{
	/// <summary>
	/// Filters for the file picker.
	/// </summary>
	public static class FilterDefaults
	{
		public static string AllFiles() => "All files (*.*)|*.*";
	}
}
