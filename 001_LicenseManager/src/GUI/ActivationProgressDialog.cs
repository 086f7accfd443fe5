/*
 * Runs one license ticket operation, chosen by the shared parameter object's TicketMode, and shows
 * its progress in a WinForms dialog. The constructor stores that object and sets its Parent to
 * this dialog, and the work starts in the Load handler. Each mode runs a prepare call on the UI
 * thread, then the main wrapper call on a thread-pool task. TicketActionCompleted then records the
 * result, logs the collected output messages, enables Close and hides the progress bar.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LicenseManager.GUI
{
    public class ActivationProgressDialog : Form
    {
        /// <summary>
        /// Passed by ref to every wrapper call, so a call may replace the instance this field
        /// holds.
        /// </summary>
        private WibuWrapperParaObject _wibuWrapperParaObject;
        private System.ComponentModel.IContainer components;
        private ProgressBar progressBar1;
        /// <summary>
        /// Public so that code holding the parameter object can reach it through Parent.edOutline,
        /// as the Load handler does.
        /// </summary>
        public TextBox edOutline;
        protected RichTextBox textHelp;
        private Button btnClose;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;

        public ActivationProgressDialog(ref WibuWrapperParaObject para)
        {
            InitializeComponent();
            SetControlTextsFromSharedResourcesForTranslation();
            StartPosition = FormStartPosition.CenterParent;
            _wibuWrapperParaObject = para;
            // Set before Load runs, so the wrapper calls already see this dialog as Parent.
            _wibuWrapperParaObject.Parent = this;
            // Runs after the translated heading is set, so a mode-specific heading replaces it.
            SetHeading();
        }

        /// <summary>
        /// Stays false, the bool default, until TicketActionCompleted runs; callers can read it
        /// after the dialog closes.
        /// </summary>
        public bool ActionResult { get; set; }

        private void TicketActionCompleted(bool actionResult)
        {
            ActionResult = actionResult;

            // Messages are logged in one pass once the operation ends, under a logger named by the
            // product's internal name.
            var logger = new Logger(_wibuWrapperParaObject.ProductName.InternName);

            foreach (var item in _wibuWrapperParaObject.OutputMessages)
                logger.Info(item, null);

            btnClose.Enabled = true;
            progressBar1.Visible = false;
        }

        private void SetControlTextsFromSharedResourcesForTranslation()
        {
            Text = SharedResources.Properties.Resources.ActivationProgressDialog_Heading;
            textHelp.Text = SharedResources.Properties.Resources.ActivationProgressDialog_TextBox_Help;
            btnClose.Text = SharedResources.Properties.Resources.CommonControls_Button_Close;
        }

        private void SetHeading()
        {
            var mode = _wibuWrapperParaObject.TicketMode;
            var name = _wibuWrapperParaObject.ProductName.ExternName;
            if (mode == ActivationMode.LicenseUpdate)
            {
                Text = $"{name} {SharedResources.Properties.Resources.EnterTicket_LicenseUpdate}";
                return;
            }

            if (mode == ActivationMode.LicenseActivation)
            {
                Text = $"{name} {SharedResources.Properties.Resources.EnterTicket_LicenseActivation}";
                return;
            }

            if (mode == ActivationMode.LicenseReturn)
            {
                Text = $"{name} {SharedResources.Properties.Resources.EnterTicket_LicenseReturn}";
                return;
            }

            if (mode == ActivationMode.LicenseContinue)
            {
                Text = $"{name} {SharedResources.Properties.Resources.EnterTicket_LicenseContinue}";
                return;
            }

            // Any other mode, including LicenseAutoUpdate, gets the generic wizard heading without
            // the product name.
            Text = $"{SharedResources.Properties.Resources.EnterTicket_ActivationWizard}";
        }

        /// <summary>
        /// The mode checks are separate ifs rather than else-ifs; each branch awaits its work and
        /// then calls TicketActionCompleted.
        /// </summary>
        private async void ActivationProgressDialog_Load(object sender, EventArgs e)
        {
            // Offline activation calls no wrapper function; it only shows the messages already
            // collected and reports success.
            if (_wibuWrapperParaObject.OfflineActivation)
            {
                foreach (var message in _wibuWrapperParaObject.OutputMessages)
                    edOutline.AppendText(message);

                TicketActionCompleted(true);
                return;
            }

            if (_wibuWrapperParaObject.TicketMode == ActivationMode.LicenseUpdate)
            {
                var result = false;
                // When preparation fails, the main call is skipped and the result stays false.
                if (WibuFunctionsWrapper.PrepareActivateTickets(ref _wibuWrapperParaObject))
                {
                    var handle = _wibuWrapperParaObject.Parent.edOutline.Handle;
                    await Task.Run(() =>
                    {
                        result = WibuFunctionsWrapper.ActivateTickets(ref _wibuWrapperParaObject);
                    });
                }

                TicketActionCompleted(result);
            }

            if (_wibuWrapperParaObject.TicketMode == ActivationMode.LicenseActivation)
            {
                var actionResult = true;
                // Each entry is activated on its own, using the id of its first ticket.
                var allTickets = _wibuWrapperParaObject.TicketInformationHelper.GetAllTickets(true);
                foreach (var item in allTickets)
                {
                    _wibuWrapperParaObject.Ticket = item.result.tickets[0].id;
                    if (WibuFunctionsWrapper.PrepareActivateTicketsSingle(ref _wibuWrapperParaObject))
                    {
                        await Task.Run(() =>
                        {
                            // The lambda writes the captured actionResult, which is read only
                            // after the await returns.
                            if (!WibuFunctionsWrapper.ActivateTickets(ref _wibuWrapperParaObject)) actionResult = false;
                        });
                    }
                    else
                    {
                        actionResult = false;
                    }

                    // Stops at the first failure; with three tickets where the second fails, the
                    // third is never tried and the result is false.
                    if (!actionResult) break;
                }

                TicketActionCompleted(actionResult);
            }

            if (_wibuWrapperParaObject.TicketMode == ActivationMode.LicenseReturn)
            {
                var result = false;
                // Without braces, the if governs only the awaited task, so TicketActionCompleted
                // runs whether or not preparation succeeded.
                if (WibuFunctionsWrapper.PrepareRehostTickets(ref _wibuWrapperParaObject))
                    await Task.Run(() =>
                    {
                        result = WibuFunctionsWrapper.RehostTickets(ref _wibuWrapperParaObject);
                    });

                TicketActionCompleted(result);
            }

            if (_wibuWrapperParaObject.TicketMode == ActivationMode.LicenseAutoUpdate)
            {
                var result = false;
                if (WibuFunctionsWrapper.PrepareAutoUpdateTickets(ref _wibuWrapperParaObject))
                    await Task.Run(() => { result = WibuFunctionsWrapper.AutoUpdate(ref _wibuWrapperParaObject); });

                TicketActionCompleted(result);
            }
            
            if (_wibuWrapperParaObject.TicketMode == ActivationMode.LicenseContinue)
            {
                var result = false;
                if (WibuFunctionsWrapper.PrepareContinueActivation(ref _wibuWrapperParaObject))
                    await Task.Run(() =>
                    {
                        result = WibuFunctionsWrapper.ContinueActivation(ref _wibuWrapperParaObject);
                    });

                TicketActionCompleted(result);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ActivationProgressDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            FrmLicenseDialog.OpenOnlineHelp(_wibuWrapperParaObject.LanguageCode,
                _wibuWrapperParaObject.ProductName.InternName);
        }

        /// <summary>
        /// Releases the designer component container and then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out help text in row 0, the output box in row 1, the progress bar in row 2 and the
        /// Close button panel in row 3; the Marquee style animates regardless of Value.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationProgressDialog));
            progressBar1 = new ProgressBar();
            edOutline = new TextBox();
            textHelp = new RichTextBox();
            btnClose = new Button();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel2 = new TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            SuspendLayout();

            resources.ApplyResources(progressBar1, "progressBar1");
            progressBar1.Name = "progressBar1";
            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.Value = 100;

            resources.ApplyResources(edOutline, "edOutline");
            edOutline.Name = "edOutline";

            resources.ApplyResources(textHelp, "textHelp");
            textHelp.BackColor = System.Drawing.SystemColors.Info;
            textHelp.Name = "textHelp";
            textHelp.ReadOnly = true;

            resources.ApplyResources(btnClose, "btnClose");
            btnClose.Name = "btnClose";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;

            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 3);
            tableLayoutPanel1.Controls.Add(textHelp, 0, 0);
            tableLayoutPanel1.Controls.Add(edOutline, 0, 1);
            tableLayoutPanel1.Controls.Add(progressBar1, 0, 2);
            tableLayoutPanel1.Name = "tableLayoutPanel1";

            resources.ApplyResources(tableLayoutPanel2, "tableLayoutPanel2");
            tableLayoutPanel2.Controls.Add(btnClose, 1, 0);
            tableLayoutPanel2.Name = "tableLayoutPanel2";

            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "ActivationProgressDialog";
            ShowInTaskbar = false;
            Load += ActivationProgressDialog_Load;
            HelpRequested += ActivationProgressDialog_HelpRequested;
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
