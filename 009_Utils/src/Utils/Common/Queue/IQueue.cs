namespace Utils.Common.Queue
{
    /// <summary>
    /// Интерфейс очереди
    /// </summary>
    public interface IQueue
    {
        /// <summary>
        /// Регистрирует очередь обрабатывателя
        /// </summary>
        void Register(IQueueProcessor processor);

        /// <summary>
        /// Де-регистрирует очередь обрабатывателя
        /// </summary>
        void UnRegister(IQueueProcessor processor);

        /// <summary>
        /// Задать задание на обработку
        /// </summary>
        void Process(IQueueProcessor processor, IQueueItem item);

        /// <summary>
        /// Удаляет все задания из очереди
        /// </summary>
        void Clear();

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
