/*
 * Computes a horizontal and a vertical factor once, as the surface's DPI divided by 96, and
 * multiplies pixel values by them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LicenseManager.GUIHelper
{
    /// <summary>
    /// Scales pixel sizes laid out for 96 DPI to the DPI of a control or graphics surface.
    /// </summary>
    public class ScaleDPI
    {
        private readonly float _factorX;
        private readonly float _factorY;

        public ScaleDPI(Control control)
        {
            // The Graphics is only needed to read the DPI and is disposed right away.
            using (var graphics = control.CreateGraphics())
            {
                _factorX = graphics.DpiX / 96f;
                _factorY = graphics.DpiY / 96f;
            }
        }

        public ScaleDPI(Graphics graphics)
        {
            _factorX = graphics.DpiX / 96f;
            _factorY = graphics.DpiY / 96f;
        }

        public Size Scale(Size size)
        {
            return new Size(ScaleX(size.Width), ScaleY(size.Height));
        }

        public int ScaleX(int value)
        {
            // Math.Round rounds halves to even: at 120 DPI the factor is 1.25, so 10 becomes 12.5
            // and rounds to 12.
            return (int)Math.Round(value * _factorX);
        }

        public int ScaleY(int value)
        {
            return (int)Math.Round(value * _factorY);
        }

        /// <summary>
        /// The float overload returns the product unrounded.
        /// </summary>
        public float ScaleX(float value)
        {
            return value * _factorX;
        }
    }
}
