/*
 * Checks the Logger and its sources through one static logger shared by the whole class. That
 * logger writes to a Guid-named temp folder and passes every item to an in-memory listener. The
 * listener gathers items from all tests, so each test filters by its own source name through
 * ItemsOf and uses names that no other test uses. FakeLoggerSource instances hang off the logger
 * or off another source, which forms the tree whose levels the last test edits.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Utils.Common.Logging;
using Xunit;

namespace Tests.Utils
{
	/// <summary>
	/// Per-source loggers named from the source tree, file output, listeners, level changes.
	/// </summary>
	public class LoggingTests
	{
		private sealed class Listener : ILoggerListener
		{
			/// <summary>
			/// Items are kept in arrival order, and ItemsOf filters them by source.
			/// </summary>
			public readonly ConcurrentQueue<LoggerItem> Items = new ConcurrentQueue<LoggerItem>();

			public void Add(LoggerItem item) => Items.Enqueue(item);
		}

		private static readonly string _dir = Path.Combine(Path.GetTempPath(), "utils-log-" + Guid.NewGuid().ToString("N"));
		private static readonly Listener _listener = new Listener();
		/// <summary>
		/// Static initializers run in textual order, so _dir and _listener are already set when
		/// CreateLogger runs.
		/// </summary>
		private static readonly Logger _logger = CreateLogger();

		private static Logger CreateLogger()
		{
			var logger = new Logger(_dir, "tests");
			logger.AddListener(_listener);
			return logger;
		}

		private static LoggerItem[] ItemsOf(string source) => _listener.Items.Where(i => i.Source == source).ToArray();

		[Fact]
		public void SourceLogsToListenerAndFileAtItsLevel()
		{
			var source = new FakeLoggerSource(_logger, "Logging.Source");

			source.LogInfo("order {0} sent", 42);
			// Debug is below the Info level this source logs at, so this message is dropped.
			source.LogDebug("hidden at Info");
			// The logged message is the text followed by a fixed label and the exception's
			// message.
			source.LogError("failed", new InvalidOperationException("boom"));

			var items = ItemsOf("Logging.Source");
			Assert.Equal(new[] { "order 42 sent", "failed Ошибка: boom" }, items.Select(i => i.Message));
			Assert.Equal(new[] { LoggingLevel.Info, LoggingLevel.Error }, items.Select(i => i.LogLevel).ToArray());

			// The logger writes a single file matching tests_*.log in its folder.
			var file = Directory.GetFiles(_dir, "tests_*.log").Single();
			// ReadWrite sharing lets the file be read while the logger may still hold it open for
			// writing.
			using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(stream))
				Assert.Contains("[INFO] order 42 sent (", reader.ReadToEnd());
		}

		[Fact]
		public void SystemReportIsBracketedAndAFailedProbeIsLogged()
		{
			// LogSystemInfo is Windows-only (WMI, screens); under Mono the failing probe is logged and the
			// report still closes.
			var before = ItemsOf(_logger.LoggerName).Length;
			_logger.LogSystemInfo();
			var report = ItemsOf(_logger.LoggerName).Skip(before).ToArray();

			Assert.True(report.Length >= 3);
			// The report opens and closes with the same message.
			Assert.Equal(report.First().Message, report.Last().Message);
			Assert.Contains(report, i => i.LogLevel == LoggingLevel.Error);
		}

		[Fact]
		public void LogsOlderThanTheStoreDaysAreRemoved()
		{
			var dir = Path.Combine(Path.GetTempPath(), "utils-oldlogs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			var old = Path.Combine(dir, "old.log");
			var recent = Path.Combine(dir, "recent.log");
			File.WriteAllText(old, "old");
			File.WriteAllText(recent, "recent");
			// The file is set 30 days back, past the 7 store days given below, while the recent
			// file stays new.
			File.SetLastWriteTime(old, DateTime.Now.AddDays(-30));

			// The third argument is the store days; the cleanup happens in the constructor, so the
			// instance is not kept.
			new Logger(dir, "app", 7);

			Assert.False(File.Exists(old));
			Assert.True(File.Exists(recent));
		}

		[Fact]
		public void LevelChangedThroughSettingsAfterLoggingApplies()
		{
			var parent = new FakeLoggerSource(_logger, "Logging.Parent");
			var child = new FakeLoggerSource(parent, "Logging.Child");

			// Both Debug messages are dropped at this point.
			parent.LogDebug("before");
			child.LogDebug("before");

			var settings = _logger.GetSettings();
			// The settings list the logger's child sources, and the parent is found by its
			// LoggerId.
			var parentSettings = settings.ChildLoggerSources.Single(s => s.LoggerId == parent.LoggerId);
			parentSettings.LoggingLevel = LoggingLevel.Debug;
			_logger.SetSettings(settings);

			parent.LogDebug("after");
			child.LogDebug("after");

			Assert.Equal(new[] { "after" }, ItemsOf("Logging.Parent").Select(i => i.Message));
			// The child inherits its level from the parent.
			Assert.Equal(new[] { "after" }, ItemsOf("Logging.Child").Select(i => i.Message));

			// A level set on the child itself overrides the inherited one, and Off drops even
			// errors.
			child.LoggingLevel = LoggingLevel.Off;
			child.LogError("muted");
			Assert.Equal(new[] { "after" }, ItemsOf("Logging.Child").Select(i => i.Message));
		}
	}
}
