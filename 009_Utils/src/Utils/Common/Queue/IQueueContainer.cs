namespace Utils.Common.Queue
{
    /// <summary>
    /// Интерфейс контейнера очереди
    /// </summary>
    public interface IQueueContainer 
    {
        /// <summary>
        /// Принудительно запускает выполнение заданий
        /// </summary>
        void Force();

        /// <summary>
        /// Принудительно запускает выполнение заданий и ждет их полного выполнения
        /// </summary>
        void ForceAndWait();
    }
}
