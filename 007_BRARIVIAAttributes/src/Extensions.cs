/*
 * Reads class-level attributes from a Type: the help link URL and text, and a logo path turned
 * into a URI by GetResourceUri. Each method throws on a null type and returns null when no
 * attribute is found.
 */
namespace BRARIVIA.Attributes
{
	using System;
	using Utils.Common;
	using Utils.Common.Attributes;

	public static class Extensions
	{
		public static string GetHelpLink(this Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			// The name is qualified because the bare name would bind to this namespace's own
			// HelpLinkAttribute subclass.
			return type.GetAttribute<Utils.Common.Attributes.HelpLinkAttribute>()?.Url;
		}

		public static string GetHelpLinkText(this Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			return type.GetAttribute<Utils.Common.Attributes.HelpLinkAttribute>()?.Text;
		}

		public static Uri GetLogoUri(this Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			var attr = type.GetAttribute<LogoAttribute>();
			if (attr != null)
			{
				return type.GetResourceUri(attr.Path);
			}

			return null;
		}
	}
}
