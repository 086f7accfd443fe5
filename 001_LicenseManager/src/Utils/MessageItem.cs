using System.Windows.Forms;

namespace LicenseManager.Utils
{
    /// <summary>
    /// A user message with its box icon; the caption is the standard message box caption.
    /// </summary>
    public class MessageItem
    {
        public MessageItem(string text, MessageBoxIcon boxIcon)
        {
            Text = text;
            BoxIcon = boxIcon;
        }

        public string Text { get; }

        public MessageBoxIcon BoxIcon { get; }

        public string Caption => SharedResources.Properties.Resources.MsgBoxCaption_Std;
    }
}
