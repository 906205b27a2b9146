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
    /// Pool of <see cref="SaeaObject" />: segments of segmentSize objects, at most maxSegments
    /// segments; their send queues hold queueCapacity buffers each.
    /// </summary>
    internal sealed class SaeaObjectPool : SegmentedObjectPool<SaeaObject>
    {
        private readonly SocketDataQueuePool queues;

        public SaeaObjectPool(int segmentSize, int maxSegments, int queueCapacity)
            : base(segmentSize, maxSegments)
        {
            this.queues = new SocketDataQueuePool(segmentSize, maxSegments, queueCapacity);
            this.AddSegment();
        }

        protected override IPoolSegment CreateSegment(int size)
        {
            SaeaObject[] items = new SaeaObject[size];
            for (int index = 0; index < size; ++index)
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
    /// Receive buffers of bufferSize bytes, segmentSize per segment (one array of segmentSize *
    /// bufferSize bytes), at most maxSegments segments.
    /// </summary>
    internal sealed class RecvBufferPool : SegmentedObjectPool<ArraySegment<byte>>, IRecvBufferPool
    {
        private readonly int bufferSize;

        public RecvBufferPool(int segmentSize, int maxSegments, int bufferSize)
            : base(segmentSize, maxSegments)
        {
            this.bufferSize = bufferSize;
            this.AddSegment();
        }

        protected override IPoolSegment CreateSegment(int size)
        {
            byte[] array = new byte[size * this.bufferSize];
            ArraySegment<byte>[] items = new ArraySegment<byte>[size];
            for (int index = 0; index < size; ++index)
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
