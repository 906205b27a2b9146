using System;
using System.Net.Sockets;
using Utils.Common.Collections;

namespace Utils.Common.Network.Sessions.Sockets
{
    /// <summary>
    /// The receive and send event args of one socket session, with the pool its send queues come
    /// from.
    /// </summary>
    internal sealed class SaeaObject
    {
        public SaeaObject(IObjectPool<ISocketDataQueue> queues)
        {
            this.Queues = queues;
            this.Renew();
        }

        public SocketAsyncEventArgs ReceiveEventArgs { get; private set; }

        public SocketAsyncEventArgs SendEventArgs { get; private set; }

        public IObjectPool<ISocketDataQueue> Queues { get; }

        /// <summary>
        /// Gives fresh event args: a session never detaches its Completed handlers, so the next
        /// session must not get the same ones.
        /// </summary>
        public void Renew()
        {
            this.ReceiveEventArgs = new SocketAsyncEventArgs();
            this.SendEventArgs = new SocketAsyncEventArgs();
        }
    }

    /// <summary>
    /// Pool of <see cref="SaeaObject" />: segments of c objects, at most d segments; their send
    /// queues hold e buffers each.
    /// </summary>
    internal sealed class SaeaObjectPool : SegmentedObjectPool<SaeaObject>
    {
        private readonly SocketDataQueuePool queues;

        public SaeaObjectPool(int c, int d, int e)
            : base(c, d)
        {
            this.queues = new SocketDataQueuePool(c, d, e);
            this.AddSegment();
        }

        protected override IPoolSegment CreateSegment(int c)
        {
            SaeaObject[] items = new SaeaObject[c];
            for (int index = 0; index < c; ++index)
                items[index] = new SaeaObject(this.queues);

            return new Segment(items);
        }

        private sealed class Segment : IPoolSegment
        {
            private readonly SaeaObject[] items;

            public Segment(SaeaObject[] items)
            {
                this.items = items;
            }

            public SaeaObject[] GetItems() => this.items;
        }
    }

    /// <summary>
    /// Pool of receive buffers: slices of one shared array per segment.
    /// </summary>
    internal interface IRecvBufferPool : IObjectPool<ArraySegment<byte>>
    {
    }

    /// <summary>
    /// Receive buffers of e bytes, c per segment (one array of c * e bytes), at most d segments.
    /// </summary>
    internal sealed class RecvBufferPool : SegmentedObjectPool<ArraySegment<byte>>, IRecvBufferPool
    {
        private readonly int bufferSize;

        public RecvBufferPool(int c, int d, int e)
            : base(c, d)
        {
            this.bufferSize = e;
            this.AddSegment();
        }

        protected override IPoolSegment CreateSegment(int c)
        {
            byte[] array = new byte[c * this.bufferSize];
            ArraySegment<byte>[] items = new ArraySegment<byte>[c];
            for (int index = 0; index < c; ++index)
                items[index] = new ArraySegment<byte>(array, index * this.bufferSize, this.bufferSize);

            return new Segment(array, items);
        }

        private sealed class Segment : IPoolSegment
        {
            /// <summary>
            /// The array the segment's buffers slice.
            /// </summary>
            private readonly byte[] array;
            private readonly ArraySegment<byte>[] items;

            public Segment(byte[] array, ArraySegment<byte>[] items)
            {
                this.array = array;
                this.items = items;
            }

            public ArraySegment<byte>[] GetItems() => this.items;
        }
    }
}
