/*
 * Shows the files for an offline license step and waits for a receipt before Finish can be
 * pressed. The constructor fills the labels from the passed parameter object and the shared
 * resources, then stores an MD5 hash of the activation file and starts a timer. The timer ticks
 * every 2000 ms. On each tick it hashes the file again. Finish is enabled once the hash differs
 * from the stored one, or once the receipt label holds text, for example after the user picks a
 * file with the select button.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using SharedResources.Properties;


namespace LicenseManager.GUI
{
	public partial class OfflineActionOptionsDialog : Form
    {
        /// <summary>
        /// Lowercase hex MD5 of the activation file when the dialog opened, or null if it could not
        /// be read then.
        /// </summary>
        private readonly string _initialMd5Hash;
        private readonly string _activationFileName;
        private readonly string _receiptFileName;
        private readonly bool _continueActivation = false;

		public OfflineActionOptionsDialog(WibuWrapperParaObject para)
		{
			InitializeComponent();
            SetControlTextsFromSharedResourcesForTranslation();

			if (para.TicketMode == ActivationMode.LicenseContinue)
			{
				_continueActivation = true;
			}

			_activationFileName = para.ActivationFileName;
			// Both fields take ActivationFileName, so the receipt label later shows the activation
			// file's path.
			_receiptFileName = para.ActivationFileName;

			licenseActivationFile.Text = _activationFileName;
			licenseUpdateFile.Text = para.UpdateFileName;
			// This must run after SetControlTextsFromSharedResourcesForTranslation. The tick
			// treats any non-empty receipt text as a ready receipt, so the resource text set there
			// must not survive.
			licenseReceiptFileValue.Text = @"";

            labelHeading1.Text = SharedResources.Properties.Resources.OfflineActionOptionsDialog_Heading1;
            var dongleTypeInfo = SharedResources.Properties.Resources.DongleTypeUSB;
            // Soft-dongle wording is used only when the current binding's firm code equals
            // Definitions.FIRM_CODE; every other value keeps the USB wording.
            if (para.GetFirmCodeCurrentBinding() == Definitions.FIRM_CODE)
            {
                dongleTypeInfo = SharedResources.Properties.Resources.DongleTypeSoft;
            }

            labelExplanation.Text = String.Format(SharedResources.Properties.Resources.OfflineActionOptionsDialog_Explanation, para.UpdateFileName, dongleTypeInfo, para.Serial);
            labelExplanation2.Text = SharedResources.Properties.Resources.OfflineActionOptionsDialog_Explanation2;
			buttonFinish.Enabled = false;

			// The hash is taken before the timer starts, so the first tick already compares
			// against the file as it was when the dialog opened.
			_initialMd5Hash = CalculateMD5Hash(_activationFileName);
			timerCheckReceiptFile.Start();

			if (_continueActivation)
			{
				licenseActivationFile.Visible = false;
				labelLicenseActivationFile.Visible = false;
			}
		}

		/// <summary>
		/// Reads the whole file and appends each hash byte as two lowercase hex digits, so 16 bytes
		/// give 32 characters. Any failure, such as a missing or locked file, is caught and gives
		/// null.
		/// </summary>
		private string CalculateMD5Hash(string fileName)
		{
			using (MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider())
			{
				try
				{
					var content = File.ReadAllBytes(fileName);
					var hash = md5Hasher.ComputeHash(content);
					var sb = new StringBuilder();

					foreach (var b in hash)
					{
						sb.Append(b.ToString("x2"));
					}

					return sb.ToString();
				}
				catch
				{
					return null;
				}
			}
		}

        private void SetControlTextsFromSharedResourcesForTranslation()
        {
            this.Text = SharedResources.Properties.Resources.OfflineActionOptionsDialog_Heading;
            this.buttonFinish.Text = SharedResources.Properties.Resources.CommonControls_Button_Finish;
            this.buttonSelectReceiptFile.Text = SharedResources.Properties.Resources.CommonControls_Button_Select;
            this.buttonSelectActivationFile.Text = SharedResources.Properties.Resources.CommonControls_Button_Select;
            this.buttonOpenExplorer.Text = SharedResources.Properties.Resources.CommonControls_Button_OpenFolder;
            this.labelLicenseActivationFile.Text = SharedResources.Properties.Resources.OfflineActionOptionsDialog_Label_LicenseActivationFile;
            this.labelLicenseUpdateFile.Text = SharedResources.Properties.Resources.OfflineActionOptionsDialog_Label_LicenseUpdateFile;
            this.labelLicenseReceiptFile.Text = SharedResources.Properties.Resources.OfflineActionOptionsDialog_Label_LicenseReceiptFile;
            this.licenseReceiptFileValue.Text = SharedResources.Properties.Resources.OfflineActionOptionsDialog_Label_LicenseReceiptFileValue;
        }

        private void timerCheckReceiptFile_Tick(object sender, EventArgs e)
		{
			var newMd5Hash = CalculateMD5Hash(_activationFileName);
			// While the file is unreadable, the tick changes nothing and waits for the next one.
			if (string.IsNullOrEmpty(newMd5Hash))
				return;

			// If the file was unreadable at open, the stored hash is null, so the first readable
			// hash counts as a change.
			if (newMd5Hash != _initialMd5Hash)
			{
				licenseReceiptFileValue.Text = _receiptFileName;
			}

			// This is also true after buttonSelectReceiptFile_Click set a path. In that case the
			// tick enables Finish and replaces the shown path with _receiptFileName.
			if (!string.IsNullOrEmpty(licenseReceiptFileValue.Text))
			{
				buttonFinish.Enabled = true;
				licenseReceiptFileValue.Text = _receiptFileName;
				licenseReceiptFileValue.ForeColor = SystemColors.ControlText;
			}
		}

		private void buttonOpenExplorer_Click(object sender, EventArgs e)
		{
			var path = Path.GetDirectoryName(_activationFileName);
#pragma warning disable S4036 // Make sure the directory name is safe before spawning an explorer process
			// On Windows NT the folder opens in explorer.exe; on any other platform it goes to
			// Misc.ShellOpen.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				Process.Start("explorer.exe", path);
			else // No Explorer here (Mono): the desktop's opener shows the folder.
				Misc.ShellOpen(path);
#pragma warning restore S4036
		}

		private void buttonSelectReceiptFile_Click(object sender, EventArgs e)
		{
            using var openFileDialog = new OpenFileDialog
            {
                Title = SharedResources.Properties.Resources.TicketsDialog_SelectLicenseActivationFile,
                Filter = SharedResources.Properties.Resources.TicketsDialog_SelectLicenseActivationFile_Filter,
                RestoreDirectory = true
            };

            // Cancelling leaves the label as it is; a chosen path is picked up at the next timer
            // tick.
            if (openFileDialog.ShowDialog() != DialogResult.OK) return;
            licenseReceiptFileValue.Text = openFileDialog.FileName;
        }
	}
}
