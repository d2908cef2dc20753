namespace Jalsanix.Payments.Service.Audit;

/// <summary>
/// Marks a controller or action whose requests are not audited (read from endpoint metadata).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class NoAuditAttribute : Attribute
{
}
