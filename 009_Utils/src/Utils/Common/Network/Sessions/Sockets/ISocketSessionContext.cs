/*
 * Holds a socket session's receive buffer and the async event args for receiving and sending, and
 * lends out data queues that callers hand back through ReleaseQueue.
 */
using System;
using System.Net.Sockets;

namespace Utils.Common.Network.Sessions.Sockets
{
    /// <summary>
    /// Интерфейс контекста Socket-а
    /// </summary>
    public interface ISocketSessionContext : IDisposable
    {
        ArraySegment<byte> ReceiveBuffer { get; }
        SocketAsyncEventArgs ReceiveEventArgs { get; }
        SocketAsyncEventArgs SendEventArgs { get; }

        ISocketDataQueue TryGetQueue();
        void ReleaseQueue(ISocketDataQueue queue);
    }
}
