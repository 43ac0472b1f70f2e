// Stand-in for System.Data.OracleClient (an Oracle database server can't be had here): the members FieldUpdater
// calls, handing on to SQLite through Mono.Data.Sqlite. Its connection string is SQLite's ("Data Source=path").
using System;
using Mono.Data.Sqlite;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        public OracleConnection(string connectionString)
        {
            Connection = new SqliteConnection(connectionString);
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public sealed class OracleCommand
    {
        internal readonly SqliteCommand Command;

        public OracleCommand(string commandText, OracleConnection connection)
        {
            Command = new SqliteCommand(commandText, connection.Connection);
            Parameters = new OracleParameterCollection(Command);
        }

        public OracleParameterCollection Parameters { get; private set; }
    }

    public sealed class OracleParameterCollection
    {
        private readonly SqliteCommand command;

        internal OracleParameterCollection(SqliteCommand command)
        {
            this.command = command;
        }

        /// <summary>
        /// Returns nothing in this stub, unlike System.Data.OracleClient, whose AddWithValue
        /// returns the added OracleParameter.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            command.Parameters.AddWithValue(parameterName, value);
        }
    }

    public sealed class OracleDataAdapter
    {
        private readonly OracleCommand command;

        public OracleDataAdapter(OracleCommand command)
        {
            this.command = command;
        }

        public int Fill(DataTable dataTable)
        {
            return new SqliteDataAdapter(command.Command).Fill(dataTable);
        }
    }
}
