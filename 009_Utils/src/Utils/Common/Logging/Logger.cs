/*
 * Configures log4net in one of three ways, chosen by the public constructor: from the application
 * config with a log folder and removal of old files, from a watched XML file, or in code as a
 * rolling file appender on the root logger. Every constructor chains to the private one, which
 * names this root source, sets the Info level and hooks unhandled AppDomain exceptions and
 * unobserved task exceptions so they get logged. As the root of the source tree, it exports the
 * tree's settings with GetSettings and applies them again with SetSettings, which walks the
 * children by id. AddListener attaches SimpleAppender, which turns each log4net event into a
 * LoggerItem for an ILoggerListener.
 */
namespace Utils.Common.Logging;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HierarchyLogger = log4net.Repository.Hierarchy.Logger;


/// <summary>
/// Конфигурация логгера
/// </summary>
public class Logger : BaseLoggerSource
{
    /// <summary>
    /// Records which constructor configured log4net; exposed read-only through ConfigurationType.
    /// </summary>
    private readonly LoggerConfigurationTypes _type;

    /// <summary>
    /// Конфигурация логгера
    /// </summary>
    /// <param name="path">Путь к папке для хранения логов</param>
    /// <param name="storeDays">Хранить логи в течении ... дней</param>
    public Logger(string path = "log", int storeDays = 7)
        : this(LoggerConfigurationTypes.AppConfig)
    {
        if ((path == null))
        {
            throw new ArgumentNullException(nameof(path));
        }

        // The folder is created and the LogPath global property is set before
        // XmlConfigurator.Configure runs.
        SetLoggerPath(path);
        // Deletes files in that folder that are older than storeDays; a storeDays of 0 turns this
        // cleanup off.
        RemoveOldLogs(path, storeDays);

        XmlConfigurator.Configure();
    }

    /// <summary>
    /// Конфигурация логгера
    /// </summary>
    /// <param name="xmlConfigurationFile">Файл конфигурации</param>
    public Logger(FileInfo xmlConfigurationFile)
        : this(LoggerConfigurationTypes.XmlConfig)
    {
        if ((xmlConfigurationFile == null))
        {
            throw new ArgumentNullException(nameof(xmlConfigurationFile));
        }

        // ConfigureAndWatch reloads the configuration whenever the file changes.
        XmlConfigurator.ConfigureAndWatch(xmlConfigurationFile);
    }

    /// <summary>
    /// Конфигурация логгера
    /// </summary>
    /// <param name="path">Путь к логам</param>
    /// <param name="fileName">Имя файла</param>
    /// <param name="storeDays">Хранить логи в течении ... дней</param>
    public Logger(string path, string fileName, int storeDays = 7)
        : this(LoggerConfigurationTypes.FileAppender)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));

        if (fileName == null)
            throw new ArgumentNullException(nameof(fileName));

        // Old files are removed before the new appender opens today's file.
        RemoveOldLogs(path, storeDays);

        var hierarchy = (Hierarchy)LogManager.GetRepository();

        var patternLayout = new PatternLayout
        {
            ConversionPattern = "[%date][%level] %message (%logger)%newline"
        };
        patternLayout.ActivateOptions();

        // For fileName "App" the file name is "app_", then today's date as yyyyMMdd, then ".log".
        // Rolling Once with AppendToFile false moves the existing file aside at each start and
        // keeps at most five backups. PreserveLogFileNameExtension keeps ".log" at the end of the
        // backup names.
        var roller = new RollingFileAppender
        {
            File = Path.Combine(path, $"{fileName.ToLowerInvariant()}_{DateTime.Today:yyyyMMdd}.log"),
            AppendToFile = false,
            RollingStyle = RollingFileAppender.RollingMode.Once,
            MaxSizeRollBackups = 5,
            PreserveLogFileNameExtension = true,
            Layout = patternLayout
        };

        // ActivateOptions has to run after the properties are set and before the appender is
        // attached.
        roller.ActivateOptions();
        hierarchy.Root.AddAppender(roller);

        hierarchy.Root.Level = Level.Info;
        // Marking the repository as configured lets log4net write events even though no
        // configuration file was loaded.
        hierarchy.Configured = true;
    }

    /// <summary>
    /// Shared by every public constructor and run before their bodies, so the exception hooks are
    /// already in place even when a later argument check throws.
    /// </summary>
    private Logger(LoggerConfigurationTypes type)
    {
        _type = type;

        LoggerName = "Все источники";
        LoggingLevel = LoggingLevel.Info;

        AppDomain.CurrentDomain.UnhandledException += ApplicationUnhandledException;
        TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

    }

    /// <summary>
    /// Тип конфигурации логгера
    /// </summary>
    public LoggerConfigurationTypes ConfigurationType => _type;

    /// <summary>
    /// Добавить слушатель источника
    /// </summary>
    /// <param name="listener">Слушатель источника</param>
    public void AddListener(ILoggerListener listener)
    {
        if (listener == null)
            throw new ArgumentNullException(nameof(listener));

        ((Hierarchy)LogManager.GetRepository()).Root.AddAppender(new SimpleAppender(listener));
    }

    /// <summary>
    /// Простой аппендер
    /// </summary>
    /// <remarks>
    /// Для <see cref="Logger">Конфигурации</see>
    /// </remarks>
    public class SimpleAppender : AppenderSkeleton
    {
        private readonly ILoggerListener _listener;

        /// <summary>
        /// Создать экземпляр аппендера
        /// </summary>
        /// <param name="listener">Слушатель источника</param>
        public SimpleAppender(ILoggerListener listener)
        {
            if (listener == null)
                throw new ArgumentNullException(nameof(listener));

            _listener = listener;
        }

        /// <summary>
        /// Добавить сообщение в слушатель
        /// </summary>
        /// <param name="loggingEvent">Входящее событие</param>
        protected override void Append(LoggingEvent loggingEvent)
        {
            var text = loggingEvent.RenderedMessage;

            var loggerName = loggingEvent.LoggerName;
            // When the ninth character is a dot, the first nine characters are dropped;
            // "Abcdefgh.Module" is shown as "Module".
            if (loggerName.Length > 9 && loggerName[8] == '.')
                loggerName = loggerName.Substring(9);

            // Only the exception's message is appended, not its stack trace.
            if (loggingEvent.ExceptionObject != null)
            {
                text += " Ошибка: " + loggingEvent.ExceptionObject.Message;
            }

            var item = new LoggerItem(loggingEvent.TimeStamp, ConvertLogLevel(loggingEvent.Level), text, loggerName);

            _listener.Add(item);
        }

        private static LoggingLevel ConvertLogLevel(Level level)
        {
            if (level == Level.Debug)
                return LoggingLevel.Debug;

            if (level == Level.Info)
                return LoggingLevel.Info;

            if (level == Level.Warn)
                return LoggingLevel.Warning;

            if (level == Level.Error)
                return LoggingLevel.Error;

            // Any level other than the four mapped above, such as Fatal, comes out as Inherit.
            return LoggingLevel.Inherit;
        }
    }

    /// <summary>
    /// Получить настройки источников
    /// </summary>
    /// <returns>Настройки источников</returns>
    public LoggerSourceSettings GetSettings()
    {
        // Takes a snapshot of the whole tree starting at this root, with IsChanged set to false on
        // every entry.
        return CreateSettings(this);
    }

    /// <summary>
    /// Задать настройки
    /// </summary>
    /// <param name="settings">Настройки</param>
    public void SetSettings(LoggerSourceSettings settings)
    {
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));

        ((ISettingsSource<LoggerSourceSettings>)this).SetSourceSettings(settings);
    }

    /// <summary>
    /// A recursive, depth-first copy; each source's children are read through its Cache view.
    /// </summary>
    private static LoggerSourceSettings CreateSettings(ILoggerSource source)
    {
        var childSettings = new List<LoggerSourceSettings>();
        var settings = new LoggerSourceSettings
        {
            ChildLoggerSources = childSettings,
            LoggerId = source.LoggerId,
            LoggerName = source.LoggerName,
            LoggingLevel = source.LoggingLevel,
            IsChanged = false,
        };

        if (source.ChildLoggerSources != null)
            foreach (var child in source.ChildLoggerSources.Cache)
                childSettings.Add(CreateSettings(child));

        return settings;
    }

    /// <summary>
    /// Задать настройки для конкретного источника
    /// </summary>
    /// <param name="source">Источник</param>
    /// <param name="item">Настройки</param>
    public static void SetSettings(ILoggerSource source, LoggerSourceSettings item)
    {
        // Only entries flagged IsChanged overwrite the level; names and ids are never applied.
        if (item.IsChanged)
        {
            source.LoggingLevel = item.LoggingLevel;
        }

        // Children are matched by LoggerId, and entries with no live source are skipped. A source
        // that implements the settings interface takes its own entry, which for BaseLoggerSource
        // leads back here; any other source is handled by recursing directly.
        foreach (var child in item.ChildLoggerSources)
        {
            var childLogger = source.ChildLoggerSources.Cache.FirstOrDefault(i => i.LoggerId == child.LoggerId);
            if (childLogger is ISettingsSource<LoggerSourceSettings> settings)
                settings.SetSourceSettings(child);
            else
            {
                if (childLogger != null)
                    SetSettings(childLogger, child);
            }
        }
    }

    /// <summary>
    /// Установить настройки
    /// </summary>
    /// <param name="name">Название источника</param>
    /// <param name="level">Уровень важность сообщения</param>
    public void SetLogLevel(string name, string level)
    {
        // Only debug, info and warn are accepted, without regard to case. Anything else, including
        // "error", logs a warning and changes nothing.
        switch (level.ToLowerInvariant())
        {
            case "debug":
                SetLogLevel(name, Level.Debug);
                break;
            case "info":
                SetLogLevel(name, Level.Info);
                break;
            case "warn":
                SetLogLevel(name, Level.Warn);
                break;
            default:
                this.LogWarn("Ошибка конфигурации: не найден уровень ошибки {0} для {1}", level, name );
                break;
        }
    }

    /// <summary>
    /// Установить отладочный уровень сообщений для названия
    /// </summary>
    /// <param name="name">Название источника</param>
    public static void SetDebugLogLevel(string name)
    {
        SetLogLevel(name, Level.Debug);
    }

    private static void SetLogLevel(string name, Level level)
    {
        var hierarchy = (Hierarchy) LogManager.GetRepository();
        // log4net's GetLogger returns the named logger and creates it if it does not exist yet.
        var logger = hierarchy.GetLogger(name) as HierarchyLogger;
        if (logger != null)
            logger.Level = level;
    }

    private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
    {
        this.LogError("(Необработанная ошибка TPP)", (Exception)unobservedTaskExceptionEventArgs.Exception);
        // SetObserved stops the runtime from treating the exception as unobserved once it has been
        // logged.
        unobservedTaskExceptionEventArgs.SetObserved();
    }

    private void ApplicationUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
    {
        // The exception is only logged here; whether the process then ends is decided by the
        // runtime.
        this.LogError("(Необработанная ошибка AD)", (Exception)unhandledExceptionEventArgs.ExceptionObject);
    }

    private static void SetLoggerPath(string path)
    {
        if (!path.IsNullOrWhiteSpace())
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // Trailing backslashes are trimmed so the stored path has no separator at the end; a
            // blank path falls back to "log".
            log4net.GlobalContext.Properties["LogPath"] = path.TrimEnd('\\');
        }
        else
        {
            log4net.GlobalContext.Properties["LogPath"] = "log";
        }
    }

    private static void RemoveOldLogs(string path, int storeDays)
    {
        // Cleanup is skipped for a blank path, a storeDays of 0 or a folder that does not exist.
        if (path.IsNullOrWhiteSpace() || storeDays == 0 || !Directory.Exists(path))
        {
            return;
        }

        // With storeDays 7 the cutoff is midnight seven days ago; files last written at or before
        // that moment are deleted.
        var date = DateTime.Today.AddDays(-storeDays);

        // Each file is aged by its own last-write time.
        foreach (var file in Directory.GetFiles(path).Select(item => new FileInfo(item)).Where(info => info.LastWriteTime <= date))
        {
            // An exception from Delete, such as one for a locked file, propagates out of the
            // calling constructor.
            file.Delete();
        }
    }
}
