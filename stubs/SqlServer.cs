// Stand-in for SQL Server: an ADO.NET provider that runs the project's T-SQL on a SQLite file
// through Mono.Data.Sqlite, dropping the "dbo." prefix and turning "+" between strings into "||".
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Stubs
{
    public class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection()
        {
            return new SqliteConnection();
        }
        public override DbCommand CreateCommand()
        {
            return new SqlServerCommand();
        }
        public override DbParameter CreateParameter()
        {
            return new SqliteParameter();
        }
        public override DbDataAdapter CreateDataAdapter()
        {
            return new SqlServerDataAdapter();
        }
    }

    public class SqlServerDataAdapter : DbDataAdapter
    {
    }

    // SqliteCommand is sealed: this wraps one and translates CommandText when it executes.
    public class SqlServerCommand : DbCommand
    {
        private SqliteCommand inner = new SqliteCommand();

        public override string CommandText { get; set; }
        /// <summary>
        /// CommandTimeout and CommandType are stored but never passed to the inner command, so a
        /// StoredProcedure command still runs as text, unlike SqlCommand.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection
        {
            get { return inner.Connection; }
            set { inner.Connection = (SqliteConnection)value; }
        }
        protected override DbParameterCollection DbParameterCollection
        {
            get { return inner.Parameters; }
        }
        protected override DbTransaction DbTransaction
        {
            get { return inner.Transaction; }
            set { inner.Transaction = (SqliteTransaction)value; }
        }

        private SqliteCommand Translated()
        {
            // Every "+" and "dbo." is replaced, including inside string literals, and "+" between
            // numbers becomes concatenation where SQL Server would add.
            inner.CommandText = CommandText.Replace("dbo.", "").Replace("+", "||");
            return inner;
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Translated().ExecuteReader(behavior);
        }
        public override int ExecuteNonQuery()
        {
            return Translated().ExecuteNonQuery();
        }
        public override object ExecuteScalar()
        {
            return Translated().ExecuteScalar();
        }
        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }
        public override void Cancel()
        {
            inner.Cancel();
        }
        public override void Prepare()
        {
        }
    }
}
