namespace Jalsanix.Payments.Configurator.Clip;

partial class FrmBackendTester
{
    private System.ComponentModel.IContainer components = null;
    private Label LabelUrl;
    private TextBox TxbUrl;
    private Label LabelAuth;
    private ComboBox CmbAuthMethod;
    private Label LabelUser;
    private TextBox TxbUser;
    private Label LabelPass;
    private TextBox TxbPass;
    private Button BtnApplyAuth;
    private GroupBox GrpApi;
    private GroupBox GrpPayment;
    private Button BtnVenta;
    private Label LabelAmount;
    private TextBox TxbAmount;
    private Label LabelTip;
    private TextBox TxbTip;
    private Label LabelPos;
    private TextBox TxbPos;
    private Label LabelCashier;
    private TextBox TxbCashier;
    private Label LabelAccount;
    private TextBox TxbAccount;
    private Label LabelFolio;
    private TextBox TxbFolio;
    private CheckBox ChkMock;
    private CheckBox ChkSendMockCommand;
    private ComboBox CmbMockCommand;
    private Label LabelInterval;
    private NumericUpDown NumInterval;
    private Label LabelStatus;
    private RichTextBox TxbJson;
    private System.Windows.Forms.Timer TimerPolling;
    private Label LabelPtr;
    private TextBox TxbPtr;
    private TabControl tabControl1;
    private TabPage tabPage1;
    private TabPage tabPage2;
    private Label LabelPaymentId;
    private TextBox TxbSearchPaymentId;
    private Button BtnSearchPayment;
    private Label LabelIdempotencyKey;
    private TextBox TxbSearchIdempotencyKey;
    private Button BtnSearchIdempotencyKey;
    private Button button1;
    private TabControl tabControl2;
    private TabPage tabPage3;
    private TabPage tabPage4;
    private RichTextBox TxbInitialResponse;
    private RichTextBox TxbSent;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmBackendTester));
            LabelUrl = new Label();
            TxbUrl = new TextBox();
            LabelAuth = new Label();
            CmbAuthMethod = new ComboBox();
            LabelUser = new Label();
            TxbUser = new TextBox();
            LabelPass = new Label();
            TxbPass = new TextBox();
            BtnApplyAuth = new Button();
            GrpApi = new GroupBox();
            button1 = new Button();
            GrpPayment = new GroupBox();
            LabelPtr = new Label();
            TxbPtr = new TextBox();
            LabelAmount = new Label();
            TxbAmount = new TextBox();
            LabelTip = new Label();
            TxbTip = new TextBox();
            LabelPos = new Label();
            TxbPos = new TextBox();
            LabelCashier = new Label();
            TxbCashier = new TextBox();
            LabelAccount = new Label();
            TxbAccount = new TextBox();
            LabelFolio = new Label();
            TxbFolio = new TextBox();
            ChkMock = new CheckBox();
            ChkSendMockCommand = new CheckBox();
            CmbMockCommand = new ComboBox();
            LabelInterval = new Label();
            NumInterval = new NumericUpDown();
            BtnVenta = new Button();
            LabelStatus = new Label();
            TxbJson = new RichTextBox();
            TimerPolling = new System.Windows.Forms.Timer(components);
            tabControl1 = new TabControl();
            tabPage1 = new TabPage();
            tabControl2 = new TabControl();
            tabPage3 = new TabPage();
            TxbInitialResponse = new RichTextBox();
            tabPage4 = new TabPage();
            TxbSent = new RichTextBox();
            tabPage2 = new TabPage();
            LabelPaymentId = new Label();
            TxbSearchPaymentId = new TextBox();
            BtnSearchPayment = new Button();
            LabelIdempotencyKey = new Label();
            TxbSearchIdempotencyKey = new TextBox();
            BtnSearchIdempotencyKey = new Button();
            GrpApi.SuspendLayout();
            GrpPayment.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)NumInterval).BeginInit();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            tabControl2.SuspendLayout();
            tabPage3.SuspendLayout();
            tabPage4.SuspendLayout();
            tabPage2.SuspendLayout();
            SuspendLayout();
            // 
            // LabelUrl
            // 
            LabelUrl.AutoSize = true;
            LabelUrl.Location = new Point(18, 25);
            LabelUrl.Name = "LabelUrl";
            LabelUrl.Size = new Size(58, 15);
            LabelUrl.TabIndex = 0;
            LabelUrl.Text = "Base URL:";
            // 
            // TxbUrl
            // 
            TxbUrl.Location = new Point(80, 22);
            TxbUrl.Name = "TxbUrl";
            TxbUrl.Size = new Size(339, 23);
            TxbUrl.TabIndex = 1;
            TxbUrl.Text = "http://localhost:5070";
            // 
            // LabelAuth
            // 
            LabelAuth.AutoSize = true;
            LabelAuth.Location = new Point(8, 54);
            LabelAuth.Name = "LabelAuth";
            LabelAuth.Size = new Size(88, 15);
            LabelAuth.TabIndex = 2;
            LabelAuth.Text = "Methodo Auth:";
            // 
            // CmbAuthMethod
            // 
            CmbAuthMethod.DropDownStyle = ComboBoxStyle.DropDownList;
            CmbAuthMethod.Items.AddRange(new object[] { "ApiKey", "User/Password" });
            CmbAuthMethod.Location = new Point(100, 51);
            CmbAuthMethod.Name = "CmbAuthMethod";
            CmbAuthMethod.Size = new Size(120, 23);
            CmbAuthMethod.TabIndex = 3;
            CmbAuthMethod.SelectedIndexChanged += CmbAuthMethod_SelectedIndexChanged;
            // 
            // LabelUser
            // 
            LabelUser.AutoSize = true;
            LabelUser.Location = new Point(24, 83);
            LabelUser.Name = "LabelUser";
            LabelUser.Size = new Size(47, 15);
            LabelUser.TabIndex = 4;
            LabelUser.Text = "ApiKey:";
            // 
            // TxbUser
            // 
            TxbUser.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            TxbUser.Location = new Point(74, 80);
            TxbUser.Name = "TxbUser";
            TxbUser.Size = new Size(419, 23);
            TxbUser.TabIndex = 5;
            // 
            // LabelPass
            // 
            LabelPass.AutoSize = true;
            LabelPass.Location = new Point(10, 112);
            LabelPass.Name = "LabelPass";
            LabelPass.Size = new Size(60, 15);
            LabelPass.TabIndex = 6;
            LabelPass.Text = "Password:";
            LabelPass.Visible = false;
            // 
            // TxbPass
            // 
            TxbPass.Location = new Point(74, 109);
            TxbPass.Name = "TxbPass";
            TxbPass.PasswordChar = '*';
            TxbPass.Size = new Size(137, 23);
            TxbPass.TabIndex = 7;
            TxbPass.Visible = false;
            // 
            // BtnApplyAuth
            // 
            BtnApplyAuth.Location = new Point(383, 107);
            BtnApplyAuth.Name = "BtnApplyAuth";
            BtnApplyAuth.Size = new Size(110, 25);
            BtnApplyAuth.TabIndex = 8;
            BtnApplyAuth.Text = "Iniciar Sesion";
            BtnApplyAuth.Click += BtnApplyAuth_Click;
            // 
            // GrpApi
            // 
            GrpApi.Controls.Add(button1);
            GrpApi.Controls.Add(LabelUrl);
            GrpApi.Controls.Add(TxbUrl);
            GrpApi.Controls.Add(LabelAuth);
            GrpApi.Controls.Add(CmbAuthMethod);
            GrpApi.Controls.Add(LabelUser);
            GrpApi.Controls.Add(TxbUser);
            GrpApi.Controls.Add(LabelPass);
            GrpApi.Controls.Add(TxbPass);
            GrpApi.Controls.Add(BtnApplyAuth);
            GrpApi.Location = new Point(12, 12);
            GrpApi.Name = "GrpApi";
            GrpApi.Size = new Size(502, 142);
            GrpApi.TabIndex = 0;
            GrpApi.TabStop = false;
            GrpApi.Text = "API Configuration";
            // 
            // button1
            // 
            button1.Location = new Point(425, 21);
            button1.Name = "button1";
            button1.Size = new Size(68, 25);
            button1.TabIndex = 9;
            button1.Text = "Abrir...";
            button1.Click += button1_Click;
            // 
            // GrpPayment
            // 
            GrpPayment.Controls.Add(LabelPtr);
            GrpPayment.Controls.Add(TxbPtr);
            GrpPayment.Controls.Add(LabelAmount);
            GrpPayment.Controls.Add(TxbAmount);
            GrpPayment.Controls.Add(LabelTip);
            GrpPayment.Controls.Add(TxbTip);
            GrpPayment.Controls.Add(LabelPos);
            GrpPayment.Controls.Add(TxbPos);
            GrpPayment.Controls.Add(LabelCashier);
            GrpPayment.Controls.Add(TxbCashier);
            GrpPayment.Controls.Add(LabelAccount);
            GrpPayment.Controls.Add(TxbAccount);
            GrpPayment.Controls.Add(LabelFolio);
            GrpPayment.Controls.Add(TxbFolio);
            GrpPayment.Controls.Add(ChkMock);
            GrpPayment.Controls.Add(ChkSendMockCommand);
            GrpPayment.Controls.Add(CmbMockCommand);
            GrpPayment.Controls.Add(LabelInterval);
            GrpPayment.Controls.Add(NumInterval);
            GrpPayment.Controls.Add(BtnVenta);
            GrpPayment.Location = new Point(6, 6);
            GrpPayment.Name = "GrpPayment";
            GrpPayment.Size = new Size(482, 149);
            GrpPayment.TabIndex = 1;
            GrpPayment.TabStop = false;
            GrpPayment.Text = "Request Pagos";
            // 
            // LabelPtr
            // 
            LabelPtr.AutoSize = true;
            LabelPtr.Location = new Point(206, 115);
            LabelPtr.Name = "LabelPtr";
            LabelPtr.Size = new Size(25, 15);
            LabelPtr.TabIndex = 20;
            LabelPtr.Text = "Ptr:";
            // 
            // TxbPtr
            // 
            TxbPtr.Location = new Point(242, 112);
            TxbPtr.Name = "TxbPtr";
            TxbPtr.Size = new Size(60, 23);
            TxbPtr.TabIndex = 21;
            TxbPtr.Text = "123";
            TxbPtr.TextAlign = HorizontalAlignment.Center;
            // 
            // LabelAmount
            // 
            LabelAmount.AutoSize = true;
            LabelAmount.Location = new Point(22, 25);
            LabelAmount.Name = "LabelAmount";
            LabelAmount.Size = new Size(54, 15);
            LabelAmount.TabIndex = 0;
            LabelAmount.Text = "Amount:";
            // 
            // TxbAmount
            // 
            TxbAmount.Location = new Point(82, 22);
            TxbAmount.Name = "TxbAmount";
            TxbAmount.Size = new Size(80, 23);
            TxbAmount.TabIndex = 1;
            TxbAmount.Text = "0.01";
            TxbAmount.TextAlign = HorizontalAlignment.Center;
            // 
            // LabelTip
            // 
            LabelTip.AutoSize = true;
            LabelTip.Location = new Point(204, 25);
            LabelTip.Name = "LabelTip";
            LabelTip.Size = new Size(27, 15);
            LabelTip.TabIndex = 2;
            LabelTip.Text = "Tip:";
            // 
            // TxbTip
            // 
            TxbTip.Location = new Point(242, 22);
            TxbTip.Name = "TxbTip";
            TxbTip.Size = new Size(60, 23);
            TxbTip.TabIndex = 3;
            TxbTip.Text = "0.00";
            TxbTip.TextAlign = HorizontalAlignment.Center;
            // 
            // LabelPos
            // 
            LabelPos.AutoSize = true;
            LabelPos.Location = new Point(44, 54);
            LabelPos.Name = "LabelPos";
            LabelPos.Size = new Size(32, 15);
            LabelPos.TabIndex = 4;
            LabelPos.Text = "POS:";
            // 
            // TxbPos
            // 
            TxbPos.Location = new Point(82, 51);
            TxbPos.Name = "TxbPos";
            TxbPos.Size = new Size(28, 23);
            TxbPos.TabIndex = 5;
            TxbPos.Text = "01";
            TxbPos.TextAlign = HorizontalAlignment.Center;
            // 
            // LabelCashier
            // 
            LabelCashier.AutoSize = true;
            LabelCashier.Location = new Point(182, 54);
            LabelCashier.Name = "LabelCashier";
            LabelCashier.Size = new Size(49, 15);
            LabelCashier.TabIndex = 6;
            LabelCashier.Text = "Cashier:";
            // 
            // TxbCashier
            // 
            TxbCashier.Location = new Point(242, 51);
            TxbCashier.Name = "TxbCashier";
            TxbCashier.Size = new Size(60, 23);
            TxbCashier.TabIndex = 7;
            TxbCashier.Text = "1070";
            TxbCashier.TextAlign = HorizontalAlignment.Center;
            // 
            // LabelAccount
            // 
            LabelAccount.AutoSize = true;
            LabelAccount.Location = new Point(21, 84);
            LabelAccount.Name = "LabelAccount";
            LabelAccount.Size = new Size(55, 15);
            LabelAccount.TabIndex = 8;
            LabelAccount.Text = "Account:";
            // 
            // TxbAccount
            // 
            TxbAccount.Location = new Point(82, 81);
            TxbAccount.Name = "TxbAccount";
            TxbAccount.Size = new Size(80, 23);
            TxbAccount.TabIndex = 9;
            TxbAccount.Text = "1";
            TxbAccount.TextAlign = HorizontalAlignment.Center;
            // 
            // LabelFolio
            // 
            LabelFolio.AutoSize = true;
            LabelFolio.Location = new Point(195, 84);
            LabelFolio.Name = "LabelFolio";
            LabelFolio.Size = new Size(36, 15);
            LabelFolio.TabIndex = 10;
            LabelFolio.Text = "Folio:";
            // 
            // TxbFolio
            // 
            TxbFolio.Location = new Point(242, 81);
            TxbFolio.Name = "TxbFolio";
            TxbFolio.Size = new Size(60, 23);
            TxbFolio.TabIndex = 11;
            TxbFolio.Text = "123456";
            TxbFolio.TextAlign = HorizontalAlignment.Center;
            // 
            // ChkMock
            // 
            ChkMock.Checked = true;
            ChkMock.CheckState = CheckState.Checked;
            ChkMock.Location = new Point(322, 22);
            ChkMock.Name = "ChkMock";
            ChkMock.Size = new Size(100, 20);
            ChkMock.TabIndex = 12;
            ChkMock.Text = "Usar Mock";
            ChkMock.CheckedChanged += ChkMock_CheckedChanged;
            // 
            // ChkSendMockCommand
            // 
            ChkSendMockCommand.Location = new Point(322, 45);
            ChkSendMockCommand.Name = "ChkSendMockCommand";
            ChkSendMockCommand.Size = new Size(140, 20);
            ChkSendMockCommand.TabIndex = 13;
            ChkSendMockCommand.Text = "Enviar Cmd Mock";
            ChkSendMockCommand.CheckedChanged += ChkSendMockCommand_CheckedChanged;
            // 
            // CmbMockCommand
            // 
            CmbMockCommand.DropDownStyle = ComboBoxStyle.DropDownList;
            CmbMockCommand.Enabled = false;
            CmbMockCommand.Items.AddRange(new object[] { "SUCCESS", "FAIL", "FAIL_FUNDS", "FAIL_EXPIRED", "USER_CANCEL" });
            CmbMockCommand.Location = new Point(322, 70);
            CmbMockCommand.Name = "CmbMockCommand";
            CmbMockCommand.Size = new Size(140, 23);
            CmbMockCommand.TabIndex = 14;
            // 
            // LabelInterval
            // 
            LabelInterval.AutoSize = true;
            LabelInterval.Location = new Point(22, 115);
            LabelInterval.Name = "LabelInterval";
            LabelInterval.Size = new Size(109, 15);
            LabelInterval.TabIndex = 18;
            LabelInterval.Text = "Delay Reintento (s):";
            // 
            // NumInterval
            // 
            NumInterval.Location = new Point(139, 113);
            NumInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            NumInterval.Name = "NumInterval";
            NumInterval.Size = new Size(50, 23);
            NumInterval.TabIndex = 19;
            NumInterval.Value = new decimal(new int[] { 2, 0, 0, 0 });
            // 
            // BtnVenta
            // 
            BtnVenta.BackColor = Color.LightBlue;
            BtnVenta.Location = new Point(322, 99);
            BtnVenta.Name = "BtnVenta";
            BtnVenta.Size = new Size(140, 40);
            BtnVenta.TabIndex = 15;
            BtnVenta.Text = "Realizar Venta";
            BtnVenta.UseVisualStyleBackColor = false;
            BtnVenta.Click += BtnVenta_Click;
            // 
            // LabelStatus
            // 
            LabelStatus.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            LabelStatus.Location = new Point(520, 21);
            LabelStatus.Name = "LabelStatus";
            LabelStatus.Size = new Size(441, 20);
            LabelStatus.TabIndex = 2;
            LabelStatus.Text = "Status: Ready";
            // 
            // TxbJson
            // 
            TxbJson.Font = new Font("Consolas", 8.25F);
            TxbJson.Location = new Point(520, 44);
            TxbJson.Name = "TxbJson";
            TxbJson.ReadOnly = true;
            TxbJson.Size = new Size(441, 599);
            TxbJson.TabIndex = 3;
            TxbJson.Text = "";
            TxbJson.WordWrap = false;
            // 
            // TimerPolling
            // 
            TimerPolling.Interval = 2000;
            TimerPolling.Tick += TimerPolling_Tick;
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Location = new Point(12, 160);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new Size(502, 493);
            tabControl1.TabIndex = 18;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(tabControl2);
            tabPage1.Controls.Add(GrpPayment);
            tabPage1.Location = new Point(4, 24);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(494, 465);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Procesar Pagos";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabControl2
            // 
            tabControl2.Controls.Add(tabPage3);
            tabControl2.Controls.Add(tabPage4);
            tabControl2.Location = new Point(6, 161);
            tabControl2.Name = "tabControl2";
            tabControl2.SelectedIndex = 0;
            tabControl2.Size = new Size(482, 298);
            tabControl2.TabIndex = 18;
            // 
            // tabPage3
            // 
            tabPage3.Controls.Add(TxbInitialResponse);
            tabPage3.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            tabPage3.Location = new Point(4, 24);
            tabPage3.Name = "tabPage3";
            tabPage3.Padding = new Padding(3);
            tabPage3.Size = new Size(474, 270);
            tabPage3.TabIndex = 0;
            tabPage3.Text = "Respuesta Inicial (202 Accepted):";
            tabPage3.UseVisualStyleBackColor = true;
            // 
            // TxbInitialResponse
            // 
            TxbInitialResponse.Font = new Font("Consolas", 8.25F);
            TxbInitialResponse.Location = new Point(6, 6);
            TxbInitialResponse.Name = "TxbInitialResponse";
            TxbInitialResponse.ReadOnly = true;
            TxbInitialResponse.Size = new Size(462, 258);
            TxbInitialResponse.TabIndex = 18;
            TxbInitialResponse.Text = "";
            TxbInitialResponse.WordWrap = false;
            // 
            // tabPage4
            // 
            tabPage4.Controls.Add(TxbSent);
            tabPage4.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            tabPage4.Location = new Point(4, 24);
            tabPage4.Name = "tabPage4";
            tabPage4.Padding = new Padding(3);
            tabPage4.Size = new Size(474, 270);
            tabPage4.TabIndex = 1;
            tabPage4.Text = "Enviado:";
            tabPage4.UseVisualStyleBackColor = true;
            // 
            // TxbSent
            // 
            TxbSent.Font = new Font("Consolas", 8.25F);
            TxbSent.Location = new Point(6, 6);
            TxbSent.Name = "TxbSent";
            TxbSent.ReadOnly = true;
            TxbSent.Size = new Size(462, 258);
            TxbSent.TabIndex = 19;
            TxbSent.Text = "";
            TxbSent.WordWrap = false;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(LabelPaymentId);
            tabPage2.Controls.Add(TxbSearchPaymentId);
            tabPage2.Controls.Add(BtnSearchPayment);
            tabPage2.Controls.Add(LabelIdempotencyKey);
            tabPage2.Controls.Add(TxbSearchIdempotencyKey);
            tabPage2.Controls.Add(BtnSearchIdempotencyKey);
            tabPage2.Location = new Point(4, 24);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(494, 465);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Buscar Pagos";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // LabelPaymentId
            // 
            LabelPaymentId.AutoSize = true;
            LabelPaymentId.Location = new Point(14, 31);
            LabelPaymentId.Name = "LabelPaymentId";
            LabelPaymentId.Size = new Size(67, 15);
            LabelPaymentId.TabIndex = 20;
            LabelPaymentId.Text = "PaymentId:";
            // 
            // TxbSearchPaymentId
            // 
            TxbSearchPaymentId.Font = new Font("Consolas", 9F);
            TxbSearchPaymentId.Location = new Point(87, 28);
            TxbSearchPaymentId.Name = "TxbSearchPaymentId";
            TxbSearchPaymentId.Size = new Size(278, 22);
            TxbSearchPaymentId.TabIndex = 21;
            TxbSearchPaymentId.TextAlign = HorizontalAlignment.Center;
            // 
            // BtnSearchPayment
            // 
            BtnSearchPayment.BackColor = Color.LightBlue;
            BtnSearchPayment.Location = new Point(374, 20);
            BtnSearchPayment.Name = "BtnSearchPayment";
            BtnSearchPayment.Size = new Size(106, 35);
            BtnSearchPayment.TabIndex = 22;
            BtnSearchPayment.Text = "Busqueda Venta";
            BtnSearchPayment.UseVisualStyleBackColor = false;
            BtnSearchPayment.Click += BtnSearchPayment_Click;
            // 
            // LabelIdempotencyKey
            // 
            LabelIdempotencyKey.AutoSize = true;
            LabelIdempotencyKey.Location = new Point(14, 80);
            LabelIdempotencyKey.Name = "LabelIdempotencyKey";
            LabelIdempotencyKey.Size = new Size(69, 15);
            LabelIdempotencyKey.TabIndex = 24;
            LabelIdempotencyKey.Text = "Idemp. Key:";
            // 
            // TxbSearchIdempotencyKey
            // 
            TxbSearchIdempotencyKey.Font = new Font("Consolas", 9F);
            TxbSearchIdempotencyKey.Location = new Point(87, 77);
            TxbSearchIdempotencyKey.Name = "TxbSearchIdempotencyKey";
            TxbSearchIdempotencyKey.Size = new Size(278, 22);
            TxbSearchIdempotencyKey.TabIndex = 25;
            TxbSearchIdempotencyKey.TextAlign = HorizontalAlignment.Center;
            // 
            // BtnSearchIdempotencyKey
            // 
            BtnSearchIdempotencyKey.BackColor = Color.LightBlue;
            BtnSearchIdempotencyKey.Location = new Point(374, 70);
            BtnSearchIdempotencyKey.Name = "BtnSearchIdempotencyKey";
            BtnSearchIdempotencyKey.Size = new Size(106, 35);
            BtnSearchIdempotencyKey.TabIndex = 26;
            BtnSearchIdempotencyKey.Text = "Buscar por Key";
            BtnSearchIdempotencyKey.UseVisualStyleBackColor = false;
            BtnSearchIdempotencyKey.Click += BtnSearchIdempotencyKey_Click;
            // 
            // FrmBackendTester
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(970, 655);
            Controls.Add(tabControl1);
            Controls.Add(TxbJson);
            Controls.Add(GrpApi);
            Controls.Add(LabelStatus);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "FrmBackendTester";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Pagos Backend Tester";
            GrpApi.ResumeLayout(false);
            GrpApi.PerformLayout();
            GrpPayment.ResumeLayout(false);
            GrpPayment.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)NumInterval).EndInit();
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabControl2.ResumeLayout(false);
            tabPage3.ResumeLayout(false);
            tabPage4.ResumeLayout(false);
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            ResumeLayout(false);
        }
}
