/*
 * Shows the status of the payments Windows service and of the stunnel/relay pair, and starts or
 * stops each through the injected JalsanixService and StunnelService. UpdateStatus runs on load,
 * after every start or stop (through ShowResult) and on "Actualizar", so the labels show the
 * service state as it stands after the last action. The tunnel counts as one unit: its buttons act
 * on both services, and its label turns green only when both are running.
 */
using System.ServiceProcess;
using Jalsanix.Payments.Configurator.Evo.Services;
using Jalsanix.Payments.Providers.Evo.Services;

namespace Jalsanix.Payments.Configurator.Evo;

/// <summary>
/// "Servicios": status of the payments service and of the tunnel (stunnel + relay), with start and
/// stop for each. FrmConfiguracion refreshes its own status labels when this dialog closes.
/// </summary>
public class FrmServiceConfig : Form
{
    private readonly StunnelService _stunnelService;
    private readonly JalsanixService _jalsanixService;

    public FrmServiceConfig(StunnelService stunnelService, JalsanixService jalsanixService)
    {
        InitializeComponent();
        _stunnelService = stunnelService;
        _jalsanixService = jalsanixService;
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        UpdateStatus();
    }

    /// <summary>
    /// A null Status means the service is missing or the host has no service control manager, and
    /// it shows as "No instalado". Otherwise the enum name is shown, for example "Running" or
    /// "Stopped".
    /// </summary>
    private static string StatusText(ServiceActionResult result) => result.Status.HasValue ? result.Status.Value.ToString() : "No instalado";

    private void UpdateStatus()
    {
        var jalsanix = _jalsanixService.GetStatus();
        LblJalsanix.Text = $"Pagos Jalsanix ({_jalsanixService.GetServiceName()}): {StatusText(jalsanix)}";
        LblJalsanix.ForeColor = jalsanix.Status == ServiceControllerStatus.Running ? Color.Green : Color.Red;

        var stunnel = _stunnelService.GetStunnelStatus();
        var relay = _stunnelService.GetRelayStatus();
        LblTunnel.Text = $"Stunnel: {StatusText(stunnel)} / Relay: {StatusText(relay)}";
        // Green needs both services Running. For example, stunnel Running with the relay Stopped
        // gives red.
        LblTunnel.ForeColor = stunnel.Status == ServiceControllerStatus.Running && relay.Status == ServiceControllerStatus.Running ? Color.Green : Color.Red;
    }

    /// <summary>
    /// The action's message stays in LblResult while the labels are re-read, so a failed start
    /// shows both the error and the unchanged status.
    /// </summary>
    private void ShowResult(ServiceActionResult result)
    {
        LblResult.Text = result.Message;
        UpdateStatus();
    }

    private void BtnStartJalsanix_Click(object sender, EventArgs e) => ShowResult(_jalsanixService.Start());

    private void BtnStopJalsanix_Click(object sender, EventArgs e) => ShowResult(_jalsanixService.Stop());

    /// <summary>
    /// StunnelService.Start starts the relay first and returns at once if that fails, so stunnel is
    /// not started without it.
    /// </summary>
    private void BtnStartTunnel_Click(object sender, EventArgs e) => ShowResult(_stunnelService.Start());

    private void BtnStopTunnel_Click(object sender, EventArgs e) => ShowResult(_stunnelService.Stop());

    private void BtnRefresh_Click(object sender, EventArgs e) => UpdateStatus();

    private Label LblJalsanix;
    private Label LblTunnel;
    private Label LblResult;
    private Button BtnStartJalsanix;
    private Button BtnStopJalsanix;
    private Button BtnStartTunnel;
    private Button BtnStopTunnel;
    private Button BtnRefresh;
    /// <summary>
    /// BtnClose has no click handler; its DialogResult.OK closes the modal dialog, and AcceptButton
    /// ties Enter to it.
    /// </summary>
    private Button BtnClose;

    private void InitializeComponent()
    {
        LblJalsanix = new Label();
        LblTunnel = new Label();
        LblResult = new Label();
        BtnStartJalsanix = new Button();
        BtnStopJalsanix = new Button();
        BtnStartTunnel = new Button();
        BtnStopTunnel = new Button();
        BtnRefresh = new Button();
        BtnClose = new Button();
        SuspendLayout();

        LblJalsanix.Location = new Point(12, 17);
        LblJalsanix.Size = new Size(330, 18);
        LblJalsanix.Text = "Servicio Pagos Jalsanix: -";

        BtnStartJalsanix.Location = new Point(350, 12);
        BtnStartJalsanix.Size = new Size(80, 25);
        BtnStartJalsanix.Text = "Iniciar";
        BtnStartJalsanix.Click += BtnStartJalsanix_Click;

        BtnStopJalsanix.Location = new Point(435, 12);
        BtnStopJalsanix.Size = new Size(80, 25);
        BtnStopJalsanix.Text = "Detener";
        BtnStopJalsanix.Click += BtnStopJalsanix_Click;

        LblTunnel.Location = new Point(12, 52);
        LblTunnel.Size = new Size(330, 18);
        LblTunnel.Text = "Stunnel: - / Relay: -";

        BtnStartTunnel.Location = new Point(350, 47);
        BtnStartTunnel.Size = new Size(80, 25);
        BtnStartTunnel.Text = "Iniciar";
        BtnStartTunnel.Click += BtnStartTunnel_Click;

        BtnStopTunnel.Location = new Point(435, 47);
        BtnStopTunnel.Size = new Size(80, 25);
        BtnStopTunnel.Text = "Detener";
        BtnStopTunnel.Click += BtnStopTunnel_Click;

        LblResult.Location = new Point(12, 87);
        LblResult.Size = new Size(503, 36);

        BtnRefresh.Location = new Point(350, 128);
        BtnRefresh.Size = new Size(80, 25);
        BtnRefresh.Text = "Actualizar";
        BtnRefresh.Click += BtnRefresh_Click;

        BtnClose.DialogResult = DialogResult.OK;
        BtnClose.Location = new Point(435, 128);
        BtnClose.Size = new Size(80, 25);
        BtnClose.Text = "Cerrar";

        AcceptButton = BtnClose;
        ClientSize = new Size(527, 165);
        Controls.Add(LblJalsanix);
        Controls.Add(BtnStartJalsanix);
        Controls.Add(BtnStopJalsanix);
        Controls.Add(LblTunnel);
        Controls.Add(BtnStartTunnel);
        Controls.Add(BtnStopTunnel);
        Controls.Add(LblResult);
        Controls.Add(BtnRefresh);
        Controls.Add(BtnClose);
        Font = new Font("Consolas", 8.25F);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FrmServiceConfig";
        StartPosition = FormStartPosition.CenterParent;
        Text = "Servicios";
        ResumeLayout(false);
    }
}
