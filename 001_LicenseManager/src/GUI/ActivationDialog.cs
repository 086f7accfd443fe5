using System;
using System.Linq;
using System.Windows.Forms;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Asks the activation key that a license with activation keys needs before borrowing.
    /// </summary>
    public class ActivationDialog : Form
    {
        private readonly License _license;
        private readonly TextBox textBoxKey = new TextBox { Width = 200 };

        /// <summary>The key the user entered; one of the license's activation keys starts with it.</summary>
        public string UsedActivationKey { get; private set; } = "";

        public ActivationDialog(License license, string language, ProductName product)
        {
            _license = license;
            Text = Resources.ActivationDialog_Heading;
            var btnOk = DialogLayout.Button(Resources.CommonControls_Button_OK);
            btnOk.Click += btnOk_Click;
            var table = DialogLayout.Table(2);
            DialogLayout.AddRow(table, DialogLayout.Label(Resources.ActivationDialog_Label_Key), textBoxKey);
            DialogLayout.Finish(this, table, btnOk, DialogLayout.Button(Resources.CommonControls_Button_Cancel, DialogResult.Cancel));
            HelpRequested += (s, e) => FrmLicenseDialog.OpenOnlineHelp(language, product.InternName);
        }

        /// <summary>
        /// Returns the trimmed key when an activation key of the license is this key followed by
        /// the activation count and the days (the layout CmManager.CalculateUserData reads), else null.
        /// </summary>
        public static string FindActivationKey(License license, string entered)
        {
            var key = entered.Trim();
            bool found = key.Length > 0 && license.ActivationKeys.Any(k =>
                k.Length == key.Length + CmManager.NumberOfActivationLength + CmManager.DurationLength && k.StartsWith(key, StringComparison.Ordinal));
            return found ? key : null;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            var key = FindActivationKey(_license, textBoxKey.Text);
            if (key == null)
            {
                Misc.ShowMessageBoxWithOwner(this, Resources.ActivationDialog_InvalidKey, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, _license);
                textBoxKey.Focus();
                return;
            }
            UsedActivationKey = key;
            DialogResult = DialogResult.OK;
        }
    }
}
