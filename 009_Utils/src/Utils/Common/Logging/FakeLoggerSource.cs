namespace Utils.Common.Logging;

using System;


/// <summary>
/// Фейковый логгер
/// </summary>
public class FakeLoggerSource : BaseLoggerSource
{
    /// <summary>
    /// Создать экземпляр фейкового логгера
    /// </summary>
    /// <param name="parent">Родительский источник</param>
    /// <param name="name">Название</param>
    /// <param name="level">Важность сообщения</param>
    public FakeLoggerSource(ILoggerSource parent, string name, LoggingLevel level = LoggingLevel.Inherit)
    {
        if (parent == null)
            throw new ArgumentNullException(nameof(parent));

        if (name == null)
            throw new ArgumentNullException(nameof(name));

        // The parent is linked before the name and level are set, so parent and settings listeners
        // see the new node first.
        ParentLoggerSource = parent;
        LoggerName = name;
        LoggingLevel = level;

        // Logged only after setup, so the message carries the final name and level.
        this.LogDebug("Добавлен источник");
    }
}
