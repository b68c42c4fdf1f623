// Stand-in for the Jet OLE DB engine (Microsoft.Jet.OLEDB.4.0), which this platform cannot have:
// the System.Data.OleDb members that Form1 calls, handing the SQL on to SQLite (Mono.Data.Sqlite)
// on the file that the connection string's Data Source names.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private SqliteConnection connection;

        public string ConnectionString { get; set; }

        /// <summary>
        /// Opens the Data Source file, its backslashes turned into this platform's separators. As
        /// with Jet, a missing file fails instead of being made.
        /// </summary>
        public void Open()
        {
            var cs = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            string file = ((string)cs["Data Source"]).Replace('\\', Path.DirectorySeparatorChar);
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, FailIfMissing = true }.ConnectionString);
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(connection.CreateCommand());
        }
    }

    public class OleDbCommand
    {
        private readonly SqliteCommand command;

        internal OleDbCommand(SqliteCommand command)
        {
            this.command = command;
            Parameters = new OleDbParameterCollection(command.Parameters);
        }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public OleDbParameterCollection Parameters { get; }

        /// <summary>
        /// The number of rows the statement changed.
        /// </summary>
        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// SQLite gives integers as long; Jet gives COUNT(*) as an int.
        /// </summary>
        public object ExecuteScalar()
        {
            object value = command.ExecuteScalar();
            return value is long n ? (object)checked((int)n) : value;
        }
    }

    /// <summary>
    /// Jet binds parameters by position; SQLite binds them here by name, which is the same for SQL
    /// whose parameters are added in the order they appear.
    /// </summary>
    public class OleDbParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal OleDbParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public void AddWithValue(string parameterName, object value)
        {
            parameters.AddWithValue(parameterName, value);
        }
    }
}
