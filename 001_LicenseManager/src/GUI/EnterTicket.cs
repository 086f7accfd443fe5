/*
 * Runs a modal WinForms dialog that reads a license ticket id, validates it, lists the containers
 * the ticket can bind to and then starts an activation, update, auto-update, return or
 * continuation. The constructor may validate a ticket taken from License right away, and
 * EnterTicket_Load either runs the offline wizard and closes (FileBasedDirect) or pre-fills
 * edTicket from TicketId or the clipboard. Typing re-checks only the format and calls UpdateGui,
 * while Return or OK calls ValidateLicenseKey, which stores TicketStatus, may run a local update
 * or continuation itself, and fills the container combobox. TicketStatus, _ticketMode and
 * BlockGuiUpdate are shared by all these steps, and BlockGuiUpdate keeps the radio and combobox
 * handlers from re-running UpdateGui while code changes those controls. okBtn_Click sets CanClose
 * and ButtonOkClicked, and EnterTicket_FormClosing reads them to decide whether the close is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CodeMeter;
using SharedResources.JsonDefinitions;

namespace LicenseManager.GUI
{
    public partial class EnterTicket : Form
    {
        /// <summary>
        ///     Normally not used, only added for the WibuWorkaround in TicketDown.
        /// </summary>
        private string _lastActivatedTicketId;

        /// <summary>
        /// Set by ValidateTicketFormat and true only when the text has five dash-separated groups
        /// of exactly five characters. Only lengths are checked, not the characters.
        /// ValidateLicenseKey refuses to run while it is false, and UpdateGui enables the
        /// validation button only when it is true.
        /// </summary>
        public bool TicketFormatValidated;
        /// <summary>
        /// The action this dialog performs. ValidateLicenseKey switches it to LicenseUpdate when
        /// the ticket is already bound and a local container can take an update. It is restored
        /// from _ticketModeTmp only when the result is TicketUpdateResultHandledTicketStatusOk.
        /// </summary>
        private ActivationMode _ticketMode;
        /// <summary>
        /// When false, cloud containers are skipped in the local update search, serials whose first
        /// three characters equal "140" are left out of the continue list, and a binding with
        /// cmactid "3000" stops the container fill with a missing-rights message.
        /// </summary>
        private readonly bool _userWithSpecialRights;
        /// <summary>
        /// The mode passed to the constructor, kept unchanged so a temporary switch of _ticketMode
        /// can be undone.
        /// </summary>
        private readonly ActivationMode _ticketModeTmp;
        /// <summary>
        /// Product, Language and Logger are set once in the constructor and passed to every dialog,
        /// message box and wizard this form opens.
        /// </summary>
        private ProductName Product;
        private string Language;
        private Logger Logger;

        /// <summary>
        ///     Standard activation with ticket, without license key.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="mode"></param>
        /// <param name="license"></param>
        /// <param name="ticketStatus"></param>
        /// <param name="fileBasedDirect"></param>
        /// <param name="language"></param>
        public EnterTicket(ProductName product, ActivationMode mode, License license, TicketStatusHolder ticketStatus, bool fileBasedDirect, bool userWithSpecialRights, string language)
        {
            // Must come first, because everything below reads or writes the designer controls.
            InitializeComponent();
            // OK closes the dialog only after okBtn_Click has run, so FormClosing sees its result.
            okBtn.Click += (sender, e) => DialogResult = DialogResult.OK;
            // Replaces the designer texts with the shared resource strings. The OK text is later
            // overwritten by UpdateGui and SetOkBtnControls.
            SetControlTextsFromSharedResourcesForTranslation();
            License = license;
            Product = product;
            Language = language;
            // The logger is keyed by the product's InternName and used for every message box in
            // this form.
            Logger = new Logger(product.InternName);

            // _ticketMode may change later, while _ticketModeTmp keeps the starting value.
            _ticketMode = mode;
            _ticketModeTmp = mode;
            _userWithSpecialRights = userWithSpecialRights;
            FileBasedDirect = fileBasedDirect;
            // Starts empty so the IsNullOrEmpty checks below and in EnterTicket_Load treat the
            // dialog as a fresh entry unless the license supplies a ticket.
            TicketId = "";

            TicketStatus = ticketStatus;
            TicketIdIsFromLicense = false;
            // A license that already carries a ticket id hides the key entry (see
            // EnableLicenseKeyControls). Only the first ';'-separated id is used, e.g. "A;B" gives
            // "A". A license that is not from localhost sets RemoteActivationRequired, which
            // UpdateGui and SetOkBtnControls treat as file-based mode.
            if (license != null && !string.IsNullOrEmpty(license.TicketId))
            {
                TicketIdIsFromLicense = true;
                RemoteActivationRequired = (!license.IsFromLocalhost);
                TicketId = license.TicketId.Split(';').First();
            }

            if (FileBasedDirect)
            {
                // The form stays hidden. EnterTicket_Load then runs StartFileBasedActivation and
                // closes the form without the user seeing it.
                Visible = false;
            }

            SetHeading();

            // The mode controls start disabled, and UpdateGui enables them once a ticket has been
            // validated.
            labelActivation.Enabled = false;
            radioBtnActivationModeDirect.Enabled = false;
            radioBtnActivationModeFileBased.Enabled = false;
            // Validation during construction: the passed ticketStatus is stored by
            // ValidateTicketFormat, and ValidateLicenseKey(false) does not reset it, so a
            // caller-supplied status skips the server lookup.
            if (!string.IsNullOrEmpty(TicketId))
            {
                ValidateTicketFormat(TicketId, ticketStatus);
                ValidateLicenseKey(false);
            }

            // Both calls hide the container and mode controls until a validation result exists.
            // The false argument leaves the direct radio button checked while the controls are
            // hidden.
            EnableContainer(false);
            EnableActivationModeControls(false /*because fileBased inverts our radiobutton state*/, true);
        }

        /// <summary>
        /// Read by callers after the dialog closes. It holds the result of the last progress dialog
        /// or wizard this form started.
        /// </summary>
        public bool ActionSucceeded { get; private set; }

        /// <summary>
        /// Null means no validated ticket. Every failing path resets it to null, and UpdateGui then
        /// shows the unvalidated layout.
        /// </summary>
        public TicketStatusHolder TicketStatus { get; set; }

        private string TicketId { get; set; }

        /// <summary>
        /// Read by EnterTicket_FormClosing. Each okBtn click ends by setting DialogResult.OK, so it
        /// tries to close the form, and setting this to false keeps the dialog open. That only
        /// happens when ButtonOkClicked is set or the Cancel button is disabled.
        /// </summary>
        private bool CanClose { get; set; }
        /// <summary>
        /// Set by the validation path of okBtn_Click and cleared again by EnterTicket_FormClosing.
        /// While it is false and Cancel is enabled, closing is never blocked.
        /// </summary>
        private bool ButtonOkClicked { get; set; }

        /// <summary>
        /// True when the ticket came from License. EnableLicenseKeyControls then hides the key
        /// field.
        /// </summary>
        private bool TicketIdIsFromLicense { get; set; }

        /// <summary>
        /// True for a license that did not come from localhost. It forces file-based handling and
        /// keeps container selection visible in return mode.
        /// </summary>
        private bool RemoteActivationRequired { get; set; }

        /// <summary>
        /// Offline-only mode fixed at construction. It hides the form and disables the mode radio
        /// buttons.
        /// </summary>
        private bool FileBasedDirect { get; set; }

        /// <summary>
        /// While true, comboBoxContainer_SelectedValueChanged and
        /// radioBtnActivationModeDirect_CheckedChanged return at once, so programmatic changes to
        /// those controls do not trigger UpdateGui.
        /// </summary>
        private bool BlockGuiUpdate { get; set; }

        private License License { get; set; }

        private void SetLastActivatedTicketId(string ticketId)
        {
            // Called only after a direct LicenseActivation in okBtn_Click, whether or not the
            // activation succeeded.
            _lastActivatedTicketId = ticketId;
        }

        public string GetLastActivatedTicketId()
        {
            return _lastActivatedTicketId;
        }

        private bool IsAlreadyActivated()
        {
            // The synthetic "create container" entry (Value -1) and an empty selection both count
            // as not activated.
            CodeMeterContainerComboboxItem selectedItem = comboBoxContainer.SelectedItem as CodeMeterContainerComboboxItem;
            if (selectedItem != null)
            {
                if ((int)selectedItem.Value == -1)
                {
                    return false;
                }

                return selectedItem.HasActivationWithCurrentBinding;
            }

            return false;
        }

        /// <summary>
        /// The combobox is hidden and the label shown when there are zero or one candidates. In
        /// that case the serial sits in the label's Tag: null (no container) or "" (only the create
        /// entry) both give "". Callers fall back to TicketStatus.Serial when the result is empty.
        /// </summary>
        private string Serial
        {
            get
            {
                if (labelContainerValue.Visible)
                {
                    if (labelContainerValue.Tag != null)
                    {
                        return labelContainerValue.Tag.ToString();
                    }
                    return "";
                }
                CodeMeterContainerComboboxItem selectedItem = comboBoxContainer.SelectedItem as CodeMeterContainerComboboxItem;
                if (selectedItem != null)
                {
                    // The create-container entry has no real serial.
                    if ((int)selectedItem.Value == -1)
                    {
                        return "";
                    }

                    return selectedItem.SerialNumber;
                }

                return "";
            }
        }

        /// <summary>
        /// Null when nothing is selected, for items built by
        /// _FillContainerComboBoxForContinueActivation (which sets no type), or when
        /// FindContainerType found no matching binding.
        /// </summary>
        private JsonCmContainerType SelectedContainerType
        {
            get
            {
                CodeMeterContainerComboboxItem selectedItem = comboBoxContainer.SelectedItem as CodeMeterContainerComboboxItem;
                if (selectedItem != null)
                {
                    return selectedItem.ContainerType;
                }

                return null;
            }
        }

        /// <summary>
        /// True only for an entry whose type maps to CmActLicense. Such entries, including the
        /// create entry, skip the serial-presence check in SetOkBtnControls and the connected-box
        /// check in okBtn_Click.
        /// </summary>
        private bool IsCmActLicense
        {
            get
            {
                if (SelectedContainerType == null)
                {
                    return false;
                }

                return SelectedContainerType.getCmContainerType() == JsonCmContainerType.CmContainerType.CmActLicense;
            }
        }

        /// <summary>
        /// ActivateTicket, UpdateTicket, RehostTicket and AutoUpdateTicket differ only in the
        /// TicketMode they write into the parameter object. Each shows ActivationProgressDialog
        /// modally and returns its ActionResult, and the caller keeps using the same object
        /// afterwards, as okBtn_Click does when it reads Ticket.
        /// </summary>
        public static bool ActivateTicket(ref WibuWrapperParaObject wibuWrapperParaObject)
        {
            wibuWrapperParaObject.TicketMode = ActivationMode.LicenseActivation;

            ActivationProgressDialog activationProgressDialog = new ActivationProgressDialog(ref wibuWrapperParaObject);
            activationProgressDialog.ShowDialog();
            return activationProgressDialog.ActionResult;
        }

        public static bool UpdateTicket(ref WibuWrapperParaObject wibuWrapperParaObject)
        {
            wibuWrapperParaObject.TicketMode = ActivationMode.LicenseUpdate;

            ActivationProgressDialog activationProgressDialog = new ActivationProgressDialog(ref wibuWrapperParaObject);
            activationProgressDialog.ShowDialog();
            return activationProgressDialog.ActionResult;
        }

        public static bool RehostTicket(ref WibuWrapperParaObject wibuWrapperParaObject)
        {
            wibuWrapperParaObject.TicketMode = ActivationMode.LicenseReturn;

            ActivationProgressDialog activationProgressDialog = new ActivationProgressDialog(ref wibuWrapperParaObject);
            activationProgressDialog.ShowDialog();
            return activationProgressDialog.ActionResult;
        }
        public static bool AutoUpdateTicket(ref WibuWrapperParaObject wibuWrapperParaObject)
        {
            wibuWrapperParaObject.TicketMode = ActivationMode.LicenseAutoUpdate;

            ActivationProgressDialog activationProgressDialog = new ActivationProgressDialog(ref wibuWrapperParaObject);
            activationProgressDialog.ShowDialog();
            return activationProgressDialog.ActionResult;
        }

        /// <summary>
        /// Same pattern as above with LicenseContinue.
        /// </summary>
        public static bool ContinueActivation(ref WibuWrapperParaObject wibuWrapperParaObject)
        {
            wibuWrapperParaObject.TicketMode = ActivationMode.LicenseContinue;
            ActivationProgressDialog activationProgressDialog = new ActivationProgressDialog(ref wibuWrapperParaObject);
            activationProgressDialog.ShowDialog();
            return activationProgressDialog.ActionResult;
        }

        /// <summary>
        /// Passes straight through to WibuFunctionsWrapper.GetLifFile, which fills jsonUpdate
        /// through ref.
        /// </summary>
        public static bool GetLifFile(WibuWrapperParaObject wibuWrapperParaObject, ref JsonUpdate jsonUpdate)
        {
            return WibuFunctionsWrapper.GetLifFile(wibuWrapperParaObject, ref jsonUpdate);
        }

        /// <summary>
        /// Opens OfflineActivationWizard, not ActivationProgressDialog, and returns true only when
        /// the wizard ends with DialogResult.OK. All offline and continuation paths in this form go
        /// through here.
        /// </summary>
        public static bool StartActivationProgressDialog(ref WibuWrapperParaObject wibuWrapperParaObject)
        {
            OfflineActivationWizard offlineActivationWizard = new OfflineActivationWizard(wibuWrapperParaObject);
            if (offlineActivationWizard.ShowDialog() == DialogResult.OK)
            {
                return true;
            }
            return false;
        }

        private void SetControlTextsFromSharedResourcesForTranslation()
        {
            // Only static labels are set here. Button texts set here can be replaced per mode
            // later.
            labelLicenseKey.Text = SharedResources.Properties.Resources.EnterTicket_Label_LicenseKey;
            labelActivation.Text = SharedResources.Properties.Resources.EnterTicket_Label_Activation;
            radioBtnActivationModeDirect.Text = SharedResources.Properties.Resources.EnterTicket_RadioButton_ActivationModeDirect;
            radioBtnActivationModeFileBased.Text = SharedResources.Properties.Resources.EnterTicket_RadioButton_ActivationModeFileBased;
            labelActivationValue.Text = SharedResources.Properties.Resources.EnterTicket_Label_ActivationValue;
            labelContainer.Text = SharedResources.Properties.Resources.EnterTicket_Label_Container;
            okBtn.Text = SharedResources.Properties.Resources.CommonControls_Button_OK;
            btnCancel.Text = SharedResources.Properties.Resources.CommonControls_Button_Cancel;
        }

        /// <summary>
        ///     For offline activations.
        /// </summary>
        /// <returns></returns>
        private bool StartFileBasedActivation(bool fileBasedDirect)
        {
            // Needs a non-null TicketStatus. A ticket with no product names shows a message and
            // gives false without opening the wizard.
            List<ProductName> allProducts = TicketStatus.TicketInformationHelper.GetAllProductNames();
            if (allProducts.Count == 0)
            {
                string msgTxt = SharedResources.Properties.Resources.TicketDialog_InvalidLicenseName;
                Logger logger = new Logger(Product.InternName);
                Misc.ShowMessageBoxWithOwner(Owner, msgTxt, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Asterisk, logger);
                return false;
            }
            // The first product name of the ticket seeds the helper, while ProductName is then set
            // to this form's Product. A null serial helper lets the wizard choose the container
            // offline.
            WibuWrapperParaObject wibuWrapperParaObject = new WibuWrapperParaObject(
                                                    allProducts[0],
                                                    TicketStatus.TicketInformationHelper,
                                                    null,       // null to select serial offline
                                                    Language)
            {
                TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, String>>(),
                OfflineActivation = true,
                ActivationFileName = string.Empty,
                Parent = null,
                ProductName = Product,
                TicketMode = _ticketMode,
                Ticket = TicketId
            };

            // In FileBasedDirect mode the serial comes only from the status supplied by the
            // caller.
            if (fileBasedDirect)
            {
                // Fixed setting from start.
                wibuWrapperParaObject.Serial = TicketStatus.Serial;
            }
            else
            {
                // For an activation the serial stays unset so the wizard can choose it. Other
                // modes use the container picked on the form, falling back to TicketStatus.Serial
                // when Serial is empty.
                if (wibuWrapperParaObject.TicketMode != ActivationMode.LicenseActivation)
                {
                    wibuWrapperParaObject.Serial = string.IsNullOrEmpty(Serial) ? TicketStatus.Serial : Serial;
                }
            }
            return StartActivationProgressDialog(ref wibuWrapperParaObject);
        }

        private void ValidateTicketFormat(string ticketId, TicketStatusHolder ticketStatus)
        {
            // The flag starts false, so any rejection below leaves it false.
            TicketFormatValidated = false;
            // The length test runs on the untrimmed text, and the split runs on the trimmed text.
            // Example: "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY" gives five parts of five characters each
            // and sets the flag true. "ABCDE-FGHIJ" gives two parts and leaves it false.
            if (ticketId.Length > 5)
            {
                string[] parts = ticketId.Trim().Split('-');
                if (parts.Length == 5)
                {
                    foreach (string part in parts)
                    {
                        // The flag reflects the group just checked, and the break keeps the first
                        // failing group's false.
                        TicketFormatValidated = part.Length == 5;
                        if (!TicketFormatValidated)
                        {
                            break;
                        }
                        // A non-null ticketStatus is stored into TicketStatus inside the loop.
                        // With null, as from edTicket_TextChanged, TicketStatus is left to the
                        // caller.
                        if (ticketStatus != null && TicketFormatValidated)
                        {
                            TicketStatus = ticketStatus;
                        }
                    }
                }
            }
        }

        private void ValidateLicenseKey(bool resetExistingTicketStatus)
        {
            // Discards all outcome flags. The constructor and the Return key use this form because
            // they do not need to close the dialog.
            bool jobDone = false;
            bool jobDoneWithSuccess = false;
            bool cancelJob = false;

            ValidateLicenseKey(resetExistingTicketStatus, ref jobDone, ref jobDoneWithSuccess, ref cancelJob);
        }

        // don't access combobox, etc.
        private bool ValidateLicenseKey(bool resetExistingTicketStatus, ref bool jobDone,
            ref bool jobDoneWithSuccess, ref bool cancelJob)
        {
            // Returns true only for TicketUpdateResultHandledTicketStatusOk, after the combobox
            // was filled. jobDone becomes true when a progress dialog or wizard has already run
            // here, jobDoneWithSuccess holds its result, and cancelJob becomes true when the user
            // answered No to a question. BlockGuiUpdate is raised so filling controls does not
            // re-enter UpdateGui.
            BlockGuiUpdate = true;
            jobDone = false;
            cancelJob = false;
            // A bad format clears the status, warns, and refreshes into the unvalidated layout.
            if (!TicketFormatValidated)
            {
                TicketStatus = null;
                string msg = SharedResources.Properties.Resources.SAW_EnterTicket_InvalidLicensekey;
                Misc.ShowMessageBoxWithOwner(Owner, msg, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Asterisk, Logger);
                UpdateGui();
                BlockGuiUpdate = false;
                return false;
            }

            // With reset, the existing status is dropped so the lookup below queries again.
            if (resetExistingTicketStatus)
            {
                TicketStatus = null;
            }


            // Workflow:
            //  1. Check for Update or Autoupdate with control.dll
            //      if yes send
            //      if no check for local license/update with CM
            //          if found check control.dll for Update or Autoupdate offline, offer to send, else TicketCount 0
            //          if not found, show message and wait, check again
            //      | else maybe prompt for product name in overview
            //  2. Query Control.dll with Info for Activation
            //      | if empty Ticket message
            //  3. check license on server, call with 3 serials Action type boolean
            //
            string ticketId = TicketId;

            // is not null if called from license REST client
            if (TicketStatus == null)
            {
                // The license number is passed along when a License with LiNo exists, and is ""
                // otherwise.
                string license = "";
                if (License != null && !string.IsNullOrEmpty(License.LiNo))
                {
                    license = License.LiNo;
                }

                string serial = "";
                // An update needs a container serial: the license's Box if present, otherwise the
                // user types it into EnterSerial. Cancelling that dialog ends validation with
                // false.
                if (_ticketMode == ActivationMode.LicenseUpdate)
                {
                    if (License != null && !string.IsNullOrEmpty(License.Box))
                    {
                        serial = License.Box;
                    }
                    else
                    {
                        // Abort for get serial
                        EnterSerial serialDialog = new EnterSerial(Language, Product);
                        if (serialDialog.ShowDialog() != DialogResult.OK)
                        {
                            return false;
                        }
                        serial = serialDialog.edSerial.Text;
                    }
                }

                SortedTicketInformationHelper ticketInformationHelper;
                ReturnCodeEnum ticketUpdateAvailableReturnCode;

                // Queries the ticket state for this product, serial, ticket and license number.
                // ticketInformationHelper receives the ticket details used by all later steps.
                ticketUpdateAvailableReturnCode = LicenseSelector.InternalTicketUpdateAvailable(Product.InternName, serial, ticketId, license, out ticketInformationHelper);
                // The ticket is already bound. The code looks for a local container of the current
                // binding type that can take it as an update before it offers a remote update.
                if (ticketUpdateAvailableReturnCode == ReturnCodeEnum.TicketIsNotFreeToActivate)
                {
                    // search in all available containers for the current product / ticket and return serial number
                    String errorMessage;

                    // No identifiable binding: the status is cleared and the error text from
                    // FindCurrentBinding is shown.
                    JsonCmContainerType containerType = ticketInformationHelper.FindCurrentBinding(out errorMessage);
                    if (containerType == null)
                    {
                        TicketStatus = null;

                        Misc.ShowMessageBoxWithOwner(Owner, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
                        return false;
                    }

                    CodeMeterWrapper currentBindingCm = new CodeMeterWrapper(containerType);
                    // Each container of that binding type is checked. Special and borrow-client
                    // act ids are skipped, cloud containers are skipped unless the user has
                    // special rights, and the ticket is queried again with that container's
                    // serial.
                    foreach (string serialNumber in currentBindingCm.GetCmContainerList())
                    {
                        CmSerialHelper serialHelper = new CmSerialHelper(serialNumber);
                        CodeMeterWrapper codeMeterWrapper = new CodeMeterWrapper(serialHelper.SerialFullStr);
                        JsonCmContainerType currentContainerType = codeMeterWrapper.GetContainerType();
                        if (!Definitions.IsSpecialActId(currentContainerType.cmactid) && !Definitions.IsBorrowClientActId(currentContainerType.cmactid))
                        {
                            if (_userWithSpecialRights || !serialHelper.CloudContainer)
                            {
                                // only a local container is allowed
                                ticketUpdateAvailableReturnCode = LicenseSelector.InternalTicketUpdateAvailable(Product.InternName, serialHelper.SerialFullStr, ticketId, license, out ticketInformationHelper);
                                // The first container for which the ticket is activateable is
                                // offered for a local update. Answering No sets cancelJob and
                                // stops.
                                if (ticketUpdateAvailableReturnCode == ReturnCodeEnum.TicketIsActivateable)
                                {
                                    string question = string.Format(SharedResources.Properties.Resources.EnterTicketDialog_ExplainUpdate, Product.ExternName);
                                    DialogResult res = MessageBox.Show(Owner, question, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    if (res != DialogResult.Yes)
                                    {
                                        cancelJob = true;
                                        return false;
                                    }

                                    serial = serialHelper.SerialFullStr;

                                    // The mode switch outlasts this call and is undone only by the
                                    // StatusOk branch further down.
                                    _ticketMode = ActivationMode.LicenseUpdate;
                                    WibuWrapperParaObject wibuWrapperParaObjectLocalUpdate = new WibuWrapperParaObject(
                                        Product, ticketInformationHelper,
                                        serialHelper,       // we don't select serial offline
                                        Language)
                                    {
                                        TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, String>>(),
                                        OfflineActivation = false,
                                        ActivationFileName = string.Empty,
                                        Parent = null,
                                        ProductName = Product,
                                        TicketMode = ActivationMode.LicenseUpdate,
                                        Ticket = TicketId,
                                        Serial = serial
                                    };

                                    // jobDone is set whether or not the update succeeded, so
                                    // okBtn_Click does not start a second action. The return value
                                    // equals the update's success.
                                    if (UpdateTicket(ref wibuWrapperParaObjectLocalUpdate))
                                    {
                                        jobDoneWithSuccess = true;
                                        ActionSucceeded = true;
                                    }
                                    jobDone = true;
                                    return ActionSucceeded;
                                }
                            }
                        }
                    }

                    // if not locally available => search remote update
                    if (ticketInformationHelper.TicketLineUpdateOrAutoUpdateAvailable("", _userWithSpecialRights))
                    {
                        string question = string.Format(SharedResources.Properties.Resources.EnterTicketDialog_ExplainOfflineUpdateNoServer);
                        if (License != null && !string.IsNullOrEmpty(License.Server))
                        {
                            question = string.Format(SharedResources.Properties.Resources.EnterTicketDialog_ExplainOfflineUpdate, License.Server);
                        }
                        DialogResult res = MessageBox.Show(Owner, question, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (res != DialogResult.Yes)
                        {
                            cancelJob = true;
                            return false;
                        }

                        WibuWrapperParaObject wibuWrapperParaObject = new WibuWrapperParaObject(
                            Product, ticketInformationHelper,
                            null,       // we don't select serial offline
                            Language)
                        {
                            TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, String>>(),
                            ActivationFileName = string.Empty,
                            Parent = null,
                            ProductName = Product,
                            TicketMode = ActivationMode.LicenseUpdate,
                            Ticket = TicketId,
                            Serial = serial
                        };

                        // The wizard's result is returned with jobDone still false.
                        return StartActivationProgressDialog(ref wibuWrapperParaObject);

                    }
                }

                // A status error ends validation without a message from this method.
                if (ticketUpdateAvailableReturnCode == ReturnCodeEnum.TicketStatusError)
                {
                    BlockGuiUpdate = false;
                    return false;
                }

                // A validation error from the server is shown as an error box.
                if (ticketUpdateAvailableReturnCode == ReturnCodeEnum.TicketValidationError)
                {
                    BlockGuiUpdate = false;
                    string msg = SharedResources.Properties.Resources.SAW_ServerError_TicketValidation;
                    Misc.ShowMessageBoxWithOwner(Owner, msg, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
                    return false;
                }

                // Every other return code, including TicketIsNotFreeToActivate when neither update
                // route applied, builds a fresh status from the lookup and keeps the return code
                // for later checks.
                TicketStatus = new TicketStatusHolder(false, serial, Product.InternName, ticketId, license, ticketInformationHelper);
                TicketStatus.TicketUpdateAvailableReturnCode = ticketUpdateAvailableReturnCode;

                // An empty serial from the lookup falls back to the license's Box.
                if (string.IsNullOrEmpty(TicketStatus.Serial) && License != null) {
                    TicketStatus.Serial = License.Box;
                }
            }


            // Your remote activation/update is completed, ignore any more locks/USBs/LANs.
            if (TicketStatus.JsonResultHandled)
            {

                // Gui hack, allow remote update
                if (TicketStatus.TicketUpdateAvailableReturnCode == ReturnCodeEnum.TicketIsNotFreeToActivate)
                {
                    // Dropping the status makes the next validation query again instead of
                    // stopping at this handled result.
                    TicketStatus = null;
                }
                BlockGuiUpdate = false;
                return false;
            }

            // HandleTicketUpdateResults decides the next step from the status, license, product
            // and mode. It may show its own dialogs owned by Owner.
            SortedTicketInformationHelper.TicketUpdateResultEnum result = SortedTicketInformationHelperUtilities.HandleTicketUpdateResults(Owner, TicketStatus, License, Product, _ticketMode, _userWithSpecialRights, Language);

            // Close Ticket box, Activation complete, verify if there is something to do.
            if (result == SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketWithoutFurtherAction)
            {
                return false;
            }

            // Any result other than the three below clears the status and shows the unvalidated
            // layout.
            if (result != SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketStatusOk
                && result != SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketNeedsRemoteContinuationForLocalMachine
                && result != SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketNeedsRemoteContinuation)
            {
                TicketStatus = null;
                UpdateGui();
                BlockGuiUpdate = false;
            }

            // Continuation on this machine: the offline wizard runs in LicenseContinue mode with
            // the local serial that FindLocalSerialToContinue picks and the ticket's first
            // product. jobDone tells okBtn_Click the work is finished.
            if (result == SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketNeedsRemoteContinuationForLocalMachine)
            {
                List<ProductName> productList = TicketStatus.TicketInformationHelper.GetAllProductNames();

                WibuWrapperParaObject wibuWrapperParaObject = new WibuWrapperParaObject(
                        productList[0],
                        TicketStatus.TicketInformationHelper,
                        new CmSerialHelper(SortedTicketInformationHelperUtilities.FindLocalSerialToContinue(TicketStatus)),  // is CM or was Ticket online
                        Language)
                {
                    TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, String>>(),
                    OfflineActivation = true,
                    ActivationFileName = string.Empty,
                    Parent = null,
                    ProductName = productList[0],
                    TicketMode = ActivationMode.LicenseContinue,
                    Ticket = TicketStatus.TicketId
                };

                jobDoneWithSuccess = StartActivationProgressDialog(ref wibuWrapperParaObject);
                jobDone = true;
                return false;
            }

            // Remote continuation needs at least one serial to continue. The first serial from
            // GetAllSerialsToContinue becomes the target Serial, while the helper is built from
            // the local serial.
            if (result == SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketNeedsRemoteContinuation)
            {
                List<ProductName> productList = TicketStatus.TicketInformationHelper.GetAllProductNames();
                List<string> serials = TicketStatus.TicketInformationHelper.GetAllSerialsToContinue();
                if (serials.Count < 1)
                {
                    Misc.ShowMessageBoxWithOwner(Owner, SharedResources.Properties.Resources.SAW_InvalidLicensekeyWithSupport, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
                    return false;
                }

                WibuWrapperParaObject wibuWrapperParaObjectContinue = new WibuWrapperParaObject(
                        productList[0],
                        TicketStatus.TicketInformationHelper,
                        new CmSerialHelper(SortedTicketInformationHelperUtilities.FindLocalSerialToContinue(TicketStatus)),  // is CM or was Ticket online
                        Language)
                {
                    TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, String>>(),
                    OfflineActivation = true,
                    ActivationFileName = string.Empty,
                    Parent = null,
                    ProductName = productList[0],
                    TicketMode = ActivationMode.LicenseContinue,
                    Ticket = TicketStatus.TicketId,
                    Serial = serials[0]
                };

                jobDoneWithSuccess = StartActivationProgressDialog(ref wibuWrapperParaObjectContinue);
                jobDone = true;
                return false;
            }

            // Update/Activation, load available license in combobox
            if (result == SortedTicketInformationHelper.TicketUpdateResultEnum.TicketUpdateResultHandledTicketStatusOk)
            {
                // Restores the starting mode, undoing a switch to LicenseUpdate. It checks the
                // direct radio button while BlockGuiUpdate keeps CheckedChanged from refreshing,
                // and fills the container list, which calls UpdateGui itself.
                BlockGuiUpdate = true;
                _ticketMode = _ticketModeTmp;
                radioBtnActivationModeDirect.Checked = true;
                FillContainerComboBox();
                BlockGuiUpdate = false;
                return true;
            }
            // Reached only after the check above cleared TicketStatus, so FillContainerComboBox
            // returns false without touching the list or the layout.
            FillContainerComboBox();
            BlockGuiUpdate = false;
            return false;
        }

        private void comboBoxContainer_SelectedValueChanged(object sender, EventArgs e)
        {
            // Selection changes made by code during validation or filling are ignored here. A
            // user's change re-runs UpdateGui so the OK button matches the chosen container.
            if (BlockGuiUpdate)
            {
                return;
            }
            UpdateGui();
        }

        private void edTicket_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Return validates like the first OK click with a fresh lookup, but it never
                // closes the dialog.
                TicketId = edTicket.Text.Trim();
                ValidateLicenseKey(true);
            }
        }

        private void radioBtnActivationModeDirect_CheckedChanged(object sender, EventArgs e)
        {
            // Same guard as the combobox handler. Switching between direct and file-based changes
            // which container controls and OK rules apply.
            if (BlockGuiUpdate)
            {
                return;
            }
            UpdateGui();
        }

        private void btnRefreshContainers_Click(object sender, EventArgs e)
        {
            // Scans the containers again, for example after a dongle was plugged in. UpdateGui
            // runs only if the fill succeeded.
            FillContainerComboBox();
        }

        #region GUI Helper

        private void SetHeading()
        {
            // The title is the product's ExternName followed by a mode text. LicenseAutoUpdate and
            // any other mode get the generic wizard title without the product name.
            if (_ticketMode == ActivationMode.LicenseUpdate)
            {
                Text = string.Format("{0} {1}", Product.ExternName, SharedResources.Properties.Resources.EnterTicket_LicenseUpdate);
            }
            else if (_ticketMode == ActivationMode.LicenseActivation)
            {
                Text = string.Format("{0} {1}", Product.ExternName, SharedResources.Properties.Resources.EnterTicket_LicenseActivation);
            }
            else if (_ticketMode == ActivationMode.LicenseReturn)
            {
                Text = string.Format("{0} {1}", Product.ExternName, SharedResources.Properties.Resources.EnterTicket_LicenseReturn);
            }
            else if (_ticketMode == ActivationMode.LicenseContinue)
            {
                Text = string.Format("{0} {1}", Product.ExternName, SharedResources.Properties.Resources.EnterTicket_LicenseContinue);
            }
            else
            {
                Text = string.Format("{0}", SharedResources.Properties.Resources.EnterTicket_ActivationWizard);
            }
        }

        private void EnableAllControls()
        {
            // Baseline for UpdateGui: everything is shown and enabled, and later calls hide or
            // disable per state.
            radioBtnActivationModeDirect.Visible = true;
            radioBtnActivationModeFileBased.Visible = true;
            labelActivationValue.Visible = true;
            labelActivation.Visible = true;
            radioBtnActivationModeDirect.Enabled = true;
            radioBtnActivationModeFileBased.Enabled = true;
            labelActivationValue.Enabled = true;
            labelActivation.Enabled = true;
            EnableContainer(true);

            labelLicenseKey.Visible = true;
            edTicket.Visible = true;
        }

        private void EnableLicenseKeyControls()
        {
            // A ticket taken from License cannot be retyped, so the key label and field are
            // hidden.
            labelLicenseKey.Visible = !TicketIdIsFromLicense;
            edTicket.Visible = !TicketIdIsFromLicense;
        }

        private void EnableContainer(bool enabled)
        {
            if (enabled)
            {
                labelContainer.Enabled = true;
                labelContainerValue.Enabled = true;
                comboBoxContainer.Enabled = true;
                btnRefreshContainers.Enabled = true;
                labelContainer.Visible = true;
                // More than one candidate shows the combobox. With zero or one, the label is shown
                // instead, and its Tag holds the serial that Serial returns.
                if (comboBoxContainer.Items.Count > 1)
                {
                    comboBoxContainer.Visible = true;
                    labelContainerValue.Visible = false;
                }
                else
                {
                    labelContainerValue.Visible = true;
                    comboBoxContainer.Visible = false;
                }

                // In LicenseContinue mode the refresh button is not made visible here.
                if (_ticketMode != ActivationMode.LicenseContinue)
                {
                    btnRefreshContainers.Visible = true;
                }

            }
            else
            {
                DisableContainer();
            }

            // Special case, rehost on different ticket thread, there is no container selection needed.
            if (_ticketMode == ActivationMode.LicenseReturn && !RemoteActivationRequired)
            {
                comboBoxContainer.Visible = false;
                btnRefreshContainers.Visible = false;
                labelContainer.Visible = false;
                labelContainerValue.Visible = false;
            }
        }

        private void DisableContainer()
        {
            // Hides and disables the container controls whatever the list holds.
            labelContainer.Enabled = false;
            labelContainerValue.Enabled = false;
            comboBoxContainer.Enabled = false;
            btnRefreshContainers.Enabled = false;
            labelContainer.Visible = false;
            labelContainerValue.Visible = false;
            comboBoxContainer.Visible = false;
            btnRefreshContainers.Visible = false;
        }

        private void EnableForm(bool enabled, bool hideControls = false)
        {
            // Hiding also disables OK through the check below, while the checked state of the
            // radio buttons stays as EnableActivationModeControls sets it.
            if (hideControls)
            {
                EnableActivationModeControls(false, true);
                DisableContainer();
            }
            else
            {
                okBtn.Enabled = enabled;
                labelActivation.Enabled = enabled;
                radioBtnActivationModeDirect.Enabled = enabled;
                radioBtnActivationModeFileBased.Enabled = enabled;
                EnableContainer(enabled);
            }

            // OK ends disabled whenever the form is disabled or the controls are hidden.
            if ((!enabled) | hideControls)
            {
                okBtn.Enabled = false;
            }
        }

        private void SetOkBtnControls()
        {
            // Same rule as in UpdateGui: a remote license counts as file-based even when the
            // direct radio button is checked.
            bool fileBasedMode = RemoteActivationRequired || !radioBtnActivationModeDirect.Checked;

            // is used in OkBtnClick
            if (_ticketMode == ActivationMode.LicenseContinue)
            {
                okBtn.Text = SharedResources.Properties.Resources.EnterTicket_BtnNext;
                // These Tag values differ from "StartTicketValidation", so the next OK click skips
                // validation in okBtn_Click and goes straight to the action.
                okBtn.Tag = "StartLicenseContinue";
            }

            if (_ticketMode == ActivationMode.LicenseActivation)
            {
                // For activation, OK is enabled first and then disabled in direct mode when the
                // selected container is already activated, the ticket is not activatable, or a
                // non-act container has no serial. File-based activation leaves OK enabled.
                okBtn.Text = SharedResources.Properties.Resources.EnterTicket_BtnNext;
                okBtn.Enabled = true;
                if (radioBtnActivationModeDirect.Checked)
                {
                    if (IsAlreadyActivated() || !TicketStatus.TicketIsActivatable)
                    {
                        okBtn.Enabled = false;
                    }
                    if (!IsCmActLicense)
                    {
                        if (string.IsNullOrEmpty(Serial))
                        {
                            okBtn.Enabled = false;
                        }
                    }
                }
                okBtn.Tag = "StartTicketActivation";
            }

            if (_ticketMode == ActivationMode.LicenseReturn)
            {
                okBtn.Text = SharedResources.Properties.Resources.EnterTicket_BtnNext;
                // A return needs a rehostable ticket. The enabled state otherwise comes from
                // EnableForm(true) before this call.
                if (!TicketStatus.TicketIsRehostable)
                {
                    okBtn.Enabled = false;
                }
                okBtn.Tag = "StartTicketReturn";
            }

            if (_ticketMode == ActivationMode.LicenseUpdate)
            {
                okBtn.Text = SharedResources.Properties.Resources.EnterTicket_BtnNext;
                // An update needs an activatable ticket. In direct mode the selected container
                // must also already hold the activation, so an entry without one, or the create
                // entry, keeps OK disabled.
                if (!TicketStatus.TicketIsActivatable || (!fileBasedMode && !IsAlreadyActivated()))
                {
                    okBtn.Enabled = false;
                }
                okBtn.Tag = "StartTicketUpdate";
            }
        }

        private void EnableActivationModeControls(bool fileBasedMode, bool hideControls)
        {
            labelActivation.Visible = true;
            radioBtnActivationModeDirect.Visible = true;
            radioBtnActivationModeFileBased.Visible = true;
            labelActivationValue.Visible = true;

            // fileBasedMode true checks the file radio button, hides both radio buttons and shows
            // only the value label. False checks the direct radio button and shows the buttons.
            // This is the inversion that the constructor's comment refers to.
            radioBtnActivationModeDirect.Checked = !fileBasedMode;
            radioBtnActivationModeFileBased.Checked = fileBasedMode;
            labelActivationValue.Visible = fileBasedMode;
            radioBtnActivationModeDirect.Visible = !fileBasedMode;
            radioBtnActivationModeFileBased.Visible = !fileBasedMode;

            // In FileBasedDirect mode the choice is fixed, so the radio buttons and the value
            // label are disabled.
            if (FileBasedDirect)
            {
                labelActivationValue.Enabled = false;
                radioBtnActivationModeDirect.Enabled = false;
                radioBtnActivationModeFileBased.Enabled = false;
            }

            // Hiding happens after the checked state is set, so the hidden radio buttons still
            // decide fileBasedMode in UpdateGui and the branch in okBtn_Click.
            if (hideControls)
            {
                labelActivation.Visible = false;
                radioBtnActivationModeDirect.Visible = false;
                radioBtnActivationModeFileBased.Visible = false;
                labelActivationValue.Visible = false;
            }
        }

        private void edTicket_TextChanged(object sender, EventArgs e)
        {
            // Runs on every keystroke and only checks the format. A null status is passed so
            // TicketStatus is not replaced here.
            ValidateTicketFormat(edTicket.Text, null);
            if (!TicketFormatValidated)
            {
                TicketStatus = null;
            }

            // Marking the helper invalid turns firstTicketValidationDone false in UpdateGui.
            // Editing after a successful validation therefore brings back the validation button
            // instead of the action button.
            if (TicketStatus != null)
            {
                TicketStatus.TicketInformationHelper.IsValid = false;
            }

            UpdateGui();
        }

        private void UpdateGui()
        {
            // Suspending layout batches the many visibility changes below into one layout pass.
            SuspendLayout();
            
            // this value is an empty container object or a container object with all information gathered from the wizard.
            bool firstTicketValidationDone = (TicketStatus != null && TicketStatus.TicketInformationHelper.IsValid);
            bool fileBasedMode = RemoteActivationRequired || !radioBtnActivationModeDirect.Checked;

            SetHeading();
            // The controls are first shown in full and then narrowed, so each call rebuilds the
            // whole state instead of depending on the previous one.
            EnableAllControls();
            EnableLicenseKeyControls();

            if (firstTicketValidationDone)
            {
                labelActivationValue.Visible = false;
                // EnableForm(true) comes before SetOkBtnControls so the mode-specific rules can
                // still disable OK.
                EnableForm(true);
                SetOkBtnControls();
                // Hardware is selectable. Enable all controls.
                EnableContainer(true);

                // File-based work chooses its container in the wizard, so the list is hidden. Only
                // LicenseContinue shows it again, with the file-based choice fixed.
                if (fileBasedMode)
                {
                    // disable container combo box
                    EnableContainer(false);
                    // some things should be enabeld even for offline file export
                    if (_ticketMode == ActivationMode.LicenseContinue)
                    {
                        EnableContainer(true);
                        EnableActivationModeControls(true /*reason: fileBased inverts our radiobutton state*/, false);
                    }
                }

                // A local license doing a return, update or auto-update in direct mode hides the
                // mode choice while the direct radio button stays checked.
                if (License != null && License.IsFromLocalhost
                    && (_ticketMode == ActivationMode.LicenseReturn || _ticketMode == ActivationMode.LicenseUpdate || _ticketMode == ActivationMode.LicenseAutoUpdate)
                    && !fileBasedMode)
                {
                    // Ticketmode can be always fileBased. It is not selectable on GUI anymore.
                    EnableActivationModeControls(false, true);
                }
            }
            else
            {
                // Without a validated ticket, the mode and container controls are hidden and OK is
                // disabled first.
                EnableForm(false, true);

                // ActivationValid is false, but format should be validated
                if (TicketFormatValidated)
                {
                    // With a well-formed key, OK becomes a Next button tagged for validation,
                    // which okBtn_Click recognizes.
                    okBtn.Text = SharedResources.Properties.Resources.OfflineActivationWizard_Btn_Next;
                    okBtn.Enabled = true;
                    okBtn.Tag = "StartTicketValidation";
                }
                else
                {
                    okBtn.Enabled = false;
                }
            }

            ResumeLayout();
        }

        private bool ValidateContainer(string serialStr)
        {
            // check container validity through WibuBox
            CmBoxInfo[] cmBoxList = CmManager.GetCmBoxList();

            // The text must hold a '-' followed by a number. Example: "1-2605191" gives mask 1 and
            // serial 2605191. Convert throws for non-numeric text or for values outside 0..65535
            // (mask) or the uint range (serial).
            string[] serialParts = serialStr.Split('-');
            // e.g. 1-2605191
            ushort mask = Convert.ToUInt16(serialParts[0]);
            uint serial = Convert.ToUInt32(serialParts[1]);
            foreach (CmBoxInfo cmbox in cmBoxList)
            {
                // Both the mask and the number must match the same box.
                if (cmbox.BoxMask == mask && cmbox.SerialNumber == serial)
                {
                    return true;
                }
            }

            return false;
        }

        private JsonCmContainerType FindContainerType(JsonCmContainerType.CmContainerType containerType, JsonCmContainerType[] containerTypes)
        {
            // Returns the first binding whose cmactid fits the requested kind. An act license
            // accepts either of two ids, and null means the ticket offers no binding of that kind.
            foreach (JsonCmContainerType jsonCmContainerType in containerTypes)
            {
                if (containerType == JsonCmContainerType.CmContainerType.CmCloudContainer)
                {
                    if (jsonCmContainerType.cmactid == Definitions.CMActIdCloud)
                    {
                        return jsonCmContainerType;
                    }
                }

                if (containerType == JsonCmContainerType.CmContainerType.CmActLicense)
                {
                    if (jsonCmContainerType.cmactid == Definitions.CMActIdActLicense || jsonCmContainerType.cmactid == Definitions.CMActIdActLicenseVM)
                    {
                        return jsonCmContainerType;
                    }
                }

                if (containerType == JsonCmContainerType.CmContainerType.CmDongle)
                {
                    if (jsonCmContainerType.cmactid == Definitions.CMActIdCmDongle)
                    {
                        return jsonCmContainerType;
                    }
                }
            }
            return null;
        }

        private bool _FillContainerComboBoxForContinueActivation()
        {
            // Fills the list for LicenseContinue. Only containers of the ticket's current binding
            // type are candidates.
            if (TicketStatus == null)
            {
                return false;
            }
            List<CmSerialHelper> serials = TicketStatus.TicketInformationHelper.GetAllSerials();

            String errorMessage;

            // No identifiable binding: the status is cleared, the error is shown, and the old list
            // stays.
            JsonCmContainerType containerType = TicketStatus.TicketInformationHelper.FindCurrentBinding(out errorMessage);
            if (containerType == null)
            {
                TicketStatus = null;
                Misc.ShowMessageBoxWithOwner(Owner, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
                return false;
            }

            comboBoxContainer.Items.Clear();
            CodeMeterWrapper codeMeterWrapper = new CodeMeterWrapper(containerType);
            foreach (string serialNumber in codeMeterWrapper.GetCmContainerList())
            {
                // The first three characters are compared with "140", and matching serials are
                // left out for users without special rights.
                if (serialNumber.Substring(0, 3) == 140u.ToString() && !_userWithSpecialRights)
                {
                    continue;
                }
                // Marks whether the ticket already lists this serial.
                bool localSerialWithUpdateAvail = false;
                foreach (CmSerialHelper serial in serials)
                {
                    if (serial.SerialFullStr == serialNumber)
                    {
                        // .. and currently available in our system
                        localSerialWithUpdateAvail = true;
                        break;
                    }
                }

                if ((_ticketMode == ActivationMode.LicenseUpdate || _ticketMode == ActivationMode.LicenseAutoUpdate) && !localSerialWithUpdateAvail)
                {
                    continue;
                }

                // These items get no ContainerType, so SelectedContainerType is null and
                // IsCmActLicense is false for them.
                CodeMeterContainerComboboxItem codeMeterContainerComboboxItem = new CodeMeterContainerComboboxItem
                {
                    SerialNumber = serialNumber,
                    VisibleText = serialNumber,
                    HasActivationWithCurrentBinding = localSerialWithUpdateAvail,
                };

                bool addToList = true;
                if (localSerialWithUpdateAvail)
                {
                    if (_ticketMode == ActivationMode.LicenseUpdate || _ticketMode == ActivationMode.LicenseAutoUpdate)
                    {
                        addToList = false;
                        if (TicketStatus.TicketInformationHelper.TicketLineUpdateOrAutoUpdateAvailable(codeMeterContainerComboboxItem.SerialNumber, _userWithSpecialRights))
                        {
                            codeMeterContainerComboboxItem.VisibleText = serialNumber + " (" + SharedResources.Properties.Resources.TicketsDialog_ComboBoxEntryReadyToUpdate + ")";
                            addToList = true;
                        }
                    }
                    else
                    {
                        // will be ignored in LicenseManager.cs => UpdateTicketTimerAction_Update
                        codeMeterContainerComboboxItem.VisibleText = serialNumber + " (" + SharedResources.Properties.Resources.TicketsDialog_ComboBoxEntryAlreadyActivated + ")";
                    }
                }

                if (addToList)
                {
                    // Value is the index the item takes in the list, e.g. the third added item
                    // gets 2. The create entry alone uses -1.
                    codeMeterContainerComboboxItem.Value = comboBoxContainer.Items.Count;
                    comboBoxContainer.Items.Add(codeMeterContainerComboboxItem);
                }
            }
            return true;
        }

        private bool _FillContainerComboBoxForActivationMulti()
        {
            // Fills the list for activation, update, auto-update and return from every binding the
            // ticket allows.
            if (TicketStatus == null)
            {
                return false;
            }

            JsonCmContainerType[] jsonCmContainerAvailableBindings;
            string errorMessage;

            jsonCmContainerAvailableBindings = TicketStatus.TicketInformationHelper.FindAvailableBindings(out errorMessage);
            List<CmSerialHelper> serials = TicketStatus.TicketInformationHelper.GetAllSerials();

            // No available bindings: the status is cleared, the error is shown, and the list is
            // not cleared.
            if (jsonCmContainerAvailableBindings == null)
            {
                TicketStatus = null;
                Misc.ShowMessageBoxWithOwner(Owner, errorMessage, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
                return false;
            }

            // Without special rights, any binding with cmactid "3000" rejects the whole ticket.
            if (!_userWithSpecialRights)
            {
                foreach (JsonCmContainerType jsonCmContainerType in jsonCmContainerAvailableBindings)
                {
                    if (jsonCmContainerType.cmactid == "3000")
                    {
                        TicketStatus = null;
                        Misc.ShowMessageBoxWithOwner(Owner, SharedResources.Properties.Resources.EnterTicket_MissingUserRights, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
                        return false;
                    }
                }
            }

            comboBoxContainer.Items.Clear();
            CodeMeterWrapper codeMeterWrapper = new CodeMeterWrapper(jsonCmContainerAvailableBindings);

            // The create-container entry is offered only for an activation, and only if no act
            // container ends up listed.
            bool enableCreationOfActAll = true;
            if (_ticketMode != ActivationMode.LicenseActivation)
            {
                enableCreationOfActAll = false;
            }

            foreach (string serialNumber in codeMeterWrapper.GetCmContainerListWithMultiBindings())
            {
                CmSerialHelper serialHelper = new CmSerialHelper(serialNumber);

                bool localSerialWithUpdateAvail = false;
                foreach (CmSerialHelper serial in serials)
                {
                    if (serial.SerialFullStr == serialNumber)
                    {
                        // .. and currently available in our system
                        localSerialWithUpdateAvail = true;
                        break;
                    }
                }

                // Update and auto-update list only containers the ticket already knows.
                if ((_ticketMode == ActivationMode.LicenseUpdate || _ticketMode == ActivationMode.LicenseAutoUpdate) && !localSerialWithUpdateAvail)
                {
                    continue;
                }

                string containerDescription = "";
                JsonCmContainerType jsonCmContainerType = null;
                // The type and description follow the serial's kind. If more than one flag is set,
                // the later check wins.
                if (serialHelper.CloudContainer)
                {
                    jsonCmContainerType = FindContainerType(JsonCmContainerType.CmContainerType.CmCloudContainer, jsonCmContainerAvailableBindings);
                    containerDescription = SharedResources.Properties.Resources.CloudContainer;
                }
                if (serialHelper.CmDongle)
                {
                    jsonCmContainerType = FindContainerType(JsonCmContainerType.CmContainerType.CmDongle, jsonCmContainerAvailableBindings);
                    containerDescription = SharedResources.Properties.Resources.CMStick_WithBrackets;
                }
                if (serialHelper.ActContainer)
                {
                    jsonCmContainerType = FindContainerType(JsonCmContainerType.CmContainerType.CmActLicense, jsonCmContainerAvailableBindings);
                    containerDescription = SharedResources.Properties.Resources.SoftContainer;
                }

                CodeMeterContainerComboboxItem codeMeterContainerComboboxItem = new CodeMeterContainerComboboxItem
                {
                    ContainerType = jsonCmContainerType,
                    SerialNumber = serialNumber,
                    VisibleText = string.Format("{0} {1}", serialNumber, containerDescription),
                    HasActivationWithCurrentBinding = localSerialWithUpdateAvail,
                };

                bool addToList = true;
                // Known containers are shown only if an update is available (update modes) or are
                // labelled as already activated (other modes).
                if (localSerialWithUpdateAvail)
                {
                    if (_ticketMode == ActivationMode.LicenseUpdate || _ticketMode == ActivationMode.LicenseAutoUpdate)
                    {
                        addToList = false;
                        if (TicketStatus.TicketInformationHelper.TicketLineUpdateOrAutoUpdateAvailable(codeMeterContainerComboboxItem.SerialNumber, _userWithSpecialRights))
                        {
                            codeMeterContainerComboboxItem.VisibleText = serialNumber + " (" + SharedResources.Properties.Resources.TicketsDialog_ComboBoxEntryReadyToUpdate + ")";
                            addToList = true;
                        }
                    }
                    else
                    {
                        // will be ignored in LicenseManager.cs => UpdateTicketTimerAction_Update
                        codeMeterContainerComboboxItem.VisibleText = serialNumber + " (" + SharedResources.Properties.Resources.TicketsDialog_ComboBoxEntryAlreadyActivated + ")";
                    }
                }

                if (addToList)
                {
                    codeMeterContainerComboboxItem.Value = comboBoxContainer.Items.Count;
                    comboBoxContainer.Items.Add(codeMeterContainerComboboxItem);

                    // A listed act container makes the create entry unnecessary.
                    if (serialHelper.ActContainer)
                    {
                        enableCreationOfActAll = false;
                    }
                }
            }

            // Favor CM_ACT over nothing. CM_ACT is allowed to be created.
            if (enableCreationOfActAll == true)
            {
                // The create entry is added last with Value -1 and carries the act binding as its
                // type, so IsCmActLicense is true and the serial checks are skipped.
                if (TicketStatus.TicketInformationHelper.FindIfActContainerInAvailableBindings())
                {
                    // Add optional option to create a CodeMeter licensed container.
                    CodeMeterContainerComboboxItem codeMeterContainerComboboxItem = new CodeMeterContainerComboboxItem
                    {
                        ContainerType = FindContainerType(JsonCmContainerType.CmContainerType.CmActLicense, jsonCmContainerAvailableBindings),
                        SerialNumber = SharedResources.Properties.Resources.ComboBoxEntryCreateContainer,
                        VisibleText = SharedResources.Properties.Resources.ComboBoxEntryCreateContainer,
                        Value = -1
                    };
                    comboBoxContainer.Items.Add(codeMeterContainerComboboxItem);
                }
            }

            if (comboBoxContainer.Items.Count > 0)
            {
                // Choose a CM container serial from TicketInformationHelper
                int count = 0;
                bool found = false;
                foreach (CmSerialHelper serial in serials)
                {
                    count = 0;
                    foreach (object item in comboBoxContainer.Items)
                    {
                        CodeMeterContainerComboboxItem containerComboboxItem = item as CodeMeterContainerComboboxItem;
                        if (containerComboboxItem != null && containerComboboxItem.SerialNumber == serial.SerialFullStr)
                        {
                            found = true;
                            break;
                        }
                        count++;
                    }
                    if (found)
                    {
                        break;
                    }
                }
                comboBoxContainer.SelectedIndex = found ? count : 0;
            }

            // only 1 or 0 items, show label without combo box
            if (comboBoxContainer.Items.Count <= 1)
            {
                // With no candidates the label shows a no-container text. When exactly one binding
                // type is allowed, the text names that type. Tag null makes Serial return "".
                if (comboBoxContainer.Items.Count == 0)
                {
                    labelContainerValue.Text = SharedResources.Properties.Resources.EnterTicket_NoContainerFound;

                    // get BoxType and assign help information
                    if (jsonCmContainerAvailableBindings.Length == 1)
                    {
                        if (jsonCmContainerAvailableBindings[0].getCmContainerType() == JsonCmContainerType.CmContainerType.CmCloudContainer)
                        {
                            labelContainerValue.Text = SharedResources.Properties.Resources.EnterTicket_NoCloudContainerFound;
                        }

                        if (jsonCmContainerAvailableBindings[0].getCmContainerType() == JsonCmContainerType.CmContainerType.CmActLicense)
                        {
                            labelContainerValue.Text = SharedResources.Properties.Resources.EnterTicket_NoCMActContainerFound;
                        }

                        if (jsonCmContainerAvailableBindings[0].getCmContainerType() == JsonCmContainerType.CmContainerType.CmDongle)
                        {
                            labelContainerValue.Text = SharedResources.Properties.Resources.EnterTicket_NoCMStickFound;
                        }
                    }

                    labelContainerValue.Tag = null;
                }
                else
                {
                    // With one candidate the label shows its text. Tag holds its serial, or ""
                    // when it is the create entry.
                    CodeMeterContainerComboboxItem codeMeterContainerComboboxItem = (CodeMeterContainerComboboxItem)comboBoxContainer.Items[0];
                    labelContainerValue.Text = codeMeterContainerComboboxItem.VisibleText;
                    if ((int)codeMeterContainerComboboxItem.Value != -1)
                    {
                        labelContainerValue.Tag = codeMeterContainerComboboxItem.SerialNumber;
                    }
                    else
                    {
                        labelContainerValue.Tag = "";
                    }
                }

            }

            return true;
        }

        public bool FillContainerComboBox()
        {
            // The mode picks the fill routine, and UpdateGui runs only after a successful fill. On
            // failure TicketStatus has already been cleared by the routine.
            bool returnValue;
            if (_ticketMode == ActivationMode.LicenseContinue)
            {
                returnValue = _FillContainerComboBoxForContinueActivation();
            }
            else
            {
                returnValue = _FillContainerComboBoxForActivationMulti();
            }

            if (returnValue)
            {
                UpdateGui();
            }
            return returnValue;
        }


        #endregion

        #region Event Handler

        private void EnterTicket_Load(object sender, EventArgs e)
        {
            // Closing is allowed by default and only the OK path blocks it.
            CanClose = true;

            if (FileBasedDirect)
            {
                // The offline wizard runs before the hidden form is ever shown, then the form
                // closes at once with its result in ActionSucceeded.
                ActionSucceeded = StartFileBasedActivation(FileBasedDirect);
                CanClose = true;
                Close();
            }
            else
            {
                if (!string.IsNullOrEmpty(TicketId))
                {
                    // Setting the text fires edTicket_TextChanged, which re-checks the format and
                    // refreshes the layout.
                    edTicket.Text = TicketId;
                    return;
                }

                edTicket.Text = "";
                // The clipboard is used only when it holds five dash-separated groups of exactly
                // five characters. Example: "AB-CD" splits into two parts and leaves the field
                // empty.
                string clipboard = Clipboard.GetText().Trim();
                string[] splittedText = clipboard.Split('-');

                if (splittedText.Length != 5)
                {
                    edTicket.Text = "";
                    return;
                }

                // The clipboard text is put in the field before the groups are checked, so a
                // failing group sets the field back to "" with a second TextChanged.
                edTicket.Text = clipboard;
                foreach (string part in splittedText)
                {
                    if (part.Length != 5)
                    {
                        edTicket.Text = "";
                        return;
                    }
                }
            }
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            // Cleared on every click and set again only on the validation path, so FormClosing can
            // tell a validation click from an action click.
            ButtonOkClicked = false;
            if (button == null)
            {
                return;
            }

            bool jobDone = false;
            CanClose = true;
            // The designer and UpdateGui give this tag to the Next button of an unvalidated
            // ticket. Other tags skip straight to the action below.
            if (button.Tag.ToString() == "StartTicketValidation")
            {
                // Without a License, this click only validates. The dialog closes when the user
                // declined a question (cancelJob) or when a progress dialog already ran (jobDone),
                // and otherwise stays open showing the container list.
                if (License == null)
                {
                    ButtonOkClicked = true;
                    TicketId = edTicket.Text.Trim();
                    bool jobDoneWithSuccess = false;
                    bool cancelJob = false;
                    ValidateLicenseKey(true, ref jobDone, ref jobDoneWithSuccess, ref cancelJob);
                    if (cancelJob)
                    {
                        CanClose = true;
                        return;
                    }

                    if (!jobDone)
                    {
                        CanClose = false;
                        return;
                    }

                    ActionSucceeded = jobDoneWithSuccess;
                    CanClose = true;
                }


                // Runs only when License is set, since the null-License branch above either
                // returns or sets jobDone. A successful validation falls through to the action in
                // the same click, and a failed one keeps the dialog open.
                if (!jobDone)
                {
                    ButtonOkClicked = true;
                    TicketId = edTicket.Text.Trim();
                    CanClose = false;
                    bool jobDoneWithSuccess = false;
                    bool cancelJob = false;
                    if (!ValidateLicenseKey(true, ref jobDone, ref jobDoneWithSuccess, ref cancelJob))
                    {
                        CanClose = false;
                        return;
                    }
                    CanClose = true;
                }

                // Ok is disabled if files or activationValue is empty anyways.
            }

            if (!jobDone)
            {
                // File-based work goes to the offline wizard with the form's current serial rules.
                if (radioBtnActivationModeFileBased.Checked)
                {
                    ActionSucceeded = StartFileBasedActivation(false);
                    return;
                }

                // Direct activation
                List<ProductName> productList = TicketStatus.TicketInformationHelper.GetAllProductNames();
                if (productList.Count == 0)
                {
                    string msgTxt = SharedResources.Properties.Resources.TicketDialog_InvalidLicenseName;
                    Misc.ShowMessageBoxWithOwner(Owner, msgTxt, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Asterisk, Logger);
                    return;
                }

                // Valid license and serial chosen, Start activation
                string containerSerial;
                // The form's selection wins, and the status serial is the fallback.
                containerSerial = !string.IsNullOrEmpty(Serial) ? Serial : TicketStatus.Serial;

                if (!IsCmActLicense)
                {
                    // Non-act containers must be present right now. Otherwise an error is shown
                    // and the dialog stays open.
                    if (!ValidateContainer(containerSerial))
                    {
                        string Msg = string.Format(SharedResources.Properties.Resources.TicketDialog_InvalidContainerInfoCodeMeter, containerSerial);
                        Misc.ShowMessageBoxWithOwner(Owner, Msg, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
                        CanClose = false;
                        return;
                    }
                }

                // serial is in format XX-XXXXXXXX
                CmSerialHelper selectedSerial = new CmSerialHelper(containerSerial);

                // check if BorrowOnline, don't allow to assign a borrow ticket to a USB container.
                if (TicketStatus.TicketInformationHelper.TicketLineIsBorrowable())
                {
                    // Borrowable tickets reject containers whose mask is 1 or 2.
                    if (selectedSerial.Mask == 1 || selectedSerial.Mask == 2)
                    {
                        Misc.ShowMessageBoxWithOwner(Owner, SharedResources.Properties.Resources.MsgBoxText_BorrowLicenseWrongUSBDongle, SharedResources.Properties.Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
                        CanClose = false;
                        return;
                    }
                }

                // ProductName is set below only for an activation. The other modes rely on the
                // product given to the constructor.
                WibuWrapperParaObject wibuWrapperParaObject = new WibuWrapperParaObject(
                    productList[0],
                    TicketStatus.TicketInformationHelper,
                    selectedSerial,
                    Language)
                {
                    TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, String>>(),
                    OfflineActivation = false,
                    ActivationFileName = string.Empty,
                    Parent = null,
                    TicketMode = _ticketMode
                };

                if (_ticketMode == ActivationMode.LicenseActivation)
                {
                    wibuWrapperParaObject.ProductName = Product;
                    ActionSucceeded = ActivateTicket(ref wibuWrapperParaObject);
                    // Records the ticket that the progress dialog left in the parameter object,
                    // whether or not the activation succeeded.
                    SetLastActivatedTicketId(wibuWrapperParaObject.Ticket);
                }
                if (_ticketMode == ActivationMode.LicenseUpdate)
                {
                    ActionSucceeded = UpdateTicket(ref wibuWrapperParaObject);
                    if (ActionSucceeded  && License != null)
                    {
                        // After a successful update of a license with one of these two type names,
                        // CmManager writes the license's user data.
                        if (License.LicenseTypeName == "Borrowing only" || License.LicenseTypeName == "Standard & borrowing")
                        {
                            CmManager cmManager = new CmManager(null);
                            cmManager.WriteUserData(License, null, Logger);
                        }

                    }
                }

                if (_ticketMode == ActivationMode.LicenseAutoUpdate)
                {
                    ActionSucceeded = AutoUpdateTicket(ref wibuWrapperParaObject);
                    if (ActionSucceeded && License != null)
                    {
                        // Same follow-up as for a normal update.
                        if (License.LicenseTypeName == "Borrowing only" || License.LicenseTypeName == "Standard & borrowing")
                        {
                            CmManager cmManager = new CmManager(null);
                            cmManager.WriteUserData(License, null, Logger);
                        }

                    }
                }

                if (_ticketMode == ActivationMode.LicenseReturn)
                {
                    ActionSucceeded = RehostTicket(ref wibuWrapperParaObject);
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // btnCancel's DialogResult closes the form, and this makes sure FormClosing does not
            // block it.
            CanClose = true;
        }

        private void EnterTicket_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close not caused by an OK click always proceeds while Cancel is enabled. This
            // covers Cancel, the title bar button and the Close in EnterTicket_Load.
            if (!ButtonOkClicked)
            {
                if (btnCancel.Enabled)
                {
                    return;
                }
            }

            if (ButtonOkClicked)
            {
                // Cleared so that a later close, for example by Cancel, is not treated as an OK
                // click.
                ButtonOkClicked = false;
            }

            if (!CanClose)
            {
                // Keeps the dialog open after an OK click whose validation or container check did
                // not finish the work.
                e.Cancel = true;
            }
        }

        private void EnterTicket_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            // F1 opens the online help for this language and product.
            FrmLicenseDialog.OpenOnlineHelp(Language, Product.InternName);
        }
        #endregion

        public static string UrlServer = "https://activate.licensing.example/";

        /// <summary>
        /// These static texts are read from resources once, when the class is first used, so they
        /// keep the UI culture that was active at that moment.
        /// </summary>
        public static string ErrorWrongActId = SharedResources.Properties.Resources.SAW_EnterTicket_ErrorWrongActId;

        public static string ErrorServer = SharedResources.Properties.Resources.SAW_EnterTicket_ErrorServer;

        public static string ErrorTemporarilyUnreachable = SharedResources.Properties.Resources.SAW_EnterTicket_ErrorTempUnreachable;

        public static string ErrorServerNotFound = SharedResources.Properties.Resources.SAW_EnterTicket_ErrorServerNotFound;
    }
}
