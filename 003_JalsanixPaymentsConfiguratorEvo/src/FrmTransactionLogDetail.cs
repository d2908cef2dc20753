/*
 * Shows a read-only window with every field of one transaction log record. The constructor builds
 * the controls, fills a two-column summary grid by reflecting over the record's public properties,
 * and puts the four large text fields on tabs of their own. API JSON is re-indented when it
 * parses, while the request and response payloads are shown as stored. The window title ends with
 * the record's LogId.
 */
using Jalsanix.Payments.Abstractions.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Windows.Forms;

namespace Jalsanix.Payments.Configurator.Evo
{
    public class FrmTransactionLogDetail : Form
    {
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel RootLayout;
        private TabControl TabsDetail;
        private TabPage TabSummary;
        private DataGridView GridSummary;
        private DataGridViewTextBoxColumn ColPropertyName;
        private DataGridViewTextBoxColumn ColPropertyValue;
        private TabPage TabApiRequest;
        private RichTextBox RtbApiRequest;
        private TabPage TabApiResponse;
        private RichTextBox RtbApiResponse;
        private TabPage TabRequest;
        private RichTextBox RtbRequest;
        private TabPage TabResponse;
        private RichTextBox RtbResponse;
        private Panel BottomPanel;
        private Button BtnClose;

        /// <summary>
        /// Inicializa el formulario de detalle de trazabilidad cargando la información completa.
        /// </summary>
        /// <param name="detail">Detalle con todos los datos de la traza.</param>
        public FrmTransactionLogDetail(TransactionLogDetail detail)
        {
            InitializeComponent();

            // Leaves the summary holding only the rows that LoadSummary adds.
            GridSummary.Rows.Clear();

            LoadSummary(detail);

            // Only the two API JSON fields go through the formatter. The payloads below are shown
            // verbatim, and null becomes empty text.
            RtbApiRequest.Text = FormatJsonIfPossible(detail.ApiRequestJson);
            RtbApiResponse.Text = FormatJsonIfPossible(detail.ApiResponseJson);
            RtbRequest.Text = detail.RequestPayload ?? string.Empty;
            RtbResponse.Text = detail.ResponsePayload ?? string.Empty;

            Text = $"Detalle de transaccion - {detail.LogId}";
        }

        /// <summary>
        /// Carga los campos principales de la transacción en la cuadrícula de resumen.
        /// </summary>
        /// <param name="detail">Detalle con todos los datos de la traza.</param>
        private void LoadSummary(TransactionLogDetail detail)
        {
            // Leaves out the four large text properties because they have their own tabs. Any
            // other public instance property gets a row automatically, in the order reflection
            // returns them.
            var props = typeof(TransactionLogDetail)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name != nameof(TransactionLogDetail.RequestPayload)
                         && p.Name != nameof(TransactionLogDetail.ResponsePayload)
                         && p.Name != nameof(TransactionLogDetail.ApiRequestJson)
                         && p.Name != nameof(TransactionLogDetail.ApiResponseJson));

            foreach (var prop in props)
            {
                // Uses the DisplayNameAttribute label when the property has one, and otherwise the
                // raw property name.
                var displayName = prop.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? prop.Name;
                var value = prop.GetValue(detail);
                var text = FormatValue(value);
                GridSummary.Rows.Add(displayName, text);
            }
        }

        /// <summary>
        /// Formatea un valor para su visualización en la tabla.
        /// </summary>
        /// <param name="value">Valor a formatear.</param>
        /// <returns>Cadena con la representación del valor.</returns>
        private static string FormatValue(object? value) => value switch
        {
            null => string.Empty,
            DateTime dt => dt.ToString("g"),
            decimal dec => dec.ToString("N4"),
            bool b => b ? "True" : "False",
            _ => value.ToString() ?? string.Empty
        };

        /// <summary>
        /// Formatea una cadena JSON con sangrado para lectura. Si no es JSON válido, devuelve la cadena sin cambios.
        /// </summary>
        /// <param name="value">Cadena potencialmente JSON.</param>
        /// <returns>JSON formateado o la cadena original.</returns>
        private static string FormatJsonIfPossible(string? value)
        {
            // Null, empty or whitespace-only input leaves the tab blank.
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            try
            {
                // Parsing and serializing the root element again gives indented output; for
                // example, {"a":1} becomes a multi-line block. The using statement releases the
                // document's pooled buffers.
                using var doc = JsonDocument.Parse(value);
                return JsonSerializer.Serialize(doc.RootElement, new JsonSerializerOptions { WriteIndented = true });
            }
            catch
            {
                // Any parse failure, such as plain text or truncated JSON, returns the input
                // unchanged instead of throwing.
                return value;
            }
        }

        /// <summary>
        /// Cierra el formulario de detalle.
        /// </summary>
        private void BtnClose_Click(object sender, EventArgs e) => Close();

        /// <summary>
        /// Disposes the designer component container, if there is one, before the base form
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while all the controls are configured and resumed once at the end.
        /// The tabs are added as Summary, Trama, Respuesta, API Request, API Response, which sets
        /// the order shown.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.RootLayout = new System.Windows.Forms.TableLayoutPanel();
            this.TabsDetail = new System.Windows.Forms.TabControl();
            this.TabSummary = new System.Windows.Forms.TabPage();
            this.GridSummary = new System.Windows.Forms.DataGridView();
            this.ColPropertyName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColPropertyValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TabApiRequest = new System.Windows.Forms.TabPage();
            this.RtbApiRequest = new System.Windows.Forms.RichTextBox();
            this.TabApiResponse = new System.Windows.Forms.TabPage();
            this.RtbApiResponse = new System.Windows.Forms.RichTextBox();
            this.TabRequest = new System.Windows.Forms.TabPage();
            this.RtbRequest = new System.Windows.Forms.RichTextBox();
            this.TabResponse = new System.Windows.Forms.TabPage();
            this.RtbResponse = new System.Windows.Forms.RichTextBox();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.BtnClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.GridSummary)).BeginInit();
            this.RootLayout.SuspendLayout();
            this.TabsDetail.SuspendLayout();
            this.TabSummary.SuspendLayout();
            this.TabApiRequest.SuspendLayout();
            this.TabApiResponse.SuspendLayout();
            this.TabRequest.SuspendLayout();
            this.TabResponse.SuspendLayout();
            this.BottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // RootLayout
            // 
            this.RootLayout.ColumnCount = 1;
            this.RootLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.RootLayout.Controls.Add(this.TabsDetail, 0, 0);
            this.RootLayout.Controls.Add(this.BottomPanel, 0, 1);
            this.RootLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RootLayout.Location = new System.Drawing.Point(8, 8);
            this.RootLayout.Name = "RootLayout";
            this.RootLayout.RowCount = 2;
            this.RootLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.RootLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.RootLayout.Size = new System.Drawing.Size(884, 644);
            this.RootLayout.TabIndex = 0;
            // 
            // TabsDetail
            // 
            this.TabsDetail.Controls.Add(this.TabSummary);
            this.TabsDetail.Controls.Add(this.TabRequest);
            this.TabsDetail.Controls.Add(this.TabResponse);
            this.TabsDetail.Controls.Add(this.TabApiRequest);
            this.TabsDetail.Controls.Add(this.TabApiResponse);
            this.TabsDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabsDetail.Location = new System.Drawing.Point(3, 3);
            this.TabsDetail.Name = "TabsDetail";
            this.TabsDetail.SelectedIndex = 0;
            this.TabsDetail.Size = new System.Drawing.Size(878, 599);
            this.TabsDetail.TabIndex = 0;
            // 
            // TabSummary
            // 
            this.TabSummary.Controls.Add(this.GridSummary);
            this.TabSummary.Location = new System.Drawing.Point(4, 22);
            this.TabSummary.Name = "TabSummary";
            this.TabSummary.Padding = new System.Windows.Forms.Padding(3);
            this.TabSummary.Size = new System.Drawing.Size(870, 573);
            this.TabSummary.TabIndex = 0;
            this.TabSummary.Text = "Resumen";
            this.TabSummary.UseVisualStyleBackColor = true;
            // 
            // GridSummary
            // 
            this.GridSummary.AllowUserToAddRows = false;
            this.GridSummary.AllowUserToDeleteRows = false;
            this.GridSummary.AllowUserToResizeColumns = false;
            this.GridSummary.AllowUserToResizeRows = false;
            this.GridSummary.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.GridSummary.BackgroundColor = System.Drawing.SystemColors.Window;
            this.GridSummary.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.GridSummary.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.GridSummary.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.GridSummary.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColPropertyName,
            this.ColPropertyValue});
            this.GridSummary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridSummary.Location = new System.Drawing.Point(3, 3);
            this.GridSummary.MultiSelect = false;
            this.GridSummary.Name = "GridSummary";
            this.GridSummary.ReadOnly = true;
            this.GridSummary.RowHeadersVisible = false;
            this.GridSummary.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.GridSummary.Size = new System.Drawing.Size(864, 567);
            this.GridSummary.TabIndex = 0;
            // 
            // ColPropertyName
            // 
            this.ColPropertyName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.WhiteSmoke;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ColPropertyName.DefaultCellStyle = dataGridViewCellStyle1;
            this.ColPropertyName.HeaderText = "Propiedad";
            this.ColPropertyName.MinimumWidth = 140;
            this.ColPropertyName.Name = "ColPropertyName";
            this.ColPropertyName.ReadOnly = true;
            this.ColPropertyName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColPropertyName.Width = 140;
            // 
            // ColPropertyValue
            // 
            this.ColPropertyValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ColPropertyValue.DefaultCellStyle = dataGridViewCellStyle2;
            this.ColPropertyValue.HeaderText = "Valor";
            this.ColPropertyValue.Name = "ColPropertyValue";
            this.ColPropertyValue.ReadOnly = true;
            this.ColPropertyValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // TabApiRequest
            // 
            this.TabApiRequest.Controls.Add(this.RtbApiRequest);
            this.TabApiRequest.Location = new System.Drawing.Point(4, 22);
            this.TabApiRequest.Name = "TabApiRequest";
            this.TabApiRequest.Padding = new System.Windows.Forms.Padding(3);
            this.TabApiRequest.Size = new System.Drawing.Size(870, 573);
            this.TabApiRequest.TabIndex = 3;
            this.TabApiRequest.Text = "API Request";
            this.TabApiRequest.UseVisualStyleBackColor = true;
            // 
            // RtbApiRequest
            // 
            this.RtbApiRequest.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(30)))), ((int)(((byte)(30)))));
            this.RtbApiRequest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RtbApiRequest.Font = new System.Drawing.Font("Consolas", 9F);
            this.RtbApiRequest.ForeColor = System.Drawing.Color.Gainsboro;
            this.RtbApiRequest.Location = new System.Drawing.Point(3, 3);
            this.RtbApiRequest.Name = "RtbApiRequest";
            this.RtbApiRequest.ReadOnly = true;
            this.RtbApiRequest.Size = new System.Drawing.Size(864, 567);
            this.RtbApiRequest.TabIndex = 0;
            this.RtbApiRequest.Text = "";
            this.RtbApiRequest.WordWrap = true;
            // 
            // TabApiResponse
            // 
            this.TabApiResponse.Controls.Add(this.RtbApiResponse);
            this.TabApiResponse.Location = new System.Drawing.Point(4, 22);
            this.TabApiResponse.Name = "TabApiResponse";
            this.TabApiResponse.Padding = new System.Windows.Forms.Padding(3);
            this.TabApiResponse.Size = new System.Drawing.Size(870, 573);
            this.TabApiResponse.TabIndex = 4;
            this.TabApiResponse.Text = "API Response";
            this.TabApiResponse.UseVisualStyleBackColor = true;
            // 
            // RtbApiResponse
            // 
            this.RtbApiResponse.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(30)))), ((int)(((byte)(30)))));
            this.RtbApiResponse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RtbApiResponse.Font = new System.Drawing.Font("Consolas", 9F);
            this.RtbApiResponse.ForeColor = System.Drawing.Color.Gainsboro;
            this.RtbApiResponse.Location = new System.Drawing.Point(3, 3);
            this.RtbApiResponse.Name = "RtbApiResponse";
            this.RtbApiResponse.ReadOnly = true;
            this.RtbApiResponse.Size = new System.Drawing.Size(864, 567);
            this.RtbApiResponse.TabIndex = 0;
            this.RtbApiResponse.Text = "";
            this.RtbApiResponse.WordWrap = true;
            // 
            // TabRequest
            // 
            this.TabRequest.Controls.Add(this.RtbRequest);
            this.TabRequest.Location = new System.Drawing.Point(4, 22);
            this.TabRequest.Name = "TabRequest";
            this.TabRequest.Padding = new System.Windows.Forms.Padding(3);
            this.TabRequest.Size = new System.Drawing.Size(870, 573);
            this.TabRequest.TabIndex = 1;
            this.TabRequest.Text = "Trama";
            this.TabRequest.UseVisualStyleBackColor = true;
            // 
            // RtbRequest
            // 
            this.RtbRequest.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(30)))), ((int)(((byte)(30)))));
            this.RtbRequest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RtbRequest.Font = new System.Drawing.Font("Consolas", 9F);
            this.RtbRequest.ForeColor = System.Drawing.Color.Gainsboro;
            this.RtbRequest.Location = new System.Drawing.Point(3, 3);
            this.RtbRequest.Name = "RtbRequest";
            this.RtbRequest.ReadOnly = true;
            this.RtbRequest.Size = new System.Drawing.Size(864, 567);
            this.RtbRequest.TabIndex = 0;
            this.RtbRequest.Text = "";
            this.RtbRequest.WordWrap = true;
            // 
            // TabResponse
            // 
            this.TabResponse.Controls.Add(this.RtbResponse);
            this.TabResponse.Location = new System.Drawing.Point(4, 22);
            this.TabResponse.Name = "TabResponse";
            this.TabResponse.Padding = new System.Windows.Forms.Padding(3);
            this.TabResponse.Size = new System.Drawing.Size(870, 573);
            this.TabResponse.TabIndex = 2;
            this.TabResponse.Text = "Respuesta";
            this.TabResponse.UseVisualStyleBackColor = true;
            // 
            // RtbResponse
            // 
            this.RtbResponse.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(30)))), ((int)(((byte)(30)))));
            this.RtbResponse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RtbResponse.Font = new System.Drawing.Font("Consolas", 9F);
            this.RtbResponse.ForeColor = System.Drawing.Color.Gainsboro;
            this.RtbResponse.Location = new System.Drawing.Point(3, 3);
            this.RtbResponse.Name = "RtbResponse";
            this.RtbResponse.ReadOnly = true;
            this.RtbResponse.Size = new System.Drawing.Size(864, 567);
            this.RtbResponse.TabIndex = 0;
            this.RtbResponse.Text = "";
            this.RtbResponse.WordWrap = true;
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.BtnClose);
            this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BottomPanel.Location = new System.Drawing.Point(3, 608);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new System.Drawing.Size(878, 33);
            this.BottomPanel.TabIndex = 1;
            // 
            // BtnClose
            // 
            this.BtnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnClose.Location = new System.Drawing.Point(775, 3);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(100, 27);
            this.BtnClose.TabIndex = 0;
            this.BtnClose.Text = "Cerrar";
            this.BtnClose.UseVisualStyleBackColor = true;
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // FrmTransactionLogDetail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(900, 660);
            this.Controls.Add(this.RootLayout);
            this.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(700, 500);
            this.Name = "FrmTransactionLogDetail";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Detalle de transaccion";
            this.RootLayout.ResumeLayout(false);
            this.TabsDetail.ResumeLayout(false);
            this.TabSummary.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GridSummary)).EndInit();
            this.TabApiRequest.ResumeLayout(false);
            this.TabApiResponse.ResumeLayout(false);
            this.TabRequest.ResumeLayout(false);
            this.TabResponse.ResumeLayout(false);
            this.BottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
