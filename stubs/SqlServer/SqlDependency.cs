// Stand-in for Microsoft.Data.SqlClient.SqlDependency's Start/Stop: the query-notification
// listener for a database. Start refuses, as SQL Server does, when the database's Service Broker is
// not enabled (ALTER DATABASE ... SET ENABLE_BROKER); otherwise it records the listener.
using System;
using System.Collections.Generic;

namespace Microsoft.Data.SqlClient
{
    public sealed class SqlDependency
    {
        private static readonly Dictionary<string, int> Started = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public static bool Start(string connectionString) => Start(connectionString, null);

        /// <summary>
        /// The queue argument is ignored here and no listener is created, unlike SqlClient, which
        /// listens for notifications on the named Service Broker queue.
        /// </summary>
        public static bool Start(string connectionString, string queue)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentNullException(nameof(connectionString));
            var db = new SqlConnectionStringBuilder(connectionString).InitialCatalog;
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand("SELECT is_broker_enabled FROM sys.databases WHERE name = DB_NAME()", conn))
                {
                    var enabled = cmd.ExecuteScalar();
                    if (!(enabled is bool b) || !b)
                        throw new InvalidOperationException("The SQL Server Service Broker for the current database is not enabled, and as a result query notifications are not supported.  Please enable the Service Broker for this database if you wish to use notifications.");
                }
            }
            lock (Started)
            {
                int n;
                Started.TryGetValue(connectionString, out n);
                Started[connectionString] = n + 1;
                return n == 0;
            }
        }

        public static bool Stop(string connectionString) => Stop(connectionString, null);

        public static bool Stop(string connectionString, string queue)
        {
            lock (Started)
            {
                int n;
                if (!Started.TryGetValue(connectionString ?? string.Empty, out n) || n == 0) return false;
                if (n == 1) Started.Remove(connectionString); else Started[connectionString] = n - 1;
                return true;
            }
        }
    }
}
