namespace Jalsanix.Payments.Configurator.Evo
{
    using System.Drawing;
    using System.Windows.Forms;

    partial class FrmTransactionLogs
    {
        private static readonly Font GridFont = new("Consolas", 8F, FontStyle.Regular);

        private System.ComponentModel.IContainer components = null;

        private TableLayoutPanel RootLayout;
        private TableLayoutPanel FiltersLayout;

        private Label LblPos;
        private ComboBox CboPos;
        private Label LblFrom;
        private DateTimePicker DtpFrom;
        private Label LblTo;
        private DateTimePicker DtpTo;
        private Label LblSearch;
        private TextBox TxbSearch;
        private Button BtnSearch;
        private Button BtnClear;

        private Label LblTop;
        private NumericUpDown NudTop;

        private DataGridView GridLogs;

        private DataGridViewTextBoxColumn ColCreatedAt;
        private DataGridViewTextBoxColumn ColPos;
        private DataGridViewTextBoxColumn ColOperationName;
        private DataGridViewTextBoxColumn ColAmount;
        private DataGridViewTextBoxColumn ColResponseCode;
        private DataGridViewTextBoxColumn ColStatusName;
        private DataGridViewTextBoxColumn ColTrackingNumber;
        private DataGridViewTextBoxColumn ColHostMessage;

        private TableLayoutPanel BottomLayout;
        private Label LblStatus;
        private Button BtnViewDetail;

        private sealed class PosOption
        {
            public PosOption(string? value, string text)
            {
                this.Value = value;
                this.Text = text;
            }

            public string? Value { get; }

            public string Text { get; }

            public override string ToString()
            {
                return this.Text;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.RootLayout = new TableLayoutPanel();
            this.FiltersLayout = new TableLayoutPanel();

            this.LblPos = new Label();
            this.CboPos = new ComboBox();
            this.LblFrom = new Label();
            this.DtpFrom = new DateTimePicker();
            this.LblTo = new Label();
            this.DtpTo = new DateTimePicker();
            this.LblSearch = new Label();
            this.TxbSearch = new TextBox();
            this.BtnSearch = new Button();
            this.BtnClear = new Button();

            this.LblTop = new Label();
            this.NudTop = new NumericUpDown();

            this.GridLogs = new DataGridView();
            this.ColCreatedAt = new DataGridViewTextBoxColumn();
            this.ColPos = new DataGridViewTextBoxColumn();
            this.ColOperationName = new DataGridViewTextBoxColumn();
            this.ColAmount = new DataGridViewTextBoxColumn();
            this.ColResponseCode = new DataGridViewTextBoxColumn();
            this.ColStatusName = new DataGridViewTextBoxColumn();
            this.ColTrackingNumber = new DataGridViewTextBoxColumn();
            this.ColHostMessage = new DataGridViewTextBoxColumn();

            this.BottomLayout = new TableLayoutPanel();
            this.LblStatus = new Label();
            this.BtnViewDetail = new Button();

            this.RootLayout.SuspendLayout();
            this.FiltersLayout.SuspendLayout();
            this.NudTop.BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.GridLogs).BeginInit();
            this.BottomLayout.SuspendLayout();
            this.SuspendLayout();

            // RootLayout
            this.RootLayout.ColumnCount = 1;
            this.RootLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.RootLayout.Controls.Add(this.FiltersLayout, 0, 0);
            this.RootLayout.Controls.Add(this.GridLogs, 0, 1);
            this.RootLayout.Controls.Add(this.BottomLayout, 0, 2);
            this.RootLayout.Dock = DockStyle.Fill;
            this.RootLayout.Location = new Point(8, 8);
            this.RootLayout.Name = "RootLayout";
            this.RootLayout.RowCount = 3;
            this.RootLayout.RowStyles.Add(new RowStyle());
            this.RootLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.RootLayout.RowStyles.Add(new RowStyle());
            this.RootLayout.Size = new Size(1184, 744);
            this.RootLayout.TabIndex = 0;

            // FiltersLayout
            this.FiltersLayout.AutoSize = true;
            this.FiltersLayout.ColumnCount = 10;
            this.FiltersLayout.ColumnStyles.Add(new ColumnStyle());
            this.FiltersLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90F));
            this.FiltersLayout.ColumnStyles.Add(new ColumnStyle());
            this.FiltersLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 135F));
            this.FiltersLayout.ColumnStyles.Add(new ColumnStyle());
            this.FiltersLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 135F));
            this.FiltersLayout.ColumnStyles.Add(new ColumnStyle());
            this.FiltersLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.FiltersLayout.ColumnStyles.Add(new ColumnStyle());
            this.FiltersLayout.ColumnStyles.Add(new ColumnStyle());
            this.FiltersLayout.Controls.Add(this.LblPos, 0, 0);
            this.FiltersLayout.Controls.Add(this.CboPos, 1, 0);
            this.FiltersLayout.Controls.Add(this.LblFrom, 2, 0);
            this.FiltersLayout.Controls.Add(this.DtpFrom, 3, 0);
            this.FiltersLayout.Controls.Add(this.LblTo, 4, 0);
            this.FiltersLayout.Controls.Add(this.DtpTo, 5, 0);
            this.FiltersLayout.Controls.Add(this.LblSearch, 6, 0);
            this.FiltersLayout.Controls.Add(this.TxbSearch, 7, 0);
            this.FiltersLayout.Controls.Add(this.BtnSearch, 8, 0);
            this.FiltersLayout.Controls.Add(this.BtnClear, 9, 0);
            this.FiltersLayout.Controls.Add(this.LblTop, 0, 1);
            this.FiltersLayout.Controls.Add(this.NudTop, 1, 1);
            this.FiltersLayout.Dock = DockStyle.Top;
            this.FiltersLayout.Location = new Point(3, 3);
            this.FiltersLayout.Name = "FiltersLayout";
            this.FiltersLayout.Padding = new Padding(0, 0, 0, 8);
            this.FiltersLayout.RowCount = 2;
            this.FiltersLayout.RowStyles.Add(new RowStyle());
            this.FiltersLayout.RowStyles.Add(new RowStyle());
            this.FiltersLayout.Size = new Size(1178, 73);
            this.FiltersLayout.TabIndex = 0;

            // LblPos
            this.LblPos.AutoSize = true;
            this.LblPos.Location = new Point(0, 6);
            this.LblPos.Margin = new Padding(0, 6, 6, 0);
            this.LblPos.Name = "LblPos";
            this.LblPos.Size = new Size(31, 13);
            this.LblPos.TabIndex = 0;
            this.LblPos.Text = "POS:";

            // CboPos
            this.CboPos.Dock = DockStyle.Fill;
            this.CboPos.DropDownStyle = ComboBoxStyle.DropDownList;
            this.CboPos.FormattingEnabled = true;
            this.CboPos.Location = new Point(40, 3);
            this.CboPos.Name = "CboPos";
            this.CboPos.Size = new Size(84, 21);
            this.CboPos.TabIndex = 1;

            // LblFrom
            this.LblFrom.AutoSize = true;
            this.LblFrom.Location = new Point(127, 6);
            this.LblFrom.Margin = new Padding(0, 6, 6, 0);
            this.LblFrom.Name = "LblFrom";
            this.LblFrom.Size = new Size(43, 13);
            this.LblFrom.TabIndex = 2;
            this.LblFrom.Text = "Desde:";

            // DtpFrom
            this.DtpFrom.Dock = DockStyle.Fill;
            this.DtpFrom.Format = DateTimePickerFormat.Short;
            this.DtpFrom.Location = new Point(179, 3);
            this.DtpFrom.Name = "DtpFrom";
            this.DtpFrom.ShowCheckBox = true;
            this.DtpFrom.Size = new Size(129, 20);
            this.DtpFrom.TabIndex = 3;

            // LblTo
            this.LblTo.AutoSize = true;
            this.LblTo.Location = new Point(311, 6);
            this.LblTo.Margin = new Padding(0, 6, 6, 0);
            this.LblTo.Name = "LblTo";
            this.LblTo.Size = new Size(43, 13);
            this.LblTo.TabIndex = 4;
            this.LblTo.Text = "Hasta:";

            // DtpTo
            this.DtpTo.Dock = DockStyle.Fill;
            this.DtpTo.Format = DateTimePickerFormat.Short;
            this.DtpTo.Location = new Point(363, 3);
            this.DtpTo.Name = "DtpTo";
            this.DtpTo.ShowCheckBox = true;
            this.DtpTo.Size = new Size(129, 20);
            this.DtpTo.TabIndex = 5;

            // LblSearch
            this.LblSearch.AutoSize = true;
            this.LblSearch.Location = new Point(495, 6);
            this.LblSearch.Margin = new Padding(0, 6, 6, 0);
            this.LblSearch.Name = "LblSearch";
            this.LblSearch.Size = new Size(49, 13);
            this.LblSearch.TabIndex = 6;
            this.LblSearch.Text = "Buscar:";

            // TxbSearch
            this.TxbSearch.Dock = DockStyle.Fill;
            this.TxbSearch.Location = new Point(553, 3);
            this.TxbSearch.Name = "TxbSearch";
            this.TxbSearch.PlaceholderText = "POS, seguimiento, PaymentId, auth, mensaje";
            this.TxbSearch.Size = new Size(453, 20);
            this.TxbSearch.TabIndex = 7;
            this.TxbSearch.KeyDown += this.TxbSearch_KeyDown;

            // BtnSearch
            this.BtnSearch.AutoSize = true;
            this.BtnSearch.Location = new Point(1012, 3);
            this.BtnSearch.Name = "BtnSearch";
            this.BtnSearch.Padding = new Padding(10, 4, 10, 4);
            this.BtnSearch.Size = new Size(78, 33);
            this.BtnSearch.TabIndex = 8;
            this.BtnSearch.Text = "Buscar";
            this.BtnSearch.UseVisualStyleBackColor = true;
            this.BtnSearch.Click += this.BtnSearch_Click;

            // BtnClear
            this.BtnClear.AutoSize = true;
            this.BtnClear.Location = new Point(1096, 3);
            this.BtnClear.Name = "BtnClear";
            this.BtnClear.Padding = new Padding(10, 4, 10, 4);
            this.BtnClear.Size = new Size(79, 33);
            this.BtnClear.TabIndex = 9;
            this.BtnClear.Text = "Limpiar";
            this.BtnClear.UseVisualStyleBackColor = true;
            this.BtnClear.Click += this.BtnClear_Click;

            // LblTop
            this.LblTop.Anchor = AnchorStyles.Left;
            this.LblTop.AutoSize = true;
            this.LblTop.Location = new Point(0, 48);
            this.LblTop.Margin = new Padding(0, 6, 6, 0);
            this.LblTop.Name = "LblTop";
            this.LblTop.Size = new Size(31, 13);
            this.LblTop.TabIndex = 10;
            this.LblTop.Text = "Top:";

            // NudTop
            this.NudTop.Location = new Point(40, 42);
            this.NudTop.Maximum = new decimal(new[] { 1000, 0, 0, 0 });
            this.NudTop.Minimum = new decimal(new[] { 50, 0, 0, 0 });
            this.NudTop.Name = "NudTop";
            this.NudTop.Size = new Size(70, 20);
            this.NudTop.TabIndex = 11;
            this.NudTop.Value = new decimal(new[] { 200, 0, 0, 0 });

            // GridLogs
            this.GridLogs.AllowUserToAddRows = false;
            this.GridLogs.AllowUserToDeleteRows = false;
            this.GridLogs.AllowUserToResizeRows = false;
            this.GridLogs.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.GridLogs.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridLogs.Columns.AddRange(new DataGridViewColumn[]
            {
                this.ColCreatedAt,
                this.ColPos,
                this.ColOperationName,
                this.ColAmount,
                this.ColResponseCode,
                this.ColStatusName,
                this.ColTrackingNumber,
                this.ColHostMessage
            });
            this.GridLogs.Dock = DockStyle.Fill;
            this.GridLogs.Location = new Point(3, 82);
            this.GridLogs.MultiSelect = false;
            this.GridLogs.Name = "GridLogs";
            this.GridLogs.ReadOnly = true;
            this.GridLogs.RowHeadersVisible = false;
            this.GridLogs.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.GridLogs.Size = new Size(1178, 614);
            this.GridLogs.TabIndex = 1;
            this.GridLogs.CellDoubleClick += this.GridLogs_CellDoubleClick;

            // Grid columns
            this.ColCreatedAt.DataPropertyName = "CreatedAt";
            this.ColCreatedAt.FillWeight = 110F;
            this.ColCreatedAt.HeaderText = "Fecha";
            this.ColCreatedAt.Name = "ColCreatedAt";
            this.ColCreatedAt.ReadOnly = true;

            this.ColPos.DataPropertyName = "Pos";
            this.ColPos.FillWeight = 45F;
            this.ColPos.HeaderText = "POS";
            this.ColPos.Name = "ColPos";
            this.ColPos.ReadOnly = true;

            this.ColOperationName.DataPropertyName = "OperationName";
            this.ColOperationName.FillWeight = 80F;
            this.ColOperationName.HeaderText = "Operacion";
            this.ColOperationName.Name = "ColOperationName";
            this.ColOperationName.ReadOnly = true;

            this.ColAmount.DataPropertyName = "Amount";
            this.ColAmount.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            this.ColAmount.DefaultCellStyle.Format = "N2";
            this.ColAmount.FillWeight = 60F;
            this.ColAmount.HeaderText = "Monto";
            this.ColAmount.Name = "ColAmount";
            this.ColAmount.ReadOnly = true;

            this.ColResponseCode.DataPropertyName = "ResponseCode";
            this.ColResponseCode.FillWeight = 45F;
            this.ColResponseCode.HeaderText = "Resp";
            this.ColResponseCode.Name = "ColResponseCode";
            this.ColResponseCode.ReadOnly = true;

            this.ColStatusName.DataPropertyName = "StatusName";
            this.ColStatusName.FillWeight = 70F;
            this.ColStatusName.HeaderText = "Estado";
            this.ColStatusName.Name = "ColStatusName";
            this.ColStatusName.ReadOnly = true;

            this.ColTrackingNumber.DataPropertyName = "TrackingNumber";
            this.ColTrackingNumber.FillWeight = 85F;
            this.ColTrackingNumber.HeaderText = "Seguimiento";
            this.ColTrackingNumber.Name = "ColTrackingNumber";
            this.ColTrackingNumber.ReadOnly = true;
            
            this.ColHostMessage.DataPropertyName = "HostMessage";
            this.ColHostMessage.FillWeight = 180F;
            this.ColHostMessage.HeaderText = "Mensaje";
            this.ColHostMessage.Name = "ColHostMessage";
            this.ColHostMessage.ReadOnly = true;

            // BottomLayout
            this.BottomLayout.AutoSize = true;
            this.BottomLayout.ColumnCount = 2;
            this.BottomLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.BottomLayout.ColumnStyles.Add(new ColumnStyle());
            this.BottomLayout.Controls.Add(this.LblStatus, 0, 0);
            this.BottomLayout.Controls.Add(this.BtnViewDetail, 1, 0);
            this.BottomLayout.Dock = DockStyle.Fill;
            this.BottomLayout.Location = new Point(3, 702);
            this.BottomLayout.Name = "BottomLayout";
            this.BottomLayout.RowCount = 1;
            this.BottomLayout.RowStyles.Add(new RowStyle());
            this.BottomLayout.Size = new Size(1178, 39);
            this.BottomLayout.TabIndex = 2;

            // LblStatus
            this.LblStatus.AutoSize = true;
            this.LblStatus.Dock = DockStyle.Fill;
            this.LblStatus.Location = new Point(3, 0);
            this.LblStatus.Name = "LblStatus";
            this.LblStatus.Padding = new Padding(3, 8, 3, 0);
            this.LblStatus.Size = new Size(1063, 39);
            this.LblStatus.TabIndex = 0;
            this.LblStatus.Text = "Listo";

            // BtnViewDetail
            this.BtnViewDetail.AutoSize = true;
            this.BtnViewDetail.Location = new Point(1072, 3);
            this.BtnViewDetail.Name = "BtnViewDetail";
            this.BtnViewDetail.Padding = new Padding(10, 4, 10, 4);
            this.BtnViewDetail.Size = new Size(103, 33);
            this.BtnViewDetail.TabIndex = 1;
            this.BtnViewDetail.Text = "Ver detalle";
            this.BtnViewDetail.UseVisualStyleBackColor = true;
            this.BtnViewDetail.Click += this.BtnViewDetail_Click;

            // Form
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(1200, 760);
            this.Controls.Add(this.RootLayout);
            this.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.MinimumSize = new Size(980, 640);
            this.Name = "FrmTransactionLogs";
            this.Padding = new Padding(8);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Bitacora de transacciones";
            this.RootLayout.ResumeLayout(false);
            this.RootLayout.PerformLayout();
            this.FiltersLayout.ResumeLayout(false);
            this.FiltersLayout.PerformLayout();
            this.NudTop.EndInit();
            ((System.ComponentModel.ISupportInitialize)this.GridLogs).EndInit();
            this.BottomLayout.ResumeLayout(false);
            this.BottomLayout.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
