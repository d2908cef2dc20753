/*
 * Edits four receipt-label strings kept in each terminal's remote configuration through
 * ConfiguratorEvoAppService. Load and the Leer button fill the boxes from the configuration of
 * Pos. Grabar writes the trimmed values into every listed terminal's configuration and then
 * reloads. The Task methods show their own errors, so the empty catches in the async void handlers
 * rarely see an exception.
 */
using System.ComponentModel;
using Jalsanix.Payments.Configurator.Evo.Services;

namespace Jalsanix.Payments.Configurator.Evo;

public partial class FrmLabels : Form
{
    private readonly ConfiguratorEvoAppService _appService;

    /// <summary>
    /// Kept out of designer serialization. Load reads it, so set it before the form is shown.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Pos { get; set; } = "01";

    public FrmLabels(ConfiguratorEvoAppService appService)
    {
        InitializeComponent();
        _appService = appService;
    }

    private async void FrmLabels_Load(object sender, EventArgs e)
    {
        try
        {
            await LoadDataAsync();
        }
        catch
        {
            // Silenciar errores de carga inicial
        }
    }

    private async Task LoadDataAsync()
    {
        try
        {
            var config = await _appService.GetRemoteConfigAsync(Pos);
            // A null result only shows an error, and the boxes keep their current text.
            if (config != null)
            {
                TxbCtls.Text = config.CtlsLabel;
                TxbFirmaChip.Text = config.FirmaChip;
                TxbFirmaCtls.Text = config.FirmaCtls;
                TxbFirmaNormal.Text = config.FirmaNormal;
            }
            else
            {
                MessageBox.Show($"Configuration for POS {Pos} not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error loading data: {ex.Message}");
        }
    }

    private async void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            await SaveDataAsync();
        }
        catch
        {
            // Silenciar errores de guardado
        }
    }

    private async Task SaveDataAsync()
    {
        try
        {
            var poses = await _appService.GetPosListAsync();
            var count = 0;
            // Terminals whose configuration is null are skipped and not counted, so three listed
            // with one missing reports 2.
            foreach (var pos in poses)
            {
                var config = await _appService.GetRemoteConfigAsync(pos);
                if (config != null)
                {
                    config.CtlsLabel = TxbCtls.Text.Trim();
                    config.FirmaChip = TxbFirmaChip.Text.Trim();
                    config.FirmaCtls = TxbFirmaCtls.Text.Trim();
                    config.FirmaNormal = TxbFirmaNormal.Text.Trim();

                    // Saves run one at a time. If one throws, the earlier saves stay, the loop
                    // stops, and the success message and reload are skipped.
                    await _appService.SaveRemoteConfigAsync(config);
                    count++;
                }
            }

            MessageBox.Show($"Labels updated for {count} terminals!", "Configuracion", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Refreshes the boxes from Pos's configuration as stored after the save.
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error saving data: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private async void btnLoad_Click(object sender, EventArgs e)
    {
        try
        {
            await LoadDataAsync();
        }
        catch
        {
            // Silenciar errores de carga
        }
    }
}
