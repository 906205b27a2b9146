/*
 * Runs the shared database helpers against a fresh MariaDB database per test. It does this through
 * two small subclasses whose connections carry a mapping schema that shortens SettingsItem.Name.
 * One test checks batch insert-or-update on the direct database; the other checks that queued
 * writes keep their order and that a failing write does not stop later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;

using Utils.Common.Database;

using Xunit;

namespace Tests.Database
{
    /// <summary>009's SimpleDatabase, QueuedDatabase, DatabaseExtensions and SettingsItem on MariaDB.</summary>
    public class UtilsDatabaseTests
    {
        /// <summary>
        /// The tests read a nonzero Id as proof that an insert filled it.
        /// </summary>
        [Table("Note")]
        public class Note : IDatabaseEntity
        {
            [PrimaryKey, Identity] public long Id { get; set; }
            [Column] public string Text { get; set; }
        }

        /// <summary>
        /// Mapped to a table that Create never makes, so any statement on it fails on the server.
        /// </summary>
        [Table("Missing")]
        public class Missing
        {
            [Column] public int Value { get; set; }
        }

        // MariaDB keys are at most 3072 bytes, so the subclass maps the setting name shorter.
        private static readonly MappingSchema Schema = new FluentMappingBuilder(new MappingSchema())
            .Entity<SettingsItem>().Property(s => s.Name).HasLength(190).Build().MappingSchema;

        private static void Create(DataConnection c)
        {
            c.CreateTable<SettingsItem>();
            c.CreateTable<Note>();
        }

        private sealed class Simple : SimpleDatabase<DataConnection>
        {
            public Simple(string cs) : base(TestDb.Provider, cs) { }
            /// <summary>
            /// Each connection gets Schema, so the 190-character name applies to table creation
            /// too.
            /// </summary>
            protected override DataConnection CreateConnection() => new DataConnection(ProviderName, ConnectionString, Schema);
            public override void CreateTables() => Update(Create);
        }

        private sealed class Queued : QueuedDatabase<DataConnection>
        {
            public Queued(string cs) : base(TestDb.Provider, cs) { }
            protected override DataConnection CreateConnection() => new DataConnection(ProviderName, ConnectionString, Schema);
            public override void CreateTables() => Init(Create);
            /// <summary>
            /// Called through Task.Run so that, if the queue stalled after the failure, the test
            /// sees a timeout instead of hanging.
            /// </summary>
            public void UpdateAndWait(Action<DataConnection> action) => AddToQueue(action, true);
        }

        [Fact]
        public void SimpleDatabase_BatchInsertOrUpdateReportsOnlyNewRowsWithTheirIds()
        {
            var db = new Simple(TestDb.Create());
            db.CreateTables();
            var first = new Note { Text = "a" };
            db.InsertWithIdentityOrUpdate(first);
            first.Text = "a2";
            IEnumerable<Note> inserted = null;

            // first already has an Id and is updated; only the new "b" row reaches the callback,
            // with its generated Id.
            db.InsertOrUpdate(new[] { first, new Note { Text = "b" } }, list => inserted = list);

            Assert.NotEqual(0, inserted.Single().Id);
            Assert.Equal(new[] { "a2", "b" }, db.Select(c => c.GetTable<Note>().OrderBy(n => n.Id).Select(n => n.Text).ToArray()));
        }

        [Fact]
        public void QueuedDatabase_WritesInOrderAndGoesOnAfterAFailedWrite()
        {
            var db = new Queued(TestDb.Create());
            db.CreateTables();
            db.InsertOrUpdate(new SettingsItem { Name = "k", Value = "1" });
            // Both writes target key "k"; the later value must win, which relies on queue order.
            db.InsertOrUpdate(new SettingsItem { Name = "k", Value = "2" });
            var note = new Note { Text = "n" };
            db.InsertWithIdentityOrUpdate(note);
            db.Wait();
            Assert.Equal("2", db.Select(c => c.GetTable<SettingsItem>().Single().Value));
            Assert.NotEqual(0, note.Id);

            db.Update(c => c.GetTable<Missing>().Delete());
            var next = Task.Run(() => db.UpdateAndWait(c => c.Insert(new Note { Text = "after" })));

            Assert.True(next.Wait(TimeSpan.FromSeconds(20)), "the write after the failed one was dropped");
            // Two notes: "n" and the one written after the failure.
            Assert.Equal(2, db.Select(c => c.GetTable<Note>().Count()));
        }
    }
}
