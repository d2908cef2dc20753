// Stand-in for the Hangfire.SqlServer package (UseSqlServerStorage and SqlServerStorageOptions).
// No SQL Server engine runs here, so the storage is handed on to the served Hangfire.InMemory
// storage: jobs, queues, recurring jobs and the dashboard work within the running process. The
// connection string is accepted and kept, not dialled.
using System;
using Hangfire.InMemory;
using Hangfire.SqlServer;

namespace Hangfire.SqlServer
{
    /// <summary>
    /// The options the service sets on the SQL Server storage. The in-memory storage has no
    /// command batches, polling or isolation levels, so they are kept as given.
    /// </summary>
    public class SqlServerStorageOptions
    {
        public TimeSpan? CommandBatchMaxTimeout { get; set; }
        public TimeSpan? SlidingInvisibilityTimeout { get; set; }
        public TimeSpan QueuePollInterval { get; set; } = TimeSpan.FromSeconds(15);
        public bool UseRecommendedIsolationLevel { get; set; }
        public bool DisableGlobalLocks { get; set; }
    }
}

namespace Hangfire
{
    public static class SqlServerStorageExtensions
    {
        /// <summary>
        /// Selects the job storage for the given connection string; here an in-memory storage.
        /// </summary>
        public static IGlobalConfiguration<InMemoryStorage> UseSqlServerStorage(
            this IGlobalConfiguration configuration,
            string nameOrConnectionString,
            SqlServerStorageOptions options)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            if (nameOrConnectionString == null) throw new ArgumentNullException(nameof(nameOrConnectionString));
            if (options == null) throw new ArgumentNullException(nameof(options));

            return configuration.UseInMemoryStorage(new InMemoryStorageOptions());
        }
    }
}
