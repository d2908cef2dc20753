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
    BadPassword,

    // Nombres con que el servicio (AuthService, AuthController) se refiere a los mismos motivos.
    NoUser = NotFound,
    InvalidCredentials = NotFound,
    UserInactive = Inactive,
    UserLocked = Locked,
    WrongPassword = BadPassword,
    BadPass = BadPassword
}
