/*
 * Queues writes and runs them later on a timer thread, while reads run at once on the caller's
 * thread. Each write becomes a QueuedMessage in a shared list, and AddToQueue starts a 200 ms
 * timer when none is running. Each tick takes the whole list and passes it to HandleMessages.
 * HandleMessage runs consecutive messages with the same id in one transaction under the write lock
 * and stops at a WaitMarker, which HandleMessages then signals with that run's error, if any. An
 * empty tick disposes the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using LinqToDB;
using LinqToDB.Data;

using Utils.Common.Logging;

namespace Utils.Common.Database
{
    public abstract class QueuedDatabase<TConnection> : BaseLoggerSource, IDatabase<TConnection>
        where TConnection : DataConnection
    {
        /// <summary>
        /// Pending messages in arrival order; _queueSyncRoot guards it together with _checkTimer
        /// and _checkTimerBusy.
        /// </summary>
        private readonly List<QueuedMessage> _messageQueue = new List<QueuedMessage>();
        private readonly object _queueSyncRoot = new object();
        /// <summary>
        /// Reads hold it shared and each transactional run of queued writes holds it alone, so a
        /// read never overlaps a commit; recursion lets code running under the write lock call
        /// Select on the same thread.
        /// </summary>
        private readonly ReaderWriterLockSlim _transactionLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Supplies ids for writes queued with wait set, so they form a run of their own, apart
        /// from the id 0 writes.
        /// </summary>
        private readonly IdGenerator _waitIdGen = new IdGenerator(1);
        private Timer _checkTimer;

        /// <summary>
        /// True while a tick is handling a snapshot; a tick that fires meanwhile returns at once,
        /// and AddToQueue creates no new timer.
        /// </summary>
        private bool _checkTimerBusy;

        private string _providerName;
        private string _connectionString;

        protected QueuedDatabase(string providerName, string connectionString)
        {
            if (providerName == null)
            {
                throw new ArgumentNullException("providerName");
            }
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            ProviderName = providerName;
            ConnectionString = connectionString;

            LoggerName = "数据库";
        }

        #region IDatabase Members

        public string ProviderName
        {
            get { return _providerName; }
            set { _providerName = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public void Wait()
        {
            Wait(0);
        }

        /// <summary>
        /// Queues a marker behind every write already queued and blocks until the timer thread
        /// reaches it, then rethrows the error of the run that ended at the marker, if that run
        /// failed.
        /// </summary>
        public void Wait(long id)
        {
            var waiter = new WaitMarker();
            AddToQueue(id, waiter.Pulse);
            waiter.Wait();
        }

        /// <summary>
        /// Runs at once on a new connection under the read lock, so it waits for a run being
        /// committed but does not see writes still in the queue; errors are logged and rethrown.
        /// </summary>
        public T Select<T>(Func<TConnection, T> action)
        {
            try
            {
                _transactionLock.EnterReadLock();

                using (var db = CreateConnection())
                {
                    return action(db);
                }
            }
            catch (Exception ex)
            {
                this.LogError("读——出错", ex);
                throw;
            }
            finally
            {
                _transactionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Works like Select without a result and takes only the read lock.
        /// </summary>
        public void Init(Action<TConnection> action)
        {
            try
            {
                _transactionLock.EnterReadLock();

                using (var db = CreateConnection())
                {
                    action(db);
                }
            }
            catch (Exception ex)
            {
                this.LogError("读——出错", ex);
                throw;
            }
            finally
            {
                _transactionLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Queues the action with id 0 and returns before it runs, so an exception from the action
        /// rolls back its run and is logged on the timer thread; the caller sees it only through
        /// Wait.
        /// </summary>
        public void Update(Action<TConnection> action, Action commited = null)
        {
            if (commited != null)
            {
                throw new ArgumentOutOfRangeException(
                    "commited", 
                    "QueuedDatabase类不支持写入（Update方法）操作的提交后回调，请使用SimpleDatabase类。");
            }
            AddToQueue(action);
        }

        #endregion

        /// <summary>
        /// Each read and each run of writes opens its own connection through this and disposes it
        /// afterwards.
        /// </summary>
        protected abstract TConnection CreateConnection();

        /// <summary>
        /// These entity writes queue a call to the protected helpers below, which log and swallow
        /// their own errors, so a failing entity neither rolls back nor ends the run it belongs to.
        /// </summary>
        public void Insert<T>(T entity) where T : class
        {
            AddToQueue(c => Insert(c, entity));
        }

        public void InsertOrUpdate<T>(T entity) where T : class
        {
            AddToQueue(c => InsertOrUpdate(c, entity));
        }

        public void InsertWithIdentityOrUpdate<T>(T entity, Action<T> inserted = null) where T : class, IDatabaseEntity
        {
            AddToQueue(c => InsertWithIdentityOrUpdate(c, entity, inserted));
        }

        public void Delete<T>(T entity) where T : class
        {
            AddToQueue(c => Delete(c, entity));
        }

        public abstract void CreateTables();

        protected void Insert<T>(TConnection db, T entity)
            where T : class
        {
            try
            {
                db.Insert(entity);
            }
            catch (Exception ex)
            {
                this.LogError(string.Format("写入中——出错：\r\n{0}", entity), ex);
            }
        }

        protected void InsertOrUpdate<T>(TConnection db, T entity)
            where T : class
        {
            try
            {
                db.InsertOrReplace(entity);
            }
            catch (Exception ex)
            {
                this.LogError(string.Format("插入或更新中——出错：\r\n{0}", entity), ex);
            }
        }

        protected void InsertWithIdentityOrUpdate<T>(TConnection db, T entity, Action<T> inserted = null)
            where T : class, IDatabaseEntity
        {
            try
            {
                db.InsertWithIdentityOrUpdate(entity, inserted);
            }
            catch (Exception ex)
            {
                this.LogError(string.Format("插入并回填自增Id或更新中——出错：\r\n{0}", entity), ex);
            }
        }

        protected void Delete<T>(TConnection db, T entity)
            where T : class
        {
            try
            {
                db.Delete(entity);
            }
            catch (Exception ex)
            {
                this.LogError(string.Format("删除中——出错：\r\n{0}", entity), ex);
            }
        }

        /// <summary>
        /// With wait false the message gets id 0 and the call returns at once; with wait true it
        /// gets a new id, and a marker with the same id follows it, so id 0 writes queued ahead
        /// still commit first in their own transaction.
        /// </summary>
        protected void AddToQueue(Action<TConnection> value, bool wait = false)
        {
            long id = wait ? this._waitIdGen.GetLong() : 0;
            AddToQueue(id, value);
            if (wait)
            {
                Wait(id);
            }
        }

        /// <summary>
        /// Creates the timer only when none exists and no tick is running; it first fires after 200
        /// ms and then every 200 ms.
        /// </summary>
        private void AddToQueue(long id, Action<TConnection> value)
        {
            lock (this._queueSyncRoot)
            {
                this._messageQueue.Add(new QueuedMessage(id, value));

                if (this._checkTimerBusy || this._checkTimer != null)
                {
                    return;
                }
                var span = TimeSpan.FromMilliseconds(200);
                this._checkTimer = new Timer(this.CheckTimer_Elapsed, null, span, span);
            }
        }

        /// <summary>
        /// Takes the whole list under the lock and handles it without the lock, so new writes can
        /// queue meanwhile; the busy flag keeps ticks from overlapping, since the timer does not
        /// wait for a callback to finish.
        /// </summary>
        private void CheckTimer_Elapsed(object state)
        {
            QueuedMessage[] messages;
            lock (this._queueSyncRoot)
            {
                if (this._checkTimerBusy)
                {
                    return;
                }
                this._checkTimerBusy = true;
                messages = this._messageQueue.ToArray();
                this._messageQueue.Clear();
            }
            try
            {
                if (messages.Length > 0)
                {
                    this.HandleMessages(messages);
                }
                else
                {
                    // An empty tick means the queue has drained; the timer is disposed and
                    // AddToQueue makes a new one on the next write. A write queued since the
                    // snapshot keeps the timer for the next tick.
                    lock (this._queueSyncRoot)
                    {
                        if (this._checkTimer == null || this._messageQueue.Count > 0)
                        {
                            return;
                        }
                        this.LogDebug("数据库写入完毕，停止自动保存");
                        this._checkTimer.Dispose();
                        this._checkTimer = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors inside a run are caught in HandleMessages, so only errors outside a run
                // reach this point.
                this.LogError("写入线程——出错", ex);
            }
            finally
            {
                lock (this._queueSyncRoot)
                {
                    // Cleared in finally so that a failed tick does not block later ticks.
                    this._checkTimerBusy = false;
                }
            }
        }

        /// <summary>
        /// Walks the snapshot with one enumerator that HandleMessage and HandleWaitMessages also
        /// advance. For example, [w0, w0, M0, w0] runs both writes in one transaction, signals
        /// marker M0, then runs the last write in a second transaction and leaves the loop when the
        /// snapshot ends.
        /// </summary>
        private void HandleMessages(ICollection<QueuedMessage> messages)
        {
            this.LogDebug("开始执行写入线程（消息：{0}个）", messages.Count);

            var enumerator = messages.GetEnumerator();
            var hasMessage = enumerator.MoveNext();
            while (hasMessage)
            {
                var message = enumerator.Current;
                // The first message's id; the run goes on while the following ids match it.
                var id = message.Id;

                Exception exception = null;
                this._transactionLock.EnterWriteLock();
                try
                {
                    message = HandleMessage(enumerator, id);
                }
                catch (Exception ex)
                {
                    this.LogError("写入——出错", ex);
                    exception = ex;
                }
                finally
                {
                    this._transactionLock.ExitWriteLock();
                }
                // Null means the snapshot ended inside the run, so no marker is left to signal.
                if (message == null)
                {
                    break;
                }
                if (exception != null)
                {
                    // Steps past the unrun rest of the failed run to a marker or to the first
                    // message of another id.
                    message = HandleWaitMessages(enumerator, id);
                    if (message == null)
                    {
                        break;
                    }
                }

                // A run can stop at a marker or at a message of another id; only a marker is
                // signalled and stepped over, while the other message stays as Current for the
                // next pass.
                var waiter = message.Commited.Target as WaitMarker;
                if (waiter == null)
                {
                    continue;
                }
                // The marker receives the run's error, or null, before the pulse, so its Wait sees
                // the error once it wakes.
                waiter.SetException(exception);
                message.Commited(null);
                hasMessage = enumerator.MoveNext();
            }
        }

        private QueuedMessage HandleWaitMessages(IEnumerator<QueuedMessage> enumerator, long id)
        {
            var message = enumerator.Current;
            // Skips the rest of a failed run; a marker found on the way stops the skip even if its
            // id differs, and the first message of another id is handled next.
            while (message.Id == id)
            {
                if (!enumerator.MoveNext())
                {
                    return null;
                }

                message = enumerator.Current;
                var target = message.Commited.Target as WaitMarker;
                if (target != null)
                {
                    return message;
                }
            }
            return message;
        }

        /// <summary>
        /// Opens one connection and transaction for the run and invokes messages until it meets a
        /// marker, a new id or the end, then commits. A marker stops the run before it is invoked.
        /// Any exception rolls back the whole run and propagates with Current left at the failing
        /// message. Returns the message that stopped the run, or null at the end of the snapshot.
        /// </summary>
        private QueuedMessage HandleMessage(IEnumerator enumerator, long id)
        {
            var message = (QueuedMessage)enumerator.Current;

            bool process = true;
            using (var db = this.CreateConnection())
            {
                db.BeginTransaction();
                try
                {
                    while (true)
                    {
                        var target = message.Commited.Target as WaitMarker;
                        if (target != null)
                        {
                            break;
                        }

                        message.Commited(db);
                        process = enumerator.MoveNext();
                        if (!process)
                        {
                            break;
                        }
                        message = (QueuedMessage)enumerator.Current;

                        if (message.Id != id)
                        {
                            break;
                        }
                    }

                    db.CommitTransaction();
                }
                catch
                {
                    db.RollbackTransaction();
                    throw;
                }
            }

            if (!process)
            {
                return null;
            }

            return message;
        }

        /// <summary>
        /// Pairs a run id with the work to do; a message counts as a marker when its delegate's
        /// target is a WaitMarker.
        /// </summary>
        private class QueuedMessage
        {
            private readonly long _id;
            private readonly Action<TConnection> _commited;

            public QueuedMessage(long id, Action<TConnection> commited)
            {
                if (commited == null)
                {
                    throw new ArgumentNullException("commited");
                }

                this._id = id;
                this._commited = commited;
            }

            public long Id
            {
                get { return this._id; }
            }

            public Action<TConnection> Commited
            {
                get { return this._commited; }
            }
        }

        /// <summary>
        /// One per Wait call; Pulse takes a DataConnection it ignores so that it can stand in the
        /// queue as an Action&lt;TConnection&gt;.
        /// </summary>
        private class WaitMarker
        {
            private readonly SyncRoot _syncRoot = new SyncRoot();
            private Exception _exception;

            public void SetException(Exception exception)
            {
                this._exception = exception;
            }

            public void Pulse(DataConnection connection)
            {
                this._syncRoot.Pulse(null);
            }

            public void Wait()
            {
                this._syncRoot.Wait();
                if (this._exception != null)
                {
                    throw this._exception;
                }
            }
        }
    }
}
