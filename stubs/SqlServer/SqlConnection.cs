// Stand-in for Microsoft.Data.SqlClient.SqlConnection: a SQL Server connection string opens a
// session on the local PostgreSQL (database of the same name; "master" is PostgreSQL's "postgres").
// Host, port and the default role come from the environment variable SQLSERVER_STANDIN_PG
// (an Npgsql connection string, default Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres);
// the Server/Data Source named in the connection string is never dialled.
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;
using Microsoft.Data.SqlClient.TSql;

namespace Microsoft.Data.SqlClient
{
    public sealed class SqlConnection : DbConnection
#if NETFRAMEWORK
        , IAsyncDisposable
#endif
    {
        public const string EnvironmentVariable = "SQLSERVER_STANDIN_PG";
        public const string DefaultPostgres = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

        static SqlConnection()
        {
            // SQL Server's datetime/datetime2 carry no time zone: read and write DateTime as
            // PostgreSQL "timestamp without time zone" whatever its Kind.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        private string _connectionString = string.Empty;
        private string _database = "master";
        internal NpgsqlConnection Pg;
        internal SqlTransaction CurrentTransaction;
        internal bool HoldsSessionLocks;

        public SqlConnection() { }
        public SqlConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value ?? string.Empty;
                var b = new SqlConnectionStringBuilder(_connectionString);
                _database = string.IsNullOrEmpty(b.InitialCatalog) ? "master" : b.InitialCatalog;
            }
        }

        public override string Database => _database;
        public override string DataSource => new SqlConnectionStringBuilder(_connectionString).DataSource;
        public override string ServerVersion => "16.00.1000";
        public override ConnectionState State => Pg != null && Pg.State == ConnectionState.Open ? ConnectionState.Open : ConnectionState.Closed;
        public override int ConnectionTimeout => new SqlConnectionStringBuilder(_connectionString).ConnectTimeout;
        public Guid ClientConnectionId { get; } = Guid.NewGuid();

        internal static string PgDatabaseName(string sqlServerName) =>
            string.Equals(sqlServerName, "master", StringComparison.OrdinalIgnoreCase) ? "postgres" : sqlServerName;

        internal static string BuildPgConnectionString(string sqlConnectionString, string database)
        {
            var sql = new SqlConnectionStringBuilder(sqlConnectionString ?? string.Empty);
            var pg = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable(EnvironmentVariable) ?? DefaultPostgres);
            if (string.IsNullOrEmpty(pg.Host)) pg.Host = "127.0.0.1";
            if (!sql.IntegratedSecurity && !string.IsNullOrEmpty(sql.UserID))
            {
                pg.Username = sql.UserID;
                pg.Password = sql.Password;
            }
            pg.Database = PgDatabaseName(database);
            pg.SearchPath = "dbo,public";
            pg.Timeout = Math.Max(1, Math.Min(sql.ConnectTimeout, 1024));
            pg.Pooling = sql.Pooling;
            pg.MaxPoolSize = Math.Max(sql.MaxPoolSize, 1);
            pg.ApplicationName = string.IsNullOrEmpty(sql.ApplicationName) ? "SqlClient stand-in" : sql.ApplicationName;
            pg.IncludeErrorDetail = true;
            return pg.ConnectionString;
        }

        public override void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            Pg = OpenPg(_connectionString, _database);
        }

        internal static NpgsqlConnection OpenPg(string sqlConnectionString, string database)
        {
            var conn = new NpgsqlConnection(BuildPgConnectionString(sqlConnectionString, database));
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                conn.Dispose();
                throw ErrorMap.ToSqlException(ex, database);
            }
            try
            {
                ServerSetup.Ensure(conn);
            }
            catch (Exception ex)
            {
                conn.Dispose();
                throw ErrorMap.ToSqlException(ex, database);
            }
            return conn;
        }

        public override Task OpenAsync(CancellationToken cancellationToken)
        {
            Open();
            return Task.CompletedTask;
        }

        public override void Close()
        {
            if (Pg == null) return;
            try
            {
                // A session-owned application lock ends with its session, as on SQL Server; the
                // pooled PostgreSQL session would otherwise keep it.
                if (HoldsSessionLocks && Pg.State == ConnectionState.Open)
                {
                    using (var cmd = new NpgsqlCommand("SELECT pg_advisory_unlock_all()", Pg)) cmd.ExecuteNonQuery();
                }
            }
            catch { }
            HoldsSessionLocks = false;
            CurrentTransaction = null;
            Pg.Dispose();
            Pg = null;
        }

#if NETFRAMEWORK
        public Task CloseAsync() { Close(); return Task.CompletedTask; }
        public ValueTask DisposeAsync() { Dispose(); return default; }
#else
        public override Task CloseAsync() { Close(); return Task.CompletedTask; }
        public override ValueTask DisposeAsync() { Dispose(); return default; }
#endif

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string databaseName)
        {
            var wasOpen = State == ConnectionState.Open;
            Close();
            var b = new SqlConnectionStringBuilder(_connectionString) { InitialCatalog = databaseName };
            ConnectionString = b.ConnectionString;
            if (wasOpen) Open();
        }

        public new SqlTransaction BeginTransaction() => BeginTransaction(IsolationLevel.ReadCommitted);
        public new SqlTransaction BeginTransaction(IsolationLevel iso) => (SqlTransaction)BeginDbTransaction(iso);
        public SqlTransaction BeginTransaction(string transactionName) => BeginTransaction();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("BeginTransaction requires an open and available Connection.");
            var pgIso = isolationLevel == IsolationLevel.Unspecified || isolationLevel == IsolationLevel.ReadUncommitted ? IsolationLevel.ReadCommitted : isolationLevel;
            if (pgIso == IsolationLevel.Snapshot) pgIso = IsolationLevel.RepeatableRead;
            CurrentTransaction = new SqlTransaction(this, Pg.BeginTransaction(pgIso), isolationLevel);
            return CurrentTransaction;
        }

        public new SqlCommand CreateCommand() => new SqlCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        public static void ClearAllPools() => NpgsqlConnection.ClearAllPools();
        public static void ClearPool(SqlConnection connection) { }
    }
}
