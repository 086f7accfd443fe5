/*
 * Builds an about box from an InfoData as a one-column table: a bold product line, the address
 * texts, clickable web links, then the third-party, additional, developer and advisor texts. Each
 * text and link is checked for null or empty and gets no row in that case, so missing entries
 * leave no gaps. A single button closes the box.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using LicenseManager.GUI;
using SharedResources.Properties;

namespace CommonDialogs.GUI
{
    /// <summary>
    /// About box showing an InfoData: product and version, address, web links, third-party and
    /// further information. Empty entries are left out.
    /// </summary>
    public class InfoDialog : Form
    {
        public InfoDialog(global::CommonDialogs.CommonDialogs.InfoData data)
        {
            Text = data.DialogTitle;
            var table = DialogLayout.Table(1);
            var product = DialogLayout.Label(data.ProductNameAndVersion, 420);
            product.Font = new Font(product.Font, FontStyle.Bold);
            DialogLayout.AddRow(table, product);
            foreach (var text in new[] { data.AdressHeading, data.AdressValue, data.VisionInternetHeading })
                AddText(table, text);
            foreach (var link in new[] { data.VisionWebLink, data.CompanyWebLink })
            {
                if (string.IsNullOrEmpty(link))
                    continue;
                var linkLabel = new LinkLabel { Text = link, AutoSize = true };
                // Each iteration gets its own link variable, so every label opens the address it
                // shows, handed to the shell to open.
                linkLabel.LinkClicked += (s, e) => Process.Start(new ProcessStartInfo(link));
                DialogLayout.AddRow(table, linkLabel);
            }
            foreach (var text in new[] { data.ThirdPartyText.Trim(), data.AdditionalValue, data.DeveloperInfo, data.AdvisorInfo })
                AddText(table, text);
            // No cancel button is passed, so Finish makes this button the cancel button as well,
            // and Escape also closes with OK.
            DialogLayout.Finish(this, table, DialogLayout.Button(string.IsNullOrEmpty(data.ButtonCaption) ? Resources.CommonControls_Button_OK : data.ButtonCaption, DialogResult.OK), null);
        }

        private static void AddText(TableLayoutPanel table, string text)
        {
            if (!string.IsNullOrEmpty(text))
                DialogLayout.AddRow(table, DialogLayout.Label(text, 420));
        }
    }
}
