using System;
using System.Drawing;
using System.Windows.Forms;
using LicenseManager.GUIHelper;
using LicenseManager.Utils;
using Microsoft.Win32;
using Xunit;

namespace LicenseManager.Tests
{
    public class GuiHelperTests
    {
        [Fact]
        public void DialogSettingsSurviveRegistryRoundTrip()
        {
            var subKey = "DialogSettings_Test_" + Guid.NewGuid().ToString("N");
            try
            {
                var unsaved = new DialogSettings();
                unsaved.ReadFromRegistry(subKey);
                Assert.Equal(0, unsaved.Width);
                Assert.Equal(new[] { 0, 5, 6, 11 }, new[] { unsaved.dgvFoundLicensesColIndexUsable, unsaved.dgvFoundLicensesColIndexLicenseType,
                    unsaved.dgvFoundLicensesColIndexStatus, unsaved.dgvFoundLicensesColIndexBox });

                using (var form = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(40, 30, 640, 480) })
                {
                    var saved = new DialogSettings { dgvFoundLicensesColWidthServer = 123, dgvFoundLicensesColIndexStatus_LM = 2 };
                    saved.Update(form);
                    saved.WriteToRegistry(subKey);
                }
                var read = new DialogSettings();
                read.ReadFromRegistry(subKey);
                Assert.Equal(123, read.dgvFoundLicensesColWidthServer);
                Assert.Equal(2, read.dgvFoundLicensesColIndexStatus_LM);
                using (var form = new Form())
                {
                    read.ApplySettings(form);
                    read.ApplyLocationAndSize(form);
                    Assert.Equal(new Rectangle(40, 30, 640, 480), form.Bounds);
                }
            }
            finally
            {
                var keyPath = new RegistryManager().KeyPath.Substring(@"HKEY_CURRENT_USER\".Length);
                Registry.CurrentUser.DeleteSubKeyTree(keyPath + @"\" + subKey, false);
            }
        }
    }
}
