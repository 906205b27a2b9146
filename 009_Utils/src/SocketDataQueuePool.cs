internal sealed class SocketDataQueuePool : SegmentedObjectPool<Utils.Common.Network.Sessions.Sockets.ISocketDataQueue>, bw, Utils.Common.Collections.IObjectPool<Utils.Common.Network.Sessions.Sockets.ISocketDataQueue> {
  private readonly int queueCapacity;

  /// <summary>
  /// Defaults: 128 queues per segment, at most 32 segments, 256 buffer slots per queue.
  /// </summary>
  public SocketDataQueuePool(int c = 128, int d = 32, int e = 256)
    : base(c, d) {
    this.queueCapacity = e;
    // One segment is created up front, so the first 128 takes need no growth.
    this.AddSegment();
  }

  protected override SegmentedObjectPool<Utils.Common.Network.Sessions.Sockets.ISocketDataQueue>.IPoolSegment CreateSegment(int c) {
    // One shared array backs every queue in the segment; with defaults that is 128 * 256 = 32768
    // slots.
    System.ArraySegment<byte>[] segmentArray = new System.ArraySegment<byte>[c * this.queueCapacity];
    Utils.Common.Network.Sessions.Sockets.ISocketDataQueue[] socketDataQueueArray = new Utils.Common.Network.Sessions.Sockets.ISocketDataQueue[c];
    for (int index = 0; index < c; ++index)
      socketDataQueueArray[index] = new ci(segmentArray, index * this.queueCapacity, this.queueCapacity);
    return new SocketDataQueuePool.SocketDataQueueSegment(segmentArray, socketDataQueueArray);
  }

  private sealed class SocketDataQueueSegment : SegmentedObjectPool<Utils.Common.Network.Sessions.Sockets.ISocketDataQueue>.IPoolSegment {
    /// <summary>
    /// Holds the shared buffer array for the segment's lifetime alongside its queues.
    /// </summary>
    private readonly System.ArraySegment<byte>[] buffers;
    private readonly Utils.Common.Network.Sessions.Sockets.ISocketDataQueue[] queues;

    public SocketDataQueueSegment(System.ArraySegment<byte>[] c, Utils.Common.Network.Sessions.Sockets.ISocketDataQueue[] d) {
      this.buffers = c;
      this.queues = d;
    }

    public Utils.Common.Network.Sessions.Sockets.ISocketDataQueue[] GetItems() => this.queues;
  }
}
