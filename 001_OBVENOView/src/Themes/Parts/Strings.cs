namespace OBVENO.View.Themes.Parts
{
	/// <summary>
	/// Names used by ThemeSelector: the theme names it lists and the name of its attached property,
	/// which must match the Get/SetCurrentThemeDictionary accessors for XAML to find it.
	/// </summary>
	public static class Strings
	{
		public const string BlueTheme = "Blue";

		public const string LightTheme = "Light";

		public const string CurrentThemeAttachedPropertyName = "CurrentThemeDictionary";
	}
}
