using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LicenseManager
{
    /// <summary>
    /// Reads values below a subkey of HKEY_LOCAL_MACHINE in the 64-bit view, as the CodeMeter
    /// service writes them. A missing key or value reads as empty; errors are shown over Owner.
    /// </summary>
    public class ModifyRegistry
    {
        public Control Owner { get; set; }

        public string SubKey { get; set; }

        /// <summary>
        /// Number of subkeys of SubKey, 0 when it does not exist.
        /// </summary>
        public int SubKeyCount()
        {
            try
            {
                using (var key = OpenSubKey())
                {
                    return key?.SubKeyCount ?? 0;
                }
            }
            catch (Exception e)
            {
                ShowError(e, SubKey);
                return 0;
            }
        }

        /// <summary>
        /// The value as text, null when the key or the value does not exist.
        /// </summary>
        public string Read(string name)
        {
            try
            {
                using (var key = OpenSubKey())
                {
                    return key?.GetValue(name)?.ToString();
                }
            }
            catch (Exception e)
            {
                ShowError(e, name);
                return null;
            }
        }

        private RegistryKey OpenSubKey()
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                return baseKey.OpenSubKey(SubKey);
            }
        }

        private void ShowError(Exception e, string name)
        {
            Misc.ShowMessageBoxWithOwner(Owner, $"Reading registry {SubKey}\\{name}: {e.Message}", SharedResources.Properties.Resources.MsgBoxCaption_Std,
                MessageBoxIcon.Error, (Logger)null);
        }
    }
}
