/*
 * Configures a file-picker editor for a property: open or save mode, multiselect, filter, and a
 * starting folder given as a path string or as a special folder.
 */
namespace BRARIVIA.Attributes.Editors
{
	using System;

	[AttributeUsage(AttributeTargets.Property)]
	public class SelectFileEditorAttribute : Attribute
	{
		private readonly Environment.SpecialFolder? initialSpecialFolder;

		public SelectFileEditorAttribute()
		{
			// Starts with the FilterDefaults.AllFiles filter and with typed text allowed; the
			// SpecialFolder constructor chains here to keep both.
			this.Filter = FilterDefaults.AllFiles();
			this.IsTextEditable = true;
		}

		public SelectFileEditorAttribute(Environment.SpecialFolder initialSpecialFolder)
			: this()
		{
			this.initialSpecialFolder = initialSpecialFolder;
		}

		public bool IsTextEditable { get; set; }

		public SelectFileTypes SelectFileType { get; set; }

		public bool Multiselect { get; set; }

		public string InitialFolder { get; set; }

		public Environment.SpecialFolder? InitialSpecialFolder
		{
			get { return this.initialSpecialFolder; }
		}

		public string Filter { get; set; }
	}
}
