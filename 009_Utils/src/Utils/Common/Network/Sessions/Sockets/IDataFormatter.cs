namespace Utils.Common.Network.Sessions.Sockets
{
    /// <summary>
    /// Интерфейс разделителя сообщений
    /// </summary>
    public interface IDataFormatter
    {
        /// <summary>
        /// Размер данных до конца фрейма
        /// </summary>
        int RemainingSize { get; }

        /// <summary>
        /// Начало фрейма = OffsetDelta + offset 
        /// </summary>
        int OffsetDelta { get; }

        /// <summary>
        /// Разделяет фрейм на собщения
        /// </summary>
        /// <param name="buffer">Входящий массив</param>
        /// <param name="offset">Начало ранее использованой части входящего массива</param>
        /// <param name="currentOffset">Конец ранее использованой части входящего массива</param>
        /// <param name="size">Конец использованой части входящего массива</param>
        byte[] Parse(byte[] buffer, int offset, int currentOffset, int size);
        
        /// <summary>
        /// Формирует блоки сообщений перед отправкой
        /// </summary>
        byte[] Format(byte[] buffer);
    }
}
