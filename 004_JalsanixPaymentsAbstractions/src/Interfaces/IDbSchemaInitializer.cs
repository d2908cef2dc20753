using System.Threading.Tasks;

namespace Jalsanix.Payments.Abstractions.Interfaces;

public interface IDbSchemaInitializer
{
    /// <summary>
    /// Returns whether the database is ready.
    /// </summary>
    Task<bool> EnsurePaymentsDatabaseAsync();
    Task<bool> EnsureAuthDatabaseAsync();
    /// <summary>
    /// Startup entry point: both databases, payments first.
    /// </summary>
    Task<bool> InitializeAsync();
}
