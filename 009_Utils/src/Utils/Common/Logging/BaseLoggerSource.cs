/*
 * Represents one node in a tree of log sources, holding an id, a name and a logging level, with
 * links to a parent and a synchronized list of children. Setting ParentLoggerSource moves the node
 * out of the old parent's child list and into the new one, so both sides of the link stay in step.
 * Changing the name or the level raises LoggerSettingsChanged. The explicit settings interface
 * applies a saved settings tree to this node and, matched by id, to its children.
 */
namespace Utils.Common.Logging;

using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using Utils.Common.Collections.Synchronized;


/// <summary>
/// Базовый источник сообщения
/// </summary>
[Serializable]
public class BaseLoggerSource : ILoggerSource, ISettingsSource<LoggerSourceSettings>
{
    private ILoggerSource _parentLoggerSource;
    private string _loggerName;
    private LoggingLevel _loggingLevel;
    private LoggerSourceSettings _settings;
    /// <summary>
    /// A thread-synchronized list exposed as ChildLoggerSources. Child sources add and remove
    /// themselves here through their own ParentLoggerSource setter.
    /// </summary>
    private readonly SyncList<ILoggerSource> _childSources = new();

    /// <summary>
    /// Создать экземпляр источника
    /// </summary>
    public BaseLoggerSource()
    {
        LoggerId = Guid.NewGuid();
        // The default name is the runtime type name, so each derived class gets its own class name
        // unless it sets another one.
        LoggerName = GetType().Name;
    }

    /// <summary>
    /// Уникальный идентификатор
    /// </summary>
    [Browsable(false)]
    public Guid LoggerId { get; set; }

    /// <summary>
    /// Название источника
    /// </summary>
    [Browsable(false)]
    public string LoggerName
    {
        get => _loggerName;
        set
        {
            // Equal values return early, so subscribers are notified only on an actual change.
            if (_loggerName == value)
                return;

            _loggerName = value;
            RaiseLoggingSettingsChanged();
        }
    }

    /// <summary>
    /// Важность сообщения
    /// </summary>
    [Browsable(false)]
    public LoggingLevel LoggingLevel
    {
        get => _loggingLevel;
        set
        {
            if (_loggingLevel == value)
                return;

            _loggingLevel = value;

            RaiseLoggingSettingsChanged();
        }
    }

    /// <summary>
    /// Родительский источник
    /// </summary>
    [JsonIgnore]
    [Browsable(false)]
    public ILoggerSource ParentLoggerSource
    {
        get => _parentLoggerSource;
        set
        {
            // The reference check avoids removing and re-adding the same parent, which would move
            // this node to the end of the parent's child list.
            if (ReferenceEquals(_parentLoggerSource, value))
                return;

            // The node detaches from the old parent before attaching to the new one; assigning
            // null only detaches.
            _parentLoggerSource?.ChildLoggerSources.Remove(this);

            _parentLoggerSource = value;

            _parentLoggerSource?.ChildLoggerSources.Add(this);
        }
    }

    /// <summary>
    /// Дочерние источники
    /// </summary>
    [JsonIgnore]
    [Browsable(false)]
    public ICachedCollection<ILoggerSource> ChildLoggerSources
    {
        get => _childSources;
    }
    
    /// <summary>
    /// Изменилось состояние логгера
    /// </summary>
    [Browsable(false)]    
    public event Action LoggerSettingsChanged;

    /// <summary>
    /// Вызвать событие <see cref="LoggerSettingsChanged"/>
    /// </summary>
    protected virtual void RaiseLoggingSettingsChanged()
    {
        LoggerSettingsChanged?.Invoke();
    }

    /// <summary>
    /// Получить название источника
    /// </summary>
    /// <returns>Название источника</returns>
    public override string ToString()
    {
        return LoggerName ?? base.ToString();
    }

    /// <summary>
    /// Stores the settings so that SearchSettingsById can look up child entries later, then applies
    /// the level to this node and its matching children through Logger.SetSettings.
    /// </summary>
    void ISettingsSource<LoggerSourceSettings>.SetSourceSettings(LoggerSourceSettings settings)
    {
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));

        _settings = settings;
        Logger.SetSettings(this, settings);
    }

    LoggerSourceSettings ISettingsSource<LoggerSourceSettings>.SearchSettingsById(Guid id)
    {
        // Returns null when no settings have been applied yet or when no entry has that id; only
        // direct child entries are searched.
        return _settings?.ChildLoggerSources?.FirstOrDefault(item => item.LoggerId == id);
    }
}
