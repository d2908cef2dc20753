/*
 * Stores and reads authentication data in SQL Server: user accounts, refresh tokens kept as
 * hashes, failed-login counts with lockout, and audit entries with optional request payloads.
 * Every public method opens its own connection through CreateConnection, which takes the payments
 * connection string and replaces only its catalog with the auth database, so no connection or
 * transaction is shared between calls. User reads go through QueryUsersAsync and MapUser over the
 * fixed UserColumns list. Single-statement writes go through ExecuteAsync, and the bool-returning
 * ones report success as affected rows above zero. Refresh token strings pass through HashToken
 * before any insert, lookup or revoke, so the same raw string always reaches the same 32-byte key.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Infrastructure.SqlServer.Services;

/// <summary>
/// Users, refresh tokens, lockout and audit in the auth database (AuthDbName) whose tables
/// DbSchemaInitializer.EnsureAuthDatabaseAsync creates. Usernames match through the computed
/// UsernameNormalized column; refresh tokens are stored only as their SHA-256 hash.
/// </summary>
public class SqlAuthRepository(ILogger<SqlAuthRepository> logger, IConfiguration configuration) : IAuthRepository
{
    private readonly ILogger<SqlAuthRepository> _logger = logger;
    private readonly IConfiguration _configuration = configuration;

    /// <summary>
    /// Every user SELECT uses this list, and MapUser reads each column by name, so a column removed
    /// here but still read there makes the reader indexer throw.
    /// </summary>
    private const string UserColumns = "UserId, Username, PasswordHash, Role, IsActive, FirstName, LastName, Email, PhoneNumber, Notes, Observations, FailedLogins, LockoutUntilUtc, CreatedAtUtc, UpdatedAtUtc";

    private SqlConnection CreateConnection()
    {
        // Server, credentials and other options come from ConnectionStrings:Payments, or from
        // MSSqlConnection when that key is absent.
        var builder = new SqlConnectionStringBuilder(_configuration["ConnectionStrings:Payments"] ?? _configuration["ConnectionStrings:MSSqlConnection"]);
        // Only the catalog changes: AuthDbName if configured, otherwise this fixed fallback name.
        builder.InitialCatalog = _configuration["AuthDbName"] ?? "BDAuth_Pdv";
        return new SqlConnection(builder.ConnectionString);
    }

    /// <summary>
    /// Turns a C# null into DBNull so the command sends SQL NULL; a parameter whose Value is null
    /// counts as not supplied and the command fails.
    /// </summary>
    private static object Db(object? value) => value ?? DBNull.Value;
    /// <summary>
    /// Reverse of Db for nullable text columns: DBNull becomes null, and any non-string value makes
    /// the cast throw.
    /// </summary>
    private static string? Str(object value) => value is DBNull ? null : (string)value;

    /// <summary>
    /// A null token hashes the same as the empty string. The digest is always 32 bytes, which
    /// matches the VarBinary(32) parameters that store and compare it.
    /// </summary>
    private static byte[] HashToken(string tokenRaw)
    {
        using var sha = SHA256.Create();
        return sha.ComputeHash(Encoding.UTF8.GetBytes(tokenRaw ?? string.Empty));
    }

    /// <summary>
    /// Username, PasswordHash, Role and CreatedAtUtc use direct casts and throw on NULL, so they
    /// are treated as required. The "as DateTime?" reads turn DBNull into null.
    /// </summary>
    private static User MapUser(SqlDataReader r) => new User
    {
        UserId = Convert.ToInt32(r["UserId"]),
        Username = (string)r["Username"],
        PasswordHash = (string)r["PasswordHash"],
        Role = (string)r["Role"],
        IsActive = Convert.ToBoolean(r["IsActive"]),
        FirstName = Str(r["FirstName"]),
        LastName = Str(r["LastName"]),
        Email = Str(r["Email"]),
        PhoneNumber = Str(r["PhoneNumber"]),
        Notes = Str(r["Notes"]),
        Observations = Str(r["Observations"]),
        FailedLogins = Convert.ToInt32(r["FailedLogins"]),
        LockoutUntilUtc = r["LockoutUntilUtc"] as DateTime?,
        CreatedAtUtc = (DateTime)r["CreatedAtUtc"],
        UpdatedAtUtc = r["UpdatedAtUtc"] as DateTime?,
    };

    /// <summary>
    /// Parameter types are inferred from the CLR values by AddWithValue. Reader, command and
    /// connection are disposed in reverse order on return, and no matching rows gives an empty list
    /// rather than null.
    /// </summary>
    private async Task<List<User>> QueryUsersAsync(string sql, params (string Name, object Value)[] values)
    {
        var list = new List<User>();
        await using var conn = CreateConnection();
        await conn.OpenAsync();
        await using var cmd = new SqlCommand(sql, conn);
        foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value);
        await using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync()) list.Add(MapUser(reader));
        return list;
    }

    /// <summary>
    /// Returns the affected row count, which callers compare with zero to detect a missing UserId.
    /// </summary>
    private async Task<int> ExecuteAsync(string sql, params (string Name, object Value)[] values)
    {
        await using var conn = CreateConnection();
        await conn.OpenAsync();
        await using var cmd = new SqlCommand(sql, conn);
        foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value);
        return await cmd.ExecuteNonQueryAsync();
    }

    public async Task<User?> GetUserByIdAsync(int userId)
    {
        // Only the first row is used, so null means no user has that id.
        var users = await QueryUsersAsync($"SELECT {UserColumns} FROM Users WHERE UserId = @UserId", ("@UserId", userId));
        return users.Count > 0 ? users[0] : null;
    }

    public async Task<User?> GetUserByUsernameAsync(string username)
    {
        // The input is trimmed and upper-cased in SQL before the comparison, so "  alice " is
        // compared as "ALICE". A null username is sent as an empty string so the parameter is
        // still bound.
        var users = await QueryUsersAsync($"SELECT {UserColumns} FROM Users WHERE UsernameNormalized = UPPER(LTRIM(RTRIM(@Username)))", ("@Username", username ?? string.Empty));
        return users.Count > 0 ? users[0] : null;
    }

    /// <summary>
    /// OFFSET/FETCH needs an ORDER BY; ordering by UserId keeps pages stable. For example, skip 20
    /// and take 10 return the 21st to 30th users by id.
    /// </summary>
    public Task<List<User>> GetUsersAsync(int skip, int take)
        => QueryUsersAsync($"SELECT {UserColumns} FROM Users ORDER BY UserId OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY", ("@Skip", skip), ("@Take", take));

    public async Task<User> CreateUserAsync(CreateUserRequest request, string passwordHash)
    {
        await using var conn = CreateConnection();
        await conn.OpenAsync();
        // IsActive is written as the literal 1, so every new user starts active. OUTPUT
        // INSERTED.UserId returns the new key as the scalar result.
        await using var cmd = new SqlCommand(@"INSERT INTO Users (Username, PasswordHash, Role, IsActive, FirstName, LastName, Email, PhoneNumber, Notes, Observations)
OUTPUT INSERTED.UserId
VALUES (@Username, @PasswordHash, @Role, 1, @FirstName, @LastName, @Email, @PhoneNumber, @Notes, @Observations)", conn);
        // Username must be non-null; surrounding spaces are removed before storing.
        cmd.Parameters.AddWithValue("@Username", request.Username.Trim());
        cmd.Parameters.AddWithValue("@PasswordHash", passwordHash);
        // A null, empty or whitespace role falls back to "User".
        cmd.Parameters.AddWithValue("@Role", string.IsNullOrWhiteSpace(request.Role) ? "User" : request.Role);
        cmd.Parameters.AddWithValue("@FirstName", Db(request.FirstName));
        cmd.Parameters.AddWithValue("@LastName", Db(request.LastName));
        cmd.Parameters.AddWithValue("@Email", Db(request.Email));
        cmd.Parameters.AddWithValue("@PhoneNumber", Db(request.PhoneNumber));
        cmd.Parameters.AddWithValue("@Notes", Db(request.Notes));
        cmd.Parameters.AddWithValue("@Observations", Db(request.Observations));
        // ExecuteScalarAsync returns the OUTPUT value, converted here to int.
        var id = Convert.ToInt32(await cmd.ExecuteScalarAsync());
        // The row is read again on a new connection so the returned User carries the values the
        // database filled in, such as CreatedAtUtc and FailedLogins.
        return (await GetUserByIdAsync(id))!;
    }

    /// <summary>
    /// COALESCE makes this a partial update: a null field keeps its stored value, so no field can
    /// be cleared to NULL here, while an empty string does overwrite. Returns false when no row has
    /// that UserId.
    /// </summary>
    public async Task<bool> UpdateUserProfileAsync(int userId, UpdateUserProfileRequest request)
        => await ExecuteAsync(@"UPDATE Users SET
    FirstName = COALESCE(@FirstName, FirstName),
    LastName = COALESCE(@LastName, LastName),
    Email = COALESCE(@Email, Email),
    PhoneNumber = COALESCE(@PhoneNumber, PhoneNumber),
    Notes = COALESCE(@Notes, Notes),
    Observations = COALESCE(@Observations, Observations),
    UpdatedAtUtc = SYSUTCDATETIME()
WHERE UserId = @UserId",
            ("@UserId", userId), ("@FirstName", Db(request.FirstName)), ("@LastName", Db(request.LastName)), ("@Email", Db(request.Email)),
            ("@PhoneNumber", Db(request.PhoneNumber)), ("@Notes", Db(request.Notes)), ("@Observations", Db(request.Observations))) > 0;

    /// <summary>
    /// Returns false when no row has that UserId.
    /// </summary>
    public async Task<bool> SetUserActiveAsync(int userId, bool isActive)
        => await ExecuteAsync("UPDATE Users SET IsActive = @IsActive, UpdatedAtUtc = SYSUTCDATETIME() WHERE UserId = @UserId", ("@UserId", userId), ("@IsActive", isActive)) > 0;

    public async Task<bool> SetUserRoleAsync(int userId, string role)
        => await ExecuteAsync("UPDATE Users SET Role = @Role, UpdatedAtUtc = SYSUTCDATETIME() WHERE UserId = @UserId", ("@UserId", userId), ("@Role", role)) > 0;

    /// <summary>
    /// Only PasswordHash and UpdatedAtUtc change; the failed-login count, lockout and refresh
    /// tokens are left as they are.
    /// </summary>
    public async Task<bool> SetUserPasswordAsync(int userId, string passwordHash, string? reason = null)
        => await ExecuteAsync("UPDATE Users SET PasswordHash = @PasswordHash, UpdatedAtUtc = SYSUTCDATETIME() WHERE UserId = @UserId", ("@UserId", userId), ("@PasswordHash", passwordHash)) > 0;

    public async Task SaveRefreshTokenAsync(int userId, string tokenRaw, DateTime expiresUtc, string? createdByIp = null, Guid? replacedById = null)
    {
        await using var conn = CreateConnection();
        await conn.OpenAsync();
        await using var cmd = new SqlCommand(@"INSERT INTO RefreshTokens (UserId, TokenHash, ExpiresAtUtc, CreatedByIp, ReplacedById)
VALUES (@UserId, @TokenHash, @ExpiresAtUtc, @CreatedByIp, @ReplacedById)", conn);
        cmd.Parameters.AddWithValue("@UserId", userId);
        // Only the SHA-256 hash of the raw token is written, never the token itself.
        cmd.Parameters.Add("@TokenHash", System.Data.SqlDbType.VarBinary, 32).Value = HashToken(tokenRaw);
        cmd.Parameters.AddWithValue("@ExpiresAtUtc", expiresUtc);
        cmd.Parameters.AddWithValue("@CreatedByIp", Db(createdByIp));
        // The explicit UniqueIdentifier type lets a null Guid go through as a typed NULL.
        cmd.Parameters.Add("@ReplacedById", System.Data.SqlDbType.UniqueIdentifier).Value = Db(replacedById);
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Takes the token as the client holds it and looks it up by its hash.
    /// </summary>
    public async Task<RefreshToken?> GetRefreshTokenAsync(string tokenHash)
    {
        await using var conn = CreateConnection();
        await conn.OpenAsync();
        // If the same hash was saved more than once, TOP 1 with CreatedAtUtc DESC picks the newest
        // row.
        await using var cmd = new SqlCommand("SELECT TOP 1 RefreshTokenId, UserId, ExpiresAtUtc, RevokedAtUtc FROM RefreshTokens WHERE TokenHash = @TokenHash ORDER BY CreatedAtUtc DESC", conn);
        cmd.Parameters.Add("@TokenHash", System.Data.SqlDbType.VarBinary, 32).Value = HashToken(tokenHash);
        await using var reader = await cmd.ExecuteReaderAsync();
        // Expired and revoked tokens are still returned; the caller must check ExpiresAtUtc and
        // RevokedAtUtc.
        if (!await reader.ReadAsync()) return null;
        return new RefreshToken
        {
            RefreshTokenId = (Guid)reader["RefreshTokenId"],
            UserId = Convert.ToInt32(reader["UserId"]),
            ExpiresAtUtc = (DateTime)reader["ExpiresAtUtc"],
            RevokedAtUtc = reader["RevokedAtUtc"] as DateTime?,
        };
    }

    public async Task<bool> RevokeRefreshTokenAsync(string tokenHash)
    {
        await using var conn = CreateConnection();
        await conn.OpenAsync();
        // The RevokedAtUtc IS NULL filter keeps the first revocation time, so a second call for
        // the same token returns false.
        await using var cmd = new SqlCommand("UPDATE RefreshTokens SET RevokedAtUtc = SYSUTCDATETIME() WHERE TokenHash = @TokenHash AND RevokedAtUtc IS NULL", conn);
        cmd.Parameters.Add("@TokenHash", System.Data.SqlDbType.VarBinary, 32).Value = HashToken(tokenHash);
        return await cmd.ExecuteNonQueryAsync() > 0;
    }

    /// <summary>
    /// Only tokens that are unrevoked and not yet expired are stamped; expired ones keep
    /// RevokedAtUtc NULL. Returns how many were revoked.
    /// </summary>
    public Task<int> RevokeAllRefreshTokensAsync(int userId, string? reason = null)
        => ExecuteAsync("UPDATE RefreshTokens SET RevokedAtUtc = SYSUTCDATETIME() WHERE UserId = @UserId AND RevokedAtUtc IS NULL AND ExpiresAtUtc > SYSUTCDATETIME()", ("@UserId", userId));

    /// <summary>
    /// Counts the failure; reaching maxFails locks the user for lockMinutes from now.
    /// </summary>
    public Task RegisterFailedLoginAttemptAsync(int userId, int maxFails, int lockMinutes)
        => ExecuteAsync(@"UPDATE Users SET
    FailedLogins = FailedLogins + 1,
    LockoutUntilUtc = CASE WHEN FailedLogins + 1 >= @MaxFails THEN DATEADD(MINUTE, @LockMinutes, SYSUTCDATETIME()) ELSE LockoutUntilUtc END,
    UpdatedAtUtc = SYSUTCDATETIME()
WHERE UserId = @UserId", ("@UserId", userId), ("@MaxFails", maxFails), ("@LockMinutes", lockMinutes));

    /// <summary>
    /// Clears both the counter and the lockout in one statement; nothing is returned, so an unknown
    /// UserId goes unnoticed.
    /// </summary>
    public Task ResetLockoutAsync(int userId)
        => ExecuteAsync("UPDATE Users SET FailedLogins = 0, LockoutUntilUtc = NULL, UpdatedAtUtc = SYSUTCDATETIME() WHERE UserId = @UserId", ("@UserId", userId));

    /// <summary>
    /// One AuditLog row and, when the request carried a body, query, headers or route values, its
    /// AuditLogPayload row. Returns the LogId, or null when the entry could not be written.
    /// </summary>
    public async Task<long?> AuditLogAsync(AuditLogEntry entry)
    {
        // Opening the connection is inside the try as well, so every failure here becomes a logged
        // null instead of an exception for the caller.
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            // Both inserts run in this transaction, so a payload row never exists without its
            // AuditLog row. If anything throws before the commit, disposing the transaction rolls
            // it back.
            await using var tx = conn.BeginTransaction();
            long logId;
            await using (var cmd = new SqlCommand(@"INSERT INTO AuditLog (UserId, Action, Endpoint, Success, StatusCode, IpAddress, UserAgent, EndpointPath, AttemptedUsername)
OUTPUT INSERTED.LogId
VALUES (@UserId, @Action, @Endpoint, @Success, @StatusCode, @IpAddress, @UserAgent, @EndpointPath, @AttemptedUsername)", conn, tx))
            {
                cmd.Parameters.AddWithValue("@UserId", Db(entry.UserId));
                // Action is the only text field sent as an empty string when null; the others
                // become SQL NULL.
                cmd.Parameters.AddWithValue("@Action", entry.Action ?? string.Empty);
                cmd.Parameters.AddWithValue("@Endpoint", Db(entry.Endpoint));
                cmd.Parameters.AddWithValue("@Success", entry.Success);
                cmd.Parameters.AddWithValue("@StatusCode", Db(entry.StatusCode));
                cmd.Parameters.AddWithValue("@IpAddress", Db(entry.Ip));
                cmd.Parameters.AddWithValue("@UserAgent", Db(entry.UserAgent));
                cmd.Parameters.AddWithValue("@EndpointPath", Db(entry.EndpointPath));
                cmd.Parameters.AddWithValue("@AttemptedUsername", Db(entry.AttemptedUsername));
                // LogId comes from the OUTPUT clause and keys the payload row below.
                logId = Convert.ToInt64(await cmd.ExecuteScalarAsync());
            }

            // BodyBlob takes precedence; otherwise RequestBody is encoded as UTF-8, so the text
            // "{}" becomes 2 bytes.
            var body = entry.BodyBlob ?? (entry.RequestBody is null ? null : Encoding.UTF8.GetBytes(entry.RequestBody));
            // The payload row is written only if at least one of these four values is present; a
            // ContentType alone does not cause one.
            if (body != null || entry.RequestQuery != null || entry.RequestHeaders != null || entry.RouteValues != null)
            {
                await using var cmd = new SqlCommand(@"INSERT INTO AuditLogPayload (LogId, ContentType, Body, IsCompressed, BodyHash, BodyBytes, Truncated, QueryString, Headers, RouteValues)
VALUES (@LogId, @ContentType, @Body, @IsCompressed, @BodyHash, @BodyBytes, @Truncated, @QueryString, @Headers, @RouteValues)", conn, tx);
                cmd.Parameters.AddWithValue("@LogId", logId);
                cmd.Parameters.AddWithValue("@ContentType", Db(entry.ContentType));
                // Size -1 binds the parameter as VARBINARY(MAX).
                cmd.Parameters.Add("@Body", System.Data.SqlDbType.VarBinary, -1).Value = Db(body);
                cmd.Parameters.AddWithValue("@IsCompressed", entry.IsCompressed);
                // BodyHash and BodyBytes both describe the bytes as stored, which are compressed
                // when IsCompressed is set; the 2-byte body above gives BodyBytes 2.
                using (var sha = SHA256.Create())
                    cmd.Parameters.Add("@BodyHash", System.Data.SqlDbType.VarBinary, 32).Value = body is null ? DBNull.Value : sha.ComputeHash(body);
                cmd.Parameters.AddWithValue("@BodyBytes", Db(body?.Length));
                cmd.Parameters.AddWithValue("@Truncated", entry.RequestBodyTruncated);
                cmd.Parameters.AddWithValue("@QueryString", Db(entry.RequestQuery));
                cmd.Parameters.AddWithValue("@Headers", Db(entry.RequestHeaders));
                cmd.Parameters.AddWithValue("@RouteValues", Db(entry.RouteValues));
                await cmd.ExecuteNonQueryAsync();
            }
            // The commit comes only after both inserts have succeeded.
            await tx.CommitAsync();
            return logId;
        }
        catch (Exception ex)
        {
            // Action is passed as a structured log value next to the exception.
            _logger.LogError(ex, "Error writing audit log entry {Action}", entry.Action);
            return null;
        }
    }

    public async Task<bool> UserExistsAsync(string username)
    {
        await using var conn = CreateConnection();
        await conn.OpenAsync();
        await using var cmd = new SqlCommand("SELECT COUNT(*) FROM Users WHERE UsernameNormalized = UPPER(LTRIM(RTRIM(@Username)))", conn);
        cmd.Parameters.AddWithValue("@Username", username ?? string.Empty);
        // COUNT(*) comes back as an int, and any count above zero means the name is taken under
        // the same trim and upper-case rule as GetUserByUsernameAsync.
        return (int)(await cmd.ExecuteScalarAsync() ?? 0) > 0;
    }
}
