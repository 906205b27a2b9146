using System;
using Utils.Common.Collections.Synchronized;

namespace Utils.Common.Logging
{
    /// <summary>
    /// Интерфейс источника логов
    /// </summary>
    public interface ILoggerSource
    {
        /// <summary>
        /// Id источника лога
        /// </summary>
        Guid LoggerId { get; set; }

        /// <summary>
        /// Имя источника лога
        /// </summary>
        string LoggerName { get; set; }

        /// <summary>
        /// Уровень логирования
        /// </summary>
        LoggingLevel LoggingLevel { get; set; }

        /// <summary>
        /// Родительский источник
        /// </summary>
        ILoggerSource ParentLoggerSource { get; set; }

        /// <summary>
        /// Дочерние источники
        /// </summary>
        ICachedCollection<ILoggerSource> ChildLoggerSources { get; }

        /// <summary>
        /// Событие при изменении настроек
        /// </summary>
        event Action LoggerSettingsChanged;
    }
}
