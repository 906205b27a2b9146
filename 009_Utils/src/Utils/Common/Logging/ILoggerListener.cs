namespace Utils.Common.Logging
{
    /// <summary>
    /// Implementations receive log records one LoggerItem per Add call.
    /// </summary>
    public interface ILoggerListener
    {
        /// <summary>
        /// Добавляет запись в лог
        /// </summary>
        void Add(LoggerItem item);
    }
}
