/*
 * Reads the editor attributes of a settings class through reflection and prints what an editor
 * host would show. For the type it prints the help link and logo. For two combo-box editors it
 * prints their items, and for two file editors their dialog kind, filter and start folder. The
 * Account items come from the live settings instance, so they follow its Accounts array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARIVIA.Attributes;
using BRARIVIA.Attributes.Editors;

namespace AttributesExample
{
	/// <summary>
	/// A plug-in's settings class annotated for its editor, and what an editor host reads from it.
	/// </summary>
	[HelpLink("https://help.example/breakout", "Breakout strategy help")]
	[Logo("Images/breakout.png")]
	public sealed class BreakoutSettings
	{
		public string[] Accounts { get; set; } = { "Paper-1", "Paper-2", "Live-1" };

		// The choices come from this instance: the items source is built with it.
		[ComboBoxEditor(typeof(AccountList))]
		public string Account { get; set; }

		[ComboBoxEditor("Close", "High/Low")]
		public string Trigger { get; set; }

		[SelectFileEditor(Environment.SpecialFolder.MyDocuments)]
		public string Journal { get; set; }

		[SelectFileEditor(SelectFileType = SelectFileTypes.Save, Filter = "Candle files (*.txt)|*.txt")]
		public string Export { get; set; }
	}

	public sealed class AccountList : List<string>
	{
		/// <summary>
		/// With the default Accounts array this list holds Paper-1 and Paper-2; Live-1 is dropped
		/// because its prefix differs.
		/// </summary>
		public AccountList(BreakoutSettings settings) : base(settings.Accounts.Where(a => a.StartsWith("Paper"))) { }
	}

	public static class Program
	{
		/// <summary>
		/// Returns attribute T of the named property, or null when the property lacks it; a name
		/// matching no property makes GetProperty return null, which GetCustomAttribute rejects
		/// with an exception.
		/// </summary>
		private static T Editor<T>(string property) where T : Attribute =>
			(T)Attribute.GetCustomAttribute(typeof(BreakoutSettings).GetProperty(property), typeof(T));

		public static void Main()
		{
			var type = typeof(BreakoutSettings);
			Console.WriteLine($"help link    {type.GetHelpLink()} \"{type.GetHelpLinkText()}\"");
			Console.WriteLine($"logo         {type.GetLogoUri()}");

			var settings = new BreakoutSettings();
			foreach (var property in new[] { nameof(BreakoutSettings.Account), nameof(BreakoutSettings.Trigger) })
				Console.WriteLine($"combo box    {property}: {string.Join(", ", Editor<ComboBoxEditorAttribute>(property).GetItemsSource(settings).Cast<object>())}");

			foreach (var property in new[] { nameof(BreakoutSettings.Journal), nameof(BreakoutSettings.Export) })
			{
				var file = Editor<SelectFileEditorAttribute>(property);
				// InitialSpecialFolder is null when the attribute names no folder, as on Export,
				// and "(none)" is printed then.
				Console.WriteLine($"file editor  {property}: {file.SelectFileType}, filter \"{file.Filter}\", start in {file.InitialSpecialFolder?.ToString() ?? "(none)"}");
			}
		}
	}
}
