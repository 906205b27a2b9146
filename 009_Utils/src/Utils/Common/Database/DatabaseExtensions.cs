/*
 * Extension methods that save entities keyed by an Int64 Id, where an Id of zero marks a new row.
 * The single-entity form works on an open DataConnection and picks insert or update for each
 * entity. The collection form runs it for every entity inside one IDatabase.Update call and hands
 * the newly inserted ones to a callback afterwards.
 */
using System;
using System.Collections.Generic;

using LinqToDB;
using LinqToDB.Data;

namespace Utils.Common.Database
{
    public static class DatabaseExtensions
    {
        public static void InsertWithIdentityOrUpdate<TConnection, TEntity>(this TConnection connection, TEntity entity, Action<TEntity> inserted = null)
            where TConnection : DataConnection
            where TEntity : class, IDatabaseEntity
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // For example, an entity with Id 0 is inserted and the generated key, say 17, is
            // written back before the callback sees it; an entity whose Id is already 17 updates
            // the existing row instead.
            if (entity.Id == 0)
            {
                var id = connection.InsertWithInt64Identity(entity);
                entity.Id = id;
                if (inserted != null)
                {
                    inserted(entity);
                }
            }
            else
            {
                connection.Update(entity);
            }
        }

        public static void InsertOrUpdate<TDatabase, TEntity>(this TDatabase database, IEnumerable<TEntity> entities, Action<IEnumerable<TEntity>> inserted = null)
            where TDatabase : IDatabase<DataConnection>
            where TEntity : class, IDatabaseEntity
        {
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            // Collects only the entities that were inserted, in input order, and reaches the
            // callback through Update's commit step; that commit callback is never null, so an
            // IDatabase whose Update refuses one, as QueuedDatabase does, throws here.
            var list = new List<TEntity>();
            database.Update(
                c =>
                {
                    foreach (var item in entities)
                    {
                        c.InsertWithIdentityOrUpdate(item, list.Add);
                    }
                },
                () =>
                {
                    if (inserted != null)
                    {
                        inserted(list);
                    }
                });
        }
    }
}
