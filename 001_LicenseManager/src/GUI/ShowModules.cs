/*
 * Shows the modules of a licence in a read-only grid. The columns are declared by hand, because
 * AutoGenerateColumns is off, and each one binds by DataPropertyName to a License property. The
 * list is then set as the DataSource, and the grid is placed in a one-column DialogLayout table
 * with a Close button.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Read-only list of the modules of a license.
    /// </summary>
    public class ShowModules : Form
    {
        public ShowModules(List<License> modules)
        {
            Text = Resources.ShowModules_Heading;
            var dgvModules = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            // Each pair is the License property to bind, followed by its localized header text.
            foreach (var column in new[]
            {
                new[] { "Product", Resources.DataGridViewHeading_product }, new[] { "LicenseName", Resources.DataGridViewHeading_license_name },
                new[] { "CMStatusAsString", Resources.DataGridViewHeading_status_name }, new[] { "ExpiryDateString", Resources.DataGridViewHeading_expiry_date },
                new[] { "AvailableInVersionString", Resources.DataGridViewHeading_availableInVersion }
            })
                dgvModules.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = column[0], HeaderText = column[1] });
            // A plain List<T> raises no change notifications, so later changes to the list do not
            // show up in the grid on their own.
            dgvModules.DataSource = modules;
            var table = DialogLayout.Table(1);
            // The index of the grid's row is kept and handed to Finish together with a 640 by 300
            // size.
            int gridRow = DialogLayout.AddRow(table, dgvModules);
            DialogLayout.Finish(this, table, DialogLayout.Button(Resources.CommonControls_Button_Close, DialogResult.OK), null, new Size(640, 300), gridRow);
        }
    }
}
