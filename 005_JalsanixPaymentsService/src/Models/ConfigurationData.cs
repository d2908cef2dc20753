/*
 * Read-only view of the service settings, nested the way the settings sections are: top-level
 * flags, then RabbitMq, then Email with its SendGrid and Smtp parts.
 */
namespace Jalsanix.Payments.Service.Models;

/// <summary>
/// Non-secret settings as ConfigurationService reads them for display.
/// </summary>
public class ConfigurationData
{
    public bool AnonymousClients { get; set; }
    public bool DebugMode { get; set; }
    public bool InDocker { get; set; }
    public int LogDaysHistory { get; set; }
    public bool LogHeaders { get; set; }
    public bool LogToDb { get; set; }
    public bool SaveReceivedFiles { get; set; }
    public string? Url { get; set; }
    public bool UseIIS { get; set; }
    /// <summary>
    /// Nested objects come from their own settings sections.
    /// </summary>
    public ConfigurationDataRabbitMq RabbitMq { get; set; }
    public ConfigurationDataEmail Email { get; set; }
    public string? AspNetCoreUrl { get; set; }
    public bool MaintenanceMode { get; set; }
}

public class ConfigurationDataRabbitMq
{
    public bool Enabled { get; set; }
    public int PrefetchCount { get; set; }
    public bool ProcessQueue { get; set; }
    public string? QueueName { get; set; }
    public string? RabbitMQHostName { get; set; }
    /// <summary>
    /// There is no password member, so none can be shown.
    /// </summary>
    public string? Username { get; set; }
}

public class ConfigurationDataEmail
{
    public string? Bcc { get; set; }
    public string? DevelopBcc { get; set; }
    public string? FromSenderEmail { get; set; }
    public string? FromSenderName { get; set; }
    /// <summary>
    /// ConfigurationDataEmailSendGrid has no members, so it serializes as an empty object.
    /// </summary>
    public ConfigurationDataEmailSendGrid SendGrid { get; set; }
    public ConfigurationDataEmailSmtp Smtp { get; set; }
}

public class ConfigurationDataEmailSmtp
{
    public string? Host { get; set; }
    public bool EnableSsl { get; set; }
    public int Port { get; set; }
    /// <summary>
    /// Host, port and user are exposed, but there is no field for the SMTP password.
    /// </summary>
    public string? Username { get; set; }
}

public class ConfigurationDataEmailSendGrid
{
}
