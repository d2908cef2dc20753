/*
 * Handles user authentication and account administration on top of an IAuthRepository, and writes
 * audit entries, gzip-compressing request bodies when they are large. authenticate looks the user
 * up by trimmed name and checks active state and lockout before it verifies the BCrypt hash. It
 * reports the outcome in an AuthenticateResult instead of throwing: success resets the failure
 * counters and a wrong password records a failed attempt. Most other members forward to the
 * repository, some after trimming or validating input. Payloads written by AuditLogWithPayload are
 * read back through ReadAuditPayload and ReadBody, which rely on the same UTF-8 and gzip framing
 * as CompressUtf8.
 */
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;
using System.IO.Compression;
using System.Text;
using BC = BCrypt.Net.BCrypt;

namespace Jalsanix.Payments.Service.Services;

public class AuthService : Interfaces.IAuthService
{
    private readonly IAuthRepository _repo;
    private readonly ILogger<AuthService> _logger;
    /// <summary>
    /// Failure threshold and lock length in minutes; both are only passed to
    /// RegisterFailedLoginAttemptAsync, which decides how they are applied.
    /// </summary>
    private const int MaxFails = 5;
    private const int LockMinutes = 15;
    /// <summary>
    /// BCrypt hash verified against when the username matches no user, so that path also spends one
    /// BCrypt verification before returning.
    /// </summary>
    private const string DummyHash = "$2a$12$vC1dsE2HbzqLmJwWjZAm3O49A9QM6caWVzf9Gm7OScZVZzJok9HQS";

    public AuthService(IAuthRepository repo, ILogger<AuthService> logger)
    {
        _repo = repo;
        _logger = logger;
    }

    /// <summary>
    /// Gzips the text as UTF-8 without a byte order mark; leaveOpen on both wrappers keeps the
    /// MemoryStream usable after they are disposed.
    /// </summary>
    private static byte[] CompressUtf8(string content)
    {
        using var ms = new MemoryStream();
        using (var gz = new GZipStream(ms, CompressionLevel.Optimal, leaveOpen: true))
        using (var writer = new StreamWriter(gz, new UTF8Encoding(false), bufferSize: 16 * 1024, leaveOpen: true))
        {
            writer.Write(content);
        }
        // ToArray runs only after the inner block has disposed the writer and gzip stream, which
        // flushes the gzip trailer; reading the buffer earlier would give incomplete data.
        return ms.ToArray();
    }

    private static bool IsValidEmail(string email)
    {
        try
        {
            var addr = new System.Net.Mail.MailAddress(email);
            return addr.Address == email;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null for a null or empty blob, decodes it as plain UTF-8 when not compressed, and
    /// otherwise gunzips it; a blob that is not valid gzip makes the read throw, which
    /// ReadAuditPayload turns into a marker string.
    /// </summary>
    public static string? ReadBody(byte[]? bodyBlob, bool isCompressed)
    {
        if (bodyBlob is null || bodyBlob.Length == 0) return null;
        if (!isCompressed) return Encoding.UTF8.GetString(bodyBlob);

        using var input = new MemoryStream(bodyBlob);
        using var gz = new GZipStream(input, CompressionMode.Decompress);
        using var sr = new StreamReader(gz, Encoding.UTF8, detectEncodingFromByteOrderMarks: false, bufferSize: 16 * 1024, leaveOpen: false);
        return sr.ReadToEnd();
    }

    /// <summary>
    /// An unknown user or an empty stored hash gives false; a null password is verified as an empty
    /// string.
    /// </summary>
    public async Task<bool> VerifyPassword(int userId, string password)
    {
        var u = await _repo.GetUserByIdAsync(userId);
        if (u is null || string.IsNullOrEmpty(u.PasswordHash)) return false;

        return BC.Verify(password ?? string.Empty, u.PasswordHash);
    }

    /// <summary>
    /// The order of checks matters: an inactive account is reported before a locked one, and a
    /// locked account is rejected before the password is verified, so even the right password fails
    /// while LockoutUntilUtc lies in the future, and no failed attempt is recorded. Only the
    /// no-user and exception results leave UserId unset.
    /// </summary>
    public async Task<AuthenticateResult> authenticate(string username, string password)
    {
        username = (username ?? string.Empty).Trim();

        try
        {
            var user = await _repo.GetUserByUsernameAsync(username);
            if (user is null)
            {
                // timing equalization
                BC.Verify(password ?? string.Empty, DummyHash);
                return new AuthenticateResult
                {
                    UsernameAttempted = username,
                    FailReason = AuthFailReason.InvalidCredentials
                };
            }
            if (!user.IsActive)
            {
                return new AuthenticateResult
                {
                    UsernameAttempted = username,
                    UserId = user.UserId,
                    FailReason = AuthFailReason.UserInactive
                };
            }
            // The lockout applies only while the stored UTC time is later than now; a past value
            // falls through to password verification and is cleared by a successful login.
            if (user.LockoutUntilUtc.HasValue && user.LockoutUntilUtc.Value > DateTime.UtcNow)
            {
                return new AuthenticateResult
                {
                    UsernameAttempted = username,
                    UserId = user.UserId,
                    FailReason = AuthFailReason.UserLocked
                };
            }

            var ok = BC.Verify(password ?? string.Empty, user.PasswordHash);

            if (ok)
            {
                // The reset call is skipped when there is nothing to clear, so an account with no
                // failures and no lockout causes no repository write.
                if (user.FailedLogins != 0 || user.LockoutUntilUtc.HasValue)
                    await _repo.ResetLockoutAsync(user.UserId);

                user.PasswordHash = string.Empty; // do not return hash
                return new AuthenticateResult
                {
                    UsernameAttempted = username,
                    UserId = user.UserId,
                    User = user,
                    FailReason = AuthFailReason.None
                };
            }
            else
            {
                // Records the failure with the threshold and lock length; the result returned here
                // does not say whether a lockout was set, and any lockout shows only on a later
                // call as UserLocked.
                await _repo.RegisterFailedLoginAttemptAsync(user.UserId, MaxFails, LockMinutes);
                return new AuthenticateResult
                {
                    UsernameAttempted = username,
                    UserId = user.UserId,
                    FailReason = AuthFailReason.WrongPassword
                };
            }
        }
        catch (Exception ex)
        {
            // Any repository or hashing exception is logged and reported to the caller as
            // InvalidCredentials, with no UserId.
            _logger.LogError(ex, "Error authenticating user {Username}", username);
            return new AuthenticateResult
            {
                UsernameAttempted = username,
                FailReason = AuthFailReason.InvalidCredentials
            };
        }
    }

    /// <summary>
    /// Role defaults to "User" when blank, and the optional text fields become empty strings. An
    /// empty username or password returns null without a write; a null password throws at the
    /// length check, and the catch logs it and also returns null.
    /// </summary>
    public async Task<User?> CreateUser(string username, string password, string role, string firstName, string lastName, string email, string phoneNumber, string notes, string observations)
    {
        try
        {
            username = (username ?? string.Empty).Trim();
            role = string.IsNullOrWhiteSpace(role) ? "User" : role.Trim();
            if (username.Length == 0 || password.Length == 0) return null;

            // The hash uses the library's default work factor and is handed to CreateUserAsync
            // together with the request.
            var hash = BCrypt.Net.BCrypt.HashPassword(password);

            var request = new CreateUserRequest
            {
                Username = username,
                Password = password,
                Role = role,
                FirstName = firstName ?? string.Empty,
                LastName = lastName ?? string.Empty,
                Email = email ?? string.Empty,
                PhoneNumber = phoneNumber ?? string.Empty,
                Notes = notes ?? string.Empty,
                Observations = observations ?? string.Empty
            };

            var user = await _repo.CreateUserAsync(request, hash);
            return user;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating user {Username}", username);
            return null;
        }
    }

    public async Task<User?> GetUserById(int userId)
    {
        var u = await _repo.GetUserByIdAsync(userId);
        return u; 
    }

    public async Task<User?> GetUserByUsername(string username)
    {
        var u = await _repo.GetUserByUsernameAsync(username);
        return u;
    }

    /// <summary>
    /// Paging values pass straight through; the defaults read the first 100 users.
    /// </summary>
    public async Task<List<User>> GetUsers(int skip = 0, int take = 100)
    {
        var users = await _repo.GetUsersAsync(skip, take);
        return users;
    }

    public async Task<bool> SetUserActive(int userId, bool isActive)
    {
        var ok = await _repo.SetUserActiveAsync(userId, isActive);
        return ok;
    }

    public async Task<bool> SetUserRole(int userId, string role)
    {
        var ok = await _repo.SetUserRoleAsync(userId, role);
        return ok;
    }

    public async Task SaveRefreshToken(int userId, string token, DateTime expiresUtc, string? createdByIp = null, Guid? replacedById = null)
    {
        await _repo.SaveRefreshTokenAsync(userId, token, expiresUtc, createdByIp, replacedById);
    }

    public async Task<RefreshToken?> GetRefreshToken(string token)
    {
        var rt = await _repo.GetRefreshTokenAsync(token);
        return rt;
    }

    public async Task<bool> RevokeRefreshToken(string token)
    {
        var ok = await _repo.RevokeRefreshTokenAsync(token);
        return ok;
    }

    /// <summary>
    /// Writes one audit row without a body; the row id that AuditLogAsync returns is discarded
    /// here.
    /// </summary>
    public async Task AuditLog(int? userId, string action, string endpoint, string ip, bool success = true, string? userAgent = null, int? statusCode = null, string? endpointPath = null, string? attemptedUsername = null)
    {
        var entry = new AuditLogEntry
        {
            UserId = userId,
            Action = action,
            Endpoint = endpoint,
            Ip = ip,
            Success = success,
            UserAgent = userAgent,
            StatusCode = statusCode,
            EndpointPath = endpointPath,
            AttemptedUsername = attemptedUsername
        };
        await _repo.AuditLogAsync(entry);
    }

    /// <summary>
    /// Like AuditLog, but also stores request details and returns the id the repository assigns.
    /// </summary>
    public async Task<long?> AuditLogWithPayload(
        int? userId, string action, string endpoint, string ip,
        bool success = true, string? userAgent = null, int? statusCode = null, string? endpointPath = null,
        string? requestBody = null, bool requestBodyTruncated = false, string? contentType = null,
        string? requestQuery = null, string? requestHeaders = null, string? routeValues = null, string? attemptedUsername = null)
    {
        var entry = new AuditLogEntry
        {
            UserId = userId,
            Action = action,
            Endpoint = endpoint,
            Ip = ip,
            Success = success,
            UserAgent = userAgent,
            StatusCode = statusCode,
            EndpointPath = endpointPath,
            AttemptedUsername = attemptedUsername,
            RequestBody = requestBody,
            RequestBodyTruncated = requestBodyTruncated,
            ContentType = contentType,
            RequestQuery = requestQuery,
            RequestHeaders = requestHeaders,
            RouteValues = routeValues,
        };

        // Auto-compress if big (> 40,000 bytes)
        if (!string.IsNullOrWhiteSpace(requestBody))
        {
            // The threshold counts UTF-8 bytes, not characters: 25,000 two-byte characters make
            // 50,000 bytes and are compressed, while 39,000 ASCII characters stay as text. A body
            // that is only whitespace is never compressed.
            var byteCount = Encoding.UTF8.GetByteCount(requestBody);
            if (byteCount > 40_000)
            {
                // IsCompressed is set together with BodyBlob so that readers know to gunzip it.
                entry.BodyBlob = CompressUtf8(requestBody);
                entry.IsCompressed = true;
                entry.RequestBody = null; // prefer compressed storage
            }
        }

        var logId = await _repo.AuditLogAsync(entry); 
        return logId;
    }

    /// <summary>
    /// Prefers the stored blob; when the blob is empty, ReadBody yields null and the plain-text
    /// column is returned instead. Any decode failure returns a fixed error marker rather than
    /// throwing.
    /// </summary>
    public string ReadAuditPayload(bool isCompressed, byte[] body, string? legacyBodyText)
    {
        try
        {
            return ReadBody(body, isCompressed) ?? legacyBodyText!;
        }
        catch
        {
            return "<ERROR: gzip corrupto>";
        }
    }

    /// <summary>
    /// Reports true whenever the repository call completes; a failure shows up only as an
    /// exception.
    /// </summary>
    public async Task<bool> ResetUserLockout(int userId)
    {
        await _repo.ResetLockoutAsync(userId);
        return true;
    }

    /// <summary>
    /// The password is trimmed before the length check and before hashing, so surrounding spaces
    /// are not stored: "  abcdefg  " trims to 7 characters and is refused.
    /// </summary>
    public async Task<bool> SetUserPassword(int userId, string newPassword)
    {
        newPassword = (newPassword ?? string.Empty).Trim();
        if (newPassword.Length < 8) return false; // simple rule

        var hash = BC.HashPassword(newPassword);
        var ok = await _repo.SetUserPasswordAsync(userId, hash);
        return ok;
    }

    /// <summary>
    /// Returns the repository's row count. An audit entry is written only when a reason is given,
    /// with the count in its action text: 3 rows and reason "reset" give "REVOKE_ALL_REFRESH (3)
    /// reset". An audit failure is swallowed, so the count is still returned.
    /// </summary>
    public async Task<int> RevokeAllRefreshTokens(int userId, string? reason = null)
    {
        var rows = await _repo.RevokeAllRefreshTokensAsync(userId, reason);

        if (!string.IsNullOrWhiteSpace(reason))
        {
            try
            {
                await AuditLog(userId, $"REVOKE_ALL_REFRESH ({rows}) {reason}", nameof(RevokeAllRefreshTokens), "server");
            }
            catch { /* ignore */ }
        }

        return rows;
    }

    public async Task<bool> UserExists(string username)
    {
        var exist = await _repo.UserExistsAsync(username);
        return exist;
    }

    /// <summary>
    /// Builds a User in memory only and saves nothing; the salt is kept next to a hash that already
    /// embeds it. Throws ArgumentException for a blank username or an empty password.
    /// </summary>
    public Task<User> AddUserAsync(string username, string password, string email, CancellationToken cancellationToken)
    {
        username = (username ?? string.Empty).Trim();
        if (username.Length == 0 || string.IsNullOrEmpty(password))
            throw new ArgumentException("Username and password are required.");

        var salt = BC.GenerateSalt();
        return Task.FromResult(new User
        {
            Username = username,
            PasswordHash = BC.HashPassword(password, salt),
            Salt = salt,
            Email = email
        });
    }

    /// <summary>
    /// For an unknown name, creates the user with the hash as given. Otherwise it overwrites the
    /// password and role, changes the email only when one is supplied, and reads the user again so
    /// the result reflects every update.
    /// </summary>
    public async Task<User?> UpsertUserAsync(string username, string passwordHash, string? salt, string? email, string role, CancellationToken cancellationToken)
    {
        // The salt travels inside the BCrypt hash; the Users table has no column of its own for it.
        var existing = await _repo.GetUserByUsernameAsync(username);
        if (existing is null)
        {
            var request = new CreateUserRequest { Username = username, Role = role, Email = email ?? string.Empty };
            return await _repo.CreateUserAsync(request, passwordHash);
        }

        await _repo.SetUserPasswordAsync(existing.UserId, passwordHash);
        await _repo.SetUserRoleAsync(existing.UserId, role);
        if (email != null)
            await _repo.UpdateUserProfileAsync(existing.UserId, new UpdateUserProfileRequest { Email = email });
        return await _repo.GetUserByIdAsync(existing.UserId);
    }

    /// <summary>
    /// The email is trimmed and lower-cased only to validate it, and the request goes to the
    /// repository unchanged; an empty or whitespace-only email skips validation and is passed
    /// through.
    /// </summary>
    public async Task<bool> UpdateUserProfile(int userId, UpdateUserProfileRequest r)
    {
        if (r.Email != null)
        {
            var email = r.Email.Trim().ToLowerInvariant();
            if (email.Length > 0 && !IsValidEmail(email)) return false;
        }
        var ok = await _repo.UpdateUserProfileAsync(userId, r);
        return ok;
    }
}
