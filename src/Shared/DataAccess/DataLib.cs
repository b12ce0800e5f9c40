/*
 * Every call without a transaction opens its own Npgsql connection and disposes it before
 * returning, so no connection is kept between calls. Overloads taking an IDbTransaction run on
 * that transaction's connection and leave committing and closing to the caller. Results come back
 * as a filled DataTable, a first DataRow, a scalar or an affected-row count.
 */
using System;
using System.Data;
using Npgsql;

namespace Bralerio.Shared.DataAccess
{
    /// <summary>
    /// Holds the PostgreSQL connection string and runs the DAL's SQL. Values are passed in order
    /// and bound as parameters @p0, @p1 and so on.
    /// </summary>
    public class DataLib
    {
        /// <summary>
        /// Set once in the constructor; every connection this class opens uses it.
        /// </summary>
        private readonly string connectionString;

        public DataLib(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public string ConnectionString
        {
            get { return connectionString; }
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it; the calls below wrap
        /// it in using.
        /// </summary>
        public NpgsqlConnection OpenConnection()
        {
            NpgsqlConnection connection = new NpgsqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        public DataTable GetDataTable(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = OpenConnection())
            {
                // The adapter fills the whole table before the using block closes the connection,
                // so the returned DataTable stays usable afterwards.
                return GetDataTable(CreateCommand(connection, null, sql, values));
            }
        }

        public DataTable GetDataTable(IDbTransaction transaction, string sql, params object[] values)
        {
            // CreateCommand casts transaction.Connection to NpgsqlConnection, so only Npgsql
            // transactions work here; any other IDbTransaction throws InvalidCastException.
            return GetDataTable(CreateCommand(transaction.Connection, transaction, sql, values));
        }

        /// <summary>
        /// The first row of the result; null where there is none.
        /// </summary>
        public DataRow GetDataRow(string sql, params object[] values)
        {
            DataTable table = GetDataTable(sql, values);
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        public object ExecuteScalar(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = OpenConnection())
            {
                // As in ADO.NET, ExecuteScalar gives null where no row comes back and DBNull.Value
                // where the first column is SQL NULL.
                return CreateCommand(connection, null, sql, values).ExecuteScalar();
            }
        }

        public object ExecuteScalar(IDbTransaction transaction, string sql, params object[] values)
        {
            return CreateCommand(transaction.Connection, transaction, sql, values).ExecuteScalar();
        }

        public int ExecuteNonQuery(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = OpenConnection())
            {
                // Returns the number of rows affected.
                return CreateCommand(connection, null, sql, values).ExecuteNonQuery();
            }
        }

        public int ExecuteNonQuery(IDbTransaction transaction, string sql, params object[] values)
        {
            return CreateCommand(transaction.Connection, transaction, sql, values).ExecuteNonQuery();
        }

        private static DataTable GetDataTable(NpgsqlCommand command)
        {
            DataTable table = new DataTable();
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }

        private static NpgsqlCommand CreateCommand(IDbConnection connection, IDbTransaction transaction, string sql, object[] values)
        {
            // A null transaction casts to null, which leaves the command outside any transaction.
            NpgsqlCommand command = new NpgsqlCommand(sql, (NpgsqlConnection)connection, (NpgsqlTransaction)transaction);
            for (int i = 0; i < values.Length; i++)
            {
                // Names are "p" plus the position, so the third value binds @p2 and the SQL must
                // use the same numbering. Nulls go in as DBNull.Value, the ADO.NET marker for SQL
                // NULL.
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}
