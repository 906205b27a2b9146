/*
 * A class-only subclass of the base library's HelpLinkAttribute that forwards the URL and optional
 * text to its constructors.
 */
namespace BRARIVIA.Attributes
{
	using System;

	[AttributeUsage(AttributeTargets.Class)]
	public class HelpLinkAttribute : Utils.Common.Attributes.HelpLinkAttribute
	{
		public HelpLinkAttribute(string url) : base(url)
		{
		}

		public HelpLinkAttribute(string url, string text) : base(url, text)
		{
		}
	}
}
