/*
 * Windows Forms tester for a payments backend, driven through BackendApiService: it sets the base
 * URL and credentials, submits a sale, then polls that payment's status on a timer until a final
 * status code arrives, and it can also look payments up by id or idempotency key. Form settings
 * are kept in a JSON file under a data directory, read once in the constructor and written back
 * after authentication succeeds. When the form loads, the remote terminal config for the POS shown
 * can override the URL, API key and retry delay. BtnVenta_Click and TimerPolling_Tick share
 * _currentPaymentId, _retryCount and _pollInProgress. Polling runs only after the create call
 * returns an accepted response.
 */
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Configurator.Clip.Models;
using Jalsanix.Payments.Configurator.Clip.Services;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace Jalsanix.Payments.Configurator.Clip;

public partial class FrmBackendTester : Form
{
    private readonly BackendApiService _apiService;
    private readonly ClipConfiguratorAppService _appService;
    /// <summary>
    /// Holds the id of the payment being polled. BtnVenta_Click sets it from the accepted response
    /// and each tick reads it. The shown code never clears it, so after polling ends it keeps the
    /// finished id until the next sale overwrites it.
    /// </summary>
    private Guid? _currentPaymentId;
    /// <summary>
    /// Reset to 0 for each sale. Incremented once per tick that issues a status request, and shown
    /// in the status label.
    /// </summary>
    private int _retryCount;
    /// <summary>
    /// Re-entrancy guard for TimerPolling_Tick, because WinForms timer ticks keep arriving while an
    /// awaited request is pending.
    /// </summary>
    private bool _pollInProgress;
    private readonly string _configPath;

    public FrmBackendTester(BackendApiService apiService, ClipConfiguratorAppService appService, IConfiguration configuration)
    {
        InitializeComponent();
        _apiService = apiService;
        _appService = appService;
        
        // Falls back to a fixed folder when the configuration has no RootDataPath key.
        string basePath = configuration["RootDataPath"] ?? @"C:\JalsanixDocs\WebApi_Payments_Service\";
        string dataDir = Path.Combine(basePath, "Data");
        if (!Directory.Exists(dataDir))
        {
            Directory.CreateDirectory(dataDir);
        }
        // Shared by LoadConfig and SaveConfig, so it must be assigned before LoadConfig runs on
        // the next line.
        _configPath = Path.Combine(dataDir, "backend_tester_config.json");
        // Runs before the Load event, so the Load handler sees the POS and auth method restored
        // from the file.
        LoadConfig();
        // The lambda reads TxbPos.Text and the auth index when the form loads, not at
        // construction. The API key is replaced only when "ApiKey" is selected at that moment.
        Load += async (_, _) => await LoadWebApiDefaultsFromTerminalConfigAsync(TxbPos.Text, CmbAuthMethod.SelectedIndex == 0);
        
        // Randomize initial values
        RandomizeFields();
        SetupContextMenus();
    }

    private void RandomizeFields()
    {
        var rnd = new Random();
        // Random.Next excludes its upper bound, so account and folio fall in 100000–999998, always
        // six digits, and Ptr falls in 1–99998.
        TxbAccount.Text = rnd.Next(100000, 999999).ToString();
        TxbFolio.Text = rnd.Next(100000, 999999).ToString();
        TxbPtr.Text = rnd.Next(1, 99999).ToString();
    }

    private void LoadConfig()
    {
        try
        {
            if (File.Exists(_configPath))
            {
                string json = File.ReadAllText(_configPath);
                // Malformed JSON throws here. The empty catch then leaves every designer default
                // in place.
                var config = JsonSerializer.Deserialize<BackendTesterConfig>(json);
                if (config != null)
                {
                    TxbUrl.Text = config.BaseUrl;
                    // An index outside the two items throws, and the empty catch skips every field
                    // after it. Setting the index raises SelectedIndexChanged only when it
                    // changes, so the handler is called again explicitly once all fields are
                    // filled.
                    CmbAuthMethod.SelectedIndex = config.AuthMethodIndex;
                    TxbUser.Text = config.UserOrKey;
                    TxbPass.Text = config.Password;
                    TxbPos.Text = config.Pos;
                    TxbCashier.Text = config.Cashier;
                    TxbAccount.Text = config.Account;
                    ChkMock.Checked = config.IsMock;
                    // A saved value of 0 or less becomes 2. A value above NumInterval.Maximum,
                    // which the designer leaves at the control default of 100, throws and stops
                    // loading at this point.
                    NumInterval.Value = (decimal)(config.PollingIntervalSeconds > 0 ? config.PollingIntervalSeconds : 2);
                    
                    // Update UI visibility based on loaded config
                    CmbAuthMethod_SelectedIndexChanged(this, EventArgs.Empty);
                }
            }
            else
            {
                // With no file, this moves the index from -1 to 0. That fires
                // SelectedIndexChanged, which hides the password row.
                CmbAuthMethod.SelectedIndex = 0;
            }
        }
        catch {}
    }

    private void SaveConfig()
    {
        try
        {
            // WebApiUrl and WebApiApiKey copy the same boxes as BaseUrl and UserOrKey, and
            // RetryAfterSeconds copies the polling interval. The API-key field therefore holds the
            // user name when User/Password is selected.
            var config = new BackendTesterConfig
            {
                BaseUrl = TxbUrl.Text,
                WebApiUrl = TxbUrl.Text,
                AuthMethodIndex = CmbAuthMethod.SelectedIndex,
                UserOrKey = TxbUser.Text,
                WebApiApiKey = TxbUser.Text,
                Password = TxbPass.Text,
                Pos = TxbPos.Text,
                Cashier = TxbCashier.Text,
                Account = TxbAccount.Text,
                IsMock = ChkMock.Checked,
                PollingIntervalSeconds = (int)NumInterval.Value,
                RetryAfterSeconds = (int)NumInterval.Value
            };
            string json = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
            // Replaces the whole file. Write errors are swallowed, so a failed save is never
            // reported.
            File.WriteAllText(_configPath, json);
        }
        catch {}
    }

    private async Task LoadWebApiDefaultsFromTerminalConfigAsync(string pos, bool applyApiKey)
    {
        try
        {
            // A blank POS skips the remote lookup entirely.
            if (string.IsNullOrWhiteSpace(pos))
            {
                return;
            }

            ClipPaymentConfig? cfg = await _appService.GetRemoteConfigAsync(pos);
            if (cfg is null)
            {
                return;
            }

            // Each remote value overrides the form only when it is present, so missing fields keep
            // what LoadConfig restored.
            if (!string.IsNullOrWhiteSpace(cfg.WebApiUrl))
            {
                TxbUrl.Text = cfg.WebApiUrl;
            }

            if (applyApiKey && !string.IsNullOrWhiteSpace(cfg.WebApiApiKey))
            {
                TxbUser.Text = cfg.WebApiApiKey;
            }

            if (cfg.RetryAfterSeconds > 0)
            {
                // Clamps to the control range. For example, 300 becomes 100 under the default
                // maximum. Values of 0 or less are ignored above.
                NumInterval.Value = Math.Max(NumInterval.Minimum, Math.Min(NumInterval.Maximum, cfg.RetryAfterSeconds));
            }
        }
        catch
        {
            // Ignore auto-completion errors for tester convenience.
        }
    }

    private void CmbAuthMethod_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Index 1 is "User/Password" in the designer item order, and index 0 is "ApiKey".
        bool isUserPass = CmbAuthMethod.SelectedIndex == 1;
        LabelPass.Visible = isUserPass;
        TxbPass.Visible = isUserPass;
        LabelUser.Text = isUserPass ? "User:" : "ApiKey:";
        if (!isUserPass)
        {
            // Clearing the password in ApiKey mode means SaveConfig writes an empty password.
            TxbPass.Clear();
        }
    }

    private async void BtnApplyAuth_Click(object sender, EventArgs e)
    {
        try
        {
            // Applied before either branch, so both the API key and the login go against the URL
            // currently typed.
            _apiService.SetBaseUrl(TxbUrl.Text);
            if (CmbAuthMethod.SelectedIndex == 0)
            {
                _apiService.SetApiKey(TxbUser.Text);
                // Config is saved only after the key is applied or the login succeeds. A failed
                // login leaves the file untouched.
                SaveConfig();
                LabelStatus.Text = "Status: ApiKey Aplicada y grabada";
                MessageBox.Show("ApiKey Aplicada correctamente!", "Exito", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                bool loggedIn = await _apiService.LoginAsync(TxbUser.Text, TxbPass.Text);
                if (loggedIn)
                {
                    SaveConfig();
                    MessageBox.Show("Inicio de Sesion Exitoso!", "Exito", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    LabelStatus.Text = "Status: Authenticado & Grabado (Bearer)";
                }
                else
                {
                    MessageBox.Show("Inicio de sesion fallo. Revise credenciales or URL Base.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    LabelStatus.Text = "Status: Auth Failed";
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error durante auth: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void ChkMock_CheckedChanged(object sender, EventArgs e)
    {
        ChkSendMockCommand.Enabled = ChkMock.Checked;
        if (!ChkMock.Checked)
        {
            // Unchecking this box also fires ChkSendMockCommand_CheckedChanged, which disables the
            // command combo.
            ChkSendMockCommand.Checked = false;
        }
    }

    private void ChkSendMockCommand_CheckedChanged(object sender, EventArgs e)
    {
        // Also checks ChkMock, so the combo stays disabled if the mock box was unchecked first.
        CmbMockCommand.Enabled = ChkSendMockCommand.Checked && ChkMock.Checked;
    }

    private async void BtnVenta_Click(object sender, EventArgs e)
    {
        try
        {
            // Parsed with the current culture. Text such as "abc" stops here before any request is
            // made.
            if (!decimal.TryParse(TxbAmount.Text, out decimal amount))
            {
                MessageBox.Show("Invalid amount.");
                return;
            }

            // Tip uses decimal.Parse, so invalid tip text throws and lands in the outer catch.
            // MockCommand is null when no command is sent, or when no combo item is selected.
            var request = new CreatePaymentRequest
            {
                Amount = amount,
                Tip = decimal.Parse(string.IsNullOrWhiteSpace(TxbTip.Text) ? "0" : TxbTip.Text),
                Pos = TxbPos.Text,
                Cashier = TxbCashier.Text,
                Account = TxbAccount.Text,
                IsMock = ChkMock.Checked,
                MockCommand = ChkMock.Checked && ChkSendMockCommand.Checked ? CmbMockCommand.SelectedItem?.ToString() : null!
            };

            LabelStatus.Text = "Status: Enviando solicitud de pago...";
            TxbInitialResponse.Clear();
            TxbSent.Clear();
            TxbJson.Clear();
            
            // A new key is made on every click, so resubmitting identical inputs is treated as a
            // new request. It is shown in TxbSent so it can be pasted into the key search.
            var idempotencyKey = Guid.NewGuid().ToString();

            // WhenWritingNull drops a null MockCommand from the displayed JSON. It affects only
            // this preview, not what CreatePaymentAsync sends.
            var jsonOptions = new JsonSerializerOptions { WriteIndented = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
            try {
                TxbSent.Text = $"Idempotency-Key: {idempotencyKey}{Environment.NewLine}{Environment.NewLine}" +
                               JsonSerializer.Serialize(request, jsonOptions);
            } catch {}

            // The preview is filled before the call, so it stays visible even when the call
            // throws.
            AcceptedPaymentResponse response = await _apiService.CreatePaymentAsync(request, idempotencyKey);

            if (response != null)
            {
                _currentPaymentId = response.PaymentId;
                _retryCount = 0;
                // Stays disabled until polling reaches a final code or fails, which prevents a
                // second sale from overwriting _currentPaymentId mid-poll.
                BtnVenta.Enabled = false;
                
                DisplayInitialJson(response);
                LabelStatus.Text = "Status: Solicitud Aceptada. Polling...";
                
                // Converts seconds to milliseconds, for example 2 becomes 2000 ms.
                TimerPolling.Interval = (int)NumInterval.Value * 1000;
                TimerPolling.Start();
            }
            else
            {
                // A null response starts no polling and leaves _currentPaymentId unchanged.
                BtnVenta.Enabled = true;
            }
        }
        catch (Exception ex)
        {
            BtnVenta.Enabled = true;
            MessageBox.Show("Error realizando venta: " + ex.Message);
            LabelStatus.Text = "Status: Error";
        }
    }

    /// <summary>
    /// Timer ticks keep firing while a previous await is still pending; a tick that arrives while a
    /// previous one is still running returns at once. _retryCount counts ticks that started a
    /// request, not completed responses.
    /// </summary>
    private async void TimerPolling_Tick(object sender, EventArgs e)
    {
        if (_pollInProgress)
        {
            return;
        }
        _pollInProgress = true;
        try
        {
            // Without a payment id there is nothing to poll, so the timer is stopped.
            if (!_currentPaymentId.HasValue)
            {
                TimerPolling.Stop();
                return;
            }

            try
            {
                // Counted before the await, so a request that throws is still counted.
                _retryCount++;
                // A null result changes nothing on screen and the next tick retries.
                var status = await _apiService.GetPaymentStatusAsync(_currentPaymentId.Value);

                if (status != null)
                {
                    DisplayJson(status);

                    LabelStatus.Text = $"Status: {status.Status} (StatusCode: {status.StatusCode}) [Reintentos: {_retryCount}]";

                    // StatusCodes 100 and above (PaymentStatus results) are final and stop polling; any other code, or
                    // a null status, leaves the timer running and polls again on the next tick.
                    if (status.StatusCode >= 100)
                    {
                        TimerPolling.Stop();
                        BtnVenta.Enabled = true;

                        // Only code 100 triggers the metadata update; the other final codes just report the
                        // final status.
                        if (status.StatusCode == 100) // Approved
                        {
                            LabelStatus.Text = "Status: Aprobada. Actualizando metadata...";
                            // Ptr text that is not a number leaves ptr at 0, which is still sent.
                            long.TryParse(TxbPtr.Text, out long ptr);
                            string folio = TxbFolio.Text;
                            
                            // The timer is already stopped, and _pollInProgress stays true through
                            // this await.
                            bool metaSuccess = await _apiService.UpdateMetadataAsync(_currentPaymentId.Value, ptr, folio);
                            if (metaSuccess)
                            {
                                LabelStatus.Text = "Status: Aprobada & Metadata Actualizado!";
                            }
                            else
                            {
                                LabelStatus.Text = "Status: Approved (Metadata Update Failed)";
                            }
                        }
                        else
                        {
                            LabelStatus.Text = $"Status: Finalizado ({status.Status}) [Reintentos Totales: {_retryCount}]";
                        }

                        MessageBox.Show($"Transaccion Finalizada: {status.Status}", "Poll Finalizado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Gives the next sale fresh account, folio and Ptr values.
                        RandomizeFields();
                    }
                }
            }
            catch (Exception pollEx)
            {
                // An exception from either the status call or the metadata call stops polling and
                // re-enables the sale button.
                TimerPolling.Stop();
                BtnVenta.Enabled = true;
                MessageBox.Show($"Polling error: {pollEx.Message}");
            }
        }
        catch {}
        finally
        {
            // Cleared in finally so a failed tick never blocks later ticks.
            _pollInProgress = false;
        }
    }

    /// <summary>
    /// Writes to the shared result box that the search handlers also use. DisplayInitialJson below
    /// targets the initial-response tab instead.
    /// </summary>
    private void DisplayJson(object obj)
    {
        var options = new JsonSerializerOptions { WriteIndented = true };
        TxbJson.Text = JsonSerializer.Serialize(obj, options);
    }

    private void DisplayInitialJson(object obj)
    {
        var options = new JsonSerializerOptions { WriteIndented = true };
        TxbInitialResponse.Text = JsonSerializer.Serialize(obj, options);
    }

    private async void BtnSearchPayment_Click(object sender, EventArgs e)
    {
        try
        {
            // The text must parse as a GUID. Otherwise no request is sent.
            if (!Guid.TryParse(TxbSearchPaymentId.Text, out Guid paymentId))
            {
                MessageBox.Show("Payment ID (GUID) Invalido.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            LabelStatus.Text = "Status: Buscando pago...";
            TxbJson.Clear();
            
            // Uses the same status call as polling, but only displays the result. It does not
            // touch the timer, _currentPaymentId or _retryCount.
            PaymentStatusResponse? status = await _apiService.GetPaymentStatusAsync(paymentId);
            if (status != null)
            {
                var options = new JsonSerializerOptions { WriteIndented = true };
                TxbJson.Text = JsonSerializer.Serialize(status, options);
                LabelStatus.Text = "Status: Encontrado - " + status.Status;
            }
            else
            {
                LabelStatus.Text = "Status: Pago no encontrado";
                MessageBox.Show("Pago no encontrado.", "No Encontrado", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error buscando pago: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            LabelStatus.Text = "Status: Error en Busqueda";
        }
    }

    private async void BtnSearchIdempotencyKey_Click(object sender, EventArgs e)
    {
        try
        {
            // Trimmed so spaces left over from pasting do not become part of the key.
            string key = TxbSearchIdempotencyKey.Text.Trim();
            if (string.IsNullOrEmpty(key))
            {
                MessageBox.Show("Por favor introduce una Idempotency Key.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            LabelStatus.Text = "Status: Buscando pago por key...";
            TxbJson.Clear();
            
            PaymentStatusResponse? status = await _apiService.GetPaymentStatusByIdempotencyKeyAsync(key);
            if (status != null)
            {
                var options = new JsonSerializerOptions { WriteIndented = true };
                TxbJson.Text = JsonSerializer.Serialize(status, options);
                LabelStatus.Text = "Status: Encontrado - " + status.Status;
            }
            else
            {
                LabelStatus.Text = "Status: Pago no encontrado";
                MessageBox.Show("Pago no encontrado para esta Idempotency Key.", "No Encontrado", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error Buscando pago por key: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            LabelStatus.Text = "Status: Error en Busqueda";
        }
    }

    private void button1_Click(object sender, EventArgs e)
    {
        string url = TxbUrl.Text.Trim();
        try
        {
            // UseShellExecute hands the text to the operating system, which opens a URL with the
            // default browser. Any launch failure is shown in the catch.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            MessageBox.Show("No se pudo abrir el navegador: " + ex.Message);
        }
    }

    private void SetupContextMenus()
    {
        // One menu serves both boxes. SourceControl identifies the box that opened it. TxbSent
        // gets no menu.
        ContextMenuStrip contextMenu = new ContextMenuStrip();
        ToolStripMenuItem copyItem = new ToolStripMenuItem("Copiar");
        copyItem.Click += (s, e) =>
        {
            // Empty text is skipped because Clipboard.SetText rejects an empty string.
            if (contextMenu.SourceControl is RichTextBox rtb && !string.IsNullOrEmpty(rtb.Text))
            {
                // Copies the selection if there is one, otherwise the whole text.
                string textToCopy = !string.IsNullOrEmpty(rtb.SelectedText) ? rtb.SelectedText : rtb.Text;
                Clipboard.SetText(textToCopy);
            }
        };
        contextMenu.Items.Add(copyItem);
        
        TxbInitialResponse.ContextMenuStrip = contextMenu;
        TxbJson.ContextMenuStrip = contextMenu;
    }
}
