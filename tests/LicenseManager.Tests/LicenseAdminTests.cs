/*
 * Both tests work with real files next to the executable and the test assembly. One shows that the
 * admin dialog's CheckCfg depends on LicenseAdminConfig.xml being present beside the executable.
 * The other writes server search list entries through the cmu32.exe copy in the test folder and
 * reads them back through CmManager. Each test restores the starting state in a finally block.
 */
using System.IO;
using System.Windows.Forms;
using LicenseManager.GUI;
using Xunit;

namespace LicenseManager.Tests
{
    public class LicenseAdminTests
    {
        /// <summary>
        /// This is the folder of the test assembly, which holds the config file and cmu32.exe that
        /// the tests copy or run.
        /// </summary>
        private static readonly string TestDir = Path.GetDirectoryName(typeof(LicenseAdminTests).Assembly.Location);

        [Fact]
        public void CheckCfgReadsTheShippedConfigurationNextToTheExecutable()
        {
            string path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "LicenseAdminConfig.xml");
            // Deleting first makes the negative check hold even if an earlier run left the file
            // behind. File.Delete does not fail when the file is missing.
            File.Delete(path);
            Assert.False(new LicenseAdminDialog(null, null).CheckCfg());
            File.Copy(Path.Combine(TestDir, "LicenseAdminConfig.xml"), path);
            try
            {
                Assert.True(new LicenseAdminDialog(null, null).CheckCfg());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ServerSearchListIsStoredThroughTheToolAndReadBack()
        {
            // The static tool path must be set before any CmManager call so that those calls run
            // the copy in the test folder.
            LicenseAdminDialog.Cmu32Path = Path.Combine(TestDir, "cmu32.exe");
            // Clearing the list first means the final comparison sees only the entries added here.
            CmManager.RemoveServerSearchlistEntries(out _, out _);
            try
            {
                var viewModel = new CodeMeterEnvDlgViewModel(new CodeMeterEnvDlgModel(null, null));
                Assert.True(viewModel.AddEntryServerRegistryInfo(0, "licserver", out _, out _, out _));
                Assert.True(viewModel.AddEntryServerRegistryInfo(1, "licserver2", out _, out _, out _));
                Assert.Equal(0, viewModel.SetBroadcastEntry(true, out _, out _));
                // The expected order is entry 0, then entry 1, then the broadcast address added
                // last.
                Assert.Equal(new[] { "licserver", "licserver2", "255.255.255.255" }, CmManager.GetServerSearchList());
            }
            finally
            {
                CmManager.RemoveServerSearchlistEntries(out _, out _);
            }
        }
    }
}
