using System;

namespace Utils.Common.Attributes
{
	/// <summary>
	/// Help page of a type, with an optional display text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class HelpLinkAttribute : Attribute
	{
		public HelpLinkAttribute(string url)
		{
			Url = url;
		}

		public HelpLinkAttribute(string url, string text)
		{
			Url = url;
			Text = text;
		}

		public string Url { get; }

		public string Text { get; }
	}
}
