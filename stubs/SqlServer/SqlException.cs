// Stand-in for Microsoft.Data.SqlClient.SqlException: the error a statement raised, with the SQL
// Server error number that matches the PostgreSQL error (see TSql/ErrorMap).
using System;
using System.Data.Common;

namespace Microsoft.Data.SqlClient
{
    [Serializable]
    public sealed class SqlException : DbException
    {
        internal SqlException(string message, int number, byte @class = 16, Exception inner = null)
            : base(message, inner)
        {
            Number = number;
            Class = @class;
            HResult = unchecked((int)0x80131904);
        }

        public int Number { get; }
        public byte Class { get; }
        public byte State => 1;
        public string Server => "127.0.0.1";
        public string Procedure => string.Empty;
        public int LineNumber => 1;
#if NETFRAMEWORK
        public new int ErrorCode => HResult;
#endif
    }
}
