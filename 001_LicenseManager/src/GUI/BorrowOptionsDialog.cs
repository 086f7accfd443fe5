/*
 * Lets the user pick a CodeMeter container to borrow a license into and the date until which to
 * borrow it, then hands both back to the caller. The constructor fills the container list from the
 * runtime for the license's firm code, mask and serial. It sets BorrowDate to today plus
 * maxBorrowDays and limits the date picker to that range. BorrowDate then follows the picker, and
 * GetBorrowSeconds turns it into a duration from today's midnight. The caller reads
 * GetChoosenCmContainer, GetAllPossibleCmContainer and GetBorrowSeconds once the dialog has
 * closed.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

namespace LicenseManager.GUI
{
    public partial class BorrowOptionsDialog : Form
    {
        private DateTime BorrowDate { get; set; }

        private License _license { get; set; }
        private CmLicense _cmlicense { get; set; }
        private string _language{ get; set; }
        private ProductName _product { get; set; }

        public BorrowOptionsDialog(License license, CmLicense cmLicense, uint maxBorrowDays, string language, ProductName product)
        {
            _license = license;
            _cmlicense = cmLicense;
            _language = language;
            _product = product;
            // center dialog on parent
            StartPosition = FormStartPosition.CenterParent;
           
            InitializeComponent();
            SetControlTextsFromSharedResourcesForTranslation();
            FillContainerControl();
            // Midnight today plus maxBorrowDays; with 14 days this is midnight fourteen days from
            // today.
            BorrowDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0) + new TimeSpan((int)maxBorrowDays, 0, 0, 0);
            // Replaces the heading set by SetControlTextsFromSharedResourcesForTranslation, so the
            // value label next to it can show the maximum date followed by its day count.
            lblMaxBorrowDurationDateHeading.Text = SharedResources.Properties.Resources.BorrowOptions_MaxBorrowUntilDate;
            lblMaxBorrowDurationDateValue.Text = BorrowDate.ToShortDateString() + " " + String.Format(SharedResources.Properties.Resources.BorrowOptions_BorrowDays, (int)maxBorrowDays);
            // Also replaces the label text set during translation; the picker's ValueChanged
            // handler rewrites it whenever the date changes.
            lblBorrowDays.Text = String.Format(SharedResources.Properties.Resources.BorrowOptions_BorrowDays, (int)maxBorrowDays);
            dateTimeInstanceCreation.Value = DateTime.Now.Date.AddDays(maxBorrowDays);
            // The picker accepts dates from two days ahead through the maximum borrow date, and
            // Value starts at that maximum.
            dateTimeInstanceCreation.MinDate = DateTime.Now.Date.AddDays(2);
            dateTimeInstanceCreation.MaxDate = DateTime.Now.Date + new TimeSpan((int)maxBorrowDays,0,0,0);
            // Runs after FillContainerControl because it chooses what to show from the number of
            // items.
            UpdateGUIContainerControl();
        }

        private void SetControlTextsFromSharedResourcesForTranslation()
        {
            // Set Controltexts from sharedResources
            Text = SharedResources.Properties.Resources.BorrowOptionsDialog_Heading;
            labelBorrowTo.Text = SharedResources.Properties.Resources.BorrowOptionsDialog_Label_BorrowTo;
            labelContainer.Text = SharedResources.Properties.Resources.BorrowOptionsDialog_Label_Container;
            lblMaxBorrowDurationDateHeading.Text = SharedResources.Properties.Resources.BorrowOptionsDialog_Label_MaxBorrowDuration;
            lblBorrowUntilDate.Text = SharedResources.Properties.Resources.BorrowOptionsDialog_Label_BorrowUntil;
            lblBorrowDays.Text = SharedResources.Properties.Resources.BorrowOptionsDialog_Label_BorrowPeriod;

            btnOk.Text = SharedResources.Properties.Resources.CommonControls_Button_OK;
            btnCancel.Text = SharedResources.Properties.Resources.CommonControls_Button_Cancel;
        }

        private void UpdateGUIContainerControl()
        {
            SuspendLayout();
            comboBoxContainer.Visible = true;
            labelContainer.Visible = false;
            // With exactly one container there is nothing to choose, so its name appears as a
            // label; with none or several the combo box stays visible.
            if (comboBoxContainer.Items.Count == 1)
            {
                comboBoxContainer.Visible = false;
                labelContainer.Visible = true;
                labelContainer.Text = GetChoosenCmContainerVisibleName();
            }
            ResumeLayout();
        }

        private string GetChoosenCmContainerVisibleName()
        {
            var container = GetChoosenCmContainer();
            if (container.CreateAutomatically) return SharedResources.Properties.Resources.SoftContainer;
            return (string.Format(SharedResources.Properties.Resources.CMStick_WithSerial, container.ToString()));
        }

        private bool FillContainerControl()
        {
            var codeMeterRuntime = new WibuLicenseManager(_cmlicense.FirmCode, null);
            // Asks the runtime for containers that can take a borrowed license for this firm code,
            // mask and serial.
            var list = codeMeterRuntime.ListAllCmContainersForBorrowing(Definitions.CMActIdBorrowClient, _cmlicense.Mask, _cmlicense.Serial, false, true);
            comboBoxContainer.Items.Clear();
            foreach (var item in list)
            {
                if (item.CreateAutomatically)
                {
                    comboBoxContainer.Items.Add(new CodeMeterContainerComboboxItem() {VisibleText = SharedResources.Properties.Resources.SoftContainer, Container = item });
                }
                // Each container is tested against both conditions separately: one matching both
                // is listed twice, and one matching neither is not listed.
                if (item.Mask == 3)
                {
                    comboBoxContainer.Items.Add(new CodeMeterContainerComboboxItem() { VisibleText = (String.Format(SharedResources.Properties.Resources.CMStick_WithSerial, item.ToString())), Container = item });
                }

            }
            // Selecting the first entry gives GetChoosenCmContainer a selection whenever the list
            // has entries.
            if (comboBoxContainer.Items.Count > 0) comboBoxContainer.SelectedIndex = 0;

            return true;
        }

        public uint GetBorrowSeconds()
        {
            // Seconds from today's midnight to BorrowDate; 14 days gives 14 × 86,400 = 1,209,600.
            return (uint)(BorrowDate - DateTime.Now.Date).TotalSeconds;
        }

        public CmContainer GetChoosenCmContainer()
        {
            // Needs a selected item, which exists whenever the list has entries.
            return ((CodeMeterContainerComboboxItem)comboBoxContainer.SelectedItem).Container;
        }

        public List<CmContainer> GetAllPossibleCmContainer()
        {
            var list = new List<CmContainer>();
            foreach (CodeMeterContainerComboboxItem item in comboBoxContainer.Items)
            {
                list.Add(item.Container);
            }
            return list;
        }

        private void DateTimeInstanceCreation_ValueChanged(object sender, EventArgs e)
        {
            BorrowDate = dateTimeInstanceCreation.Value;
            // Shows the days between the picked date and today's midnight, passed to the format as
            // the double from TotalDays.
            lblBorrowDays.Text = String.Format(SharedResources.Properties.Resources.BorrowOptions_BorrowDays, (dateTimeInstanceCreation.Value - DateTime.Now.Date).TotalDays);
        }

        private void buttonRefreshContainer_Click(object sender, EventArgs e)
        {
            // Queries the runtime again, which resets the selection to the first entry, then
            // reapplies the single-container label.
            FillContainerControl();
            UpdateGUIContainerControl();
        }

        private void BorrowOptionsDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            FrmLicenseDialog.OpenOnlineHelp(_language, _product.InternName);
        }
    }
}
