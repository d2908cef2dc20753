/*
 * Declares cleanup and SQL notifier operations, each returning a string result.
 */
namespace Jalsanix.Payments.Service.Interfaces;

public interface ICleanupLogsHangfire
{
    string RunCleanup();
    string CleanupLogFiles(string guid);
    string RunSqlNotifier(string pdvCloseTime = "");
}
