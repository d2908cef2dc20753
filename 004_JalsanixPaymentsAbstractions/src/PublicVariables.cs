/*
 * Application-wide settings: connection strings, database names, client and site numbers, and
 * flags read by other services.
 */
namespace Jalsanix.Payments.Abstractions;

public class PublicVariables
{
    public string? MsSqlConnectionString { get; set; }
    public string? DbHangConnectionString { get; set; }
    public string? SqLiteDbConnection { get; set; }

    public bool DebugMode { get; set; }
    public string? Url { get; set; }
    public int CacheDuration { get; set; }
    public string? RootDataPath { get; set; }
    public string? ClientName { get; set; }
    public int Client { get; set; }
    public int Site { get; set; }
    public string? PaymentsDbName { get; set; }
    public string? AuthDbName { get; set; }
    /// <summary>
    /// When false, ContextService.SetContext blanks the request IP it records.
    /// </summary>
    public bool ShowIpLogs { get; set; }
    public string? AppVersion { get; set; }
}
