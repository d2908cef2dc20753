// Part of the SQL Server stand-in: turns PostgreSQL/Npgsql errors into SqlException with the SQL
// Server error number of the same failure.
using System;
using Npgsql;

namespace Microsoft.Data.SqlClient.TSql
{
    internal static class ErrorMap
    {
        public static SqlException ToSqlException(Exception ex, string database, string sql = null)
        {
            if (ex is SqlException se) return se;
            var tail = sql == null ? "" : " [PostgreSQL statement: " + sql + "]";
            if (ex is PostgresException pg)
            {
                int number;
                switch (pg.SqlState)
                {
                    case "23505": number = 2627; break;          // unique / primary key
                    case "23503": case "23514": number = 547; break;
                    case "23502": number = 515; break;
                    case "42P01": number = 208; break;           // invalid object name
                    case "42703": number = 207; break;           // invalid column name
                    case "42P07": case "42P06": case "42710": number = 2714; break;
                    case "42701": number = 2705; break;
                    case "42P04": number = 1801; break;          // database already exists
                    case "3D000": number = 4060; break;          // cannot open database
                    case "28P01": case "28000": number = 18456; break;
                    case "40P01": number = 1205; break;          // deadlock
                    case "55P03": number = 1222; break;          // lock timeout
                    case "57014": number = -2; break;            // timeout / cancel
                    case "22P02": case "22007": case "22008": number = 245; break;
                    case "22003": number = 8115; break;
                    case "22012": number = 8134; break;
                    case "22001": number = 2628; break;
                    case "42883": number = 195; break;
                    case "42601": number = 102; break;
                    case "42804": case "42846": number = 206; break;
                    case "25P02": number = 3930; break;          // transaction cannot commit
                    case "25001": number = 226; break;           // statement not allowed in a transaction
                    default: number = 50000; break;
                }
                var msg = pg.SqlState == "3D000"
                    ? "Cannot open database \"" + database + "\" requested by the login. The login failed."
                    : pg.MessageText + (string.IsNullOrEmpty(pg.Detail) ? "" : " " + pg.Detail);
                // Every PostgreSQL error here is given class 16, while SQL Server raises some of
                // these numbers at other severities, such as 13 for deadlock 1205 and 14 for login
                // failure 18456.
                return new SqlException(msg + " (PostgreSQL " + pg.SqlState + ")" + tail, number, 16, ex);
            }
            if (ex is NpgsqlException || ex is System.Net.Sockets.SocketException || ex is TimeoutException)
                return new SqlException("A network-related or instance-specific error occurred while establishing a connection to SQL Server (stand-in: PostgreSQL from "
                    + SqlConnection.EnvironmentVariable + "). " + ex.Message, ex.InnerException is TimeoutException || ex is TimeoutException ? -2 : 53, 20, ex);
            return new SqlException(ex.Message + tail, 50000, 16, ex);
        }
    }
}
