/*
 * Explains file-based activation as a numbered list of steps. The constructor picks the step texts
 * from the resources by page and by the values in para, then lays them out under a bold heading in
 * a two-column table of number and text. The dialog has a single Close button, and F1 opens the
 * online help for the language and product in para.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
    /// <summary>
    /// How file-based activation works: the steps of the wizard's first page (request file) or of
    /// its second page (update file and receipt) for the wizard's container, serial and mode.
    /// </summary>
    public class OfflineActivationWizardExplanation : Form
    {
        public OfflineActivationWizardExplanation(WibuWrapperParaObject para, bool secondPage)
        {
            Text = Resources.OfflineActivation_ExplainationLinkText;
            string[] steps;
            if (!secondPage)
            {
                // Step one names the dongle type, and also the serial when one is set.
                steps = new[]
                {
                    string.IsNullOrEmpty(para.Serial)
                        ? string.Format(Resources.OfflineActivationExplainationActivate_Step1, para.DongleTypeStr())
                        : string.Format(Resources.OfflineActivationExplainationActivateWithSerial_Step1, para.DongleTypeStr(), para.Serial),
                    Resources.OfflineActivationExplainationActivate_Step2,
                    Resources.OfflineActivationExplainationActivate_Step3
                };
            }
            else
            {
                var mode = para.TicketMode;
                // A null update file name gives an empty name in step one, and only the file name
                // is shown, not its folder.
                steps = new[]
                {
                    string.Format(Resources.OfflineActivationExplainationSite2_Step1, Path.GetFileName(para.UpdateFileName ?? "")),
                    Resources.OfflineActivationExplainationSite2_Step2,
                    Resources.OfflineActivationExplainationSite2_Step3,
                    Resources.OfflineActivationExplainationSite2_Step4,
                    Resources.OfflineActivationExplainationSite2_Step5,
                    mode == ActivationMode.LicenseContinue ? Resources.OfflineActivationExplainationSite2Continue_Step6
                    : mode == ActivationMode.LicenseReturn ? Resources.OfflineActivationExplainationSite2Return_Step6
                    : mode == ActivationMode.LicenseUpdate || mode == ActivationMode.LicenseAutoUpdate ? Resources.OfflineActivationExplainationSite2Update_Step6
                    : Resources.OfflineActivationExplainationSite2Activation_Step6
                };
            }
            var table = DialogLayout.Table(2);
            var heading = DialogLayout.Label(secondPage ? Resources.OfflineActivationWizard_Heading_Step2 : Resources.OfflineActivationWizard_Heading_Step1);
            // Building the font from the label's own font keeps its family and size and only adds
            // bold.
            heading.Font = new Font(heading.Font, FontStyle.Bold);
            DialogLayout.AddRow(table, heading);
            for (int i = 0; i < steps.Length; i++)
                DialogLayout.AddRow(table, DialogLayout.Label((i + 1) + "."), DialogLayout.Label(steps[i], 420));
            // Passing null as the second button leaves Close as the only button.
            DialogLayout.Finish(this, table, DialogLayout.Button(Resources.CommonControls_Button_Close, DialogResult.OK), null);
            HelpRequested += (s, e) => FrmLicenseDialog.OpenOnlineHelp(para.LanguageCode, para.ProductName.InternName);
        }
    }
}
