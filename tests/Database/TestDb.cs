using System;

using LinqToDB;
using LinqToDB.Data;

namespace Tests.Database
{
    /// <summary>
    /// Gives each test its own database on the private MariaDB server that tests/db.sh starts; the
    /// server's connection string comes from the environment variable OBVENO_DB.
    /// </summary>
    internal static class TestDb
    {
        public const string Provider = ProviderName.MariaDB10MySqlConnector;

        public static string Create()
        {
            var cs = Environment.GetEnvironmentVariable("OBVENO_DB")
                ?? throw new InvalidOperationException("OBVENO_DB is not set: start the server with tests/db.sh (see README).");
            var name = "t" + Guid.NewGuid().ToString("N").Substring(0, 16);
            using (var db = new DataConnection(Provider, cs))
                db.Execute("CREATE DATABASE " + name);
            return new MySqlConnector.MySqlConnectionStringBuilder(cs) { Database = name }.ConnectionString;
        }
    }
}
