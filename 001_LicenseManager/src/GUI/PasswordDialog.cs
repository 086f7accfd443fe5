using System;
using System.Drawing;
using System.Windows.Forms;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Asks the administration password of a prepared network license. Closes with OK only for the
    /// right password; wrong tries are counted and delayed like in ChangePasswordDialog.
    /// </summary>
    public class PasswordDialog : FormWithPasswordTimerDialog
    {
        private readonly License _license;
        private readonly TextBox textBoxPwd = new TextBox { UseSystemPasswordChar = true, Width = 200 };
        private readonly Label labelReadyIn = new Label { AutoSize = true, ForeColor = Color.Red };

        public PasswordDialog(License license, string language, ProductName product)
        {
            _license = license;
            Text = Resources.PasswordDialog_Heading;
            var btnOk = DialogLayout.Button(Resources.CommonControls_Button_OK);
            btnOk.Click += btnOk_Click;
            var table = DialogLayout.Table(2);
            DialogLayout.AddRow(table, DialogLayout.Label(Resources.PasswordDialog_Label_Password), textBoxPwd);
            DialogLayout.AddRow(table, labelReadyIn);
            DialogLayout.Finish(this, table, btnOk, DialogLayout.Button(Resources.CommonControls_Button_Cancel, DialogResult.Cancel));
            // This must follow the layout, because btnOk and labelReadyIn are created there.
            InitializeBase(btnOk, labelReadyIn, "PWDDLG");
            HelpRequested += (s, e) => FrmLicenseDialog.OpenOnlineHelp(language, product.InternName);
        }

        /// <summary>
        /// The check of the entered password: ordinal and case-sensitive.
        /// </summary>
        public static bool IsAdministrationPassword(License license, string password)
        {
            return password == license.AdministrationPassword;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (!IsAdministrationPassword(_license, textBoxPwd.Text))
            {
                Misc.ShowMessageBoxWithOwner(this, Resources.ChangePassword_InvalidPwdMsg, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, _license);
                textBoxPwd.SelectAll();
                textBoxPwd.Focus();
                IncreaseNumberTries();
                return;
            }
            ResetNumberTries();
            DialogResult = DialogResult.OK;
        }
    }
}
