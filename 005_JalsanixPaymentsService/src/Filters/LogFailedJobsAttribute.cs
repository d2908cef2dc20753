/*
 * Hangfire job filter that writes an error log each time a job moves into the Failed state. The
 * log carries the exception, job id, method name and failure reason. No other state change is
 * logged.
 */
using Hangfire.Common;
using Hangfire.States;

namespace Jalsanix.Payments.Service.Filters;

public class LogFailedJobsAttribute : JobFilterAttribute, IApplyStateFilter
{
    private readonly ILogger<LogFailedJobsAttribute> _logger;

    public LogFailedJobsAttribute(ILogger<LogFailedJobsAttribute> logger)
    {
        _logger = logger;
    }

    public void OnStateApplied(ApplyStateContext context, Hangfire.Storage.IWriteOnlyTransaction transaction)
    {
        // The null-conditional chain logs the method name as null when the job or its method is
        // missing.
        if (context.NewState is FailedState failedState)
        {
            _logger.LogError(failedState.Exception,
                "Hangfire job FAILED. JobId: {JobId}, Method: {Method}, Reason: {Reason}",
                context.BackgroundJob.Id,
                context.BackgroundJob.Job?.Method?.Name,
                failedState.Reason);
        }
    }

    /// <summary>
    /// Undoing a state does nothing.
    /// </summary>
    public void OnStateUnapplied(ApplyStateContext context, Hangfire.Storage.IWriteOnlyTransaction transaction)
    {
    }
}
