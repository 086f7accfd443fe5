/*
 * Changes the license's administration password once the user has entered the current password and
 * the new one twice. The OK button only sets a flag and DialogResult. The checks run in
 * FormClosing, which cancels the close on any failure and otherwise writes the new password into
 * the License object. Failures and success are reported to the FormWithPasswordTimerDialog base
 * through IncreaseNumberTries and ResetNumberTries.
 */
using System;

namespace LicenseManager.GUI
{
    /// <summary>
    /// This dialog change the administration password
    /// </summary>
    public partial class ChangePasswordDialog 
        : FormWithPasswordTimerDialog
    {
               
        #region public
        public ChangePasswordDialog(License license, string Language, ProductName product)
        {
            // center dialog on parent
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            _mLicense = license;
            this._language = Language;
            this._product = product;
            InitializeComponent();
            // Takes controls created by InitializeComponent, so it must run after it.
            InitializeBase(btnOk, labelReadyIn, "CHANGEPWDDLG");
            SetControlTextsFromSharedResourcesForTranslation();
        }

        #endregion

        #region private

        private void SetControlTextsFromSharedResourcesForTranslation()
        {
            // Set Controltexts from sharedResources
            Text = SharedResources.Properties.Resources.CommonControls_Button_ChangePassword;
            labelCurrentPwd.Text = SharedResources.Properties.Resources.CommonControls_Label_CurrentPassword;
            labelNewPassword.Text = SharedResources.Properties.Resources.CommonControls_Label_NewPassword;
            labelReplayPassword.Text = SharedResources.Properties.Resources.CommonControls_Label_ReplayPassword;

            btnOk.Text = SharedResources.Properties.Resources.CommonControls_Button_OK;
            btnCancel.Text = SharedResources.Properties.Resources.CommonControls_Button_Cancel;
        }

        #endregion

        #region private EventHandler
        private void btnOk_Click(object sender, EventArgs e)
        {
            _okOnClosing = true;
            // Setting DialogResult closes the form, which runs the checks in
            // ChangePasswordDialog_FormClosing.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Clears the flag so that closing through Cancel skips the checks.
            _okOnClosing = false;
        }

        /// <summary>
        /// Set only by OK. It stays set after a failed attempt, so a later close through the title
        /// bar is checked as well.
        /// </summary>
        private bool _okOnClosing;
        private readonly License _mLicense;
        private readonly string _language;
        private readonly ProductName _product;

        private void ChangePasswordDialog_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // A close without OK leaves the password unchanged.
            if (!_okOnClosing) return;
            // Ordinal, case-sensitive comparison. The checks run in the order current password,
            // match, non-empty, and the first failure stops the rest.
            if (textBoxPwdCurrent.Text != _mLicense.AdministrationPassword)
            {

                Misc.ShowMessageBoxWithOwner(this,
                    SharedResources.Properties.Resources.ChangePassword_InvalidPwdMsg,
                    SharedResources.Properties.Resources.MsgBoxCaption_Std,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    _mLicense);
                e.Cancel = true;
                textBoxPwdCurrent.Focus();
                IncreaseNumberTries();
                return;
            }
            if (textBoxPwdNew.Text != textBoxPwdRepeat.Text)
            {
                Misc.ShowMessageBoxWithOwner(this,
                    SharedResources.Properties.Resources.ChangesPasswordDlg_PasswordsDontFits,
                    SharedResources.Properties.Resources.MsgBoxCaption_Std,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    _mLicense
                    );
                e.Cancel = true;
                textBoxPwdNew.Focus();
                IncreaseNumberTries();
                return;
            }
            // An empty new password passes the match check when the repeat is empty too, so it is
            // rejected here with the same message as a wrong current password.
            if (textBoxPwdNew.Text.Length == 0)
            {
                Misc.ShowMessageBoxWithOwner(this,
                    SharedResources.Properties.Resources.ChangePassword_InvalidPwdMsg,
                    SharedResources.Properties.Resources.MsgBoxCaption_Std,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    _mLicense
                    );
                e.Cancel = true;
                IncreaseNumberTries();
                return;
            }

            // Reached only when all three checks pass; the new password is written into the
            // License object passed to the constructor.
            _mLicense.AdministrationPassword = textBoxPwdNew.Text;
            ResetNumberTries();
        }
        #endregion

        private void ChangePasswordDialog_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
            // open Online help topic when help on form
            FrmLicenseDialog.OpenOnlineHelp(_language, _product.InternName);
        }

    }
}
