/*
 * Reads and writes per-POS payment settings and payment transaction rows in SQL Server. Each
 * public method opens its own connection through CreateConnection, runs parameterized commands,
 * and on an exception logs it and returns a fallback value (null, false, 0, Guid.Empty or an empty
 * list) instead of rethrowing. Config reads and writes turn the POS code into two digits and probe
 * clip.ClipConfig for three optional columns, then build SQL that fits whichever columns exist.
 * Creating a transaction takes an exclusive application lock and refuses a new non-mock row while
 * the terminal still has one in status 0, 10, 20 or 30. Later calls fill in provider ids, API
 * payloads and final results, and MarkTimedOutClipTransactionsAsync closes rows left open too
 * long.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Infrastructure.SqlServer.Clip.Classes
{
    /// <summary>
    /// Holds no mutable state besides its three injected services, and every method creates, opens
    /// and disposes its own connection, so no call depends on an earlier one sharing a session.
    /// </summary>
    public class ClipDbPaymentsOperations : IClipPaymentsOperations
    {
        private readonly ILogger<ClipDbPaymentsOperations> _logger;
        /// <summary>
        /// Read again on every CreateConnection call, so changes to the connection string or
        /// database name apply to the next operation.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Encrypts ApiKey and ApiSecret in SaveClipConfigAsync and decrypts them in
        /// GetClipConfigAsync, so both methods must use a service that can reverse its own output.
        /// </summary>
        private readonly IDataEncryptionService _encryptionService;

        public ClipDbPaymentsOperations(
            ILogger<ClipDbPaymentsOperations> logger,
            IConfiguration configuration,
            IDataEncryptionService encryptionService)
        {
            _logger = logger;
            _configuration = configuration;
            _encryptionService = encryptionService;
        }

        /// <summary>
        /// Returns null in three cases: the POS code is not a whole number from 0 to 99, no active
        /// row matches, or any step throws. The caller gets the same null in all three.
        /// </summary>
        public async Task<ClipPaymentConfig?> GetClipConfigAsync(string posCode)
        {
            try
            {
                // Turns inputs such as "7" or " 7" into "07", so a lookup matches codes stored in
                // two-digit form; "100", "-1" or "abc" stop here with null.
                var normalizedPos = NormalizePosCode(posCode);
                if (normalizedPos is null)
                {
                    return null;
                }

                await using var conn = CreateConnection();
                await conn.OpenAsync();

                // These three probes run before the SELECT so that the query names only columns
                // that exist. A missing column is replaced by a constant with the same alias, so
                // the mapping below can read every column by name whatever the schema. Each probe
                // is a separate round trip on the already open connection.
                var hasWebApiUrlColumn = await ColumnExistsAsync(conn, "clip.ClipConfig", "WebApiUrl");
                var hasWebApiApiKeyColumn = await ColumnExistsAsync(conn, "clip.ClipConfig", "WebApiApiKey");
                var hasReaperTimeoutColumn = await ColumnExistsAsync(conn, "clip.ClipConfig", "ReaperTimeoutSeconds");

                // Without the ReaperTimeoutSeconds column the query returns the constant 180,
                // which is also the default used when that column holds NULL. Without WebApiUrl or
                // WebApiApiKey it returns an empty string under the column's name.
                var sql = @"
                SELECT TOP 1
                    PosCode,
                    SerialNumberPos,
                    " + (hasWebApiUrlColumn ? "WebApiUrl" : "'' AS WebApiUrl") + @",
                    " + (hasWebApiApiKeyColumn ? "WebApiApiKey" : "'' AS WebApiApiKey") + @",
                    ApiBaseUrl,
                    ApiKey,
                    ApiSecret,
                    PollingIntervalSeconds,
                    PollingTimeoutSeconds,
                    " + (hasReaperTimeoutColumn ? "ReaperTimeoutSeconds" : "180 AS ReaperTimeoutSeconds") + @",
                    RequestTimeoutSeconds,
                    RetryAfterSeconds,
                    WebhookUrl,
                    IsActive
                FROM clip.ClipConfig
                WHERE PosCode = @PosCode AND IsActive = 1";

                await using var cmd = new SqlCommand(sql, conn);
                // The normalized code is bound, not the raw argument; for example an input of "5"
                // is matched as "05".
                cmd.Parameters.AddWithValue("@PosCode", normalizedPos);
                await using var reader = await cmd.ExecuteReaderAsync();

                // Zero matching rows gives null. The query has no ORDER BY, so if several active
                // rows share a code, SQL Server chooses which one TOP 1 returns.
                if (!await reader.ReadAsync())
                {
                    return null;
                }

                // NULL columns get fallbacks here: polling interval 3, polling timeout 120, reaper
                // timeout 180, request timeout 30 and retry-after 3 seconds, and a NULL ApiBaseUrl
                // becomes the public Clip API host. A NULL ApiKey or ApiSecret is passed to
                // Decrypt as an empty string. IsActive reads as false on NULL, although the WHERE
                // clause already requires 1.
                return new ClipPaymentConfig
                {
                    PosCode = reader["PosCode"] as string ?? normalizedPos,
                    SerialNumberPos = reader["SerialNumberPos"] as string ?? string.Empty,
                    WebApiUrl = reader["WebApiUrl"] as string ?? string.Empty,
                    WebApiApiKey = reader["WebApiApiKey"] as string ?? string.Empty,
                    ApiBaseUrl = reader["ApiBaseUrl"] as string ?? "https://api.payclip.io",
                    ApiKey = _encryptionService.Decrypt(reader["ApiKey"] as string ?? string.Empty),
                    ApiSecret = _encryptionService.Decrypt(reader["ApiSecret"] as string ?? string.Empty),
                    PollingIntervalSeconds = reader["PollingIntervalSeconds"] == DBNull.Value ? 3 : Convert.ToInt32(reader["PollingIntervalSeconds"]),
                    PollingTimeoutSeconds = reader["PollingTimeoutSeconds"] == DBNull.Value ? 120 : Convert.ToInt32(reader["PollingTimeoutSeconds"]),
                    ReaperTimeoutSeconds = reader["ReaperTimeoutSeconds"] == DBNull.Value ? 180 : Convert.ToInt32(reader["ReaperTimeoutSeconds"]),
                    RequestTimeoutSeconds = reader["RequestTimeoutSeconds"] == DBNull.Value ? 30 : Convert.ToInt32(reader["RequestTimeoutSeconds"]),
                    RetryAfterSeconds = reader["RetryAfterSeconds"] == DBNull.Value ? 3 : Convert.ToInt32(reader["RetryAfterSeconds"]),
                    WebhookUrl = reader["WebhookUrl"] as string,
                    IsActive = reader["IsActive"] != DBNull.Value && Convert.ToBoolean(reader["IsActive"])
                };
            }
            catch (Exception ex)
            {
                // Logs the caller's raw posCode, not the normalized one, and then returns the same
                // null as the not-found path.
                _logger.LogError(ex, "Error getting Clip config for POS {PosCode}", posCode);
                return null;
            }
        }

        /// <summary>
        /// COL_LENGTH returns NULL when the table or column cannot be found, and the CASE turns
        /// that into 0 and any length into 1. tableName carries its schema, as in
        /// "clip.ClipConfig". The result is true only for a non-null scalar equal to 1.
        /// </summary>
        private static async Task<bool> ColumnExistsAsync(SqlConnection conn, string tableName, string columnName)
        {
            await using var cmd = new SqlCommand(@"
            SELECT CASE WHEN COL_LENGTH(@TableName, @ColumnName) IS NULL THEN 0 ELSE 1 END", conn);
            cmd.Parameters.AddWithValue("@TableName", tableName);
            cmd.Parameters.AddWithValue("@ColumnName", columnName);
            var scalar = await cmd.ExecuteScalarAsync();
            return scalar != null && Convert.ToInt32(scalar) == 1;
        }

        /// <summary>
        /// Inserts the config when no row has this code and updates it otherwise, choosing one of
        /// eight statements (four UPDATE, four INSERT) from the column probes. Returns false for a
        /// POS code that fails normalization or when any step throws, and true once the statement
        /// has run.
        /// </summary>
        public async Task<bool> SaveClipConfigAsync(ClipPaymentConfig config)
        {
            try
            {
                var normalizedPosCode = NormalizePosCode(config.PosCode);
                if (normalizedPosCode is null)
                {
                    return false;
                }

                await using var conn = CreateConnection();
                await conn.OpenAsync();

                // The same three probe results decide both which SQL text is used and whether
                // @ReaperTimeoutSeconds is bound below, so the two decisions always agree.
                var hasWebApiUrlColumn = await ColumnExistsAsync(conn, "clip.ClipConfig", "WebApiUrl");
                var hasWebApiApiKeyColumn = await ColumnExistsAsync(conn, "clip.ClipConfig", "WebApiApiKey");
                var hasReaperTimeoutColumn = await ColumnExistsAsync(conn, "clip.ClipConfig", "ReaperTimeoutSeconds");

                // Verificar si existe
                await using var checkCmd = new SqlCommand("SELECT PosCode FROM clip.ClipConfig WHERE PosCode = @PosCode", conn);
                // This existence check ignores IsActive, so saving an inactive code updates that
                // row instead of inserting a second one.
                checkCmd.Parameters.AddWithValue("@PosCode", normalizedPosCode);
                var exists = await checkCmd.ExecuteScalarAsync() != null;

                // The two WebApi columns only count when both exist; if only one exists the code
                // uses the text without either. Example: ReaperTimeoutSeconds present but only
                // WebApiUrl present picks the second UPDATE, which leaves WebApiUrl unchanged.
                // Each UPDATE stamps UpdatedAtUtc on the server. No INSERT names CreatedAtUtc or
                // UpdatedAtUtc, so those are not set by this method when it inserts.
                var sql = exists
                    ? (hasReaperTimeoutColumn && hasWebApiUrlColumn && hasWebApiApiKeyColumn
                        ? @"UPDATE clip.ClipConfig SET
                                SerialNumberPos = @SerialNumberPos,
                                WebApiUrl = @WebApiUrl,
                                WebApiApiKey = @WebApiApiKey,
                                ApiBaseUrl = @ApiBaseUrl,
                                ApiKey = @ApiKey,
                                ApiSecret = @ApiSecret,
                                PollingIntervalSeconds = @PollingIntervalSeconds,
                                PollingTimeoutSeconds = @PollingTimeoutSeconds,
                                ReaperTimeoutSeconds = @ReaperTimeoutSeconds,
                                RequestTimeoutSeconds = @RequestTimeoutSeconds,
                                RetryAfterSeconds = @RetryAfterSeconds,
                                WebhookUrl = @WebhookUrl,
                                IsActive = @IsActive,
                                UpdatedAtUtc = sysutcdatetime()
                                WHERE PosCode = @PosCode"
                        : hasReaperTimeoutColumn
                            ? @"UPDATE clip.ClipConfig SET
                                SerialNumberPos = @SerialNumberPos,
                                ApiBaseUrl = @ApiBaseUrl,
                                ApiKey = @ApiKey,
                                ApiSecret = @ApiSecret,
                                PollingIntervalSeconds = @PollingIntervalSeconds,
                                PollingTimeoutSeconds = @PollingTimeoutSeconds,
                                ReaperTimeoutSeconds = @ReaperTimeoutSeconds,
                                RequestTimeoutSeconds = @RequestTimeoutSeconds,
                                RetryAfterSeconds = @RetryAfterSeconds,
                                WebhookUrl = @WebhookUrl,
                                IsActive = @IsActive,
                                UpdatedAtUtc = sysutcdatetime()
                                WHERE PosCode = @PosCode"
                            : hasWebApiUrlColumn && hasWebApiApiKeyColumn
                                ? @"UPDATE clip.ClipConfig SET
                                SerialNumberPos = @SerialNumberPos,
                                WebApiUrl = @WebApiUrl,
                                WebApiApiKey = @WebApiApiKey,
                                ApiBaseUrl = @ApiBaseUrl,
                                ApiKey = @ApiKey,
                                ApiSecret = @ApiSecret,
                                PollingIntervalSeconds = @PollingIntervalSeconds,
                                PollingTimeoutSeconds = @PollingTimeoutSeconds,
                                RequestTimeoutSeconds = @RequestTimeoutSeconds,
                                RetryAfterSeconds = @RetryAfterSeconds,
                                WebhookUrl = @WebhookUrl,
                                IsActive = @IsActive,
                                UpdatedAtUtc = sysutcdatetime()
                                WHERE PosCode = @PosCode"
                                : @"UPDATE clip.ClipConfig SET
                                SerialNumberPos = @SerialNumberPos,
                                ApiBaseUrl = @ApiBaseUrl,
                                ApiKey = @ApiKey,
                                ApiSecret = @ApiSecret,
                                PollingIntervalSeconds = @PollingIntervalSeconds,
                                PollingTimeoutSeconds = @PollingTimeoutSeconds,
                                RequestTimeoutSeconds = @RequestTimeoutSeconds,
                                RetryAfterSeconds = @RetryAfterSeconds,
                                WebhookUrl = @WebhookUrl,
                                IsActive = @IsActive,
                                UpdatedAtUtc = sysutcdatetime()
                                WHERE PosCode = @PosCode")
                    : (hasReaperTimeoutColumn
                        ? (hasWebApiUrlColumn && hasWebApiApiKeyColumn
                            ? @"INSERT INTO clip.ClipConfig (
                                PosCode, SerialNumberPos, WebApiUrl, WebApiApiKey, ApiBaseUrl, ApiKey, ApiSecret,
                                PollingIntervalSeconds, PollingTimeoutSeconds, ReaperTimeoutSeconds, RequestTimeoutSeconds, RetryAfterSeconds,
                                WebhookUrl, IsActive
                            ) VALUES (
                                @PosCode, @SerialNumberPos, @WebApiUrl, @WebApiApiKey, @ApiBaseUrl, @ApiKey, @ApiSecret,
                                @PollingIntervalSeconds, @PollingTimeoutSeconds, @ReaperTimeoutSeconds, @RequestTimeoutSeconds, @RetryAfterSeconds,
                                @WebhookUrl, @IsActive
                            )"
                            : @"INSERT INTO clip.ClipConfig (
                                PosCode, SerialNumberPos, ApiBaseUrl, ApiKey, ApiSecret,
                                PollingIntervalSeconds, PollingTimeoutSeconds, ReaperTimeoutSeconds, RequestTimeoutSeconds, RetryAfterSeconds,
                                WebhookUrl, IsActive
                            ) VALUES (
                                @PosCode, @SerialNumberPos, @ApiBaseUrl, @ApiKey, @ApiSecret,
                                @PollingIntervalSeconds, @PollingTimeoutSeconds, @ReaperTimeoutSeconds, @RequestTimeoutSeconds, @RetryAfterSeconds,
                                @WebhookUrl, @IsActive
                            )")
                        : (hasWebApiUrlColumn && hasWebApiApiKeyColumn
                            ? @"INSERT INTO clip.ClipConfig (
                                PosCode, SerialNumberPos, WebApiUrl, WebApiApiKey, ApiBaseUrl, ApiKey, ApiSecret,
                                PollingIntervalSeconds, PollingTimeoutSeconds, RequestTimeoutSeconds, RetryAfterSeconds,
                                WebhookUrl, IsActive
                            ) VALUES (
                                @PosCode, @SerialNumberPos, @WebApiUrl, @WebApiApiKey, @ApiBaseUrl, @ApiKey, @ApiSecret,
                                @PollingIntervalSeconds, @PollingTimeoutSeconds, @RequestTimeoutSeconds, @RetryAfterSeconds,
                                @WebhookUrl, @IsActive
                            )"
                            : @"INSERT INTO clip.ClipConfig (
                                PosCode, SerialNumberPos, ApiBaseUrl, ApiKey, ApiSecret,
                                PollingIntervalSeconds, PollingTimeoutSeconds, RequestTimeoutSeconds, RetryAfterSeconds,
                                WebhookUrl, IsActive
                            ) VALUES (
                                @PosCode, @SerialNumberPos, @ApiBaseUrl, @ApiKey, @ApiSecret,
                                @PollingIntervalSeconds, @PollingTimeoutSeconds, @RequestTimeoutSeconds, @RetryAfterSeconds,
                                @WebhookUrl, @IsActive
                            )"));

                // @WebApiUrl and @WebApiApiKey are bound even when the chosen SQL does not
                // reference them; only @ReaperTimeoutSeconds is bound conditionally. Every other
                // name must match a placeholder in whichever statement was picked.
                await using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@PosCode", normalizedPosCode);
                cmd.Parameters.AddWithValue("@SerialNumberPos", config.SerialNumberPos);
                // Blank or whitespace-only WebApi values are stored as empty strings, the same
                // value GetClipConfigAsync returns when the column is missing.
                cmd.Parameters.AddWithValue("@WebApiUrl", string.IsNullOrWhiteSpace(config.WebApiUrl) ? string.Empty : config.WebApiUrl);
                cmd.Parameters.AddWithValue("@WebApiApiKey", string.IsNullOrWhiteSpace(config.WebApiApiKey) ? string.Empty : config.WebApiApiKey);
                // A blank base URL is replaced by the same host that GetClipConfigAsync falls back
                // to, so a save followed by a read gives the same value either way.
                cmd.Parameters.AddWithValue("@ApiBaseUrl", string.IsNullOrWhiteSpace(config.ApiBaseUrl) ? "https://api.payclip.io" : config.ApiBaseUrl);
                // Credentials are stored only in encrypted form; GetClipConfigAsync reverses this
                // on read.
                cmd.Parameters.AddWithValue("@ApiKey", _encryptionService.Encrypt(config.ApiKey));
                cmd.Parameters.AddWithValue("@ApiSecret", _encryptionService.Encrypt(config.ApiSecret));
                cmd.Parameters.AddWithValue("@PollingIntervalSeconds", config.PollingIntervalSeconds);
                cmd.Parameters.AddWithValue("@PollingTimeoutSeconds", config.PollingTimeoutSeconds);
                if (hasReaperTimeoutColumn)
                {
                    cmd.Parameters.AddWithValue("@ReaperTimeoutSeconds", config.ReaperTimeoutSeconds);
                }
                cmd.Parameters.AddWithValue("@RequestTimeoutSeconds", config.RequestTimeoutSeconds);
                cmd.Parameters.AddWithValue("@RetryAfterSeconds", config.RetryAfterSeconds);
                // A null webhook is stored as SQL NULL, which GetClipConfigAsync maps back to null
                // rather than to an empty string.
                cmd.Parameters.AddWithValue("@WebhookUrl", config.WebhookUrl ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@IsActive", config.IsActive);

                // The affected row count is not checked, so true means only that the statement ran
                // without error.
                await cmd.ExecuteNonQueryAsync();
                return true;
            }
            catch (Exception ex)
            {
                // Logs config.PosCode as given, before normalization.
                _logger.LogError(ex, "Error saving Clip config for POS {PosCode}", config.PosCode);
                return false;
            }
        }

        /// <summary>
        /// Returns every distinct code in the table, active or not, padded to two characters in SQL
        /// and sorted as text. For example, stored values 7 and "07" both become "07" and DISTINCT
        /// merges them. RIGHT keeps only the last two characters, so "100" would come back as "00".
        /// </summary>
        public async Task<List<string>> GetConfiguredClipPosListAsync()
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                var sql = @"
                SELECT DISTINCT
                    RIGHT('00' + LTRIM(RTRIM(CAST(PosCode AS varchar(10)))), 2) AS PosCode
                FROM clip.ClipConfig
                WHERE PosCode IS NOT NULL
                ORDER BY PosCode";

                await using var cmd = new SqlCommand(sql, conn);
                await using var reader = await cmd.ExecuteReaderAsync();

                var result = new List<string>();
                while (await reader.ReadAsync())
                {
                    result.Add(reader["PosCode"] as string ?? string.Empty);
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting configured Clip POS list");
                // An error returns an empty list, which callers cannot tell apart from a table
                // with no rows.
                return new List<string>();
            }
        }

        /// <summary>
        /// Uses ConnectionStrings:Payments, or ConnectionStrings:MSSqlConnection if the first is
        /// missing. It throws when neither has a value, and every public caller catches that
        /// through its own try block. The returned connection is not opened yet; callers open it
        /// and dispose it with await using.
        /// </summary>
        private SqlConnection CreateConnection()
        {
            var payDbName = _configuration["PaymentsDbName"] ?? "BDPayments_Pdv";
            var cs = _configuration["ConnectionStrings:Payments"]
                ?? _configuration["ConnectionStrings:MSSqlConnection"];

            if (string.IsNullOrEmpty(cs))
            {
                throw new InvalidOperationException("Connection string 'Payments' not found.");
            }

            // When the string names no database, one is appended from PaymentsDbName or the
            // built-in default. Example: "Server=s;Trusted_Connection=True;" loses its trailing
            // semicolon and becomes "Server=s;Trusted_Connection=True;Database=<name>;". The check
            // ignores case, so "database=" also counts as already present.
            if (!cs.Contains("Database=", StringComparison.OrdinalIgnoreCase) &&
                !cs.Contains("Initial Catalog=", StringComparison.OrdinalIgnoreCase))
            {
                cs = cs.TrimEnd(';') + ";Database=" + payDbName + ";";
            }

            return new SqlConnection(cs);
        }

        /// <summary>
        /// Accepts only integers from 0 to 99 and formats them with two digits: "7" gives "07",
        /// "42" gives "42", and "100", "-1", "abc", an empty string or null give null. int.TryParse
        /// allows surrounding whitespace, so " 7 " also gives "07".
        /// </summary>
        private static string? NormalizePosCode(string posCode)
        {
            if (string.IsNullOrWhiteSpace(posCode))
            {
                return null;
            }

            if (!int.TryParse(posCode, out var numeric) || numeric < 0 || numeric > 99)
            {
                return null;
            }

            return numeric.ToString("00");
        }

        /// <summary>
        /// Looks up the provider by code and inserts it, active, when absent. The new identity is
        /// read with SCOPE_IDENTITY in the same batch, which limits it to this insert. name is used
        /// only on insert; an existing row keeps its name. Returns 0 on any error.
        /// </summary>
        public async Task<int> GetOrSeedProviderAsync(string code, string name)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                await using var cmd = new SqlCommand("SELECT ProviderId FROM pay.Provider WHERE Code = @Code", conn);
                cmd.Parameters.AddWithValue("@Code", code);
                var result = await cmd.ExecuteScalarAsync();

                // The DBNull check also sends a row whose ProviderId is NULL to the insert path.
                if (result != null && result != DBNull.Value)
                {
                    return Convert.ToInt32(result);
                }

                await using var insertCmd = new SqlCommand(
                    @"INSERT INTO pay.Provider (Code, Name, IsActive) VALUES (@Code, @Name, 1); SELECT CAST(SCOPE_IDENTITY() as int);",
                    conn);
                insertCmd.Parameters.AddWithValue("@Code", code);
                insertCmd.Parameters.AddWithValue("@Name", name);
                var newId = await insertCmd.ExecuteScalarAsync();
                return Convert.ToInt32(newId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error seeding provider {Code}", code);
                return 0;
            }
        }

        /// <summary>
        /// Finds the terminal by the pair of POS code and client id, or inserts one using the POS
        /// code as its display name. OUTPUT INSERTED.TerminalId returns the id the database
        /// assigned. posCode is used as given, not normalized, so "7" and "07" are different
        /// terminals here. Returns Guid.Empty on any error.
        /// </summary>
        public async Task<Guid> GetOrSeedTerminalAsync(string posCode, string clientId)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                await using var cmd = new SqlCommand(
                    "SELECT TerminalId FROM pay.Terminal WHERE PosCode = @PosCode AND ClientId = @ClientId",
                    conn);
                cmd.Parameters.AddWithValue("@PosCode", posCode);
                cmd.Parameters.AddWithValue("@ClientId", clientId);
                var result = await cmd.ExecuteScalarAsync();

                if (result != null && result != DBNull.Value)
                {
                    // The direct cast expects a uniqueidentifier column; any other type throws,
                    // and the catch turns that into Guid.Empty.
                    return (Guid)result;
                }

                await using var insertCmd = new SqlCommand(
                    @"INSERT INTO pay.Terminal (ClientId, PosCode, DisplayName, IsActive) OUTPUT INSERTED.TerminalId VALUES (@ClientId, @PosCode, @PosCode, 1)",
                    conn);
                insertCmd.Parameters.AddWithValue("@ClientId", clientId);
                insertCmd.Parameters.AddWithValue("@PosCode", posCode);
                var newId = await insertCmd.ExecuteScalarAsync();
                // A missing OUTPUT value becomes Guid.Empty, the same value as the error path.
                return (Guid)(newId ?? Guid.Empty);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error seeding terminal {PosCode}", posCode);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns the terminal's PosCode as text. No matching row, a NULL column
        /// (DBNull.ToString() is empty) and any error all give an empty string.
        /// </summary>
        public async Task<string> GetTerminalCodeAsync(Guid terminalId)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                await using var cmd = new SqlCommand("SELECT PosCode FROM pay.Terminal WHERE TerminalId = @Id", conn);
                cmd.Parameters.AddWithValue("@Id", terminalId);
                var result = await cmd.ExecuteScalarAsync();
                return result?.ToString() ?? string.Empty;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting terminal code {TerminalId}", terminalId);
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs three steps in order on one connection: take an exclusive application lock on
        /// resourceLockKey, waiting up to 5000 ms; for non-mock rows, make sure the terminal has no
        /// row in status 0, 10, 20 or 30; then insert. Holding the lock while checking and
        /// inserting stops other callers that use the same key from slipping a row in between.
        /// Returns the PaymentId on success, or Guid.Empty if the lock is refused, an open row
        /// exists, or anything throws.
        /// </summary>
        public async Task<Guid> TryCreateClipTransactionAsync(ClipPaymentTransaction t, string resourceLockKey)
        {
            try
            {
                // Writes the new id into the caller's object, so t.PaymentId stays set even when
                // the method then returns Guid.Empty.
                if (t.PaymentId == Guid.Empty) t.PaymentId = Guid.NewGuid();
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                const string lockSql = "DECLARE @res int; EXEC @res = sp_getapplock @Resource = @Resource, @LockMode = 'Exclusive', @LockTimeout = 5000, @LockOwner = 'Session'; SELECT @res;";
                await using var lockCmd = new SqlCommand(lockSql, conn);
                lockCmd.Parameters.AddWithValue("@Resource", resourceLockKey);
                var lockRes = await lockCmd.ExecuteScalarAsync();
                // sp_getapplock returns 0 or 1 when the lock is granted and a negative code
                // otherwise; a null result is turned into -999 so that it also counts as a
                // refusal.
                if (Convert.ToInt32(lockRes ?? -999) < 0) return Guid.Empty;

                // No active transaction for this POS (unless it's a mock / test transaction)
                if (!t.IsMock)
                {
                    // Skipped for mock transactions, so a mock row can be inserted while the
                    // terminal already has a real open row. SELECT TOP 1 1 returns 1 when a row
                    // exists and null otherwise, so any non-null result blocks the insert.
                    const string checkSql = "SELECT TOP 1 1 FROM clip.ClipTransaction WHERE TerminalId = @TerminalId AND Status IN (0, 10, 20, 30)";
                    await using var checkCmd = new SqlCommand(checkSql, conn);
                    checkCmd.Parameters.AddWithValue("@TerminalId", t.TerminalId);
                    var exists = await checkCmd.ExecuteScalarAsync();
                    if (exists != null) return Guid.Empty;
                }

                // Every column, including Status, CreatedAtUtc and UpdatedAtUtc, comes from the
                // caller's object through BindTransactionParameters; this statement sets none of
                // them on the server.
                const string sql = @"INSERT INTO clip.ClipTransaction (
                    PaymentId, ProviderId, TerminalId, Operation, Status, StatusReason, Amount, TipAmount, Currency,
                    PosCode, OrderId, Reference1, Reference2, SerialNumberPos, MerchantId, PinpadRequestId, ProviderTxnId, TransactionId, AuthCode, MockCommand,
                    IdempotencyKey, RequestHash, WebhookUrl, ApiRequestJson, ApiResponseJson, CancelResponseJson, Receipt,
                    CreatedAtUtc, UpdatedAtUtc, SentAtUtc, CompletedAtUtc, ExpiresAtUtc, ElapsedMs, IsMock, SaleDate
                ) VALUES (
                    @PaymentId, @ProviderId, @TerminalId, @Operation, @Status, @StatusReason, @Amount, @TipAmount, @Currency,
                    @PosCode, @OrderId, @Reference1, @Reference2, @SerialNumberPos, @MerchantId, @PinpadRequestId, @ProviderTxnId, @TransactionId, @AuthCode, @MockCommand,
                    @IdempotencyKey, @RequestHash, @WebhookUrl, @ApiRequestJson, @ApiResponseJson, @CancelResponseJson, @Receipt,
                    @CreatedAtUtc, @UpdatedAtUtc, @SentAtUtc, @CompletedAtUtc, @ExpiresAtUtc, @ElapsedMs, @IsMock, @SaleDate
                )";

                await using var cmd = new SqlCommand(sql, conn);
                BindTransactionParameters(cmd, t);
                await cmd.ExecuteNonQueryAsync();
                return t.PaymentId;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating Clip transaction");
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Fills in a new AttemptId when the given one is empty, but only in the parameter: the
        /// caller's object keeps Guid.Empty, and the id that was stored is the return value.
        /// Returns Guid.Empty on any error.
        /// </summary>
        public async Task<Guid> CreateClipPaymentAttemptAsync(ClipPaymentAttempt attempt)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                const string sql = @"INSERT INTO clip.ClipPaymentAttempt (
                    AttemptId, PaymentId, AttemptNo, Status, StartedAtUtc, CompletedAtUtc, LastError, ElapsedMs
                ) VALUES (
                    @AttemptId, @PaymentId, @AttemptNo, @Status, @StartedAtUtc, @CompletedAtUtc, @LastError, @ElapsedMs
                )";

                await using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@AttemptId", attempt.AttemptId == Guid.Empty ? Guid.NewGuid() : attempt.AttemptId);
                cmd.Parameters.AddWithValue("@PaymentId", attempt.PaymentId);
                cmd.Parameters.AddWithValue("@AttemptNo", attempt.AttemptNo);
                cmd.Parameters.AddWithValue("@Status", attempt.Status);
                cmd.Parameters.AddWithValue("@StartedAtUtc", attempt.StartedAtUtc);
                cmd.Parameters.AddWithValue("@CompletedAtUtc", attempt.CompletedAtUtc ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@LastError", attempt.LastError ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@ElapsedMs", attempt.ElapsedMs ?? (object)DBNull.Value);

                await cmd.ExecuteNonQueryAsync();
                // Reads back the Guid bound above, whether it came from the caller or was just
                // generated.
                return (Guid)cmd.Parameters["@AttemptId"].Value;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating Clip payment attempt");
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Finds the row by its PaymentId; MapTransactionAsync returns null when there is none, and
        /// the catch returns null on errors.
        /// </summary>
        public async Task<ClipPaymentTransaction?> GetClipTransactionAsync(Guid paymentId)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                const string sql = "SELECT TOP 1 * FROM clip.ClipTransaction WHERE PaymentId = @PaymentId";
                await using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@PaymentId", paymentId);
                await using var reader = await cmd.ExecuteReaderAsync();

                return await MapTransactionAsync(reader);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting Clip transaction {PaymentId}", paymentId);
                return null;
            }
        }

        /// <summary>
        /// Several rows may share a key; the newest by CreatedAtUtc wins.
        /// </summary>
        public async Task<ClipPaymentTransaction?> GetClipTransactionByIdempotencyKeyAsync(string key)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                const string sql = "SELECT TOP 1 * FROM clip.ClipTransaction WHERE IdempotencyKey = @Key ORDER BY CreatedAtUtc DESC";
                await using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@Key", key);
                await using var reader = await cmd.ExecuteReaderAsync();

                return await MapTransactionAsync(reader);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting Clip transaction by idempotency key {Key}", key);
                return null;
            }
        }

        /// <summary>
        /// Matches either column, so a row can be found by its PinpadRequestId before ProviderTxnId
        /// has been set; UpdateClipTransactionProviderTxnIdAsync writes the same value to both. The
        /// newest match is returned.
        /// </summary>
        public async Task<ClipPaymentTransaction?> GetClipTransactionByProviderTxnIdAsync(string providerTxnId)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                const string sql = "SELECT TOP 1 * FROM clip.ClipTransaction WHERE ProviderTxnId = @ProviderTxnId OR PinpadRequestId = @ProviderTxnId ORDER BY CreatedAtUtc DESC";
                await using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@ProviderTxnId", providerTxnId);
                await using var reader = await cmd.ExecuteReaderAsync();

                return await MapTransactionAsync(reader);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting Clip transaction by provider txn id {ProviderTxnId}", providerTxnId);
                return null;
            }
        }

        /// <summary>
        /// Returns the newest row in status 0, 10, 20 or 30 for the terminal. Mock rows are not
        /// filtered out, so an open mock row can be returned.
        /// </summary>
        public async Task<ClipPaymentTransaction?> GetActiveClipTransactionByTerminalAsync(Guid terminalId)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                const string sql = "SELECT TOP 1 * FROM clip.ClipTransaction WHERE TerminalId = @TerminalId AND Status IN (0, 10, 20, 30) ORDER BY CreatedAtUtc DESC";
                await using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@TerminalId", terminalId);
                await using var reader = await cmd.ExecuteReaderAsync();

                return await MapTransactionAsync(reader);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting active Clip transaction for terminal {TerminalId}", terminalId);
                return null;
            }
        }

        /// <summary>
        /// COALESCE keeps the stored value for every argument left null, so a caller can set one
        /// payload without touching the others; this method cannot reset a column to NULL, though
        /// an empty string does overwrite. UpdatedAtUtc is bumped even when every argument is null.
        /// Returns true even if no row has this PaymentId.
        /// </summary>
        public async Task<bool> UpdateClipTransactionApiEnvelopeAsync(Guid paymentId, string? apiRequestJson = null, string? apiResponseJson = null, string? cancelResponseJson = null)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                const string sql = @"UPDATE clip.ClipTransaction SET
                ApiRequestJson = COALESCE(@ApiRequestJson, ApiRequestJson),
                ApiResponseJson = COALESCE(@ApiResponseJson, ApiResponseJson),
                CancelResponseJson = COALESCE(@CancelResponseJson, CancelResponseJson),
                UpdatedAtUtc = SYSUTCDATETIME()
                WHERE PaymentId = @PaymentId";

                await using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@PaymentId", paymentId);
                cmd.Parameters.AddWithValue("@ApiRequestJson", apiRequestJson ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@ApiResponseJson", apiResponseJson ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@CancelResponseJson", cancelResponseJson ?? (object)DBNull.Value);

                await cmd.ExecuteNonQueryAsync();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating Clip API envelope for payment {PaymentId}", paymentId);
                return false;
            }
        }

        /// <summary>
        /// Writes the same value to ProviderTxnId and PinpadRequestId, which is what allows lookups
        /// by either column. Returns true whether or not a row matched.
        /// </summary>
        public async Task<bool> UpdateClipTransactionProviderTxnIdAsync(Guid paymentId, string providerTxnId)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                const string sql = @"UPDATE clip.ClipTransaction SET
                ProviderTxnId = @ProviderTxnId,
                PinpadRequestId = COALESCE(@ProviderTxnId, PinpadRequestId),
                UpdatedAtUtc = SYSUTCDATETIME()
                WHERE PaymentId = @PaymentId";

                await using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@PaymentId", paymentId);
                cmd.Parameters.AddWithValue("@ProviderTxnId", providerTxnId);

                await cmd.ExecuteNonQueryAsync();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating Clip provider txn id for payment {PaymentId}", paymentId);
                return false;
            }
        }

        /// <summary>
        /// Status, StatusReason and CompletedAtUtc are always overwritten, so a null reason or
        /// completedAt clears them. The other fields use COALESCE and keep their stored values when
        /// their arguments are null. The authCode argument is stored in TransactionId; the AuthCode
        /// column is not touched.
        /// </summary>
        public async Task<bool> UpdateClipTransactionResultAsync(Guid paymentId, int finalStatus, string? reason, DateTime? completedAt, string? providerTxnId = null, string? authCode = null, DateTime? expiresAt = null, string? receipt = null)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                // ElapsedMs is measured from CreatedAtUtc only when completedAt is given; for
                // example, completing 7.25 seconds after creation stores 7250. completedAt must be
                // on the same clock as CreatedAtUtc for this difference to mean anything.
                const string sql = @"UPDATE clip.ClipTransaction SET
                Status = @Status,
                StatusReason = @Reason,
                CompletedAtUtc = @CompletedAt,
                ProviderTxnId = COALESCE(@ProviderTxnId, ProviderTxnId),
                TransactionId = COALESCE(@AuthCode, TransactionId),
                ExpiresAtUtc = COALESCE(@ExpiresAt, ExpiresAtUtc),
                Receipt = COALESCE(@Receipt, Receipt),
                ElapsedMs = CASE WHEN @CompletedAt IS NULL THEN ElapsedMs ELSE DATEDIFF(MILLISECOND, CreatedAtUtc, @CompletedAt) END,
                UpdatedAtUtc = SYSUTCDATETIME()
                WHERE PaymentId = @PaymentId";

                await using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@PaymentId", paymentId);
                cmd.Parameters.AddWithValue("@Status", finalStatus);
                cmd.Parameters.AddWithValue("@Reason", reason ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@CompletedAt", completedAt ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@ProviderTxnId", providerTxnId ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@AuthCode", authCode ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@ExpiresAt", expiresAt ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Receipt", receipt ?? (object)DBNull.Value);

                await cmd.ExecuteNonQueryAsync();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating Clip transaction result for payment {PaymentId}", paymentId);
                return false;
            }
        }

        /// <summary>
        /// Overwrites Status, CompletedAtUtc and LastError on the attempt row, so a null error
        /// clears an earlier one. ElapsedMs is measured from StartedAtUtc in milliseconds when
        /// completedAt is given and kept otherwise. This table has no UpdatedAtUtc stamp here.
        /// Returns true whether or not a row matched.
        /// </summary>
        public async Task<bool> UpdateClipTransactionAttemptResultAsync(Guid attemptId, int finalStatus, DateTime? completedAt, string? error = null)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                const string sql = @"UPDATE clip.ClipPaymentAttempt SET
                Status = @Status,
                CompletedAtUtc = @CompletedAt,
                LastError = @Error,
                ElapsedMs = CASE WHEN @CompletedAt IS NULL THEN ElapsedMs ELSE DATEDIFF(MILLISECOND, StartedAtUtc, @CompletedAt) END
                WHERE AttemptId = @AttemptId";

                await using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@AttemptId", attemptId);
                cmd.Parameters.AddWithValue("@Status", finalStatus);
                cmd.Parameters.AddWithValue("@CompletedAt", completedAt ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Error", error ?? (object)DBNull.Value);

                await cmd.ExecuteNonQueryAsync();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating Clip payment attempt {AttemptId}", attemptId);
                return false;
            }
        }

        /// <summary>
        /// Returns the number of rows closed. An error also returns 0, the same as a run that found
        /// nothing to close.
        /// </summary>
        public async Task<int> MarkTimedOutClipTransactionsAsync(int timeoutSeconds)
        {
            try
            {
                await using var conn = CreateConnection();
                await conn.OpenAsync();

                // Every open row created more than timeoutSeconds ago gets status 400 with the
                // reason 'System Timeout', no matter which terminal owns it. For example, with 180
                // the cutoff is now minus 3 minutes, so a row created 181 seconds ago is closed. A
                // zero or negative value moves the cutoff to now or later, which closes every open
                // row.
                const string sql = @"UPDATE clip.ClipTransaction
                        SET Status = 400, StatusReason = 'System Timeout', CompletedAtUtc = sysutcdatetime(), UpdatedAtUtc = sysutcdatetime()
                        WHERE Status IN (0, 10, 20, 30)
                        AND CreatedAtUtc < DATEADD(SECOND, -@TimeoutSeconds, SYSUTCDATETIME())";

                await using var cmd = new SqlCommand(sql, conn);
                // The value is negated inside DATEADD, so callers pass a positive number of
                // seconds to look back.
                cmd.Parameters.AddWithValue("@TimeoutSeconds", timeoutSeconds);
                return await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error marking timed out Clip transactions");
                return 0;
            }
        }


        /// <summary>
        /// Binds one parameter for each placeholder in the INSERT of TryCreateClipTransactionAsync,
        /// sending null reference or nullable values as DBNull. The names here and in that SQL must
        /// change together.
        /// </summary>
        private static void BindTransactionParameters(SqlCommand cmd, ClipPaymentTransaction t)
        {
            cmd.Parameters.AddWithValue("@PaymentId", t.PaymentId);
            cmd.Parameters.AddWithValue("@ProviderId", t.ProviderId);
            cmd.Parameters.AddWithValue("@TerminalId", t.TerminalId);
            cmd.Parameters.AddWithValue("@Operation", t.Operation);
            cmd.Parameters.AddWithValue("@Status", t.Status);
            cmd.Parameters.AddWithValue("@StatusReason", t.StatusReason ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Amount", t.Amount);
            cmd.Parameters.AddWithValue("@TipAmount", t.TipAmount);
            cmd.Parameters.AddWithValue("@Currency", t.Currency);
            cmd.Parameters.AddWithValue("@PosCode", t.PosCode ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@OrderId", t.OrderId ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Reference1", t.Reference1 ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Reference2", t.Reference2 ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@SerialNumberPos", t.SerialNumberPos ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@MerchantId", t.MerchantId ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@PinpadRequestId", t.PinpadRequestId ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@ProviderTxnId", t.ProviderTxnId ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@TransactionId", t.TransactionId ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@AuthCode", t.AuthCode ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@MockCommand", t.MockCommand ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@IdempotencyKey", t.IdempotencyKey ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@RequestHash", t.RequestHash ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@WebhookUrl", t.WebhookUrl ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@ApiRequestJson", t.ApiRequestJson ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@ApiResponseJson", t.ApiResponseJson ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@CancelResponseJson", t.CancelResponseJson ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Receipt", t.Receipt ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@CreatedAtUtc", t.CreatedAtUtc);
            cmd.Parameters.AddWithValue("@UpdatedAtUtc", t.UpdatedAtUtc ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@SentAtUtc", t.SentAtUtc ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@CompletedAtUtc", t.CompletedAtUtc ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@ExpiresAtUtc", t.ExpiresAtUtc ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@ElapsedMs", t.ElapsedMs ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@IsMock", t.IsMock);
            cmd.Parameters.AddWithValue("@SaleDate", t.SaleDate ?? (object)DBNull.Value);
        }

        /// <summary>
        /// Reads at most one row from the reader and returns null when it is empty. Every column
        /// named here must be present in the SELECT *; a missing column throws, and the calling
        /// method's catch returns null. PaymentId accepts either a Guid or text that parses as one,
        /// while TerminalId is cast directly. A NULL Currency becomes "MXN", and ElapsedMs reads as
        /// null unless the stored value is a 32-bit int.
        /// </summary>
        private async Task<ClipPaymentTransaction?> MapTransactionAsync(SqlDataReader reader)
        {
            if (!await reader.ReadAsync()) return null;

            return new ClipPaymentTransaction
            {
                PaymentId = reader["PaymentId"] is Guid g ? g : Guid.Parse(reader["PaymentId"].ToString()!),
                ProviderId = Convert.ToInt32(reader["ProviderId"]),
                TerminalId = (Guid)reader["TerminalId"],
                Operation = Convert.ToInt32(reader["Operation"]),
                Status = Convert.ToInt32(reader["Status"]),
                StatusReason = reader["StatusReason"] as string,
                Amount = Convert.ToDecimal(reader["Amount"]),
                TipAmount = Convert.ToDecimal(reader["TipAmount"]),
                Currency = reader["Currency"] as string ?? "MXN",
                PosCode = reader["PosCode"] as string,
                OrderId = reader["OrderId"] as string,
                Reference1 = reader["Reference1"] as string,
                Reference2 = reader["Reference2"] as string,
                SerialNumberPos = reader["SerialNumberPos"] as string,
                MerchantId = reader["MerchantId"] as string,
                PinpadRequestId = reader["PinpadRequestId"] as string,
                ProviderTxnId = reader["ProviderTxnId"] as string,
                TransactionId = reader["TransactionId"] as string,
                AuthCode = reader["AuthCode"] as string,
                MockCommand = reader["MockCommand"] as string,
                IdempotencyKey = reader["IdempotencyKey"] as string,
                RequestHash = reader["RequestHash"] as string,
                WebhookUrl = reader["WebhookUrl"] as string,
                ApiRequestJson = reader["ApiRequestJson"] as string,
                ApiResponseJson = reader["ApiResponseJson"] as string,
                CancelResponseJson = reader["CancelResponseJson"] as string,
                Receipt = reader["Receipt"] as string,
                CreatedAtUtc = Convert.ToDateTime(reader["CreatedAtUtc"]),
                UpdatedAtUtc = reader["UpdatedAtUtc"] as DateTime?,
                SentAtUtc = reader["SentAtUtc"] as DateTime?,
                CompletedAtUtc = reader["CompletedAtUtc"] as DateTime?,
                ExpiresAtUtc = reader["ExpiresAtUtc"] as DateTime?,
                ElapsedMs = reader["ElapsedMs"] as int?,
                IsMock = reader["IsMock"] != DBNull.Value && Convert.ToBoolean(reader["IsMock"]),
                SaleDate = reader["SaleDate"] as DateTime?
            };
        }
    }
}
