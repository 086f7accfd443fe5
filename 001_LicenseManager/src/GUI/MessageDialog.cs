/*
 * Shows a Yes/No question whose text holds one clickable link that passes the link target to
 * Process.Start. The layout goes through DialogLayout: a one-column table with the label as its
 * only row, finished with the two buttons. F1 opens the online help for the given language and
 * product.
 */
using System.Diagnostics;
using System.Windows.Forms;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// A question with a link: the words linkSection in the message (or added below it) open link.
    /// Returns DialogResult.Yes or DialogResult.No.
    /// </summary>
    public class MessageDialog : Form
    {
        public MessageDialog(string message, string linkSection, string link, string language, ProductName product)
        {
            Text = Resources.MsgBoxCaption_Std;
            // Only the first occurrence of linkSection in the message becomes the link.
            int start = message.IndexOf(linkSection);
            if (start < 0)
            {
                // The appended "\n\n" takes two characters before linkSection, so a 10-character
                // message puts the link at index 12.
                start = message.Length + 2;
                message += "\n\n" + linkSection;
            }
            // A maximum height of 0 leaves the height unlimited, so the text wraps at 420 pixels
            // and grows downward.
            var linkLabel = new LinkLabel { Text = message, AutoSize = true, MaximumSize = new System.Drawing.Size(420, 0), LinkArea = new LinkArea(start, linkSection.Length) };
            linkLabel.LinkClicked += (s, e) => Process.Start(new ProcessStartInfo(link));
            var table = DialogLayout.Table(1);
            DialogLayout.AddRow(table, linkLabel);
            DialogLayout.Finish(this, table, DialogLayout.Button(Resources.CommonControls_Button_Yes, DialogResult.Yes), DialogLayout.Button(Resources.CommonControls_Button_No, DialogResult.No));
            HelpRequested += (s, e) => FrmLicenseDialog.OpenOnlineHelp(language, product.InternName);
        }
    }
}
