namespace OBVENO.View
{
	/// <summary>
	/// Texts of the selection controls (Localization.resx).
	/// </summary>
	public static class Localization
	{
		private static global::System.Resources.ResourceManager resourceMan;

		public static global::System.Resources.ResourceManager ResourceManager =>
			resourceMan ??= new global::System.Resources.ResourceManager("OBVENO.View.Localization", typeof(Localization).Assembly);

		public static global::System.Globalization.CultureInfo Culture { get; set; }

		/// <summary>
		/// Header prefix of the rights combo box, followed by the number of rights chosen.
		/// </summary>
		public static string HashSetCount => ResourceManager.GetString("HashSetCount", Culture);
	}
}
