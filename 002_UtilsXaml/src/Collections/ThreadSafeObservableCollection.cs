/*
 * Collection that accepts changes from any thread and reports them to UI listeners in batches.
 * Each mutator updates _source under the SyncRoot lock and queues a CollectionAction. A
 * thread-pool timer ticking every 300 ms drains the queue and replays the actions into _items,
 * raising CollectionChanged and PropertyChanged; the replay runs on the dispatcher captured at
 * construction, when there is one. Reads on that dispatcher thread see _items, so they match the
 * events already raised, while reads from other threads see _source. The first queued action
 * creates the timer, and the first tick that finds the queue empty disposes it.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Threading;
using Utils.Common;
using Utils.Common.Logging;
using Application = System.Windows.Application;
using Timer = System.Threading.Timer;

namespace Utils.Xaml.Collections;

public partial class ThreadSafeObservableCollection<T> : IList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged
{
    #region Constructors

    public ThreadSafeObservableCollection()
    {
        // Application.Current is null outside a WPF application. In that case _dispatcher stays
        // null, actions are applied on the timer thread, and every read uses _source.
        if (Application.Current != null) _dispatcher = Application.Current.Dispatcher;
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Delay before the first flush after the timer starts, and the interval between later flushes.
    /// </summary>
    private readonly TimeSpan _period = TimeSpan.FromMilliseconds(300);
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// Pending changes, in the order they were made to _source, waiting to be replayed into _items.
    /// </summary>
    private readonly Queue<CollectionAction> _actions = new();
    /// <summary>
    /// The authoritative list: every mutator changes it immediately while holding the lock.
    /// </summary>
    private readonly List<T> _source = new();
    /// <summary>
    /// Lags _source until the next flush. Only ProcessAction changes it, and event indexes refer to
    /// its positions.
    /// </summary>
    private readonly List<T> _items = new();
    private readonly SyncRoot _syncRoot = new();
    /// <summary>
    /// Non-null while flushes are scheduled; AddAction creates it and OnFlush disposes it.
    /// </summary>
    private Timer _flushTimer;
    private bool _isFlushing;
    private bool _resetPeriod;

    #endregion

    #region Public Properties

    public object SyncRoot => _syncRoot;

    /// <summary>
    /// Raw collection, no concurrency protected.
    /// </summary>
    public IList<T> Items => _source;

    #endregion

    #region IEnumerable<T> Implementation

    /// <summary>
    /// Enumerates _items on the dispatcher thread and _source on any other thread.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
        return _dispatcher != null && _dispatcher.CheckAccess() ? _items.GetEnumerator() : _source.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    #endregion

    #region ICollection<T> Implementation

    /// <summary>
    /// The item shows in _source, Contains and IndexOf at once. It reaches _items and
    /// CollectionChanged only on a later flush.
    /// </summary>
    public virtual void Add(T item)
    {
        lock (SyncRoot)
        {
            _source.Add(item);
            AddAction(new CollectionAction(ActionTypes.Add, item));
        }
    }

    public virtual bool Remove(T item)
    {
        lock (SyncRoot)
        {
            // A Remove is queued only when _source actually held the item, so a failed removal
            // raises no event.
            var result = _source.Remove(item);
            if (result)
                AddAction(new CollectionAction(ActionTypes.Remove, item));

            return result;
        }
    }

    int IList.Add(object value)
    {
        Add((T)value);
        return Count - 1;
    }

    bool IList.Contains(object value)
    {
        return Contains((T)value);
    }

    public virtual void Clear()
    {
        lock (SyncRoot)
        {
            _source.Clear();
            AddAction(new CollectionAction(ActionTypes.Clear));
        }
    }

    int IList.IndexOf(object value)
    {
        return IndexOf((T)value);
    }

    void IList.Insert(int index, object value)
    {
        Insert(index, (T)value);
    }

    void IList.Remove(object value)
    {
        Remove((T)value);
    }

    /// <summary>
    /// Contains and IndexOf always consult _source, even on the dispatcher thread, so they can find
    /// items that _items and its events do not yet show.
    /// </summary>
    public bool Contains(T item)
    {
        return _source.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        var source = _dispatcher != null && _dispatcher.CheckAccess() ? _items : _source;
        source.CopyTo(array, arrayIndex);
    }

    void ICollection.CopyTo(Array array, int index)
    {
        if (array == null)
            throw new ArgumentNullException("array");

        var source = _dispatcher != null && _dispatcher.CheckAccess() ? _items : _source;

        // An array that is not T[] must be object[]; any other element type fails the cast with
        // InvalidCastException.
        if (array is not T[] typedArray)
        {
            var items = (object[])array;
            foreach (var item in source) items[index++] = item;

            return;
        }

        source.CopyTo(typedArray, index);
    }

    public int Count
    {
        get
        {
            var source = _dispatcher != null && _dispatcher.CheckAccess() ? _items : _source;
            return source.Count;
        }
    }

    object ICollection.SyncRoot => SyncRoot;

    bool ICollection.IsSynchronized => true;

    public bool IsReadOnly => false;

    bool IList.IsFixedSize => false;

    #endregion

    #region IList<T> Implementation

    public int IndexOf(T item)
    {
        return _source.IndexOf(item);
    }

    public void Insert(int index, T item)
    {
        lock (SyncRoot)
        {
            _source.Insert(index, item);
            // The index is stored with the action and replayed against _items, where all earlier
            // queued actions have already been applied.
            AddAction(new CollectionAction(ActionTypes.Insert, index, item));
        }
    }

    public void RemoveAt(int index)
    {
        lock (SyncRoot)
        {
            _source.RemoveAt(index);
            // No item is recorded here; ProcessAction reads it from _items at that index during
            // replay.
            AddAction(new CollectionAction(ActionTypes.RemoveAt, index, default));
        }
    }

    public void RemoveAll(Predicate<T> condition)
    {
        lock (SyncRoot)
        {
            // The predicate runs now against _source and again at flush time against _items, so it
            // must give the same answer both times. The replay raises a Reset instead of one
            // removal per item.
            _source.RemoveAll(condition);
            AddAction(new CollectionAction(ActionTypes.RemoveAll, condition));
        }
    }

    object IList.this[int index]
    {
        get => this[index];
        set => this[index] = (T)value;
    }

    public T this[int index]
    {
        get
        {
            var source = _dispatcher != null && _dispatcher.CheckAccess() ? _items : _source;
            return source[index];
        }
        // Replacing an element is not supported, including through the non-generic indexer.
        set => throw new NotSupportedException();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Queues a change for _items and starts the flush timer if none is running.
    /// </summary>
    private void AddAction(CollectionAction item)
    {
        if (item == null)
            throw new ArgumentNullException("item");

        lock (SyncRoot)
        {
            _actions.Enqueue(item);

            // A running timer will pick up this action. Only the first action after the timer is
            // disposed starts a new one.
            if (_flushTimer != null)
                return;

            // Fires first after _period and then every _period on thread-pool threads, each time
            // calling OnFlush.
            _flushTimer = new Timer(OnFlush, null, _period, _period);
        }
    }

    private void OnFlush(object state)
    {
        CollectionAction[] items;
        lock (SyncRoot)
        {
            // Stops an overlapping timer callback from replaying a second batch at the same time;
            // actions it would have taken stay queued for a later tick.
            if (_isFlushing)
                return;

            _isFlushing = true;

            // The batch is copied and the queue emptied under the lock, so actions queued during
            // the replay wait for the next tick.
            items = _actions.ToArray();
            _actions.Clear();
        }

        if (_resetPeriod)
        {
            _resetPeriod = false;
            _flushTimer.Change(_period, _period);
        }

        try
        {
            if (items.Length > 0)
            {
                Action action = () =>
                {
                    foreach (var collectionAction in items) ProcessAction(collectionAction);
                };

                // With a dispatcher, the batch is replayed there, because _items and its listeners
                // belong to that thread. Without one, it runs on this timer thread.
                if (_dispatcher != null)
                    _dispatcher.GuiAsync(action, true);
                else
                    action();
            }
            else
            {
                lock (SyncRoot)
                {
                    // The timer stops only if no action arrived after the batch was taken. For
                    // example, an Add between the first lock and this one keeps the timer for the
                    // next tick.
                    if (_flushTimer == null || _actions.Count > 0)
                        return;

                    _flushTimer.Dispose();
                    _flushTimer = null;
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed so they do not escape the thread-pool timer
            // callback.
            LoggerHelper.LogError(this, "", ex);
        }
        finally
        {
            lock (SyncRoot)
            {
                // Cleared even after an error; otherwise every later tick would return early and
                // the queue would never drain.
                _isFlushing = false;
            }
        }
    }

    /// <summary>
    /// Applies one queued action to _items and raises the matching notifications. Actions replay in
    /// queue order, so each recorded index refers to _items after all earlier actions.
    /// </summary>
    private void ProcessAction(CollectionAction action)
    {
        switch (action.Type)
        {
            case ActionTypes.Add:
                _items.Add(action.Item);
                RaiseAdd(action.Item);
                break;
            case ActionTypes.Remove:
                // The index is read before removal, so the Remove event carries the position the
                // item held. List.Remove deletes only the first equal item.
                var indexOfItem = _items.IndexOf(action.Item);
                _items.Remove(action.Item);
                RaiseRemove(action.Item, indexOfItem);

                break;
            case ActionTypes.Clear:
                _items.Clear();
                RaiseReset();
                break;

            case ActionTypes.Insert:
                _items.Insert(action.Index, action.Item);
                RaiseInsert(action.Index, action.Item);
                break;

            case ActionTypes.RemoveAt:
                // The item is fetched before RemoveAt because the action stores only its index.
                var indexned = _items[action.Index];
                _items.RemoveAt(action.Index);
                RaiseRemove(indexned, action.Index);

                break;

            case ActionTypes.RemoveAll:
                _items.RemoveAll(action.Condition);
                RaiseReset();

                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    #endregion

    #region Public Events

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    #endregion

    #region Private Event Methods


    /// <summary>
    /// The new item is last, so its index is Count - 1; adding to 3 items gives index 3.
    /// </summary>
    private void RaiseAdd(T item)
    {
        OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        // "Item[]" tells bindings that indexer values changed, alongside the Count change.
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item,
            _items.Count - 1));
    }

    private void RaiseInsert(int index, T item)
    {
        OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
    }

    private void RaiseRemove(T item, int index)
    {
        OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
    }

    /// <summary>
    /// Used for Clear and RemoveAll, whose removed items and positions are not reported one by one.
    /// </summary>
    private void RaiseReset()
    {
        OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    #endregion

    #region Nested Types

    private enum ActionTypes
    {
        Add,
        Insert,
        Remove,
        RemoveAt,
        RemoveAll,
        Clear
    }

    /// <summary>
    /// One recorded change. The item-only constructor rejects null with ArgumentNullException, so
    /// Add of a null item, or Remove of a null item that was present, throws. Insert and RemoveAt
    /// use the index constructor, which accepts any item.
    /// </summary>
    private sealed class CollectionAction
    {
        public CollectionAction(ActionTypes type)
        {
            Type = type;
        }

        public CollectionAction(ActionTypes type, int index, T item)
        {
            Type = type;
            Index = index;
            Item = item;
        }

        public CollectionAction(ActionTypes type, T item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            Type = type;
            Item = item;
        }

        public CollectionAction(ActionTypes type, Predicate<T> condition)
        {
            if (condition == null)
                throw new ArgumentNullException("condition");

            Type = type;
            Condition = condition;
        }

        public ActionTypes Type { get; }

        public int Index { get; }

        public T Item { get; }

        public Predicate<T> Condition { get; }
    }

    #endregion
    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Private Methods

    /// <summary>
    /// Every PropertyChanged event from this class passes through here with this as the sender. The
    /// protected overloads let derived classes raise or intercept these events.
    /// </summary>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        PropertyChanged?.Invoke(sender, e);
    }

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        OnPropertyChanged(this, e);
    }

    protected virtual void OnPropertyChanged(string name)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(name));
    }
    #endregion
}
