using System;
using System.Windows.Forms;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Asks the name or IP address of a license server for the server search list, new or in
    /// place of currentName. OK only with a name; duplicates and blanks inside are checked by the
    /// caller's model.
    /// </summary>
    public class CodeMeterServerEditInsertForm : Form
    {
        private readonly Logger _logger;
        private readonly TextBox textBoxName = new TextBox { Width = 220 };

        public CodeMeterServerEditInsertForm(Logger logger) : this(null, logger)
        {
        }

        public CodeMeterServerEditInsertForm(string currentName, Logger logger)
        {
            _logger = logger;
            Text = currentName == null ? Resources.CodeMeterEnvDialog_Button_AddServer : Resources.CodeMeterEnvDialog_Button_EditServer;
            textBoxName.Text = currentName;
            var btnOk = DialogLayout.Button(Resources.CommonControls_Button_OK);
            btnOk.Click += btnOk_Click;
            var table = DialogLayout.Table(2);
            DialogLayout.AddRow(table, DialogLayout.Label(Resources.CodeMeterServerEdit_Label_Name), textBoxName);
            DialogLayout.Finish(this, table, btnOk, DialogLayout.Button(Resources.CommonControls_Button_Cancel, DialogResult.Cancel));
        }

        /// <summary>The entered name without leading and trailing blanks.</summary>
        public string IpAdressOrServerName => NormalizeServerName(textBoxName.Text);

        /// <summary>
        /// Trims the entry, since the search list stores it as given; null when nothing is left.
        /// </summary>
        public static string NormalizeServerName(string name)
        {
            var trimmed = (name ?? "").Trim();
            return trimmed.Length == 0 ? null : trimmed;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (IpAdressOrServerName == null)
            {
                _logger?.Info("CodeMeterServerEditInsertForm: empty server name");
                Misc.ShowMessageBoxWithOwner(this, Resources.CodeMeterEnv_LicenseServerInvalidName, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, _logger);
                textBoxName.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
