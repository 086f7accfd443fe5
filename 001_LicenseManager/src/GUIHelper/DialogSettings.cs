using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using LicenseManager.Utils;

namespace LicenseManager.GUIHelper
{
    /// <summary>
    /// Window geometry and the grid column widths and order of a dialog, kept in the registry as a
    /// subkey of RegistryManager's key. A width of 0 means never saved; column indices default to
    /// the order in which FrmLicenseDialog adds the columns (_LM: opened from the License Manager,
    /// without the Usable column).
    /// </summary>
    public class DialogSettings
    {
        public int Left, Top, Width, Height, WindowState;

        public int dgvFoundLicensesColWidthUsable, dgvFoundLicensesColWidthShowHideModules, dgvFoundLicensesColWidthProduct,
            dgvFoundLicensesColWidthLicenseNo, dgvFoundLicensesColWidthLicenseName, dgvFoundLicensesColWidthStatus,
            dgvFoundLicensesColWidthLicenseType, dgvFoundLicensesColWidthFreeAndTotal, dgvFoundLicensesColWidthExpiryDateString,
            dgvFoundLicensesColWidthAvailableInVersionString, dgvFoundLicensesColWidthServer, dgvFoundLicensesColWidthBox;

        public int dgvFoundLicensesColWidthShowHideModules_LM, dgvFoundLicensesColWidthProduct_LM, dgvFoundLicensesColWidthLicenseNo_LM,
            dgvFoundLicensesColWidthLicenseName_LM, dgvFoundLicensesColWidthStatus_LM, dgvFoundLicensesColWidthLicenseType_LM,
            dgvFoundLicensesColWidthFreeAndTotal_LM, dgvFoundLicensesColWidthExpiryDateString_LM,
            dgvFoundLicensesColWidthAvailableInVersionString_LM, dgvFoundLicensesColWidthServer_LM, dgvFoundLicensesColWidthBox_LM;

        public int dgvFoundLicensesColIndexUsable = 0, dgvFoundLicensesColIndexShowHideModules = 1, dgvFoundLicensesColIndexProduct = 2,
            dgvFoundLicensesColIndexLicenseNo = 3, dgvFoundLicensesColIndexLicenseName = 4, dgvFoundLicensesColIndexLicenseType = 5,
            dgvFoundLicensesColIndexStatus = 6, dgvFoundLicensesColIndexFreeAndTotal = 7, dgvFoundLicensesColIndexExpiryDateString = 8,
            dgvFoundLicensesColIndexAvailableInVersionString = 9, dgvFoundLicensesColIndexServer = 10, dgvFoundLicensesColIndexBox = 11;

        public int dgvFoundLicensesColIndexShowHideModules_LM = 0, dgvFoundLicensesColIndexProduct_LM = 1, dgvFoundLicensesColIndexLicenseNo_LM = 2,
            dgvFoundLicensesColIndexLicenseName_LM = 3, dgvFoundLicensesColIndexLicenseType_LM = 4, dgvFoundLicensesColIndexStatus_LM = 5,
            dgvFoundLicensesColIndexFreeAndTotal_LM = 6, dgvFoundLicensesColIndexExpiryDateString_LM = 7,
            dgvFoundLicensesColIndexAvailableInVersionString_LM = 8, dgvFoundLicensesColIndexServer_LM = 9, dgvFoundLicensesColIndexBox_LM = 10;

        /// <summary>
        /// Takes the normal (restored) bounds and the state of the form; a minimized form is kept as normal.
        /// </summary>
        public void Update(Form form)
        {
            var bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;
            WindowState = (int)(form.WindowState == FormWindowState.Maximized ? FormWindowState.Maximized : FormWindowState.Normal);
        }

        public void ApplySettings(Form form)
        {
            form.WindowState = (FormWindowState)WindowState;
        }

        public void ApplyLocationAndSize(Form form)
        {
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = new Rectangle(Left, Top, Width, Height);
        }

        /// <summary>
        /// Every value missing in the registry (or the whole key) keeps its current value.
        /// </summary>
        public void ReadFromRegistry(string subKey)
        {
            var keyPath = KeyPath(subKey);
            foreach (var field in GetType().GetFields())
                field.SetValue(this, Convert.ToInt32(Registry.GetValue(keyPath, field.Name, null) ?? field.GetValue(this)));
        }

        public void WriteToRegistry(string subKey)
        {
            var keyPath = KeyPath(subKey);
            foreach (var field in GetType().GetFields())
                Registry.SetValue(keyPath, field.Name, field.GetValue(this));
        }

        private static string KeyPath(string subKey)
        {
            return new RegistryManager().KeyPath + @"\" + subKey;
        }
    }
}
