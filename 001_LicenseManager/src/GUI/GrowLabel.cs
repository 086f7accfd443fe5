using System;
using System.Drawing;
using System.Windows.Forms;

namespace LicenseManager.GUI
{
    /// <summary>
    /// A label that wraps its text at MaximumSize.Width (or its width when no maximum is set) and
    /// grows in height to show all of it.
    /// </summary>
    public class GrowLabel : Label
    {
        private bool _growing;

        public GrowLabel()
        {
            AutoSize = false;
        }

        public void ResizeLabel()
        {
            if (_growing)
                return;
            try
            {
                _growing = true;
                var width = MaximumSize.Width > 0 ? MaximumSize.Width : Width;
                var textSize = TextRenderer.MeasureText(Text, Font, new Size(width - Padding.Horizontal, int.MaxValue), TextFormatFlags.WordBreak);
                Size = new Size(width, textSize.Height + Padding.Vertical);
            }
            finally
            {
                _growing = false;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            ResizeLabel();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            ResizeLabel();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ResizeLabel();
        }
    }
}
