/*
 * Checks how SharedResources texts and images reach the user. It covers translated messages with
 * argument substitution and fallbacks, finding images by name among the static properties of a
 * resource class, the order of numbered image sequences, and the Fill and Fit scaling modes of
 * GetImageResized.
 */
using System.Drawing;
using System.Linq;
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
            // The argument fills the placeholder. With null arguments the placeholder becomes
            // "???", and a message type outside the enum falls back to the unknown-message text.
            Assert.Equal("License error 200.", LicenseSelector.ShowMessage(true, LicenseSelector.MessageType.ErrorCodeText, "ENG", new[] { "200" }).Text);
            Assert.Equal("License error ???.", LicenseSelector.ShowMessage(true, LicenseSelector.MessageType.ErrorCodeText, "ENG", null).Text);
            Assert.Equal(Resources.MsgBoxText_unknown_msg_text, LicenseSelector.ShowMessage(true, (LicenseSelector.MessageType)999, "ENG", null).Text);
        }

        [Fact]
        public void ImageFamilyIsFoundByName()
        {
            // The name tick_20 is expected to find exactly one image, sized 20 by 20.
            var images = ResourceUtils.FindImages<Resources>("tick_20");
            Assert.Equal(new Size(20, 20), Assert.Single(images).Size);
        }

        /// <summary>
        /// Test class with static Image properties declared out of order, each as wide as its
        /// number, so the returned order can be read from the widths.
        /// </summary>
        public class NumberedImages
        {
            public static Image frame_10 => new Bitmap(10, 1);
            public static Image frame_2 => new Bitmap(2, 1);
            public static Image frame_1 => new Bitmap(1, 1);
        }

        [Fact]
        public void ImageSequenceComesInNumberOrder()
        {
            // Starting from frame_1 the whole family comes back sorted by number, 1, 2, 10, and
            // not by text, which would give 1, 10, 2.
            Assert.Equal(new[] { 1, 2, 10 }, ResourceUtils.FindImages<NumberedImages>("frame_1").Select(image => image.Width));
        }

        [Fact]
        public void FillCoversTheTargetAndFitStaysInside()
        {
            // A narrow tall image into a wider target: beside the image's middle only Fill paints.
            using (var source = new Bitmap(10, 100))
            {
                // Clearing to opaque red gives every source pixel alpha 255, so any transparent
                // result pixel must be an area the image does not cover.
                using (var graphics = Graphics.FromImage(source))
                    graphics.Clear(Color.Red);
                // For a 10x100 source in 200x300, Fit is expected to use the smaller ratio, 3,
                // giving about 30x300. That leaves column 40 empty while column 100 is covered.
                // Fill uses the larger ratio, 20, and covers every pixel.
                var fill = (Bitmap)ImageUtils.GetImageResized(source, new Size(200, 300), ImageUtils.Scaling.Fill);
                var fit = (Bitmap)ImageUtils.GetImageResized(source, new Size(200, 300), ImageUtils.Scaling.Fit);
                Assert.Equal(255, fill.GetPixel(40, 150).A);
                Assert.Equal(0, fit.GetPixel(40, 150).A);
                Assert.Equal(255, fit.GetPixel(100, 150).A);
            }
        }
    }
}
