/*
 * Serves the HTTP endpoints for login, refresh-token rotation, token revocation and user
 * administration. It hands storage and credential checks to IAuthService and records most outcomes
 * through AuditLog. Login and Refresh both finish in GenerateTokens, which signs an HMAC-SHA256
 * JWT from configuration and stores a new random refresh token that lasts seven days. Actions that
 * target a user id run their own role checks and then share the private helpers further down. Each
 * helper finds the caller through the NameIdentifier claim that GenerateTokens writes into the
 * access token.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration; // Added for IConfiguration
using Microsoft.IdentityModel.Tokens;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Service.Interfaces;
using System.Security.Cryptography;
using System;

namespace Jalsanix.Payments.Service.Controllers.v1;

/// <summary>
/// Every action sits under api/v1/auth and sets its own access rule: AllowAnonymous for login and
/// refresh, and the JwtOnly or AdminOnly policy for the rest.
/// </summary>
[Route("api/v1/auth")]
[ApiController]
[Produces("application/json")]
public class AuthController : ControllerBase
{
    private readonly IAuthService _authService;
    /// <summary>
    /// Each call to GenerateTokens reads the Jwt:ApiSecret, Jwt:Issuer, Jwt:Audience and
    /// Jwt:ExpiresIn keys from here afresh.
    /// </summary>
    private readonly IConfiguration _configuration; // Inject Configuration
    private readonly ILogger<AuthController> _logger;
    /// <summary>
    /// Sent back as TokenType in every token response, so clients put the access token after this
    /// word in the Authorization header.
    /// </summary>
    private const string BearerTokenType = "Bearer";

    public AuthController(
        IAuthService authService, 
        IConfiguration configuration,
        ILogger<AuthController> logger)
    {
        _authService = authService;
        _configuration = configuration;
        _logger = logger;
    }

        // POST /api/v1/auth/login
    [HttpPost("login")]
    [AllowAnonymous]
    [Consumes("application/json")]
    [ProducesResponseType(typeof(AuthTokenResponseDto), 200)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> Login([FromBody] LoginRequest request)
    {
        // "Unknown" stands in when the connection has no remote address, so the audit calls below
        // always get a non-null ip.
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();

        // The result carries Succeeded, the User, the resolved UserId, a FailReason and the
        // username as it was tried, and the branches below read all of these.
        var result = await _authService.authenticate(request.Username, request.Password);

        // The attempted username is stored on the request before success is known, so any later
        // reader of this Items key sees it on failed logins too.
        HttpContext.Items["Audit.OverrideAttemptedUsername"] = result.UsernameAttempted;

        // UserId is only present when the account was found, as with a wrong password. For an
        // unknown username this override is not set.
        if (result.UserId.HasValue)
        {
            HttpContext.Items["Audit.OverrideUserId"] = result.UserId.Value;
        }

        // Both checks are needed, because a result reporting success without a User still takes
        // the failure path.
        if (!result.Succeeded || result.User == null)
        {
            // Turns the fail reason into an audit action code; any reason not listed here is
            // logged as plain LOGIN_FAIL.
            var action = result.FailReason switch
            {
                AuthFailReason.NoUser   => "LOGIN_FAIL_NOUSER",   // usuario no existe
                AuthFailReason.Inactive => "LOGIN_FAIL_INACTIVE", // usuario deshabilitado
                AuthFailReason.Locked   => "LOGIN_FAIL_LOCKED",   // bloqueo por intentos fallidos
                AuthFailReason.BadPass  => "LOGIN_FAIL_BADPASS",  // usuario existe pero pass inválida
                _ => "LOGIN_FAIL"
            };

            await _authService.AuditLog(
                userId: result.UserId,
                action: action,
                endpointHint: "login",
                ip: ip,
                success: false,
                userAgent: ua,
                status: 401,
                requestId: null,
                overrideUsername: result.UsernameAttempted
            );

            // Every failure reason gets the same bare 401, so the client cannot tell an unknown
            // user from a locked one; the reason is kept only in the audit log.
            return Unauthorized();
        }

        var user = result.User;
        // This call also stores a new refresh token, so each successful login adds one more active
        // refresh token for the user.
        var tokens = await GenerateTokens(user);

        await _authService.AuditLog(user.UserId, "LOGIN_OK", "login", ip, true, ua, status: 200, overrideUsername: result.UsernameAttempted);

        return Ok(tokens);
    }

    // POST /api/v1/auth/refresh
    [HttpPost("refresh")]
    [AllowAnonymous]
    [Consumes("application/json")]
    [ProducesResponseType(typeof(AuthTokenResponseDto), 200)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> Refresh([FromBody] RefreshTokenRequest request)
    {
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();

        // The token is looked up exactly as the client sent it, without trimming, unlike the
        // single-token path in Revoke.
        var storedToken = await _authService.GetRefreshToken(request.Token);
        // A missing token and an inactive one give the same 401. No user is known yet, so the
        // audit entry has a null user id.
        if (storedToken == null || !storedToken.IsActive)
        {
            await _authService.AuditLog(null, "REFRESH_FAIL", "refresh", ip, false, ua, status: 401);
            return Unauthorized(new { error = "Invalid Token" });
        }

        var user = await _authService.GetUserById(storedToken.UserId);
        if (user == null)
        {
            await _authService.AuditLog(storedToken.UserId, "REFRESH_FAIL", "refresh", ip, false, ua, status: 401);
            return Unauthorized();
        }

        // Set once the token's owner is known, so it also applies to the inactive and
        // already-revoked failures below.
        HttpContext.Items["Audit.OverrideAttemptedUsername"] = user.Username;

        // A disabled user cannot refresh, even with a token that is still active, because
        // SetUserActive(false) does not revoke tokens.
        if (!user.IsActive)
        {
            await _authService.AuditLog(user.UserId, "REFRESH_FAIL_INACTIVE", "refresh", ip, false, ua, status: 401, overrideUsername: user.Username);
            return Unauthorized(new { error = "User disabled" });
        }

        // The old token is revoked before a new pair is issued, so each refresh token works once.
        // If the revoke reports false, no new tokens are made and the request fails.
        var revoked = await _authService.RevokeRefreshToken(request.Token);
        if (!revoked)
        {
            await _authService.AuditLog(user.UserId, "REFRESH_FAIL", "refresh", ip, false, ua, status: 401, overrideUsername: user.Username);
            return Unauthorized(new { error = "Token already used or revoked" });
        }

        var newTokens = await GenerateTokens(user);
        // Unlike Login, the user id override is set only on success, after the new tokens exist.
        HttpContext.Items["Audit.OverrideUserId"] = user.UserId;

        await _authService.AuditLog(user.UserId, "REFRESH_OK", "refresh", ip, true, ua, status: 200, overrideUsername: user.Username);
        return Ok(newTokens);
    }

    // POST /api/v1/auth/revoke  -> cada usuario revoca SUS refresh tokens
    [HttpPost("revoke")]
    [Authorize(Policy = "JwtOnly")]
    [Consumes("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> Revoke([FromBody] RevokeRequest request)
    {
        // A missing body becomes a new RevokeRequest, so the property reads below never
        // dereference null.
        request ??= new RevokeRequest();

        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();
        // Comes from the NameIdentifier claim. A missing or non-numeric claim gives 401 even
        // though the policy has already passed.
        var currentUserId = GetCurrentUserId();
        if (currentUserId == null)
            return Unauthorized();

        // A blank RefreshToken counts as a request to revoke everything. For example,
        // {"refreshToken":"  "} revokes all of the caller's tokens, just like {"all":true}.
        var revokeAll = request.All || string.IsNullOrWhiteSpace(request.RefreshToken);

        if (revokeAll)
        {
            // The reason is trimmed, and "user_request" is used when it is blank.
            var reason = string.IsNullOrWhiteSpace(request.Reason) ? "user_request" : request.Reason.Trim();
            var count = await _authService.RevokeAllRefreshTokens(currentUserId.Value, reason);

            // The revoked count goes into the action text itself, e.g. "REVOKE_ALL_OK count=3".
            await _authService.AuditLog(
                currentUserId,
                $"REVOKE_ALL_OK count={count}",
                "revoke",
                ip,
                true,
                ua,
                status: 200,
                overrideUsername: User.Identity?.Name
            );

            return Ok(new { revoked = true, mode = "all", count });
        }
        else
        {
            // This branch only runs when RefreshToken is not blank, so the null-forgiving operator
            // holds. Trimming lets pasted tokens with stray spaces still match.
            var token = request.RefreshToken!.Trim();

            var existing = await _authService.GetRefreshToken(token);
            // An unknown token and a token owned by another user give the same 404, so the
            // response does not show whether someone else's token exists.
            if (existing == null || existing.UserId != currentUserId.Value)
            {
                await _authService.AuditLog(
                    currentUserId,
                    "REVOKE_ONE_FAIL_NOT_OWNED",
                    "revoke",
                    ip,
                    false,
                    ua,
                    status: 404,
                    overrideUsername: User.Identity?.Name
                );
                return NotFound(new { error = "Token not found" });
            }

            // A false result, such as for a token that was already revoked, becomes a 409 after it
            // is audited.
            var ok = await _authService.RevokeRefreshToken(token);

            await _authService.AuditLog(
                currentUserId,
                ok ? "REVOKE_ONE_OK" : "REVOKE_ONE_FAIL",
                "revoke",
                ip,
                ok,
                ua,
                status: ok ? 200 : 409,
                overrideUsername: User.Identity?.Name
            );

            if (!ok) return Conflict(new { error = "Token already revoked or used" });

            return Ok(new { revoked = true, mode = "single" });
        }
    }

    // POST /api/v1/auth/users/{userId}/revoke (ADMIN/devel)
    [HttpPost("users/{userId:int}/revoke")]
    [Authorize(Policy = "AdminOnly")]
    [Consumes("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    public async Task<IActionResult> RevokeUserTokens(
        [FromRoute] int userId,
        [FromBody] AdminRevokeRequest request)
    {
        var currentUserId = GetCurrentUserId();
        // Admins are sent to the self-service route for their own tokens. A null caller id never
        // equals userId, so that case goes on to the revoke.
        if (currentUserId == userId)
            return BadRequest(new { error = "Use POST /api/v1/auth/revoke to revoke your own tokens" });

        // A null body gives a null reason, which RevokeAllForUserInternal replaces with
        // "admin_action".
        return await RevokeAllForUserInternal(userId, request?.Reason);
    }

    // POST /api/v1/auth/users (Admin only) - Create a new user explicitly
    [HttpPost("users")]
    [Authorize(Policy = "AdminOnly")]
    [Consumes("application/json")]
    [ProducesResponseType(typeof(UserDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    [ProducesResponseType(403)]
    public async Task<IActionResult> CreateUser([FromBody] CreateUserRequest request)
    {
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();

        // Only presence is checked here. Username and password are passed on without trimming, and
        // Password is never written to the audit log.
        if (string.IsNullOrWhiteSpace(request.Username) || string.IsNullOrWhiteSpace(request.Password))
            return BadRequest(new { error = "Username and password are required" });

        // The role is trimmed and lowercased, so " Admin " is stored as "admin"; a blank or
        // missing role becomes "user".
        var user = await _authService.CreateUser(
            request.Username, 
            request.Password, 
            string.IsNullOrWhiteSpace(request.Role) ? "user" : request.Role.Trim().ToLowerInvariant(),
            request.FirstName,
            request.LastName,
            request.Email,
            request.PhoneNumber,
            request.Notes,
            request.Observations
        );

        // A null result maps to 409 whatever caused it, since the service gives back no reason.
        if (user == null)
        {
            await _authService.AuditLog(
                GetCurrentUserId(),
                "CREATE_USER_FAIL",
                nameof(CreateUser),
                ip,
                false,
                ua,
                status: 409,
                overrideUsername: HttpContext.User.FindFirst(ClaimTypes.Name)?.Value ?? HttpContext.User.Identity?.Name
            );
            return Conflict(new { error = "User already exists or could not be created" });
        }

        await _authService.AuditLog(
            GetCurrentUserId(),
            $"CREATE_USER_OK ({user.Username})",
            nameof(CreateUser),
            ip,
            true,
            ua,
            status: 200,
            overrideUsername: HttpContext.User.FindFirst(ClaimTypes.Name)?.Value ?? HttpContext.User.Identity?.Name
        );

        return Ok(MapToDto(user));
    }

    // GET /api/v1/auth/users/me
    [HttpGet("users/me")]
    [Authorize(Policy = "JwtOnly")]
    [ProducesResponseType(typeof(UserDto), 200)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> GetMe()
    {
        var userId = GetCurrentUserId();
        // GetMe needs only a valid token; GetUserInternal does the lookup and the auditing.
        if (userId == null) return Unauthorized();
        
        return await GetUserInternal(userId.Value);
    }

    // GET /api/v1/auth/users/{userId}
    [HttpGet("users/{userId:int}")]
    [Authorize(Policy = "JwtOnly")]
    [ProducesResponseType(typeof(UserDto), 200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetUser([FromRoute] int userId)
    {
        var currentUserId = GetCurrentUserId();
        if (currentUserId == null) return Unauthorized();

        var isSelf = currentUserId.Value == userId;
        // Moderators and developers count here too, so they can read any user, not only admins.
        var isAdminOrMod = User.IsInRole("admin") || User.IsInRole("moderator") || User.IsInRole("developer");

        // Anyone outside those roles can only read their own record.
        if (!isSelf && !isAdminOrMod)
            return Forbid();

        return await GetUserInternal(userId);
    }

    // GET /api/v1/auth/users (Admin only)
    [HttpGet("users")]
    [Authorize(Policy = "AdminOnly")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    public async Task<IActionResult> GetUsers([FromQuery] int skip = 0, [FromQuery] int take = 100)
    {
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();
        
        // skip and take go to the service as given, including negative values; the defaults page
        // through 100 users from the start.
        var users = await _authService.GetUsers(skip, take);

        await _authService.AuditLog(
            GetCurrentUserId(), 
            "GET_USERS", 
            nameof(GetUsers), 
            ip, 
            true, 
            ua, 
            status: 200, 
            overrideUsername: HttpContext.User.FindFirst(ClaimTypes.Name)?.Value ?? HttpContext.User.Identity?.Name
        );

        // Each user goes through MapToDto, so the list returns only the fields that MapToDto
        // copies.
        return Ok(users.Select(MapToDto));
    }

    // PUT /api/v1/auth/users/{userId}/active
    [HttpPut("users/{userId:int}/active")]
    [Authorize(Policy = "AdminOnly")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(403)]
    public async Task<IActionResult> SetUserActive([FromRoute] int userId, [FromQuery] bool active)
    {
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();
        
        // Only the active flag changes here. Existing refresh tokens remain, and Refresh rejects
        // them because it checks that the user is active.
        var ok = await _authService.SetUserActive(userId, active);

        await _authService.AuditLog(
            GetCurrentUserId(),
            ok ? $"SET_USER_ACTIVE_OK ({userId}={active})" : $"SET_USER_ACTIVE_FAIL ({userId})",
            nameof(SetUserActive),
            ip,
            ok,
            ua,
            status: ok ? 200 : 404,
            overrideUsername: HttpContext.User.FindFirst(ClaimTypes.Name)?.Value ?? HttpContext.User.Identity?.Name
        );

        // The audit entry is written before this check, so failed attempts are recorded too.
        if (!ok) return NotFound(new { error = "User not found" });
        return Ok(new { userId, isActive = active });
    }

    // PUT /api/v1/auth/users/{userId}/role (Admin only)
    [HttpPut("users/{userId:int}/role")]
    [Authorize(Policy = "AdminOnly")]
    [Consumes("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> SetUserRole([FromRoute] int userId, [FromBody] SetRoleRequest request)
    {
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();
        
        // The role goes to the service as received, without the trim and lowercase that CreateUser
        // applies. A false result is reported as not found or invalid role.
        var ok = await _authService.SetUserRole(userId, request.Role);

        await _authService.AuditLog(
            GetCurrentUserId(),
            ok ? $"SET_USER_ROLE_OK ({userId}={request.Role})" : $"SET_USER_ROLE_FAIL ({userId})",
            nameof(SetUserRole),
            ip,
            ok,
            ua,
            status: ok ? 200 : 404,
            overrideUsername: HttpContext.User.FindFirst(ClaimTypes.Name)?.Value ?? HttpContext.User.Identity?.Name
        );

        if (!ok) return NotFound(new { error = "User not found or invalid role" });
        return Ok(new { userId, role = request.Role });
    }

    // PUT /api/v1/auth/users/{userId}/reset-lockout (Admin only)
    [HttpPut("users/{userId:int}/reset-lockout")]
    [Authorize(Policy = "AdminOnly")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> ResetLockout([FromRoute] int userId)
    {
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();
        
        // A false result from the service becomes 404, after it is audited.
        var ok = await _authService.ResetUserLockout(userId);

        await _authService.AuditLog(
            GetCurrentUserId(),
            ok ? $"RESET_LOCKOUT_OK ({userId})" : $"RESET_LOCKOUT_FAIL ({userId})",
            nameof(ResetLockout),
            ip,
            ok,
            ua,
            status: ok ? 200 : 404,
            overrideUsername: HttpContext.User.FindFirst(ClaimTypes.Name)?.Value ?? HttpContext.User.Identity?.Name
        );

        if (!ok) return NotFound(new { error = "User not found" });
        return Ok(new { userId, reset = true });
    }

    // PUT /api/v1/auth/users/me/password
    [HttpPut("users/me/password")]
    [Authorize(Policy = "JwtOnly")]
    [Consumes("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> ChangeMyPassword([FromBody] ChangePasswordRequest request)
    {
        var userId = GetCurrentUserId();
        if (userId == null) return Unauthorized();

        // The self-service route always asks for the current password.
        return await ChangePasswordInternal(userId.Value, request, requireCurrentPassword: true);
    }

    // PUT /api/v1/auth/users/{userId}/password
    [HttpPut("users/{userId:int}/password")]
    [Authorize(Policy = "JwtOnly")]
    [Consumes("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> ChangePassword([FromRoute] int userId, [FromBody] ChangePasswordRequest request)
    {
        var currentUserId = GetCurrentUserId();
        if (currentUserId == null) return Unauthorized();

        var isSelf = currentUserId.Value == userId;
        // Admins, moderators and developers may act on other users' passwords; everyone else may
        // only change their own.
        var isPrivileged = User.IsInRole("moderator") || User.IsInRole("admin") || User.IsInRole("developer");

        if (!isSelf && !isPrivileged)
            return Forbid();

        // A moderator who is not also admin or developer may not reset the password of a
        // moderator, admin or developer. The target's role is trimmed and lowercased before it is
        // compared. If the target does not exist, targetRole is null and the request goes on.
        if (!isSelf && !User.IsInRole("admin") && !User.IsInRole("developer"))
        {
            var target = await _authService.GetUserById(userId);
            var targetRole = target?.Role?.Trim().ToLowerInvariant();
            if (targetRole == "moderator" || targetRole == "admin" || targetRole == "developer")
                return Forbid();
        }

        // The current password is needed only when callers change their own; privileged callers
        // resetting someone else skip it.
        var requireCurrent = isSelf;
        return await ChangePasswordInternal(userId, request, requireCurrentPassword: requireCurrent);
    }

    // PATCH /api/v1/auth/users/me
    [HttpPatch("users/me")]
    [Authorize(Policy = "JwtOnly")]
    [Consumes("application/json")]
    [ProducesResponseType(typeof(UserDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> UpdateMyProfile([FromBody] UpdateUserProfileRequest request)
    {
        var userId = GetCurrentUserId();
        if (userId == null) return Unauthorized();

        return await UpdateProfileInternal(userId.Value, request);
    }

    // PATCH /api/v1/auth/users/{userId} (Admin/Mod/Dev)
    [HttpPatch("users/{userId:int}")]
    [Authorize(Policy = "JwtOnly")]
    [Consumes("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateUserProfileById([FromRoute] int userId, [FromBody] UpdateUserProfileRequest request)
    {
        var currentUserId = GetCurrentUserId();
        if (currentUserId == null) return Unauthorized();

        // Only role membership is checked here; unlike ChangePassword, the target's role is not
        // looked at.
        var isPrivileged = User.IsInRole("admin") || User.IsInRole("moderator") || User.IsInRole("developer");
        if (!isPrivileged) return Forbid();

        return await UpdateProfileInternal(userId, request);
    }

    // DELETE /api/v1/auth/users/{userId} (Admin only)
    // SOFT DELETE: deshabilita usuario (isActive=false) y revoca refresh tokens.
    [HttpDelete("users/{userId:int}")]
    [Authorize(Policy = "AdminOnly")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteUser([FromRoute] int userId)
    {
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();
        
        // The user is deactivated first. If the user does not exist, the call stops with 404
        // before any tokens are revoked.
        var okSoft = await _authService.SetUserActive(userId, false);

        if (!okSoft)
        {
            await _authService.AuditLog(
                GetCurrentUserId(),
                $"DELETE_USER_FAIL (soft) ({userId})",
                nameof(DeleteUser),
                ip,
                false,
                ua,
                status: 404,
                overrideUsername: HttpContext.User.FindFirst(ClaimTypes.Name)?.Value ?? HttpContext.User.Identity?.Name
            );
            return NotFound(new { error = "User not found" });
        }

        // The reason is passed as null here, unlike the "admin_action" default in
        // RevokeAllForUserInternal.
        var revokedCount = await _authService.RevokeAllRefreshTokens(userId, reason: null);

        await _authService.AuditLog(
            GetCurrentUserId(),
            $"DELETE_USER_OK (soft) ({userId}) revoked={revokedCount}",
            nameof(DeleteUser),
            ip,
            true,
            ua,
            status: 200,
            overrideUsername: HttpContext.User.FindFirst(ClaimTypes.Name)?.Value ?? HttpContext.User.Identity?.Name
        );

        return Ok(new { userId, deleted = true, mode = "soft", revokedRefreshTokens = revokedCount });
    }

    // --- Internal Helpers ---

    private async Task<IActionResult> GetUserInternal(int targetUserId)
    {
        // Shared by GetMe and GetUser after each has done its own access check. Both outcomes are
        // audited under the name GetUser.
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();
        
        var user = await _authService.GetUserById(targetUserId);
        if (user == null) 
        {
            await _authService.AuditLog(
                GetCurrentUserId(), 
                $"GET_USER_FAIL ({targetUserId})", 
                nameof(GetUser), 
                ip, 
                false, 
                ua, 
                status: 404, 
                overrideUsername: User.Identity?.Name
            );
            return NotFound(new { error = "User not found" });
        }

        await _authService.AuditLog(
            GetCurrentUserId(),
            $"GET_USER_OK ({targetUserId})",
            nameof(GetUser),
            ip,
            true,
            ua,
            status: 200,
            overrideUsername: User.Identity?.Name
        );
        return Ok(MapToDto(user));
    }

    private async Task<IActionResult> ChangePasswordInternal(int targetUserId, ChangePasswordRequest request, bool requireCurrentPassword)
    {
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();

        // NewPassword is checked before anything else, so a request without it fails even when the
        // current password is wrong.
        if (string.IsNullOrWhiteSpace(request.NewPassword))
            return BadRequest(new { error = "NewPassword is required" });

        if (requireCurrentPassword)
        {
            if (string.IsNullOrWhiteSpace(request.CurrentPassword))
                return BadRequest(new { error = "CurrentPassword is required" });

            // The current password is checked against the target user's stored credentials, which
            // are the caller's own on this path.
            var okCurrent = await _authService.VerifyPassword(targetUserId, request.CurrentPassword);
            if (!okCurrent)
            {
                await _authService.AuditLog(
                    GetCurrentUserId(),
                    $"SET_PASSWORD_FAIL_BAD_CURRENT ({targetUserId})",
                    nameof(ChangePassword),
                    ip,
                    false,
                    ua,
                    status: 400,
                    overrideUsername: User.Identity?.Name
                );
                return Unauthorized(new { error = "Invalid current password" });
            }
        }

        // If the service returns false, the response is a 404 "not found or weak password",
        // because the two causes cannot be told apart here.
        var ok = await _authService.SetUserPassword(targetUserId, request.NewPassword);

        await _authService.AuditLog(
            GetCurrentUserId(),
            ok ? $"SET_PASSWORD_OK ({targetUserId})" : $"SET_PASSWORD_FAIL ({targetUserId})",
            nameof(ChangePassword),
            ip,
            ok,
            ua,
            status: ok ? 200 : 404,
            overrideUsername: User.Identity?.Name
        );

        if (!ok) return NotFound(new { error = "User not found or weak password" });
        return Ok(new { userId = targetUserId, changed = true });
    }

    private async Task<IActionResult> UpdateProfileInternal(int targetUserId, UpdateUserProfileRequest request)
    {
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();
        // A false result from the service, such as invalid data or no changes, becomes a 400.
        var ok = await _authService.UpdateUserProfile(targetUserId, request);
        
        if (!ok)
        {
            await _authService.AuditLog(GetCurrentUserId(), $"UPDATE_PROFILE_FAIL ({targetUserId})", "UpdateUserProfile", ip, false, ua, status: 400, overrideUsername: User.Identity?.Name);
            return BadRequest(new { error = "Invalid data or no changes applied" });
        }

        // The user is read again after the update, so the response shows the stored values rather
        // than the request. A user missing at this point gives a bare 404 with no audit entry.
        var user = await _authService.GetUserById(targetUserId);
        if (user == null) return NotFound();

        await _authService.AuditLog(GetCurrentUserId(), $"UPDATE_PROFILE_OK ({targetUserId})", "UpdateUserProfile", ip, true, ua, status: 200, overrideUsername: User.Identity?.Name);
        return Ok(MapToDto(user));
    }

    private async Task<IActionResult> RevokeAllForUserInternal(int targetUserId, string? reason)
    {
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = Request.Headers.UserAgent.ToString();
        // A blank reason becomes "admin_action". The text is trimmed and written into both the
        // revoke call and the audit action.
        var reasonText = string.IsNullOrWhiteSpace(reason) ? "admin_action" : reason.Trim();

        var count = await _authService.RevokeAllRefreshTokens(targetUserId, reasonText);

        // The route template is passed literally as the endpoint hint; the target id is written
        // into the action text.
        await _authService.AuditLog(
            GetCurrentUserId(),
            $"REVOKE_ALL_OK target={targetUserId} count={count} reason={reasonText}",
            "/users/{userId}/revoke",
            ip,
            true,
            ua,
            status: 200,
            overrideUsername: User.Identity?.Name
        );

        return Ok(new { revoked = true, mode = "all", userId = targetUserId, count });
    }

    /// <summary>
    /// Builds the access and refresh token pair, and saves the refresh token before returning the
    /// pair. It throws InvalidOperationException when Jwt:ApiSecret is not configured.
    /// </summary>
    private async Task<AuthTokenResponseDto> GenerateTokens(User user)
    {
        var tokenHandler = new JwtSecurityTokenHandler();
        // Signed with the same secret Program.cs validates with (Jwt:ApiSecret).
        var secretKey = _configuration["Jwt:ApiSecret"] 
            ?? throw new InvalidOperationException("Jwt:ApiSecret is missing");
        // The secret's ASCII bytes become the symmetric key, so whatever validates these tokens
        // must derive the same bytes from the same setting.
        var key = Encoding.ASCII.GetBytes(secretKey);

        // The same number is used for the JWT expiry and the ExpiresIn field, so clients can
        // schedule a refresh from the response alone.
        var expiresInSeconds = GetAccessTokenExpiresInSeconds();

        // NameIdentifier holds the user id that GetCurrentUserId parses later; Role holds the
        // value that IsInRole checks. Issuer and Audience are null when not configured.
        var tokenDescriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString()),
                new Claim(ClaimTypes.Name, user.Username),
                new Claim(ClaimTypes.Role, user.Role)
            }),
            Expires = DateTime.UtcNow.AddSeconds(expiresInSeconds),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature),
            Issuer = _configuration["Jwt:Issuer"],
            Audience = _configuration["Jwt:Audience"]
        };

        var token = tokenHandler.CreateToken(tokenDescriptor);
        var accessTokenString = tokenHandler.WriteToken(token);

        // Unlike the action methods, no "Unknown" fallback is used here, so a null ip can reach
        // SaveRefreshToken.
        var ip = HttpContext.Connection.RemoteIpAddress?.ToString();
        var refreshToken = GenerateRefreshTokenString();
        // Refresh tokens expire seven days after they are issued, however long the access token
        // lasts.
        await _authService.SaveRefreshToken(user.UserId, refreshToken, DateTime.UtcNow.AddDays(7), ip);

        return new AuthTokenResponseDto
        {
            AccessToken = accessTokenString,
            RefreshToken = refreshToken,
            TokenType = BearerTokenType,
            ExpiresIn = expiresInSeconds,
            UserName = user.Username,
            UserId = user.UserId,
            Role = user.Role
        };
    }

    /// <summary>
    /// Turns 32 random bytes from the cryptographic RNG into base64url text. The 32 bytes encode to
    /// 44 base64 characters ending in a single '='. Trimming the '=' leaves 43 characters, and the
    /// '+' and '/' swaps make the string safe in URLs.
    /// </summary>
    private static string GenerateRefreshTokenString()
    {
        var randomNumber = new byte[32];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(randomNumber);
            return Convert.ToBase64String(randomNumber).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    private int? GetCurrentUserId()
    {
        // Returns null when the claim is missing or is not a valid int, and every caller treats
        // that as an unauthenticated caller.
        var claim = User.FindFirst(ClaimTypes.NameIdentifier);
        if (claim == null) return null;
        return int.TryParse(claim.Value, out var id) ? id : null;
    }

    private int GetAccessTokenExpiresInSeconds()
    {
        // Only positive whole seconds are accepted: "3600" gives 3600, while a missing value,
        // "abc", "0" or "-5" all give the 900-second (15-minute) default.
        var raw = _configuration["Jwt:ExpiresIn"];
        if (int.TryParse(raw, out var seconds) && seconds > 0)
            return seconds;
        return (int)TimeSpan.FromMinutes(15).TotalSeconds;
    }

    /// <summary>
    /// Copies these eight fields only, so nothing else on User reaches a response.
    /// </summary>
    private static UserDto MapToDto(User user)
    {
        return new UserDto
        {
            UserId = user.UserId,
            Username = user.Username,
            FirstName = user.FirstName,
            LastName = user.LastName,
            Email = user.Email,
            PhoneNumber = user.PhoneNumber,
            Role = user.Role,
            IsActive = user.IsActive
        };
    }

    /// <summary>
    /// Request body for SetUserRole; a body without a role leaves Role as an empty string rather
    /// than null.
    /// </summary>
    public class SetRoleRequest { public string Role { get; set; } = ""; }
}
