// Stand-in for Microsoft.Data.SqlClient.SqlTransaction: a PostgreSQL transaction on the session.
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace Microsoft.Data.SqlClient
{
    public sealed class SqlTransaction : DbTransaction
#if NETFRAMEWORK
        , IAsyncDisposable
#endif
    {
        private readonly SqlConnection _connection;
        private readonly IsolationLevel _iso;
        internal NpgsqlTransaction Pg;

        internal SqlTransaction(SqlConnection connection, NpgsqlTransaction pg, IsolationLevel iso)
        {
            _connection = connection;
            Pg = pg;
            _iso = iso;
        }

        public new SqlConnection Connection => Pg == null ? null : _connection;
        protected override DbConnection DbConnection => Connection;
        public override IsolationLevel IsolationLevel => _iso;

        private void Done()
        {
            Pg?.Dispose();
            Pg = null;
            if (_connection.CurrentTransaction == this) _connection.CurrentTransaction = null;
        }

        public override void Commit()
        {
            if (Pg == null) throw new InvalidOperationException("This SqlTransaction has completed; it is no longer usable.");
            try { Pg.Commit(); }
            catch (Exception ex) { throw TSql.ErrorMap.ToSqlException(ex, _connection.Database); }
            finally { Done(); }
        }

        public override void Rollback()
        {
            if (Pg == null) throw new InvalidOperationException("This SqlTransaction has completed; it is no longer usable.");
            try { Pg.Rollback(); }
            finally { Done(); }
        }

#if NETFRAMEWORK
        public Task CommitAsync(CancellationToken cancellationToken = default) { Commit(); return Task.CompletedTask; }
        public Task RollbackAsync(CancellationToken cancellationToken = default) { Rollback(); return Task.CompletedTask; }
        public ValueTask DisposeAsync() { Dispose(); return default; }
#else
        public override Task CommitAsync(CancellationToken cancellationToken = default) { Commit(); return Task.CompletedTask; }
        public override Task RollbackAsync(CancellationToken cancellationToken = default) { Rollback(); return Task.CompletedTask; }
        public override ValueTask DisposeAsync() { Dispose(); return default; }
#endif

        protected override void Dispose(bool disposing)
        {
            // Disposing an uncommitted transaction rolls it back.
            if (disposing && Pg != null)
            {
                try { Pg.Rollback(); } catch { }
                Done();
            }
            base.Dispose(disposing);
        }
    }
}
