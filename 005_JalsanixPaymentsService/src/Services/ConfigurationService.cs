/*
 * Gathers selected configuration values and two environment variables into a ConfigurationData
 * object with RabbitMQ and email sections. Missing keys become false, 0 or null through Convert. A
 * value that cannot be converted throws, is logged with the request details passed in, and makes
 * the method return null. For RabbitMQ and SMTP only user names are read; no password keys are
 * copied.
 */
using Jalsanix.Payments.Service.Models;

namespace Jalsanix.Payments.Service.Services;

public class ConfigurationService : Interfaces.IConfigurationService
{
    private readonly Abstractions.PublicVariables _publicVariables;
    private readonly ILogger<ConfigurationService> _logger;
    private readonly IConfiguration _configuration;

    public ConfigurationService(Abstractions.PublicVariables publicVariables, ILogger<ConfigurationService> logger, IConfiguration configuration)
    {
        _publicVariables = publicVariables;
        _logger = logger;
        _configuration = configuration;
    }

    public ConfigurationData ReadConfigurationData(string guid, string ip, string method, string path, string user, int userid, string role)
    {
        try
        {
            var rabbitMq = new ConfigurationDataRabbitMq
            {
                Enabled = Convert.ToBoolean(_configuration["RabbitMq:Enabled"]),
                PrefetchCount = Convert.ToInt32(_configuration["RabbitMq:PrefetchCount"]),
                ProcessQueue = Convert.ToBoolean(_configuration["RabbitMq:ProcessQueue"]),
                QueueName = _configuration["RabbitMq:QueueName"],
                RabbitMQHostName = _configuration["RabbitMq:HostName"],
                Username = _configuration["RabbitMq:UserName"]
            };

            var smtp = new ConfigurationDataEmailSmtp
            {
                Host = _configuration["Email:Smtp:Host"],
                EnableSsl = Convert.ToBoolean(_configuration["Email:Smtp:EnableSsl"]),
                Port = Convert.ToInt32(_configuration["Email:Smtp:Port"]),
                Username = _configuration["Email:Smtp:Username"]
            };

            // The SendGrid section is created empty, so no SendGrid settings are read.
            var sendGrid = new ConfigurationDataEmailSendGrid
            {
            };

            var email = new ConfigurationDataEmail
            {
                Bcc = _configuration["Email:BCC"],
                DevelopBcc = _configuration["Email:DevelopBCC"],
                FromSenderEmail = _configuration["Email:FromSenderEmail"],
                FromSenderName = _configuration["Email:FromSenderName"],
                SendGrid = sendGrid,
                Smtp = smtp
            };

            var configurationData = new ConfigurationData
            {
                AnonymousClients = Convert.ToBoolean(_configuration["AnonymousClients"]),
                DebugMode = Convert.ToBoolean(_configuration["DebugMode"]),
                InDocker = Convert.ToBoolean(Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER")),
                LogDaysHistory = Convert.ToInt32(_configuration["LogDaysHistory"]),
                LogHeaders = Convert.ToBoolean(_configuration["LogHeaders"]),
                LogToDb = Convert.ToBoolean(_configuration["LogToDb"]),
                SaveReceivedFiles = Convert.ToBoolean(_configuration["SaveReceivedFiles"]),
                Url = _configuration["Url"],
                UseIIS = Convert.ToBoolean(_configuration["UseIIS"]),
                RabbitMq = rabbitMq,
                Email = email,
                AspNetCoreUrl = Environment.GetEnvironmentVariable("ASPNETCORE_URLS"),
                MaintenanceMode = Convert.ToBoolean(_configuration["MaintenanceMode"]),
            };

            return configurationData;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - ReadConfigurationDataAsync", guid, ip, 500, method, path, user);
        }

        // Reached only after a logged failure; callers get null despite the non-nullable return
        // type.
        return null!;
    }
}
