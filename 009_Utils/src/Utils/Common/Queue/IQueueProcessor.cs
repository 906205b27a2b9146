/*
 * Processes queue items and heartbeats, and exposes the heartbeat timeout as a TimeSpan.
 */
using System;

namespace Utils.Common.Queue
{
    /// <summary>
    /// Интерфейс обработчика заданий
    /// </summary>
    public interface IQueueProcessor
    {
        TimeSpan HeartbeatTimeout { get; }

        void Process(IQueueItem item);
        void ProcessHeartbeat();
    }
}
