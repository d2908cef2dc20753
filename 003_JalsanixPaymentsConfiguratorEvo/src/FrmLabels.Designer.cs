namespace Jalsanix.Payments.Configurator.Evo;

partial class FrmLabels
{
    private System.ComponentModel.IContainer components = null;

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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLabels));
        Label1 = new System.Windows.Forms.Label();
        TxbFirmaChip = new System.Windows.Forms.TextBox();
        TxbFirmaCtls = new System.Windows.Forms.TextBox();
        Label2 = new System.Windows.Forms.Label();
        TxbFirmaNormal = new System.Windows.Forms.TextBox();
        Label3 = new System.Windows.Forms.Label();
        GroupBox1 = new System.Windows.Forms.GroupBox();
        TextBox6 = new System.Windows.Forms.TextBox();
        TextBox5 = new System.Windows.Forms.TextBox();
        TextBox4 = new System.Windows.Forms.TextBox();
        TxbCtls = new System.Windows.Forms.TextBox();
        Label4 = new System.Windows.Forms.Label();
        btnRead = new System.Windows.Forms.Button();
        btnSave = new System.Windows.Forms.Button();
        GroupBox1.SuspendLayout();
        SuspendLayout();
        // 
        // Label1
        // 
        Label1.AutoSize = true;
        Label1.Location = new System.Drawing.Point(49, 36);
        Label1.Name = "Label1";
        Label1.Size = new System.Drawing.Size(31, 13);
        Label1.TabIndex = 3;
        Label1.Text = "Chip";
        // 
        // TxbFirmaChip
        // 
        TxbFirmaChip.Location = new System.Drawing.Point(94, 33);
        TxbFirmaChip.MaxLength = 200;
        TxbFirmaChip.Name = "TxbFirmaChip";
        TxbFirmaChip.Size = new System.Drawing.Size(373, 20);
        TxbFirmaChip.TabIndex = 0;
        TxbFirmaChip.Text = "    AUTORIZADO CON FIRMA ELECTRONICA";
        // 
        // TxbFirmaCtls
        // 
        TxbFirmaCtls.Location = new System.Drawing.Point(94, 69);
        TxbFirmaCtls.MaxLength = 200;
        TxbFirmaCtls.Name = "TxbFirmaCtls";
        TxbFirmaCtls.Size = new System.Drawing.Size(373, 20);
        TxbFirmaCtls.TabIndex = 1;
        TxbFirmaCtls.Text = "             AUTORIZADO SIN FIRMA";
        // 
        // Label2
        // 
        Label2.AutoSize = true;
        Label2.Location = new System.Drawing.Point(15, 72);
        Label2.Name = "Label2";
        Label2.Size = new System.Drawing.Size(73, 13);
        Label2.TabIndex = 4;
        Label2.Text = "Contactless";
        // 
        // TxbFirmaNormal
        // 
        TxbFirmaNormal.Location = new System.Drawing.Point(94, 104);
        TxbFirmaNormal.MaxLength = 200;
        TxbFirmaNormal.Name = "TxbFirmaNormal";
        TxbFirmaNormal.Size = new System.Drawing.Size(373, 20);
        TxbFirmaNormal.TabIndex = 2;
        TxbFirmaNormal.Text = "FIRMA:______________________________";
        // 
        // Label3
        // 
        Label3.AutoSize = true;
        Label3.Location = new System.Drawing.Point(45, 107);
        Label3.Name = "Label3";
        Label3.Size = new System.Drawing.Size(43, 13);
        Label3.TabIndex = 5;
        Label3.Text = "Normal";
        // 
        // GroupBox1
        // 
        GroupBox1.Controls.Add(TextBox6);
        GroupBox1.Controls.Add(TextBox5);
        GroupBox1.Controls.Add(TxbFirmaChip);
        GroupBox1.Controls.Add(TxbFirmaNormal);
        GroupBox1.Controls.Add(Label1);
        GroupBox1.Controls.Add(Label3);
        GroupBox1.Controls.Add(Label2);
        GroupBox1.Controls.Add(TxbFirmaCtls);
        GroupBox1.Controls.Add(TextBox4);
        GroupBox1.Location = new System.Drawing.Point(26, 54);
        GroupBox1.Name = "GroupBox1";
        GroupBox1.Size = new System.Drawing.Size(489, 156);
        GroupBox1.TabIndex = 0;
        GroupBox1.TabStop = false;
        GroupBox1.Text = "Seccion Firma";
        // 
        // TextBox6
        // 
        TextBox6.BorderStyle = System.Windows.Forms.BorderStyle.None;
        TextBox6.Location = new System.Drawing.Point(96, 92);
        TextBox6.Name = "TextBox6";
        TextBox6.ReadOnly = true;
        TextBox6.Size = new System.Drawing.Size(373, 13);
        TextBox6.TabIndex = 8;
        TextBox6.Text = "123456789012345678901234567890123456789012345678901234567890";
        // 
        // TextBox5
        // 
        TextBox5.BorderStyle = System.Windows.Forms.BorderStyle.None;
        TextBox5.Location = new System.Drawing.Point(96, 57);
        TextBox5.Name = "TextBox5";
        TextBox5.ReadOnly = true;
        TextBox5.Size = new System.Drawing.Size(373, 13);
        TextBox5.TabIndex = 7;
        TextBox5.Text = "123456789012345678901234567890123456789012345678901234567890";
        // 
        // TextBox4
        // 
        TextBox4.BorderStyle = System.Windows.Forms.BorderStyle.None;
        TextBox4.Location = new System.Drawing.Point(96, 19);
        TextBox4.Name = "TextBox4";
        TextBox4.ReadOnly = true;
        TextBox4.Size = new System.Drawing.Size(373, 13);
        TextBox4.TabIndex = 6;
        TextBox4.Text = "123456789012345678901234567890123456789012345678901234567890";
        // 
        // TxbCtls
        // 
        TxbCtls.Location = new System.Drawing.Point(120, 15);
        TxbCtls.MaxLength = 20;
        TxbCtls.Name = "TxbCtls";
        TxbCtls.Size = new System.Drawing.Size(101, 20);
        TxbCtls.TabIndex = 0;
        TxbCtls.Text = "@ctls";
        // 
        // Label4
        // 
        Label4.AutoSize = true;
        Label4.Location = new System.Drawing.Point(35, 18);
        Label4.Name = "Label4";
        Label4.Size = new System.Drawing.Size(79, 13);
        Label4.TabIndex = 3;
        Label4.Text = "Etiqueta FII";
        // 
        // btnRead
        // 
        btnRead.Location = new System.Drawing.Point(350, 13);
        btnRead.Name = "btnRead";
        btnRead.Size = new System.Drawing.Size(75, 23);
        btnRead.TabIndex = 1;
        btnRead.Text = "Leer";
        btnRead.UseVisualStyleBackColor = true;
        btnRead.Click += btnLoad_Click;
        // 
        // btnSave
        // 
        btnSave.Location = new System.Drawing.Point(440, 13);
        btnSave.Name = "btnSave";
        btnSave.Size = new System.Drawing.Size(75, 23);
        btnSave.TabIndex = 2;
        btnSave.Text = "Grabar";
        btnSave.UseVisualStyleBackColor = true;
        btnSave.Click += btnSave_Click;
        // 
        // FrmLabels
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        ClientSize = new System.Drawing.Size(540, 237);
        Controls.Add(btnSave);
        Controls.Add(btnRead);
        Controls.Add(TxbCtls);
        Controls.Add(Label4);
        Controls.Add(GroupBox1);
        Font = new System.Drawing.Font("Consolas", 8.25F);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FrmLabels";
        Load += FrmLabels_Load;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        Text = "Etiquetas para impresion en nota";
        GroupBox1.ResumeLayout(false);
        GroupBox1.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    private System.Windows.Forms.Label Label1;
    private System.Windows.Forms.TextBox TxbFirmaChip;
    private System.Windows.Forms.TextBox TxbFirmaCtls;
    private System.Windows.Forms.Label Label2;
    private System.Windows.Forms.TextBox TxbFirmaNormal;
    private System.Windows.Forms.Label Label3;
    private System.Windows.Forms.GroupBox GroupBox1;
    private System.Windows.Forms.TextBox TxbCtls;
    private System.Windows.Forms.Label Label4;
    private System.Windows.Forms.Button btnRead;
    private System.Windows.Forms.Button btnSave;
    private System.Windows.Forms.TextBox TextBox4;
    private System.Windows.Forms.TextBox TextBox6;
    private System.Windows.Forms.TextBox TextBox5;
}
