using Utils.Common.Logging;

namespace Utils.Xaml.Logging;

/// <summary>
/// Logging levels of a tree of logger sources, edited on copies: <see cref="Apply"/> writes them
/// back (the caller does so when the settings dialog returns true).
/// </summary>
public class LoggerSettingsViewModel
{
    public LoggerSettingsViewModel(params ILoggerSource[] sources)
    {
        Items = sources.Select(s => new LoggerSettingsItem(s)).ToList();
    }

    public IList<LoggerSettingsItem> Items { get; }

    public static IList<LoggingLevel> Levels { get; } = Enum.GetValues(typeof(LoggingLevel)).Cast<LoggingLevel>().ToList();

    public void Apply()
    {
        foreach (var item in Items)
            item.Apply();
    }
}

/// <summary>
/// One logger source and its children.
/// </summary>
public class LoggerSettingsItem
{
    public LoggerSettingsItem(ILoggerSource source)
    {
        Source = source;
        LoggingLevel = source.LoggingLevel;
        Children = source.ChildLoggerSources.Cache.Select(c => new LoggerSettingsItem(c)).ToList();
    }

    public ILoggerSource Source { get; }

    public string LoggerName => Source.LoggerName;

    public LoggingLevel LoggingLevel { get; set; }

    public IList<LoggerSettingsItem> Children { get; }

    public void Apply()
    {
        Source.LoggingLevel = LoggingLevel;
        foreach (var child in Children)
            child.Apply();
    }
}
