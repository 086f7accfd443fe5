/*
 * Asks for a container serial number. OK trims the entry and checks it with CmSerialHelper; an
 * invalid serial shows an error, puts focus back in the box and keeps the dialog open. Callers
 * read edSerial.Text after OK.
 */
using System;
using System.Windows.Forms;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Asks the serial number of a container ("mask-serial", e.g. 130-1234567). The callers read
    /// edSerial after OK, which is given only for a valid serial.
    /// </summary>
    public class EnterSerial : Form
    {
        public TextBox edSerial = new TextBox { Width = 200 };

        public EnterSerial(string language, ProductName product)
        {
            Text = product.ExternName + " - " + Resources.DataGridViewHeading_SerialNumber;
            var btnOk = DialogLayout.Button(Resources.CommonControls_Button_OK);
            btnOk.Click += btnOk_Click;
            var table = DialogLayout.Table(1);
            DialogLayout.AddRow(table, DialogLayout.Label(Resources.EnterSerial_Label_Serial));
            DialogLayout.AddRow(table, edSerial);
            DialogLayout.Finish(this, table, btnOk, DialogLayout.Button(Resources.CommonControls_Button_Cancel, DialogResult.Cancel));
            HelpRequested += (s, e) => FrmLicenseDialog.OpenOnlineHelp(language, product.InternName);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The trimmed text is written back into the box, so the caller reads the same value
            // that was validated.
            edSerial.Text = edSerial.Text.Trim();
            if (!new CmSerialHelper(edSerial.Text).IsValid)
            {
                // The null is cast to Logger to pick the overload that takes a logger.
                Misc.ShowMessageBoxWithOwner(this, Resources.EnterSerial_InvalidSerial, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, (Logger)null);
                edSerial.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
