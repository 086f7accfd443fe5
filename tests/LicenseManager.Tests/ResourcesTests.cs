using System.Drawing;
using LicenseManager.SharedDuplicates;
using SharedResources.Properties;
using Xunit;

namespace LicenseManager.Tests
{
    /// <summary> Texts and images of SharedResources reach the user as the program uses them. </summary>
    public class ResourcesTests
    {
        [Fact]
        public void TranslatedMessagesCarryTheirArguments()
        {
            Assert.Equal("License error 200.", LicenseSelector.ShowMessage(true, LicenseSelector.MessageType.ErrorCodeText, "ENG", new[] { "200" }).Text);
            Assert.Equal("License error ???.", LicenseSelector.ShowMessage(true, LicenseSelector.MessageType.ErrorCodeText, "ENG", null).Text);
            Assert.Equal(Resources.MsgBoxText_unknown_msg_text, LicenseSelector.ShowMessage(true, (LicenseSelector.MessageType)999, "ENG", null).Text);
        }

        [Fact]
        public void ImageFamilyIsFoundByName()
        {
            var images = ResourceUtils.FindImages<Resources>("tick_20");
            Assert.Equal(new Size(20, 20), Assert.Single(images).Size);
        }
    }
}
