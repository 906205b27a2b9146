/// <summary>
/// Pool of reusable items that grows one segment of segmentSize items at a time, up to maxSegments
/// segments.
/// </summary>
internal abstract class SegmentedObjectPool<T0> : Utils.Common.Collections.IObjectPool<T0> {
  private readonly System.Collections.Concurrent.ConcurrentStack<T0> items;
  private readonly SegmentedObjectPool<T0>.IPoolSegment[] segments;
  private readonly int segmentSize;
  private readonly int maxSegments;
  private int segmentCount;
  private int growing;

  protected abstract SegmentedObjectPool<T0>.IPoolSegment CreateSegment(int size);

  protected SegmentedObjectPool(int c, int d) {
    segmentSize = c;
    maxSegments = d;
    segmentCount = 0;
    items = new System.Collections.Concurrent.ConcurrentStack<T0>();
    segments = new SegmentedObjectPool<T0>.IPoolSegment[d];
  }

  public T0 Take() {
    T0 tmp;
    if (this.items.TryPop(out tmp))
      return tmp;
    // At the segment limit the pool cannot grow, so it spins briefly for a returned item and may
    // yield default.
    if (this.segmentCount >= this.maxSegments)
      return this.SpinPop(100);
    int num = this.growing;
    if (num == 1)
      return this.SpinPop(100);
    // Only the thread that flips growing from 0 to 1 adds a segment; others spin for a returned
    // item instead.
    if (System.Threading.Interlocked.CompareExchange(ref this.growing, 1, num) != num)
      return this.SpinPop(100);
    if (this.segmentCount >= this.maxSegments) {
      this.growing = 0;
      return this.SpinPop(100);
    }
    this.AddSegment();
    this.growing = 0;
    // Another thread may take every new item first, so the result can still be default.
    if (this.items.TryPop(out tmp))
      return tmp;
    return default (T0);
  }

  public void Return(T0 c) {
    // Nulls are refused so that a null popped from the stack never looks like a pooled item.
    if ((object) c == null)
      throw new System.ArgumentNullException(r.km(-1190852166));
    this.items.Push(c);
  }

  protected void AddSegment() {
    SegmentedObjectPool<T0>.IPoolSegment segment = this.CreateSegment(this.segmentSize);
    this.segments[this.segmentCount++] = segment;
    foreach (T0 obj in segment.GetItems())
      this.items.Push(obj);
  }

  /// <summary>
  /// Spins until SpinWait has counted c iterations, then yields default if nothing was returned.
  /// </summary>
  private T0 SpinPop(int c) {
    System.Threading.SpinWait spinWait = new System.Threading.SpinWait();
    do {
      spinWait.SpinOnce();
      T0 tmp;
      if (this.items.TryPop(out tmp))
        return tmp;
    }
    while (spinWait.Count < c);
    return default (T0);
  }

  protected interface IPoolSegment {
    T0[] GetItems();
  }
}
