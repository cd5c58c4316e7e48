// Stand-in for Microsoft's System.Data.SqlServerCe (SQL Server Compact runs only on Windows and
// no registry here serves it): the members the program calls, handing the work on to SQLite
// through Mono.Data.Sqlite. The connection string is SQLite's ("Data Source=<file>").
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Unlike the real SqlCeConnection, this class is no DbConnection and not IDisposable, so it
    /// cannot stand in a using block.
    /// </summary>
    public class SqlCeConnection
    {
        internal readonly SqliteConnection Sqlite;

        public SqlCeConnection(string connectionString)
        {
            Sqlite = new SqliteConnection(connectionString);
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }

        public SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(Sqlite.BeginTransaction());
        }
    }

    public class SqlCeTransaction
    {
        internal readonly SqliteTransaction Sqlite;

        internal SqlCeTransaction(SqliteTransaction transaction)
        {
            Sqlite = transaction;
        }

        public void Commit()
        {
            Sqlite.Commit();
        }
    }

    public class SqlCeCommand
    {
        private readonly SqliteCommand command;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            command = new SqliteCommand(commandText, connection.Sqlite);
        }

        public SqlCeTransaction Transaction
        {
            // Setting null throws NullReferenceException here, whereas the real SqlCeCommand
            // accepts a null transaction.
            set { command.Transaction = value.Sqlite; }
        }

        public SqlCeParameterCollection Parameters
        {
            get { return new SqlCeParameterCollection(command.Parameters); }
        }

        public DbDataReader ExecuteReader()
        {
            return command.ExecuteReader();
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal SqlCeParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public void AddWithValue(string parameterName, object value)
        {
            parameters.AddWithValue(parameterName, value);
        }
    }
}
