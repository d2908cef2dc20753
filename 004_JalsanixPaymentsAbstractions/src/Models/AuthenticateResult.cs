namespace Jalsanix.Payments.Abstractions.Models;

// Resultado interno de un intento de autenticación. No es un IActionResult.
public sealed class AuthenticateResult
{
    /// <summary>
    /// Both a None reason and a loaded User are needed; a default instance reports NotFound and is
    /// not a success.
    /// </summary>
    public bool Succeeded => FailReason == AuthFailReason.None && User is not null;

    public User? User { get; init; }
    public int? UserId { get; init; }
    public string UsernameAttempted { get; init; } = string.Empty;
    public AuthFailReason FailReason { get; init; } = AuthFailReason.NotFound;
}
