// Stand-in of SQL Server Compact (System.Data.SqlServerCe): only the members this project calls.
// A .udb is an SQLite file here, opened through Mono.Data.Sqlite; the Password and Encrypt
// parts of the connection string are not used.
using System;
using System.Data.Common;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        private readonly SqliteConnection connection;

        public SqlCeConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // Only Data Source is taken; any other keyword, such as Max Database Size, which the
            // real SqlCeConnection honours, is dropped.
            string dataSource = builder.Keys.Cast<string>().Where(k => k.Equals("Data Source", StringComparison.OrdinalIgnoreCase)).Select(k => builder[k].ToString()).FirstOrDefault();
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dataSource, FailIfMissing = true }.ConnectionString);
        }

        public void Open() => connection.Open();

        public void Close() => connection.Close();

        public SqlCeCommand CreateCommand() => new SqlCeCommand(connection.CreateCommand());

        public void Dispose() => connection.Dispose();
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand command;

        internal SqlCeCommand(SqliteCommand command) { this.command = command; }

        public string CommandText { get => command.CommandText; set => command.CommandText = value; }

        public object ExecuteScalar() => command.ExecuteScalar();

        public SqlCeDataReader ExecuteReader() => new SqlCeDataReader(command.ExecuteReader());

        public void Dispose() => command.Dispose();
    }

    public sealed class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteDataReader reader) { this.reader = reader; }

        public bool Read() => reader.Read();

        public object this[int ordinal] => reader[ordinal];

        public void Dispose() => reader.Dispose();
    }
}
