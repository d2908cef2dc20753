/*
 * Runs card payments on a pinpad reached through a TCP tunnel and records them in the payments
 * database. Sales, voids and reprints load the POS configuration with decrypted credentials, build
 * a pipe-delimited form, send it length-prefixed over a new socket and parse the
 * '|Respuesta=k=v&...|dcs_form=...|' reply. For sales and voids, code -1 becomes approved, 6
 * canceled and anything else declined. Asynchronous sales need two calls in order:
 * InitiateSaleAsync creates a pending payment under a per-terminal lock key, then ProcessSaleAsync
 * runs it on the device or simulates it. Key setup and configuration calls reuse the same socket
 * routine.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using Microsoft.Extensions.Logging;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Providers.Evo.Interfaces;

namespace Jalsanix.Payments.Providers.Evo.Services
{
    public class EvoPaymentsProvider : IEvoPaymentsProvider
    {
        private readonly ILogger<EvoPaymentsProvider> _logger;
        /// <summary>
        /// Persistence for payment transactions, attempts, device reply logs and per-POS
        /// configuration.
        /// </summary>
        private readonly IDbPaymentsOperations _db;
        private const string STUNNEL_CONF_PATH = @"C:\SF Systems\RelaySinPantallas\StunnelIC2\stunnel.conf";
        private const string STUNNEL_SERVICE = "Stunnel";
        /// <summary>
        /// Fallback in milliseconds, 90 seconds, used when the configuration has no TunnelTimeout.
        /// It bounds both the socket write and the total read window.
        /// </summary>
        private const int DEFAULT_TIMEOUT_MS = 90000;
        /// <summary>
        /// Decrypts the stored user, password and key in GetConfigAsync before they are placed in
        /// request payloads.
        /// </summary>
        private readonly IDataEncryptionService _encryptionService;

        private string _pos = "";

        public EvoPaymentsProvider(ILogger<EvoPaymentsProvider> logger, IDbPaymentsOperations db, IDataEncryptionService encryptionService)
        {
            _logger = logger;
            _db = db;
            _encryptionService = encryptionService;
        }

        /// <summary>
        /// Performs a sale and waits for the device reply. It first records a pending transaction
        /// and attempt, then sends the sale form, logs the reply and writes the final status. The
        /// transaction and attempt rows are optional: if seeding fails or an id comes back empty,
        /// the device call and the device log still happen, with paymentId left as Guid.Empty.
        /// </summary>
        public async Task<EvoPaymentTransactionResponse> SaleAsync(decimal amount, decimal tip, string pos, string cashier, string account, int ctaPtr = 0, string ref1 = "", string ref2 = "")
        {
            _pos = pos;
            // Sale date comes from the stored PDV setting, or today's local date when none is set.
            var saleDate = await ResolveSaleDateAsync();

            // Ensure Provider/Terminal exist
            int providerId = 0;
            Guid terminalId = Guid.Empty;

            // Seeding failures are logged and swallowed. providerId stays 0 and terminalId stays
            // empty, so the guarded creates below are skipped.
            try
            {
                providerId = await _db.GetOrSeedProviderAsync("EVO", "Evo Payments");
                terminalId = await _db.GetOrSeedTerminalAsync(pos, "DEFAULT");
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error seeding provider/terminal");
            }

            var internalTxn = new PaymentTransaction
            {
                ProviderId = providerId,
                TerminalId = terminalId,
                Operation = 1, // Sale
                Status = 0, // Pending
                Amount = amount,
                TipAmount = tip,
                Currency = "MXN",
                AccountNo = account,
                CashierUserId = cashier,
                OrderId = account,
                Reference1 = ref1,
                Reference2 = ref2,
                ProviderTxnId = null,
                CreatedAtUtc = DateTime.UtcNow,
                SaleDate = saleDate
            };

            Guid paymentId = Guid.Empty;
            // Both ids must be valid. Without a transaction row the attempt row below is skipped
            // as well.
            if (providerId > 0 && terminalId != Guid.Empty)
            {
                paymentId = await _db.CreatePaymentTransactionAsync(internalTxn);
            }

            Guid attemptId = Guid.Empty;
            if (paymentId != Guid.Empty)
            {
                var attempt = new PaymentAttempt
                {
                    PaymentId = paymentId,
                    AttemptNo = 1,
                    Status = 0, // Pending
                    StartedAtUtc = DateTime.UtcNow
                };
                attemptId = await _db.CreatePaymentAttemptAsync(attempt);
            }

            var sw = Stopwatch.StartNew();

            // Send sale
            var response = await ProcessTransactionAsync("T060S000", amount, tip, 0, ref1, ref2, pos);
            sw.Stop();

            // Secure sensitive data BEFORE logging to DB
            response.SecureSensitiveData();

            // The device log is written even when no transaction row exists. This path does not
            // assign IdempotencyKey on internalTxn.
            await _db.LogEvoTransactionAsync(response, pos, cashier, 0, 0, account, paymentId, false, internalTxn.IdempotencyKey, 0, saleDate);

            if (paymentId != Guid.Empty)
            {
                // Example: a reply with code 51 and host message 'Fondos Insuficientes ' is stored
                // as Declined with reason '[51] Fondos Insuficientes '. Approved replies keep the
                // bare host message.
                int status = response.trn_internal_respcode == -1 ? (int)PaymentStatus.Approved : (response.trn_internal_respcode == 6 ? (int)PaymentStatus.Canceled : (int)PaymentStatus.Declined);
                string statusReason = response.trn_msg_host;
                if (response.trn_internal_respcode != -1)
                {
                    statusReason = $"[{response.trn_internal_respcode}] {response.trn_msg_host}";
                }

                await _db.UpdatePaymentResultAsync(paymentId, status, statusReason, DateTime.UtcNow, response.trn_id.ToString(), response.trn_auth_code);
            }

            if (attemptId != Guid.Empty)
            {
                int attemptStatus = response.trn_internal_respcode == -1 ? (int)PaymentStatus.Approved : (response.trn_internal_respcode == 6 ? (int)PaymentStatus.Canceled : (int)PaymentStatus.Declined);
                // The attempt uses the same code-to-status mapping but keeps the full raw reply
                // string instead of the host message.
                await _db.UpdatePaymentAttemptResultAsync(attemptId, attemptStatus, DateTime.UtcNow, response.trn_string_respuesta);
            }

            // Ensure secure after all processing
            response.SecureSensitiveData();

            return response;
        }

        /// <summary>
        /// First half of the two-step sale. It returns quickly with a payment id and poll URL,
        /// leaving the device work to ProcessSaleAsync. A repeated idempotency key returns the
        /// existing payment. A refused creation returns Busy when another payment is active on the
        /// terminal, otherwise Error.
        /// </summary>
        public async Task<EvoPaymentAsyncResponse> InitiateSaleAsync(decimal amount, decimal tip, string pos, string cashier, string account, string idempotencyKey, string ref1 = "", string ref2 = "", bool isMock = false, string? mockCommand = null, DateTime? saleDate = null)
        {
            _pos = pos;
            var now = DateTime.UtcNow;
            // A caller-supplied saleDate wins; otherwise the stored PDV date or today's local date
            // is used.
            saleDate ??= await ResolveSaleDateAsync();

            // 1. Ensure Provider & Terminal
            int providerId = await _db.GetOrSeedProviderAsync("EVO", "Evo Payments");
            // Seeding here is not inside a try block as it is in SaleAsync, so a database failure
            // in either call propagates to the caller.
            Guid terminalId = await _db.GetOrSeedTerminalAsync(pos, "DEFAULT");

            // 2. Check Fingerprint (Idempotency & Conflict)
            // Operation 1 = Sale. Hash includes amount, tip, ref1, account
            var fingerprintStr = $"{terminalId}|{1}|{amount}|{tip}|{account}|{ref1}|{pos}|{isMock}";
            // Example: terminal T, amount 100, tip 10, account A, empty ref1, pos P and no mock
            // give 'T|1|100|10|A||P|False', hashed to 64 lowercase hex characters. ref2 and
            // cashier are not part of the fingerprint.
            var requestHash = ComputeSha256(fingerprintStr);

            // 3. Try Insert
            var txn = new PaymentTransaction
            {
                ProviderId = providerId,
                TerminalId = terminalId,
                Operation = 1, // Sale
                Status = 0, // Pending
                StatusReason = "Initiated",
                Amount = amount,
                TipAmount = tip,
                Currency = "MXN",
                AccountNo = account,
                CashierUserId = cashier,
                OrderId = account,
                Reference1 = ref1,
                Reference2 = ref2,
                IdempotencyKey = idempotencyKey,
                RequestHash = requestHash,
                ExpiresAtUtc = now.AddSeconds(120),
                CreatedAtUtc = now,
                IsMock = isMock,
                MockCommand = mockCommand,
                SaleDate = saleDate
            };

            // 3a. Check existing FIRST (Completed or Pending)
            var existing = await _db.GetPaymentByIdempotencyKeyAsync(idempotencyKey, terminalId, 1);
            // A match on key, terminal and sale operation is returned instead of a duplicate.
            // AlreadyCompleted is true for any non-zero status, and statuses other than 0 and
            // Approved are reported as 'Completed'. A missing expiry is shown as 120 seconds from
            // now.
            if (existing != null)
            {
                return new EvoPaymentAsyncResponse
                {
                    PaymentId = existing.PaymentId,
                    Status = existing.Status == 0 ? "Pending" : (existing.Status == (int)PaymentStatus.Approved ? "Approved" : "Completed"),
                    PollUrl = $"/api/v1/payments/{existing.PaymentId}",
                    ExpiresAt = existing.ExpiresAtUtc ?? now.AddSeconds(120),
                    AlreadyCompleted = existing.Status != 0
                };
            }

            // Composite Key for App Lock: "EvoTerminal_{TerminalGuid}" to prevent cross-terminal block
            string evoLockKey = $"EvoTerminal_{terminalId}";

            // TryCreatePaymentTransactionAsync receives the per-terminal lock key and signals any
            // refusal with Guid.Empty. The transaction carries a 120-second expiry from now.
            var paymentId = await _db.TryCreatePaymentTransactionAsync(txn, evoLockKey);

            if (paymentId == Guid.Empty)
            {
                // Conflict or Active Transaction
                // Fetch Active to report why it failed
                var active = await _db.GetActivePaymentByTerminalAsync(terminalId);
                // Looking up the active payment distinguishes Busy from a generic failure. Neither
                // response sets PaymentId.
                if (active != null)
                {
                    // BUSY
                    return new EvoPaymentAsyncResponse
                    {
                        IsSuccess = false,
                        Status = "Busy",
                        ErrorMessage = $"Terminal {pos} is busy with Payment {active.PaymentId}"
                    };
                }
                return new EvoPaymentAsyncResponse
                {
                    IsSuccess = false,
                    Status = "Error",
                    ErrorMessage = "Failed to initiate payment. System busy."
                };
            }

            // 3c. Create Attempt 1
            var attempt = new PaymentAttempt
            {
                PaymentId = paymentId,
                AttemptNo = 1,
                Status = 0, // Pending
                StartedAtUtc = now
            };
            // The attempt id is not kept. Later status writes in ProcessSaleAsync go only to the
            // transaction row.
            await _db.CreatePaymentAttemptAsync(attempt);

            return new EvoPaymentAsyncResponse
            {
                PaymentId = paymentId,
                Status = "Pending",
                PollUrl = $"/api/v1/payments/{paymentId}",
                ExpiresAt = txn.ExpiresAtUtc!.Value,
                AlreadyCompleted = false
            };
        }

        /// <summary>
        /// Second half of the two-step sale, run for a payment id returned by InitiateSaleAsync. It
        /// continues only for an existing transaction still in Pending, marks it Processing, then
        /// sends or simulates the sale. It logs the reply and writes the final status, and any
        /// exception sets status Error.
        /// </summary>
        public async Task ProcessSaleAsync(Guid paymentId, string ctaPtrContext = "")
        {
            var txn = await _db.GetPaymentTransactionAsync(paymentId);
            if (txn == null) return;

            // Any status other than Pending returns early, so a repeated call for a payment
            // already marked Processing below does nothing. Processing is written before the
            // device work, so pollers see it during the device wait or the mock delay.
            if (txn.Status != (int)PaymentStatus.Pending) return;

            // Update Status to Processing
            await _db.UpdatePaymentResultAsync(paymentId, (int)PaymentStatus.Processing, "Processing", null, null, null, null);

            // The terminal's stored code takes the place of SaleAsync's pos string. It selects the
            // configuration, the pos written to the device log and the enrichment lookup.
            string ctaPtr = await GetPosCodeFromTerminalId(txn.TerminalId);
            string ref1 = txn.Reference1 ?? "";
            string ref2 = txn.Reference2 ?? "";

            try
            {
                EvoPaymentTransactionResponse response;

                if (txn.IsMock)
                {
                    // Mock delay is drawn from 15000 to 29999 ms, because the upper bound of
                    // Random.Next is exclusive.
                    var latency = new Random().Next(15000, 30000);
                    var effectiveCommand = txn.MockCommand;
                    bool isRandom = false;

                    // With no stored command, one is drawn at random. Rolls 0-79 succeed, and one
                    // in ten of those uses the fixed-card command. Rolls 80-99 pick a failure
                    // type.
                    if (string.IsNullOrEmpty(effectiveCommand))
                    {
                        isRandom = true;
                        var rnd = new Random();
                        var cmdRoll = rnd.Next(0, 100);
                        if (cmdRoll < 80) // 80% Success
                        {
                             // Chance for special cards
                            effectiveCommand = rnd.Next(0, 10) == 0 ? "INVEX" : "SUCCESS";
                        }
                        else
                        {
                            // Failure types
                            var failRoll = rnd.Next(0, 5);
                            // failRoll covers 0-4, so 0 falls through to the generic 'FAIL'. Each
                            // of the five outcomes is equally likely.
                            effectiveCommand = failRoll switch
                            {
                                1 => "FAIL_FUNDS",
                                2 => "FAIL_EXPIRED",
                                3 => "FAIL_REJECT",
                                4 => "USER_CANCEL",
                                _ => "FAIL"
                            };
                        }
                    }

                    _logger.LogInformation("Processing mock payment for {PaymentId} with command {MockCommand}{RandomInfo}. Simulating human/bank interaction delay of {Latency}ms", paymentId, effectiveCommand, isRandom ? " (selected randomly)" : "", latency);
                    await Task.Delay(latency);
                    // The command is never null at this point, which is why ! is used. The mock
                    // reply then goes through the same securing, logging and status mapping as a
                    // real one.
                    response = await GenerateMockResponseAsync(txn.Amount, txn.TipAmount, ctaPtr, effectiveCommand!);
                }
                else
                {
                    // Null references were turned into empty strings above, so
                    // ProcessTransactionAsync sees empty rather than null when it decides whether
                    // to send trn_referencia_1.
                    response = await ProcessTransactionAsync("T060S000", txn.Amount, txn.TipAmount, txn.CashbackAmount, ref1, ref2, ctaPtr);
                }

                // Secure Data
                response.SecureSensitiveData();

                // The reply is logged with attempt number 1 and the mock flag; a missing cashier
                // is logged as '0000'.
                await _db.LogEvoTransactionAsync(response, ctaPtr, txn.CashierUserId ?? "0000", 0, 0, txn.AccountNo, paymentId, txn.IsMock, txn.IdempotencyKey, 1, txn.SaleDate);

                // Update Core Transaction
                int status = response.trn_internal_respcode == -1 ? (int)PaymentStatus.Approved : (response.trn_internal_respcode == 6 ? (int)PaymentStatus.Canceled : (int)PaymentStatus.Declined);
                string statusReason = response.trn_msg_host;
                if (response.trn_internal_respcode != -1)
                {
                    statusReason = $"[{response.trn_internal_respcode}] {response.trn_msg_host}";
                }

                // Uses the same -1/6/other mapping and '[code] message' reason as SaleAsync, and
                // stores the completion time, trn_id and auth code.
                await _db.UpdatePaymentResultAsync(paymentId, status, statusReason, DateTime.UtcNow, response.trn_id.ToString(), response.trn_auth_code);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Error processing sale async");
                // The reason is 'System Error: ' followed by the exception message. A caught
                // exception therefore does not leave the payment in Processing.
                await _db.UpdatePaymentResultAsync(paymentId, (int)PaymentStatus.Error, "System Error: " + ex.Message, DateTime.UtcNow, null, null);
            }
        }

        /// <summary>
        /// Maps a terminal id to its stored code, which ProcessSaleAsync then uses as the POS key.
        /// </summary>
        private async Task<string> GetPosCodeFromTerminalId(Guid terminalId)
        {
            return await _db.GetTerminalCodeAsync(terminalId);
        }

        /// <summary>
        /// Returns current PDV sale date, falling back to Today if no config exists.
        /// </summary>
        private async Task<DateTime> ResolveSaleDateAsync()
        {
            var configured = await _db.GetPdvSaleDateAsync();
            return configured ?? DateTime.Today;
        }

        /// <summary>
        /// Voids a prior transaction by tracking number and records it as an operation-2
        /// transaction with amount 0. Without a stored configuration it returns code 999 before
        /// touching the database. Once a configuration exists, database bookkeeping failures are
        /// logged and the void is still sent.
        /// </summary>
        public async Task<EvoPaymentTransactionResponse> CancellationAsync(long trackingNumber, string pos, string cashier)
        {
            _pos = pos;
            var config = await GetConfigAsync(pos);
            if (config == null) return ErrorResponse("Config not found for POS");

            // --- DB Logging Start ---
            int providerId = 0;
            Guid terminalId = Guid.Empty;
            Guid paymentId = Guid.Empty;
            Guid attemptId = Guid.Empty;

            try
            {
                providerId = await _db.GetOrSeedProviderAsync("EVO", "Evo Payments");
                terminalId = await _db.GetOrSeedTerminalAsync(pos, "DEFAULT");

                var txn = new PaymentTransaction
                {
                    ProviderId = providerId,
                    TerminalId = terminalId,
                    Operation = 2, // Cancel
                    Status = 0, // Pending
                    Amount = 0,
                    Currency = "MXN",
                    CashierUserId = cashier,
                    NoSeguimiento = trackingNumber.ToString(),
                    CreatedAtUtc = DateTime.UtcNow
                };

                if (providerId > 0 && terminalId != Guid.Empty)
                {
                     paymentId = await _db.CreatePaymentTransactionAsync(txn);

                     if (paymentId != Guid.Empty)
                     {
                        var attempt = new PaymentAttempt
                        {
                            PaymentId = paymentId,
                            AttemptNo = 1,
                            Status = 0, // Pending
                            StartedAtUtc = DateTime.UtcNow
                        };
                        attemptId = await _db.CreatePaymentAttemptAsync(attempt);
                     }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating core txn for cancel");
            }
            // --- DB Logging End ---

            string payload = $"dcs_form=T120S000|trn_cur_id1=484|trn_orig_id={trackingNumber}|trn_usr_id={config.Usuario}|trn_password={config.Contraseña}";
            // The void form carries the original tracking number as trn_orig_id plus decrypted
            // credentials. Because it starts with T120, the reply is read by the interactive
            // reader.
            string raw = await SendSocketRequestv5Async(payload, config.SocketIP, config.SocketPort, config);
            var response = ParseResponse(raw);
            response.trn_trama = payload;
            response.documento = "T120S000";

            // Secure BEFORE logging
            response.SecureSensitiveData();

            // Logged with the tracking number and attempt number 1; no idempotency key or sale
            // date is passed for a void.
            await _db.LogEvoTransactionAsync(response, pos, cashier, trackingNumber, 0, "", paymentId, false, null, 1, null);

            if (paymentId != Guid.Empty)
            {
                // Same mapping as sales: -1 is stored as Approved and 6 as Canceled, and any other
                // code is Declined with a '[code] message' reason.
                int status = response.trn_internal_respcode == -1 ? (int)PaymentStatus.Approved : (response.trn_internal_respcode == 6 ? (int)PaymentStatus.Canceled : (int)PaymentStatus.Declined);
                string statusReason = response.trn_msg_host;
                if (response.trn_internal_respcode != -1)
                {
                    statusReason = $"[{response.trn_internal_respcode}] {response.trn_msg_host}";
                }

                await _db.UpdatePaymentResultAsync(paymentId, status, statusReason, DateTime.UtcNow, response.trn_id.ToString(), response.trn_auth_code);
            }

            if (attemptId != Guid.Empty)
            {
                int attemptStatus = response.trn_internal_respcode == -1 ? (int)PaymentStatus.Approved : (response.trn_internal_respcode == 6 ? (int)PaymentStatus.Canceled : (int)PaymentStatus.Declined);
                await _db.UpdatePaymentAttemptResultAsync(attemptId, attemptStatus, DateTime.UtcNow, response.trn_string_respuesta);
            }

            response.SecureSensitiveData();
            return response;
        }

        /// <summary>
        /// Asks the device to reprint a prior transaction and logs the reply, writing no
        /// transaction or attempt rows. The PRINT form starts with neither T0 nor T120, so the
        /// short idle-based standard reader handles the reply.
        /// </summary>
        public async Task<EvoPaymentTransactionResponse> ReprintAsync(long trackingNumber, string pos, string cashier)
        {
            _pos = pos;
            var config = await GetConfigAsync(pos);
            if (config == null) return ErrorResponse("Config not found");

            string payload = $"dcs_form=PRINT|trn_cur_id1=484|trn_orig_id={trackingNumber}|trn_usr_id={config.Usuario}|trn_password={config.Contraseña}";
            string raw = await SendSocketRequestv5Async(payload, config.SocketIP, config.SocketPort, config);
            var response = ParseResponse(raw);
            response.trn_trama = payload;
            response.documento = "PRINT";

            response.SecureSensitiveData();

            await _db.LogEvoTransactionAsync(response, pos, cashier, trackingNumber, 0, "");
            response.SecureSensitiveData();
            return response;
        }

        /// <summary>
        /// Returns the logged device reply for a payment with SecureSensitiveData applied; null
        /// when none is stored.
        /// </summary>
        public async Task<EvoPaymentTransactionResponse?> GetEvoTransactionAsync(Guid paymentId)
        {
            var response = await _db.GetEvoTransactionByPaymentIdAsync(paymentId);
            response?.SecureSensitiveData();
            return response;
        }

        /// <summary>
        /// Runs key initialization (INIKEY) through the tunnel. A missing configuration is seeded
        /// with only the POS and read back. The call stops with 'Config not found for POS' if the
        /// configuration is still missing or has no socket IP or port. With modifyPort the tunnel
        /// service is restarted before sending.
        /// </summary>
        public async Task<EvoPaymentsRespuestaPinpad> InitializePinpadStunnelAsync(string pos, string cashier, bool modifyPort = false)
        {
            _pos = pos;
            var resp = new EvoPaymentsRespuestaPinpad();
            var config = await GetConfigAsync(pos);

            // Seed config if missing
            if (config == null)
            {
                config = new EvoPaymentConfig
                {
                    POS = pos,
                };
                await _db.SaveEvoConfigAsync(pos, config);
                // Reading back returns the stored form of the seeded record and passes it through
                // the same decryption as any other read.
                config = await GetConfigAsync(pos);
            }

            if (config == null)
            {
                resp.response = "Config not found for POS";
                return resp;
            }

            // Section 6.1: Pre-INIKEY Configuration Check
            // "The function must verify the presence of 'SocketIP' and 'SocketPort' from database."
            if (!HasSocketConfig(config))
            {
                resp.response = "Config not found for POS";
                return resp;
            }

            // Step 0: Restart the tunnel service if requested
            if (modifyPort)
            {
                await RestartStunnelAsync(config);
            }

            string payload = "dcs_form=INIKEY|trn_usr_id=" + config.Usuario + "|trn_password=" + config.Contraseña;
            resp.trama = payload;

            string raw = await SendSocketRequestv5Async(payload, config.SocketIP, config.SocketPort, config);
            // The caller gets the raw reply text rather than the parsed object; the parsed copy
            // exists only for the device log.
            resp.response = raw;

            // Log
            var parsedTxn = ParseResponse(raw);
            parsedTxn.documento = "INIKEY";
            parsedTxn.trn_trama = payload;
            parsedTxn.SecureSensitiveData();
            await _db.LogEvoTransactionAsync(parsedTxn, pos, cashier, 0, 0, "");

            resp.SecureSensitiveData();
            return resp;
        }

        /// <summary>
        /// Reads the tunnel's current settings with SHOWCONF. The stored configuration supplies
        /// only the socket endpoint; every other returned field comes from the tunnel's reply. A
        /// missing endpoint returns a placeholder carrying the POS and an error message, with no
        /// socket call.
        /// </summary>
        public async Task<EvoPaymentConfig> LeerConfiguracionStunnelAsync(string pos)
        {
            _pos = pos;
            string payload = "dcs_form=SHOWCONF";
            var config = await GetConfigAsync(pos);

            if (config == null || !HasSocketConfig(config))
            {
                return new EvoPaymentConfig
                {
                    POS = pos,
                    Response = "Config not found for POS",
                    Trama = payload
                };
            }

            string raw = await SendSocketRequestv5Async(payload, config.SocketIP, config.SocketPort, config);

            // Fields absent from the reply keep their defaults in the returned object.
            var conf = ParseConfigResponse(raw);
            conf.POS = pos;
            conf.Response = raw;
            conf.Trama = payload;
            return conf;
        }

        /// <summary>
        /// Sends new settings to the tunnel with UPDATECONF and returns what the tunnel reports
        /// back. The endpoint and all values come from the passed config rather than the database,
        /// and nothing is stored locally. The key is sent as given, without the decryption
        /// GetConfigAsync applies.
        /// </summary>
        public async Task<EvoPaymentConfig> GrabarConfiguracionStunnelAsync(string pos, EvoPaymentConfig config)
        {
            _pos = pos;

            // TerminalCOM holds only the port number. '3' becomes 'COM3' here, and
            // ParseConfigResponse strips 'COM' again when reading.
            string comPort = "COM" + config.TerminalCOM;

            string payload = $"dcs_form=UPDATECONF|" +
                             $"HOST={config.IP}|" +
                             $"PORT={config.Puerto}|" +
                             $"TIMEOUT={config.Timeout}|" +
                             $"llave={config.Llave}|" +
                             $"mer_id={config.NegocioPesos}|" +
                             $"ter_id={config.TerminalPesos}|" +
                             $"merUSD_id={config.NegocioDolares}|" +
                             $"terUSD_id={config.TerminalDolares}|" +
                             $"puertoCom={comPort}|" +
                             $"socketIp={config.SocketIP}|" +
                             $"socketPort={config.SocketPort}|" +
                             $"http_address={config.HTTP_Address}|" +
                             $"http_port={config.HTTP_Port}|" +
                             $"cashback={config.Cashback}";

            // An empty or non-numeric SocketPort falls back to port 11000 inside
            // SendSocketRequestv5Async.
            string raw = await SendSocketRequestv5Async(payload, config.SocketIP, config.SocketPort, config);

            var resp = ParseConfigResponse(raw);
            resp.POS = pos;
            resp.Response = raw;
            resp.Trama = payload;
            return resp;
        }

        /// <summary>
        /// Loads a POS configuration and decrypts the user, password and key in place, so callers
        /// that build credential payloads from it get plain values. Returns null when nothing is
        /// stored.
        /// </summary>
        private async Task<EvoPaymentConfig?> GetConfigAsync(string pos)
        {
            var config = await _db.GetEvoConfigAsync(pos);
            if (config != null)
            {
                // Decrypt sensitive fields
                config.Usuario = _encryptionService.Decrypt(config.Usuario);
                config.Contraseña = _encryptionService.Decrypt(config.Contraseña);
                config.Llave = _encryptionService.Decrypt(config.Llave);
            }
            return config;
        }

        private static bool HasSocketConfig(EvoPaymentConfig config)
        {
            // Section 6.1: Socket Configuration Validation
            // Checks for missing, empty, or whitespace-only SocketIP or SocketPort.
            // We do NOT validate port formatting (int.TryParse).
            return !string.IsNullOrWhiteSpace(config.SocketIP) && !string.IsNullOrWhiteSpace(config.SocketPort);
        }

        private string BuildConfigPayload(EvoPaymentConfig cfg, string dcsForm)
        {
            var sb = new StringBuilder();
            sb.Append($"dcs_form={dcsForm}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds and sends a sale-style form from the POS configuration. It returns the parsed
        /// reply with the request form and document attached, enriched from the database. Amount
        /// and tip use invariant formatting, so 100.5 is sent as '100.5' whatever the machine's
        /// culture.
        /// </summary>
        private async Task<EvoPaymentTransactionResponse> ProcessTransactionAsync(string dcsForm, decimal amount, decimal tip, decimal cashback, string ref1, string ref2, string pos)
        {
            var cfg = await GetConfigAsync(pos);
            // A missing configuration returns code 999 with no socket call and no enrichment.
            if (cfg == null) return ErrorResponse("Config not found");

            string payload;

            // Check if reference values are empty
            var refValues = (ref1 + "," + ref2).Trim(',');

            // Joining with a comma and trimming commas gives an empty string only when both
            // references are empty. For example, '' and '' give ',', which trims to ''.
            if (string.IsNullOrEmpty(refValues))
            {
                // If both references are empty, suppress trn_referencia_1 parameter
                var sb = new StringBuilder();
                sb.Append($"dcs_form={dcsForm}");
                sb.Append("|trn_cur_id1=484");
                sb.Append("|trn_amount=").Append(amount.ToString(CultureInfo.InvariantCulture));
                sb.Append("|trn_tip_amount=").Append(tip.ToString(CultureInfo.InvariantCulture));
                sb.Append($"|trn_usr_id={cfg.Usuario}");
                sb.Append($"|trn_password={cfg.Contraseña}");
                payload = sb.ToString();
            }
            else
            {
                // If references are not empty, add them by position
                // Evo requires minimum 10 positions separated by commas, with empty strings for unused positions
                var referenceArray = new List<string>();

                // Add ref1 and ref2 in their positions
                if (!string.IsNullOrEmpty(ref1)) referenceArray.Add(ref1);
                // Only non-empty references are added, in order, so a lone ref2 takes the first
                // position.
                if (!string.IsNullOrEmpty(ref2)) referenceArray.Add(ref2);

                // Pad with empty strings to minimum 10 positions
                while (referenceArray.Count < 10)
                {
                    referenceArray.Add("");
                }

                // Example: ref1 'A' and ref2 'B' give 'A, B' followed by eight more ', '
                // separators for the empty slots, ten entries in all.
                var finalReferences = string.Join(", ", referenceArray);

                var sb = new StringBuilder();
                sb.Append($"dcs_form={dcsForm}");
                sb.Append("|trn_cur_id1=484");
                sb.Append("|trn_amount=").Append(amount.ToString(CultureInfo.InvariantCulture));
                sb.Append("|trn_tip_amount=").Append(tip.ToString(CultureInfo.InvariantCulture));
                sb.Append($"|trn_referencia_1={finalReferences}");
                sb.Append($"|trn_usr_id={cfg.Usuario}");
                sb.Append($"|trn_password={cfg.Contraseña}");
                payload = sb.ToString();
            }

            string raw = await SendSocketRequestv5Async(payload, cfg.SocketIP, cfg.SocketPort, cfg);

            var r = ParseResponse(raw);
            r.trn_trama = payload;
            r.documento = dcsForm;

            // Enrichment runs on every parsed reply, including synthetic error replies such as a
            // connection timeout.
            await _db.EnrichEvoResponseAsync(r, pos);

            return r;
        }

        /// <summary>
        /// Code 999 marks failures found before any device call, such as a missing configuration.
        /// </summary>
        private EvoPaymentTransactionResponse ErrorResponse(string msg) => new EvoPaymentTransactionResponse { trn_internal_respcode = 999, trn_msg_host = msg };

        /// <summary>
        /// Parses '|Respuesta=k=v&amp;k=v|dcs_form=FORM|' and keeps the raw text in
        /// trn_string_respuesta. Example:
        /// '|Respuesta=trn_internal_respcode=-1&amp;trn_msg_host=Aprobada |dcs_form=T060S000|'
        /// gives code -1, message 'Aprobada ', document 'T060S000' and description 'Venta'. Without
        /// a dcs_form tag the code stays 405. An exception during parsing sets 404 and the message.
        /// </summary>
        private EvoPaymentTransactionResponse ParseResponse(string raw)
        {
            var r = new EvoPaymentTransactionResponse { trn_internal_respcode = 405, trn_string_respuesta = raw };
            try
            {
                // Only the dcs_form piece is taken from the pipe split; the Respuesta pairs are
                // reached below by text replacement.
                var tags = raw.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                var tagDict = new Dictionary<string, string>();
                foreach(var tag in tags)
                {
                    if(tag.StartsWith("dcs_form"))
                    {
                        var tagParts = tag.Split(new[] { '=' }, 2);
                        if(tagParts.Length == 2) tagDict[tagParts[0].ToLower()] = tagParts[1];
                    }
                }

                string dcsForm = "";
                if(tagDict.TryGetValue("dcs_form", out var df))
                {
                    dcsForm = df;
                    r.documento = dcsForm;
                    if(dcsForm == "T060S000") r.documentoDesc = "Venta";
                }
                else
                {
                    return r;
                }

                // Find the Response part
                raw = raw.Replace("|Respuesta=", "");
                // Removing the opening marker and the exact trailing dcs_form segment leaves only
                // '&'-separated pairs. The socket routine's synthetic error frames have the same
                // shape, so they parse the same way.
                raw = raw.Replace("|dcs_form=" + dcsForm + "|", "");

                var parts = raw.Split('&');
                var respDict = new Dictionary<string, string>();
                foreach(var p in parts)
                {
                    var kv = p.Split(new[] { '=' }, 2);
                    // Pairs split at the first '=' only, so values may contain '='. Later
                    // duplicates overwrite earlier ones. Keys are lowercased, which is why
                    // trn_fechaTrans and trn_AID are looked up as 'trn_fechatrans' and 'trn_aid'.
                    if(kv.Length == 2) respDict[kv[0].ToLower()] = kv[1];
                }

                // Numeric fields are set only when they parse. Otherwise the default stays, such
                // as code 405 when trn_internal_respcode is missing or non-numeric.
                if(respDict.TryGetValue("trn_internal_respcode", out var code) && int.TryParse(code, out var c)) r.trn_internal_respcode = c;
                if(respDict.TryGetValue("trn_msg_host", out var m)) r.trn_msg_host = m;
                if(respDict.TryGetValue("trn_reauths", out var re)) r.trn_reauths = re;
                if(respDict.TryGetValue("trn_id", out var tid) && long.TryParse(tid, out var l)) r.trn_id = l;
                if(respDict.TryGetValue("trn_internal_mer_id", out var imid)) r.trn_internal_mer_id = imid;
                if(respDict.TryGetValue("trn_internal_ter_id", out var itid)) r.trn_internal_ter_id = itid;
                if(respDict.TryGetValue("trn_key", out var k)) r.trn_key = k;
                if(respDict.TryGetValue("trn_external_mer_id", out var emid)) r.trn_external_mer_id = emid;
                if(respDict.TryGetValue("trn_external_ter_id", out var etid)) r.trn_external_ter_id = etid;
                if(respDict.TryGetValue("trn_pro_id", out var pid)) r.trn_pro_id = pid;
                // Amounts parse with invariant culture and NumberStyles.Any, so '150.00' reads as
                // 150 on any machine.
                if (respDict.TryGetValue("trn_amount", out var ramt) && decimal.TryParse(ramt, NumberStyles.Any, CultureInfo.InvariantCulture, out var d)) r.trn_amount = d;
                if (respDict.TryGetValue("trn_tip_amount", out var rtip) && decimal.TryParse(rtip, NumberStyles.Any, CultureInfo.InvariantCulture, out var t)) r.trn_tip_amount = t;
                if (respDict.TryGetValue("trn_cashback_amount", out var rcb) && decimal.TryParse(rcb, NumberStyles.Any, CultureInfo.InvariantCulture, out var cb)) r.trn_cashback_amount = cb;
                if(respDict.TryGetValue("trn_auth_code", out var auth)) r.trn_auth_code = auth;
                if(respDict.TryGetValue("trn_aco_id", out var acid)) r.trn_aco_id = acid;
                if(respDict.TryGetValue("trn_pro_name", out var pname)) r.trn_pro_name = pname;
                if(respDict.TryGetValue("trn_qty_pay", out var qpay) && int.TryParse(qpay, out var q)) r.trn_qty_pay = q;
                if(respDict.TryGetValue("trn_bat_number_external", out var batnum)) r.trn_bat_number_external = batnum;
                if(respDict.TryGetValue("trn_cardholder_name", out var chname)) r.trn_cardholder_name = chname;
                if(respDict.TryGetValue("trn_host_date", out var hdate)) r.trn_host_date = hdate;
                if(respDict.TryGetValue("trn_host_hour", out var hhour)) r.trn_host_hour = hhour;
                if(respDict.TryGetValue("trn_type_id", out var ttid) && long.TryParse(ttid, out var tidd)) r.trn_type_id = tidd;
                if(respDict.TryGetValue("trn_subtype_id", out var tsid) && long.TryParse(tsid, out var tsidd)) r.trn_subtype_id = tsidd;
                if(respDict.TryGetValue("trn_fechatrans", out var fecha)) r.trn_fechaTrans = fecha;
                if(respDict.TryGetValue("trn_input_mode", out var im) && int.TryParse(im, out var imode)) r.trn_input_mode = imode;
                if(respDict.TryGetValue("mer_legend1", out var leg1)) r.mer_legend1 = leg1;
                if(respDict.TryGetValue("mer_legend2", out var leg2)) r.mer_legend2 = leg2;
                if(respDict.TryGetValue("mer_legend3", out var leg3)) r.mer_legend3 = leg3;
                if(respDict.TryGetValue("trn_pre_type", out var pretype) && int.TryParse(pretype, out var pt)) r.trn_pre_type = pt;
                if(respDict.TryGetValue("trn_cur_id1", out var curid1) && int.TryParse(curid1, out var ci1)) r.trn_cur_id1 = ci1;
                if(respDict.TryGetValue("trn_referencia_1", out var ref1)) r.trn_referencia_1 = ref1;
                if(respDict.TryGetValue("trn_referencia_2", out var ref2)) r.trn_referencia_2 = ref2;
                if(respDict.TryGetValue("trn_referencia_3", out var ref3)) r.trn_referencia_3 = ref3;
                if(respDict.TryGetValue("trn_cur_id", out var curid)) r.trn_cur_id = curid;
                if(respDict.TryGetValue("trn_fe", out var fe) && int.TryParse(fe, out var fev)) r.trn_fe = fev;
                if(respDict.TryGetValue("trn_aid", out var aid)) r.trn_AID = aid;
                if(respDict.TryGetValue("trn_assembly", out var asm)) r.trn_assembly = asm;
                if(respDict.TryGetValue("trn_fii", out var fii)) r.trn_fii = fii;
                if(respDict.TryGetValue("trn_token_b5", out var b5)) r.trn_token_B5 = b5;
                if(respDict.TryGetValue("trn_token_b6", out var b6)) r.trn_token_B6 = b6;
                if(respDict.TryGetValue("trn_token_er", out var er)) r.trn_token_ER = er;
                if(respDict.TryGetValue("trn_token_et", out var et)) r.trn_token_ET = et;
                if(respDict.TryGetValue("trn_label", out var lbl)) r.trn_label = lbl;
                if(respDict.TryGetValue("trn_aprnam", out var aprnam)) r.trn_aprnam = aprnam;
                if(respDict.TryGetValue("trn_emv_cryptogram", out var emvcrypto)) r.trn_emv_cryptogram = emvcrypto;
            }
            catch (Exception ex)
            {
                r.trn_internal_respcode = 404;
                r.trn_msg_host = "Error - " + ex.Message;
            }
            return r;
        }

        /// <summary>
        /// Parses a SHOWCONF or UPDATECONF reply into a configuration: it strips the frame markers,
        /// then splits '&amp;'-separated pairs with lowercased keys. A parse error is logged and
        /// whatever fields were set so far are returned.
        /// </summary>
        private EvoPaymentConfig ParseConfigResponse(string raw)
        {
            var c = new EvoPaymentConfig();
            try
            {
                raw = raw.Replace("|Respuesta=", "");
                raw = raw.Replace("|dcs_form=UPDATECONF|", "");
                raw = raw.Replace("|dcs_form=SHOWCONF|", "");
                var parts = raw.Split('&');
                var dict = new Dictionary<string, string>();
                foreach(var p in parts)
                {
                    var kv = p.Split(new[] { '=' }, 2);
                    if(kv.Length == 2) dict[kv[0].ToLower()] = kv[1];
                }

                if(dict.TryGetValue("cashback", out var cb)) c.Cashback = cb;
                if(dict.TryGetValue("contraseña", out var co)) c.Contraseña = co;
                if(dict.TryGetValue("http_address", out var ha)) c.HTTP_Address = ha;
                if(dict.TryGetValue("http_port", out var hp)) c.HTTP_Port = hp;
                if(dict.TryGetValue("ip", out var ip)) c.IP = ip;
                if(dict.TryGetValue("ip_2", out var ip2)) c.IP_2 = ip2;
                if(dict.TryGetValue("llave", out var ll)) c.Llave = ll;
                // negocio1/terminal1 fill the peso fields and negocio2/terminal2 the dollar
                // fields, matching mer_id/ter_id and merUSD_id/terUSD_id in the UPDATECONF
                // payload.
                if(dict.TryGetValue("negocio2", out var n2)) c.NegocioDolares = n2;
                if(dict.TryGetValue("negocio1", out var n1)) c.NegocioPesos = n1;
                if(dict.TryGetValue("puerto", out var p1)) c.Puerto = p1;
                if(dict.TryGetValue("puerto_update", out var pup)) c.Puerto_Update = pup;
                if(dict.TryGetValue("puerto_2", out var p2)) c.Puerto_2 = p2;
                if(dict.TryGetValue("socketip", out var sip)) c.SocketIP = sip;
                if(dict.TryGetValue("socketport", out var sp)) c.SocketPort = sp;
                // 'COM3' is stored as '3', the reverse of the prefix added in
                // GrabarConfiguracionStunnelAsync.
                if (dict.TryGetValue("puertocom", out var pc)) c.TerminalCOM = pc.Replace("COM", "");
                if(dict.TryGetValue("terminal2", out var t2)) c.TerminalDolares = t2;
                if(dict.TryGetValue("terminal1", out var t1)) c.TerminalPesos = t1;
                if(dict.TryGetValue("timeout", out var to)) c.Timeout = to;
                if(dict.TryGetValue("usuario", out var us)) c.Usuario = us;
            }
            catch (Exception ex)
            {
                 _logger.LogError(ex, "Error parsing config response");
            }
            return c;
        }

        /// <summary>
        /// Restarts the Windows service named by STUNNEL_SERVICE through WindowsServiceManager,
        /// then pauses. InitializePinpadStunnelAsync calls it before sending INIKEY when modifyPort
        /// is set.
        /// </summary>
        public async Task RestartStunnelAsync(EvoPaymentConfig cfg)
        {
            using var sm = new WindowsServiceManager(STUNNEL_SERVICE);
            sm.RestartService(); // sync wrapper
            await Task.Delay(1000); // Wait for service to stabilize
        }

        /// <summary>
        /// Sends one request over a new TCP connection and returns the reply text. Connection and
        /// I/O failures are not thrown: they come back as synthetic frames that ParseResponse reads
        /// as code 504 (connect timeout) or 500 (any exception, carrying its message).
        /// </summary>
        private async Task<string> SendSocketRequestv5Async(string data, string ip, string portStr, EvoPaymentConfig cfg)
        {
            // A missing or non-numeric port falls back to 11000.
            if (!int.TryParse(portStr, out int port)) port = 11000;

            if(data.StartsWith("|")) data = data.Substring(1);

            // The four-digit prefix counts the whole packet: the data plus the four digits and the
            // '|'. Example: 40 characters of data give '0045|' and then the data, 45 characters in
            // all.
            int dataLength = data.Length + 5;
            string lengthPrefix = dataLength.ToString("0000");
            string packet = lengthPrefix + "|" + data;

            // Extract dcs_form from request
            string dcsForm = ExtractField(data, "dcs_form");
            // Forms starting with T0 or T120 get the long interactive reader; INIKEY, SHOWCONF,
            // UPDATECONF and PRINT get the standard reader.
            bool isInteractive = IsInteractiveOperation(dcsForm);

            string response = "";

            try
            {
                using (var client = new TcpClient())
                {
                    var connectTask = client.ConnectAsync(ip, port);
                    // Connecting is bounded at 5 seconds by racing a delay. On timeout the 504
                    // frame is returned and the using block disposes the client.
                    if (await Task.WhenAny(connectTask, Task.Delay(5000)) != connectTask)
                        return "|Respuesta=trn_internal_respcode=504&trn_msg_host=Timeout Connecting|dcs_form=" + dcsForm + "|";

                    await connectTask;

                    var stream = client.GetStream();
                    try
                    {
                        // Configure socket timeouts protecting against thread starvation
                        // ReadTimeout = 1500ms for interactive ops (SHORT, polled frequently)
                        // ReadTimeout = 1000ms for standard ops (INIKEY, SHOWCONF, UPDATECONF)
                        int tunnelTimeoutMs = cfg?.TunnelTimeout ?? DEFAULT_TIMEOUT_MS;
                        stream.ReadTimeout = isInteractive ? 1500 : 1000;
                        // tunnelTimeoutMs bounds the write and is also the total deadline passed
                        // to either reader; it is 90000 ms when the configuration has no
                        // TunnelTimeout.
                        stream.WriteTimeout = tunnelTimeoutMs;

                        // ISO-8859-1 maps each character to one byte, so the length prefix equals
                        // the byte count. Replies are decoded with the same encoding.
                        byte[] dataBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(packet);
                        await stream.WriteAsync(dataBytes, 0, dataBytes.Length);

                        // Use dual-mode reading based on operation type
                        if (isInteractive)
                        {
                            response = await ReadInteractiveResponseAsync(stream, tunnelTimeoutMs, dcsForm);
                        }
                        else
                        {
                            response = await ReadStandardResponseAsync(stream, tunnelTimeoutMs);
                        }
                    }
                    finally
                    {
                        // Clean up socket state
                        await stream.DisposeAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Socket Error");
                // The exception message goes into the frame as trn_msg_host, for example 'Response
                // exceeded 512KB' from the interactive reader's size cap.
                return "|Respuesta=trn_internal_respcode=500&trn_msg_host=" + ex.Message + "|dcs_form=" + dcsForm + "|";
            }

            return response;
        }

        // Helper: Determine if operation is interactive (T060, T120, T040, T0xx without specified range)
        private bool IsInteractiveOperation(string dcsForm)
        {
            if (string.IsNullOrEmpty(dcsForm)) return false;

            // After trimming and upper-casing, ' t060s000' also matches. Of the checks below, only
            // T120 falls outside the T0 prefix.
            dcsForm = dcsForm.Trim().ToUpperInvariant();

            // Known interactive ops: T060 (sale), T120 (void), T040 (refund), etc.
            // Treat any T0xx pattern as interactive
            if (dcsForm.StartsWith("T060")) return true;  // Sale/Purchase
            if (dcsForm.StartsWith("T120")) return true;  // Void/Cancellation
            if (dcsForm.StartsWith("T040")) return true;  // Refund
            if (dcsForm.StartsWith("T0")) return true;    // Generic T0xx pattern

            return false;
        }

        // Helper: Extract field value from packet
        private string ExtractField(string payload, string key)
        {
            if (string.IsNullOrEmpty(payload)) return "";
            string searchStr = key + "=";
            // Finds the first 'key=' ignoring case and returns the text up to the next '|' or the
            // end, or empty when absent. Example: 'dcs_form=INIKEY|trn_usr_id=x' gives 'INIKEY'.
            int index = payload.IndexOf(searchStr, StringComparison.OrdinalIgnoreCase);
            if (index < 0) return "";

            index += searchStr.Length;
            int end = payload.IndexOf("|", index);
            if (end < 0) end = payload.Length;

            return payload.Substring(index, end - index);
        }

        // Read INTERACTIVE responses (T060, T120, T040, T0xx)
        // Strategy: poll-aware read with start-of-response confirmation.
        //   1. If no data has arrived AND we have not yet seen any terminal-response
        //      tokens, we keep waiting up to totalTimeoutMs regardless of idle. This
        //      is important because the pinpad can pause for several seconds between
        //      SHORT bytes while the customer holds the card, and we must not give up
        //      during that gap.
        //   2. Once the start-of-response tokens ("|Respuesta=" and "|dcs_form=") are
        //      both seen, exit as soon as an idleMs gap is observed (the response is
        //      a single-shot frame, no more bytes are coming).
        //   3. Belt-and-suspenders: even if something goes wrong, we cannot exceed
        //      totalTimeoutMs (the operation's tunnelTimeout).
        private async Task<string> ReadInteractiveResponseAsync(NetworkStream stream, int totalTimeoutMs, string requestedDcsForm)
        {
            using var ms = new MemoryStream();
            var buf = new byte[8192];
            var sw = Stopwatch.StartNew();

            const int idleMs = 350;          // Silence gap that confirms end of single-shot frame
            const int maxGraceMs = 1500;     // Grace window after tokens were first seen, to let trailing bytes settle
            const int capBytes = 512 * 1024; // Defense in depth against runaway amplifiers

            bool sawRespuesta = false;
            bool sawDcsForm = false;
            long tokensSeenAt = -1;
            // lastReadAt starts at zero, but the idle exit also needs both tokens, so silence
            // before any reply does not end the wait early.
            long lastReadAt = sw.ElapsedMilliseconds;

            // The loop exits in three ways: both tokens seen and 350 ms without bytes; both tokens
            // first seen 1500 ms ago even while bytes still arrive; or the total deadline.
            // Example: tokens at 20000 ms and last byte at 20100 ms end near 20450 ms. With bytes
            // every 100 ms it ends at 21500 ms.
            while (sw.ElapsedMilliseconds < totalTimeoutMs)
            {
                int bytesRead = 0;
                // Reading only when DataAvailable is true means each pass returns to the deadline
                // check instead of waiting on an empty socket.
                if (stream.DataAvailable)
                {
                    bytesRead = await stream.ReadAsync(buf, 0, buf.Length);
                }
                else if (bytesRead == 0)
                {
                    // Idle: decide whether to wait for more bytes or to break.
                    // If we have both start-of-response tokens AND idleMs of silence,
                    // the response is complete — break out early.
                    if (sawRespuesta && sawDcsForm && (sw.ElapsedMilliseconds - lastReadAt) >= idleMs)
                    {
                        break;
                    }
                    // Otherwise, keep waiting in 50ms ticks until the deadline.
                    await Task.Delay(50);
                    continue;
                }

                if (bytesRead > 0)
                {
                    // The cap is checked before writing. The IOException reaches
                    // SendSocketRequestv5Async, which turns it into a 500 frame.
                    if (ms.Length + bytesRead > capBytes)
                        throw new IOException("Response exceeded 512KB");

                    ms.Write(buf, 0, bytesRead);
                    lastReadAt = sw.ElapsedMilliseconds;

                    // Scan the accumulated response for the two-confirmation tokens.
                    string accumulated = Encoding.GetEncoding("ISO-8859-1")
                        .GetString(ms.GetBuffer(), 0, (int)ms.Length);

                    // The whole accumulated buffer is rescanned after every read, so tokens split
                    // across two reads are still found. GetBuffer avoids a copy, and ms.Length
                    // limits it to the bytes written.
                    if (!sawRespuesta && accumulated.Contains("|Respuesta=", StringComparison.OrdinalIgnoreCase))
                        sawRespuesta = true;
                    if (!sawDcsForm && accumulated.Contains("|dcs_form=", StringComparison.OrdinalIgnoreCase))
                        sawDcsForm = true;
                }

                // Exit immediately only after observing BOTH tokens. Defines an explicit grace
                // window so trailing bytes delivered in a separate packet are still captured.
                if (sawRespuesta && sawDcsForm)
                {
                    if (tokensSeenAt < 0) tokensSeenAt = sw.ElapsedMilliseconds;
                    if ((sw.ElapsedMilliseconds - tokensSeenAt) >= maxGraceMs)
                        break;
                }
            }

            // At the deadline, whatever arrived is returned, possibly nothing. An empty reply
            // parses to code 405.
            return CleanupResponse(Encoding.GetEncoding("ISO-8859-1").GetString(ms.ToArray()));
        }

        // Read STANDARD responses (INIKEY, SHOWCONF, UPDATECONF)
        // Strategy: short idle (200ms) once data has arrived
        private async Task<string> ReadStandardResponseAsync(NetworkStream stream, int totalTimeoutMs)
        {
            using var ms = new MemoryStream();
            var buf = new byte[8192];
            var sw = Stopwatch.StartNew();
            var idleMs = 200; // Shorter idle for deterministic responses
            // idleStart stays -1 until silence follows received data and resets on every read.
            // Before any data arrives the loop just polls until the total deadline.
            long idleStart = -1;

            while (sw.ElapsedMilliseconds < totalTimeoutMs)
            {
                int bytesRead = 0;
                if (stream.DataAvailable)
                {
                    bytesRead = await stream.ReadAsync(buf, 0, buf.Length);
                }
                else
                {
                    if (ms.Length > 0)
                    {
                        if (idleStart < 0) idleStart = sw.ElapsedMilliseconds;
                        await Task.Delay(50);
                        // Example: bytes arrive at 300 ms and then silence. idleStart is set near
                        // 300 ms, and the loop ends once 200 ms have passed, about 500-550 ms,
                        // because the check follows each 50 ms wait.
                        if (sw.ElapsedMilliseconds - idleStart >= idleMs) break;
                        continue;
                    }
                    await Task.Delay(50);
                    continue;
                }

                if (bytesRead > 0)
                {
                    ms.Write(buf, 0, bytesRead);
                    idleStart = -1;
                }
            }

            return CleanupResponse(Encoding.GetEncoding("ISO-8859-1").GetString(ms.ToArray()));
        }

        private string CleanupResponse(string s)
        {
            // Removes NUL characters left in the decoded text before parsing; null or empty input
            // is returned unchanged.
            if (string.IsNullOrEmpty(s)) return s;
            return s.Replace("\0", string.Empty);
        }

        private static string ComputeSha256(string rawData)
        {
            // Produces SHA-256 over the UTF-8 bytes as 64 lowercase hex characters, two per byte
            // via 'x2'. InitiateSaleAsync uses it for the request fingerprint.
            using var sha = SHA256.Create();
            byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(rawData));
            var builder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                builder.Append(bytes[i].ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Builds a simulated sale reply. The command, compared case-insensitively, fixes the code
        /// and host message. The card, identifiers, input mode and holder name are drawn at random.
        /// It fills both the response fields and a raw device-shaped frame in trn_string_respuesta,
        /// and enriches approved replies from the database.
        /// </summary>
        private async Task<EvoPaymentTransactionResponse> GenerateMockResponseAsync(decimal amount, decimal tip, string pos, string mockCommand = "")
        {
            var rnd = new Random();

            // 1. Basic Decision Logic
            bool isSuccess;
            int respCode;
            string msgHost;

            // Codes go through the same mapping as real replies: -1 becomes Approved, 6 becomes
            // Canceled, and the other codes here become Declined.
            if (mockCommand?.ToUpper() == "FAIL")
            {
                isSuccess = false;
                respCode = 1; // Generic Decline
                msgHost = "Declinada ";
            }
            else if (mockCommand?.ToUpper() == "FAIL_FUNDS")
            {
                isSuccess = false;
                respCode = 51;
                msgHost = "Fondos Insuficientes ";
            }
            else if (mockCommand?.ToUpper() == "FAIL_EXPIRED")
            {
                isSuccess = false;
                respCode = 54;
                msgHost = "Tarjeta Vencida ";
            }
            else if (mockCommand?.ToUpper() == "FAIL_REJECT")
            {
                isSuccess = false;
                respCode = 5;
                msgHost = "Declinada / Rechazada ";
            }
            else if (mockCommand?.ToUpper() == "USER_CANCEL")
            {
                isSuccess = false;
                respCode = 6;
                msgHost = "Cancelado por Usuario ";
            }
            else if (mockCommand?.ToUpper() == "SUCCESS")
            {
                isSuccess = true;
                respCode = -1;
                msgHost = "Aprobada ";
            }
            else if (mockCommand?.ToUpper() == "INVEX")
            {
                isSuccess = true;
                respCode = -1;
                msgHost = "Aprobada ";
            }
            else
            {
                // Any other command, including empty: values 0-79 out of 100 approve with -1, and
                // the rest decline with 1.
                isSuccess = rnd.Next(0, 100) < 80;
                respCode = isSuccess ? -1 : 1;
                msgHost = isSuccess ? "Aprobada " : "Declinada ";
            }

            // 2. Identifiers
            long tid = mockCommand?.ToUpper() == "INVEX" ? 121082619 : rnd.NextInt64(100000000, 999999999);
            // Random ids run from 100000000 to 999999998 and auth codes from 100000 to 999998,
            // since upper bounds are exclusive. The fixed-card command always gets the same id,
            // auth code, card and last four digits. Declines get no auth code.
            string authCode = isSuccess ? (mockCommand?.ToUpper() == "INVEX" ? "211839" : rnd.Next(100000, 999999).ToString()) : "";

            // 3. Card Selection (Card Data Pool)
            var cards = new[]
            {
                new { Id = "MASTERCARD", Name = "MASTERCARD ", Label = "Debit Mastercard", Aid = "A0000000041010", Bin = "537857", AprNam = "32300000", Fe = 1, Fii = "Debit Mastercard" },
                new { Id = "MASTERCARD", Name = "MASTERCARD ", Label = "Debit Mastercard", Aid = "A0000000041010", Bin = "510125", AprNam = "30300000", Fe = 1, Fii = "Debit Mastercard" },
                new { Id = "INVEX MASTERCARD", Name = "INVEX MASTERCARD", Label = "Debit Mastercard", Aid = "A0000000041010", Bin = "531374", AprNam = "", Fe = 0, Fii = "Debit Mastercard" },
                new { Id = "NU BN SERV MEXICO MASTERCARD", Name = "NU BN SERVICIOS MEXICO MASTERCARD", Label = "      Mastercard", Aid = "A0000000041010", Bin = "526777", AprNam = "30300000", Fe = 1, Fii = "         Credito" },
                new { Id = "TECNOLOGIAS RAPPI VISA", Name = "TECNOLOGIAS RAPPI VISA", Label = "    VISA CREDITO", Aid = "A0000000031010", Bin = "407561", AprNam = "20700000", Fe = 0, Fii = "    VISA CREDITO" },
                new { Id = "VISA", Name = "VISA ", Label = "Visa Debit", Aid = "A0000000031010", Bin = "455612", AprNam = "32300000", Fe = 1, Fii = "Visa Debit" },
                new { Id = "AMERICAN EXPRESS", Name = "AMEXBANK AMERICAN EXPRESS", Label = "AMERICAN EXPRESS", Aid = "A0000000250108", Bin = "376718", AprNam = "", Fe = 1, Fii = "                " },
                new { Id = "AMERICAN EXPRESS", Name = "AMEXBANK AMERICAN EXPRESS", Label = "AMERICAN EXPRESS", Aid = "A0000000250108", Bin = "376718", AprNam = "        ", Fe = 0, Fii = "AMERICAN EXPRESS" }
            };
            // The fixed-card command always takes the third pool entry; other commands pick any of
            // the eight equally.
            var selectedCard = mockCommand?.ToUpper() == "INVEX" ? cards[2] : cards[rnd.Next(cards.Length)];

            // 4. Content & PAN Masking
            string panLast4 = mockCommand?.ToUpper() == "INVEX" ? "2391" : rnd.Next(1000, 9999).ToString("D4");
            // Approved replies get a masked account: the entry's six-digit Bin, six asterisks and
            // four digits, 16 characters in all. Declines get an empty account.
            string accountNumber = isSuccess ? $"{selectedCard.Bin}******{panLast4}" : "";
            // The echoed request hides credentials as '***' and shows amounts with two decimals,
            // so 100.5 appears as '100.50'.
            string trama = $"dcs_form=T060S000|trn_cur_id1=484|trn_amount={amount:F2}|trn_tip_amount={tip:F2}|trn_usr_id=***|trn_password=***";

            // Highly specific holder names aligned with legacy prod templates
            string[] holderPool = new[]
            {
                "VALUED CUSTOMER            ",
                "G/TARJETA DE PRUEBA        ",
                "PAYWAVE/VISA               ",
                "                           ",
                "CLIENTE DISTINGUIDO        ",
                "INVEX/BANCO.               "
            };
            // Holder name is set on approval only. The fixed card always gets pool entry 5, and
            // the last two card entries get entry 0 on a coin flip. Otherwise the entry whose id
            // passes the Contains check, or one draw in five, gets entry 2. The rest get entry 1
            // one time in three, else the blank entry 3.
            string holderName = !isSuccess ? "" :
                              selectedCard.Id == "INVEX MASTERCARD" ? holderPool[5] :
                              (selectedCard.Id == "AMERICAN EXPRESS" && rnd.Next(2) == 0) ? holderPool[0] : // AmEx mostly has standard holders
                              selectedCard.Id.Contains("RAPPI") || rnd.Next(5) == 0 ? holderPool[2] : // RAPPI/VISA has PAYWAVE
                              rnd.Next(3) == 0 ? holderPool[1] : holderPool[3]; // MC standard or blank

            // 4.1 Timestamps (V5 Formats)
            var now = DateTime.Now;
            // Timestamps use local time, not UTC, in the dd-MM-yyyy and HH:mm:ss formats.
            string dateStr = now.ToString("dd-MM-yyyy");
            string timeStr = now.ToString("HH:mm:ss");
            string fullStr = now.ToString("dd-MM-yyyy HH:mm:ss");

            // 4.2 EMV & Sub-types (Randomized)
            // Input modes: 1=Chip, 5=Contactless, 7=NFC/Tap
            int[] modes = new int[] { 1, 5, 7 };
            // Each of the three modes is equally likely. An approval in mode 5 or 7 gets a
            // 16-character uppercase hex cryptogram from a new Guid; mode 1 gets an empty fii.
            int inputMode = modes[rnd.Next(modes.Length)];

            // Cryptogram is hex, stored as string: 16 characters, only for approved contactless reads
            string emvCrypto = isSuccess && (inputMode == 5 || inputMode == 7)
                ? Guid.NewGuid().ToString("N").ToUpper().Substring(0, 16)
                : "";

            // FII (Financial Institution Indicator) - Dynamic based on InputMode
            // InputMode 1 (Chip) MUST have an empty FII.
            // InputMode 5/7 (Contactless) have a non-empty FII based on the card type.
            string fii = inputMode == 1 ? "" : selectedCard.Fii;

            // 5. Detailed Response Synthesis
            var response = new EvoPaymentTransactionResponse
            {
                trn_internal_respcode = respCode,
                trn_msg_host = msgHost,
                trn_id = tid,
                trn_auth_code = authCode,
                trn_amount = amount,
                trn_tip_amount = tip,
                trn_cashback_amount = 0,
                trn_internal_mer_id = "",
                trn_internal_ter_id = "QASIERRA0101",
                trn_external_mer_id = "0232322",
                trn_external_ter_id = "89000291",
                trn_pro_id = selectedCard.Id,
                trn_pro_name = selectedCard.Name,
                trn_aco_id = accountNumber,
                trn_cardholder_name = holderName,
                trn_host_date = dateStr,
                trn_host_hour = timeStr,
                trn_fechaTrans = fullStr,
                trn_input_mode = inputMode,
                trn_qty_pay = 1,
                trn_cur_id1 = 484,
                trn_fe = selectedCard.Fe,
                trn_AID = selectedCard.Aid,
                trn_label = selectedCard.Label,
                trn_aprnam = selectedCard.AprNam,
                trn_emv_cryptogram = emvCrypto,
                trn_fii = fii,
                trn_assembly = "4.0.0.2",
                trn_trama = trama,
                documento = "T060S000",
                documentoDesc = "Venta",
                mer_legend1 = "QASIERRA01",
                mer_legend2 = "AV EJEMPLO 123 COL CENTRO",
                mer_legend3 = "00000 CIUDAD EJEMPLO"
            };

            // 6. Build Raw String (Mimic V5 Boomerang format)
            string preType = rnd.Next(2) == 0 ? "CREDITO" : "DEBITO";
            // The raw pairs mostly mirror the response fields. trn_pre_type appears only here as
            // CREDITO or DEBITO, and the MOCK_CMD tag added below is not part of this string.
            string rawResp = $"trn_internal_respcode={respCode}&trn_msg_host={msgHost}&trn_reauths=&trn_id={tid}&" +
                        $"trn_internal_ter_id={response.trn_internal_ter_id}&trn_key=&trn_external_mer_id={response.trn_external_mer_id}&" +
                        $"trn_external_ter_id={response.trn_external_ter_id}&trn_pro_id={selectedCard.Id}&trn_amount={amount:F2}&" +
                        $"trn_tip_amount={tip:F2}&trn_cashback_amount=0.00&trn_auth_code={authCode}&trn_aco_id={accountNumber}&" +
                        $"trn_pro_name={selectedCard.Name}&trn_qty_pay=1&trn_bat_number_external=&" +
                        $"trn_cardholder_name={holderName}&trn_host_date={dateStr}&trn_host_hour={timeStr}&trn_fechaTrans={fullStr}&" +
                        $"trn_input_mode={inputMode}&mer_legend1={response.mer_legend1}&mer_legend2={response.mer_legend2}&mer_legend3={response.mer_legend3}&" +
                        $"trn_pre_type={preType}&trn_cur_id1=484&trn_label={selectedCard.Label}&trn_emv_cryptogram={emvCrypto}&" +
                        $"trn_aprnam={selectedCard.AprNam}&trn_fe={response.trn_fe}&trn_AID={selectedCard.Aid}&" +
                        $"trn_fii={fii}&trn_assembly=4.0.0.2";

            // Uses the same '|Respuesta=...|dcs_form=T060S000|' frame shape that ParseResponse
            // expects from the device.
            response.trn_string_respuesta = "|Respuesta=" + rawResp + "|dcs_form=T060S000|";

            if (!string.IsNullOrEmpty(mockCommand))
            {
                // Only the object's mer_legend3 is tagged, for example 'MOCK_CMD: SUCCESS | '
                // before the legend; the raw string keeps the untagged legend.
                response.mer_legend3 = "MOCK_CMD: " + mockCommand.ToUpper() + " | " + response.mer_legend3;
            }

            if (isSuccess)
            {
                // Declined mocks skip enrichment. Real replies from ProcessTransactionAsync are
                // enriched whatever their outcome.
                await _db.EnrichEvoResponseAsync(response, pos);
            }

            // DO NOT secure here, caller must handle logging first
            return response;
        }
    }
}
