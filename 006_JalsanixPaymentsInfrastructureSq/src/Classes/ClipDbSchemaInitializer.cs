/*
 * Brings the clip database up to date by running SQL scripts embedded in this assembly, each at
 * most once. InitializeAsync runs the payments initializer first and only then
 * EnsureClipDatabaseAsync. That method connects with the payments connection string pointed at the
 * clip catalog, creates a version table if needed and reads the versions already applied. It then
 * applies each pending script in its own transaction and records its version.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Infrastructure.SqlServer.Classes;

namespace Jalsanix.Payments.Infrastructure.SqlServer.Clip.Classes;

/// <summary>
/// Also the service's IDbSchemaInitializer: the payments and auth databases (007) come first,
/// since the clip tables reference pay.Provider and pay.Terminal, then the clip scripts.
/// </summary>
public class ClipDbSchemaInitializer : IClipDbSchemaInitializer, IDbSchemaInitializer
{
    private readonly ILogger<ClipDbSchemaInitializer> _logger;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Initializer for the payments and auth databases; both Ensure methods and InitializeAsync
    /// delegate to it.
    /// </summary>
    private readonly DbSchemaInitializer _paymentsInitializer;

    public ClipDbSchemaInitializer(ILogger<ClipDbSchemaInitializer> logger, IConfiguration configuration, DbSchemaInitializer paymentsInitializer)
    {
        _logger = logger;
        _configuration = configuration;
        _paymentsInitializer = paymentsInitializer;
    }

    public Task<bool> EnsurePaymentsDatabaseAsync() => _paymentsInitializer.EnsurePaymentsDatabaseAsync();

    public Task<bool> EnsureAuthDatabaseAsync() => _paymentsInitializer.EnsureAuthDatabaseAsync();

    /// <summary>
    /// The &amp;&amp; short-circuits: if the payments step returns false, the clip scripts are not
    /// run and false is returned.
    /// </summary>
    public async Task<bool> InitializeAsync() => await _paymentsInitializer.InitializeAsync() && await EnsureClipDatabaseAsync();

    public async Task<bool> EnsureClipDatabaseAsync()
    {
        try
        {
            // The catalog name comes from the PaymentsDbName key, falling back to BDPayments_Pdv;
            // the connection string supplies only server and credentials.
            var clipDbName = _configuration["PaymentsDbName"] ?? "BDPayments_Pdv";
            var paymentsConnectionString = _configuration["ConnectionStrings:Payments"]
                                           ?? _configuration["ConnectionStrings:MSSqlConnection"];

            if (string.IsNullOrEmpty(paymentsConnectionString))
                throw new Exception("Connection string not found.");

            var builder = new SqlConnectionStringBuilder(paymentsConnectionString)
            {
                InitialCatalog = clipDbName
            };

            await using var connection = new SqlConnection(builder.ConnectionString);
            await connection.OpenAsync();

            // Created only when missing, so repeated startups keep the existing history.
            const string createVersionTableSql = "IF OBJECT_ID('[dbo].[ClipSchemaVersion]', 'U') IS NULL BEGIN CREATE TABLE [dbo].[ClipSchemaVersion] (Id int identity(1,1) primary key, Version int not null, AppliedAtUtc datetime2(0) not null default sysutcdatetime(), ScriptName nvarchar(255) null); END";
            await using (var cmd = new SqlCommand(createVersionTableSql, connection))
                await cmd.ExecuteNonQueryAsync();

            var appliedVersions = new HashSet<int>();
            await using (var cmd = new SqlCommand("SELECT Version FROM [dbo].[ClipSchemaVersion]", connection))
            await using (var reader = await cmd.ExecuteReaderAsync())
                while (await reader.ReadAsync())
                    appliedVersions.Add(reader.GetInt32(0));

            var assembly = Assembly.GetExecutingAssembly();

            // Sorted by full resource name with the default string comparer, so scripts run in
            // name order, not numeric version order.
            var clipScriptResources = assembly.GetManifestResourceNames()
                .Where(str => str.EndsWith(".sql") && str.Contains("Scripts"))
                .OrderBy(str => str)
                .ToList();

            foreach (var resource in clipScriptResources)
            {
                // Takes the segment before the extension: for a name ending in
                // Scripts.003_AddTables.sql this is 003_AddTables, whose prefix 003 parses to
                // version 3.
                var parts = resource.Split('.').Reverse().Skip(1).First();
                // Resources without a numeric prefix, and versions already recorded, are skipped.
                if (!int.TryParse(parts.Split('_')[0], out var version) || appliedVersions.Contains(version)) continue;

                string script;
                await using (var stream = assembly.GetManifestResourceStream(resource))
                using (var reader = new StreamReader(stream!))
                    script = await reader.ReadToEndAsync();
                // GO is a client-side batch separator, not T-SQL, so the script is split on lines
                // holding only GO and each piece runs as its own command.
                var lines = Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

                // All batches of one script and its version row commit or roll back together, so a
                // failed script leaves no version entry and runs again next time.
                await using var transaction = connection.BeginTransaction();
                try
                {
                    foreach (var line in lines)
                    {
                        if (string.IsNullOrWhiteSpace(line)) continue;
                        await using var cmd = new SqlCommand(line, connection, transaction);
                        await cmd.ExecuteNonQueryAsync();
                    }

                    await using (var insertVersionCmd = new SqlCommand("INSERT INTO [dbo].[ClipSchemaVersion] (Version, ScriptName) VALUES (@Version, @ScriptName)", connection, transaction))
                    {
                        insertVersionCmd.Parameters.AddWithValue("@Version", version);
                        insertVersionCmd.Parameters.AddWithValue("@ScriptName", parts);
                        await insertVersionCmd.ExecuteNonQueryAsync();
                    }

                    await transaction.CommitAsync();
                    // Stops a later resource with the same version number from running too.
                    appliedVersions.Add(version);
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    _logger.LogError(ex, "Error applying Clip schema script {ScriptName}", parts);
                    // Rethrowing stops all later scripts, and the outer handler logs the error
                    // again.
                    throw;
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Error initializing Clip database: {Message}", ex.Message);
            // Failures always surface as exceptions, so this method never returns false.
            throw;
        }
    }

}
