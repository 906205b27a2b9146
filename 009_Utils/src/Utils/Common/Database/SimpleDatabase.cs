/*
 * Runs every read and write at once on the caller's thread, each on a new connection from
 * CreateConnection that is disposed after the call. A ReaderWriterLockSlim lets reads run
 * together, while each write holds it alone. Single-entity writes go through CoreUpdate without a
 * transaction. Update wraps its action in one and then calls its commit callback. Errors are
 * logged and rethrown to the caller.
 */
using System;
using System.Threading;

using LinqToDB;
using LinqToDB.Data;

using Utils.Common.Logging;

namespace Utils.Common.Database
{
    public abstract class SimpleDatabase<TConnection> : BaseLoggerSource, IDatabase<TConnection>
        where TConnection : DataConnection
    {
        /// <summary>
        /// Recursion lets an action running under the write lock call Select, Init or another write
        /// on the same thread without deadlocking.
        /// </summary>
        private readonly ReaderWriterLockSlim _transactionLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private string _providerName;
        private string _connectionString;

        protected SimpleDatabase(string providerName, string connectionString)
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

        public void Delete<T>(T entity) where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            CoreUpdate(c => c.Delete(entity), null, false);
        }

        public void Insert<T>(T entity) where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            CoreUpdate(c => c.Insert(entity), null, false);
        }

        public void InsertOrUpdate<T>(T entity) where T : class
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            CoreUpdate(c => c.InsertOrReplace(entity), null, false);
        }

        /// <summary>
        /// As with the extension of the same name, an Id of zero inserts and writes back the
        /// identity, and any other Id updates; no transaction is begun.
        /// </summary>
        public void InsertWithIdentityOrUpdate<T>(T entity, Action<T> inserted = null)
            where T : class, IDatabaseEntity
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            CoreUpdate(c => c.InsertWithIdentityOrUpdate(entity, inserted), null, false);
        }

        public T Select<T>(Func<TConnection, T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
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

        public void Init(Action<TConnection> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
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
        /// The commit callback runs only after CommitTransaction succeeds, still under the write
        /// lock; if the action throws, the transaction is rolled back, the callback is skipped and
        /// the error reaches the caller.
        /// </summary>
        public void Update(Action<TConnection> action, Action commited = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            CoreUpdate(action, commited, true);
        }

        /// <summary>
        /// There is no queue to drain; it takes and releases the read lock, so it returns once any
        /// write in progress has finished, and it opens a connection as well.
        /// </summary>
        public void Wait()
        {
            Init(c => { });
        }

        /// <summary>
        /// The id is ignored.
        /// </summary>
        public void Wait(long id)
        {
            Wait();
        }

        #endregion

        protected abstract TConnection CreateConnection();

        public abstract void CreateTables();

        private void CoreUpdate(Action<TConnection> action, Action commited, bool tran)
        {
            try
            {
                _transactionLock.EnterWriteLock();

                using (var db = CreateConnection())
                {
                    try
                    {
                        if (tran)
                        {
                            db.BeginTransaction();
                        }

                        action(db);

                        if (tran)
                        {
                            db.CommitTransaction();
                        }

                        if (commited != null)
                        {
                            commited();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged, and a rollback is attempted only when a transaction
                        // was begun, before the error is rethrown.
                        this.LogError("写——出错", ex);
                        if (tran)
                        {
                            db.RollbackTransaction();
                        }
                        throw;
                    }
                }
            }
            finally
            {
                // Released in finally so that a failing write still frees the lock for other
                // threads.
                _transactionLock.ExitWriteLock();
            }
        }
    }
}
