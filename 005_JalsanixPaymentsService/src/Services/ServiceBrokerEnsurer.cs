/*
 * Makes sure SQL Server Service Broker is on for the PDV database, whose connection string is
 * built from the configured server string plus a database name. It reads is_broker_enabled and
 * service_broker_guid from sys.databases. When the broker is off, it either enables it, or, if
 * another broker-enabled database already holds the same GUID, it gives this one a new broker GUID
 * instead. Both ALTER statements roll back open transactions immediately, and any error is logged
 * and rethrown.
 */
using Microsoft.Data.SqlClient;

namespace Jalsanix.Payments.Service.Services;

public class ServiceBrokerEnsurer
{
    private readonly ILogger<ServiceBrokerEnsurer> _logger;
    private readonly string _connectionStringMaster;
    private readonly string _pdvConnectionString;
    /// <summary>
    /// Set on the first check that finds the broker enabled, so repeated calls on this instance log
    /// that message only once.
    /// </summary>
    private bool _alreadyShowedLog = false;

    public ServiceBrokerEnsurer(IConfiguration configuration, ILogger<ServiceBrokerEnsurer> logger)
    {
        _logger = logger;
        _connectionStringMaster = configuration.GetConnectionString("MSSqlConnection")
            ?? throw new InvalidOperationException("Missing MSSqlConnection connection string");
        // This is plain concatenation, so the configured string must end with a semicolon for
        // Database= to start a new key. For example, "Server=x;" with no PdvDbName gives
        // "Server=x;Database=BdPdv".
        _pdvConnectionString = $"{_connectionStringMaster}Database={configuration["PdvDbName"] ?? "BdPdv"}";
    }

    public string PdvConnectionString => _pdvConnectionString;

    public void EnsureServiceBrokerEnabled()
    {
        try
        {
            var builder = new SqlConnectionStringBuilder(_pdvConnectionString);
            string database = builder.InitialCatalog;
            // Doubles every closing bracket so the name stays a single identifier inside the [..]
            // delimiters of the ALTER statements, where a parameter can't be used.
            string quotedDatabase = database.Replace("]", "]]");

            // Queries and alters over the base connection string; the PDV string is used only to
            // pull out the database name.
            using var conn = new SqlConnection(_connectionStringMaster);
            conn.Open();

            using var cmd = new SqlCommand(@"SELECT is_broker_enabled, service_broker_guid 
                                                    FROM sys.databases 
                                                    WHERE name = @DbName", conn);
            cmd.Parameters.AddWithValue("@DbName", database);

            using var reader = cmd.ExecuteReader();
            if (!reader.Read())
            {
                _logger.LogError("Database {Database} not found in sys.databases.", database);
                return;
            }

            bool isBrokerEnabled = reader.GetBoolean(0);
            Guid currentGuid = reader.GetGuid(1);
            // Closed here because the same connection runs further commands below, which it can't
            // do while this reader is open.
            reader.Close();

            if (isBrokerEnabled)
            {
                if (!_alreadyShowedLog)
                {
                    _logger.LogInformation("Service Broker is already enabled for database {Database}.", database);
                }
                _alreadyShowedLog = true;
                return;
            }

            // Check for conflicting GUID
            using var checkGuidCmd = new SqlCommand(@"
                SELECT name 
                FROM sys.databases 
                WHERE service_broker_guid = @Guid AND name <> @DbName AND is_broker_enabled = 1", conn);
            checkGuidCmd.Parameters.AddWithValue("@Guid", currentGuid);
            checkGuidCmd.Parameters.AddWithValue("@DbName", database);

            // ExecuteScalar returns null when no row matches, so a non-null result means another
            // enabled database shares this GUID.
            var conflict = checkGuidCmd.ExecuteScalar();
            if (conflict != null)
            {
                _logger.LogWarning("GUID conflict detected for database {Database}. Generating new Service Broker GUID...", database);
                using var applyBrokerCmd = new SqlCommand($@"
                    ALTER DATABASE [{quotedDatabase}] 
                    SET NEW_BROKER WITH ROLLBACK IMMEDIATE", conn);
                // NEW_BROKER assigns a fresh broker identifier and removes the database's existing
                // conversations.
                applyBrokerCmd.ExecuteNonQuery();
                _logger.LogInformation("NEW_BROKER applied to database {Database}. Broker is now enabled.", database);
            }
            else
            {
                _logger.LogWarning("Service Broker is disabled for database {Database}. Enabling it...", database);
                using var applyBrokerCmd = new SqlCommand($@"
                    ALTER DATABASE [{quotedDatabase}] 
                    SET ENABLE_BROKER WITH ROLLBACK IMMEDIATE", conn);
                applyBrokerCmd.ExecuteNonQuery();
                _logger.LogInformation("Service Broker enabled for database {Database}.", database);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while checking or enabling Service Broker.");
            // Rethrown after logging so the caller sees the failure.
            throw;
        }
    }
}
