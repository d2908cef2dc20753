namespace Jalsanix.Payments.Service.Audit;

/// <summary>
/// Which requests AuditEnqueueMiddleware leaves out of the audit. Program.cs fills the lists
/// when they are empty.
/// </summary>
public sealed class AuditOptions
{
    /// <summary>Path prefixes not audited; "/" only matches the root exactly.</summary>
    public string[]? IgnorePaths { get; set; }

    /// <summary>User-agent fragments (case-insensitive) not audited.</summary>
    public string[] IgnoreUserAgents { get; set; }

    /// <summary>Skip the root path "/".</summary>
    public bool IgnoreRootPath { get; set; }

    /// <summary>Skip HEAD requests.</summary>
    public bool IgnoreHead { get; set; }
}
