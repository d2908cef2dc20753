namespace Jalsanix.Payments.Abstractions.Models;

public enum AuthFailReason
{
    /// <summary>
    /// None means success; the others tell why a login was refused.
    /// </summary>
    None = 0,
    NotFound,
    Inactive,
    Locked,
    BadPassword
}
