using System;
using System.Collections.Generic;

namespace Utils.Common.Network.Sessions.Sockets
{
    /// <summary>
    /// Интерфейс асинхронной очереди для Socket-а
    /// </summary>
    public interface ISocketDataQueue : IList<ArraySegment<byte>>
    {
        /// <summary>
        /// Id блока
        /// </summary>
        ushort SequenceId { get; }

        /// <summary>
        /// Делает очередь только для чтения
        /// </summary>
        void Lock();

        /// <summary>
        /// Снимает ограничение доступа
        /// </summary>
        void Unlock();

        /// <summary>
        /// Отрезает начала последниго сегмента
        /// </summary>
        void TrimStart(int offset);

        /// <summary>
        /// Добавляет блок в очередь
        /// 
        /// </summary>
        EnqueueDataResultCodes Enqueue(ArraySegment<byte> item, ushort sequenceId);
    }
}
