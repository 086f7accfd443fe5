/*
 * Shows the serials that the ticket's information helper reports as open to continuation and lets
 * the user pick one. OK writes the chosen serial into the shared TicketStatusHolder and switches
 * DlgResult to a remote continuation; the caller reads both after the dialog closes. Cancel,
 * Escape or closing the window leave the holder unchanged and DlgResult at its cancel default.
 */
using System;
using System.Windows.Forms;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Lets the user pick the container on which a ticket's activation is continued. OK sets
    /// ticketStatus.Serial and DlgResult to a remote continuation; any other close means cancel.
    /// </summary>
    public class EditTicketSelectSerial : Form
    {
        private readonly TicketStatusHolder _ticketStatus;
        private readonly ListBox listBoxSerials = new ListBox { Width = 300, Height = 100, IntegralHeight = false };

        /// <summary>
        /// Starts at cancel, so every close that does not pass through btnOk_Click reports a
        /// cancel.
        /// </summary>
        public SortedTicketInformationHelper.TicketUpdateResultEnum DlgResult { get; private set; } =
            SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketStatusCancel;

        public EditTicketSelectSerial(TicketStatusHolder ticketStatus, string language, ActivationMode ticketMode)
        {
            _ticketStatus = ticketStatus;
            Text = Resources.EnterTicket_LicenseContinue;
            foreach (var serial in ticketStatus.TicketInformationHelper.GetAllSerialsToContinue())
                listBoxSerials.Items.Add(serial);
            // The container the ticket status names is preselected, otherwise the first one.
            listBoxSerials.SelectedIndex = Math.Max(listBoxSerials.Items.IndexOf(ticketStatus.Serial ?? ""), listBoxSerials.Items.Count > 0 ? 0 : -1);
            var btnOk = DialogLayout.Button(Resources.CommonControls_Button_OK);
            // With no serials, OK is disabled and Serial cannot be set from an empty list.
            btnOk.Enabled = listBoxSerials.Items.Count > 0;
            btnOk.Click += btnOk_Click;
            var table = DialogLayout.Table(1);
            DialogLayout.AddRow(table, DialogLayout.Label(Resources.EditTicketSelectSerial_Label, 300));
            DialogLayout.AddRow(table, listBoxSerials);
            DialogLayout.Finish(this, table, btnOk, DialogLayout.Button(Resources.CommonControls_Button_Cancel, DialogResult.Cancel));
            HelpRequested += (s, e) => FrmLicenseDialog.OpenOnlineHelp(language, ticketStatus.Product);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The selection overwrites any serial the ticket status held before.
            _ticketStatus.Serial = (string)listBoxSerials.SelectedItem;
            DlgResult = SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketNeedsRemoteContinuation;
            DialogResult = DialogResult.OK;
        }
    }
}
