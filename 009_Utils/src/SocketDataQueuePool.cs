/// <summary>
/// Pools socket data queues whose slots come from one shared ArraySegment&lt;byte&gt; array per
/// segment, rather than one array per queue. The pool starts with one segment already filled, so
/// segmentSize queues are ready at once. CreateSegment carves each later batch out of a fresh
/// array.
/// </summary>
internal sealed class SocketDataQueuePool : SegmentedObjectPool<Utils.Common.Network.Sessions.Sockets.ISocketDataQueue>, ISocketDataQueuePool, Utils.Common.Collections.IObjectPool<Utils.Common.Network.Sessions.Sockets.ISocketDataQueue> {
  private readonly int queueCapacity;

  public SocketDataQueuePool(int segmentSize = 128, int maxSegments = 32, int queueCapacity = 256)
    : base(segmentSize, maxSegments) {
    this.queueCapacity = queueCapacity;
    // AddSegment calls CreateSegment, which reads queueCapacity, so queueCapacity must be set
    // before this call.
    this.AddSegment();
  }

  protected override SegmentedObjectPool<Utils.Common.Network.Sessions.Sockets.ISocketDataQueue>.IPoolSegment CreateSegment(int size) {
    // With the defaults, 128 queues × 256 slots gives 32,768 entries per segment.
    System.ArraySegment<byte>[] segmentArray = new System.ArraySegment<byte>[size * this.queueCapacity];
    Utils.Common.Network.Sessions.Sockets.ISocketDataQueue[] socketDataQueueArray = new Utils.Common.Network.Sessions.Sockets.ISocketDataQueue[size];
    for (int index = 0; index < size; ++index)
      socketDataQueueArray[index] = new SocketDataQueue(segmentArray, index * this.queueCapacity, this.queueCapacity);
    return new SocketDataQueuePool.SocketDataQueueSegment(segmentArray, socketDataQueueArray);
  }

  private sealed class SocketDataQueueSegment : SegmentedObjectPool<Utils.Common.Network.Sessions.Sockets.ISocketDataQueue>.IPoolSegment {
    private readonly System.ArraySegment<byte>[] buffers;
    private readonly Utils.Common.Network.Sessions.Sockets.ISocketDataQueue[] queues;

    public SocketDataQueueSegment(System.ArraySegment<byte>[] buffers, Utils.Common.Network.Sessions.Sockets.ISocketDataQueue[] queues) {
      this.buffers = buffers;
      this.queues = queues;
    }

    public Utils.Common.Network.Sessions.Sockets.ISocketDataQueue[] GetItems() => this.queues;
  }
}
