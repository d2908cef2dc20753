/*
 * Lists payment transaction logs filtered by POS, date range, free text and a row limit, and opens
 * a detail dialog for the selected entry. On load it fills the POS list from the app service,
 * preselects the POS from the local config, sets a 31-day range and runs the first query. Every
 * query path (the search button, Enter in the search box and clearing the filters) goes through
 * LoadLogsAsync. That method reads the filter controls and binds the results through the shared
 * BindingSource.
 */
namespace Jalsanix.Payments.Configurator.Evo
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Jalsanix.Payments.Abstractions.Models;
    using Jalsanix.Payments.Configurator.Evo.Services;

    public partial class FrmTransactionLogs : Form
    {
        private readonly ConfiguratorEvoAppService _appService;
        /// <summary>
        /// This is the grid's only data source. LoadLogsAsync swaps its list on each query.
        /// </summary>
        private readonly BindingSource _bindingSource = new();

        public FrmTransactionLogs(ConfiguratorEvoAppService appService)
        {
            _appService = appService;

            this.InitializeComponent();
            // Formatting runs once on the unbound grid and again right after the binding source is
            // attached.
            this.DgvFormat(this.GridLogs);
            this.GridLogs.DataSource = this._bindingSource;
            this.DgvFormat(this.GridLogs);
        }

        /// <summary>
        /// Runs as async void, so failures from the config load or the POS list go only to the
        /// console. LoadLogsAsync reports its own errors in a message box.
        /// </summary>
        protected override async void OnLoad(System.EventArgs e)
        {
            try
            {
                base.OnLoad(e);

                var localConfig = _appService.LoadLocalConfig();
                // The initial range is 31 days, while ClearFiltersAsync resets it to 7.
                this.DtpFrom.Value = DateTime.Today.AddDays(-31);
                this.DtpTo.Value = DateTime.Today;
                this.DtpFrom.Checked = true;
                this.DtpTo.Checked = true;

                // The POS list has to be filled first, because LoadLogsAsync reads the selected
                // PosOption.
                await LoadPosListAsync(localConfig.Pos);
                await LoadLogsAsync();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        private async Task LoadPosListAsync(string selectedPos)
        {
            var posList = await _appService.GetPosListAsync();
            this.CboPos.BeginUpdate();
            this.CboPos.Items.Clear();
            // "Todas" carries an empty string as its value and stays at index 0, which
            // ClearFiltersAsync relies on.
            this.CboPos.Items.Add(new PosOption(string.Empty, "Todas"));
            foreach (var pos in posList
                         .Where(p => !string.IsNullOrWhiteSpace(p))
                         .Distinct()
                         .OrderBy(p => p))
            {
                this.CboPos.Items.Add(new PosOption(pos, pos));
            }
            this.CboPos.EndUpdate();

            var selectedValue = this.CboPos.Items.OfType<PosOption>()
                .FirstOrDefault(p => p.Value == selectedPos);
            // If no entry has exactly selectedPos as its value, including when it is null, "Todas"
            // is selected instead.
            this.CboPos.SelectedItem = selectedValue ?? this.CboPos.Items[0];
        }


        private async Task ClearFiltersAsync()
        {
            var today = DateTime.Today;
            this.CboPos.SelectedIndex = 0;
            this.TxbSearch.Clear();
            this.DtpFrom.Value = today.AddDays(-7);
            this.DtpTo.Value = today;
            this.DtpFrom.Checked = true;
            this.DtpTo.Checked = true;
            // 200 lies inside the designer range of 50 to 1000.
            this.NudTop.Value = 200;

            await LoadLogsAsync();
        }

        private async Task LoadLogsAsync()
        {
            try
            {
                this.UseWaitCursor = true;
                this.BtnSearch.Enabled = false;
                this.LblStatus.Text = "Consultando bitacora...";

                // "Todas" passes an empty string. If nothing is selected, null is passed.
                var pos = (this.CboPos.SelectedItem as PosOption)?.Value;
                // Dates are sent as midnight values only when their checkbox is ticked; otherwise
                // null leaves that end of the range open.
                var result = await _appService.GetTransactionLogsAsync(
                    pos,
                    this.DtpFrom.Checked ? this.DtpFrom.Value.Date : null,
                    this.DtpTo.Checked ? this.DtpTo.Value.Date : null,
                    this.TxbSearch.Text,
                    (int)this.NudTop.Value);

                this._bindingSource.DataSource = result;
                // The grid was bound in the constructor, before the list existed; binding it again
                // now makes Mono's grid build its columns and rows from the list.
                this.GridLogs.DataSource = null;
                this.GridLogs.DataSource = this._bindingSource;
                this.LblStatus.Text = $"{result.Count} registro(s) encontrados.";
                if (this.GridLogs.Rows.Count > 0)
                {
                    this.GridLogs.ClearSelection();
                    this.GridLogs.Rows[0].Selected = true;
                }
            }
            catch (Exception exception)
            {
                this.LblStatus.Text = "Error al consultar la bitacora.";
                MessageBox.Show(
                    "No fue posible consultar la bitacora: " + exception.Message,
                    "Bitacora",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after success or failure, so the search button is always enabled again.
                this.BtnSearch.Enabled = true;
                this.UseWaitCursor = false;
            }
        }

        private async Task OpenSelectedDetailAsync()
        {
            // The detail needs the TransactionLogSummary bound to the current row, and its LogId
            // is the lookup key.
            if (this.GridLogs.CurrentRow?.DataBoundItem is not TransactionLogSummary row)
            {
                MessageBox.Show(
                    "Selecciona una transacción primero.",
                    "Bitácora",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            try
            {
                this.UseWaitCursor = true;
                var detail = await _appService.GetTransactionLogDetailAsync(row.LogId);

                if (detail == null)
                {
                    MessageBox.Show(
                        "No fue posible cargar el detalle de la transacción.",
                        "Bitácora",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // The dialog is disposed once ShowDialogAsync completes.
                using var detailForm = new FrmTransactionLogDetail(detail);
                await detailForm.ShowDialogAsync(this);
            }
            catch (Exception exception)
            {
                MessageBox.Show(
                    "No fue posible cargar el detalle: " + exception.Message,
                    "Bitácora",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                this.UseWaitCursor = false;
            }
        }

        private async void BtnSearch_Click(object sender, EventArgs e)
        {
            await LoadLogsAsync();
        }

        private async void BtnClear_Click(object sender, EventArgs e)
        {
            await ClearFiltersAsync();
        }

        private async void BtnViewDetail_Click(object sender, EventArgs e)
        {
            await OpenSelectedDetailAsync();
        }

        private async void GridLogs_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A negative row index means the header was double-clicked, so no detail is opened.
            if (e.RowIndex < 0)
            {
                return;
            }

            await OpenSelectedDetailAsync();
        }

        private async void TxbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }

            // Keeps the Enter key from being passed on to the text box after it starts a search.
            e.SuppressKeyPress = true;
            await LoadLogsAsync();
        }
    }
}
