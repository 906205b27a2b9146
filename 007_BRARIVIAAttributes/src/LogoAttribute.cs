/*
 * Marks a class with a logo resource path, which Extensions.GetLogoUri resolves; a null path
 * throws at construction.
 */
namespace BRARIVIA.Attributes
{
	using System;

	[AttributeUsage(AttributeTargets.Class)]
	public class LogoAttribute : Attribute
	{
		private readonly string path;

		public LogoAttribute(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}
			this.path = path;
		}

		public string Path
		{
			get { return path; }
		}
	}
}
