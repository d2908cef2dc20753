using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Service.Interfaces;

public interface IAuthService
{
    /// <summary>
    /// Lowercase name is part of the contract; implementations and callers must match it exactly.
    /// </summary>
    Task<AuthenticateResult> authenticate(string username, string password);
    Task<User?> GetUserById(int userId);
    Task<User?> GetUserByUsername(string username);
    /// <summary>
    /// Paged listing; defaults return the first 100 users.
    /// </summary>
    Task<List<User>> GetUsers(int skip = 0, int take = 100);
    Task<bool> SetUserActive(int userId, bool isActive);
    Task<bool> SetUserRole(int userId, string role);
    /// <summary>
    /// replacedById links a rotated token to its successor, so the chain of refresh tokens can be
    /// followed.
    /// </summary>
    Task SaveRefreshToken(int userId, string token, DateTime expires, string? createdByIp = null, Guid? replacedById = null);
    Task<RefreshToken?> GetRefreshToken(string token);
    Task<bool> RevokeRefreshToken(string token);
    Task<bool> ResetUserLockout(int userId);
    Task<bool> SetUserPassword(int userId, string newPassword);
    /// <summary>
    /// Writes an audit row without a body; attemptedUsername records the login name when no userId
    /// is known.
    /// </summary>
    /// <remarks>
    /// The parameter names are the ones AuthController passes by name: endpointHint (endpoint),
    /// status (status code), requestId (stored as the endpoint path) and overrideUsername.
    /// </remarks>
    Task AuditLog(int? userId, string action, string endpointHint, string ip, bool success = true, string? userAgent = null, int? status = null, string? requestId = null, string? overrideUsername = null);
    /// <summary>
    /// Returns the new row id, or null when no row id is available. requestBodyTruncated marks a
    /// body cut short before storage.
    /// </summary>
    Task<long?> AuditLogWithPayload(int? userId, string action, string endpoint, string ip, bool success = true, string? userAgent = null, int? statusCode = null, string? endpointPath = null, string? requestBody = null, bool requestBodyTruncated = false, string? contentType = null, string? requestQuery = null, string? requestHeaders = null, string? routeValues = null, string? attemptedUsername = null);

    /// <summary>
    /// Reconstructs the original request body for an audit row, decompressing on
    /// the fly when the writer marked the row as gzip-compressed. Use this in the
    /// /auth/logs UI and in any internal investigation — never read
    /// <see cref="AuditLog.RequestBody"/> or <see cref="AuditLog.Comment"/> raw,
    /// because for compressed rows those columns contain only a placeholder.
    ///
    /// Pass `isCompressed` from `AuditLog.IsCompressed == 1` and the body parameter
    /// from the appropriate column (`RequestBody` for compressed rows,
    /// `Comment` for legacy uncompressed JSON rows). Returns null when the
    /// inputs make no sense (e.g. compressed=true but body is null).
    /// </summary>
    string? ReadAuditPayload(bool isCompressed, byte[]? body, string? legacyBodyText);
    /// <summary>Revoca todos los refresh tokens activos (no revocados ni vencidos) del usuario.
    /// Usado por LogoutAll y como medida de emergencia para invalidar todas las sesiones.</summary>
    Task<int> RevokeAllRefreshTokens(int userId, string? reason = null);
    /// <summary>
    /// Check UserExists first; returns null when no user is created.
    /// </summary>
    Task<User?> CreateUser(string username, string password, string role,
        string? firstName, string? lastName, string? email, string? phoneNumber, string? notes, string? observations);
    /// <summary>True si un login con ese username ya existe (para validación previa a CreateUser).</summary>
    Task<bool> UserExists(string username);
    /// <summary>Parcial: solo actualiza campos no null del request. Retorna false si no existe.</summary>
    Task<bool> UpdateUserProfile(int userId, UpdateUserProfileRequest request);
    /// <summary>Valida la contraseña plaintext contra el hash almacenado en MSSQL. Solo lee la tabla, sin escritura.</summary>
    Task<bool> VerifyPassword(int userId, string password);
    /// <summary>
    /// Prepara el usuario (username, hash BCrypt con su sal, email) para UpsertUserAsync; no escribe en la base.
    /// </summary>
    Task<User> AddUserAsync(string username, string password, string email, CancellationToken cancellationToken);
    /// <summary>
    /// Crea el usuario si no existe; si existe, le vuelve a aplicar hash, email y rol.
    /// </summary>
    Task<User?> UpsertUserAsync(string username, string passwordHash, string? salt, string? email, string role, CancellationToken cancellationToken);
}
