/*
 * Bundles what one socket session needs to receive and send: a receive buffer bound to the receive
 * event args, a send event args and a source of send queues. A client context allocates its own
 * 8192-byte buffer and event args and shares one static queue pool with all client contexts; a
 * server context borrows a buffer and an event-args object from the given pools, and Dispose
 * returns them once.
 */
using System;
using System.Net.Sockets;
using Utils.Common.Collections;

namespace Utils.Common.Network.Sessions.Sockets
{
    /// <summary>
    /// Receive buffer, event args and send queues of one socket session: its own for a client,
    /// taken from the server's pools for an accepted session and given back on Dispose.
    /// </summary>
    internal sealed class SocketSessionContext : ISocketSessionContext
    {
        private const int ClientBufferSize = 8192;
        private static readonly SocketDataQueuePool ClientQueues = new SocketDataQueuePool();

        private readonly IRecvBufferPool bufferPool;
        private readonly IObjectPool<SaeaObject> saeaPool;
        private readonly SaeaObject saea;
        private readonly IObjectPool<ISocketDataQueue> queues;
        private int disposed;

        /// <summary>
        /// Client context.
        /// </summary>
        public SocketSessionContext()
        {
            this.ReceiveBuffer = new ArraySegment<byte>(new byte[ClientBufferSize]);
            this.ReceiveEventArgs = new SocketAsyncEventArgs();
            this.SendEventArgs = new SocketAsyncEventArgs();
            this.queues = ClientQueues;
            this.ReceiveEventArgs.SetBuffer(this.ReceiveBuffer.Array, this.ReceiveBuffer.Offset, this.ReceiveBuffer.Count);
        }

        /// <summary>
        /// Server context over the shared pools.
        /// </summary>
        public SocketSessionContext(IRecvBufferPool bufferPool, IObjectPool<SaeaObject> saeaPool)
        {
            this.bufferPool = bufferPool ?? throw new ArgumentNullException(nameof(bufferPool));
            this.saeaPool = saeaPool ?? throw new ArgumentNullException(nameof(saeaPool));

            // An exhausted pool yields default, which for ArraySegment has a null Array.
            this.ReceiveBuffer = bufferPool.Take();
            if (this.ReceiveBuffer.Array == null)
                throw new InvalidOperationException("There are no free receive buffers.");

            this.saea = saeaPool.Take();
            if (this.saea == null)
            {
                // The buffer taken above goes back before throwing, so a failed construction does
                // not keep it.
                bufferPool.Return(this.ReceiveBuffer);
                throw new InvalidOperationException("There are no free socket event args.");
            }

            this.ReceiveEventArgs = this.saea.ReceiveEventArgs;
            this.SendEventArgs = this.saea.SendEventArgs;
            this.queues = this.saea.Queues;
            // Limits receives to this session's slice of the pooled array.
            this.ReceiveEventArgs.SetBuffer(this.ReceiveBuffer.Array, this.ReceiveBuffer.Offset, this.ReceiveBuffer.Count);
        }

        public ArraySegment<byte> ReceiveBuffer { get; }

        public SocketAsyncEventArgs ReceiveEventArgs { get; }

        public SocketAsyncEventArgs SendEventArgs { get; }

        public ISocketDataQueue TryGetQueue()
        {
            // Gives null when the pool has no free queue; Dispose returns no queues, so each one
            // taken must come back through ReleaseQueue.
            return this.queues.Take();
        }

        public void ReleaseQueue(ISocketDataQueue queue)
        {
            this.queues.Return(queue);
        }

        public void Dispose()
        {
            // Only the first call gets past this exchange, so repeated or concurrent Dispose calls
            // return pooled items once.
            if (System.Threading.Interlocked.Exchange(ref this.disposed, 1) != 0)
                return;

            if (this.saea == null)
                return;

            // Renewed before returning so the next session gets event args without this session's
            // Completed handlers.
            this.saea.Renew();
            this.saeaPool.Return(this.saea);
            this.bufferPool.Return(this.ReceiveBuffer);
        }
    }
}
