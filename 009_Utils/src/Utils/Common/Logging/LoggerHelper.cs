/*
 * Extension methods that send log calls from any object to a log4net logger cached per source
 * object, and that write hardware and display details to the log. For an ILoggerSource, the
 * logger's name is built from the hash code and LoggerName. Its level comes from GetLoggingLevel,
 * which falls back through the parent sources when the source's own level is zero. The first
 * logger built for a source subscribes one handler to LoggerSettingsChanged. That handler rebuilds
 * the source's logger and, recursively, those of children without their own level. LogSystemInfo
 * runs the WMI and screen queries in a fixed order between two banner lines.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Utils.Common.Resources;
using log4net;
using log4net.Core;

namespace Utils.Common.Logging
{
	/// <summary>
	/// Представляет методы-расширения для функционирования компонетов системы в части логирования.
	/// </summary>
	public static class LoggerHelper
	{
		/// <summary>
		/// Shared by the ILoggerSource and plain-object paths and keyed by the source's own
		/// equality; it holds sources strongly until DisposeLogger removes them.
		/// </summary>
		private static readonly ConcurrentDictionary<object, ILog> _loggers = new ConcurrentDictionary<object, ILog>();

		/// <summary>
		/// The LoggerSettingsChanged handler of each source that has a logger.
		/// </summary>
		private static readonly ConditionalWeakTable<Common.Logging.ILoggerSource, Action> _settingsHandlers = new ConditionalWeakTable<Common.Logging.ILoggerSource, Action>();

		public static void LogSystemInfo(this Common.Logging.Logger logger)
		{
			// An exception in any step skips the steps after it and is logged, and the closing
			// banner in finally is still written.
			try
			{
				logger.LogInfo(Strings.SystemInformationBanner);

				var assemblyName = System.Reflection.Assembly.GetEntryAssembly().GetName();
				logger.LogInfo(Strings.applicationversion_ + assemblyName.Version);

				logger.LogCPUPerfomance();
				logger.LogMemoryPerfomance();
				logger.LogDiskInformation();
				logger.LogNetworkInformation();
				logger.LogGraphicInformation();
				logger.LogDisplayInfo();
			}
			catch (Exception error)
			{
				logger.LogError(Strings.SystemInformationLoggingErrorOccurred, error);
			}
			finally
			{
				logger.LogInfo(Strings.SystemInformationBanner);
			}
		}

		/// <summary>
		/// Writes one block per processor object the query returns, reading each property by name.
		/// </summary>
		private static void LogCPUPerfomance(this Common.Logging.Logger logger)
		{
			var searcher = new ManagementObjectSearcher(Strings.WmiScope, Strings.SelectProcessors);
			foreach (ManagementObject mo in searcher.Get())
			{
				logger.LogInfo(Strings.CpuInformation);

				logger.LogInfo(string.Format(Strings.CaptionFormat, mo[Strings.Win32_Processor_Caption]));
				logger.LogInfo(string.Format(Strings.NameFormat, mo[Strings.Win32_Processor_Name]));
				logger.LogInfo(string.Format(Strings.DescriptionFormat, mo[Strings.Win32_Processor_Description]));
				logger.LogInfo(string.Format(Strings.ProcessorIdFormat, mo[Strings.Win32_Processor_ProcessorId]));
				logger.LogInfo(string.Format(Strings.ProcessorTypeFormat, mo[Strings.Win32_Processor_ProcessorType]));
				logger.LogInfo(string.Format(Strings.StatusFormat, mo[Strings.Win32_Processor_Status]));
				logger.LogInfo(string.Format(Strings.UniqueIdFormat, mo[Strings.Win32_Processor_UniqueId]));
				logger.LogInfo(string.Format(Strings.DeviceIdFormat, mo[Strings.DeviceId]));
				logger.LogInfo(string.Format(Strings.ManufacturerFormat, mo[Strings.Win32_Processor_Manufacturer]));
				logger.LogInfo(string.Format(Strings.OtherFamilyDescriptionFormat, mo[Strings.Win32_Processor_OtherFamily]));
				logger.LogInfo(string.Format(Strings.FamilyFormat, mo[Strings.Win32_Processor_Family]));
				logger.LogInfo(string.Format(Strings.LoadPercentageFormat, mo[Strings.Win32_Processor_LoadPercentage]));
				logger.LogInfo(string.Format(Strings.CurrentClockSpeedFormat, mo[Strings.Win32_Processor_CurrentClockSpeed]));
				logger.LogInfo(string.Format(Strings.MaxClockSpeedFormat, mo[Strings.Win32_Processor_MaxClockSpeed]));
				logger.LogInfo(string.Format(Strings.ExtClockFormat, mo[Strings.Win32_Processor_ExtClock]));
				logger.LogInfo(string.Format(Strings.L2CacheSizeFormat, mo[Strings.Win32_Processor_L2CacheSize]));
			}
		}

		private static void LogMemoryPerfomance(this Common.Logging.Logger logger)
		{
			var searcher = new ManagementObjectSearcher(Strings.WmiScope, Strings.SelectPhysicalMemory);
			foreach (ManagementObject mo in searcher.Get())
			{
				logger.LogInfo(Strings.RamInformation);
				// Only memory objects that actually expose a property of this name (compared
				// case-insensitively) log it, because reading a missing property through the
				// indexer fails.
				if (mo.Properties.Cast<PropertyData>().Any(p => string.Equals(p.Name, Strings.Win32_Processor_ProcessorType, StringComparison.OrdinalIgnoreCase)))
					logger.LogInfo(string.Format(Strings.ProcessorTypeFormat, mo[Strings.Win32_Processor_ProcessorType]));
				logger.LogInfo(string.Format(Strings.DeviceLocatorFormat, mo[Strings.Win32_PhysicalMemory_DeviceLocator]));
				logger.LogInfo(string.Format(Strings.MemoryTypeFormat, mo[Strings.Win32_PhysicalMemory_MemoryType]));
			}
		}

		private static void LogDiskInformation(this Common.Logging.Logger logger)
		{
			var searcher = new ManagementObjectSearcher(Strings.WmiScope, Strings.SelectDiskDrives);
			logger.LogInfo(Strings.DiskInformation);

			foreach (ManagementObject mo in searcher.Get())
				logger.LogInfo(Strings.DiskLineFormat, mo[Strings.DriveLetter], Math.Round(Convert.ToDouble(mo[Strings.DiskSize]) / 1024 / 1024 / 1024, 2), mo[Strings.DiskModel]);
		}

		private static void LogNetworkInformation(this Common.Logging.Logger logger)
		{
			var searcher = new ManagementObjectSearcher(Strings.WmiScope, Strings.SelectPhysicalNetworkAdapters);
			foreach (ManagementObject mo in searcher.Get())
			{
				logger.LogInfo(Strings.NetworkAdapterInformation);
				logger.LogInfo(string.Format(Strings.NetConnectionIdFormat, mo[Strings.NetConnectionID]));
				logger.LogInfo(string.Format(Strings.NameFormat, mo[Strings.Win32_Processor_Name]));
				logger.LogInfo(string.Format(Strings.AdapterTypeFormat, mo[Strings.NetworkAdapter_AdapterType]));
				logger.LogInfo(string.Format(Strings.MacAddressFormat, mo[Strings.NetworkAdapter_MACAddress]));
			}
		}

		private static void LogGraphicInformation(this Common.Logging.Logger logger)
		{
			var searcher = new ManagementObjectSearcher(Strings.WmiScope, Strings.SelectVideoControllers);
			logger.LogInfo(Strings.GraphicsInformation);
			foreach (ManagementObject mo in searcher.Get())
				logger.LogInfo(Strings.GraphicsLineFormat, mo[Strings.DriverVersion], mo[Strings.AdapterCompatibility], mo[Strings.BitsPerPixel], mo[Strings.VideoModeDescription], mo[Strings.DeviceId], Math.Round(Convert.ToDouble(mo[Strings.MemorySize]) / 1024 / 1024 / 1024, 2));
		}

		private static void LogDisplayInfo(this Common.Logging.Logger logger)
		{
			// Labels are right-aligned to this width so that the values line up in one column.
			var padCount = 24;
			logger.LogInfo(Strings.DisplayInformation);

			using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				logger.LogInfo(Strings.DpiX.LabelFormat(padCount), graphics.DpiX);
				logger.LogInfo(Strings.DpiY.LabelFormat(padCount), graphics.DpiY);
				logger.LogInfo(Strings.VisibleClipBounds.LabelFormat(padCount), graphics.VisibleClipBounds);
			}

			var index = 0;
			// Screens are numbered from 1 because of the pre-increment.
			foreach (var screen in Screen.AllScreens)
			{
				logger.LogInfo(string.Format(Strings.ScreenFormat, ++index));
				logger.LogInfo(Strings.Primary.LabelFormat(padCount), screen.Primary);
				logger.LogInfo(Strings.DeviceName.LabelFormat(padCount), screen.DeviceName);
				logger.LogInfo(Strings.WorkingArea.LabelFormat(padCount), screen.WorkingArea);
				logger.LogInfo(Strings.Bounds.LabelFormat(padCount), screen.Bounds);
			}
		}

		public static string LabelFormat(this string label, int padCount = 24)
		{
			// For example, "Primary".LabelFormat(24) gives 17 spaces, then "Primary", then
			// Strings.Space_0; a label longer than padCount is left unchanged.
			return label.PadLeft(padCount) + Strings.Space_0;
		}

		public static void LogDebug(this Common.Logging.ILoggerSource sender, string format, params object[] args)
		{
			// Checked before the logger is fetched, so a null format fails without adding a cache
			// entry; the compile-time type of sender picks the ILoggerSource or the object
			// overload.
			if (format == null)
				throw new ArgumentNullException(Strings.format);

			sender.Log().DebugFormat(format, args);
		}

		public static void LogDebug(this object sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException(Strings.format);

			sender.Log().DebugFormat(format, args);
		}

		public static void LogInfo(this Common.Logging.ILoggerSource sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException(Strings.format);

			sender.Log().InfoFormat(format, args);
		}

		public static void LogInfo(this object sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException(Strings.format);

			sender.Log().InfoFormat(format, args);
		}

		public static void LogWarn(this Common.Logging.ILoggerSource sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException(Strings.format);

			sender.Log().WarnFormat(format, args);
		}

		public static void LogWarn(this object sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException(Strings.format);

			sender.Log().WarnFormat(format, args);
		}

		public static void LogError(this Common.Logging.ILoggerSource sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException(Strings.format);

			sender.Log().ErrorFormat(format, args);
		}

		public static void LogError(this object sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException(Strings.format);

			sender.Log().ErrorFormat(format, args);
		}

		public static void LogError(this Common.Logging.ILoggerSource sender, string message, Exception excp)
		{
			if (message == null)
				throw new ArgumentNullException(Strings.message);

			sender.Log().Error(message, excp);
		}

		public static void LogError(this object sender, string message, Exception excp)
		{
			if (message == null)
				throw new ArgumentNullException(Strings.message);

			sender.Log().Error(message, excp);
		}

		public static void DisposeLogger(this Common.Logging.ILoggerSource sender)
		{
			if (sender == null)
				throw new ArgumentNullException(Strings.sender);

			// Detaches the source from its parent, then drops its cached entry; a later log call
			// builds a fresh logger.
			sender.ParentLoggerSource = null;
			sender.RemoveLogger();
		}

		public static void DisposeLogger(this object sender)
		{
			if (sender == null)
				throw new ArgumentNullException(Strings.sender);

			// Only the cache entry goes; the next log call through this object creates a new one.
			sender.RemoveLogger();
		}

		public static IEnumerable<object> GetSources()
		{
			// A copied array, so callers can enumerate it while other threads add or remove
			// loggers.
			return _loggers.Keys.ToArray();
		}

		public static LoggingLevel GetLoggingLevel(this Common.Logging.ILoggerSource sender)
		{
			if (sender == null)
				throw new ArgumentNullException(Strings.sender);

			// Zero means no level of its own: a child at 0 under a parent at Warning gets Warning,
			// and one with no parent gets Info.
			if (sender.LoggingLevel != 0)
				return sender.LoggingLevel;

			if (sender.ParentLoggerSource != null)
				return sender.ParentLoggerSource.GetLoggingLevel();

			return LoggingLevel.Info;
		}

		private static ILog Log(this Common.Logging.ILoggerSource source)
		{
			if (source == null)
				throw new ArgumentNullException(Strings.SourceParameterName);

			// The factory itself stores the new logger in _loggers and starts watching settings;
			// GetOrAdd then finds that key present and returns the stored logger.
			return _loggers.GetOrAdd(source, _ => Log(source, false));
		}

		private static void UpdateChildLoggers(Common.Logging.ILoggerSource source)
		{
			// A child with its own non-zero level is skipped together with its whole subtree;
			// every other child gets a rebuilt logger and a cache entry, even if it had none
			// before.
			foreach (Common.Logging.ILoggerSource child in source.ChildLoggerSources.Cache)
			{
				if (child.LoggingLevel != 0)
					continue;

				Log(child, false);
				UpdateChildLoggers(child);
			}
		}

		private static LogImpl Log(Common.Logging.ILoggerSource source, bool noRemove)
		{
			// Every call in this code passes false, so the old entry is dropped first and the new
			// logger is stored and watched afterwards.
			if (!noRemove)
				source.RemoveLogger();

			// Because LoggerName is part of the name, a renamed source maps to a different log4net
			// logger; a repeated name returns the same log4net instance.
			var log = (LogImpl)LogManager.GetLogger(string.Format(Strings.LoggerNameFormat, source.GetHashCode(), source.LoggerName));
			// The level is resolved through the parents at build time, so a later parent change
			// reaches this logger only through a rebuild.
			log.Set(source.GetLoggingLevel());

			if (!noRemove)
			{
				_loggers[source] = log;
				WatchSettings(source);
			}

			return log;
		}

		/// <summary>
		/// Once per source: a change of its name or level recreates its logger and those of the
		/// children that inherit its level.
		/// </summary>
		private static void WatchSettings(Common.Logging.ILoggerSource source)
		{
			// The lock stops two threads from both passing the check, which would subscribe twice
			// or make Add throw on the duplicate key.
			lock (_settingsHandlers)
			{
				if (_settingsHandlers.TryGetValue(source, out _))
					return;

				Action handler = () =>
				{
					// Only a source that still has a cache entry is rebuilt, so a disposed source
					// is not registered again, while its children are refreshed either way.
					if (_loggers.ContainsKey(source))
						Log(source, false);

					UpdateChildLoggers(source);
				};

				_settingsHandlers.Add(source, handler);
				source.LoggerSettingsChanged += handler;
			}
		}

		private static ILog Log(this object source)
		{
			if (source == null)
				throw new ArgumentNullException(Strings.SourceParameterName);

			// Plain objects get a name from their hash code and runtime type and keep the level
			// from log4net configuration; nothing watches them for changes.
			return _loggers.GetOrAdd(source, obj => LogManager.GetLogger(Strings.LoggerNameFormat.Put(obj.GetHashCode(), obj.GetType())));
		}

		private static void Set(this ILoggerWrapper wrapper, LoggingLevel value)
		{
			// The cast reaches the hierarchy logger so its level can be set directly for this one
			// logger.
			var logger = (log4net.Repository.Hierarchy.Logger)wrapper.Logger;

			switch (value)
			{
				case LoggingLevel.Debug:
					logger.Level = Level.Debug;
					break;
				case LoggingLevel.Info:
					logger.Level = Level.Info;
					break;
				case LoggingLevel.Warning:
					logger.Level = Level.Warn;
					break;
				case LoggingLevel.Error:
					logger.Level = Level.Error;
					break;
				case LoggingLevel.Off:
					logger.Level = Level.Off;
					break;
				// Zero and any unlisted value both fall back to Info.
				default:
					logger.Level = Level.Info;
					break;
			}
		}

		private static void RemoveLogger(this object source)
		{
			ILog log;
			// Removing a source that has no entry does nothing.
			_loggers.TryRemove(source, out log);
		}
	}
}
