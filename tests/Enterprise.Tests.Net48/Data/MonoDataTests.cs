/*
 * Creates a payments database under a random name with DbSchemaInitializer, saves the Evo settings
 * of POS 03 through DbPaymentsOperations and reads the key back. A finally block then drops that
 * database whether the steps passed or not.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Infrastructure.SqlServer.Classes;
using Jalsanix.Payments.Infrastructure.SqlServer.Services;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Enterprise.Tests.Net48.Data
{
    /// <summary>
    /// The Evo configurator (003) runs 007 in-process under Mono: its connection string (uid=sa) opens
    /// the stand-in, the initializer builds the payments database and a POS configuration round-trips.
    /// </summary>
    public class MonoDataTests
    {
        [Fact]
        public async Task Configurator_initializes_the_payments_database_and_saves_a_pos()
        {
            // Eight hex digits of a GUID give each run a database of its own, e.g.
            // BDPayments_M1a2b3c4d.
            var dbName = "BDPayments_M" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var connStr = "Server=.\\SQLEXPRESS;uid=sa;pwd=YOUR_SA_PASSWORD;database=BDPayments_Pdv;Connection Timeout=10;TrustServerCertificate=True";
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:Payments"] = connStr, ["ConnectionStrings:MSSqlConnection"] = connStr, ["PaymentsDbName"] = dbName,
            }).Build();
            try
            {
                Assert.True(await new DbSchemaInitializer(NullLogger<DbSchemaInitializer>.Instance, config).EnsurePaymentsDatabaseAsync());
                var ops = new DbPaymentsOperations(NullLogger<DbPaymentsOperations>.Instance, config, new DataEncryptionService(config));
                Assert.True(await ops.SaveEvoConfigAsync("03", new EvoPaymentConfig { POS = "03", Llave = "k3" }));
                Assert.Equal("k3", (await ops.GetEvoConfigAsync("03")).Llave);
            }
            finally
            {
                // Pooled connections still open on the test database would keep DROP DATABASE from
                // running, so the pools are cleared first.
                SqlConnection.ClearAllPools();
                // The drop runs from master, reached by rewriting the database clause of the
                // connection string.
                using (var conn = new SqlConnection(connStr.Replace("database=BDPayments_Pdv", "database=master")))
                {
                    conn.Open();
                    // The name is bracket-quoted inside the statement.
                    using (var cmd = new SqlCommand("DROP DATABASE IF EXISTS [" + dbName + "]", conn)) cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
