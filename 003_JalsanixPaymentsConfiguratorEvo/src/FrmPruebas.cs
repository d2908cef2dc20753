/*
 * A Windows Forms test screen for pinpad operations: sale or lookup, cancellation, reprint and
 * pinpad initialization, all through EvoActionsService, with ConfiguratorEvoAppService supplying
 * local and remote terminal settings and taking folio updates. On load it seeds random folio and
 * account values, fills terminal and cashier from the local config, and fetches the remote
 * settings for that terminal. Typing a two-digit terminal fetches them again. Each operation
 * handler parses form fields, awaits the service and hands the response to DisplayResponse, which
 * reports it and can open a JSON view. The controls themselves hold all the state shared between
 * handlers.
 */
#pragma warning disable CS8618, CS8625

using Jalsanix.Payments.Configurator.Evo.Services;
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading.Tasks;

namespace Jalsanix.Payments.Configurator.Evo
{
    public class FrmPruebas : Form
    {
        /// <summary>
        /// Supplies the local config, the remote per-terminal settings and the folio update after a
        /// sale.
        /// </summary>
        private readonly ConfiguratorEvoAppService _appService;
        /// <summary>
        /// Runs every pinpad operation this form offers and returns the response that
        /// DisplayResponse shows.
        /// </summary>
        private readonly EvoActionsService _evoActions;
        private readonly IServiceProvider _serviceProvider;

        public FrmPruebas(ConfiguratorEvoAppService appService, EvoActionsService evoActions, IServiceProvider serviceProvider)
        {
            InitializeComponent();
            _appService = appService;
            _evoActions = evoActions;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Setting TxbPOS below raises TxbPOS_TextChanged, so a two-character terminal also starts
        /// a fetch from that handler besides the awaited one at the end. Exceptions thrown here are
        /// discarded, so a failed local load leaves the form partly filled.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);
                GenerateRandomData();
                var local = _appService.LoadLocalConfig();
                TxbPOS.Text = local.Pos;
                TxbCajero.Text = local.Employee;

                TxbMonto.Text = 1.00m.ToString("0.00");
                TxbPropina.Text = "0.00";
                TxbNSeg.Text = "0";
                ChkData.Checked = true;

                // The environment labels and the tunnel checkbox are set before the remote fetch,
                // so they show even if that fetch fails.
                UpdateEnvUI(local.TestEnv);
                await LoadConfigAsync();
            }
            catch { }
        }

        /// <summary>
        /// Static, so every instance of the form draws from one generator.
        /// </summary>
        private static Random _random = new Random();
        /// <summary>
        /// The upper bound of Next is exclusive, giving a folio of 1–99998, an account of 1–98 and
        /// an account pointer of 1–9998.
        /// </summary>
        private void GenerateRandomData()
        {
            TxbFolio.Text = _random.Next(1, 99999).ToString();
            TxbCuenta.Text = _random.Next(1, 99).ToString();
            TxbCtaPtr.Text = _random.Next(1, 9999).ToString();
        }

        /// <summary>
        /// Any nonzero value counts as test. In production the tunnel checkbox is disabled and
        /// cleared, so BtnInit_Click then always passes false.
        /// </summary>
        private void UpdateEnvUI(int testEnv)
        {
            var isTest = testEnv != 0;
            lblEnv.Text = isTest ? "Ambiente de Pruebas" : "Ambiente de Produccion";
            ChkTunnelPort.Enabled = isTest;
            if (!isTest)
            {
                ChkTunnelPort.Checked = false;
            }
        }

        /// <summary>
        /// It looks up the typed terminal first, and only if that returns null does it offer the
        /// "00" default. If the user declines, or "00" is also missing, the four connection fields
        /// keep their current text.
        /// </summary>
        private async Task LoadConfigAsync()
        {
            try
            {
                var config = await _appService.GetRemoteConfigAsync(TxbPOS.Text);
                if (config == null)
                {
                    if (MessageBox.Show($"Terminal {TxbPOS.Text} not found. Load default (00)?", "Config Not Found", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        config = await _appService.GetRemoteConfigAsync("00");
                    }
                }

                if (config != null)
                {
                    TxbIp_2.Text = config.IP_2;
                    TxbPuerto_2.Text = config.Puerto_2;
                    TxbUsuario.Text = config.Usuario;
                    TxbContraseña.Text = config.Contraseña;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading config: " + ex.Message);
            }
        }

        /// <summary>
        /// Amount, tip and account pointer are parsed before the branch, so a bad number aborts
        /// even a lookup that does not use them. The FormatException lands in the catch below.
        /// </summary>
        private async void BtnVenta_Click(object sender, EventArgs e)
        {
            try
            {
                decimal monto = decimal.Parse(TxbMonto.Text);
                decimal propina = decimal.Parse(TxbPropina.Text);
                int ctaPtr = int.Parse(TxbCtaPtr.Text);

                var response = new Jalsanix.Payments.Abstractions.Models.EvoPaymentTransactionResponse();
                string opName = "Cargo";

                // A filled PaymentId switches the button from a sale to a lookup of a stored
                // transaction, and it must parse as a GUID.
                if (!string.IsNullOrWhiteSpace(TxbPaymentId.Text.Trim()))
                {
                    if (Guid.TryParse(TxbPaymentId.Text.Trim(), out var pId))
                    {
                        opName = "Búsqueda";
                        response = await _evoActions.GetEvoTransactionAsync(pId);
                        if (response == null)
                        {
                            MessageBox.Show("No se encontró la transacción con el ID proporcionado en evo.EvoTransaction.");
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("El PaymentId debe ser un GUID válido.");
                        return;
                    }
                }
                else
                {
                    response = await _evoActions.SaleAsync(monto, propina, TxbPOS.Text, TxbCajero.Text, TxbCuenta.Text, ctaPtr, TxbRef1.Text, TxbRef2.Text);
                }

                DisplayResponse(response, opName);

                // This also runs after a successful lookup. For example, with account pointer 42
                // and folio 1234 it calls UpdateFolioAsync(42, 1234). Fresh random values then
                // replace both fields for the next sale.
                if (response.trn_internal_respcode == 0 || 
                    response.trn_internal_respcode == -1)
                {
                    // The folio is parsed only here, so a non-numeric folio fails after the
                    // transaction has already gone through.
                    int folio = int.Parse(TxbFolio.Text);
                    await _appService.UpdateFolioAsync(ctaPtr, folio);
                    GenerateRandomData();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error en Venta: " + ex.Message);
            }
        }

        private async void BtnCancelacion_Click(object sender, EventArgs e)
        {
             try
            {
                // TxbNSeg has no key filter, so non-numeric text throws and reaches the catch.
                long ns = long.Parse(TxbNSeg.Text);
                var response = await _evoActions.CancelAsync(ns, TxbPOS.Text, TxbCajero.Text);
                DisplayResponse(response, "Cancelacion");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error en Cancelacion: " + ex.Message);
            }
        }

        private async void BtnReimpresion_Click(object sender, EventArgs e)
        {
             try
            {
                long ns = long.Parse(TxbNSeg.Text);
                var response = await _evoActions.ReprintAsync(ns, TxbPOS.Text, TxbCajero.Text);
                DisplayResponse(response, "Reimpresion");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error en Reimpresion: " + ex.Message);
            }
        }

        private async void BtnInit_Click(object sender, EventArgs e)
        {
             try
            {
                // The checkbox can be true only in the test environment (see UpdateEnvUI).
                var response = await _evoActions.InitializePinpadAsync(TxbPOS.Text, TxbCajero.Text, ChkTunnelPort.Checked);
                MessageBox.Show("Inicializacion Pinpad.\nMsg: " + response.response);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error en Inicializacion: " + ex.Message);
            }
        }

        /// <summary>
        /// It shows the code and host message, copies the contactless, FII and signature values
        /// into their boxes, and, when ChkData is checked, serializes the whole response as
        /// indented JSON. The JSON goes into a non-modal FrmData owned by this form.
        /// </summary>
        private void DisplayResponse(Jalsanix.Payments.Abstractions.Models.EvoPaymentTransactionResponse r, string opName)
        {
            MessageBox.Show($"{opName} result:\nCode: {r.trn_internal_respcode}\nMsg: {r.trn_msg_host}");
            TxbCtls.Text = r.ctlsString.Trim();
            TxbFII.Text = r.trn_fii.Trim();
            TxbFirma.Text = r.firma.Trim();

            if (ChkData.Checked)
            {
                try 
                {
                    var options = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
                    string json = System.Text.Json.JsonSerializer.Serialize(r, options);
                    var frm = new FrmData("Detalles JSON - " + opName, json);
                    frm.Show(this);
                }
                catch(Exception ex)
                {
                    MessageBox.Show("Error al generar JSON: " + ex.Message);
                }
            }
        }

        // Utils
        private async void TxbPOS_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // It fetches only at exactly two characters. Typing "0" then "1" fetches on the
                // second keystroke, and a third character, which is not blocked, fetches nothing.
                if (TxbPOS.Text.Length == 2)
                {
                    await LoadConfigAsync();
                }
            }
            catch { }
        }

        private void TxbPOS_KeyPress(object sender, KeyPressEventArgs e)
        {
             // Only digits and backspace get through, and every other key is swallowed by setting
             // Handled.
             if (!char.IsDigit(e.KeyChar) && e.KeyChar != (char)Keys.Back)
             {
                 e.Handled = true;
             }
        }

        private void TxbMonto_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // The separator comes from the current culture, matching decimal.Parse in
            // BtnVenta_Click, which also uses the current culture. The default amount set in
            // OnLoad is formatted with the current culture too.
            string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            
            if (char.IsDigit(e.KeyChar) || e.KeyChar == (char)Keys.Back)
            {
                return;
            }
            
            // One separator is allowed per text. With "12.5" in an en-US culture, a second "." is
            // rejected even if the selection holding the first would be overwritten.
            if (e.KeyChar.ToString() == decimalSeparator && !textBox.Text.Contains(decimalSeparator))
            {
                return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Same rules as TxbMonto_KeyPress: digits, backspace and a single current-culture decimal
        /// separator.
        /// </summary>
        private void TxbPropina_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            
            if (char.IsDigit(e.KeyChar) || e.KeyChar == (char)Keys.Back)
            {
                return;
            }
            
            if (e.KeyChar.ToString() == decimalSeparator && !textBox.Text.Contains(decimalSeparator))
            {
                return;
            }

            e.Handled = true;
        }

        // Designer boilerplate
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so in practice this only reaches
            // base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// It lays out the controls and wires the four button Click handlers, the KeyPress filters
        /// on terminal, amount and tip, and the terminal TextChanged. The "0" defaults it gives
        /// amount and tip are overwritten in OnLoad.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPruebas));
            this.Label18 = new System.Windows.Forms.Label();
            this.TxbContraseña = new System.Windows.Forms.TextBox();
            this.Label19 = new System.Windows.Forms.Label();
            this.TxbUsuario = new System.Windows.Forms.TextBox();
            this.BtnVenta = new System.Windows.Forms.Button();
            this.BtnCancelacion = new System.Windows.Forms.Button();
            this.Label8 = new System.Windows.Forms.Label();
            this.TxbPuerto_2 = new System.Windows.Forms.TextBox();
            this.Label15 = new System.Windows.Forms.Label();
            this.TxbIp_2 = new System.Windows.Forms.TextBox();
            this.Label1 = new System.Windows.Forms.Label();
            this.TxbPropina = new System.Windows.Forms.TextBox();
            this.Label2 = new System.Windows.Forms.Label();
            this.TxbMonto = new System.Windows.Forms.TextBox();
            this.Label3 = new System.Windows.Forms.Label();
            this.TxbNSeg = new System.Windows.Forms.TextBox();
            this.Label4 = new System.Windows.Forms.Label();
            this.TxbRef1 = new System.Windows.Forms.TextBox();
            this.Label5 = new System.Windows.Forms.Label();
            this.TxbRef2 = new System.Windows.Forms.TextBox();
            this.Label22 = new System.Windows.Forms.Label();
            this.TxbPOS = new System.Windows.Forms.TextBox();
            this.Label6 = new System.Windows.Forms.Label();
            this.TxbCuenta = new System.Windows.Forms.TextBox();
            this.Label7 = new System.Windows.Forms.Label();
            this.TxbCajero = new System.Windows.Forms.TextBox();
            this.BtnReimpresion = new System.Windows.Forms.Button();
            this.BtnInit = new System.Windows.Forms.Button();
            this.Label9 = new System.Windows.Forms.Label();
            this.TxbCtaPtr = new System.Windows.Forms.TextBox();
            this.Label10 = new System.Windows.Forms.Label();
            this.TxbFolio = new System.Windows.Forms.TextBox();
            this.lblEnv = new System.Windows.Forms.Label();
            this.ChkTunnelPort = new System.Windows.Forms.CheckBox();
            this.TxbFirma = new System.Windows.Forms.TextBox();
            this.Label11 = new System.Windows.Forms.Label();
            this.TxbFII = new System.Windows.Forms.TextBox();
            this.TxbCtls = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.TxbPaymentId = new System.Windows.Forms.TextBox();
            this.ChkData = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // Label18
            // 
            this.Label18.AutoSize = true;
            this.Label18.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label18.Location = new System.Drawing.Point(266, 90);
            this.Label18.Name = "Label18";
            this.Label18.Size = new System.Drawing.Size(73, 13);
            this.Label18.TabIndex = 58;
            this.Label18.Text = "Contraseña:";
            // 
            // TxbContraseña
            // 
            this.TxbContraseña.Location = new System.Drawing.Point(343, 87);
            this.TxbContraseña.Name = "TxbContraseña";
            this.TxbContraseña.Size = new System.Drawing.Size(100, 20);
            this.TxbContraseña.TabIndex = 57;
            this.TxbContraseña.UseSystemPasswordChar = true;
            // 
            // Label19
            // 
            this.Label19.AutoSize = true;
            this.Label19.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label19.Location = new System.Drawing.Point(284, 64);
            this.Label19.Name = "Label19";
            this.Label19.Size = new System.Drawing.Size(55, 13);
            this.Label19.TabIndex = 56;
            this.Label19.Text = "Usuario:";
            // 
            // TxbUsuario
            // 
            this.TxbUsuario.Location = new System.Drawing.Point(343, 61);
            this.TxbUsuario.Name = "TxbUsuario";
            this.TxbUsuario.Size = new System.Drawing.Size(100, 20);
            this.TxbUsuario.TabIndex = 55;
            // 
            // BtnVenta
            // 
            this.BtnVenta.Location = new System.Drawing.Point(100, 253);
            this.BtnVenta.Name = "BtnVenta";
            this.BtnVenta.Size = new System.Drawing.Size(102, 31);
            this.BtnVenta.TabIndex = 59;
            this.BtnVenta.Text = "Venta";
            this.BtnVenta.UseVisualStyleBackColor = true;
            this.BtnVenta.Click += new System.EventHandler(this.BtnVenta_Click);
            // 
            // BtnCancelacion
            // 
            this.BtnCancelacion.Location = new System.Drawing.Point(361, 253);
            this.BtnCancelacion.Name = "BtnCancelacion";
            this.BtnCancelacion.Size = new System.Drawing.Size(82, 31);
            this.BtnCancelacion.TabIndex = 60;
            this.BtnCancelacion.Text = "Cancelacion";
            this.BtnCancelacion.UseVisualStyleBackColor = true;
            this.BtnCancelacion.Click += new System.EventHandler(this.BtnCancelacion_Click);
            // 
            // Label8
            // 
            this.Label8.AutoSize = true;
            this.Label8.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label8.Location = new System.Drawing.Point(302, 38);
            this.Label8.Name = "Label8";
            this.Label8.Size = new System.Drawing.Size(37, 13);
            this.Label8.TabIndex = 64;
            this.Label8.Text = "Port:";
            // 
            // TxbPuerto_2
            // 
            this.TxbPuerto_2.Location = new System.Drawing.Point(345, 35);
            this.TxbPuerto_2.Name = "TxbPuerto_2";
            this.TxbPuerto_2.Size = new System.Drawing.Size(49, 20);
            this.TxbPuerto_2.TabIndex = 63;
            // 
            // Label15
            // 
            this.Label15.AutoSize = true;
            this.Label15.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label15.Location = new System.Drawing.Point(314, 12);
            this.Label15.Name = "Label15";
            this.Label15.Size = new System.Drawing.Size(25, 13);
            this.Label15.TabIndex = 62;
            this.Label15.Text = "IP:";
            // 
            // TxbIp_2
            // 
            this.TxbIp_2.Location = new System.Drawing.Point(348, 9);
            this.TxbIp_2.Name = "TxbIp_2";
            this.TxbIp_2.Size = new System.Drawing.Size(95, 20);
            this.TxbIp_2.TabIndex = 61;
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label1.Location = new System.Drawing.Point(81, 173);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(55, 13);
            this.Label1.TabIndex = 68;
            this.Label1.Text = "Propina:";
            // 
            // TxbPropina
            // 
            this.TxbPropina.Location = new System.Drawing.Point(142, 170);
            this.TxbPropina.Name = "TxbPropina";
            this.TxbPropina.Size = new System.Drawing.Size(60, 20);
            this.TxbPropina.TabIndex = 67;
            this.TxbPropina.Text = "0";
            this.TxbPropina.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TxbPropina.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxbPropina_KeyPress);
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label2.Location = new System.Drawing.Point(93, 148);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(43, 13);
            this.Label2.TabIndex = 66;
            this.Label2.Text = "Monto:";
            // 
            // TxbMonto
            // 
            this.TxbMonto.Location = new System.Drawing.Point(142, 144);
            this.TxbMonto.Name = "TxbMonto";
            this.TxbMonto.Size = new System.Drawing.Size(60, 20);
            this.TxbMonto.TabIndex = 65;
            this.TxbMonto.Text = "0";
            this.TxbMonto.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TxbMonto.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxbMonto_KeyPress);
            // 
            // Label3
            // 
            this.Label3.AutoSize = true;
            this.Label3.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label3.Location = new System.Drawing.Point(258, 230);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(97, 13);
            this.Label3.TabIndex = 70;
            this.Label3.Text = "N. Seguimiento:";
            // 
            // TxbNSeg
            // 
            this.TxbNSeg.Location = new System.Drawing.Point(359, 227);
            this.TxbNSeg.Name = "TxbNSeg";
            this.TxbNSeg.Size = new System.Drawing.Size(84, 20);
            this.TxbNSeg.TabIndex = 69;
            this.TxbNSeg.Text = "0";
            this.TxbNSeg.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // Label4
            // 
            this.Label4.AutoSize = true;
            this.Label4.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label4.Location = new System.Drawing.Point(9, 199);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(85, 13);
            this.Label4.TabIndex = 72;
            this.Label4.Text = "Referencia 1:";
            // 
            // TxbRef1
            // 
            this.TxbRef1.Location = new System.Drawing.Point(100, 196);
            this.TxbRef1.Name = "TxbRef1";
            this.TxbRef1.Size = new System.Drawing.Size(102, 20);
            this.TxbRef1.TabIndex = 71;
            // 
            // Label5
            // 
            this.Label5.AutoSize = true;
            this.Label5.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label5.Location = new System.Drawing.Point(9, 225);
            this.Label5.Name = "Label5";
            this.Label5.Size = new System.Drawing.Size(85, 13);
            this.Label5.TabIndex = 74;
            this.Label5.Text = "Referencia 2:";
            // 
            // TxbRef2
            // 
            this.TxbRef2.Location = new System.Drawing.Point(100, 222);
            this.TxbRef2.Name = "TxbRef2";
            this.TxbRef2.Size = new System.Drawing.Size(102, 20);
            this.TxbRef2.TabIndex = 73;
            // 
            // Label22
            // 
            this.Label22.AutoSize = true;
            this.Label22.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label22.Location = new System.Drawing.Point(62, 12);
            this.Label22.Name = "Label22";
            this.Label22.Size = new System.Drawing.Size(85, 13);
            this.Label22.TabIndex = 76;
            this.Label22.Text = "Terminal POS:";
            // 
            // TxbPOS
            // 
            this.TxbPOS.Location = new System.Drawing.Point(153, 9);
            this.TxbPOS.Name = "TxbPOS";
            this.TxbPOS.Size = new System.Drawing.Size(28, 20);
            this.TxbPOS.TabIndex = 75;
            this.TxbPOS.TextChanged += new System.EventHandler(this.TxbPOS_TextChanged);
            this.TxbPOS.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxbPOS_KeyPress);
            // 
            // Label6
            // 
            this.Label6.AutoSize = true;
            this.Label6.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label6.Location = new System.Drawing.Point(98, 58);
            this.Label6.Name = "Label6";
            this.Label6.Size = new System.Drawing.Size(49, 13);
            this.Label6.TabIndex = 78;
            this.Label6.Text = "Cuenta:";
            // 
            // TxbCuenta
            // 
            this.TxbCuenta.Location = new System.Drawing.Point(153, 55);
            this.TxbCuenta.Name = "TxbCuenta";
            this.TxbCuenta.Size = new System.Drawing.Size(49, 20);
            this.TxbCuenta.TabIndex = 77;
            // 
            // Label7
            // 
            this.Label7.AutoSize = true;
            this.Label7.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label7.Location = new System.Drawing.Point(98, 35);
            this.Label7.Name = "Label7";
            this.Label7.Size = new System.Drawing.Size(49, 13);
            this.Label7.TabIndex = 80;
            this.Label7.Text = "Cajero:";
            // 
            // TxbCajero
            // 
            this.TxbCajero.Location = new System.Drawing.Point(153, 32);
            this.TxbCajero.Name = "TxbCajero";
            this.TxbCajero.Size = new System.Drawing.Size(49, 20);
            this.TxbCajero.TabIndex = 79;
            // 
            // BtnReimpresion
            // 
            this.BtnReimpresion.Location = new System.Drawing.Point(273, 253);
            this.BtnReimpresion.Name = "BtnReimpresion";
            this.BtnReimpresion.Size = new System.Drawing.Size(82, 31);
            this.BtnReimpresion.TabIndex = 81;
            this.BtnReimpresion.Text = "Reimpresion";
            this.BtnReimpresion.UseVisualStyleBackColor = true;
            this.BtnReimpresion.Click += new System.EventHandler(this.BtnReimpresion_Click);
            // 
            // BtnInit
            // 
            this.BtnInit.Location = new System.Drawing.Point(378, 113);
            this.BtnInit.Name = "BtnInit";
            this.BtnInit.Size = new System.Drawing.Size(65, 37);
            this.BtnInit.TabIndex = 82;
            this.BtnInit.Text = "Init PinPad";
            this.BtnInit.UseVisualStyleBackColor = true;
            this.BtnInit.Click += new System.EventHandler(this.BtnInit_Click);
            // 
            // Label9
            // 
            this.Label9.AutoSize = true;
            this.Label9.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label9.Location = new System.Drawing.Point(74, 81);
            this.Label9.Name = "Label9";
            this.Label9.Size = new System.Drawing.Size(73, 13);
            this.Label9.TabIndex = 84;
            this.Label9.Text = "PTR Cuenta:";
            // 
            // TxbCtaPtr
            // 
            this.TxbCtaPtr.Location = new System.Drawing.Point(153, 78);
            this.TxbCtaPtr.Name = "TxbCtaPtr";
            this.TxbCtaPtr.Size = new System.Drawing.Size(49, 20);
            this.TxbCtaPtr.TabIndex = 83;
            // 
            // Label10
            // 
            this.Label10.AutoSize = true;
            this.Label10.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label10.Location = new System.Drawing.Point(104, 104);
            this.Label10.Name = "Label10";
            this.Label10.Size = new System.Drawing.Size(43, 13);
            this.Label10.TabIndex = 86;
            this.Label10.Text = "Folio:";
            // 
            // TxbFolio
            // 
            this.TxbFolio.Location = new System.Drawing.Point(153, 101);
            this.TxbFolio.Name = "TxbFolio";
            this.TxbFolio.Size = new System.Drawing.Size(49, 20);
            this.TxbFolio.TabIndex = 85;
            // 
            // lblEnv
            // 
            this.lblEnv.Location = new System.Drawing.Point(261, 200);
            this.lblEnv.Name = "lblEnv";
            this.lblEnv.Size = new System.Drawing.Size(182, 13);
            this.lblEnv.TabIndex = 87;
            // 
            // ChkTunnelPort
            // 
            this.ChkTunnelPort.Location = new System.Drawing.Point(261, 154);
            this.ChkTunnelPort.Name = "ChkTunnelPort";
            this.ChkTunnelPort.Size = new System.Drawing.Size(182, 36);
            this.ChkTunnelPort.TabIndex = 98;
            this.ChkTunnelPort.Text = "Modificar Puerto Stunnel p/init pinpad en Testing";
            this.ChkTunnelPort.UseVisualStyleBackColor = true;
            // 
            // TxbFirma
            // 
            this.TxbFirma.Location = new System.Drawing.Point(84, 319);
            this.TxbFirma.Name = "TxbFirma";
            this.TxbFirma.Size = new System.Drawing.Size(190, 20);
            this.TxbFirma.TabIndex = 99;
            // 
            // Label11
            // 
            this.Label11.AutoSize = true;
            this.Label11.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.Label11.Location = new System.Drawing.Point(35, 322);
            this.Label11.Name = "Label11";
            this.Label11.Size = new System.Drawing.Size(43, 13);
            this.Label11.TabIndex = 100;
            this.Label11.Text = "Firma:";
            // 
            // TxbFII
            // 
            this.TxbFII.Location = new System.Drawing.Point(280, 319);
            this.TxbFII.Name = "TxbFII";
            this.TxbFII.Size = new System.Drawing.Size(102, 20);
            this.TxbFII.TabIndex = 101;
            // 
            // TxbCtls
            // 
            this.TxbCtls.Location = new System.Drawing.Point(388, 318);
            this.TxbCtls.Name = "TxbCtls";
            this.TxbCtls.Size = new System.Drawing.Size(55, 20);
            this.TxbCtls.TabIndex = 103;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold);
            this.label12.Location = new System.Drawing.Point(11, 297);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(67, 13);
            this.label12.TabIndex = 105;
            this.label12.Text = "PaymentId:";
            // 
            // TxbPaymentId
            // 
            this.TxbPaymentId.Location = new System.Drawing.Point(84, 294);
            this.TxbPaymentId.Name = "TxbPaymentId";
            this.TxbPaymentId.Size = new System.Drawing.Size(225, 20);
            this.TxbPaymentId.TabIndex = 104;
            // 
            // ChkData
            // 
            this.ChkData.AutoSize = true;
            this.ChkData.Location = new System.Drawing.Point(315, 296);
            this.ChkData.Name = "ChkData";
            this.ChkData.Size = new System.Drawing.Size(128, 17);
            this.ChkData.TabIndex = 106;
            this.ChkData.Text = "Mostrar Respuesta";
            this.ChkData.UseVisualStyleBackColor = true;
            // 
            // FrmPruebas
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(451, 349);
            this.Controls.Add(this.ChkData);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.TxbPaymentId);
            this.Controls.Add(this.TxbCtls);
            this.Controls.Add(this.TxbFII);
            this.Controls.Add(this.Label11);
            this.Controls.Add(this.TxbFirma);
            this.Controls.Add(this.ChkTunnelPort);
            this.Controls.Add(this.lblEnv);
            this.Controls.Add(this.Label10);
            this.Controls.Add(this.TxbFolio);
            this.Controls.Add(this.Label9);
            this.Controls.Add(this.TxbCtaPtr);
            this.Controls.Add(this.BtnInit);
            this.Controls.Add(this.BtnReimpresion);
            this.Controls.Add(this.Label7);
            this.Controls.Add(this.TxbCajero);
            this.Controls.Add(this.Label6);
            this.Controls.Add(this.TxbCuenta);
            this.Controls.Add(this.Label22);
            this.Controls.Add(this.TxbPOS);
            this.Controls.Add(this.Label5);
            this.Controls.Add(this.TxbRef2);
            this.Controls.Add(this.Label4);
            this.Controls.Add(this.TxbRef1);
            this.Controls.Add(this.Label3);
            this.Controls.Add(this.TxbNSeg);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.TxbPropina);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.TxbMonto);
            this.Controls.Add(this.Label8);
            this.Controls.Add(this.TxbPuerto_2);
            this.Controls.Add(this.Label15);
            this.Controls.Add(this.TxbIp_2);
            this.Controls.Add(this.BtnCancelacion);
            this.Controls.Add(this.BtnVenta);
            this.Controls.Add(this.Label18);
            this.Controls.Add(this.TxbContraseña);
            this.Controls.Add(this.Label19);
            this.Controls.Add(this.TxbUsuario);
            this.Font = new System.Drawing.Font("Consolas", 8.25F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmPruebas";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Principal";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components = null;
        private Label Label18;
        /// <summary>
        /// It is set to use the system password character, so the password loaded from the remote
        /// config is masked on screen.
        /// </summary>
        private TextBox TxbContraseña;
        private Label Label19;
        private TextBox TxbUsuario;
        private Button BtnVenta;
        private Button BtnCancelacion;
        private Label Label8;
        private TextBox TxbPuerto_2;
        private Label Label15;
        private TextBox TxbIp_2;
        private Label Label1;
        private TextBox TxbPropina;
        private Label Label2;
        private TextBox TxbMonto;
        private Label Label3;
        private TextBox TxbNSeg;
        private Label Label4;
        private TextBox TxbRef1;
        private Label Label5;
        private TextBox TxbRef2;
        private Label Label22;
        private TextBox TxbPOS;
        private Label Label6;
        private TextBox TxbCuenta;
        private Label Label7;
        private TextBox TxbCajero;
        private Button BtnReimpresion;
        private Button BtnInit;
        private Label Label9;
        private TextBox TxbCtaPtr;
        private Label Label10;
        private TextBox TxbFolio;
        private Label lblEnv;
        /// <summary>
        /// Its state goes to InitializePinpadAsync only from BtnInit_Click.
        /// </summary>
        private CheckBox ChkTunnelPort;
        private TextBox TxbFirma;
        private Label Label11;
        private TextBox TxbFII;
        private TextBox TxbCtls;
        private Label label12;
        private TextBox TxbPaymentId;
        private CheckBox ChkData;
    }
}
