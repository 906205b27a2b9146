using Utils.Common.Logging;
using Utils.Xaml.Logging;
using Xunit;

namespace Tests.View
{
	/// <summary>
	/// The logger settings dialog edits the levels of a logger tree; they reach the sources
	/// only when the caller applies them after OK.
	/// </summary>
	public class LoggerSettingsTests
	{
		[Fact]
		public void EditedLevelsReachTheSourcesOnlyOnApply()
		{
			var root = new BaseLoggerSource { LoggerName = "Terminal", LoggingLevel = LoggingLevel.Info };
			var child = new BaseLoggerSource { LoggerName = "Connector", ParentLoggerSource = root };

			var model = new LoggerSettingsViewModel(root);
			var childItem = Assert.Single(model.Items[0].Children);
			Assert.Equal("Connector", childItem.LoggerName);

			childItem.LoggingLevel = LoggingLevel.Debug;
			Assert.Equal(LoggingLevel.Inherit, child.LoggingLevel);

			model.Apply();
			Assert.Equal(LoggingLevel.Debug, child.LoggingLevel);
			Assert.Equal(LoggingLevel.Info, root.LoggingLevel);
		}
	}
}
