/*
 * Shows a given title and JSON text in a read-only box. Copy puts non-empty text on the clipboard
 * and confirms, and Close closes the form.
 */
namespace Jalsanix.Payments.Configurator.Evo;

public partial class FrmData : Form
{
    public FrmData(string title, string jsonContent)
    {
        // Creates TxbJson and sets the designer title, so it must run before both assignments
        // below.
        InitializeComponent();
        Text = title;
        TxbJson.Text = jsonContent;
    }

    private void BtnCopy_Click(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(TxbJson.Text))
        {
            Clipboard.SetText(TxbJson.Text);
            MessageBox.Show("Copiado al portapapeles", "Copiar", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    private void BtnClose_Click(object sender, EventArgs e)
    {
        Close();
    }
}
