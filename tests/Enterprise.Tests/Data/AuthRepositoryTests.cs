/*
 * Exercises the auth repository on the shared Data databases in one ordered test. It covers user
 * creation and lookups, refresh-token storage and revocation, failed-login lockout and audit
 * logging, and every later step depends on the user created first.
 */
using System;
using System.Threading.Tasks;
using Jalsanix.Payments.Abstractions.Models;
using Xunit;

namespace Enterprise.Tests.Data;

[Collection("Data")]
public class AuthRepositoryTests(DataFixture db)
{
    [Fact]
    public async Task Users_refresh_tokens_lockout_and_audit()
    {
        var repo = db.Auth();
        var user = await repo.CreateUserAsync(new CreateUserRequest { Username = "Ana", Role = "admin", Email = "ana@x.mx" }, "$2a$hash");
        Assert.True(user.UserId > 0);
        Assert.True(user.IsActive);
        // A user created as "Ana" is found with " ANA ", so username lookup trims the input and
        // ignores case.
        Assert.Equal(user.UserId, (await repo.GetUserByUsernameAsync(" ANA "))!.UserId);
        Assert.True(await repo.UserExistsAsync("ana"));
        // The update passes only FirstName, and the next check shows that Email is left as it was.
        Assert.True(await repo.UpdateUserProfileAsync(user.UserId, new UpdateUserProfileRequest { FirstName = "Ana" }));
        Assert.Equal("ana@x.mx", (await repo.GetUserByIdAsync(user.UserId))!.Email);

        await repo.SaveRefreshTokenAsync(user.UserId, "raw-token", DateTime.UtcNow.AddDays(7), "127.0.0.1");
        // The TokenHash column gets filled, while the lookups below still pass the raw token
        // string.
        Assert.NotEqual(DBNull.Value, db.Scalar(db.AuthDb, "SELECT TokenHash FROM RefreshTokens"));
        Assert.True((await repo.GetRefreshTokenAsync("raw-token"))!.IsActive);
        Assert.True(await repo.RevokeRefreshTokenAsync("raw-token"));
        Assert.False((await repo.GetRefreshTokenAsync("raw-token"))!.IsActive);
        Assert.Null(await repo.GetRefreshTokenAsync("other"));

        // With a limit of 2 and a 15-minute lockout, the first failure leaves LockoutUntilUtc null
        // and the second sets it more than 14 minutes ahead. The reset then brings FailedLogins
        // back to 0.
        await repo.RegisterFailedLoginAttemptAsync(user.UserId, 2, 15);
        Assert.Null((await repo.GetUserByIdAsync(user.UserId))!.LockoutUntilUtc);
        await repo.RegisterFailedLoginAttemptAsync(user.UserId, 2, 15);
        Assert.True((await repo.GetUserByIdAsync(user.UserId))!.LockoutUntilUtc > DateTime.UtcNow.AddMinutes(14));
        await repo.ResetLockoutAsync(user.UserId);
        Assert.Equal(0, (await repo.GetUserByIdAsync(user.UserId))!.FailedLogins);

        var logId = await repo.AuditLogAsync(new AuditLogEntry { UserId = user.UserId, Action = "LOGIN", Endpoint = "login", Ip = "127.0.0.1", RequestBody = "{}", StatusCode = 200 });
        Assert.NotNull(logId);
        // BodyBytes is 2 here, which is the byte length of the "{}" request body.
        Assert.Equal(2, db.Scalar(db.AuthDb, $"SELECT BodyBytes FROM AuditLogPayload WHERE LogId = {logId}"));
    }
}
