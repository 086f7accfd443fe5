/*
 * Each test builds its own CmManager, so no state passes between tests. Failures are checked as
 * return values, as the captions ModalCloser captured and as the tail of the logger's file.
 */
using System.IO;
using SharedResources.Properties;
using Xunit;

namespace LicenseManager.Tests
{
    /// <summary> The CodeMeter stand-in refuses; the program's own classes report that without a crash. </summary>
    public class CodeMeterRefusalTests
    {
        [Fact]
        public void NoLocalContainersAreListed()
        {
            Assert.Empty(new CmManager().ListAllLocalCmContainers());
        }

        [Fact]
        public void WritingUserDataReportsFailure()
        {
            bool written = true;
            var logger = new Logger("VISUM");
            var shown = ModalCloser.Run(() => written = new CmManager().WriteUserData(new License { ProductName = "VISUM" }, null, logger));
            Assert.False(written);
            Assert.Equal(new[] { Resources.MsgBoxCaption_Std }, shown);
            // The log must end with exactly this message line, including the CRLF.
            Assert.EndsWith("MessageBox: " + Resources.AdminLicense_ErrorWritingUserData + "\r\n", File.ReadAllText(logger.LogPath));
        }

        [Fact]
        public void LicenceFileCannotBeDecrypted()
        {
            // The file holds plain XML rather than encrypted data, so the read must return false.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<LicenseData />");
            Assert.False(new LicenseData().ReadLicensesFromEncryptedFile(new CmManager(), StaticProductInformation.Visum, file));
        }
    }
}
