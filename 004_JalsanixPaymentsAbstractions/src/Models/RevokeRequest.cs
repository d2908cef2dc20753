/*
 * Request bodies for revoking refresh tokens, either one specific token or all of them, and for
 * admin revocation.
 */
namespace Jalsanix.Payments.Abstractions.Models;

public class RevokeRequest
{
    public string? RefreshToken { get; set; }
    public bool All { get; set; }
    public string? Reason { get; set; }
}

public sealed class AdminRevokeRequest
{
    public string? Reason { get; set; }
}
