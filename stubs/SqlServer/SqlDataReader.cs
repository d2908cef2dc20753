// Stand-in for Microsoft.Data.SqlClient.SqlDataReader: walks the result sets a batch produced.
// Rows are read in full when the command runs, so the session is free for the next statement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient.TSql;

namespace Microsoft.Data.SqlClient
{
    public sealed class SqlDataReader : DbDataReader
#if NETFRAMEWORK
        , IAsyncDisposable
#endif
    {
        private readonly BatchResult _result;
        private readonly SqlConnection _closeOnDispose;
        private int _set;
        private int _row = -1;
        private bool _closed;

        internal SqlDataReader(BatchResult result, SqlConnection closeOnDispose)
        {
            _result = result;
            _closeOnDispose = closeOnDispose;
        }

        private ResultSet Current => _set < _result.Results.Count ? _result.Results[_set] : null;

        private object[] Row
        {
            get
            {
                var c = Current;
                if (c == null || _row < 0 || _row >= c.Rows.Count) throw new InvalidOperationException("Invalid attempt to read when no data is present.");
                return c.Rows[_row];
            }
        }

        public override bool Read()
        {
            var c = Current;
            if (c == null) return false;
            if (_row + 1 >= c.Rows.Count) { _row = c.Rows.Count; return false; }
            _row++;
            return true;
        }

        public override Task<bool> ReadAsync(CancellationToken cancellationToken) => Task.FromResult(Read());

        public override bool NextResult()
        {
            if (_set >= _result.Results.Count) return false;
            _set++;
            _row = -1;
            return _set < _result.Results.Count;
        }

        public override Task<bool> NextResultAsync(CancellationToken cancellationToken) => Task.FromResult(NextResult());

        public override int Depth => 0;
        public override bool IsClosed => _closed;
        public override int RecordsAffected => _result.RowsAffected;
        public override bool HasRows => Current != null && Current.Rows.Count > 0;
        public override int FieldCount => Current?.Columns.Length ?? 0;

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override string GetName(int ordinal) => Current.Columns[ordinal];
        public override Type GetFieldType(int ordinal) => Current.Types[ordinal];
        public override string GetDataTypeName(int ordinal) => Current.TypeNames[ordinal];

        public override int GetOrdinal(string name)
        {
            var c = Current;
            if (c != null)
            {
                for (int i = 0; i < c.Columns.Length; i++) if (c.Columns[i] == name) return i;
                for (int i = 0; i < c.Columns.Length; i++) if (string.Equals(c.Columns[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            }
            throw new IndexOutOfRangeException(name);
        }

        public override object GetValue(int ordinal) => Row[ordinal];
        public override int GetValues(object[] values)
        {
            var r = Row;
            int n = Math.Min(values.Length, r.Length);
            Array.Copy(r, values, n);
            return n;
        }
        public override bool IsDBNull(int ordinal) => Row[ordinal] is DBNull;
        public override Task<bool> IsDBNullAsync(int ordinal, CancellationToken cancellationToken) => Task.FromResult(IsDBNull(ordinal));

        private T Get<T>(int ordinal)
        {
            var v = Row[ordinal];
            if (v is DBNull) throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            if (v is T t) return t;
            return (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);
        public override byte GetByte(int ordinal) => Get<byte>(ordinal);
        public override char GetChar(int ordinal) => Get<string>(ordinal)[0];
        public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);
        public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);
        public override double GetDouble(int ordinal) => Get<double>(ordinal);
        public override float GetFloat(int ordinal) => Get<float>(ordinal);
        public override Guid GetGuid(int ordinal)
        {
            var v = Row[ordinal];
            return v is string s ? Guid.Parse(s) : Get<Guid>(ordinal);
        }
        public override short GetInt16(int ordinal) => Get<short>(ordinal);
        public override int GetInt32(int ordinal) => Get<int>(ordinal);
        public override long GetInt64(int ordinal) => Get<long>(ordinal);
        public override string GetString(int ordinal) => Get<string>(ordinal);
        public override T GetFieldValue<T>(int ordinal)
        {
            var v = Row[ordinal];
            if (v is DBNull && default(T) == null) return default(T);
            var u = Nullable.GetUnderlyingType(typeof(T));
            if (u != null) return (T)Convert.ChangeType(v, u, System.Globalization.CultureInfo.InvariantCulture);
            return Get<T>(ordinal);
        }
        public override Task<T> GetFieldValueAsync<T>(int ordinal, CancellationToken cancellationToken) => Task.FromResult(GetFieldValue<T>(ordinal));

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var b = Get<byte[]>(ordinal);
            if (buffer == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(length, b.Length - dataOffset));
            Array.Copy(b, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var s = Get<string>(ordinal);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this, false);

        public override void Close()
        {
            _closed = true;
            _closeOnDispose?.Close();
        }

#if NETFRAMEWORK
        public ValueTask DisposeAsync() { Dispose(); return default; }
#else
        public override ValueTask DisposeAsync() { Dispose(); return default; }
#endif
    }
}
