/*
 * Contract for bringing the clip database schema up to date on demand.
 */
namespace Jalsanix.Payments.Infrastructure.SqlServer.Clip;

public interface IClipDbSchemaInitializer
{
    Task<bool> EnsureClipDatabaseAsync();
}
