/// <summary>
/// Hands out pooled items from a concurrent stack, and when the stack runs dry it adds one more
/// segment of items, up to maxSegments. Take pops first. On a miss, one thread claims the growing
/// flag by compare-exchange, calls AddSegment to build a segment through the subclass's
/// CreateSegment and push its items, and then pops again. Other threads, and all callers once the
/// cap is reached, spin briefly in SpinPop waiting for a Return.
/// </summary>
internal abstract class SegmentedObjectPool<T> : Utils.Common.Collections.IObjectPool<T> {
  private readonly System.Collections.Concurrent.ConcurrentStack<T> items;
  private readonly SegmentedObjectPool<T>.IPoolSegment[] segments;
  private readonly int segmentSize;
  private readonly int maxSegments;
  private int segmentCount;
  private int growing;

  protected abstract SegmentedObjectPool<T>.IPoolSegment CreateSegment(int size);

  protected SegmentedObjectPool(int segmentSize, int maxSegments) {
    this.segmentSize = segmentSize;
    this.maxSegments = maxSegments;
    segmentCount = 0;
    items = new System.Collections.Concurrent.ConcurrentStack<T>();
    segments = new SegmentedObjectPool<T>.IPoolSegment[maxSegments];
  }

  public T Take() {
    T tmp;
    if (this.items.TryPop(out tmp))
      return tmp;
    if (this.segmentCount >= this.maxSegments)
      return this.SpinPop(100);
    int num = this.growing;
    if (num == 1)
      return this.SpinPop(100);
    // Only the thread whose exchange succeeds grows the pool; a thread that loses the race waits
    // in SpinPop instead of blocking.
    if (System.Threading.Interlocked.CompareExchange(ref this.growing, 1, num) != num)
      return this.SpinPop(100);
    // Checked again after claiming the flag, because another thread may have added the last
    // segment between the first check and the claim; the flag is cleared before leaving.
    if (this.segmentCount >= this.maxSegments) {
      this.growing = 0;
      return this.SpinPop(100);
    }
    this.AddSegment();
    this.growing = 0;
    if (this.items.TryPop(out tmp))
      return tmp;
    // Reached when other threads popped every item of the new segment before this one could.
    return default (T);
  }

  public void Return(T item) {
    if ((object) item == null)
      throw new System.ArgumentNullException(r.km(-1190852166));
    this.items.Push(item);
  }

  protected void AddSegment() {
    SegmentedObjectPool<T>.IPoolSegment segment = this.CreateSegment(this.segmentSize);
    // The segment's index is the current count, so callers must keep segmentCount below
    // maxSegments.
    this.segments[this.segmentCount++] = segment;
    foreach (T obj in segment.GetItems())
      this.items.Push(obj);
  }

  /// <summary>
  /// Spins until SpinWait has counted maxSpins iterations, then yields default if nothing was
  /// returned.
  /// </summary>
  private T SpinPop(int maxSpins) {
    System.Threading.SpinWait spinWait = new System.Threading.SpinWait();
    do {
      spinWait.SpinOnce();
      T tmp;
      if (this.items.TryPop(out tmp))
        return tmp;
    }
    while (spinWait.Count < maxSpins);
    return default (T);
  }

  protected interface IPoolSegment {
    T[] GetItems();
  }
}
