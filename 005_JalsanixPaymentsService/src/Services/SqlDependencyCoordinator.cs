/*
 * Shares one SqlDependency listener for the PDV database among callers. Each Acquire adds a
 * reference, and the first one calls SqlDependency.Start; each Release removes one, and the last
 * one calls Stop. All counting runs under one lock, so Start and Stop calls cannot race each
 * other. Dispose stops the listener if references remain and blocks further Acquire calls; a later
 * Release does nothing because the count is reset to zero.
 */
using Microsoft.Data.SqlClient;

namespace Jalsanix.Payments.Service.Services;

/// <summary>
/// Manages SqlDependency lifecycle with reference counting
/// Ensures SqlDependency.Start/Stop are called only once per application
/// </summary>
public class SqlDependencyCoordinator : IDisposable
{
    private readonly ServiceBrokerEnsurer _serviceBrokerEnsurer;
    private readonly ILogger<SqlDependencyCoordinator> _logger;
    private readonly object _sync = new();
    /// <summary>
    /// Counts outstanding Acquire calls; only the moves between 0 and 1 trigger Start or Stop.
    /// </summary>
    private int _referenceCount = 0;
    private bool _disposed = false;

    public SqlDependencyCoordinator(ServiceBrokerEnsurer serviceBrokerEnsurer, ILogger<SqlDependencyCoordinator> logger)
    {
        _serviceBrokerEnsurer = serviceBrokerEnsurer;
        _logger = logger;
    }

    public string ConnectionString => _serviceBrokerEnsurer.PdvConnectionString;

    /// <summary>
    /// Acquires a reference to the SqlDependency. Starts it if needed.
    /// </summary>
    public void Acquire()
    {
        lock (_sync)
        {
            ThrowIfDisposed();
            
            if (_referenceCount == 0)
            {
                // If Start throws, the count stays at zero, so the next Acquire tries again.
                StartDependency();
            }
            
            // Incremented only after a successful start, so three Acquire calls give a count of 3
            // and a single Start.
            _referenceCount++;
        }
    }

    /// <summary>
    /// Releases a reference to the SqlDependency. Stops it if no references remain.
    /// </summary>
    public void Release()
    {
        lock (_sync)
        {
            // An extra Release is ignored rather than driving the count negative.
            if (_referenceCount == 0)
            {
                return;
            }

            _referenceCount--;

            if (_referenceCount == 0)
            {
                StopDependency();
            }
        }
    }

    private void StartDependency()
    {
        try
        {
            SqlDependency.Start(ConnectionString);
            var builder = new SqlConnectionStringBuilder(ConnectionString);
            string database = builder.InitialCatalog;
            _logger.LogInformation("SqlDependency started for database {Database}.", database);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to start SqlDependency.");
            throw;
        }
    }

    private void StopDependency()
    {
        try
        {
            SqlDependency.Stop(ConnectionString);
            var builder = new SqlConnectionStringBuilder(ConnectionString);
            string database = builder.InitialCatalog;
            _logger.LogInformation("SqlDependency stopped for database {Database}.", database);
        }
        catch (Exception ex)
        {
            // Unlike a Start failure, a Stop failure is only logged, and the count already reads
            // zero.
            _logger.LogError(ex, "Failed to stop SqlDependency.");
        }
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(SqlDependencyCoordinator));
        }
    }

    public void Dispose()
    {
        lock (_sync)
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                if (_referenceCount > 0)
                {
                    // Called directly rather than through StopDependency, so a successful stop
                    // here writes no log.
                    SqlDependency.Stop(ConnectionString);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to stop SqlDependency during dispose.");
            }
            finally
            {
                // Set in finally so the instance ends up disposed even when Stop throws.
                _referenceCount = 0;
                _disposed = true;
            }
        }
    }
}
