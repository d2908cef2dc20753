/*
 * Edits the payment configuration of each POS terminal, keeps the local settings, and shows and
 * controls the Windows services the payment stack depends on. OnLoad reads the local config,
 * quietly checks the database, fills the terminal combo, and then loads the remote config for mPos
 * into the text boxes. mPos is shared state: every remote read or write, every tunnel action,
 * pinpad initialization and the labels dialog use it, and on save "00" means every known terminal.
 * Variables_a_Txb and Txb_A_Variables convert between the text boxes and an EvoPaymentConfig. Each
 * remote read or save first stores the local config through PrepareLocalConfig.
 */
using System.ServiceProcess;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Configurator.Evo.Services;

namespace Jalsanix.Payments.Configurator.Evo;

/// <summary>
/// The form is resolved with all its services injected. It opens the other dialogs through
/// _serviceProvider, so each dialog is created on demand rather than at startup.
/// </summary>
public class FrmConfiguracion : Form
{
    /// <summary>
    /// Holds the two-digit terminal codes, such as "07", that GetPosListAsync returned, plus any
    /// terminal saved during this session. cboPos_DrawItem reads it to choose how each entry's
    /// prefix is drawn.
    /// </summary>
    private readonly List<string> _listaItalica = new List<string>();

    private readonly ConfiguratorEvoAppService _appService;

    private readonly StunnelService _stunnelService;

    private readonly JalsanixService _jalsanixService;

    private readonly IServiceProvider _serviceProvider;

    private readonly EvoActionsService _evoActions;

    private readonly IDbSchemaInitializer _dbInitializer;

    private readonly IConfiguration _configuration;

    private readonly UpdateApp _updateApp;

    /// <summary>
    /// Set to true while CboLoadAsync rebuilds the combo, so that cboPos_SelectedIndexChanged
    /// returns early instead of loading a remote config for a half-filled list.
    /// </summary>
    private bool _loadData;

    /// <summary>
    /// Holds the selected index of CboAmb. UpdateEnvUI treats 0 as production and any other value
    /// as testing.
    /// </summary>
    private int mTestEnv;

    /// <summary>
    /// Holds the two-digit terminal code that every remote read, write and tunnel action targets.
    /// It is replaced from the local config on load and from the combo text when the selection
    /// changes.
    /// </summary>
    private string mPos = "01";

    private string mEmp = "1071";

    private string mStrTramaResp = "";

    private string mStrTramaEnv = "";

    /// <summary>
    /// Keeps the same object across saves, so PrepareLocalConfig only overwrites its fields before
    /// each SaveLocalConfig.
    /// </summary>
    private LocalConfig _currentLocalConfig = new LocalConfig();

    /// <summary>
    /// Can become null after LeerConfiguracionBDPdvAsync if neither the terminal's config nor the
    /// "00" config exists.
    /// </summary>
    private EvoPaymentConfig _currentEvoConfig = new EvoPaymentConfig();

    /// <summary>
    /// InitializeComponent must run before anything touches the controls, and the services are only
    /// stored here. All loading waits for OnLoad.
    /// </summary>
    public FrmConfiguracion(ConfiguratorEvoAppService appService, StunnelService stunnelService, JalsanixService jalsanixService, IServiceProvider serviceProvider, EvoActionsService evoActions, IDbSchemaInitializer dbInitializer, IConfiguration configuration, UpdateApp updateApp)
    {
        InitializeComponent();
        _appService = appService;
        _stunnelService = stunnelService;
        _jalsanixService = jalsanixService;
        _serviceProvider = serviceProvider;
        _evoActions = evoActions;
        _dbInitializer = dbInitializer;
        _configuration = configuration;
        _updateApp = updateApp;
    }

    /// <summary>
    /// Runs as async void, so the outer catch keeps any exception away from the message loop. The
    /// inner catch reports errors; the outer one swallows whatever escapes, including errors thrown
    /// by the message box path.
    /// </summary>
    protected override async void OnLoad(EventArgs e)
    {
        try
        {
            var version = typeof(FrmConfiguracion).Assembly.GetName().Version?.ToString();
            // If the assembly has no version, the title gets " (v)" with an empty value.
            this.Text += " (v" + version + ")";

            base.OnLoad(e);
            try
            {
                ToggleBusy(true);
                // Empties every text box before any value is loaded, so fields that the remote
                // config does not fill stay blank rather than keeping designer text.
                ClearData(base.Controls);
                _currentLocalConfig = _appService.LoadLocalConfig();
                mPos = _currentLocalConfig.Pos;
                mEmp = _currentLocalConfig.Employee;
                mTestEnv = _currentLocalConfig.TestEnv;
                TxbInstancia.Text = _currentLocalConfig.ServerSql;

                // Runs in silent mode: on startup a missing or unreachable SQL instance is ignored
                // instead of blocking the form. Use BtnInitDB to see the error.
                await CheckAndInitDbAsync(_currentLocalConfig.ServerSql, silent: true);

                // Brackets the combo rebuild so that clearing and refilling the items does not
                // trigger a remote read.
                _loadData = true;
                await CboLoadAsync();
                _loadData = false;
                // Runs after _loadData is cleared, so selecting the entry is handled like a user
                // selection.
                SelectPosInCombo(mPos);
                TxbCajero.Text = mEmp;
                NudInitPort.Value = _currentLocalConfig.InitPort;
                NudVtasPort.Value = _currentLocalConfig.VtasPort;
                TxbInstancia.Text = _currentLocalConfig.ServerSql;
                // Guards against a stored index outside "Produccion"/"Pruebas". With a bad value,
                // CboAmb keeps no selection and mTestEnv keeps the stored value.
                if (mTestEnv >= 0 && mTestEnv < CboAmb.Items.Count)
                {
                    CboAmb.SelectedIndex = mTestEnv;
                }

                UpdateEnvUI();
                UpdateServicesStatus();
                await LeerConfiguracionBDPdvAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error on Load: " + ex.Message);
            }
            finally
            {
                ToggleBusy(false);
            }
        }
        catch { }
    }

    /// <summary>
    /// Selects the first entry whose text starts with pos. For example, "07" selects "07 - Terminal
    /// 07". If nothing matches, it falls back to the first entry, "00 - Todas".
    /// </summary>
    private void SelectPosInCombo(string pos)
    {
        foreach (var item in cboPos.Items)
        {
            if (item.ToString()!.StartsWith(pos))
            {
                cboPos.SelectedItem = item; break;
            }

        }

        if (cboPos.SelectedIndex < 0 && cboPos.Items.Count > 0)
            cboPos.SelectedIndex = 0;

    }

    /// <summary>
    /// Fills the list with "00 - Todas" followed by "01 - Terminal 01" through "99 - Terminal 99",
    /// 100 entries in all. The list is fixed and does not depend on what the database holds. The
    /// remote list only decides which entries get emphasized.
    /// </summary>
    private async Task CboLoadAsync()
    {
        cboPos.Items.Clear();
        cboPos.Items.Add("00 - Todas");

        for (int i = 1; i <= 99; i++)
        {
            cboPos.Items.Add($"{i:00} - Terminal {i:00}");
        }

        var list = await _appService.GetPosListAsync();

        // Reutilizar la lógica italica local de FrmConfiguracion
        _listaItalica.Clear();
        foreach (var pos in list)
        {
            // Pads the code so it compares with the two-character prefix cboPos_DrawItem takes
            // from the item text. For example, "7" becomes "07".
            _listaItalica.Add(pos.PadLeft(2, '0'));
        }
    }

    /// <summary>
    /// Stores the local config before fetching, so the currently entered SQL instance and settings
    /// are persisted even if the remote read fails.
    /// </summary>
    private async Task LeerConfiguracionBDPdvAsync()
    {
        PrepareLocalConfig();
        _appService.SaveLocalConfig(_currentLocalConfig);

        _currentEvoConfig = await _appService.GetRemoteConfigAsync(mPos);
        if (_currentEvoConfig == null)
        {
            // The fallback to terminal "00" only loads the "00" values into the boxes; mPos stays
            // unchanged, so a later save writes them under the selected terminal. If the user
            // declines, the text boxes keep whatever they showed before.
            if (MessageBox.Show($"Terminal {mPos} config not found. Load default (00)?", "Config Not Found", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                _currentEvoConfig = (await _appService.GetRemoteConfigAsync("00"))!;
                if (_currentEvoConfig != null)
                {
                    Variables_a_Txb(_currentEvoConfig);
                    Log("Loaded default (00) config.");
                }
                else
                {
                    MessageBox.Show("Default config (00) not found either.");
                }
            }
        }
        else
        {
            Variables_a_Txb(_currentEvoConfig);
            Log("Loaded config for Terminal " + mPos);
        }
    }

    /// <summary>
    /// With mPos "00", the same values are written to every terminal the database lists, plus "00"
    /// itself. Any other value writes only that terminal. Failures are counted or logged and never
    /// thrown.
    /// </summary>
    private async Task GrabarConfiguracionBDPdvAsync()
    {
        PrepareLocalConfig();
        _appService.SaveLocalConfig(_currentLocalConfig);

        EvoPaymentConfig configToSave = Txb_A_Variables();

        if (mPos == "00")
        {
            var posList = await _appService.GetPosListAsync();
            if (!posList.Contains("00")) posList.Add("00");

            int good = 0, bad = 0;
            foreach (var p in posList)
            {
                // The same object is reused and only its POS field changes before each save. For
                // example, with a list of {"01","03"}, "00" is appended and three saves run, for
                // 01, 03 and 00; the log reports good plus bad equal to 3.
                configToSave.POS = p; // Actualizamos POS dinámicamente
                if (await _appService.SaveRemoteConfigAsync(configToSave)) good++;
                else bad++;
            }

            Log($"Saved to {good} terminals. Failed: {bad}");
        }
        else
        {
            configToSave.POS = mPos;
            if (await _appService.SaveRemoteConfigAsync(configToSave))
            {
                Log($"Saved config for Terminal {mPos}");
                // After the first successful save of a terminal, its code is added to
                // _listaItalica and the combo is redrawn, so its prefix switches to the emphasized
                // style without a reload.
                if (!_listaItalica.Contains(mPos.PadLeft(2, '0')))
                {
                    _listaItalica.Add(mPos.PadLeft(2, '0'));
                    cboPos.Refresh();
                }
            }
            else
            {
                Log("Error saving config.");
            }
        }
    }

    /// <summary>
    /// Handles a button that UpdateEnvUI always hides, so this path only runs if the button is made
    /// visible again.
    /// </summary>
    private async void BtnGrabarConfiguracion_Click(object sender, EventArgs e)
    {
        try
        {
            ToggleBusy(true);
            await GrabarConfiguracionStunnelAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error al grabar en Stunnel: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            ToggleBusy(false);
        }
    }

    private async void BtnMostrarConfiguracion_Click(object sender, EventArgs e)
    {
        try
        {
            ToggleBusy(true);
            await LeerConfiguracionStunnelAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error al leer de Stunnel: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            ToggleBusy(false);
        }
    }

    /// <summary>
    /// Reads the tunnel's configuration for mPos. It puts the returned values into the text boxes
    /// and shows the response and the raw frame through Log.
    /// </summary>
    private async Task LeerConfiguracionStunnelAsync()
    {
        TxbRespuesta.Clear();
        TxbTrama.Clear();

        // Leer el terminal seleccionado (mPos)

        // Usamos el servicio de acciones transversales
        var result = await _evoActions.LeerConfiguracionStunnelAsync(mPos);

        Variables_a_Txb(result);
        Log(result.Response, result.Trama);
        mStrTramaResp = result.Response;
        mStrTramaEnv = result.Trama;
    }

    /// <summary>
    /// Sends the values currently in the text boxes to the tunnel under mPos. Unlike a read, it
    /// leaves the text boxes untouched.
    /// </summary>
    private async Task GrabarConfiguracionStunnelAsync()
    {
        TxbRespuesta.Clear();
        TxbTrama.Clear();

        EvoPaymentConfig config = Txb_A_Variables();
        // Grabar bajo el terminal seleccionado (mPos)
        var result = await _evoActions.GrabarConfiguracionStunnelAsync(mPos, config);

        Log(result.Response, result.Trama);
        mStrTramaResp = result.Response;
        mStrTramaEnv = result.Trama;
    }

    /// <summary>
    /// Queries each service once and derives the label text, the colour (green only when Running)
    /// and which install or start buttons to show. It is called again after every install, start or
    /// services dialog so the form reflects the new state.
    /// </summary>
    private void UpdateServicesStatus()
    {
        // Jalsanix
        var jalsanixResult = _jalsanixService.GetStatus();
        bool jalsanixInstalled = _jalsanixService.IsInstalled();
        // If the service is installed but reports no status, the label shows "OK". If it is not
        // installed, the label shows the service name the code looks for.
        LblJalsanixStatus.Text = "Servicio Pagos Jalsanix: " + (jalsanixInstalled ? (jalsanixResult.Status.HasValue ? jalsanixResult.Status.Value.ToString() : "OK") : $"No encontrado ({_jalsanixService.GetServiceName()})");
        LblJalsanixStatus.ForeColor = jalsanixInstalled && jalsanixResult.Status == ServiceControllerStatus.Running ? Color.Green : Color.Red;

        if (BtnStartJalsanix != null) BtnStartJalsanix.Visible = jalsanixInstalled && jalsanixResult.Status != ServiceControllerStatus.Running;
        if (BtnInstallJalsanix != null) BtnInstallJalsanix.Visible = !jalsanixInstalled;

        // Stunnel / Relay
        var tStunnel = _stunnelService.GetStunnelStatus();
        var tRelay = _stunnelService.GetRelayStatus();
        bool tunnelInstalled = _stunnelService.IsInstalled();

        LblStunnelStatus.Text = "Servicio Stunnel Global: " + (tStunnel.Status.HasValue ? tStunnel.Status.Value.ToString() : "No instalado");
        LblStunnelStatus.ForeColor = (tStunnel.Status == ServiceControllerStatus.Running) ? Color.Green : Color.Red;

        LblRelayStatus.Text = "Servicio Relay Global: " + (tRelay.Status.HasValue ? tRelay.Status.Value.ToString() : "No instalado");
        LblRelayStatus.ForeColor = (tRelay.Status == ServiceControllerStatus.Running) ? Color.Green : Color.Red;

        // The tunnel start button appears when the tunnel is installed and either the tunnel or
        // the relay service is not running. One button covers both services.
        if (BtnStartTunnel != null) BtnStartTunnel.Visible = tunnelInstalled && (tStunnel.Status != ServiceControllerStatus.Running || tRelay.Status != ServiceControllerStatus.Running);
        if (BtnInstallTunnel != null) BtnInstallTunnel.Visible = !tunnelInstalled;

        try
        {
            // GetIsMockEnabled swallows its own errors and returns false. This catch only handles
            // failures while setting the label.
            bool isMock = GetIsMockEnabled();
            LblMockStatus.Text = "Modo Mock: " + (isMock ? "ACTIVADO" : "DESACTIVADO");
            LblMockStatus.ForeColor = isMock ? Color.OrangeRed : Color.Green;
        }
        catch
        {
            LblMockStatus.Text = "Modo Mock: Error";
            LblMockStatus.ForeColor = Color.Gray;
        }
    }

    /// <summary>
    /// Finds the payment service's settings file in two steps. First it reads RootDataPath from
    /// appsettings.json one folder above the application and looks for Data\settings.json there. If
    /// that path is missing, it uses a fixed default location. Any read or parse error, or a
    /// missing flag, gives false.
    /// </summary>
    private bool GetIsMockEnabled()
    {
        try
        {
            string appBaseDir = AppContext.BaseDirectory;
            string configExeDir = Path.GetFullPath(Path.Combine(appBaseDir, "..", "appsettings.json"));

            string? payPath = null;
            if (File.Exists(configExeDir))
            {
                var exeJson = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(configExeDir));
                var rootDataPath = exeJson?["RootDataPath"]?.ToString();
                if (!string.IsNullOrEmpty(rootDataPath))
                {
                    payPath = Path.Combine(rootDataPath, "Data", "settings.json");
                }
            }

            if (payPath == null || !File.Exists(payPath))
            {
                payPath = @"C:\JalsanixDocs\WebApi_Payments_Service\Data\settings.json";
            }

            if (File.Exists(payPath))
            {
                var payJson = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(payPath));
                // A missing section or key yields null and therefore false. A value that cannot
                // convert to bool throws, and the outer catch turns that into false.
                return payJson?["EvoPayments"]?["EnableMock"]?.ToObject<bool>() ?? false;
            }
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Clears the log boxes before the early return, so they are emptied even while the combo is
    /// being rebuilt.
    /// </summary>
    private async void cboPos_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            TxbRespuesta.Clear();
            TxbTrama.Clear();

            if (_loadData || cboPos.SelectedIndex < 0)
            {
                return;
            }

            string itemPos = cboPos.SelectedItem.ToString()!;
            // The terminal code is the first two characters of the item text. For example, "12 -
            // Terminal 12" gives "12", and "00 - Todas" gives "00", which selects save-to-all
            // mode.
            mPos = itemPos.Substring(0, 2);

            await LeerConfiguracionBDPdvAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error al leer de base de datos: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// The combo is owner-drawn, so this paints every visible entry in two parts. The two-character
    /// prefix is bold dark green when its code is in _listaItalica, or italic in the normal colour
    /// otherwise. The rest of the text follows in the combo font. "00" is never emphasized.
    /// </summary>
    private void cboPos_DrawItem(object sender, DrawItemEventArgs e)
    {
        if (e.Index < 0)
            return;

        ComboBox combo = (ComboBox)sender;
        string itemText = combo.Items[e.Index].ToString()!;

        // Asumiendo el formato "XX - Terminal XX"
        string prefix = itemText.Substring(0, 2).Trim();
        // The suffix keeps its leading space, for example " - Terminal 05", and is drawn starting
        // at the measured width of the prefix so the two parts sit side by side.
        string suffix = itemText.Substring(2);

        bool isItalic = !(mPos == "00") && _listaItalica.Contains(prefix);

        if (prefix == "00")
        {
            isItalic = false;
        }
        else
        {
            isItalic = _listaItalica.Contains(prefix);
        }

        // Dibujar fondo
        e.DrawBackground();

        Font prefixFont;
        Font suffixFont = combo.Font;
        Color prefixColor;

        if (isItalic)
        {
            prefixFont = new Font(combo.Font, FontStyle.Bold);
            prefixColor = Color.DarkGreen; // Negrita verde
        }
        else
        {
            prefixFont = new Font(combo.Font, FontStyle.Italic);
            prefixColor = e.ForeColor;     // Cursiva negra/normal
        }

        // Medir el tamaño de la parte posicional
        Graphics g = e.Graphics;
        SizeF prefSize = g.MeasureString(prefix, prefixFont);

        // Dibujar la parte posicional
        using (SolidBrush brushPrefix = new SolidBrush(prefixColor))
        {
            g.DrawString(prefix, prefixFont, brushPrefix, e.Bounds.X, e.Bounds.Y);
        }

        // Dibujar la parte descriptiva (Terminal XX)
        using (SolidBrush brushSuffix = new SolidBrush(e.ForeColor))
        {
            g.DrawString(suffix, suffixFont, brushSuffix, e.Bounds.X + prefSize.Width, e.Bounds.Y);
        }

        // Desechar las fuentes nuevas
        if (isItalic)
        {
            prefixFont.Dispose();
        }
        else
        {
            prefixFont.Dispose();
        }

        // Dibujar foco si el ítem es el seleccionado y está enfocado
        e.DrawFocusRectangle();
    }


    /// <summary>
    /// Takes the instance from the text box rather than the saved local config, so an instance can
    /// be checked before it is saved with btnSaveCfg.
    /// </summary>
    private async void BtnInitDB_Click(object sender, EventArgs e)
    {
        try
        {
            ToggleBusy(true);
            await CheckAndInitDbAsync(TxbInstancia.Text.Trim(), silent: false);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error Init BD: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            ToggleBusy(false);
        }
    }
    /// <summary>
    /// An empty instance returns without doing anything or showing a message, even when silent is
    /// false. When silent is true, every exception is swallowed; otherwise it is rethrown to the
    /// caller.
    /// </summary>
    private async Task CheckAndInitDbAsync(string serverInstance, bool silent)
    {
        try
        {
            if (string.IsNullOrEmpty(serverInstance)) return;

            string connStr = $"Server={serverInstance};uid=sa;pwd=YOUR_SA_PASSWORD;database=BDPayments_Pdv;Connection Timeout=10;TrustServerCertificate=True";

            // These keys are overwritten in the shared in-memory configuration before the
            // initializer runs. The initializer gets no arguments, and every later reader of these
            // keys sees the new instance.
            _configuration["ConnectionStrings:Payments"] = connStr;
            _configuration["ConnectionStrings:MSSqlConnection"] = connStr;
            _configuration["PaymentsDbName"] = "BDPayments_Pdv";

            // Runs the payments database step first and the auth step second. If the first step
            // throws, the second is skipped.
            await _dbInitializer.EnsurePaymentsDatabaseAsync();
            await _dbInitializer.EnsureAuthDatabaseAsync();

            if (!silent)
            {
                MessageBox.Show("Base de Datos inicializada/verificada correctamente.", "Exito", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        catch (Exception)
        {
            if (!silent)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Saves to the tunnel first and to the database second. If the tunnel save throws, the
    /// database save is skipped and one error message covers both.
    /// </summary>
    private async void BtnGrabarBD_Click(object sender, EventArgs e)
    {
        try
        {
            ToggleBusy(true);
            await GrabarConfiguracionStunnelAsync();
            await GrabarConfiguracionBDPdvAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error al grabar en base de datos: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            ToggleBusy(false);
        }
    }

    /// <summary>
    /// Reads the tunnel first and the database second. The database values then overwrite the boxes
    /// the tunnel read filled, unless the database has no config for the terminal.
    /// </summary>
    private async void BtnLeerBD_Click(object sender, EventArgs e)
    {
        try
        {
            ToggleBusy(true);
            await LeerConfiguracionStunnelAsync();
            await LeerConfiguracionBDPdvAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error al leer de base de datos: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            ToggleBusy(false);
        }
    }


    private async void BtnInicializarPinpad_Click(object sender, EventArgs e)
    {
        try
        {
            TxbTrama.Clear();
            TxbRespuesta.Clear();

            ToggleBusy(true);
            // Passes the current terminal, mEmp and the checkbox. The checkbox and this button are
            // only visible in the testing environment.
            var result = await _evoActions.InitializePinpadAsync(mPos, mEmp, ChkTunnelPort.Checked);
            Log(result.response, result.trama);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error al inicializar PinPad: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        finally
        {
            ToggleBusy(false);
        }

    }

    private void BtnLabels_Click(object sender, EventArgs e)
    {
        // The dialog is resolved from the container each time it opens, and it receives the
        // current terminal before it is shown.
        var form = _serviceProvider.GetRequiredService<FrmLabels>();
        form.Pos = mPos;
        form.ShowDialog();
    }


    private void BtnPrueba_Click(object sender, EventArgs e)
    {
        var form = _serviceProvider.GetRequiredService<FrmPruebas>();
        form.ShowDialog();
    }

    private void BtnService_Click(object sender, EventArgs e)
    {
        var form = _serviceProvider.GetRequiredService<FrmServiceConfig>();
        form.ShowDialog();
        // Runs after the modal dialog closes, because that dialog can change service state.
        UpdateServicesStatus();
    }

    private void CboAmb_SelectedIndexChanged(object sender, EventArgs e)
    {
        mTestEnv = CboAmb.SelectedIndex;
        UpdateEnvUI();
    }

    /// <summary>
    /// Blocks any typed character that is not a digit or a control key. Backspace, for example,
    /// still works.
    /// </summary>
    private void NumericOnly_KeyPress(object sender, KeyPressEventArgs e)
    {
        // Permitir teclas de control (Backspace, Delete, Enter, etc.)
        if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Allows digits, control keys and at most one '.'. For example, with "12.5" already in the
    /// box, another '.' is blocked; with "125" it is accepted.
    /// </summary>
    private void DecimalOnly_KeyPress(object sender, KeyPressEventArgs e)
    {
        // Permitir control, dígitos, y un único punto decimal "."
        if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '.')
        {
            e.Handled = true;
        }

        // Evitar múltiples puntos decimales
        if (e.KeyChar == '.' && (sender as TextBox)!.Text.IndexOf('.') > -1)
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// An mTestEnv of 0 ("Produccion") hides the pinpad button, the tunnel-port checkbox, both port
    /// fields and the cashier box. Any other value, including -1 when nothing is selected, shows
    /// them. The label text changes to match.
    /// </summary>
    private void UpdateEnvUI()
    {
        bool isTesting = mTestEnv != 0;
        BtnInicializarPinpad.Visible = isTesting;
        ChkTunnelPort.Visible = isTesting;
        if (NudInitPort != null) NudInitPort.Visible = isTesting;
        if (NudVtasPort != null) NudVtasPort.Visible = isTesting;
        if (TxbCajero != null) TxbCajero.Visible = isTesting;

        lblEnv.Text = isTesting ? "Ambiente de Pruebas" : "Ambiente de Produccion";

        // Botones siempre ocultos conforme el requerimiento original
        BtnGrabarConfiguracion.Visible = false;
        BtnMostrarConfiguracion.Visible = false;
    }

    /// <summary>
    /// Changes only the cursor. Controls stay enabled while an operation runs.
    /// </summary>
    private void ToggleBusy(bool busy)
    {
        if (busy)
        {
            this.Cursor = Cursors.WaitCursor;
        }
        else
        {
            this.Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// Walks the control tree recursively and clears every text box except one named TxbPOS. A text
    /// box is cleared but its children are not visited.
    /// </summary>
    private void ClearData(Control.ControlCollection controls)
    {
        foreach (Control control in controls)
        {
            if (control is TextBox tb && tb.Name != "TxbPOS")
            {
                tb.Clear();
            }
            else if (control.HasChildren)
            {
                ClearData(control.Controls);
            }
        }
    }

    /// <summary>
    /// Copies the form state into _currentLocalConfig. The port values come from the NumericUpDown
    /// controls, whose 1 to 65535 range always fits in an int.
    /// </summary>
    private void PrepareLocalConfig()
    {
        _currentLocalConfig.Pos = mPos;
        _currentLocalConfig.Employee = TxbCajero.Text;
        _currentLocalConfig.TestEnv = CboAmb.SelectedIndex;
        _currentLocalConfig.ServerSql = TxbInstancia.Text;
        _currentLocalConfig.InitPort = (int)NudInitPort.Value;
        _currentLocalConfig.VtasPort = (int)NudVtasPort.Value;
    }

    /// <summary>
    /// Copies every config field into its control. Numeric fields become strings, and the debug
    /// checkbox is checked only when Debug equals 1; any other value leaves it unchecked.
    /// </summary>
    private void Variables_a_Txb(EvoPaymentConfig c)
    {
        TxbHTTPAddress.Text = c.HTTP_Address;
        TxbHTTPPort.Text = c.HTTP_Port;
        TxbIP.Text = c.IP;
        TxbLlave.Text = c.Llave;
        TxbNegocioDolares.Text = c.NegocioDolares;
        TxbNegocioPesos.Text = c.NegocioPesos;
        TxbPuerto.Text = c.Puerto;
        TxbTerminalCOM.Text = c.TerminalCOM;
        TxbSocketIP.Text = c.SocketIP;
        TxbSocketPort.Text = c.SocketPort;
        TxbTerminalDolares.Text = c.TerminalDolares;
        TxbTerminalPesos.Text = c.TerminalPesos;
        TxbTimeout.Text = c.Timeout;
        TxbCashback.Text = c.Cashback;
        TxbPuertoUpdate.Text = c.Puerto_Update;
        TxbTunnelTimeout.Text = c.TunnelTimeout.ToString();
        TxbUsuario.Text = c.Usuario;
        TxbContraseña.Text = c.Contraseña;
        TxbIp_2.Text = c.IP_2;
        TxbPuerto_2.Text = c.Puerto_2;
        TxbCvmLimit.Text = c.CvmLimit.ToString();
        ChkDebug.Checked = c.Debug == 1;
    }

    /// <summary>
    /// Text fields are trimmed. If CvmLimit (in the current culture) or TunnelTimeout cannot be
    /// parsed it becomes 0, and the Debug checkbox is stored as 1 or 0.
    /// </summary>
    private EvoPaymentConfig Txb_A_Variables()
    {
        // Each call builds a new object, so callers such as GrabarConfiguracionBDPdvAsync can
        // change POS on it without affecting the form.
        return new EvoPaymentConfig
        {
            HTTP_Address = TxbHTTPAddress.Text.Trim(),
            HTTP_Port = TxbHTTPPort.Text.Trim(),
            IP = TxbIP.Text.Trim(),
            Llave = TxbLlave.Text.Trim(),
            NegocioDolares = TxbNegocioDolares.Text.Trim(),
            NegocioPesos = TxbNegocioPesos.Text.Trim(),
            Puerto = TxbPuerto.Text.Trim(),
            TerminalCOM = TxbTerminalCOM.Text.Trim(),
            SocketIP = TxbSocketIP.Text.Trim(),
            SocketPort = TxbSocketPort.Text.Trim(),
            TerminalDolares = TxbTerminalDolares.Text.Trim(),
            TerminalPesos = TxbTerminalPesos.Text.Trim(),
            Timeout = TxbTimeout.Text.Trim(),
            Puerto_Update = TxbPuertoUpdate.Text.Trim(),
            TunnelTimeout = int.TryParse(TxbTunnelTimeout.Text, out var tunnelVal) ? tunnelVal : 0,
            Cashback = TxbCashback.Text.Trim(),
            Usuario = TxbUsuario.Text.Trim(),
            Contraseña = TxbContraseña.Text.Trim(),
            IP_2 = TxbIp_2.Text.Trim(),
            Puerto_2 = TxbPuerto_2.Text.Trim(),
            CvmLimit = decimal.TryParse(TxbCvmLimit.Text, out var cvmVal) ? cvmVal : 0,
            Debug = ChkDebug.Checked ? 1 : 0
        };
    }

    /// <summary>
    /// Saves only the local settings: terminal, cashier, environment, SQL instance and ports. The
    /// remote configuration is left untouched.
    /// </summary>
    private void btnSaveCfg_Click(object sender, EventArgs e)
    {
        PrepareLocalConfig();
        _appService.SaveLocalConfig(_currentLocalConfig);
    }

    /// <summary>
    /// Clicking the label toggles masking of TxbLlave, which the designer starts masked.
    /// </summary>
    private void Label10_Click(object sender, EventArgs e)
    {
        TxbLlave.UseSystemPasswordChar = !TxbLlave.UseSystemPasswordChar;
    }

    private void Label18_Click(object sender, EventArgs e)
    {
        TxbContraseña.UseSystemPasswordChar = !TxbContraseña.UseSystemPasswordChar;
    }

    private void BtnInstallTunnel_Click(object sender, EventArgs e)
    {
        // The archive is looked for under Resources in the application's base directory. Whether
        // it exists is only known from the boolean the install returns.
        string zipPath = Path.Combine(AppContext.BaseDirectory, "Resources", "StunnelRelay.zip");

        if (MessageBox.Show("¿Desea instalar los componentes del túnel desde el archivo ZIP?", "Instalación", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
        {
            ToggleBusy(true);
            // Runs synchronously on the UI thread, so the form stops responding until the install
            // returns.
            bool installed = _stunnelService.InstallRelayFromZip(zipPath);
            ToggleBusy(false);

            if (installed)
                MessageBox.Show("Componentes instalados y registrados correctamente desde el ZIP.", "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("Error al instalar los componentes. Asegúrese de que el archivo ZIP esté presente y de ejecutar como Administrador.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            UpdateServicesStatus();
        }
    }

    /// <summary>
    /// The result of Start is not checked. The status refresh that follows shows whether the
    /// services came up.
    /// </summary>
    private void BtnStartTunnel_Click(object sender, EventArgs e)
    {
        _stunnelService.Start();
        UpdateServicesStatus();
    }
    private void BtnInstallJalsanix_Click(object sender, EventArgs e)
    {
        if (MessageBox.Show("¿Desea instalar el servicio WebApiPayments?", "Instalación", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
        {
            ToggleBusy(true);
            // Like the tunnel install, this blocks the UI thread and reports only success or
            // failure.
            bool installed = _jalsanixService.Install();
            ToggleBusy(false);

            if (installed)
                MessageBox.Show("Servicio instalado y configurado correctamente.", "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("Error al instalar el servicio. El archivo ejecutable no fue encontrado o la operación fue denegada.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            UpdateServicesStatus();
        }
    }

    private void BtnStartJalsanix_Click(object sender, EventArgs e)
    {
        _jalsanixService.Start();
        UpdateServicesStatus();
    }

    /// <summary>
    /// Disables the button while the check runs, so a second click cannot start a parallel check.
    /// The finally block enables it again even after an error.
    /// </summary>
    private async void BtnUpdate_Click(object sender, EventArgs e)
    {
        try
        {
            BtnUpdate.Enabled = false;
            bool forceUpd = chkForceUpd.Checked;
            // The checkbox next to the button is passed through as the force flag.
            await _updateApp.CheckUpdate(forceUpd);
        }
        catch { /* Error handled in CheckUpdate or silent fail */ }
        finally { BtnUpdate.Enabled = true; }
    }

    private void BtnBackendTester_Click(object sender, EventArgs e)
    {
        var form = _serviceProvider.GetRequiredService<FrmBackendTester>();
        form.ShowDialog();
    }

    private void BtnTransactionLogs_Click(object sender, EventArgs e)
    {
        var form = _serviceProvider.GetRequiredService<FrmTransactionLogs>();
        // Opens with this form as owner, unlike the other dialogs, which open without one.
        form.ShowDialog(this);
    }

    /// <summary>
    /// Appends each non-blank response to TxbRespuesta, separated from earlier text by a blank
    /// line, and scrolls to the end. The frame replaces TxbTrama instead. For example, logging "A"
    /// and then "B" shows "A", an empty line, and "B".
    /// </summary>
    private void Log(string? respuesta, string? trama = null)
    {
        if (!string.IsNullOrWhiteSpace(respuesta))
        {
            var mSeparador = string.Empty;
            if (!string.IsNullOrWhiteSpace(TxbRespuesta.Text))
            {
                mSeparador = Environment.NewLine + Environment.NewLine;
            }
            TxbRespuesta.Text += mSeparador + respuesta;
            TxbRespuesta.SelectionStart = TxbRespuesta.Text.Length;
            TxbRespuesta.ScrollToCaret();
        }

        if (!string.IsNullOrWhiteSpace(trama))
        {
            TxbTrama.Text = trama;
        }
    }

    private System.ComponentModel.IContainer? components = null;

    private TextBox TxbIP;
    private Label Label1;
    private Label Label2;
    private TextBox TxbTimeout;
    private Label Label3;
    private TextBox TxbNegocioPesos;
    private Label Label4;
    private TextBox TxbNegocioDolares;
    private Label Label5;
    private TextBox TxbSocketIP;
    private Label Label6;
    private TextBox TxbHTTPAddress;
    private Label Label7;
    private TextBox TxbTerminalCOM;
    private Label Label9;
    private TextBox TxbPuerto;
    private Label Label10;
    private TextBox TxbLlave;
    private Label Label11;
    private TextBox TxbTerminalPesos;
    private Label Label12;
    private TextBox TxbTerminalDolares;
    private Label Label13;
    private TextBox TxbSocketPort;
    private Label Label14;
    private TextBox TxbHTTPPort;
    private Label Label8;
    private TextBox TxbPuerto_2;
    private Label Label15;
    private TextBox TxbIp_2;
    private Button BtnGrabarConfiguracion;
    private Button BtnMostrarConfiguracion;
    private Label Label18;
    private TextBox TxbContraseña;
    private Label Label19;
    private TextBox TxbUsuario;
    private Label Label16;
    private TextBox TxbPuertoUpdate;
    private Label Label17;
    private TextBox TxbCashback;
    private Button BtnInicializarPinpad;
    private Label Label20;
    private TextBox TxbTrama;
    private Label Label21;
    private TextBox TxbRespuesta;
    private Label Label22;
    private Button BtnLeerBD;
    private Button BtnGrabarBD;
    private Label Label23;
    private TextBox TxbCajero;
    private Button BtnPrueba;
    private Label Label24;
    private TextBox TxbTunnelTimeout;
    private Label lblEnv;
    private Label Label25;
    private Label Label26;
    private TextBox TxbInstancia;
    private ComboBox CboAmb;
    private Label LblJalsanixStatus;
    private Label LblStunnelStatus;
    private Label LblRelayStatus;
    private Label LblMockStatus;
    private CheckBox ChkTunnelPort;
    private Button BtnInitDB;
    private Label Label27;
    private Label Label28;
    private NumericUpDown NudInitPort;
    private NumericUpDown NudVtasPort;
    private Label Label29;
    private TextBox TxbCvmLimit;
    private CheckBox ChkDebug;
    private Button btnSaveCfg;
    private Button BtnLabels;
    private ComboBox cboPos;
    private Button BtnServices;
    private Button BtnInstallTunnel;
    private Button BtnStartTunnel;
    private Button BtnInstallJalsanix;
    private Button BtnStartJalsanix;
    private Button BtnUpdate;
    private Button BtnBackendTester;
    private Button BtnTransactionLogs;
    private CheckBox chkForceUpd;

    /// <summary>
    /// Disposes the designer component container and then the form and its controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout and wires the handlers. The port, timeout and update fields get
    /// NumericOnly_KeyPress, and TxbCvmLimit gets DecimalOnly_KeyPress. cboPos is owner-drawn, and
    /// the two port spinners are disabled and read-only; OnLoad replaces their starting values from
    /// the local config.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmConfiguracion));
        TxbIP = new TextBox();
        Label1 = new Label();
        Label2 = new Label();
        TxbTimeout = new TextBox();
        Label3 = new Label();
        TxbNegocioPesos = new TextBox();
        Label4 = new Label();
        TxbNegocioDolares = new TextBox();
        Label5 = new Label();
        TxbSocketIP = new TextBox();
        Label6 = new Label();
        TxbHTTPAddress = new TextBox();
        Label7 = new Label();
        TxbTerminalCOM = new TextBox();
        Label9 = new Label();
        TxbPuerto = new TextBox();
        Label10 = new Label();
        TxbLlave = new TextBox();
        Label11 = new Label();
        TxbTerminalPesos = new TextBox();
        Label12 = new Label();
        TxbTerminalDolares = new TextBox();
        Label13 = new Label();
        TxbSocketPort = new TextBox();
        Label14 = new Label();
        TxbHTTPPort = new TextBox();
        Label8 = new Label();
        TxbPuerto_2 = new TextBox();
        Label15 = new Label();
        TxbIp_2 = new TextBox();
        BtnGrabarConfiguracion = new Button();
        BtnMostrarConfiguracion = new Button();
        Label18 = new Label();
        TxbContraseña = new TextBox();
        Label19 = new Label();
        TxbUsuario = new TextBox();
        Label16 = new Label();
        TxbPuertoUpdate = new TextBox();
        Label17 = new Label();
        TxbCashback = new TextBox();
        BtnInicializarPinpad = new Button();
        Label20 = new Label();
        TxbTrama = new TextBox();
        Label21 = new Label();
        TxbRespuesta = new TextBox();
        Label22 = new Label();
        BtnLeerBD = new Button();
        BtnGrabarBD = new Button();
        Label23 = new Label();
        TxbCajero = new TextBox();
        BtnPrueba = new Button();
        Label24 = new Label();
        TxbTunnelTimeout = new TextBox();
        lblEnv = new Label();
        Label25 = new Label();
        Label26 = new Label();
        TxbInstancia = new TextBox();
        CboAmb = new ComboBox();
        LblJalsanixStatus = new Label();
        LblStunnelStatus = new Label();
        LblRelayStatus = new Label();
        LblMockStatus = new Label();
        ChkTunnelPort = new CheckBox();
        Label27 = new Label();
        Label28 = new Label();
        NudInitPort = new NumericUpDown();
        NudVtasPort = new NumericUpDown();
        Label29 = new Label();
        TxbCvmLimit = new TextBox();
        ChkDebug = new CheckBox();
        btnSaveCfg = new Button();
        BtnLabels = new Button();
        cboPos = new ComboBox();
        BtnInitDB = new Button();
        BtnServices = new Button();
        BtnInstallTunnel = new Button();
        BtnStartTunnel = new Button();
        BtnInstallJalsanix = new Button();
        BtnStartJalsanix = new Button();
        BtnUpdate = new Button();
        BtnBackendTester = new Button();
        BtnTransactionLogs = new Button();
        chkForceUpd = new CheckBox();
        ((System.ComponentModel.ISupportInitialize)NudInitPort).BeginInit();
        ((System.ComponentModel.ISupportInitialize)NudVtasPort).BeginInit();
        SuspendLayout();

        TxbIP.Location = new Point(157, 80);
        TxbIP.Name = "TxbIP";
        TxbIP.Size = new Size(100, 20);
        TxbIP.TabIndex = 0;

        Label1.AutoSize = true;
        Label1.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label1.Location = new Point(126, 83);
        Label1.Name = "Label1";
        Label1.Size = new Size(25, 13);
        Label1.TabIndex = 14;
        Label1.Text = "IP:";

        Label2.AutoSize = true;
        Label2.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label2.Location = new Point(96, 109);
        Label2.Name = "Label2";
        Label2.Size = new Size(55, 13);
        Label2.TabIndex = 16;
        Label2.Text = "TIMEOUT:";

        TxbTimeout.Location = new Point(157, 106);
        TxbTimeout.Name = "TxbTimeout";
        TxbTimeout.KeyPress += NumericOnly_KeyPress;
        TxbTimeout.Size = new Size(100, 20);
        TxbTimeout.TabIndex = 15;

        Label3.AutoSize = true;
        Label3.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label3.Location = new Point(24, 135);
        Label3.Name = "Label3";
        Label3.Size = new Size(127, 13);
        Label3.TabIndex = 18;
        Label3.Text = "Negocio Pesos (484):";

        TxbNegocioPesos.Location = new Point(157, 132);
        TxbNegocioPesos.Name = "TxbNegocioPesos";
        TxbNegocioPesos.Size = new Size(100, 20);
        TxbNegocioPesos.TabIndex = 17;

        Label4.AutoSize = true;
        Label4.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label4.Location = new Point(12, 161);
        Label4.Name = "Label4";
        Label4.Size = new Size(139, 13);
        Label4.TabIndex = 20;
        Label4.Text = "Negocio Dolares (840):";

        TxbNegocioDolares.Location = new Point(157, 158);
        TxbNegocioDolares.Name = "TxbNegocioDolares";
        TxbNegocioDolares.Size = new Size(100, 20);
        TxbNegocioDolares.TabIndex = 19;

        Label5.AutoSize = true;
        Label5.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label5.Location = new Point(90, 187);
        Label5.Name = "Label5";
        Label5.Size = new Size(61, 13);
        Label5.TabIndex = 22;
        Label5.Text = "SocketIP:";

        TxbSocketIP.Location = new Point(157, 184);
        TxbSocketIP.Name = "TxbSocketIP";
        TxbSocketIP.Size = new Size(100, 20);
        TxbSocketIP.TabIndex = 21;

        Label6.AutoSize = true;
        Label6.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label6.Location = new Point(66, 213);
        Label6.Name = "Label6";
        Label6.Size = new Size(85, 13);
        Label6.TabIndex = 24;
        Label6.Text = "HTTP Address:";

        TxbHTTPAddress.Location = new Point(157, 210);
        TxbHTTPAddress.Name = "TxbHTTPAddress";
        TxbHTTPAddress.Size = new Size(100, 20);
        TxbHTTPAddress.TabIndex = 23;

        Label7.AutoSize = true;
        Label7.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label7.Location = new Point(78, 239);
        Label7.Name = "Label7";
        Label7.Size = new Size(73, 13);
        Label7.TabIndex = 26;
        Label7.Text = "Puerto COM:";

        TxbTerminalCOM.Location = new Point(157, 236);
        TxbTerminalCOM.Name = "TxbTerminalCOM";
        TxbTerminalCOM.Size = new Size(100, 20);
        TxbTerminalCOM.TabIndex = 25;

        Label9.AutoSize = true;
        Label9.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label9.Location = new Point(470, 86);
        Label9.Name = "Label9";
        Label9.Size = new Size(49, 13);
        Label9.TabIndex = 30;
        Label9.Text = "Puerto:";

        TxbPuerto.Location = new Point(525, 83);
        TxbPuerto.Name = "TxbPuerto";
        TxbPuerto.KeyPress += NumericOnly_KeyPress;
        TxbPuerto.Size = new Size(49, 20);
        TxbPuerto.TabIndex = 29;

        Label10.AutoSize = true;
        Label10.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label10.Location = new Point(476, 112);
        Label10.Name = "Label10";
        Label10.Size = new Size(43, 13);
        Label10.TabIndex = 32;
        Label10.Text = "Llave:";
        Label10.Click += Label10_Click;

        TxbLlave.Location = new Point(525, 109);
        TxbLlave.Name = "TxbLlave";
        TxbLlave.Size = new Size(224, 20);
        TxbLlave.TabIndex = 31;
        TxbLlave.UseSystemPasswordChar = true;

        Label11.AutoSize = true;
        Label11.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label11.Location = new Point(386, 138);
        Label11.Name = "Label11";
        Label11.Size = new Size(133, 13);
        Label11.TabIndex = 34;
        Label11.Text = "Terminal Pesos (484):";

        TxbTerminalPesos.Location = new Point(525, 135);
        TxbTerminalPesos.Name = "TxbTerminalPesos";
        TxbTerminalPesos.Size = new Size(100, 20);
        TxbTerminalPesos.TabIndex = 33;

        Label12.AutoSize = true;
        Label12.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label12.Location = new Point(374, 164);
        Label12.Name = "Label12";
        Label12.Size = new Size(145, 13);
        Label12.TabIndex = 36;
        Label12.Text = "Terminal Dolares (840):";

        TxbTerminalDolares.Location = new Point(525, 161);
        TxbTerminalDolares.Name = "TxbTerminalDolares";
        TxbTerminalDolares.Size = new Size(100, 20);
        TxbTerminalDolares.TabIndex = 35;

        Label13.AutoSize = true;
        Label13.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label13.Location = new Point(440, 190);
        Label13.Name = "Label13";
        Label13.Size = new Size(79, 13);
        Label13.TabIndex = 38;
        Label13.Text = "Socket Port:";

        TxbSocketPort.Location = new Point(525, 187);
        TxbSocketPort.Name = "TxbSocketPort";
        TxbSocketPort.KeyPress += NumericOnly_KeyPress;
        TxbSocketPort.Size = new Size(100, 20);
        TxbSocketPort.TabIndex = 37;

        Label14.AutoSize = true;
        Label14.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label14.Location = new Point(452, 216);
        Label14.Name = "Label14";
        Label14.Size = new Size(67, 13);
        Label14.TabIndex = 40;
        Label14.Text = "HTTP Port:";

        TxbHTTPPort.Location = new Point(525, 213);
        TxbHTTPPort.Name = "TxbHTTPPort";
        TxbHTTPPort.KeyPress += NumericOnly_KeyPress;
        TxbHTTPPort.Size = new Size(100, 20);
        TxbHTTPPort.TabIndex = 39;

        Label8.AutoSize = true;
        Label8.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label8.Location = new Point(165, 351);
        Label8.Name = "Label8";
        Label8.Size = new Size(37, 13);
        Label8.TabIndex = 44;
        Label8.Text = "Port:";

        TxbPuerto_2.Location = new Point(208, 348);
        TxbPuerto_2.Name = "TxbPuerto_2";
        TxbPuerto_2.KeyPress += NumericOnly_KeyPress;
        TxbPuerto_2.Size = new Size(49, 20);
        TxbPuerto_2.TabIndex = 43;
        TxbPuerto_2.Text = "11000";

        Label15.AutoSize = true;
        Label15.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label15.Location = new Point(15, 351);
        Label15.Name = "Label15";
        Label15.Size = new Size(25, 13);
        Label15.TabIndex = 42;
        Label15.Text = "IP:";

        TxbIp_2.Location = new Point(46, 348);
        TxbIp_2.Name = "TxbIp_2";
        TxbIp_2.Size = new Size(95, 20);
        TxbIp_2.TabIndex = 41;
        TxbIp_2.Text = "127.0.0.1";

        BtnGrabarConfiguracion.Location = new Point(682, 47);
        BtnGrabarConfiguracion.Name = "BtnGrabarConfiguracion";
        BtnGrabarConfiguracion.Size = new Size(75, 23);
        BtnGrabarConfiguracion.TabIndex = 120;
        BtnGrabarConfiguracion.Text = "Grabar Configuracion Stunnel";
        BtnGrabarConfiguracion.UseVisualStyleBackColor = true;
        BtnGrabarConfiguracion.Visible = false;
        BtnGrabarConfiguracion.Click += BtnGrabarConfiguracion_Click;

        BtnMostrarConfiguracion.Location = new Point(662, 11);
        BtnMostrarConfiguracion.Name = "BtnMostrarConfiguracion";
        BtnMostrarConfiguracion.Size = new Size(95, 49);
        BtnMostrarConfiguracion.TabIndex = 46;
        BtnMostrarConfiguracion.Text = "Leer Configuracion Stunnel";
        BtnMostrarConfiguracion.UseVisualStyleBackColor = true;
        BtnMostrarConfiguracion.Visible = false;
        BtnMostrarConfiguracion.Click += BtnMostrarConfiguracion_Click;

        Label18.AutoSize = true;
        Label18.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label18.Location = new Point(78, 299);
        Label18.Name = "Label18";
        Label18.Size = new Size(73, 13);
        Label18.TabIndex = 54;
        Label18.Text = "Contraseña:";
        Label18.Click += Label18_Click;

        TxbContraseña.Location = new Point(157, 296);
        TxbContraseña.Name = "TxbContraseña";
        TxbContraseña.Size = new Size(100, 20);
        TxbContraseña.TabIndex = 53;
        TxbContraseña.UseSystemPasswordChar = true;

        Label19.AutoSize = true;
        Label19.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label19.Location = new Point(96, 273);
        Label19.Name = "Label19";
        Label19.Size = new Size(55, 13);
        Label19.TabIndex = 52;
        Label19.Text = "Usuario:";

        TxbUsuario.Location = new Point(157, 270);
        TxbUsuario.Name = "TxbUsuario";
        TxbUsuario.Size = new Size(100, 20);
        TxbUsuario.TabIndex = 51;

        Label16.AutoSize = true;
        Label16.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label16.Location = new Point(428, 268);
        Label16.Name = "Label16";
        Label16.Size = new Size(91, 13);
        Label16.TabIndex = 58;
        Label16.Text = "Puerto_Update:";

        TxbPuertoUpdate.Location = new Point(525, 265);
        TxbPuertoUpdate.Name = "TxbPuertoUpdate";
        TxbPuertoUpdate.KeyPress += NumericOnly_KeyPress;
        TxbPuertoUpdate.Size = new Size(100, 20);
        TxbPuertoUpdate.TabIndex = 57;

        Label17.AutoSize = true;
        Label17.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label17.Location = new Point(458, 242);
        Label17.Name = "Label17";
        Label17.Size = new Size(61, 13);
        Label17.TabIndex = 56;
        Label17.Text = "Cashback:";

        TxbCashback.Location = new Point(525, 239);
        TxbCashback.Name = "TxbCashback";
        TxbCashback.Size = new Size(100, 20);
        TxbCashback.TabIndex = 55;

        BtnInicializarPinpad.Location = new Point(662, 296);
        BtnInicializarPinpad.Name = "BtnInicializarPinpad";
        BtnInicializarPinpad.Size = new Size(95, 49);
        BtnInicializarPinpad.TabIndex = 59;
        BtnInicializarPinpad.Text = "Inicializar Pinpad Stunnel";
        BtnInicializarPinpad.UseVisualStyleBackColor = true;
        BtnInicializarPinpad.Click += BtnInicializarPinpad_Click;

        Label20.AutoSize = true;
        Label20.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label20.Location = new Point(9, 446);
        Label20.Name = "Label20";
        Label20.Size = new Size(97, 13);
        Label20.TabIndex = 61;
        Label20.Text = "Trama a Enviar:";

        TxbTrama.Location = new Point(12, 462);
        TxbTrama.Multiline = true;
        TxbTrama.Name = "TxbTrama";
        TxbTrama.ReadOnly = true;
        TxbTrama.Size = new Size(745, 52);
        TxbTrama.TabIndex = 60;

        Label21.AutoSize = true;
        Label21.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label21.Location = new Point(9, 519);
        Label21.Name = "Label21";
        Label21.Size = new Size(67, 13);
        Label21.TabIndex = 63;
        Label21.Text = "Respuesta:";

        TxbRespuesta.Location = new Point(12, 535);
        TxbRespuesta.Multiline = true;
        TxbRespuesta.Name = "TxbRespuesta";
        TxbRespuesta.ReadOnly = true;
        TxbRespuesta.Size = new Size(745, 111);
        TxbRespuesta.TabIndex = 62;

        Label22.AutoSize = true;
        Label22.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label22.Location = new Point(122, 47);
        Label22.Name = "Label22";
        Label22.Size = new Size(85, 13);
        Label22.TabIndex = 65;
        Label22.Text = "Terminal POS:";

        BtnLeerBD.Location = new Point(270, 296);
        BtnLeerBD.Name = "BtnLeerBD";
        BtnLeerBD.Size = new Size(95, 49);
        BtnLeerBD.TabIndex = 67;
        BtnLeerBD.Text = "Leer Configuracion";
        BtnLeerBD.UseVisualStyleBackColor = true;
        BtnLeerBD.Click += BtnLeerBD_Click;

        BtnGrabarBD.Location = new Point(368, 296);
        BtnGrabarBD.Name = "BtnGrabarBD";
        BtnGrabarBD.Size = new Size(95, 49);
        BtnGrabarBD.TabIndex = 66;
        BtnGrabarBD.Text = "Grabar Configuracion";
        BtnGrabarBD.UseVisualStyleBackColor = true;
        BtnGrabarBD.Click += BtnGrabarBD_Click;

        Label23.AutoSize = true;
        Label23.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label23.Location = new Point(653, 268);
        Label23.Name = "Label23";
        Label23.Size = new Size(49, 13);
        Label23.TabIndex = 82;
        Label23.Text = "Cajero:";
        Label23.Visible = false;

        TxbCajero.Location = new Point(708, 265);
        TxbCajero.Name = "TxbCajero";
        TxbCajero.Size = new Size(34, 20);
        TxbCajero.TabIndex = 81;
        TxbCajero.TextAlign = HorizontalAlignment.Center;
        TxbCajero.Visible = false;

        BtnPrueba.Location = new Point(466, 296);
        BtnPrueba.Name = "BtnPrueba";
        BtnPrueba.Size = new Size(95, 49);
        BtnPrueba.TabIndex = 83;
        BtnPrueba.Text = "Pruebas / Manual";
        BtnPrueba.UseVisualStyleBackColor = true;
        BtnPrueba.Click += BtnPrueba_Click;

        Label24.AutoSize = true;
        Label24.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label24.Location = new Point(60, 325);
        Label24.Name = "Label24";
        Label24.Size = new Size(91, 13);
        Label24.TabIndex = 85;
        Label24.Text = "Timeout Tunel:";

        TxbTunnelTimeout.Location = new Point(157, 322);
        TxbTunnelTimeout.Name = "TxbTunnelTimeout";
        TxbTunnelTimeout.KeyPress += NumericOnly_KeyPress;
        TxbTunnelTimeout.Size = new Size(100, 20);
        TxbTunnelTimeout.TabIndex = 84;

        lblEnv.Location = new Point(492, 47);
        lblEnv.Name = "lblEnv";
        lblEnv.Size = new Size(175, 13);
        lblEnv.TabIndex = 86;

        Label25.AutoSize = true;
        Label25.Font = new Font("Consolas", 6.75F);
        Label25.Location = new Point(612, 649);
        Label25.Name = "Label25";
        Label25.Size = new Size(145, 10);
        Label25.TabIndex = 87;
        Label25.Text = "C:\\JalsanixDocs\\Pdv\\EvoCfg.dat";

        Label26.AutoSize = true;
        Label26.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label26.Location = new Point(48, 17);
        Label26.Name = "Label26";
        Label26.Size = new Size(103, 13);
        Label26.TabIndex = 89;
        Label26.Text = "Instancia BDPdv:";

        TxbInstancia.Location = new Point(157, 14);
        TxbInstancia.Name = "TxbInstancia";
        TxbInstancia.Size = new Size(330, 20);
        TxbInstancia.TabIndex = 88;

        CboAmb.DropDownStyle = ComboBoxStyle.DropDownList;
        CboAmb.FormattingEnabled = true;
        CboAmb.Items.AddRange(new object[] { "Produccion", "Pruebas" });
        CboAmb.Location = new Point(567, 14);
        CboAmb.Name = "CboAmb";
        CboAmb.SelectedIndexChanged += CboAmb_SelectedIndexChanged;
        CboAmb.Size = new Size(100, 21);
        CboAmb.TabIndex = 93;

        LblJalsanixStatus.AutoSize = true;
        LblJalsanixStatus.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        LblJalsanixStatus.Location = new Point(209, 408);
        LblJalsanixStatus.Name = "LblJalsanixStatus";
        LblJalsanixStatus.Size = new Size(151, 13);
        LblJalsanixStatus.TabIndex = 94;
        LblJalsanixStatus.Text = "Servicio Pagos Jalsanix: -";

        LblStunnelStatus.AutoSize = true;
        LblStunnelStatus.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        LblStunnelStatus.Location = new Point(215, 424);
        LblStunnelStatus.Name = "LblStunnelStatus";
        LblStunnelStatus.Size = new Size(145, 13);
        LblStunnelStatus.TabIndex = 95;
        LblStunnelStatus.Text = "Servicio Stunnel Evo: -";

        LblRelayStatus.AutoSize = true;
        LblRelayStatus.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        LblRelayStatus.Location = new Point(227, 442);
        LblRelayStatus.Name = "LblRelayStatus";
        LblRelayStatus.Size = new Size(133, 13);
        LblRelayStatus.TabIndex = 115;
        LblRelayStatus.Text = "Servicio Relay Evo: -";

        LblMockStatus.AutoSize = true;
        LblMockStatus.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        LblMockStatus.Location = new Point(452, 67);
        LblMockStatus.Name = "LblMockStatus";
        LblMockStatus.Size = new Size(79, 13);
        LblMockStatus.TabIndex = 96;
        LblMockStatus.Text = "Modo Mock: -";

        ChkTunnelPort.Location = new Point(631, 135);
        ChkTunnelPort.Name = "ChkTunnelPort";
        ChkTunnelPort.Size = new Size(126, 59);
        ChkTunnelPort.TabIndex = 97;
        ChkTunnelPort.Text = "Modificar Puerto Stunnel p/pinpad en Testing";
        ChkTunnelPort.UseVisualStyleBackColor = true;

        Label27.AutoSize = true;
        Label27.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label27.Location = new Point(635, 203);
        Label27.Name = "Label27";
        Label27.Size = new Size(55, 13);
        Label27.TabIndex = 99;
        Label27.Text = "InitPad:";

        Label28.AutoSize = true;
        Label28.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label28.Location = new Point(641, 230);
        Label28.Name = "Label28";
        Label28.Size = new Size(49, 13);
        Label28.TabIndex = 101;
        Label28.Text = "Ventas:";

        NudInitPort.Enabled = false;
        NudInitPort.Location = new Point(696, 200);
        NudInitPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
        NudInitPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        NudInitPort.Name = "NudInitPort";
        NudInitPort.ReadOnly = true;
        NudInitPort.Size = new Size(53, 20);
        NudInitPort.TabIndex = 102;
        NudInitPort.Value = new decimal(new int[] { 30171, 0, 0, 0 });

        NudVtasPort.Enabled = false;
        NudVtasPort.Location = new Point(696, 228);
        NudVtasPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
        NudVtasPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        NudVtasPort.Name = "NudVtasPort";
        NudVtasPort.ReadOnly = true;
        NudVtasPort.Size = new Size(53, 20);
        NudVtasPort.TabIndex = 103;
        NudVtasPort.Value = new decimal(new int[] { 30173, 0, 0, 0 });

        Label29.AutoSize = true;
        Label29.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
        Label29.Location = new Point(67, 377);
        Label29.Name = "Label29";
        Label29.Size = new Size(121, 13);
        Label29.TabIndex = 105;
        Label29.Text = "Limite Contactless:";

        TxbCvmLimit.Location = new Point(194, 374);
        TxbCvmLimit.Name = "TxbCvmLimit";
        TxbCvmLimit.KeyPress += DecimalOnly_KeyPress;
        TxbCvmLimit.Size = new Size(63, 20);
        TxbCvmLimit.TabIndex = 104;
        TxbCvmLimit.Text = "250.00";
        TxbCvmLimit.TextAlign = HorizontalAlignment.Right;

        ChkDebug.AutoSize = true;
        ChkDebug.Location = new Point(606, 85);
        ChkDebug.Name = "ChkDebug";
        ChkDebug.Size = new Size(116, 17);
        ChkDebug.TabIndex = 106;
        ChkDebug.Text = "Bitacoras Debug";
        ChkDebug.UseVisualStyleBackColor = true;

        btnSaveCfg.Location = new Point(493, 14);
        btnSaveCfg.Name = "btnSaveCfg";
        btnSaveCfg.Size = new Size(63, 21);
        btnSaveCfg.TabIndex = 107;
        btnSaveCfg.Text = "Grabar";
        btnSaveCfg.UseVisualStyleBackColor = true;
        btnSaveCfg.Click += btnSaveCfg_Click;

        BtnLabels.Location = new Point(270, 351);
        BtnLabels.Name = "BtnLabels";
        BtnLabels.Size = new Size(95, 49);
        BtnLabels.TabIndex = 108;
        BtnLabels.Text = "Etiquetas";
        BtnLabels.UseVisualStyleBackColor = true;
        BtnLabels.Click += BtnLabels_Click;

        cboPos.DrawMode = DrawMode.OwnerDrawFixed;
        cboPos.DropDownStyle = ComboBoxStyle.DropDownList;
        cboPos.DropDownWidth = 150;
        cboPos.Font = new Font("Consolas", 9.75F);
        cboPos.FormattingEnabled = true;
        cboPos.Items.AddRange(new object[] { "00 - Terminal 00" });
        cboPos.Location = new Point(213, 42);
        cboPos.Name = "cboPos";
        cboPos.Size = new Size(44, 24);
        cboPos.TabIndex = 110;
        cboPos.DrawItem += cboPos_DrawItem;
        cboPos.SelectedIndexChanged += cboPos_SelectedIndexChanged;

        BtnInitDB.Location = new Point(280, 42);
        BtnInitDB.Name = "BtnInitDB";
        BtnInitDB.Size = new Size(100, 24);
        BtnInitDB.TabIndex = 111;
        BtnInitDB.Text = "Inicializar BD";
        BtnInitDB.UseVisualStyleBackColor = true;
        BtnInitDB.Click += BtnInitDB_Click;

        BtnServices.Location = new Point(368, 351);
        BtnServices.Name = "BtnServices";
        BtnServices.Size = new Size(95, 49);
        BtnServices.TabIndex = 112;
        BtnServices.Text = "Servicios";
        BtnServices.UseVisualStyleBackColor = true;
        BtnServices.Click += BtnService_Click;

        BtnInstallTunnel.Location = new Point(466, 351);
        BtnInstallTunnel.Name = "BtnInstallTunnel";
        BtnInstallTunnel.Size = new Size(95, 49);
        BtnInstallTunnel.TabIndex = 113;
        BtnInstallTunnel.Text = "Instalar Servicio Stunnel";
        BtnInstallTunnel.UseVisualStyleBackColor = true;
        BtnInstallTunnel.Click += BtnInstallTunnel_Click;

        BtnStartTunnel.Location = new Point(564, 406);
        BtnStartTunnel.Name = "BtnStartTunnel";
        BtnStartTunnel.Size = new Size(95, 49);
        BtnStartTunnel.TabIndex = 118;
        BtnStartTunnel.Text = "Iniciar Servicio Stunnel";
        BtnStartTunnel.UseVisualStyleBackColor = true;
        BtnStartTunnel.Click += BtnStartTunnel_Click;

        BtnInstallJalsanix.Location = new Point(564, 351);
        BtnInstallJalsanix.Name = "BtnInstallJalsanix";
        BtnInstallJalsanix.Size = new Size(95, 49);
        BtnInstallJalsanix.TabIndex = 116;
        BtnInstallJalsanix.Text = "Instalar Servicio Pagos";
        BtnInstallJalsanix.UseVisualStyleBackColor = true;
        BtnInstallJalsanix.Click += BtnInstallJalsanix_Click;

        BtnStartJalsanix.Location = new Point(662, 406);
        BtnStartJalsanix.Name = "BtnStartJalsanix";
        BtnStartJalsanix.Size = new Size(95, 49);
        BtnStartJalsanix.TabIndex = 117;
        BtnStartJalsanix.Text = "Iniciar Servicio Pagos";
        BtnStartJalsanix.UseVisualStyleBackColor = true;
        BtnStartJalsanix.Click += BtnStartJalsanix_Click;

        BtnUpdate.Location = new Point(662, 351);
        BtnUpdate.Name = "BtnUpdate";
        BtnUpdate.Size = new Size(95, 49);
        BtnUpdate.TabIndex = 119;
        BtnUpdate.Text = "Actualizar";
        BtnUpdate.UseVisualStyleBackColor = true;
        BtnUpdate.Click += BtnUpdate_Click;

        BtnBackendTester.Location = new Point(564, 296);
        BtnBackendTester.Name = "BtnBackendTester";
        BtnBackendTester.Size = new Size(95, 49);
        BtnBackendTester.TabIndex = 121;
        BtnBackendTester.Text = "Tester Backend";
        BtnBackendTester.UseVisualStyleBackColor = true;
        BtnBackendTester.Click += BtnBackendTester_Click;

        BtnTransactionLogs.Location = new Point(270, 241);
        BtnTransactionLogs.Name = "BtnTransactionLogs";
        BtnTransactionLogs.Size = new Size(95, 49);
        BtnTransactionLogs.TabIndex = 122;
        BtnTransactionLogs.Text = "Bitacora Txns";
        BtnTransactionLogs.UseVisualStyleBackColor = true;
        BtnTransactionLogs.Click += BtnTransactionLogs_Click;

        chkForceUpd.AutoSize = true;
        chkForceUpd.Location = new Point(740, 383);
        chkForceUpd.Name = "chkForceUpd";
        chkForceUpd.Size = new Size(15, 14);
        chkForceUpd.TabIndex = 123;
        chkForceUpd.UseVisualStyleBackColor = true;

        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new Size(768, 663);
        Controls.Add(chkForceUpd);
        Controls.Add(BtnTransactionLogs);
        Controls.Add(BtnBackendTester);
        Controls.Add(BtnUpdate);
        Controls.Add(BtnStartJalsanix);
        Controls.Add(BtnInstallJalsanix);
        Controls.Add(BtnStartTunnel);
        Controls.Add(BtnInstallTunnel);
        Controls.Add(BtnServices);
        Controls.Add(cboPos);
        Controls.Add(BtnInitDB);
        Controls.Add(BtnLabels);
        Controls.Add(btnSaveCfg);
        Controls.Add(ChkDebug);
        Controls.Add(Label29);
        Controls.Add(TxbCvmLimit);
        Controls.Add(NudVtasPort);
        Controls.Add(NudInitPort);
        Controls.Add(Label28);
        Controls.Add(Label27);
        Controls.Add(ChkTunnelPort);
        Controls.Add(LblMockStatus);
        Controls.Add(LblRelayStatus);
        Controls.Add(LblStunnelStatus);
        Controls.Add(LblJalsanixStatus);
        Controls.Add(CboAmb);
        Controls.Add(Label26);
        Controls.Add(TxbInstancia);
        Controls.Add(Label25);
        Controls.Add(lblEnv);
        Controls.Add(Label24);
        Controls.Add(TxbTunnelTimeout);
        Controls.Add(BtnPrueba);
        Controls.Add(Label23);
        Controls.Add(TxbCajero);
        Controls.Add(BtnLeerBD);
        Controls.Add(BtnGrabarBD);
        Controls.Add(Label22);
        Controls.Add(Label21);
        Controls.Add(TxbRespuesta);
        Controls.Add(Label20);
        Controls.Add(TxbTrama);
        Controls.Add(BtnInicializarPinpad);
        Controls.Add(Label16);
        Controls.Add(TxbPuertoUpdate);
        Controls.Add(Label17);
        Controls.Add(TxbCashback);
        Controls.Add(Label18);
        Controls.Add(TxbContraseña);
        Controls.Add(Label19);
        Controls.Add(TxbUsuario);
        Controls.Add(BtnGrabarConfiguracion);
        Controls.Add(Label8);
        Controls.Add(TxbPuerto_2);
        Controls.Add(Label15);
        Controls.Add(TxbIp_2);
        Controls.Add(Label14);
        Controls.Add(TxbHTTPPort);
        Controls.Add(Label13);
        Controls.Add(TxbSocketPort);
        Controls.Add(Label12);
        Controls.Add(TxbTerminalDolares);
        Controls.Add(Label11);
        Controls.Add(TxbTerminalPesos);
        Controls.Add(Label10);
        Controls.Add(TxbLlave);
        Controls.Add(Label9);
        Controls.Add(TxbPuerto);
        Controls.Add(Label7);
        Controls.Add(TxbTerminalCOM);
        Controls.Add(Label6);
        Controls.Add(TxbHTTPAddress);
        Controls.Add(Label5);
        Controls.Add(TxbSocketIP);
        Controls.Add(Label4);
        Controls.Add(TxbNegocioDolares);
        Controls.Add(Label3);
        Controls.Add(TxbNegocioPesos);
        Controls.Add(Label2);
        Controls.Add(TxbTimeout);
        Controls.Add(Label1);
        Controls.Add(TxbIP);
        Controls.Add(BtnMostrarConfiguracion);
        Font = new Font("Consolas", 8.25F);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FrmConfiguracion";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Configuracion Evo Payments";
        ((System.ComponentModel.ISupportInitialize)NudInitPort).EndInit();
        ((System.ComponentModel.ISupportInitialize)NudVtasPort).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
