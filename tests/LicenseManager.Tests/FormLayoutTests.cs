/*
 * Each of nine forms is built from a factory list, its first control is checked to be docked to
 * fill, and it is then shown modally inside ModalCloser.Run. Its own caption is expected among the
 * captions Run returns. The shared para and license supply what the offline dialogs, wizard,
 * borrow dialog and progress dialog read: the offline file names, the container binding and the
 * box serial and mask.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using LicenseManager.GUI;
using LicenseManager.GUIHelper;
using SharedResources.JsonDefinitions;
using Xunit;

namespace LicenseManager.Tests
{
    public class FormLayoutTests
    {
        [Fact]
        public void EachFormOpensWithTheLayoutFromItsResources()
        {
            var product = new ProductName("VISUM");
            var license = new License { BoxSerial = 1234567, BoxMask = 3 };
            // The CmSerialHelper argument is null here, unlike in the activation test. None of
            // these forms is expected to need a serial just to open.
            var para = new WibuWrapperParaObject(product, new SortedTicketInformationHelper(), null, "ENG")
            {
                TicketMode = ActivationMode.LicenseActivation,
                OfflineActivation = true,
                ActivationFileName = Path.Combine(Path.GetTempPath(), "3-1234567.WibuCmRaC"),
                UpdateFileName = Path.Combine(Path.GetTempPath(), "3-1234567.WibuCmRaU"),
                AvailableContainerBindings = new[] { new JsonCmContainerType { name = "CmActLicense", firmcode = 6000459 } }
            };
            var forms = new Func<Form>[]
            {
                () => new FrmLicenseDialog(product, "2024", Path.GetTempPath(), "ENG", Misc.GetBaseProductFilter(product), true, false, null, false, Task.FromResult<Blacklist>(null)),
                () => new FrmLicenseDialog(product, "4", Path.GetTempPath(), "ENG", Misc.GetBaseProductFilter(product), true, false, null, true, Task.FromResult<Blacklist>(null)),
                () =>
                {
                    // The view model is built from a ScaleDPI of the dialog and the dialog's
                    // logger, so it can only be set after the dialog exists.
                    var dialog = new CodeMeterEnvDlg("ENG", product) { Logger = new Logger(product.InternName) };
                    dialog.ViewModel = new CodeMeterEnvDlgViewModel(new CodeMeterEnvDlgModel(new ScaleDPI(dialog), dialog.Logger));
                    return dialog;
                },
                () => new EnterTicket(product, ActivationMode.LicenseActivation, null, null, false, false, "ENG"),
                () => new BorrowOptionsDialog(license, new CmLicense(license), 14, "ENG", product),
                () => new ChangePasswordDialog(license, "ENG", product),
                () => new OfflineActionOptionsDialog(para),
                () => new OfflineActivationWizard(para),
                () => new ActivationProgressDialog(ref para),
            };
            // The forms are not disposed, as the program leaves them: Mono's grid raises row events while disposing.
            foreach (var create in forms)
            {
                var form = create();
                // Dock and size come only from the form's .resx; an empty one would leave them at the defaults.
                Assert.Equal(DockStyle.Fill, form.Controls[0].Dock);
                var shown = ModalCloser.Run(() => form.ShowDialog());
                // Form.Text is read after the form has closed, which is still the caption it was
                // shown with.
                Assert.Contains(form.Text, shown);
            }
        }
    }
}
