/*
 * Adds bulk add and remove, a switch that mutes change notifications, and the code that delivers
 * CollectionChanged to each subscriber. The bulk methods set _suspendChanges under _sync, run the
 * single-item members, then clear the flag and raise one Reset. OnCollectionChanged does nothing
 * while the flag is set. Otherwise it calls each handler on the Dispatcher of the handler's target
 * when it can find one. Other handlers are called directly on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Utils.Common.Logging;

namespace Utils.Xaml.Collections
{
    public partial class ThreadSafeObservableCollection<T>
    {
        /// <summary>
        /// While true, OnCollectionChanged raises nothing. Suspend and the bulk methods set it;
        /// Resume and the end of each bulk call clear it.
        /// </summary>
        private bool _suspendChanges;
        private readonly object _sync = new object();

        public ThreadSafeObservableCollection(List<T> list) : this((IEnumerable<T>)list)
        {
        }

        /// <summary>
        /// Fills _source first and then copies it into _items, raising no events.
        /// </summary>
        public ThreadSafeObservableCollection(IEnumerable<T> collection) : this()
        {
            _source.AddRange(collection);
            _items.AddRange(_source);
        }

        public void Add(IEnumerable<T> items)
        {
            lock (_sync)
            {
                // Each item is queued by Add and replayed with its own events at the next flush;
                // listeners also get one Reset now.
                _suspendChanges = true;
                foreach (var item in items)
                {
                    Add(item);
                }
                // Clearing the flag here also ends any suspension begun by Suspend before this
                // call.
                _suspendChanges = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void Remove(IEnumerable<T> items)
        {
            lock (_sync)
            {
                _suspendChanges = true;
                foreach (var item in items)
                {
                    Remove(item);
                }
                _suspendChanges = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void Suspend()
        {
            lock (_sync)
            {
                _suspendChanges = true;
            }
        }

        /// <summary>
        /// Resume raises nothing itself, so call Refresh afterwards for listeners to see changes
        /// made while suspended.
        /// </summary>
        public void Resume()
        {
            lock (_sync)
            {
                _suspendChanges = false;
            }
        }

        public void Refresh()
        {
            lock (_sync)
            {
                if (_suspendChanges) return;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Has no lock of its own; Refresh and the bulk methods call it while holding _sync.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            {
                if (_suspendChanges) return;
                var eventHandler = CollectionChanged;
                if (eventHandler == null) return;
                foreach (var handler in eventHandler.GetInvocationList().OfType<NotifyCollectionChangedEventHandler>())
                {
                    try
                    {
                        // Example: a handler declared on a WPF control has that control as its
                        // Target, so it runs through the control's Dispatcher.
                        DispatcherObject dispatcherObj = handler.Target as DispatcherObject;
                        if (dispatcherObj == null)
                        {
                            var reference = handler.Target as WeakReference;
                            if (reference != null)
                                dispatcherObj = reference.Target as DispatcherObject;
                        }

                        if (dispatcherObj != null)
                            dispatcherObj.Dispatcher.GuiAsync(() =>
                            {
                                // Exceptions thrown by a handler run this way are discarded rather
                                // than logged.
                                try
                                {
                                    handler(this, e);
                                }
                                catch 
                                {
                                }
                                
                            }, true);
                        else
                        // Default
                        {
                            // A target whose type name contains "Weak" is called through the
                            // application's main Dispatcher. Any other handler runs synchronously
                            // on the calling thread.
                            if (handler.Target != null && handler.Target.GetType().Name.Contains("Weak"))
                                Application.Current.Dispatcher.GuiAsync(() =>
                                {
                                    handler(this, e);
                                }, true);

                            else
                                handler(this, e);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged for each handler separately, so the loop goes on to
                        // the remaining handlers.
                        LoggerHelper.LogDebug(this, "ThreadSafeObservableCollection.OnCollectionChanged error: {0}", ex);
                    }
                }
            }
        }
    }
}
