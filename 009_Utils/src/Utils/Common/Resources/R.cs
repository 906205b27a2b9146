/*
 * Exposes five texts of the embedded Utils.Common.R resource; each property looks up the key equal
 * to its own name, so renaming a property changes which entry it reads.
 */
using System.Globalization;
using System.Resources;

namespace Utils.Common
{
	/// <summary>
	/// Texts read from R.resx.
	/// </summary>
	internal static class R
	{
		public static ResourceManager ResourceManager { get; } = new ResourceManager("Utils.Common.R", typeof(R).Assembly);

		/// <summary>
		/// Left null, lookups use the current UI culture; setting it affects every property of this
		/// class.
		/// </summary>
		public static CultureInfo Culture { get; set; }

		public static string JsonSerializer_data_0 => ResourceManager.GetString(nameof(JsonSerializer_data_0), Culture);
		public static string JsonSerializer_item_0 => ResourceManager.GetString(nameof(JsonSerializer_item_0), Culture);
		public static string Socket_background_running => ResourceManager.GetString(nameof(Socket_background_running), Culture);
		public static string Socket_session_error => ResourceManager.GetString(nameof(Socket_session_error), Culture);
		public static string Socket_accept_error => ResourceManager.GetString(nameof(Socket_accept_error), Culture);
	}
}
