/*
 * Supplies a throwaway PostgreSQL database for all test classes in the "Database" collection.
 * DatabaseFixture creates a uniquely named database, loads Schema.sql into it and drops it when
 * xUnit disposes the fixture. DatabaseTest runs before every test: it sets the culture, picks up
 * the fixture's DataLib and truncates every table, restarting identities. Sql and D give tests
 * short forms for raw statements and day-first dates.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using Bralerio.Shared.DataAccess;
using Npgsql;
using Xunit;

namespace Bralerio.Tests
{
    /// <summary>
    /// Makes a fresh database from the shipped schema on the server that BRALERIO_TEST_DB names
    /// (a connection string), and drops it afterwards.
    /// </summary>
    public class DatabaseFixture : IDisposable
    {
        private readonly string serverConnectionString;
        /// <summary>
        /// A new GUID per fixture keeps parallel or leftover runs from colliding on the database
        /// name.
        /// </summary>
        public readonly string DatabaseName = "bralerio_test_" + Guid.NewGuid().ToString("N");
        public readonly DataLib DataLib;

        public DatabaseFixture()
        {
            serverConnectionString = Environment.GetEnvironmentVariable("BRALERIO_TEST_DB")
                ?? "Host=127.0.0.1;Username=postgres;Password=postgres;Database=postgres";
            new DataLib(serverConnectionString).ExecuteNonQuery("create database " + DatabaseName);
            // Pooling is off, so no idle pooled connections to the test database linger.
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(serverConnectionString) { Database = DatabaseName, Pooling = false };
            DataLib = new DataLib(builder.ConnectionString);
            // Schema.sql must be copied next to the test assembly, and it runs as one batch
            // against the new database.
            DataLib.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")));
        }

        public DataLib ServerDataLib
        {
            // Each read builds a new DataLib on the server connection string, not on the test
            // database.
            get { return new DataLib(new NpgsqlConnectionStringBuilder(serverConnectionString) { Pooling = false }.ConnectionString); }
        }

        public void Dispose()
        {
            // WITH (FORCE) makes PostgreSQL end any sessions still open on the database, so the
            // drop does not fail on them.
            new DataLib(serverConnectionString).ExecuteNonQuery("drop database if exists " + DatabaseName + " with (force)");
        }
    }

    /// <summary>
    /// Every class in this collection shares one fixture instance. xUnit runs the collection's
    /// tests one at a time, which the per-test truncate depends on.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }

    /// <summary>
    /// Empties every table before each test and reads dates day first, as the BL does.
    /// </summary>
    [Collection("Database")]
    public abstract class DatabaseTest
    {
        protected readonly DatabaseFixture Fixture;
        protected readonly DataLib Db;

        protected DatabaseTest(DatabaseFixture fixture)
        {
            // en-IN reads dates day first, matching the dd/MM strings used by the tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-IN");
            Fixture = fixture;
            Db = fixture.DataLib;
            // Truncates each table in the current schema and restarts identities, so keys start at
            // 1 in every test.
            Db.ExecuteNonQuery("do $$ declare t text; begin for t in select tablename from pg_tables where schemaname = current_schema() loop " +
                "execute 'truncate ' || quote_ident(t) || ' restart identity'; end loop; end $$");
        }

        protected void Sql(string sql, params object[] values)
        {
            Db.ExecuteNonQuery(sql, values);
        }

        protected static DateTime D(string dayFirst)
        {
            // Parses with the invariant culture, so the result does not depend on the culture set
            // above.
            return DateTime.ParseExact(dayFirst, "dd/MM/yyyy", CultureInfo.InvariantCulture);
        }
    }
}
