/*
 * Configures a folder-picker editor for a property. Typed text is allowed by default, and a
 * special folder to start in is optional.
 */
namespace BRARIVIA.Attributes.Editors
{
	using System;

	[AttributeUsage(AttributeTargets.Property)]
	public class SelectDirectoryEditorAttribute : Attribute
	{
		/// <summary>
		/// Stays null unless the SpecialFolder constructor is used.
		/// </summary>
		private readonly Environment.SpecialFolder? initialSpecialFolder;

		public SelectDirectoryEditorAttribute()
		{
			this.IsTextEditable = true;
		}

		public SelectDirectoryEditorAttribute(Environment.SpecialFolder initialSpecialFolder)
			: this()
		{
			this.initialSpecialFolder = initialSpecialFolder;
		}

		public bool IsTextEditable { get; set; }

		public bool ShowNewFolderButton { get; set; }

		public Environment.SpecialFolder? InitialSpecialFolder
		{
			get { return this.initialSpecialFolder; }
		}
	}
}
