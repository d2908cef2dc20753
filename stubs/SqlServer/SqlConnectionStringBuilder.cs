// Stand-in for Microsoft.Data.SqlClient.SqlConnectionStringBuilder: reads and writes SQL Server
// connection strings (synonyms folded to one canonical keyword each).
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Microsoft.Data.SqlClient
{
    public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        private static readonly Dictionary<string, string> Synonyms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["data source"] = "Data Source", ["server"] = "Data Source", ["address"] = "Data Source", ["addr"] = "Data Source", ["network address"] = "Data Source",
            ["initial catalog"] = "Initial Catalog", ["database"] = "Initial Catalog",
            ["user id"] = "User ID", ["uid"] = "User ID", ["user"] = "User ID",
            ["password"] = "Password", ["pwd"] = "Password",
            ["integrated security"] = "Integrated Security", ["trusted_connection"] = "Integrated Security",
            ["trustservercertificate"] = "Trust Server Certificate", ["trust server certificate"] = "Trust Server Certificate",
            ["encrypt"] = "Encrypt",
            ["connect timeout"] = "Connect Timeout", ["connection timeout"] = "Connect Timeout", ["timeout"] = "Connect Timeout",
            ["command timeout"] = "Command Timeout",
            ["multipleactiveresultsets"] = "Multiple Active Result Sets", ["multiple active result sets"] = "Multiple Active Result Sets",
            ["application name"] = "Application Name", ["app"] = "Application Name",
            ["pooling"] = "Pooling", ["max pool size"] = "Max Pool Size", ["min pool size"] = "Min Pool Size",
            ["persist security info"] = "Persist Security Info", ["persistsecurityinfo"] = "Persist Security Info",
            ["attachdbfilename"] = "AttachDbFilename", ["workstation id"] = "Workstation ID", ["wsid"] = "Workstation ID",
        };

        public SqlConnectionStringBuilder() { }

        public SqlConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString ?? string.Empty;
        }

        private static string Canonical(string keyword)
        {
            string c;
            return Synonyms.TryGetValue(keyword.Trim(), out c) ? c : keyword.Trim();
        }

        /// <summary>
        /// Any keyword is accepted here and kept under its trimmed name, and reading one that is
        /// unset gives null; SqlClient instead throws ArgumentException for a keyword it does not
        /// support and returns the default value of a known keyword that is unset.
        /// </summary>
        public override object this[string keyword]
        {
            get { object v; return base.TryGetValue(Canonical(keyword), out v) ? v : null; }
            set
            {
                var key = Canonical(keyword);
                if (value == null) base.Remove(key); else base[key] = value;
            }
        }

        public override bool ContainsKey(string keyword) => base.ContainsKey(Canonical(keyword));
        public override bool Remove(string keyword) => base.Remove(Canonical(keyword));
        public override bool TryGetValue(string keyword, out object value) => base.TryGetValue(Canonical(keyword), out value);

        private string Str(string key) => this[key]?.ToString() ?? string.Empty;

        private static bool ToBool(string s) =>
            s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("yes", StringComparison.OrdinalIgnoreCase)
            || s.Equals("sspi", StringComparison.OrdinalIgnoreCase) || s == "1";

        public string DataSource { get => Str("Data Source"); set => this["Data Source"] = value; }
        public string InitialCatalog { get => Str("Initial Catalog"); set => this["Initial Catalog"] = value; }
        public string UserID { get => Str("User ID"); set => this["User ID"] = value; }
        public string Password { get => Str("Password"); set => this["Password"] = value; }
        /// <summary>
        /// This and the other bool and int setters store the value's string form, so the indexer
        /// returns for example "True" or "30" where SqlClient returns a bool or an int.
        /// </summary>
        public bool IntegratedSecurity { get => ToBool(Str("Integrated Security")); set => this["Integrated Security"] = value.ToString(); }
        public bool TrustServerCertificate { get => ToBool(Str("Trust Server Certificate")); set => this["Trust Server Certificate"] = value.ToString(); }
        public bool Pooling { get => !ContainsKey("Pooling") || ToBool(Str("Pooling")); set => this["Pooling"] = value.ToString(); }
        public string ApplicationName { get => Str("Application Name"); set => this["Application Name"] = value; }
        public bool MultipleActiveResultSets { get => ToBool(Str("Multiple Active Result Sets")); set => this["Multiple Active Result Sets"] = value.ToString(); }

        public int ConnectTimeout
        {
            get { int v; return int.TryParse(Str("Connect Timeout"), out v) ? v : 15; }
            set => this["Connect Timeout"] = value.ToString();
        }

        public int CommandTimeout
        {
            get { int v; return int.TryParse(Str("Command Timeout"), out v) ? v : 30; }
            set => this["Command Timeout"] = value.ToString();
        }

        public int MaxPoolSize
        {
            get { int v; return int.TryParse(Str("Max Pool Size"), out v) ? v : 100; }
            set => this["Max Pool Size"] = value.ToString();
        }
    }
}
