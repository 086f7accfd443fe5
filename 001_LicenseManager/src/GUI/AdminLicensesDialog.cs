/*
 * Edits the administration password, the borrowing-only flag and the activation keys of a network
 * license. The constructor splits each stored key into key, activation count and days for the
 * grid. OK joins the grid rows back with ParseActivationKeys, reads the license again through
 * CmManager, copies the edited values onto that fresh copy and writes it. Closing any way other
 * than OK restores the administration password of the license passed in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Administers the user data of a network license: administration password, borrowing only,
    /// and the activation keys needed for borrowing. OK writes them with CmManager.WriteUserData.
    /// </summary>
    public class AdminLicensesDialog : Form
    {
        private readonly License _license;
        private readonly string _language;
        private readonly ProductName _product;
        private readonly Logger _logger;
        /// <summary>
        /// Password at opening, put back on _license by the FormClosed handler when the dialog does
        /// not end with OK.
        /// </summary>
        private readonly string _oldPassword;
        private readonly CheckBox checkBoxBorrowServerOnly = new CheckBox { AutoSize = true };
        private readonly CheckBox checkBoxUseActivationKeys = new CheckBox { AutoSize = true };
        private readonly DataGridView dgvActivationKeys = new DataGridView { Dock = DockStyle.Fill, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, RowHeadersWidth = 24 };

        public AdminLicensesDialog(License license, string language, ProductName product, Logger logger)
        {
            _license = license;
            _language = language;
            _product = product;
            _logger = logger;
            _oldPassword = license.AdministrationPassword;
            Text = Resources.AdminLicensesDialog_Heading;
            checkBoxBorrowServerOnly.Text = Resources.AdminLicensesDialog_CheckBox_BorrowServerOnly;
            checkBoxBorrowServerOnly.Checked = license.ActAsBorrowServerOnly;
            checkBoxUseActivationKeys.Text = Resources.AdminLicensesDialog_CheckBox_UseActivationKeys;
            checkBoxUseActivationKeys.Checked = license.UseActivationKeys;
            checkBoxUseActivationKeys.CheckedChanged += (s, e) => dgvActivationKeys.Enabled = checkBoxUseActivationKeys.Checked;
            dgvActivationKeys.Enabled = license.UseActivationKeys;
            dgvActivationKeys.Columns.Add("Key", Resources.ActivationDialog_Heading);
            dgvActivationKeys.Columns.Add("Activations", Resources.AdminLicensesDialog_Column_Activations);
            dgvActivationKeys.Columns.Add("Days", Resources.AdminLicensesDialog_Column_Days);
            // Stored keys are the key, then the activation count, then the days.
            int tail = CmManager.NumberOfActivationLength + CmManager.DurationLength;
            // Keys no longer than the count and days part get no row, so OK drops them when it
            // replaces the key list. With the widths 2 and 3 of the summary example, tail is 5 and
            // "KEY03030" splits into "KEY", "03" and "030".
            foreach (var k in license.ActivationKeys.Where(k => k.Length > tail))
                dgvActivationKeys.Rows.Add(k.Substring(0, k.Length - tail), k.Substring(k.Length - tail, CmManager.NumberOfActivationLength), k.Substring(k.Length - CmManager.DurationLength));

            var btnChangePwd = DialogLayout.Button(Resources.CommonControls_Button_ChangePassword);
            btnChangePwd.Anchor = AnchorStyles.Left;
            btnChangePwd.Click += (s, e) => new ChangePasswordDialog(_license, _language, _product).ShowDialog(this);
            var btnOk = DialogLayout.Button(Resources.CommonControls_Button_OK);
            btnOk.Click += btnOk_Click;
            var table = DialogLayout.Table(1);
            DialogLayout.AddRow(table, btnChangePwd);
            DialogLayout.AddRow(table, checkBoxBorrowServerOnly);
            DialogLayout.AddRow(table, checkBoxUseActivationKeys);
            // The grid's row index goes to Finish so that the grid takes the extra height of the
            // resizable dialog.
            int gridRow = DialogLayout.AddRow(table, dgvActivationKeys);
            DialogLayout.Finish(this, table, btnOk, DialogLayout.Button(Resources.CommonControls_Button_Cancel, DialogResult.Cancel), new Size(440, 320), gridRow);
            // A password changed here is kept only when OK wrote it.
            FormClosed += (s, e) => { if (DialogResult != DialogResult.OK) _license.AdministrationPassword = _oldPassword; };
            HelpRequested += (s, e) => FrmLicenseDialog.OpenOnlineHelp(_language, _product.InternName);
        }

        /// <summary>
        /// Turns rows of key, activations (1-99) and days (1-999) into stored activation keys, e.g.
        /// "KEY", "3", "30" into "KEY03030". Empty rows are skipped; null if a row is invalid.
        /// </summary>
        public static List<string> ParseActivationKeys(IEnumerable<string[]> rows)
        {
            var keys = new List<string>();
            // Rows whose cells are all null or blank are skipped; a row with only some cells
            // filled fails the checks below and makes the whole result null.
            foreach (var row in rows.Where(r => r.Any(c => !string.IsNullOrWhiteSpace(c))))
            {
                var key = (row[0] ?? "").Trim();
                int count, days;
                // Count and days must fit their fixed widths: 100 activations has three digits
                // against a width of 2 and is rejected. Whitespace inside the key is rejected too.
                if (key.Length == 0 || key.Any(char.IsWhiteSpace)
                    || !int.TryParse(row[1], out count) || count < 1 || count.ToString().Length > CmManager.NumberOfActivationLength
                    || !int.TryParse(row[2], out days) || days < 1 || days.ToString().Length > CmManager.DurationLength)
                    return null;
                // Zero padding keeps the widths fixed, so the split in the constructor finds the
                // count and days again: 3 becomes "03", 30 becomes "030".
                keys.Add(key + count.ToString().PadLeft(CmManager.NumberOfActivationLength, '0') + days.ToString().PadLeft(CmManager.DurationLength, '0'));
            }
            return keys;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The empty new-entry row is left out, and an empty cell value becomes an empty string
            // rather than null.
            var keys = ParseActivationKeys(dgvActivationKeys.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray()));
            if (keys == null)
            {
                Misc.ShowMessageBoxWithOwner(this, Resources.AdminLicensesDialog_InvalidActivationKey, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, _license);
                return;
            }
            // The license is read again; user data changed elsewhere since it was read stops here.
            var mgr = new CmManager();
            // If the license cannot be read again, the dialog closes with Cancel, and the
            // FormClosed handler restores the old password.
            var license = mgr.GetValidatedLicense(this, _license, true, false);
            if (license == null)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            // The edits go onto the freshly read copy, not onto _license.
            license.AdministrationPassword = _license.AdministrationPassword;
            license.ActAsBorrowServerOnly = checkBoxBorrowServerOnly.Checked;
            license.UseActivationKeys = checkBoxUseActivationKeys.Checked;
            license.ActivationKeys = keys;
            // Writing prepares an unprepared license; WriteUserData skips unprepared ones.
            license.LicenseIsUnprepared = false;
            // If writing fails, DialogResult is not set and the dialog stays open.
            if (mgr.WriteUserData(license, "", _logger))
                DialogResult = DialogResult.OK;
        }
    }
}
