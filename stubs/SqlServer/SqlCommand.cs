// Stand-in for Microsoft.Data.SqlClient.SqlCommand: runs a T-SQL batch through the interpreter in
// TSql/BatchRunner on the connection's PostgreSQL session.
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient.TSql;

namespace Microsoft.Data.SqlClient
{
    public sealed class SqlCommand : DbCommand
#if NETFRAMEWORK
        , IAsyncDisposable
#endif
    {
        private readonly SqlParameterCollection _parameters = new SqlParameterCollection();
        private SqlConnection _connection;
        private SqlTransaction _transaction;

        public SqlCommand() { }
        public SqlCommand(string cmdText) { CommandText = cmdText; }
        public SqlCommand(string cmdText, SqlConnection connection) { CommandText = cmdText; _connection = connection; }
        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction) : this(cmdText, connection) { _transaction = transaction; }

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlConnection Connection { get => _connection; set => _connection = value; }
        protected override DbConnection DbConnection { get => _connection; set => _connection = (SqlConnection)value; }
        public new SqlTransaction Transaction { get => _transaction; set => _transaction = value; }
        protected override DbTransaction DbTransaction { get => _transaction; set => _transaction = (SqlTransaction)value; }
        public new SqlParameterCollection Parameters => _parameters;
        protected override DbParameterCollection DbParameterCollection => _parameters;

        public override void Cancel() { }
        public override void Prepare() { }
        public new SqlParameter CreateParameter() => new SqlParameter();
        protected override DbParameter CreateDbParameter() => CreateParameter();

        private BatchResult Run()
        {
            if (_connection == null) throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
            if (_connection.State != ConnectionState.Open) throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
            var tx = _transaction ?? _connection.CurrentTransaction;
            if (tx != null && tx.Pg == null) tx = null;
            var text = CommandType == CommandType.StoredProcedure ? "EXEC " + CommandText + " " + ProcArguments() : CommandText;
            return new BatchRunner(_connection, tx, CommandTimeout).Run(text, _parameters.Items);
        }

        private string ProcArguments()
        {
            var parts = new System.Collections.Generic.List<string>();
            foreach (var p in _parameters.Items)
                if (p.Direction != ParameterDirection.ReturnValue) parts.Add("@" + p.BareName + " = @" + p.BareName);
            return string.Join(", ", parts);
        }

        public override int ExecuteNonQuery() => Run().RowsAffected;

        public override object ExecuteScalar()
        {
            var r = Run();
            foreach (var set in r.Results)
                return set.Rows.Count > 0 && set.Columns.Length > 0 ? set.Rows[0][0] : null;
            return null;
        }

        public new SqlDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
        public new SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            var r = Run();
            return new SqlDataReader(r, behavior == CommandBehavior.CloseConnection ? _connection : null);
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) => Task.FromResult(ExecuteNonQuery());
        public override Task<object> ExecuteScalarAsync(CancellationToken cancellationToken) => Task.FromResult(ExecuteScalar());
        public new Task<SqlDataReader> ExecuteReaderAsync() => Task.FromResult(ExecuteReader());
        public new Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken) => Task.FromResult(ExecuteReader());
        public new Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior) => Task.FromResult(ExecuteReader(behavior));
        public new Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken) => Task.FromResult(ExecuteReader(behavior));
        protected override Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
            => Task.FromResult<DbDataReader>(ExecuteReader(behavior));

#if NETFRAMEWORK
        public ValueTask DisposeAsync() { Dispose(); return default; }
#else
        public override ValueTask DisposeAsync() { Dispose(); return default; }
#endif
    }
}
