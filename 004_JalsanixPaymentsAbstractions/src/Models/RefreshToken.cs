/*
 * A refresh-token record plus the request bodies for token refresh and password change.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalsanix.Payments.Abstractions.Models;

public class RefreshToken
{
    public Guid RefreshTokenId { get; set; }
    public int UserId { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
    public DateTime? RevokedAtUtc { get; set; }
    /// <summary>
    /// Active only while unrevoked and while UtcNow is at or before ExpiresAtUtc, so a token
    /// expiring at 12:00:00 still counts at that exact instant.
    /// </summary>
    public bool IsActive => RevokedAtUtc is null && DateTime.UtcNow <= ExpiresAtUtc;
}

public class RefreshTokenRequest
{
    [Required]
    public string Token { get; set; } = string.Empty;
}

public class ChangePasswordRequest
{
    public string? CurrentPassword { get; set; }
    [Required]
    public string NewPassword { get; set; } = "";
}
