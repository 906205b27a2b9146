/*
 * Exposes three texts of the embedded Utils.Common.LocalizeResources resource, each read from the
 * shared ResourceManager on every access.
 */
using System.Globalization;
using System.Resources;

namespace Utils.Common
{
	/// <summary>
	/// Texts read from LocalizeResources.resx.
	/// </summary>
	internal static class LocalizeResources
	{
		public static ResourceManager ResourceManager { get; } = new ResourceManager("Utils.Common.LocalizeResources", typeof(LocalizeResources).Assembly);

		/// <summary>
		/// Null means lookups follow the current UI culture.
		/// </summary>
		public static CultureInfo Culture { get; set; }

		public static string ResponseStreamIsNull => ResourceManager.GetString(nameof(ResponseStreamIsNull), Culture);
		public static string ApiGatewayError => ResourceManager.GetString(nameof(ApiGatewayError), Culture);
		public static string ApiGatewayError2 => ResourceManager.GetString(nameof(ApiGatewayError2), Culture);
	}
}
