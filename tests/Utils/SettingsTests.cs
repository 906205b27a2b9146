/*
 * Checks settings kept as files. A SettingsGroup maps to a folder, each saved name to a file in
 * it, and each subgroup to a subfolder, written through its storage and serializer. AppSettings
 * loads BaseSettings objects by their SettingsGroup path and Id and writes changed ones back into
 * that group. Each test uses its own Guid-named temp folder.
 */
using System;
using System.IO;
using System.Linq;
using Utils.Common.Serialization;
using Utils.Common.Settings;
using Utils.Common.Settings.Exceptions;
using Xunit;

namespace Tests.Utils
{
	/// <summary>
	/// Settings files through SettingsGroup/FileSettingsStorage and AppSettings.
	/// </summary>
	public class SettingsTests
	{
		public class Window
		{
			public string Title { get; set; }
			public int Width { get; set; }
		}

		public class ChartSettings : BaseSettings
		{
			/// <summary>
			/// This value is returned when nothing has been saved yet.
			/// </summary>
			private int _depth = 10;

			/// <summary>
			/// The path becomes nested folders charts and main, holding the file chart.xml.
			/// </summary>
			public override string SettingsGroup => "charts/main";
			public override string Id => "chart";

			public int Depth
			{
				get => _depth;
				// The test expects the change raised here to be saved by AppSettings.
				set { _depth = value; OnPropertyChanged(nameof(Depth)); }
			}
		}

		private static string NewDir() => Path.Combine(Path.GetTempPath(), "utils-settings-" + Guid.NewGuid().ToString("N"));

		[Fact]
		public void GroupSavesLoadsAndDeletes()
		{
			var dir = NewDir();
			var group = new SettingsGroup(dir);

			group.Save("main", new Window { Title = "Main", Width = 800 });
			group.GetSubGroup("layouts").Save("left", new Window { Title = "Left" });

			// The default serializer writes one .xml file per name.
			Assert.True(File.Exists(Path.Combine(dir, "main.xml")));
			// Only this group's own entries are listed, not those of its subgroups.
			Assert.Equal(new[] { "main" }, group.GetNames());
			Assert.Equal(800, group.Load<Window>("main").Width);
			Assert.Equal("Left", new SettingsGroup(dir).GetSubGroup("layouts").Load<Window>("left").Title);

			group.Delete("main");
			// After Delete, Load gives a new default object rather than null.
			Assert.Null(group.Load<Window>("main").Title);
		}

		[Fact]
		public void AppSettingsSavesChangedSettingsIntoItsGroup()
		{
			var dir = NewDir();
			var app = new AppSettings(new SettingsGroup(dir));

			var chart = app.Load<ChartSettings>();
			Assert.Equal(10, chart.Depth);

			chart.Depth = 25;
			// Dispose saves the pending changes at once instead of after 10 seconds.
			app.Dispose();

			Assert.True(File.Exists(Path.Combine(dir, "charts", "main", "chart.xml")));
			Assert.Equal(25, new AppSettings(new SettingsGroup(dir)).Load<ChartSettings>().Depth);
		}

		[Fact]
		public void ErrorHandlerDecidesWhetherABadValueIsSkipped()
		{
			var group = new SettingsGroup(NewDir(), new NewtonsoftJsonSerializer { IncludeTypeName = false });
			// Raw JSON in which Width holds text that can't become an int.
			group.Storage.Save("bad", System.Text.Encoding.UTF8.GetBytes("{\"Title\":\"T\",\"Width\":\"wide\"}"));

			Exception seen = null;
			// The handler marks the error handled, so loading goes on and keeps the Title.
			var loaded = group.Load<Window>("bad", e => { seen = e.Error; e.Handled = true; });
			Assert.Equal("T", loaded.Title);
			Assert.NotNull(seen);

			// A handler that leaves Handled unset makes the load throw.
			Assert.Throws<SettingsDeserializationException>(() => group.Load<Window>("bad", e => { }));
		}
	}
}
