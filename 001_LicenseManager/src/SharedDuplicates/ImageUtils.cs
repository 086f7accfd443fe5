using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using LicenseManager.GUIHelper;

namespace LicenseManager.SharedDuplicates
{
    /// <summary>
    /// Generic image utilities used by all controls.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// Resizes an icon to a certain size by stretching it.
        /// </summary>
        /// <param name="icon">The icon to resize.</param>
        /// <param name="size">The desired size in pixels.</param>
        /// <returns>The resized bitmap.</returns>
        public static Bitmap GetIconResized(Icon icon, Size size)
        {
            // The caller owns the returned bitmap and must dispose it.
            Bitmap resizedIcon = new Bitmap(size.Width, size.Height);
            using (Graphics graphics = Graphics.FromImage(resizedIcon))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                using (Bitmap iconBitmap = icon.ToBitmap())
                {
                    graphics.DrawImage(iconBitmap, new Rectangle(Point.Empty, size));
                }
            }
            return resizedIcon;
        }

        /// <summary>
        /// Resizes an icon to a size scaled according to the DPI.
        /// </summary>
        /// <param name="icon">The icon to resize.</param>
        /// <param name="size">The desired size in pixels before DPI scaling.</param>
        /// <param name="scale">The scale DPI object.</param>
        /// <returns>The resized bitmap.</returns>
        public static Bitmap GetIconResized(Icon icon, Size size, ScaleDPI scale)
        {
            Size dpiSize = new Size
            {
                Width = scale.ScaleX(size.Width),
                Height = scale.ScaleY(size.Height)
            };
            return GetIconResized(icon, dpiSize);
        }

        /// <summary>
        /// Resizes an image by vertically and horizontally stretching the image to match the target size.
        /// </summary>
        /// <param name="image">The image to resize.</param>
        /// <param name="size">The desired size in pixels.</param>
        /// <returns>The resized image.</returns>
        /// <seealso cref="Scaling.Stretch"/>
        public static Image GetImageResized(Image image, Size size)
        {
            return GetImageResized(image, size, Scaling.Stretch);
        }

        /// <summary>
        /// Resizes an image according to the given scaling option.
        /// </summary>
        /// <param name="image">The image to resize.</param>
        /// <param name="size">The desired size in pixels. Images with a smaller aspect ratio get upscaled.</param>
        /// <param name="scaling">One of <see cref="Scaling"/>'s options.</param>
        /// <returns>The resized image.</returns>
        public static Image GetImageResized(Image image, Size size, Scaling scaling)
        {
            // On an equal size the same image is returned, not a copy, so the caller must not
            // dispose it when the source is still needed.
            if (size == image.Size)
            {
                return image;
            }

            Bitmap resizedImage = new Bitmap(size.Width, size.Height);
            Rectangle rect = new Rectangle(Point.Empty, size);
            if (scaling == Scaling.Fill || scaling == Scaling.Fit)
            {
                int dx = (size.Width - image.Width);
                int dy = (size.Height - image.Height);

                // The scale equals target/source on the chosen side: Fill uses the side with the
                // larger gap relative to its length so the image covers the target, Fit the
                // smaller one so it fits inside. Example: 100x50 into 200x200 gives dx 100 (1x the
                // width), dy 150 (3x the height); Fill scales by 4 to 400x200, Fit by 2 to 200x100.
                float scale = scaling == Scaling.Fill
                    ? (dx * image.Height > dy * image.Width) ? (float)(dx) / image.Width + 1.0f : (float)(dy) / image.Height + 1.0f
                    : (dx * image.Height < dy * image.Width) ? (float)(dx) / image.Width + 1.0f : (float)(dy) / image.Height + 1.0f;
                Size newSize = new Size
                {
                    Width = (int)(image.Width * scale),
                    Height = (int)(image.Height * scale)
                };
                // Centred; with Fill the offsets go negative and the overflow is clipped by the
                // bitmap bounds.
                rect = new Rectangle
                {
                    X = (int)((size.Width - newSize.Width) * 0.5),
                    Y = (int)((size.Height - newSize.Height) * 0.5),
                    Width = newSize.Width,
                    Height = newSize.Height
                };
            } 
            using (Graphics graphics = Graphics.FromImage(resizedImage))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, rect);
            }
            return resizedImage;
        }

        /// <summary>
        /// Gets a resized version of the smallest image not smaller than the target, stretched to fulfill exactly the given target size.
        /// </summary>
        /// <param name="images">The images to choose the resizing base from.</param>
        /// <param name="newSize">The target size.</param>
        /// <returns>The resized image or null if none was available.</returns>
        /// <seealso cref="GetImageResized(Image, Size)"/>
        public static Image InterpolateImage(IEnumerable<Image> images, Size newSize)
        {
            return InterpolateImage(images, newSize, Scaling.Stretch);
        }

        /// <summary>
        /// Gets a resized version of the smallest image not smaller than the target (or else the widest one) resized to the given target size.
        /// </summary>
        /// <param name="images">The images to choose the resizing base from.</param>
        /// <param name="newSize">The target size.</param>
        /// <param name="scaling">One of <see cref="Scaling"/>'s options.</param>
        /// <returns>The resized image or null if none was available.</returns>
        /// <seealso cref="GetImageResized(Image, Size)"/>
        public static Image InterpolateImage(IEnumerable<Image> images, Size newSize, Scaling scaling)
        {
            Image approximatedImage = null;
            Image greatestImage = null;
            int deltaDimsSmallestAbs = int.MaxValue;
            foreach (Image resImage in images)
            {
                if (resImage != null)
                {
                    if (greatestImage == null || greatestImage.Width < resImage.Width)
                    {
                        greatestImage = resImage;
                    }

                    // Both deltas are measured against the target size; the smaller of the two is
                    // the tightest side.
                    int deltaW = resImage.Width - newSize.Width;
                    int deltaH = resImage.Height - newSize.Height;
                    int deltaDimsMax = Math.Min(deltaW, deltaH); ;
                    // Only candidates at least as large as the target on both sides count, and the
                    // smallest excess wins, so the base is downscaled rather than upscaled.
                    if (deltaDimsMax >= 0 && deltaDimsMax < deltaDimsSmallestAbs)
                    {
                        deltaDimsSmallestAbs = deltaDimsMax;
                        approximatedImage = resImage;
                    }
                }
            }

            if (approximatedImage != null)
            {
                return GetImageResized(approximatedImage, newSize, scaling);
            }

            // When no image is large enough, the widest is used and upscaled.
            if (greatestImage != null)
            {
                return GetImageResized(greatestImage, newSize, scaling);
            }

            // Null is returned when the sequence is empty or holds only null entries.
            return null;
        }

        /// <summary>
        /// Applies a visual effect on an image.
        /// </summary>
        /// <param name="image">The image to apply the effect to.</param>
        /// <param name="effect">The kind of effect to apply.</param>
        /// <param name="strength">The strength of the effect in the range [0, 1].</param>
        /// <returns>The new image.</returns>
        public static Image ApplyImageEffect(this Image image, ImageEffect effect, float strength)
        {
            if (effect == ImageEffect.None)
            {
                return image;
            }

            Size imageSize = image.Size;
            Bitmap resultImage = new Bitmap(imageSize.Width, imageSize.Height);
            Rectangle rect = new Rectangle(Point.Empty, imageSize);
            using (Graphics g = Graphics.FromImage(resultImage))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                ColorMatrix colorMatrix = null;
                // simple logic now since only desaturate is the only effect:
                if (effect == ImageEffect.Desaturate)
                {
                    // For any effect other than Desaturate colorMatrix stays null when it reaches
                    // SetColorMatrix.
                    colorMatrix = new ColorMatrix().Desaturate(strength);
                }
                using (ImageAttributes imageAttributes = new ImageAttributes())
                {
                    imageAttributes.SetColorMatrix(colorMatrix);
                    g.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
                }
            }

            return resultImage;
        }

        /// <summary>
        /// Account for image effects that can be applied to resize image.
        /// </summary>
        public enum ImageEffect
        {
            None,
            Desaturate
        }

        /// <summary>
        /// Options for how to resize and keep the image's aspect ratio.
        /// </summary>
        public enum Scaling
        {
            /// <summary>
            /// Distorts the image to be stretched to fit the new aspect ratio.
            /// </summary>
            Stretch,
            /// <summary>
            /// Keeps the aspect ratio and fills to smallest side.
            /// </summary>
            Fill,
            /// <summary>
            /// Keeps the aspect ratio and fills to largest side.
            /// </summary>
            Fit
        }
    }
}
