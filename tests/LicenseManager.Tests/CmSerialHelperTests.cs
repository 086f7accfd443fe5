/*
 * Table cases pin down how CmSerialHelper parses a serial string, judges it valid and builds its
 * full and cloud forms.
 */
using LicenseManager;
using Xunit;

namespace LicenseManager.Tests
{
    public class CmSerialHelperTests
    {
        /// <summary>
        /// A mask of 0 or text that does not parse is invalid. Anything after the second part, such
        /// as -77 or -3_6000459, is dropped from SerialFullStr.
        /// </summary>
        [Theory]
        [InlineData("130-5-77", true, 130, 5u, "130-5")]
        [InlineData("140-100456-3_6000459", true, 140, 100456u, "140-100456")]
        [InlineData("0-5", false, 0, 5u, "0-5")]
        [InlineData("abc", false, 0, 0u, "0-0")]
        public void SplitsSerialIntoMaskAndNumber(string serial, bool valid, int mask, uint number, string full)
        {
            var helper = new CmSerialHelper(serial);
            Assert.Equal(valid, helper.IsValid);
            Assert.Equal(mask, helper.Mask);
            Assert.Equal(number, helper.Serial);
            Assert.Equal(full, helper.SerialFullStr);
        }

        [Fact]
        public void CloudSerialKeepsExtendedPart()
        {
            // The same three-part shape keeps its third part under mask 140 but gives null under
            // mask 130.
            Assert.Equal("140-100456-3", new CmSerialHelper("140-100456-3").CloudSerialFullStr);
            Assert.Null(new CmSerialHelper("130-5-77").CloudSerialFullStr);
        }
    }
}
