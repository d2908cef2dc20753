/*
 * Reads and writes the payments SQL Server database with plain ADO.NET. It covers per-POS Evo
 * terminal settings, the Evo transaction log and its listings, payment and attempt rows, provider
 * and terminal catalog rows, and the point-of-sale business date read from a second database. Each
 * method opens its own connection through CreateConnection and runs one or a few parameterized
 * commands. Database errors are caught and logged; the method then returns an empty or failure
 * value, or, when enriching a response, falls back to default settings. Evo secrets pass through
 * the encryption service: they are decrypted when GetEvoConfigAsync returns them and encrypted
 * when SaveEvoConfigAsync writes them. Evo log columns are matched to response properties by name
 * through EvoFields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Infrastructure.SqlServer.Classes;

/// <summary>
/// ADO.NET operations on the payments database (schemas pay and evo, created by the embedded
/// Scripts). Errors are logged and turned into the method's failure value (null, false, 0 or
/// Guid.Empty), as in the Clip operations of 006.
/// </summary>
public class DbPaymentsOperations(ILogger<DbPaymentsOperations> logger, IConfiguration configuration, IDataEncryptionService encryptionService) : IDbPaymentsOperations
{
    private readonly ILogger<DbPaymentsOperations> _logger = logger;
    private readonly IConfiguration _configuration = configuration;
    private readonly IDataEncryptionService _encryptionService = encryptionService;

    // Estados activos de un pago: Pending, WaitingForCard, WaitingForPin, Processing.
    private const string ActiveStatuses = "(0, 10, 20, 30)";
    /// <summary>
    /// This POS code names the template row. A POS saved for the first time copies its empty text
    /// fields from it, and EnrichEvoResponseAsync falls back to it when a POS has no row.
    /// </summary>
    private const string TemplatePos = "00";

    /// <summary>
    /// Built once for the type: every public read/write property of the response except Folio,
    /// AccountPtr and IdempotencyKey, which are bound and read separately. Each name here must also
    /// be a column of evo.EvoTransaction. Otherwise the insert in LogEvoTransactionAsync or the
    /// column lookup in ReadEvoTransactionAsync throws, and the catch turns that into false or
    /// null.
    /// </summary>
    private static readonly PropertyInfo[] EvoFields = typeof(EvoPaymentTransactionResponse)
        .GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => p.CanRead && p.CanWrite && p.Name != nameof(EvoPaymentTransactionResponse.Folio)
                    && p.Name != nameof(EvoPaymentTransactionResponse.AccountPtr) && p.Name != nameof(EvoPaymentTransactionResponse.IdempotencyKey))
        .ToArray();

    /// <summary>
    /// Uses the Payments connection string, or MSSqlConnection when that is absent. The catalog is
    /// replaced by dbName, then by PaymentsDbName, then by a fixed default name. The connection
    /// comes back unopened; callers open it and dispose it with await using.
    /// </summary>
    private SqlConnection CreateConnection(string? dbName = null)
    {
        var builder = new SqlConnectionStringBuilder(_configuration["ConnectionStrings:Payments"] ?? _configuration["ConnectionStrings:MSSqlConnection"]);
        builder.InitialCatalog = dbName ?? _configuration["PaymentsDbName"] ?? "BDPayments_Pdv";
        return new SqlConnection(builder.ConnectionString);
    }

    /// <summary>
    /// A parameter whose Value is a plain null is not sent, and the command fails asking for it.
    /// DBNull sends SQL NULL instead. Nullable values arrive boxed, so a null Guid? or DateTime?
    /// also maps to DBNull.
    /// </summary>
    private static object Db(object? value) => value ?? DBNull.Value;
    /// <summary>
    /// SQL NULL becomes null. Any other value becomes its string form, so numeric columns such as
    /// trn_id can feed text fields.
    /// </summary>
    private static string? Str(object value) => value is DBNull ? null : Convert.ToString(value);

    // ------------------------------------------------------------------ Evo config

    public async Task<EvoPaymentConfig?> GetEvoConfigAsync(string pos)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            // The row is read with its secrets still encrypted.
            var config = await ReadEvoConfigAsync(conn, pos);
            if (config != null)
            {
                // The three secret fields are decrypted here so callers get plain values.
                // ReadEvoConfigAsync itself leaves them encrypted, and SaveEvoConfigAsync depends
                // on that when it copies the template.
                config.Usuario = _encryptionService.Decrypt(config.Usuario);
                config.Contraseña = _encryptionService.Decrypt(config.Contraseña);
                config.Llave = _encryptionService.Decrypt(config.Llave);
            }
            return config;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Evo config for POS {Pos}", pos);
            return null;
        }
    }

    /// <summary>
    /// Runs on the caller's open connection and catches nothing, so errors surface in the calling
    /// method's handler. Text columns that are NULL or not strings become empty strings, and a NULL
    /// Pos falls back to the requested code. Debug, TunnelTimeout and CvmLimit go through Convert,
    /// so a row needs values in those three columns to be read.
    /// </summary>
    private static async Task<EvoPaymentConfig?> ReadEvoConfigAsync(SqlConnection conn, string pos)
    {
        await using var cmd = new SqlCommand("SELECT TOP 1 * FROM evo.EvoConfig WHERE Pos = @Pos", conn);
        cmd.Parameters.AddWithValue("@Pos", pos);
        await using var reader = await cmd.ExecuteReaderAsync();
        if (!await reader.ReadAsync()) return null;
        return new EvoPaymentConfig
        {
            POS = reader["Pos"] as string ?? pos,
            Debug = Convert.ToInt32(reader["Debug"]),
            IP = reader["IP"] as string ?? string.Empty,
            Puerto = reader["Puerto"] as string ?? string.Empty,
            Timeout = reader["Timeout"] as string ?? string.Empty,
            Llave = reader["Llave"] as string ?? string.Empty,
            NegocioPesos = reader["NegocioPesos"] as string ?? string.Empty,
            NegocioDolares = reader["NegocioDolares"] as string ?? string.Empty,
            TerminalPesos = reader["TerminalPesos"] as string ?? string.Empty,
            TerminalDolares = reader["TerminalDolares"] as string ?? string.Empty,
            SocketIP = reader["SocketIP"] as string ?? string.Empty,
            SocketPort = reader["SocketPort"] as string ?? string.Empty,
            HTTP_Address = reader["HTTP_Address"] as string ?? string.Empty,
            HTTP_Port = reader["HTTP_Port"] as string ?? string.Empty,
            TerminalCOM = reader["TerminalCOM"] as string ?? string.Empty,
            Cashback = reader["Cashback"] as string ?? string.Empty,
            Puerto_Update = reader["Puerto_Update"] as string ?? string.Empty,
            IP_2 = reader["IP_2"] as string ?? string.Empty,
            Puerto_2 = reader["Puerto_2"] as string ?? string.Empty,
            Usuario = reader["Usuario"] as string ?? string.Empty,
            Contraseña = reader["Contrasena"] as string ?? string.Empty,
            TunnelTimeout = Convert.ToInt32(reader["TunnelTimeout"]),
            CvmLimit = Convert.ToDecimal(reader["CvmLimit"]),
            CtlsLabel = reader["CtlsLabel"] as string ?? string.Empty,
            FirmaChip = reader["FirmaChip"] as string ?? string.Empty,
            FirmaCtls = reader["FirmaCtls"] as string ?? string.Empty,
            FirmaNormal = reader["FirmaNormal"] as string ?? string.Empty,
        };
    }

    /// <summary>
    /// Upsert by POS. A POS saved for the first time takes every empty text field from the
    /// template POS "00". Usuario, Contraseña and Llave are stored encrypted.
    /// </summary>
    public async Task<bool> SaveEvoConfigAsync(string pos, EvoPaymentConfig config)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();

            // The existing row serves two purposes: it supplies the form-less fields below, and it
            // shows whether this POS is new.
            var stored = await ReadEvoConfigAsync(conn, pos);
            // The template is consulted only for a POS that has no row yet and is not the template
            // itself.
            if (stored == null && pos != TemplatePos)
            {
                stored = await ReadEvoConfigAsync(conn, TemplatePos);
                if (stored != null)
                {
                    // Every string property except POS that is null or empty in the incoming
                    // config takes the template's value. For example, an empty IP becomes the
                    // template IP, while a filled IP is kept.
                    foreach (var p in typeof(EvoPaymentConfig).GetProperties().Where(p => p.PropertyType == typeof(string) && p.Name != nameof(EvoPaymentConfig.POS)))
                    {
                        if (string.IsNullOrEmpty((string?)p.GetValue(config))) p.SetValue(config, p.GetValue(stored));
                    }
                    // The template's secrets are stored encrypted: decrypt them so they are encrypted once below.
                    config.Usuario = _encryptionService.Decrypt(config.Usuario);
                    config.Contraseña = _encryptionService.Decrypt(config.Contraseña);
                    config.Llave = _encryptionService.Decrypt(config.Llave);
                }
            }

            // The configuration form carries none of these: one left at the model's default keeps the value
            // stored for the POS, or the template's for a new POS.
            var model = new EvoPaymentConfig();
            // stored is either this POS's own row or, for a new POS, the template row. Each field
            // below that equals the value of a freshly constructed model is replaced by the stored
            // one. A value equal to that default therefore cannot overwrite a different stored
            // value. CvmLimit is not in this list and is always written as received.
            if (stored != null)
            {
                if (config.TunnelTimeout == model.TunnelTimeout) config.TunnelTimeout = stored.TunnelTimeout;
                if (config.CtlsLabel == model.CtlsLabel) config.CtlsLabel = stored.CtlsLabel;
                if (config.FirmaChip == model.FirmaChip) config.FirmaChip = stored.FirmaChip;
                if (config.FirmaCtls == model.FirmaCtls) config.FirmaCtls = stored.FirmaCtls;
                if (config.FirmaNormal == model.FirmaNormal) config.FirmaNormal = stored.FirmaNormal;
            }

            // A single batch does the upsert: it updates when a row for the POS exists and inserts
            // otherwise. Only the update branch stamps UpdatedAtUtc. The column is spelled
            // Contrasena, while the property is Contraseña.
            const string sql = @"
IF EXISTS (SELECT 1 FROM evo.EvoConfig WHERE Pos = @Pos)
    UPDATE evo.EvoConfig SET
        Debug = @Debug, IP = @IP, Puerto = @Puerto, Timeout = @Timeout, Llave = @Llave,
        NegocioPesos = @NegocioPesos, NegocioDolares = @NegocioDolares, TerminalPesos = @TerminalPesos, TerminalDolares = @TerminalDolares,
        SocketIP = @SocketIP, SocketPort = @SocketPort, HTTP_Address = @HTTP_Address, HTTP_Port = @HTTP_Port, TerminalCOM = @TerminalCOM,
        Cashback = @Cashback, Puerto_Update = @Puerto_Update, IP_2 = @IP_2, Puerto_2 = @Puerto_2, Usuario = @Usuario, Contrasena = @Contrasena,
        TunnelTimeout = @TunnelTimeout, CvmLimit = @CvmLimit, CtlsLabel = @CtlsLabel, FirmaChip = @FirmaChip, FirmaCtls = @FirmaCtls,
        FirmaNormal = @FirmaNormal, UpdatedAtUtc = SYSUTCDATETIME()
    WHERE Pos = @Pos;
ELSE
    INSERT INTO evo.EvoConfig (Pos, Debug, IP, Puerto, Timeout, Llave, NegocioPesos, NegocioDolares, TerminalPesos, TerminalDolares,
        SocketIP, SocketPort, HTTP_Address, HTTP_Port, TerminalCOM, Cashback, Puerto_Update, IP_2, Puerto_2, Usuario, Contrasena,
        TunnelTimeout, CvmLimit, CtlsLabel, FirmaChip, FirmaCtls, FirmaNormal)
    VALUES (@Pos, @Debug, @IP, @Puerto, @Timeout, @Llave, @NegocioPesos, @NegocioDolares, @TerminalPesos, @TerminalDolares,
        @SocketIP, @SocketPort, @HTTP_Address, @HTTP_Port, @TerminalCOM, @Cashback, @Puerto_Update, @IP_2, @Puerto_2, @Usuario, @Contrasena,
        @TunnelTimeout, @CvmLimit, @CtlsLabel, @FirmaChip, @FirmaCtls, @FirmaNormal);";

            await using var cmd = new SqlCommand(sql, conn);
            // Null text fields are written as empty strings rather than NULL, which matches how
            // ReadEvoConfigAsync reads them back.
            cmd.Parameters.AddWithValue("@Pos", pos);
            cmd.Parameters.AddWithValue("@Debug", config.Debug);
            cmd.Parameters.AddWithValue("@IP", config.IP ?? string.Empty);
            cmd.Parameters.AddWithValue("@Puerto", config.Puerto ?? string.Empty);
            cmd.Parameters.AddWithValue("@Timeout", config.Timeout ?? string.Empty);
            // Llave, Usuario and Contraseña are encrypted at this point. A null secret is stored
            // as the encryption of an empty string.
            cmd.Parameters.AddWithValue("@Llave", _encryptionService.Encrypt(config.Llave ?? string.Empty));
            cmd.Parameters.AddWithValue("@NegocioPesos", config.NegocioPesos ?? string.Empty);
            cmd.Parameters.AddWithValue("@NegocioDolares", config.NegocioDolares ?? string.Empty);
            cmd.Parameters.AddWithValue("@TerminalPesos", config.TerminalPesos ?? string.Empty);
            cmd.Parameters.AddWithValue("@TerminalDolares", config.TerminalDolares ?? string.Empty);
            cmd.Parameters.AddWithValue("@SocketIP", config.SocketIP ?? string.Empty);
            cmd.Parameters.AddWithValue("@SocketPort", config.SocketPort ?? string.Empty);
            cmd.Parameters.AddWithValue("@HTTP_Address", config.HTTP_Address ?? string.Empty);
            cmd.Parameters.AddWithValue("@HTTP_Port", config.HTTP_Port ?? string.Empty);
            cmd.Parameters.AddWithValue("@TerminalCOM", config.TerminalCOM ?? string.Empty);
            cmd.Parameters.AddWithValue("@Cashback", config.Cashback ?? string.Empty);
            cmd.Parameters.AddWithValue("@Puerto_Update", config.Puerto_Update ?? string.Empty);
            cmd.Parameters.AddWithValue("@IP_2", config.IP_2 ?? string.Empty);
            cmd.Parameters.AddWithValue("@Puerto_2", config.Puerto_2 ?? string.Empty);
            cmd.Parameters.AddWithValue("@Usuario", _encryptionService.Encrypt(config.Usuario ?? string.Empty));
            cmd.Parameters.AddWithValue("@Contrasena", _encryptionService.Encrypt(config.Contraseña ?? string.Empty));
            cmd.Parameters.AddWithValue("@TunnelTimeout", config.TunnelTimeout);
            cmd.Parameters.AddWithValue("@CvmLimit", config.CvmLimit);
            cmd.Parameters.AddWithValue("@CtlsLabel", config.CtlsLabel ?? string.Empty);
            cmd.Parameters.AddWithValue("@FirmaChip", config.FirmaChip ?? string.Empty);
            cmd.Parameters.AddWithValue("@FirmaCtls", config.FirmaCtls ?? string.Empty);
            cmd.Parameters.AddWithValue("@FirmaNormal", config.FirmaNormal ?? string.Empty);
            await cmd.ExecuteNonQueryAsync();
            // Success is reported once the batch runs, without checking the affected row count.
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving Evo config for POS {Pos}", pos);
            return false;
        }
    }

    /// <summary>
    /// The list includes the template code. Because the sort is on text, "10" comes before "2". The
    /// list is declared outside the try, so an error during reading returns the codes read so far.
    /// </summary>
    public async Task<List<string>> GetConfiguredPosListAsync()
    {
        var result = new List<string>();
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = new SqlCommand("SELECT Pos FROM evo.EvoConfig ORDER BY Pos", conn);
            await using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync()) result.Add(reader.GetString(0));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting configured Evo POS list");
        }
        return result;
    }

    // ------------------------------------------------------------------ folio / account pointer

    public async Task<bool> UpdateFolioAsync(int ctaPtr, int folio)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            // Both tables are updated by account pointer in one batch, so every row with that
            // AccountPtr gets the folio.
            await using var cmd = new SqlCommand(@"
UPDATE evo.EvoTransaction SET Folio = @Folio WHERE AccountPtr = @CtaPtr;
UPDATE pay.PaymentTransaction SET Folio = @Folio, UpdatedAtUtc = SYSUTCDATETIME() WHERE AccountPtr = @CtaPtr;", conn);
            // The folio is stored as text, and the int pointer is widened to long.
            cmd.Parameters.AddWithValue("@Folio", folio.ToString());
            cmd.Parameters.AddWithValue("@CtaPtr", (long)ctaPtr);
            // For a batch, ExecuteNonQuery returns the total rows affected across both statements.
            // The result is therefore true when either table had a match.
            return await cmd.ExecuteNonQueryAsync() > 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating folio for CtaPtr {CtaPtr}", ctaPtr);
            return false;
        }
    }

    public async Task<bool> UpdateEvoTransactionFolioAsync(Guid paymentId, long accountPtr, string folio)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            // Both rows are found by PaymentId, and each gets the folio and the account pointer
            // together.
            await using var cmd = new SqlCommand(@"
UPDATE evo.EvoTransaction SET Folio = @Folio, AccountPtr = @AccountPtr WHERE PaymentId = @PaymentId;
UPDATE pay.PaymentTransaction SET Folio = @Folio, AccountPtr = @AccountPtr, UpdatedAtUtc = SYSUTCDATETIME() WHERE PaymentId = @PaymentId;", conn);
            // A null folio clears the column to NULL.
            cmd.Parameters.AddWithValue("@Folio", Db(folio));
            cmd.Parameters.AddWithValue("@AccountPtr", accountPtr);
            cmd.Parameters.AddWithValue("@PaymentId", paymentId);
            return await cmd.ExecuteNonQueryAsync() > 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating folio for payment {PaymentId}", paymentId);
            return false;
        }
    }

    // ------------------------------------------------------------------ Evo transaction log

    public async Task<bool> LogEvoTransactionAsync(EvoPaymentTransactionResponse response, string pos, string cashier, long trackingNumber = 0, long accountPtr = 0, string accountNo = "", Guid? paymentId = null, bool isMock = false, string? idempotencyKey = null, int? transactionSource = 0, DateTime? saleDate = null)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            // The column list is the fixed columns plus the EvoFields names. Parameter names
            // repeat the column names, so the SQL text and the bindings below line up by
            // construction. OUTPUT INSERTED.LogId returns the new row's id.
            var columns = new List<string> { "PaymentId", "Pos", "Cashier", "Account", "TrackingNumber", "AccountPtr", "Folio", "IsMock", "IdempotencyKey", "TransactionSource", "SaleDate" };
            columns.AddRange(EvoFields.Select(p => p.Name));
            var sql = $"INSERT INTO evo.EvoTransaction ({string.Join(", ", columns)}) OUTPUT INSERTED.LogId VALUES ({string.Join(", ", columns.Select(c => "@" + c))})";
            await using var cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@PaymentId", Db(paymentId));
            cmd.Parameters.AddWithValue("@Pos", pos ?? string.Empty);
            cmd.Parameters.AddWithValue("@Cashier", Db(cashier));
            cmd.Parameters.AddWithValue("@Account", Db(accountNo));
            cmd.Parameters.AddWithValue("@TrackingNumber", trackingNumber);
            // A nonzero accountPtr argument overrides the pointer carried by the response. At 0,
            // the response's value, or NULL, is used.
            cmd.Parameters.AddWithValue("@AccountPtr", accountPtr != 0 ? accountPtr : Db(response.AccountPtr));
            cmd.Parameters.AddWithValue("@Folio", Db(response.Folio));
            cmd.Parameters.AddWithValue("@IsMock", isMock);
            // The idempotency key and sale date arguments win over the response's own values.
            // transactionSource defaults to 0, and only an explicit null writes NULL.
            cmd.Parameters.AddWithValue("@IdempotencyKey", Db(idempotencyKey ?? response.IdempotencyKey));
            cmd.Parameters.AddWithValue("@TransactionSource", Db(transactionSource));
            cmd.Parameters.AddWithValue("@SaleDate", Db(saleDate ?? response.FecVta));
            // Every EvoFields property is bound under its own name, and null values become DBNull.
            foreach (var p in EvoFields) cmd.Parameters.AddWithValue("@" + p.Name, Db(p.GetValue(response)));
            // The scalar is the new LogId. Any non-null value counts as success.
            return await cmd.ExecuteScalarAsync() != null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error logging Evo transaction for POS {Pos}", pos);
            return false;
        }
    }

    /// <summary>
    /// Both lookups return the newest matching log row, taken by the highest LogId.
    /// </summary>
    public Task<EvoPaymentTransactionResponse?> GetEvoTransactionByIdempotencyKeyAsync(string idempotencyKey)
        => ReadEvoTransactionAsync("IdempotencyKey = @Key", idempotencyKey);

    public Task<EvoPaymentTransactionResponse?> GetEvoTransactionByPaymentIdAsync(Guid paymentId)
        => ReadEvoTransactionAsync("PaymentId = @Key", paymentId);

    private async Task<EvoPaymentTransactionResponse?> ReadEvoTransactionAsync(string where, object key)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = new SqlCommand($"SELECT TOP 1 * FROM evo.EvoTransaction WHERE {where} ORDER BY LogId DESC", conn);
            cmd.Parameters.AddWithValue("@Key", key);
            await using var reader = await cmd.ExecuteReaderAsync();
            if (!await reader.ReadAsync()) return null;
            var r = new EvoPaymentTransactionResponse();
            foreach (var p in EvoFields)
            {
                var v = reader[p.Name];
                // NULL columns leave the property at its model default.
                if (v is DBNull) continue;
                // Convert.ChangeType cannot target Nullable<T>, so a nullable property converts to
                // its underlying type. For example, an int? property receives an int.
                var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                p.SetValue(r, Convert.ChangeType(v, t));
            }
            // The three fields left out of EvoFields are read from their own columns.
            r.Folio = Str(reader["Folio"]);
            r.AccountPtr = reader["AccountPtr"] is DBNull ? null : Convert.ToInt64(reader["AccountPtr"]);
            r.IdempotencyKey = Str(reader["IdempotencyKey"]);
            // When the row has no FecVta, the SaleDate column stands in for it.
            if (r.FecVta == null && reader["SaleDate"] is DateTime sd) r.FecVta = sd;
            return r;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error reading Evo transaction by {Key}", key);
            return null;
        }
    }

    private const string LogSelect = @"
SELECT TOP (@Top) t.LogId, t.CreatedAt, t.SaleDate, t.TrackingNumber, t.PaymentId, t.trn_amount, t.trn_tip_amount, t.trn_internal_respcode,
       t.IsMock, t.Pos, t.Cashier, t.Account, t.trn_msg_host, t.documento, t.documentoDesc, t.AccountPtr, t.trn_id, t.Folio, t.IdempotencyKey,
       t.trn_auth_code, t.trn_cardholder_name, t.trn_fii, t.trn_referencia_1, t.trn_referencia_2, t.trn_referencia_3, t.trn_trama,
       t.trn_string_respuesta, p.CompletedAtUtc, p.ProviderTxnId, p.StatusReason, p.ApiRequestJson, p.ApiResponseJson
FROM evo.EvoTransaction t
LEFT JOIN pay.PaymentTransaction p ON p.PaymentId = t.PaymentId";

    /// <summary>
    /// Newest first. "to" without a time of day includes that whole day; search matches account,
    /// cashier, host message, folio, idempotency key, authorization code and tracking number.
    /// </summary>
    public async Task<List<TransactionLogSummary>> GetTransactionLogsAsync(string? pos = null, DateTime? from = null, DateTime? to = null, string? search = null, int top = 200)
    {
        // The list lives outside the try, so rows read before an error are still returned.
        var result = new List<TransactionLogSummary>();
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            // Each filter switches off when its parameter is NULL, so one statement covers every
            // combination of filters.
            var sql = LogSelect + @"
WHERE (@Pos IS NULL OR t.Pos = @Pos)
  AND (@From IS NULL OR t.CreatedAt >= @From)
  AND (@To IS NULL OR t.CreatedAt < @To)
  AND (@Search IS NULL OR t.Account LIKE '%' + @Search + '%' OR t.Cashier LIKE '%' + @Search + '%' OR t.trn_msg_host LIKE '%' + @Search + '%'
       OR t.Folio LIKE '%' + @Search + '%' OR t.IdempotencyKey LIKE '%' + @Search + '%' OR t.trn_auth_code LIKE '%' + @Search + '%'
       OR CAST(t.TrackingNumber AS NVARCHAR(20)) = @Search OR CAST(t.trn_id AS NVARCHAR(20)) = @Search)
ORDER BY t.LogId DESC";
            await using var cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@Top", top);
            // Explicit SQL types are given because these parameters may carry DBNull, where
            // AddWithValue could not infer a type. A blank pos means no POS filter.
            cmd.Parameters.Add("@Pos", System.Data.SqlDbType.NVarChar, 10).Value = string.IsNullOrWhiteSpace(pos) ? DBNull.Value : pos;
            cmd.Parameters.Add("@From", System.Data.SqlDbType.DateTime2).Value = Db(from);
            // A to value at exactly midnight of day D becomes midnight of D+1 for the exclusive
            // upper bound, covering all of day D. A to value with a time of day is used as given.
            cmd.Parameters.Add("@To", System.Data.SqlDbType.DateTime2).Value = to is null ? DBNull.Value : (to.Value.TimeOfDay == TimeSpan.Zero ? to.Value.AddDays(1) : to.Value);
            // The search text is trimmed. Text columns match it as a substring through LIKE, so %
            // and _ in the search act as wildcards. TrackingNumber and trn_id must match the whole
            // string.
            cmd.Parameters.Add("@Search", System.Data.SqlDbType.NVarChar, 100).Value = string.IsNullOrWhiteSpace(search) ? DBNull.Value : search.Trim();
            await using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync()) result.Add(MapLog(reader, new TransactionLogSummary()));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error listing Evo transaction logs");
        }
        return result;
    }

    public async Task<TransactionLogDetail?> GetTransactionLogDetailAsync(int logId)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            // The same select is used with TOP 1 and a LogId filter.
            await using var cmd = new SqlCommand(LogSelect + " WHERE t.LogId = @LogId", conn);
            cmd.Parameters.AddWithValue("@Top", 1);
            cmd.Parameters.AddWithValue("@LogId", logId);
            await using var reader = await cmd.ExecuteReaderAsync();
            if (!await reader.ReadAsync()) return null;
            // MapLog fills the summary fields, and the lines after it add the detail-only fields
            // from the same row.
            var d = MapLog(reader, new TransactionLogDetail());
            d.AccountPtr = reader["AccountPtr"] is DBNull ? null : Convert.ToInt64(reader["AccountPtr"]);
            d.TransactionId = Convert.ToInt64(reader["trn_id"]);
            // CompletedAtUtc, ProviderTxnId, StatusReason and the API JSON come from the joined
            // payment. They end up null or empty when no payment row matched.
            d.CompletedAtUtc = reader["CompletedAtUtc"] is DBNull ? null : (DateTime)reader["CompletedAtUtc"];
            d.Folio = Str(reader["Folio"]) ?? string.Empty;
            d.ProviderTxnId = Str(reader["ProviderTxnId"]) ?? string.Empty;
            d.StatusReason = Str(reader["StatusReason"]) ?? string.Empty;
            d.IdempotencyKey = Str(reader["IdempotencyKey"]) ?? string.Empty;
            d.AuthCode = Str(reader["trn_auth_code"]) ?? string.Empty;
            d.CardholderName = Str(reader["trn_cardholder_name"]) ?? string.Empty;
            d.Fii = Str(reader["trn_fii"]) ?? string.Empty;
            d.Reference1 = Str(reader["trn_referencia_1"]) ?? string.Empty;
            d.Reference2 = Str(reader["trn_referencia_2"]) ?? string.Empty;
            d.Reference3 = Str(reader["trn_referencia_3"]) ?? string.Empty;
            d.Document = Str(reader["documento"]) ?? string.Empty;
            d.DocumentDescription = Str(reader["documentoDesc"]) ?? string.Empty;
            d.RequestPayload = Str(reader["trn_trama"]) ?? string.Empty;
            d.ResponsePayload = Str(reader["trn_string_respuesta"]) ?? string.Empty;
            d.ApiRequestJson = Str(reader["ApiRequestJson"]) ?? string.Empty;
            d.ApiResponseJson = Str(reader["ApiResponseJson"]) ?? string.Empty;
            return d;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error reading Evo transaction log {LogId}", logId);
            return null;
        }
    }

    /// <summary>
    /// Generic so that the list and the detail share one mapping. The instance passed in is filled
    /// and returned. Amount, tip, response code and IsMock are converted directly, so those columns
    /// need values.
    /// </summary>
    private static T MapLog<T>(SqlDataReader reader, T s) where T : TransactionLogSummary
    {
        s.LogId = Convert.ToInt32(reader["LogId"]);
        s.CreatedAt = (DateTime)reader["CreatedAt"];
        s.SaleDate = reader["SaleDate"] is DBNull ? null : (DateTime)reader["SaleDate"];
        s.TrackingNumber = reader["TrackingNumber"] is DBNull ? null : Convert.ToInt64(reader["TrackingNumber"]);
        s.PaymentId = reader["PaymentId"] is DBNull ? null : (Guid)reader["PaymentId"];
        s.Amount = Convert.ToDecimal(reader["trn_amount"]);
        s.TipAmount = Convert.ToDecimal(reader["trn_tip_amount"]);
        s.ResponseCode = Convert.ToInt32(reader["trn_internal_respcode"]);
        s.IsMock = Convert.ToBoolean(reader["IsMock"]);
        s.Pos = Str(reader["Pos"]) ?? string.Empty;
        s.Cashier = Str(reader["Cashier"]) ?? string.Empty;
        s.Account = Str(reader["Account"]) ?? string.Empty;
        s.HostMessage = Str(reader["trn_msg_host"]) ?? string.Empty;
        var desc = Str(reader["documentoDesc"]);
        // The operation name is documentoDesc, or documento when the description is empty.
        s.OperationName = string.IsNullOrEmpty(desc) ? Str(reader["documento"]) ?? string.Empty : desc;
        // Same rule as the Evo provider: -1 approved, 6 canceled, anything else declined.
        s.StatusName = s.ResponseCode == -1 ? "Aprobada" : s.ResponseCode == 6 ? "Cancelada" : "Declinada";
        return s;
    }

    /// <summary>
    /// Fills the receipt fields from the POS configuration (template "00" when the POS has none):
    /// fii from the response; contactless reads (input modes 5 and 7) get the CTLS label and sign
    /// without signature up to CvmLimit, with the signature line above it; chip reads (1) get the
    /// electronic-signature legend.
    /// </summary>
    public async Task EnrichEvoResponseAsync(EvoPaymentTransactionResponse response, string pos)
    {
        EvoPaymentConfig? config = null;
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            // Uses the POS row, or the template row when the POS has none. Secrets are not
            // decrypted because only label and signature texts are used.
            config = await ReadEvoConfigAsync(conn, pos) ?? await ReadEvoConfigAsync(conn, TemplatePos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error reading Evo config to enrich response for POS {Pos}", pos);
        }
        // When there is no row or the database fails, the model's defaults supply the texts, so
        // the response is still filled.
        config ??= new EvoPaymentConfig();

        response.fii = response.trn_fii;
        // Input modes 5 and 7 count as contactless. Example with CvmLimit 400: a contactless 150
        // gets FirmaCtls, a contactless 500 gets FirmaNormal, and an amount equal to the limit
        // counts as under it. Mode 1 gets FirmaChip, and every other mode gets FirmaNormal with an
        // empty CTLS label.
        bool contactless = response.trn_input_mode == 5 || response.trn_input_mode == 7;
        response.ctlsString = contactless ? config.CtlsLabel : string.Empty;
        response.firma = contactless
            ? (response.trn_amount <= config.CvmLimit ? config.FirmaCtls : config.FirmaNormal)
            : response.trn_input_mode == 1 ? config.FirmaChip : config.FirmaNormal;
    }

    // ------------------------------------------------------------------ provider / terminal

    public async Task<int> GetOrSeedProviderAsync(string code, string name)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            // The provider is looked up by Code first, and an existing id is returned as is.
            await using var cmd = new SqlCommand("SELECT ProviderId FROM pay.Provider WHERE Code = @Code", conn);
            cmd.Parameters.AddWithValue("@Code", code);
            var result = await cmd.ExecuteScalarAsync();
            if (result != null && result != DBNull.Value) return Convert.ToInt32(result);

            // A missing provider is inserted as active. SCOPE_IDENTITY returns the id generated by
            // this insert. Errors return 0.
            await using var insertCmd = new SqlCommand(
                "INSERT INTO pay.Provider (Code, Name, IsActive) VALUES (@Code, @Name, 1); SELECT CAST(SCOPE_IDENTITY() as int);", conn);
            insertCmd.Parameters.AddWithValue("@Code", code);
            insertCmd.Parameters.AddWithValue("@Name", name);
            return Convert.ToInt32(await insertCmd.ExecuteScalarAsync());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error seeding provider {Code}", code);
            return 0;
        }
    }

    public async Task<Guid> GetOrSeedTerminalAsync(string posCode, string clientId)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            // A terminal is identified by POS code and client id together.
            await using var cmd = new SqlCommand("SELECT TerminalId FROM pay.Terminal WHERE PosCode = @PosCode AND ClientId = @ClientId", conn);
            cmd.Parameters.AddWithValue("@PosCode", posCode);
            cmd.Parameters.AddWithValue("@ClientId", clientId);
            var result = await cmd.ExecuteScalarAsync();
            if (result != null && result != DBNull.Value) return (Guid)result;

            // The new terminal uses its POS code as display name. Because the insert does not
            // supply TerminalId, OUTPUT INSERTED.TerminalId returns the value the database
            // generated.
            await using var insertCmd = new SqlCommand(
                "INSERT INTO pay.Terminal (ClientId, PosCode, DisplayName, IsActive) OUTPUT INSERTED.TerminalId VALUES (@ClientId, @PosCode, @PosCode, 1)", conn);
            insertCmd.Parameters.AddWithValue("@ClientId", clientId);
            insertCmd.Parameters.AddWithValue("@PosCode", posCode);
            return (Guid)(await insertCmd.ExecuteScalarAsync() ?? Guid.Empty);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error seeding terminal {PosCode}", posCode);
            return Guid.Empty;
        }
    }

    public async Task<string> GetTerminalCodeAsync(Guid terminalId)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = new SqlCommand("SELECT PosCode FROM pay.Terminal WHERE TerminalId = @Id", conn);
            cmd.Parameters.AddWithValue("@Id", terminalId);
            // Returns an empty string both when no terminal matches and on error.
            return (await cmd.ExecuteScalarAsync())?.ToString() ?? string.Empty;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting terminal code {TerminalId}", terminalId);
            return string.Empty;
        }
    }

    // ------------------------------------------------------------------ payment transactions

    private const string InsertPaymentSql = @"INSERT INTO pay.PaymentTransaction (
    PaymentId, ProviderId, TerminalId, Operation, Status, StatusReason, Amount, TipAmount, CashbackAmount, OrderId, AccountNo, Currency,
    Folio, AccountPtr, CashierUserId, NoSeguimiento, ProviderTxnId, IdempotencyKey, RequestHash, Reference1, Reference2, CorrelationId,
    CreatedAtUtc, UpdatedAtUtc, SentAtUtc, CompletedAtUtc, ExpiresAtUtc, Receipt, ApiRequestJson, ApiResponseJson, ElapsedMs, IsMock, MockCommand, SaleDate
) VALUES (
    @PaymentId, @ProviderId, @TerminalId, @Operation, @Status, @StatusReason, @Amount, @TipAmount, @CashbackAmount, @OrderId, @AccountNo, @Currency,
    @Folio, @AccountPtr, @CashierUserId, @NoSeguimiento, @ProviderTxnId, @IdempotencyKey, @RequestHash, @Reference1, @Reference2, @CorrelationId,
    @CreatedAtUtc, @UpdatedAtUtc, @SentAtUtc, @CompletedAtUtc, @ExpiresAtUtc, @Receipt, @ApiRequestJson, @ApiResponseJson, @ElapsedMs, @IsMock, @MockCommand, @SaleDate
)";

    /// <summary>
    /// Shared by both create methods so the bindings always match InsertPaymentSql. Optional fields
    /// go through Db, so null becomes SQL NULL.
    /// </summary>
    private static void BindPayment(SqlCommand cmd, PaymentTransaction t)
    {
        cmd.Parameters.AddWithValue("@PaymentId", t.PaymentId);
        cmd.Parameters.AddWithValue("@ProviderId", t.ProviderId);
        cmd.Parameters.AddWithValue("@TerminalId", t.TerminalId);
        cmd.Parameters.AddWithValue("@Operation", t.Operation);
        cmd.Parameters.AddWithValue("@Status", t.Status);
        cmd.Parameters.AddWithValue("@StatusReason", Db(t.StatusReason));
        cmd.Parameters.AddWithValue("@Amount", t.Amount);
        cmd.Parameters.AddWithValue("@TipAmount", t.TipAmount);
        cmd.Parameters.AddWithValue("@CashbackAmount", t.CashbackAmount);
        cmd.Parameters.AddWithValue("@OrderId", Db(t.OrderId));
        cmd.Parameters.AddWithValue("@AccountNo", Db(t.AccountNo));
        // A null currency is stored as MXN.
        cmd.Parameters.AddWithValue("@Currency", t.Currency ?? "MXN");
        cmd.Parameters.AddWithValue("@Folio", Db(t.Folio));
        cmd.Parameters.AddWithValue("@AccountPtr", Db(t.AccountPtr));
        cmd.Parameters.AddWithValue("@CashierUserId", Db(t.CashierUserId));
        cmd.Parameters.AddWithValue("@NoSeguimiento", Db(t.NoSeguimiento));
        cmd.Parameters.AddWithValue("@ProviderTxnId", Db(t.ProviderTxnId));
        cmd.Parameters.AddWithValue("@IdempotencyKey", Db(t.IdempotencyKey));
        cmd.Parameters.AddWithValue("@RequestHash", Db(t.RequestHash));
        cmd.Parameters.AddWithValue("@Reference1", Db(t.Reference1));
        cmd.Parameters.AddWithValue("@Reference2", Db(t.Reference2));
        cmd.Parameters.AddWithValue("@CorrelationId", Db(t.CorrelationId));
        // An unset CreatedAtUtc (default DateTime) is replaced with the current UTC time.
        // MarkTimedOutTransactionsAsync compares this column against UTC.
        cmd.Parameters.AddWithValue("@CreatedAtUtc", t.CreatedAtUtc == default ? DateTime.UtcNow : t.CreatedAtUtc);
        cmd.Parameters.AddWithValue("@UpdatedAtUtc", Db(t.UpdatedAtUtc));
        cmd.Parameters.AddWithValue("@SentAtUtc", Db(t.SentAtUtc));
        cmd.Parameters.AddWithValue("@CompletedAtUtc", Db(t.CompletedAtUtc));
        cmd.Parameters.AddWithValue("@ExpiresAtUtc", Db(t.ExpiresAtUtc));
        cmd.Parameters.AddWithValue("@Receipt", Db(t.Receipt));
        cmd.Parameters.AddWithValue("@ApiRequestJson", Db(t.ApiRequestJson));
        cmd.Parameters.AddWithValue("@ApiResponseJson", Db(t.ApiResponseJson));
        cmd.Parameters.AddWithValue("@ElapsedMs", Db(t.ElapsedMs));
        cmd.Parameters.AddWithValue("@IsMock", t.IsMock);
        cmd.Parameters.AddWithValue("@MockCommand", Db(t.MockCommand));
        cmd.Parameters.AddWithValue("@SaleDate", Db(t.SaleDate));
    }

    public async Task<Guid> CreatePaymentTransactionAsync(PaymentTransaction transaction)
    {
        try
        {
            // A missing PaymentId is generated and written back onto the caller's object, so the
            // caller also sees it. Guid.Empty is returned only on failure.
            if (transaction.PaymentId == Guid.Empty) transaction.PaymentId = Guid.NewGuid();
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = new SqlCommand(InsertPaymentSql, conn);
            BindPayment(cmd, transaction);
            await cmd.ExecuteNonQueryAsync();
            return transaction.PaymentId;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating payment transaction");
            return Guid.Empty;
        }
    }

    /// <summary>
    /// Holds the session application lock on resourceLockKey while it checks for an active payment
    /// on the terminal and inserts; the lock ends with the connection. Guid.Empty when the lock is
    /// not granted within 5 s, a non-mock payment is already active, or the insert fails (e.g. a
    /// repeated idempotency key).
    /// </summary>
    public async Task<Guid> TryCreatePaymentTransactionAsync(PaymentTransaction transaction, string resourceLockKey)
    {
        try
        {
            if (transaction.PaymentId == Guid.Empty) transaction.PaymentId = Guid.NewGuid();
            await using var conn = CreateConnection();
            await conn.OpenAsync();

            // sp_getapplock returns 0 or 1 when the lock is granted and a negative code on
            // timeout, cancellation, deadlock or error. The wait is at most 5000 ms. A
            // Session-owned lock is not tied to a transaction, and nothing here releases it
            // explicitly.
            const string lockSql = "DECLARE @res int; EXEC @res = sp_getapplock @Resource = @Resource, @LockMode = 'Exclusive', @LockTimeout = 5000, @LockOwner = 'Session'; SELECT @res;";
            await using (var lockCmd = new SqlCommand(lockSql, conn))
            {
                lockCmd.Parameters.AddWithValue("@Resource", resourceLockKey);
                // A null scalar is treated as -999, so it counts as a failure.
                if (Convert.ToInt32(await lockCmd.ExecuteScalarAsync() ?? -999) < 0) return Guid.Empty;
            }

            // Mock payments skip the active-payment check and can be created while another payment
            // on the terminal is still active.
            if (!transaction.IsMock)
            {
                // Any row in an active status on the terminal blocks the insert. The check and the
                // insert both run while the lock is held, so two callers using the same
                // resourceLockKey cannot both pass the check.
                await using var checkCmd = new SqlCommand($"SELECT TOP 1 1 FROM pay.PaymentTransaction WHERE TerminalId = @TerminalId AND Status IN {ActiveStatuses}", conn);
                checkCmd.Parameters.AddWithValue("@TerminalId", transaction.TerminalId);
                if (await checkCmd.ExecuteScalarAsync() != null) return Guid.Empty;
            }

            await using var cmd = new SqlCommand(InsertPaymentSql, conn);
            BindPayment(cmd, transaction);
            await cmd.ExecuteNonQueryAsync();
            return transaction.PaymentId;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating payment transaction under lock {LockKey}", resourceLockKey);
            return Guid.Empty;
        }
    }

    public async Task<Guid> CreatePaymentAttemptAsync(PaymentAttempt attempt)
    {
        try
        {
            // A missing AttemptId is generated and written back, and the same id is returned.
            if (attempt.AttemptId == Guid.Empty) attempt.AttemptId = Guid.NewGuid();
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = new SqlCommand(@"INSERT INTO pay.PaymentAttempt (
    AttemptId, PaymentId, AttemptNo, Status, StartedAtUtc, CompletedAtUtc, ElapsedMs, TransportHost, TransportPort, SocketIp, SocketPort, RequestSha256, ResponseSha256, LastError
) VALUES (
    @AttemptId, @PaymentId, @AttemptNo, @Status, @StartedAtUtc, @CompletedAtUtc, @ElapsedMs, @TransportHost, @TransportPort, @SocketIp, @SocketPort, @RequestSha256, @ResponseSha256, @LastError
)", conn);
            cmd.Parameters.AddWithValue("@AttemptId", attempt.AttemptId);
            cmd.Parameters.AddWithValue("@PaymentId", attempt.PaymentId);
            cmd.Parameters.AddWithValue("@AttemptNo", attempt.AttemptNo);
            cmd.Parameters.AddWithValue("@Status", attempt.Status);
            // An unset StartedAtUtc becomes the current UTC time. UpdatePaymentAttemptResultAsync
            // measures ElapsedMs from this value.
            cmd.Parameters.AddWithValue("@StartedAtUtc", attempt.StartedAtUtc == default ? DateTime.UtcNow : attempt.StartedAtUtc);
            cmd.Parameters.AddWithValue("@CompletedAtUtc", Db(attempt.CompletedAtUtc));
            cmd.Parameters.AddWithValue("@ElapsedMs", Db(attempt.ElapsedMs));
            cmd.Parameters.AddWithValue("@TransportHost", Db(attempt.TransportHost));
            cmd.Parameters.AddWithValue("@TransportPort", Db(attempt.TransportPort));
            cmd.Parameters.AddWithValue("@SocketIp", Db(attempt.SocketIp));
            cmd.Parameters.AddWithValue("@SocketPort", Db(attempt.SocketPort));
            // The hashes are bound as varbinary(32) with an explicit type, so a null hash can
            // still be sent as a typed NULL.
            cmd.Parameters.Add("@RequestSha256", System.Data.SqlDbType.VarBinary, 32).Value = Db(attempt.RequestSha256);
            cmd.Parameters.Add("@ResponseSha256", System.Data.SqlDbType.VarBinary, 32).Value = Db(attempt.ResponseSha256);
            cmd.Parameters.AddWithValue("@LastError", Db(attempt.LastError));
            await cmd.ExecuteNonQueryAsync();
            return attempt.AttemptId;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating payment attempt for {PaymentId}", attempt.PaymentId);
            return Guid.Empty;
        }
    }

    private async Task<bool> UpdateAsync(string sql, string what, Guid id, params (string Name, object Value)[] values)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@Id", id);
            foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value);
            return await cmd.ExecuteNonQueryAsync() > 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating {What} {Id}", what, id);
            return false;
        }
    }

    /// <summary>
    /// COALESCE keeps the stored JSON when an argument is null, so the request and the response can
    /// be recorded in separate calls.
    /// </summary>
    public Task<bool> UpdatePaymentApiEnvelopeAsync(Guid paymentId, string? apiRequestJson = null, string? apiResponseJson = null)
        => UpdateAsync(@"UPDATE pay.PaymentTransaction SET
    ApiRequestJson = COALESCE(@ApiRequestJson, ApiRequestJson),
    ApiResponseJson = COALESCE(@ApiResponseJson, ApiResponseJson),
    UpdatedAtUtc = SYSUTCDATETIME()
WHERE PaymentId = @Id", "payment API envelope", paymentId,
            ("@ApiRequestJson", Db(apiRequestJson)), ("@ApiResponseJson", Db(apiResponseJson)));

    /// <summary>
    /// There is no COALESCE here, so a null providerTxnId clears the stored value.
    /// </summary>
    public Task<bool> UpdatePaymentProviderTxnIdAsync(Guid paymentId, string providerTxnId)
        => UpdateAsync("UPDATE pay.PaymentTransaction SET ProviderTxnId = @ProviderTxnId, UpdatedAtUtc = SYSUTCDATETIME() WHERE PaymentId = @Id",
            "payment provider txn id", paymentId, ("@ProviderTxnId", Db(providerTxnId)));

    /// <summary>
    /// The authorization code is kept in CorrelationId, which the status endpoint returns as AuthCode.
    /// </summary>
    public Task<bool> UpdatePaymentResultAsync(Guid paymentId, int finalStatus, string? reason, DateTime? completedAt, string? providerTxnId = null, string? authCode = null, DateTime? expiresAt = null, string? receipt = null)
        => UpdateAsync(@"UPDATE pay.PaymentTransaction SET
    Status = @Status,
    StatusReason = @Reason,
    CompletedAtUtc = @CompletedAt,
    ProviderTxnId = COALESCE(@ProviderTxnId, ProviderTxnId),
    CorrelationId = COALESCE(@AuthCode, CorrelationId),
    ExpiresAtUtc = COALESCE(@ExpiresAt, ExpiresAtUtc),
    Receipt = COALESCE(@Receipt, Receipt),
    ElapsedMs = CASE WHEN @CompletedAt IS NULL THEN ElapsedMs ELSE DATEDIFF(MILLISECOND, CreatedAtUtc, @CompletedAt) END,
    UpdatedAtUtc = SYSUTCDATETIME()
WHERE PaymentId = @Id", "payment result", paymentId,
            ("@Status", finalStatus), ("@Reason", Db(reason)), ("@CompletedAt", Db(completedAt)), ("@ProviderTxnId", Db(providerTxnId)),
            ("@AuthCode", Db(authCode)), ("@ExpiresAt", Db(expiresAt)), ("@Receipt", Db(receipt)));

    /// <summary>
    /// Status, CompletedAtUtc and LastError are overwritten, and a null error clears LastError.
    /// With a completion time, ElapsedMs is measured from StartedAtUtc; for example, completion 2.5
    /// s after start gives 2500. Without a completion time, the previous ElapsedMs is kept.
    /// </summary>
    public Task<bool> UpdatePaymentAttemptResultAsync(Guid attemptId, int finalStatus, DateTime? completedAt, string? error = null)
        => UpdateAsync(@"UPDATE pay.PaymentAttempt SET
    Status = @Status,
    CompletedAtUtc = @CompletedAt,
    LastError = @Error,
    ElapsedMs = CASE WHEN @CompletedAt IS NULL THEN ElapsedMs ELSE DATEDIFF(MILLISECOND, StartedAtUtc, @CompletedAt) END
WHERE AttemptId = @Id", "payment attempt", attemptId,
            ("@Status", finalStatus), ("@CompletedAt", Db(completedAt)), ("@Error", Db(error)));

    /// <summary>
    /// Example: with timeoutSeconds 120, every row still in an active status that was created more
    /// than 120 s before the database's current UTC time is set to Timeout and stamped as
    /// completed. The method returns the number of rows changed, or 0 on error.
    /// </summary>
    public async Task<int> MarkTimedOutTransactionsAsync(int timeoutSeconds)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = new SqlCommand($@"UPDATE pay.PaymentTransaction
SET Status = @Timeout, StatusReason = 'System Timeout', CompletedAtUtc = SYSUTCDATETIME(), UpdatedAtUtc = SYSUTCDATETIME()
WHERE Status IN {ActiveStatuses}
  AND CreatedAtUtc < DATEADD(SECOND, -@TimeoutSeconds, SYSUTCDATETIME())", conn);
            cmd.Parameters.AddWithValue("@Timeout", (int)PaymentStatus.Timeout);
            cmd.Parameters.AddWithValue("@TimeoutSeconds", timeoutSeconds);
            return await cmd.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error marking timed out payment transactions");
            return 0;
        }
    }

    /// <summary>
    /// When several rows match, the newest one by CreatedAtUtc is returned. where is a fixed
    /// fragment from the lookups below, and its values are bound as parameters. Required columns
    /// are cast directly, while optional ones map NULL to null, with Currency falling back to MXN.
    /// </summary>
    private async Task<PaymentTransaction?> ReadPaymentAsync(string where, params (string Name, object Value)[] values)
    {
        try
        {
            await using var conn = CreateConnection();
            await conn.OpenAsync();
            await using var cmd = new SqlCommand($"SELECT TOP 1 * FROM pay.PaymentTransaction WHERE {where} ORDER BY CreatedAtUtc DESC", conn);
            foreach (var (name, value) in values) cmd.Parameters.AddWithValue(name, value);
            await using var reader = await cmd.ExecuteReaderAsync();
            if (!await reader.ReadAsync()) return null;
            return new PaymentTransaction
            {
                PaymentId = (Guid)reader["PaymentId"],
                ProviderId = Convert.ToInt32(reader["ProviderId"]),
                TerminalId = (Guid)reader["TerminalId"],
                Operation = Convert.ToInt32(reader["Operation"]),
                Status = Convert.ToInt32(reader["Status"]),
                StatusReason = Str(reader["StatusReason"]),
                Amount = Convert.ToDecimal(reader["Amount"]),
                TipAmount = Convert.ToDecimal(reader["TipAmount"]),
                CashbackAmount = Convert.ToDecimal(reader["CashbackAmount"]),
                OrderId = Str(reader["OrderId"]),
                AccountNo = Str(reader["AccountNo"]),
                Currency = Str(reader["Currency"]) ?? "MXN",
                Folio = Str(reader["Folio"]),
                AccountPtr = reader["AccountPtr"] is DBNull ? null : Convert.ToInt64(reader["AccountPtr"]),
                CashierUserId = Str(reader["CashierUserId"]),
                NoSeguimiento = Str(reader["NoSeguimiento"]),
                ProviderTxnId = Str(reader["ProviderTxnId"]),
                IdempotencyKey = Str(reader["IdempotencyKey"]),
                RequestHash = Str(reader["RequestHash"]),
                Reference1 = Str(reader["Reference1"]),
                Reference2 = Str(reader["Reference2"]),
                CorrelationId = Str(reader["CorrelationId"]),
                CreatedAtUtc = (DateTime)reader["CreatedAtUtc"],
                UpdatedAtUtc = reader["UpdatedAtUtc"] as DateTime?,
                SentAtUtc = reader["SentAtUtc"] as DateTime?,
                CompletedAtUtc = reader["CompletedAtUtc"] as DateTime?,
                ExpiresAtUtc = reader["ExpiresAtUtc"] as DateTime?,
                Receipt = Str(reader["Receipt"]),
                ApiRequestJson = Str(reader["ApiRequestJson"]),
                ApiResponseJson = Str(reader["ApiResponseJson"]),
                ElapsedMs = reader["ElapsedMs"] is DBNull ? null : Convert.ToInt32(reader["ElapsedMs"]),
                IsMock = Convert.ToBoolean(reader["IsMock"]),
                MockCommand = Str(reader["MockCommand"]),
                SaleDate = reader["SaleDate"] as DateTime?,
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error reading payment transaction ({Where})", where);
            return null;
        }
    }

    public Task<PaymentTransaction?> GetPaymentTransactionAsync(Guid paymentId)
        => ReadPaymentAsync("PaymentId = @PaymentId", ("@PaymentId", paymentId));

    /// <summary>
    /// This finds the newest payment on the terminal that is still in an active status.
    /// </summary>
    public Task<PaymentTransaction?> GetActivePaymentByTerminalAsync(Guid terminalId)
        => ReadPaymentAsync($"TerminalId = @TerminalId AND Status IN {ActiveStatuses}", ("@TerminalId", terminalId));

    /// <summary>
    /// Here the idempotency key is scoped to one terminal and one operation.
    /// GetPaymentTransactionByIdempotencyKeyGlobalAsync matches the key alone.
    /// </summary>
    public Task<PaymentTransaction?> GetPaymentByIdempotencyKeyAsync(string key, Guid terminalId, int operation)
        => ReadPaymentAsync("IdempotencyKey = @Key AND TerminalId = @TerminalId AND Operation = @Operation",
            ("@Key", key), ("@TerminalId", terminalId), ("@Operation", operation));

    /// <summary>
    /// Sales keep the Evo transaction number (trn_id) in ProviderTxnId and leave NoSeguimiento
    /// empty, so either column matches.
    /// </summary>
    public Task<PaymentTransaction?> GetPaymentTransactionByTrackingNumberAsync(string trackingNumber)
        => ReadPaymentAsync("NoSeguimiento = @TrackingNumber OR ProviderTxnId = @TrackingNumber", ("@TrackingNumber", trackingNumber));

    public Task<PaymentTransaction?> GetPaymentTransactionByIdempotencyKeyGlobalAsync(string key)
        => ReadPaymentAsync("IdempotencyKey = @Key", ("@Key", key));

    /// <summary>
    /// Business date of the point of sale: the sale date (PdvPrm_FecVta) of the PDV parameter table
    /// PdvPrm in the PDV database (PdvDbName). Null when it cannot be read, so callers use today.
    /// </summary>
    public async Task<DateTime?> GetPdvSaleDateAsync()
    {
        try
        {
            // The same server and credentials are used with the PDV catalog, PdvDbName or a fixed
            // default name.
            await using var conn = CreateConnection(_configuration["PdvDbName"] ?? "BdPdv");
            await conn.OpenAsync();
            await using var cmd = new SqlCommand("SELECT TOP 1 PdvPrm_FecVta FROM PdvPrm", conn);
            var value = await cmd.ExecuteScalarAsync();
            // The time of day is dropped. Any value that is not a date, including an empty table,
            // gives null.
            return value is DateTime d ? d.Date : null;
        }
        catch (Exception ex)
        {
            // This failure is logged only as a warning because callers can fall back to today.
            _logger.LogWarning(ex, "PDV sale date not available");
            return null;
        }
    }
}
