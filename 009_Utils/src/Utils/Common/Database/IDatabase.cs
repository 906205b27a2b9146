/*
 * Declares a database facade over a LinqToDB DataConnection subtype: entity delete, insert and
 * upsert, plus callbacks that receive the connection for selects, initialization and updates, and
 * waits.
 */
using System;
using LinqToDB.Data;

namespace Utils.Common.Database
{
    /// <summary>
    /// Because TConnection is declared out, an IDatabase of a derived connection can be used as one
    /// of its base type.
    /// </summary>
    public interface IDatabase<out TConnection>
        where TConnection : DataConnection
    {
        string ProviderName { get; set; }
        string ConnectionString { get; set; }

        void Delete<T>(T entity)
            where T : class;

        void Insert<T>(T entity)
            where T : class;

        void InsertOrUpdate<T>(T entity)
            where T : class;

        /// <summary>
        /// T must implement IDatabaseEntity, which exposes a long Id.
        /// </summary>
        void InsertWithIdentityOrUpdate<T>(T entity, Action<T> inserted = null)
            where T : class, IDatabaseEntity;

        T Select<T>(Func<TConnection, T> action);
        void Init(Action<TConnection> action);
        void Update(Action<TConnection> action, Action commited = null);

        void Wait();
        void Wait(long id);

        void CreateTables();
    }
}
