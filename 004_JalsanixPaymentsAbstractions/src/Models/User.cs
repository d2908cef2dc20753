/*
 * Data shapes for service users. User mirrors a stored row. The request types carry what a caller
 * sends to create a user, edit a profile or log in. AuthTokenResponseDto is what a login returns.
 * UserDto is the outward view: it leaves out PasswordHash, Salt, the lockout counters, notes and
 * timestamps, so those never travel through it.
 */
namespace Jalsanix.Payments.Abstractions.Models;

/// <summary>
/// Usuario del servicio, tal como lo guarda la tabla Users de la base de autenticación (007).
/// </summary>
public class User
{
    public int UserId { get; set; }
    public string Username { get; set; } = string.Empty;
    /// <summary>
    /// Holds the hash only; the plain password arrives in CreateUserRequest.Password and is not
    /// stored here.
    /// </summary>
    public string PasswordHash { get; set; } = string.Empty;
    /// <summary>
    /// BCrypt guarda la sal dentro del hash; la tabla no tiene columna propia.
    /// </summary>
    public string? Salt { get; set; }
    /// <summary>
    /// Same default as CreateUserRequest.Role, so a create request that omits the role yields an
    /// ordinary "user".
    /// </summary>
    public string Role { get; set; } = "user";
    public bool IsActive { get; set; } = true;
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Notes { get; set; }
    public string? Observations { get; set; }
    /// <summary>
    /// Kept apart from IsActive: a user can be active and still have a lockout time set.
    /// </summary>
    public int FailedLogins { get; set; }
    public DateTime? LockoutUntilUtc { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DateTime? UpdatedAtUtc { get; set; }
}

public class CreateUserRequest
{
    public string Username { get; set; } = string.Empty;
    /// <summary>
    /// Serialized with the default property name "Password", which contains "password", so
    /// RequestAuditCaptureFilter masks it as "***" before the body reaches the audit log.
    /// </summary>
    public string Password { get; set; } = string.Empty;
    public string Role { get; set; } = "user";
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Notes { get; set; }
    public string? Observations { get; set; }
}

/// <summary>
/// Solo se actualizan los campos no nulos.
/// </summary>
public class UpdateUserProfileRequest
{
    /// <summary>
    /// Username, Role and Password have no member here, so a profile update cannot change them.
    /// </summary>
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Notes { get; set; }
    public string? Observations { get; set; }
}

public class LoginRequest
{
    public string Username { get; set; } = string.Empty;
    /// <summary>
    /// Masked in the audit body the same way as CreateUserRequest.Password.
    /// </summary>
    public string Password { get; set; } = string.Empty;
}

public class AuthTokenResponseDto
{
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    /// <summary>
    /// Matches the "Bearer" scheme that clients put in the Authorization header.
    /// </summary>
    public string TokenType { get; set; } = "Bearer";
    public int ExpiresIn { get; set; }
    public string UserName { get; set; } = string.Empty;
    public int UserId { get; set; }
    public string Role { get; set; } = string.Empty;
}

public class UserDto
{
    public int UserId { get; set; }
    public string Username { get; set; } = string.Empty;
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string Role { get; set; } = string.Empty;
    public bool IsActive { get; set; }
}
