/*
 * Calls SelectLicenses with the same arguments for a known product that has no licence and for an
 * unknown product. It checks the return codes, the empty licence list and the error text.
 */
using System.IO;
using Xunit;

namespace LicenseManager.Tests
{
    /// <summary> The licence selection API as a product calls it at start-up. </summary>
    public class LicenseSelectorTests
    {
        [Fact]
        public void SilentSelectionWithoutLicenceFindsNone()
        {
            // The blacklist URL points at the local machine, so the selection does not depend on
            // an outside server.
            CmManager.BlacklistUrl = "http://127.0.0.1:9/Blacklist.xml";
            // A new random folder under the temp path keeps data from earlier runs out of the
            // selection.
            string dataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var result = LicenseSelector.SelectLicenses("VISUM", "240", dataPath, "ENG", false, false, 0, false, true, false);
            Assert.Equal(ReturnCodeEnum.NoLicenseFound, result.ReturnCode);
            Assert.Empty(result.Licenses);
            var invalid = LicenseSelector.SelectLicenses("VISION", "240", dataPath, "ENG", false, false, 0, false, true, false);
            Assert.Equal(ReturnCodeEnum.InvalidProduct, invalid.ReturnCode);
            // The error text names the rejected product exactly as it was passed in.
            Assert.Equal("Invalid product: VISION", invalid.ErrorMsg);
        }
    }
}
