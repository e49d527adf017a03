using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.Json;
using System.Threading;
using Npgsql;

namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// One connection to a named database, with at most one open transaction. The access most
    /// recently opened in the current call is the ambient one that the link DAOs work on.
    /// </summary>
    public class Access : IDisposable
    {
        private static readonly AsyncLocal<Access> _current = new AsyncLocal<Access>();

        private static readonly Lazy<Dictionary<string, string>> _connectionStrings = new Lazy<Dictionary<string, string>>(
            () => JsonSerializer.Deserialize<Dictionary<string, string>>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "connections.json"))));

        private readonly NpgsqlConnection _connection;
        private readonly Access _previous;
        private NpgsqlTransaction _transaction;

        private Access(string connectionString)
        {
            _connection = new NpgsqlConnection(connectionString);
            _connection.Open();
            _previous = _current.Value;
            _current.Value = this;
        }

        internal static Access Current => _current.Value;

        /// <summary>
        /// The rows of the last Query, for DataBroker to read.
        /// </summary>
        internal IList<OrderedDictionary<string, object>> LastResult { get; private set; }

        /// <summary>
        /// Opens the database that connections.json, beside the program, names under this name.
        /// </summary>
        public static Access NewAccess(string name)
        {
            return new Access(_connectionStrings.Value[name]);
        }

        public void BeginTransaction()
        {
            BeginTransaction(IsolationLevel.ReadCommitted);
        }

        public void BeginTransaction(IsolationLevel isolationLevel)
        {
            _transaction = _connection.BeginTransaction(isolationLevel);
        }

        public void CommitTransaction()
        {
            _transaction.Commit();
            _transaction = null;
        }

        /// <summary>
        /// Rolls back the open transaction; where none was begun, nothing happens.
        /// </summary>
        public void RollbackTransaction()
        {
            _transaction?.Rollback();
            _transaction = null;
        }

        public int ExecuteCommand(string sql, Parameters parameters, int timeout)
        {
            using (var command = CreateCommand(sql, parameters, timeout))
            {
                return command.ExecuteNonQuery();
            }
        }

        public void Query(string sql, Parameters parameters)
        {
            LastResult = Read(sql, parameters, 30);
        }

        /// <summary>
        /// Reads every row as its columns in order, by name regardless of case; where two columns
        /// share a name, the first counts. A NULL column reads as null.
        /// </summary>
        internal IList<OrderedDictionary<string, object>> Read(string sql, Parameters parameters, int timeout)
        {
            var rows = new List<OrderedDictionary<string, object>>();
            using (var command = CreateCommand(sql, parameters, timeout))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new OrderedDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (var i = 0; i < reader.FieldCount; i++)
                        row.TryAdd(reader.GetName(i), reader.IsDBNull(i) ? null : reader.GetValue(i));
                    rows.Add(row);
                }
            }
            return rows;
        }

        private NpgsqlCommand CreateCommand(string sql, Parameters parameters, int timeout)
        {
            var command = new NpgsqlCommand(sql, _connection, _transaction) { CommandTimeout = timeout };
            foreach (var parameter in parameters)
                command.Parameters.AddWithValue(parameter.Key, Column.ToDatabase(parameter.Value));
            return command;
        }

        public void Dispose()
        {
            _transaction?.Dispose();
            _connection.Dispose();
            _current.Value = _previous;
        }
    }
}
