/*
 * Applies one shared DataGridView look to any grid passed in, then picks a column layout by the
 * grid's Name. Every grid first gets single, full-row selection, fixed rows sized for the screen
 * DPI, the shared GridFont, hidden row headers and centered, fixed-height column headers. All
 * grids except the two product grids also get a GreenYellow alternating row color. A switch on the
 * exact Name then renames, sizes, aligns and hides columns for each known grid, and in most
 * layouts hides any column it does not list. A grid whose Name matches no case, such as this
 * form's GridLogs, keeps only the shared settings.
 */
namespace Jalsanix.Payments.Configurator.Evo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    public partial class FrmTransactionLogs
    {
        /// <summary>
        /// Changes dgv in place and returns nothing. Column layouts only touch columns that already
        /// exist in dgv.Columns, so this has to run after the grid has its columns. If any step
        /// throws, the empty catch skips all later steps and the grid keeps whatever was set before
        /// the failure.
        /// </summary>
        public void DgvFormat(DataGridView dgv, bool hidden = true)
        {
            // Converts a size given at 96 DPI to the grid's current DPI. The multiply is done in
            // int before the float divide, and the cast truncates. For example, at 144 DPI
            // Scale(20) is 20 * 144 / 96 = 30, and at 120 DPI Scale(55) is 6600 / 96 = 68.75,
            // which becomes 68.
            int Scale(int value) => (int)(value * dgv.DeviceDpi / 96f);
            try
            {
                // Users can select only one whole row at a time. They cannot add or delete rows,
                // and they can widen columns but not resize rows.
                dgv.AllowUserToAddRows = false;
                dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dgv.MultiSelect = false;
                dgv.AllowUserToResizeColumns = true;
                dgv.AllowUserToResizeRows = false;
                dgv.AllowUserToDeleteRows = false;
                // Cell borders are inset on the left and right and a single line on the top and
                // bottom.
                dgv.AdvancedCellBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Inset;
                dgv.AdvancedCellBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.Inset;
                dgv.AdvancedCellBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.Single;
                dgv.AdvancedCellBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.Single;
                // Sets the template height before rows are created, so every new row is 20 logical
                // pixels high and users cannot resize it.
                dgv.RowTemplate.Height = Scale(20);
                dgv.RowTemplate.Resizable = DataGridViewTriState.False;
                // GridFont is one static Consolas 8pt instance shared by every grid this method
                // formats.
                dgv.RowsDefaultCellStyle.Font = GridFont;
                dgv.RowHeadersDefaultCellStyle.Font = GridFont;
                dgv.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                // Row headers are hidden, but their font, right alignment and a scaled width of 55
                // are still set on the grid.
                dgv.RowHeadersVisible = false;
                dgv.RowHeadersWidth = Scale(55);
                dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                // The header height becomes fixed. For GridLogs this replaces the AutoSize header
                // mode set in InitializeComponent.
                dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                dgv.ColumnHeadersVisible = true;
                // A new style object is created on each call, so grids formatted in separate calls
                // do not share one style instance.
                var rowStyle = new DataGridViewCellStyle()
                {
                    BackColor = Color.GreenYellow
                };
                // This check ignores case, but the switch below compares names exactly. A grid
                // named "DGVPLUS" would skip the alternating color and still match no layout.
                if (!dgv.Name.Equals("dgvPlus", StringComparison.InvariantCultureIgnoreCase) &&
                !dgv.Name.Equals("dgvDayPlus", StringComparison.InvariantCultureIgnoreCase)
                )
                    dgv.AlternatingRowsDefaultCellStyle = rowStyle;
                // Names are matched case-sensitively. Inside each case, most layouts lower-case
                // the column name before matching it.
                switch (dgv.Name)
                {
                    // dgvPlus shows three read-only columns: id, shown as "plu", nombre_largo and
                    // mod. Every other column is hidden.
                    case "dgvPlus":
                        dgv.RowTemplate.ReadOnly = true;

                        foreach (DataGridViewColumn column in dgv.Columns)
                        {
                            // ToLower uses the current culture, while some other cases use
                            // ToLowerInvariant.
                            switch (column.Name.ToLower())
                            {
                                case "id":
                                    column.HeaderText = "plu";
                                    column.Width = Scale(45);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "nombre_largo":
                                    column.HeaderText = "nombre largo";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    column.Width = Scale(255);
                                    break;
                                case "mod":
                                    column.HeaderText = "m";
                                    column.Width = Scale(20);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    break;
                                default:
                                    column.Visible = false;
                                    break;
                            }
                        }

                        break;
                    // dgvDietMenuData is the only layout that mixes editable and read-only
                    // columns. The seven day columns can be edited and everything else is locked.
                    case "dgvDietMenuData":
                        // These are the exact, case-sensitive column names that count as day
                        // columns. The same names are the keys of columnHeaders below.
                        var validForWeeklyPlanning = new string[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
                        var columnHeaders = new Dictionary<string, string>
                        {
                            { "Sun", "Domingo" },
                            { "Mon", "Lunes" },
                            { "Tue", "Martes" },
                            { "Wed", "Miércoles" },
                            { "Thu", "Jueves" },
                            { "Fri", "Viernes" },
                            { "Sat", "Sábado" }
                        };
                        foreach (DataGridViewColumn column in dgv.Columns)
                        {
                            // Contains compares case-sensitively. Worked example: column "Mon"
                            // becomes editable, its lower-cased name "mon" matches no case and
                            // falls to the default branch, which finds "Mon" in the list, so it is
                            // shown as "Lunes" with width 75. A column named "mon" would instead
                            // be read-only and hidden.
                            column.ReadOnly = !validForWeeklyPlanning.Contains(column.Name);
                            // The menu, dieta and comida columns stay visible but read-only,
                            // because their names are not day names.
                            switch (column.Name.ToLowerInvariant())
                            {
                                case "menu":
                                    column.HeaderText = "Menú";
                                    column.Width = Scale(200);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "dieta":
                                    column.HeaderText = "Tipo de Dieta";
                                    column.Width = Scale(170);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "comida":
                                    column.HeaderText = "Alimento";
                                    column.Width = Scale(80);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                default:
                                    // Only day columns reach the dictionary lookup. A day name
                                    // that also matched a case above would never get here.
                                    if (validForWeeklyPlanning.Contains(column.Name))
                                    {
                                        column.HeaderText = columnHeaders[column.Name];
                                        column.Width = Scale(75);
                                        column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    }
                                    else
                                        column.Visible = false;
                                    break;
                            }
                        }

                        break;
                    // Both order grids keep all their columns and names. AutoResizeColumns sizes
                    // each column to its current content, so rows bound after this call are not
                    // measured.
                    case "dgvOrders":
                    case "dgvOrdersDetails":
                        dgv.AutoResizeColumns();
                        dgv.RowTemplate.ReadOnly = true;
                        break;
                    // Shows only the menu name and a narrow "A" column for the enabled flag. All
                    // other columns are hidden.
                    case "dgvDietMenus":
                        dgv.RowTemplate.ReadOnly = true;

                        foreach (DataGridViewColumn column in dgv.Columns)
                        {
                            switch (column.Name.ToLower())
                            {
                                case "dietmenuname":
                                    column.HeaderText = "Nombre";
                                    column.Width = Scale(260);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "dietmenuisenabled":
                                    column.HeaderText = "A";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    column.Width = Scale(20);
                                    break;
                                default:
                                    column.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // Shows only the diet and meal name columns of the menu detail. The rest are
                    // hidden.
                    case "dgvDietMenuDetails":
                        dgv.RowTemplate.ReadOnly = true;

                        foreach (DataGridViewColumn column in dgv.Columns)
                        {
                            switch (column.Name.ToLower())
                            {
                                case "dietidname":
                                    column.HeaderText = "Tipo de Dieta";
                                    column.Width = Scale(198);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "mealidname":
                                    column.HeaderText = "Alimento";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    column.Width = Scale(85);
                                    break;

                                default:
                                    column.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // This layout has the most visible columns of any case: id, schedule name,
                    // menu name, start and end dates, and the enabled flag.
                    case "dgvDietMenuSchedules":
                        dgv.RowTemplate.ReadOnly = true;

                        foreach (DataGridViewColumn column in dgv.Columns)
                        {

                            switch (column.Name.ToLower())
                            {
                                case "dietmenuscheduleid":
                                    column.HeaderText = "Id";
                                    column.Width = Scale(35);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    break;
                                case "dietmenuschedulename":
                                    column.HeaderText = "Programa";
                                    column.Width = Scale(273);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "dietmenuname":
                                    column.HeaderText = "Menu de Dieta";
                                    column.Width = Scale(125);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "startdate":
                                    column.HeaderText = "Inicio";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    column.Width = Scale(75);
                                    break;
                                case "enddate":
                                    column.HeaderText = "Fin";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    column.Width = Scale(75);
                                    break;
                                case "dietmenuscheduleisenabled":
                                    column.HeaderText = "A";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    column.Width = Scale(20);
                                    break;
                                default:
                                    column.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // Shows the diet name and its enabled flag. All other columns are hidden.
                    case "dgvDiets":
                        dgv.RowTemplate.ReadOnly = true;

                        foreach (DataGridViewColumn column in dgv.Columns)
                        {
                            switch (column.Name.ToLower())
                            {
                                case "dietname":
                                    column.HeaderText = "Tipo de Dieta";
                                    column.Width = Scale(225);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "dietisenabled":
                                    column.HeaderText = "A";
                                    column.Width = Scale(20);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    break;
                                default:
                                    column.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // Shows the meal name, a narrow "T" column for the time-interval flag and an
                    // "A" column for the enabled flag.
                    case "dgvMeals":
                        dgv.RowTemplate.ReadOnly = true;

                        foreach (DataGridViewColumn column in dgv.Columns)
                        {
                            switch (column.Name.ToLower())
                            {
                                case "mealname":
                                    column.HeaderText = "Alimento";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    column.Width = Scale(205);
                                    break;
                                case "mealusetimeinterval":
                                    column.HeaderText = "T";
                                    column.Width = Scale(20);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    break;
                                case "mealisenabled":
                                    column.HeaderText = "A";
                                    column.Width = Scale(20);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    break;
                                default:
                                    column.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // The row template is editable here, yet every visible column is set ReadOnly.
                    // Only columns this switch does not list keep their default editability, and
                    // those columns are hidden.
                    case "dgvDayPlus":
                        dgv.RowTemplate.ReadOnly = false;

                        foreach (DataGridViewColumn column in dgv.Columns)
                        {
                            switch (column.Name.ToLowerInvariant())
                            {
                                // The line order column gets an empty header and stays a 25-pixel
                                // numbering column.
                                case "lineorder":
                                    column.HeaderText = "";
                                    column.Width = Scale(25);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    column.ReadOnly = true;
                                    break;
                                case "plu":
                                    column.HeaderText = "PLU";
                                    column.Width = Scale(55);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    column.ReadOnly = true;
                                    break;
                                case "qty":
                                    column.HeaderText = "Qty";
                                    column.Width = Scale(45);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    column.ReadOnly = true;
                                    break;
                                case "nombre":
                                    column.HeaderText = "Nombre";
                                    // Nombre takes whatever width is left after the fixed columns,
                                    // instead of using a set Width.
                                    column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    column.ReadOnly = true;
                                    break;
                                default:
                                    column.Visible = false;
                                    break;
                            }
                        }
                        break;
                    // Uses Format strings for the date and time columns. They take effect only
                    // when the bound value is a formattable type such as DateTime; string values
                    // are shown unchanged.
                    case "dgvOrdersAlmater":
                        dgv.RowTemplate.ReadOnly = true;

                        foreach (DataGridViewColumn column in dgv.Columns)
                        {
                            switch (column.Name.ToLower())
                            {
                                case "fecha":
                                    column.HeaderText = "Fecha";
                                    // In .NET format strings a slash means the culture's date
                                    // separator, so this may show as 2024-05-01 rather than
                                    // 2024/05/01 depending on the machine's culture.
                                    column.DefaultCellStyle.Format = "yyyy/MM/dd";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    column.Width = Scale(75);
                                    break;
                                case "hora":
                                    column.HeaderText = "Hora";
                                    column.Width = Scale(45);
                                    // HH gives a 24-hour clock, so 3:07 PM shows as 15:07.
                                    column.DefaultCellStyle.Format = "HH:mm";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    break;
                                case "cuarto":
                                    column.HeaderText = "Cuarto";
                                    column.Width = Scale(70);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    break;
                                case "fechaindicacion":
                                    column.HeaderText = "Fecha Ind";
                                    column.Width = Scale(75);
                                    column.DefaultCellStyle.Format = "yyyy/MM/dd";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    break;
                                case "nombre":
                                    column.HeaderText = "Nombre";
                                    column.Width = Scale(250);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "fechanacimiento":
                                    column.HeaderText = "Fecha Nac";
                                    column.DefaultCellStyle.Format = "yyyy/MM/dd";
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    column.Width = Scale(75);
                                    break;
                                case "tipoalimento":
                                    column.HeaderText = "Tipo Alimento";
                                    column.Width = Scale(100);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "descripcion":
                                    column.HeaderText = "Descripcion";
                                    column.Width = Scale(120);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "condiciones":
                                    column.HeaderText = "Condiciones";
                                    // At 144 DPI this column becomes 1500 pixels wide.
                                    column.Width = Scale(1000);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "plu":
                                    column.HeaderText = "Plu(s)";
                                    column.Width = Scale(70);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                case "desc":
                                    column.HeaderText = "Nombre Largo (1er Plu)";
                                    column.Width = Scale(255);
                                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    break;
                                default:
                                    column.Visible = false;
                                    break;
                            }
                        }
                        break;
                }
                // Runs for every grid after its layout, so no row starts out selected. Refresh
                // then repaints with the new settings.
                dgv.ClearSelection();
                dgv.Refresh();
            }
            catch
            {
            }
        }
    }
}
