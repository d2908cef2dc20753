/*
 * Runs Hangfire housekeeping jobs: deleting old JSON data files and log files by age, and reading
 * a close time from a SQL Server table to schedule a daily recurring job. RunCleanup sweeps the
 * data folders first and then the log folder. RunSqlNotifier registers itself again under a fixed
 * job id whenever the stored close time differs from the one it was last scheduled with. Failures
 * are logged rather than thrown, and the age limit comes from LogDaysHistory, which reads as 0
 * when missing.
 */
using Hangfire;
using Microsoft.Data.SqlClient;

namespace Jalsanix.Payments.Service.Services;

public class CleanupLogsHangfire : Interfaces.ICleanupLogsHangfire
{
    /// <summary>
    /// Fixed address written as ClientIP in every log line of these jobs.
    /// </summary>
    private readonly string ipa = "127.0.0.1";
    private readonly ILogger<CleanupLogsHangfire> _logger;
    private readonly IConfiguration _configuration;
    private readonly Abstractions.PublicVariables _publicVariables;
    private readonly ServiceBrokerEnsurer _serviceBrokerEnsurer;

    public CleanupLogsHangfire(IConfiguration configuration, ILogger<CleanupLogsHangfire> logger, Abstractions.PublicVariables publicVariables, ServiceBrokerEnsurer serviceBrokerEnsurer)
    {
        _logger = logger;
        _publicVariables = publicVariables;
        _serviceBrokerEnsurer = serviceBrokerEnsurer;
        _configuration = configuration;
    }

    /// <summary>
    /// One guid ties together all log lines of a run. The JSON folders under RootDataPath/data are
    /// cleaned only when PublicVariables.RootDataPath is set; log files are always attempted, and
    /// their result is the returned text.
    /// </summary>
    public string RunCleanup()
    {
        var guid = Guid.NewGuid().ToString();
        var logDaysHistory = Convert.ToInt32(_configuration["LogDaysHistory"]);

        if (_publicVariables.RootDataPath == null)
        {
            return CleanupLogFiles(guid);
        }

        CleanupOldJson(guid, Path.Combine(_publicVariables.RootDataPath!, "data", "orders"), logDaysHistory);
        CleanupOldJson(guid, Path.Combine(_publicVariables.RootDataPath!, "data", "voids"), logDaysHistory);
        CleanupOldJson(guid, Path.Combine(_publicVariables.RootDataPath!, "data", "assist"), logDaysHistory);

        return CleanupLogFiles(guid);
    }

    /// <summary>
    /// Every path returns the same message, since the work is done as a side effect. The recurring
    /// job registered here passes the database close time back in as pdvCloseTime, so an unchanged
    /// value returns early and the job is registered again only when the stored time changes.
    /// </summary>
    public string RunSqlNotifier(string pdvCloseTime = "")
    {
        _serviceBrokerEnsurer.EnsureServiceBrokerEnabled();

        var pdvDbCloseTime = string.Empty;

        try
        {
            // Trailing semicolons are trimmed so that exactly one separates the configured string
            // from the appended Database part; a missing connection string throws here and the
            // catch logs it.
            var token = _configuration["ConnectionStrings:MSSqlConnection"].TrimEnd(';') + ";";

            var pdvDbName = _configuration["PdvDbName"] ?? "BdPdv";

            token += $"Database={pdvDbName}";

            if (!string.IsNullOrWhiteSpace(token))
            {
                using var connection = new SqlConnection(token);
                connection.Open();

                // Only the first row is read, and its PdvPrm_HorCie column supplies the close time
                // as text.
                var queryCheck = "SELECT * FROM PdvPrm;";
                using (var command = new SqlCommand(queryCheck, connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            pdvDbCloseTime = reader["PdvPrm_HorCie"]?.ToString();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Error reading closing times - {ex}.", ex.Message);
        }

        if (string.IsNullOrWhiteSpace(pdvDbCloseTime))
            return "SqlNotifier started and is watching for order changes.";

        if (pdvCloseTime == pdvDbCloseTime)
            return "SqlNotifier started and is watching for order changes.";

        var destinationZone = TimeZoneInfo.Local;

        // Example: "22:50" plus 15 minutes is 23:05 local time; on a host six hours behind UTC
        // that becomes 05:05 UTC and the cron "5 5 * * *". The date part is dropped, so "23:50"
        // wraps to 00:05 today before conversion. Values not in HH:mm form leave the existing
        // schedule as it is.
        if (DateTime.TryParseExact(pdvDbCloseTime, "HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var pdvCloseTimeParsed))
        {
            // Sumar 15 minutos
            pdvCloseTimeParsed = pdvCloseTimeParsed.AddMinutes(15);

            // Combinar fecha actual con hora del cierre
            var unspecified = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, pdvCloseTimeParsed.Hour, pdvCloseTimeParsed.Minute, pdvCloseTimeParsed.Second, DateTimeKind.Unspecified);

            // Paso 1: Tratar como hora local en zona destino
            var convertedTime = TimeZoneInfo.ConvertTimeToUtc(unspecified, destinationZone);

            // Cron para Hangfire (ejecuta diariamente a la hora destino)
            var cronExpression = $"{convertedTime.Minute} {convertedTime.Hour} * * *";

            // Using the fixed id "EnsureBrokerDb" replaces any earlier schedule; the cron fields
            // hold the UTC hour and minute worked out with today's offset.
            RecurringJob.AddOrUpdate<Interfaces.ICleanupLogsHangfire>("EnsureBrokerDb", service => service.RunSqlNotifier(pdvDbCloseTime), cronExpression);

            // The time in this log line is the local close time plus 15 minutes, not the UTC time
            // used in the cron.
            _logger.LogInformation(
                "Updated recurring job {recurringJobId} every day at {time}, Cron Expression: {cronExpression}",
                "EnsureBrokerDb",
                pdvCloseTimeParsed.Hour.ToString("#00") + ":" + pdvCloseTimeParsed.Minute.ToString("#00"),
                cronExpression);

            return "SqlNotifier started and is watching for order changes.";
        }

        return "SqlNotifier started and is watching for order changes.";
    }

    /// <summary>
    /// Cleanups the log files.
    /// </summary>
    /// <param name="guid">The unique guid.</param>
    public string CleanupLogFiles(string guid)
    {
        var deleted = 0;

        try
        {
            var logDaysHistory = Convert.ToInt32(_configuration["LogDaysHistory"]);
            // RootDataPath is concatenated directly with "Logs" (the folder Program.cs writes the
            // log files to), so it must end with a path separator.
            var folderName = _configuration["RootDataPath"] + "Logs";

            // This path comes from configuration, not from PublicVariables as in RunCleanup; a
            // missing folder throws here and is caught below.
            var files = Directory.GetFiles(folderName);

            _logger.LogDebug(
              "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupLogFiles - deleting files older than {Days} days in {Dir}",
              guid, ipa, 100, "UPDATE", "anonymous@jalsanix.com.mx", logDaysHistory, folderName);

            foreach (var file in files)
            {
                var info = new FileInfo(file);
                if (info.LastWriteTime >= DateTime.Today.AddDays(logDaysHistory * -1)) continue;

                try
                {
                    info.Delete();
                    deleted++;
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(
                        ex,
                        "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupLogFiles - error deleting file {FileName}",
                        guid, ipa, 500, "UPDATE", "anonymous@jalsanix.com.mx", info.Name);
                }
            }

            _logger.LogDebug(
                "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupLogFiles - cleaned {Count} files",
                guid, ipa, 100, "UPDATE", "anonymous@jalsanix.com.mx", deleted);
        }
        catch (Exception ex)
        {
            // The outer catch logs the count reached so far, and the method still returns that
            // count.
            _logger.LogCritical(ex, "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupLogFiles - cleaned {Count} files",
                guid, ipa, 100, "UPDATE", "anonymous@jalsanix.com.mx", deleted);
        }

        return "Cleaned " + deleted + " files.";
    }

    /// <summary>
    /// Deletes *.json files directly in the folder, not in subfolders, that were last written
    /// before now minus the given days. Unlike CleanupLogFiles, the cutoff keeps the time of day. A
    /// missing folder returns silently.
    /// </summary>
    public void CleanupOldJson(string guid, string folder, int days)
    {
        try
        {
            var deleted = 0;

            if (!Directory.Exists(folder)) return;

            _logger.LogDebug("SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupOldJson - Deleting files older than {Days} days in {Dir}",
                guid, ipa, 100, "UPDATE", "anonymous@jalsanix.com.mx", days, folder);

            var cutoffDate = DateTime.Now.AddDays(-days);
            var files = Directory.GetFiles(folder, "*.json");

            foreach (var file in files)
            {
                var lastAccessTime = File.GetLastWriteTime(file);

                if (lastAccessTime >= cutoffDate) continue;

                try
                {
                    File.Delete(file);
                    deleted++;
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupOldJson - Error deleting file {fileName} - {ex}",
                        guid, ipa, 500, "UPDATE", "anonymous@jalsanix.com.mx", file, ex.Message);
                }
            }

            _logger.LogDebug(
              "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupOldJson - Complete deletion of {count} json files from folder {folder}",
              guid, ipa, 100, "UPDATE", "anonymous@jalsanix.com.mx", deleted, folder);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupOldJson - Error deleting files - {ex}",
                guid, ipa, 500, "UPDATE", "anonymous@jalsanix.com.mx", ex.Message);
        }
    }
}
