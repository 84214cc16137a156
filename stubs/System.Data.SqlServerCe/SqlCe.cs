// Stand-in for Microsoft SQL Server Compact 4.0 (System.Data.SqlServerCe), which the file-sync agent's local cache
// (015 LocalDB) opens through DbProviderFactories under the invariant name "System.Data.SqlServerCe.4.0".
// Only the members LocalDB calls; the work is handed on to SQLite through Mono.Data.Sqlite. The store's password is
// not applied (the SQLite build here has no encryption). The agent's config registers this factory.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection() { return new SqlCeConnection(); }
        public override DbCommand CreateCommand() { return new SqlCeCommand(); }
        /// <summary>
        /// The parameter handed out is a SqliteParameter, not the SqlCeParameter that SQL Server
        /// Compact's factory gives.
        /// </summary>
        public override DbParameter CreateParameter() { return new SqliteParameter(); }
    }

    public class SqlCeException : DbException
    {
        public SqlCeException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>Creates the store file named by a SQL Server Compact connection string.</summary>
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString) { this.connectionString = connectionString; }

        public void CreateDatabase()
        {
            string path = SqlCeConnection.DataSourceOf(connectionString);
            if (File.Exists(path))
                throw new SqlCeException("The database file already exists: " + path);
            try { SqliteConnection.CreateFile(path); }
            catch (Exception ex) { throw new SqlCeException(ex.Message, ex); }
        }

        public void Dispose() { }
    }

    public sealed class SqlCeConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        private string connectionString;

        /// <summary>The SQL Server Compact form ("DataSource=...;Password=...") is kept; SQLite gets the file only.</summary>
        public override string ConnectionString
        {
            get { return connectionString; }
            // The Password part never reaches SQLite, so the store is neither encrypted nor opened
            // against it as SQL Server Compact would do; only the file path and Version=3 are
            // passed on.
            set { connectionString = value; Inner.ConnectionString = "Data Source=" + DataSourceOf(value) + ";Version=3"; }
        }

        internal static string DataSourceOf(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object source;
            if (!builder.TryGetValue("DataSource", out source) && !builder.TryGetValue("Data Source", out source))
                throw new SqlCeException("The connection string names no data source.");
            return (string)source;
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        /// <summary>
        /// The isolation level is ignored and SQLite's default transaction is begun, where SQL
        /// Server Compact applies the level asked for.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Inner.BeginTransaction(); }
        protected override DbCommand CreateDbCommand() { return new SqlCeCommand { Connection = this }; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeCommand : DbCommand
    {
        /// <summary>SQL Server Compact's catalogue view, answered from SQLite's own.</summary>
        private static readonly Regex InformationSchemaTables = new Regex(@"\binformation_schema\.tables\b", RegexOptions.IgnoreCase);
        private const string SqliteTables = "(SELECT name AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'TABLE' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%')";
        /// <summary>SQL Server Compact's identity column; in SQLite an INTEGER PRIMARY KEY numbers itself.</summary>
        private static readonly Regex IdentityColumn = new Regex(@"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);

        private readonly SqliteCommand inner = new SqliteCommand();
        private SqlCeConnection connection;

        public override string CommandText
        {
            get { return inner.CommandText; }
            // Unlike SQL Server Compact, the text is rewritten before SQLite sees it:
            // INFORMATION_SCHEMA.TABLES becomes a subquery over sqlite_master, and INT
            // IDENTITY(seed, step) becomes INTEGER, so the seed and step are dropped.
            set { inner.CommandText = value == null ? null : IdentityColumn.Replace(InformationSchemaTables.Replace(value, SqliteTables), "INTEGER"); }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; inner.Connection = connection == null ? null : connection.Inner; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return inner.Transaction; }
            set { inner.Transaction = (SqliteTransaction)value; }
        }

        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }
        public override void Cancel() { inner.Cancel(); }
        public override void Prepare() { inner.Prepare(); }
        public override int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return inner.ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return inner.ExecuteReader(behavior); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
