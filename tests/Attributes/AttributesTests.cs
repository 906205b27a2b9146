/*
 * Checks that the attribute classes and their Extensions return what the attributes were given. It
 * covers a help link and its text, a logo path turned into a resource path in the declaring
 * assembly, and combo-box items sources built from a type, from fixed values, or from a type with
 * only a parameterless constructor. It also checks the file editor's default filter, and that a
 * combo-box source type is refused with ArgumentException when it is not enumerable or has no
 * usable constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARIVIA.Attributes;
using BRARIVIA.Attributes.Editors;
using Xunit;

namespace Tests.Attributes
{
	/// <summary>
	/// A1: editor and type metadata read through the attributes and Extensions.
	/// </summary>
	public class AttributesTests
	{
		[HelpLink("https://help.example/indicator", "Indicator help")]
		[Logo("Images/logo.png")]
		private sealed class Documented { }

		private sealed class Account
		{
			public string[] Portfolios { get; set; } = { "P1", "P2" };

			[ComboBoxEditor(typeof(PortfolioList), DisplayMember = "Name")]
			public string Portfolio { get; set; }

			[ComboBoxEditor("A", "B")]
			public string Mode { get; set; }

			// As on a font setting: the items source has only a parameterless constructor.
			[ComboBoxEditor(typeof(FixedList), IsTextEditable = true)]
			public string Font { get; set; }

			[SelectFileEditor(Environment.SpecialFolder.MyDocuments)]
			public string File { get; set; }
		}

		private sealed class PortfolioList : List<string>
		{
			/// <summary>
			/// The constructor takes the edited object, so GetItemsSource can build the list from
			/// the account's own Portfolios; the Portfolio assertion expects P1, P2 from it.
			/// </summary>
			public PortfolioList(Account account) : base(account.Portfolios) { }
		}

		private sealed class FixedList : List<string>
		{
			public FixedList() : base(new[] { "Arial", "Tahoma" }) { }
		}

		private static T Read<T>(string property) where T : Attribute =>
			typeof(Account).GetProperty(property).GetCustomAttributes(typeof(T), false).Cast<T>().Single();

		[Fact]
		public void MetadataIsReadFromTheAttributes()
		{
			Assert.Equal("https://help.example/indicator", typeof(Documented).GetHelpLink());
			Assert.Equal("Indicator help", typeof(Documented).GetHelpLinkText());
			Assert.Equal("/" + typeof(Documented).Assembly.GetName().Name + ";component/Images/logo.png", typeof(Documented).GetLogoUri().OriginalString);
			// Account carries no HelpLink attribute, so GetHelpLink gives null here.
			Assert.Null(typeof(Account).GetHelpLink());

			var account = new Account();
			Assert.Equal(new[] { "P1", "P2" }, Read<ComboBoxEditorAttribute>(nameof(Account.Portfolio)).GetItemsSource(account).Cast<string>());
			Assert.Equal(new[] { "A", "B" }, Read<ComboBoxEditorAttribute>(nameof(Account.Mode)).GetItemsSource(account).Cast<object>());
			Assert.Equal(new[] { "Arial", "Tahoma" }, Read<ComboBoxEditorAttribute>(nameof(Account.Font)).GetItemsSource(account).Cast<string>());

			var file = Read<SelectFileEditorAttribute>(nameof(Account.File));
			// The attribute was given only a start folder, so Filter keeps its default value.
			Assert.Equal("All files (*.*)|*.*", file.Filter);
		}

		[Fact]
		public void ComboBoxTypeSourceMustBeAnEnumerableWithAUsableConstructor()
		{
			// Account is not enumerable.
			Assert.Throws<ArgumentException>(() => new ComboBoxEditorAttribute(typeof(Account)));
			// MatchCollection is enumerable but has no public constructor.
			Assert.Throws<ArgumentException>(() => new ComboBoxEditorAttribute(typeof(System.Text.RegularExpressions.MatchCollection)));
		}
	}
}
