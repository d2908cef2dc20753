/*
 * Declares the storage contract behind authentication. It covers looking up, paging, creating and
 * editing users, refresh-token records, failed-login lockout and audit entries. Every member is
 * asynchronous. Single-user lookups return a nullable User, so callers must handle null when
 * nothing matches. Most mutators report a bool and the audit call a nullable long.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Abstractions.Interfaces;

public interface IAuthRepository
{
    Task<User?> GetUserByIdAsync(int userId);
    Task<User?> GetUserByUsernameAsync(string username);
    Task<List<User>> GetUsersAsync(int skip, int take);

    Task<User> CreateUserAsync(CreateUserRequest request, string passwordHash);
    Task<bool> UpdateUserProfileAsync(int userId, UpdateUserProfileRequest request);
    Task<bool> SetUserActiveAsync(int userId, bool isActive);
    Task<bool> SetUserRoleAsync(int userId, string role);
    Task<bool> SetUserPasswordAsync(int userId, string passwordHash, string? reason = null);

    // Refresh tokens
    Task SaveRefreshTokenAsync(int userId, string tokenRaw, DateTime expiresUtc, string? createdByIp = null, Guid? replacedById = null);
    Task<Models.RefreshToken?> GetRefreshTokenAsync(string tokenHash);
    Task<bool> RevokeRefreshTokenAsync(string tokenHash);
    Task<int> RevokeAllRefreshTokensAsync(int userId, string? reason = null);

    // Lockout
    Task RegisterFailedLoginAttemptAsync(int userId, int maxFails, int lockMinutes);
    Task ResetLockoutAsync(int userId);

    // Audit
    Task<long?> AuditLogAsync(AuditLogEntry entry);

    // Utilidades
    Task<bool> UserExistsAsync(string username);
}
