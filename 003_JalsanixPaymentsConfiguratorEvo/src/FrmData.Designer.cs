namespace Jalsanix.Payments.Configurator.Evo;

partial class FrmData
{
    private System.ComponentModel.IContainer components;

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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmData));
        TxbJson = new System.Windows.Forms.RichTextBox();
        BtnCopy = new System.Windows.Forms.Button();
        BtnClose = new System.Windows.Forms.Button();
        SuspendLayout();

        TxbJson.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
        TxbJson.BackColor = System.Drawing.Color.FromArgb(30, 30, 30);
        TxbJson.Font = new System.Drawing.Font("Consolas", 9F);
        TxbJson.ForeColor = System.Drawing.Color.LightGray;
        TxbJson.Location = new System.Drawing.Point(12, 12);
        TxbJson.Name = "TxbJson";
        TxbJson.ReadOnly = true;
        TxbJson.Size = new System.Drawing.Size(560, 380);
        TxbJson.TabIndex = 0;
        TxbJson.Text = "";
        TxbJson.WordWrap = false;

        BtnCopy.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
        BtnCopy.Location = new System.Drawing.Point(12, 405);
        BtnCopy.Name = "BtnCopy";
        BtnCopy.Size = new System.Drawing.Size(120, 30);
        BtnCopy.TabIndex = 1;
        BtnCopy.Text = "Copiar JSON";
        BtnCopy.UseVisualStyleBackColor = true;
        BtnCopy.Click += new System.EventHandler(BtnCopy_Click);

        BtnClose.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
        BtnClose.Location = new System.Drawing.Point(472, 405);
        BtnClose.Name = "BtnClose";
        BtnClose.Size = new System.Drawing.Size(100, 30);
        BtnClose.TabIndex = 2;
        BtnClose.Text = "Cerrar";
        BtnClose.UseVisualStyleBackColor = true;
        BtnClose.Click += new System.EventHandler(BtnClose_Click);

        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        ClientSize = new System.Drawing.Size(584, 447);
        Controls.Add(BtnClose);
        Controls.Add(BtnCopy);
        Controls.Add(TxbJson);
        Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        MinimumSize = new System.Drawing.Size(400, 300);
        Name = "FrmData";
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Respuesta JSON";
        ResumeLayout(false);
    }

    private System.Windows.Forms.RichTextBox TxbJson;
    private System.Windows.Forms.Button BtnCopy;
    private System.Windows.Forms.Button BtnClose;
}
