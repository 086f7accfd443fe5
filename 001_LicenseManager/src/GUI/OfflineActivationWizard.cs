/*
 * Runs a two-page Windows Forms wizard that performs a license transaction by exchanging files. On
 * the start page the user picks a request file. Next sends that file through GatewayCall according
 * to _para.TicketMode and writes the server's answer as a new file beside it. On the second page
 * the user opens the answer file's folder and supplies a receipt file, either by picking it or
 * because a timer sees the request file's MD5 change. Next then confirms the receipt with the
 * server. UpdateGui redraws every control from a set of private flags, and the FormClosing handler
 * uses the same flags to block or question closing while a transaction is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using SharedResources.Properties;

namespace LicenseManager.GUI
{
  public class OfflineActivationWizard : Form
  {
    #region KnownFolder

    public static class KnownFolder
    {
      public static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
    }

    #endregion

    #region Nested type: WizardPageEnum

    /// <summary>
    /// Page the wizard is on: StartPage collects the request file, and ActivationPage handles the
    /// answer and receipt files.
    /// </summary>
    public enum WizardPageEnum
    {
      StartPage = 0,
      ActivationPage = 1,
    }

    #endregion

    /// <summary>
    /// Shared parameter object that carries the mode, serial, ticket, file names and logger. It is
    /// passed by ref to the wrapper helpers and to CreateRaUFile, which write results such as
    /// ActivationFileName and UpdateFileName back into it.
    /// </summary>
    private WibuWrapperParaObject _para;

    /// <summary>
    /// Container that owns the receipt timer so Dispose releases it.
    /// </summary>
    private IContainer components;
    private TableLayoutPanel tableLayoutPanel1;
    private Label labelActivationFile;
    private Label labelHeading;
    private Button buttonLicenseActivationUpdateOpenFolder;
    private Button buttonSelectActivationFile;
    private System.Windows.Forms.Timer timerCheckReceiptFile;
    private TableLayoutPanel tableLayoutPanel8;
    private GrowLabel growLabelStep1;
    private TableLayoutPanel tableLayoutPanelExplaination;
    private GrowLabel growLabelStep3;
    private GrowLabel growLabelStep2;
    private Label labelThird;
    private Label labelSecond;
    private Label labelFirst;
    private LinkLabel linkLabelHowTo1;
    private GrowLabel growLabelStep4;
    private GrowLabel growLabelStep4_1;
    private Label labelForth;
    private LinkLabel linkLabelHowTo2;
    private TableLayoutPanel tableLayoutPanelActivation;
    private TableLayoutPanel tableLayoutPanel_UpdateFile;
    private TableLayoutPanel tableLayoutPanelReceipt;
    private Label labelReceiptFile;
    private Button buttonSelectReceiptFile;
    private GrowLabel growLabelStep5;
    private Label labelFith;
    private Button buttonNext;

    /// <summary>
    /// Texts are loaded before _para is stored. UpdateGui runs last, so the first paint reflects
    /// whichever page the constructor chose.
    /// </summary>
    public OfflineActivationWizard(WibuWrapperParaObject para)
    {
      InitializeComponent();
      SetControlTextsFromSharedResourcesForTranslation();

      _para = para;
      WizardPage = WizardPageEnum.StartPage;

      // A continue run with a known serial skips the start page: the stored activation file name
      // serves as both request and receipt path, and the server is asked again for the answer at
      // once. Without a serial the wizard opens on the start page even in continue mode.
      if (_para.TicketMode == ActivationMode.LicenseContinue && !string.IsNullOrEmpty(_para.Serial))
      {
        WizardPage = WizardPageEnum.ActivationPage;
        LicenseActivationFile = _para.ActivationFileName;
        LicenseReceiptFile = _para.ActivationFileName;
        labelHeading.Text = Resources.OfflineActionOptionsDialog_Heading1;

        StartContinueTransaction();
      }

      UpdateGui();
    }

    /// <summary>
    /// Runs no initialization, so every control field stays null on an instance built this way.
    /// </summary>
    private OfflineActivationWizard()
    {
    }

    /// <summary>
    /// Current page; UpdateGui and buttonNext_Click branch on it.
    /// </summary>
    private WizardPageEnum WizardPage { get; set; }

    /// <summary>
    /// Set once the answer file's folder has been opened. It enables receipt selection and moves
    /// the bold emphasis to steps 2 to 4.
    /// </summary>
    private bool ExploreToLicenseUpdateFileDone { get; set; }

    /// <summary>
    /// Each file has three parts: a flag set after its checks, the full path used for I/O, and a
    /// shortened form sized to its label's column for display.
    /// </summary>
    private bool LicenseActivationFileValidated { get; set; }
    private string LicenseActivationFile { get; set; }
    private string VisibleLicenseActivationFile { get; set; }

    private bool LicenseUpdatePathValidated { get; set; }
    private string LicenseUpdateFile { get; set; }
    private string VisibleLicenseUpdateFile { get; set; }

    private bool LicenseReceiptFileValidated { get; set; }
    private string LicenseReceiptFile { get; set; }
    private string VisibleLicenseReceiptFile { get; set; }

    /// <summary>
    /// Lowercase hex MD5 of the request file, taken when the file was picked. The timer compares
    /// against it to notice the file being overwritten; null means there is no baseline.
    /// </summary>
    private string InitialMd5Hash { get; set; }

    /// <summary>
    /// ReceiptCompleted stops a second commit after a success. ReceiptFileUpdateGuiDone makes the
    /// timer refresh the GUI only on the first detected change.
    /// </summary>
    private bool ReceiptCompleted { get; set; }
    private bool ReceiptFileUpdateGuiDone { get; set; }

    /// <summary>
    /// True from a written answer file until a confirmed receipt; while set, closing without OK
    /// asks the user first.
    /// </summary>
    private bool ActiveTransaction { get; set; }

    private bool TransactionCompleted { get; set; }

    /// <summary>
    /// Set only after a successful commit, right before Close. The FormClosing handler refuses an
    /// OK close until it is true.
    /// </summary>
    private bool FinishingAllowed { get; set; }


    /// <summary>
    /// Sends the request file to the server and writes the answer file, returning true only when
    /// the answer is written and passes ValidateFile. Each mode prepares tickets through its own
    /// wrapper call and picks its own gateway method. HandleJsonResult turns the gateway return and
    /// message into a bool. LicenseContinue matches no branch here, so it leaves resultTransaction
    /// false. On true the GUI has already been refreshed.
    /// </summary>
    private bool StartTransaction()
    {
      GatewayCall gatewayCall = new GatewayCall(EnterTicket.UrlServer) {Comment = "Software Activation Wizard"};
      _para.Logger.Info("OfflineActivation: StartTransaction", null);
      string activationFile = File.ReadAllText(LicenseActivationFile);
      // Stored before the Prepare calls, which receive _para by ref, and before CreateRaUFile,
      // which derives the answer file's folder and name from it.
      _para.ActivationFileName = LicenseActivationFile;
      JsonUpdate jsonUpdate = new JsonUpdate();
      bool resultTransaction = false;
      if (_para.TicketMode == ActivationMode.LicenseUpdate)
      {
        _para.Logger.Info("OfflineActivation: StartTransaction -> LicenseUpdate", null);
        if (WibuFunctionsWrapper.PrepareActivateTickets(ref _para))
        {
          resultTransaction = SortedTicketInformationHelperUtilities.HandleJsonResult(
            gatewayCall.DoActivation(_para.Ticket, _para.GetFirmCodeCurrentBinding(), activationFile,
              _para.LicenseIdsStr, _para.GetActIdCurrentBinding(), out jsonUpdate, out JsonMessage jsonMessage),
            null, jsonMessage, _para.Serial, _para.Logger);
        }
      }

      if (_para.TicketMode == ActivationMode.LicenseActivation)
      {
        _para.Logger.Info("OfflineActivation: StartTransaction -> LicenseActivation", null);
        if (WibuFunctionsWrapper.PrepareActivateTickets(ref _para))
        {
          resultTransaction = SortedTicketInformationHelperUtilities.HandleJsonResult(
            gatewayCall.DoActivation(_para.Ticket, _para.GetFirmCodeCurrentBinding(), activationFile,
              _para.LicenseIdsStr, _para.GetActIdCurrentBinding(), out jsonUpdate, out JsonMessage jsonMessage),
            null, jsonMessage, _para.Serial, _para.Logger);
        }
      }

      // Auto update passes no ticket or license ids and uses its own preparation call.
      if (_para.TicketMode == ActivationMode.LicenseAutoUpdate)
      {
        _para.Logger.Info("OfflineActivation: StartTransaction -> LicenseAutoUpdate", null);
        if (WibuFunctionsWrapper.PrepareAutoUpdateTickets(ref _para))
        {
          resultTransaction = SortedTicketInformationHelperUtilities.HandleJsonResult(
            gatewayCall.DoAutoUpdate(_para.GetFirmCodeCurrentBinding(), activationFile,
              _para.GetActIdCurrentBinding(), out jsonUpdate, out JsonMessage jsonMessage),
            null, jsonMessage, _para.Serial, _para.Logger);
        }
      }

      // Return also passes the serial and prepares rehost tickets instead.
      if (_para.TicketMode == ActivationMode.LicenseReturn)
      {
        _para.Logger.Info("OfflineActivation: StartTransaction -> LicenseReturn", null);
        if (WibuFunctionsWrapper.PrepareRehostTickets(ref _para))
        {
          resultTransaction = SortedTicketInformationHelperUtilities.HandleJsonResult(
            gatewayCall.DoDeactivation(_para.Ticket, _para.GetFirmCodeCurrentBinding(), activationFile,
              _para.LicenseIdsStr, _para.GetActIdCurrentBinding(), _para.Serial, out jsonUpdate,
              out JsonMessage jsonMessage),
            null, jsonMessage, _para.Serial, _para.Logger);
        }
      }

      // jsonUpdate.result.content is the Base64 answer that CreateRaUFile decodes and writes.
      if (resultTransaction)
      {
        if (!CreateRaUFile(jsonUpdate.result.content, ref _para))
        {
          return false;
        }

        if (ValidateFile(Owner, _para.UpdateFileName, _para.Logger))
        {
          LicenseUpdateFile = _para.UpdateFileName;
          // The shortened answer path is measured against labelActivationFile's column, the same
          // width budget used for the request file label.
          TableLayoutPanelCellPosition p =
            tableLayoutPanelActivation.GetCellPosition(labelActivationFile);
          float length = tableLayoutPanelActivation.GetColumnWidths()[p.Column];
          VisibleLicenseUpdateFile = ShortenPath(LicenseUpdateFile, (int) length, labelActivationFile.Font);
          // A new answer file means a receipt is still owed: finishing is barred, and
          // ActiveTransaction makes an unconfirmed close ask first.
          FinishingAllowed = false;

          ActiveTransaction = true;
          UpdateGui();
          return true;
        }
      }

      // A failed server call drops the MD5 baseline and stops watching the request file for a
      // receipt.
      if (!resultTransaction)
      {
        InitialMd5Hash = null;
        timerCheckReceiptFile.Stop();
      }

      return false;
    }

    /// <summary>
    /// Asks the server again for the answer of a transaction already under way, using only the
    /// ticket and serial; no request file is read. Its success path matches StartTransaction's, but
    /// it returns nothing, so the constructor stays on the activation page either way.
    /// </summary>
    private void StartContinueTransaction()
    {
      GatewayCall gatewayCall = new GatewayCall(EnterTicket.UrlServer) {Comment = "Software Activation Wizard"};
      _para.Logger.Info("OfflineActivation: StartContinueTransaction", null);

      JsonUpdate jsonUpdate = new JsonUpdate();
      bool resultTransaction = false;
      if (_para.TicketMode == ActivationMode.LicenseContinue)
      {
        if (WibuFunctionsWrapper.PrepareContinueActivation(ref _para))
        {
          resultTransaction = SortedTicketInformationHelperUtilities.HandleJsonResult(
            gatewayCall.DoLicenseUpdateAgain(_para.Ticket, _para.Serial, out jsonUpdate,
              out JsonMessage jsonMessage),
            null, jsonMessage, _para.Serial, _para.Logger);
        }
      }

      if (resultTransaction)
      {
        if (!CreateRaUFile(jsonUpdate.result.content, ref _para))
        {
          return;
        }

        // CreateRaUFile may have set ActivationFileName to a temp path when it had no folder, so
        // the request path is reread from _para.
        LicenseActivationFile = _para.ActivationFileName;

        if (ValidateFile(Owner, _para.UpdateFileName, _para.Logger))
        {
          TableLayoutPanelCellPosition p =
            tableLayoutPanelActivation.GetCellPosition(labelActivationFile);
          float length = tableLayoutPanelActivation.GetColumnWidths()[p.Column];

          LicenseUpdateFile = _para.UpdateFileName;
          VisibleLicenseUpdateFile = ShortenPath(LicenseUpdateFile, (int) length, labelActivationFile.Font);
          FinishingAllowed = false;

          ActiveTransaction = true;
          UpdateGui();
        }
      }
    }

    /// <summary>
    /// Reads the receipt file and confirms it with the server. A Success return keeps
    /// resultTransaction true without calling HandleJsonResult; any other return goes to
    /// HandleJsonResult, whose result decides. The outcome overwrites LicenseReceiptFileValidated,
    /// so a failed confirm disables Next on the next refresh until a receipt is picked or detected
    /// again.
    /// </summary>
    private void CommitTransaction()
    {
      _para.Logger.Info("OfflineActivation: CommitTransaction", null);
      string updateFile = File.ReadAllText(LicenseReceiptFile);

      bool resultTransaction = true;

      JsonReturnType receiptTransferResult =
        new GatewayCall(EnterTicket.UrlServer) {Comment = "Software Activation Wizard"}
          .ConfirmLicenseUpdate(updateFile, _para.Ticket, _para.Serial, out JsonConfirmation jsonConfirmation,
            out JsonMessage jsonMessage);
      {
        if (receiptTransferResult != JsonReturnType.Success)
        {
          resultTransaction = SortedTicketInformationHelperUtilities.HandleJsonResult(receiptTransferResult,
            null, jsonMessage, _para.Serial, _para.Logger);
        }
      }

      // Success ends the transaction: ActiveTransaction is cleared so closing no longer prompts,
      // and TransactionCompleted lets buttonNext_Click close the form.
      if (resultTransaction)
      {
        ReceiptCompleted = true;

        ActiveTransaction = false;
        TransactionCompleted = true;
      }

      LicenseReceiptFileValidated = resultTransaction;
    }

    /// <summary>
    /// UpdateCommonControls resets the link and file label texts on every refresh, and the page
    /// methods reset buttonNext's text. Only the open-folder and select button captions set here
    /// therefore persist.
    /// </summary>
    private void SetControlTextsFromSharedResourcesForTranslation()
    {
      buttonLicenseActivationUpdateOpenFolder.Text = Resources.CommonControls_Button_OpenFolder;
      buttonSelectActivationFile.Text = Resources.CommonControls_Button_Select;
      buttonSelectReceiptFile.Text = Resources.CommonControls_Button_Select;
      buttonNext.Text = Resources.CommonControls_Button_Next;
      labelActivationFile.Text = Resources.CommonControls_Label_NotYetSelected;
      labelReceiptFile.Text = Resources.CommonControls_Label_NotYetSelected;
      linkLabelHowTo1.Text = Resources.CommonControls_Label_HowTo;
      linkLabelHowTo2.Text = Resources.CommonControls_Label_HowTo;
    }

    /// <summary>
    /// Rebuilds the second page. Later blocks override earlier ones, so the bold step marks
    /// progress. Step 1 (open the folder) is bold first. Steps 2 to 4_1 become bold once the folder
    /// was opened, and step 5 once a receipt is validated.
    /// </summary>
    private void UpdateGuiActivationPage()
    {
      growLabelStep4.Visible = true;
      growLabelStep4_1.Visible = true;
      growLabelStep5.Visible = true;
      linkLabelHowTo2.Visible = true;
      labelForth.Visible = true;
      labelFith.Visible = true;

      SetBoldFont(growLabelStep1);
      SetRegularFont(growLabelStep2);
      SetRegularFont(growLabelStep3);

      linkLabelHowTo1.Visible = false;
      linkLabelHowTo2.Visible = true;
      linkLabelHowTo2.Visible = true;

      // Step 1 embeds the shortened answer file path.
      growLabelStep1.Text =
        string.Format(Resources.OfflineActivationExplainationSite2_Step1, VisibleLicenseUpdateFile);
      growLabelStep2.Text = string.Format(Resources.OfflineActivationExplainationSite2_Step2);
      growLabelStep3.Text = Resources.OfflineActivationExplainationSite2_Step3;
      growLabelStep4.Text = Resources.OfflineActivationExplainationSite2_Step4;
      growLabelStep4_1.Text = Resources.OfflineActivationExplainationSite2_Step5;

      // Step 5's text depends on the mode; auto update shares the update text.
      if (_para.TicketMode == ActivationMode.LicenseContinue)
      {
        growLabelStep5.Text = Resources.OfflineActivationExplainationSite2Continue_Step6;
      }

      if (_para.TicketMode == ActivationMode.LicenseActivation)
      {
        growLabelStep5.Text = Resources.OfflineActivationExplainationSite2Activation_Step6;
      }

      if (_para.TicketMode == ActivationMode.LicenseReturn)
      {
        growLabelStep5.Text = Resources.OfflineActivationExplainationSite2Return_Step6;
      }

      if (_para.TicketMode == ActivationMode.LicenseUpdate || _para.TicketMode == ActivationMode.LicenseAutoUpdate)
      {
        growLabelStep5.Text = Resources.OfflineActivationExplainationSite2Update_Step6;
      }

      // Picking the request file belongs to the first page, so its controls are hidden here.
      tableLayoutPanelActivation.Visible = false;
      buttonSelectActivationFile.Visible = false;
      labelActivationFile.Visible = false;

      labelHeading.Text = Resources.OfflineActivationWizard_Heading_Step2;
      buttonNext.Text = Resources.OfflineActivationWizard_Btn_FinishTransaction;
      tableLayoutPanel_UpdateFile.Visible = true;
      buttonLicenseActivationUpdateOpenFolder.Visible = true;
      labelReceiptFile.Visible = true;

      // The receipt button stays disabled until the folder has been opened, except in continue
      // mode, where it is enabled from the start.
      buttonSelectReceiptFile.Visible = true;
      buttonSelectReceiptFile.Enabled = false;
      buttonSelectReceiptFile.Enabled = _para.TicketMode == ActivationMode.LicenseContinue;

      if (ExploreToLicenseUpdateFileDone)
      {
        SetRegularFont(growLabelStep1);
        SetBoldFont(growLabelStep2);
        SetBoldFont(growLabelStep3);
        SetBoldFont(growLabelStep4);
        SetBoldFont(growLabelStep4_1);
        SetRegularFont(growLabelStep5);

        buttonSelectReceiptFile.Enabled = true;
      }

      // Once the timer has found the receipt, the folder button, manual receipt picking and its
      // help link are no longer shown.
      if (ReceiptFileUpdateGuiDone)
      {
        buttonLicenseActivationUpdateOpenFolder.Visible = false;
        buttonSelectReceiptFile.Visible = false;
        growLabelStep4_1.Visible = false;
        linkLabelHowTo2.Visible = false;
      }

      // UpdateCommonControls already enabled Next for a validated receipt; this block repeats that
      // and moves the emphasis to step 5.
      if (LicenseReceiptFileValidated)
      {
        buttonNext.Enabled = true;

        SetRegularFont(growLabelStep1);
        SetRegularFont(growLabelStep2);
        SetRegularFont(growLabelStep3);
        SetRegularFont(growLabelStep4);
        SetRegularFont(growLabelStep4_1);
        SetBoldFont(growLabelStep5);
      }
    }

    /// <summary>
    /// Rebuilds the first page, hiding steps 4 and 5 and the second help link. Steps 1 and 2 are
    /// bold until a request file's folder has passed its check. After that, step 3 is bold and Next
    /// is enabled.
    /// </summary>
    private void UpdateGuiStartPage()
    {
      linkLabelHowTo1.Visible = true;
      linkLabelHowTo2.Visible = false;
      linkLabelHowTo2.Visible = false;

      growLabelStep4.Visible = false;
      growLabelStep4_1.Visible = false;
      growLabelStep5.Visible = false;
      labelForth.Visible = false;
      labelFith.Visible = false;

      SetBoldFont(growLabelStep1);
      SetBoldFont(growLabelStep2);

      string dongleTypeName = _para.DongleTypeStr();
      // Step 1 names the serial when one is known, for example from a continue run or from an
      // earlier file pick.
      if (string.IsNullOrEmpty(_para.Serial))
      {
        growLabelStep1.Text =
          string.Format(Resources.OfflineActivationExplainationActivate_Step1, dongleTypeName);
      }
      else
      {
        growLabelStep1.Text = string.Format(Resources.OfflineActivationExplainationActivateWithSerial_Step1,
          dongleTypeName, _para.Serial);
      }

      growLabelStep2.Text = Resources.OfflineActivationExplainationActivate_Step2;
      growLabelStep3.Text = Resources.OfflineActivationExplainationActivate_Step3;

      labelHeading.Text = Resources.OfflineActivationWizard_Heading_Step1;
      buttonNext.Text = Resources.OfflineActivationWizard_Btn_Next;
      tableLayoutPanel_UpdateFile.Visible = false;
      buttonLicenseActivationUpdateOpenFolder.Visible = false;

      labelReceiptFile.Visible = false;

      buttonSelectReceiptFile.Visible = false;

      if (LicenseUpdatePathValidated)
      {
        buttonNext.Enabled = true;

        SetRegularFont(growLabelStep1);
        SetRegularFont(growLabelStep2);
        SetBoldFont(growLabelStep3);
      }
    }

    /// <summary>
    /// Resets the parts both pages share to the nothing-selected state, then fills in validated
    /// file names. It runs first in UpdateGui, so buttonNext starts disabled and the page methods
    /// decide whether to enable it. For LicenseAutoUpdate no branch matches and the window title is
    /// left as it is.
    /// </summary>
    private void UpdateCommonControls()
    {
      if (_para.TicketMode == ActivationMode.LicenseActivation)
      {
        Text = _para.ProductName.ExternName + " " +
               Resources.OfflineActivationWizard_DlgHeader_LicenseActivation;
      }
      else if (_para.TicketMode == ActivationMode.LicenseUpdate)
      {
        Text = _para.ProductName.ExternName + " " +
               Resources.OfflineActivationWizard_DlgHeader_LicenseUpdate;
      }
      else if (_para.TicketMode == ActivationMode.LicenseReturn)
      {
        Text = _para.ProductName.ExternName + " " +
               Resources.OfflineActivationWizard_DlgHeader_LicenseReturn;
      }
      else if (_para.TicketMode == ActivationMode.LicenseContinue)
      {
        Text = _para.ProductName.ExternName + " " +
               Resources.OfflineActivationWizard_DlgHeader_LicenseContinue;
      }

      linkLabelHowTo1.Text = Resources.OfflineActivation_ExplainationLinkText;
      linkLabelHowTo2.Text = Resources.OfflineActivation_ExplainationLinkText;

      labelActivationFile.Text = Resources.OfflineActivationWizard_Label_NotYetSelected;
      labelActivationFile.ForeColor = SystemColors.InactiveCaption;

      labelReceiptFile.Text = Resources.OfflineActivationWizard_Label_NotYetCreated;
      labelReceiptFile.ForeColor = SystemColors.InactiveCaption;

      buttonNext.Enabled = false;

      buttonSelectActivationFile.Visible = true;
      labelActivationFile.Visible = true;

      if (LicenseActivationFileValidated)
      {
        labelActivationFile.Text = VisibleLicenseActivationFile;
        labelActivationFile.ForeColor = SystemColors.ControlText;
      }

      if (LicenseReceiptFileValidated)
      {
        labelReceiptFile.Text = VisibleLicenseReceiptFile;
        labelReceiptFile.ForeColor = SystemColors.ControlText;
        buttonNext.Enabled = true;
      }
    }

    /// <summary>
    /// Single refresh point: every handler changes flags and then calls this, which rebuilds all
    /// control states from those flags between SuspendLayout and ResumeLayout so layout runs once
    /// at the end. Label widths are recomputed last because the texts just changed.
    /// </summary>
    private void UpdateGui()
    {
      SuspendLayout();

      UpdateCommonControls();

      if (WizardPage == WizardPageEnum.StartPage)
      {
        UpdateGuiStartPage();
      }

      if (WizardPage == WizardPageEnum.ActivationPage)
      {
        UpdateGuiActivationPage();
      }

      ReArrangeGrowLabels();

      ResumeLayout();
    }

    /// <summary>
    /// Builds a new Font from the current one with Bold added, keeping the other style bits; for
    /// example, Italic becomes Italic|Bold. SetRegularFont clears only the Bold bit.
    /// </summary>
    private void SetBoldFont(GrowLabel control)
    {
      control.Font = new Font(control.Font, control.Font.Style | FontStyle.Bold);
    }

    private void SetRegularFont(GrowLabel control)
    {
      control.Font = new Font(control.Font, control.Font.Style & (~FontStyle.Bold));
    }

    /// <summary>
    /// Parses the file name without its extension as a serial. It returns the full form when the
    /// name parses, or an empty string when it does not.
    /// </summary>
    private string FindSerialFromFilename(string fileName)
    {
      CmSerialHelper cmSerialHelper = new CmSerialHelper(Path.GetFileNameWithoutExtension(fileName));
      if (cmSerialHelper.IsValid)
      {
        return cmSerialHelper.SerialFullStr;
      }

      return string.Empty;
    }

    /// <summary>
    /// Handles picking the request file. The file must open read/write. The serial comes from
    /// _para, then from the file name, then from an input dialog, and cancelling that dialog
    /// aborts. SetCurrentBindingFromActivationFile must accept the file, or an error is shown.
    /// After the folder check, the file's MD5 is stored and the timer starts so an overwrite with
    /// the receipt is noticed.
    /// </summary>
    private void buttonSelectLicenseActivationFile_Click(object sender, EventArgs e)
    {
      OpenFileDialog openFileDialog = new OpenFileDialog()
      {
        Title = Resources.TicketsDialog_SelectLicenseActivationFile,
        Filter = Resources.TicketsDialog_SelectLicenseActivationFile_Filter,
        RestoreDirectory = true
      };
      if (openFileDialog.ShowDialog() == DialogResult.OK)
      {
        if (!ValidateFile(Owner, openFileDialog.FileName, _para.Logger))
        {
          return;
        }

        if (string.IsNullOrEmpty(_para.Serial))
        {
          _para.Serial = FindSerialFromFilename(openFileDialog.FileName);
        }

        if (string.IsNullOrEmpty(_para.Serial))
        {
          EnterSerial entSerial = new EnterSerial(_para.LanguageCode, _para.ProductName);
          if (entSerial.ShowDialog() != DialogResult.OK)
          {
            return;
          }

          _para.Serial = entSerial.edSerial.Text;
        }

        LicenseActivationFile = openFileDialog.FileName;
        List<JsonCmContainerType.CmContainerType> listCmContainerType = new List<JsonCmContainerType.CmContainerType>();
        // On failure the list may receive container types. The loop keeps the example text for the
        // last recognized type, and with none the generic invalid-file text is shown.
        if (!_para.SetCurrentBindingFromActivationFile(LicenseActivationFile, ref listCmContainerType))
        {
          string suggestedSerial = "";
          foreach (JsonCmContainerType.CmContainerType type in listCmContainerType)
          {
            switch (type)
            {
              case JsonCmContainerType.CmContainerType.CmActLicense:
                suggestedSerial = Resources.DongleTypeSoftWithSerialExample;
                break;
              case JsonCmContainerType.CmContainerType.CmDongle:
                suggestedSerial = Resources.DongleTypeUSBWithSerialExample;
                break;
              case JsonCmContainerType.CmContainerType.CmCloudContainer:
                suggestedSerial = Resources.DongleTypeCloudWithSerialExample;
                break;
            }
          }

          string text = Resources.InvalidActivationFileName;
          if (!(string.IsNullOrEmpty(suggestedSerial)))
          {
            text = string.Format(
              Resources.OfflineActivationWizard_WrongContainerTypeInActivationFile,
              suggestedSerial);
          }
          Misc.ShowMessageBoxWithOwner(Owner,
            text,
            Resources.MsgBoxCaption_Std,
            MessageBoxIcon.Error, _para.Logger);

          return;
        }

        // The width of labelActivationFile's column is the pixel budget for ShortenPath.
        TableLayoutPanelCellPosition p = tableLayoutPanelActivation.GetCellPosition(labelActivationFile);
        float length = tableLayoutPanelActivation.GetColumnWidths()[p.Column];

        VisibleLicenseActivationFile = ShortenPath(LicenseActivationFile, (int) length, labelActivationFile.Font);
        LicenseActivationFileValidated = true;

        // Only LicenseUpdatePathValidated enables Next on the start page, so returning here keeps
        // the wizard from moving on.
        if (!ValidateFilePathFromFileName(Owner, LicenseActivationFile, _para.Logger))
        {
          return;
        }

        LicenseUpdatePathValidated = true;
        // In continue mode the request and receipt share one stored file name, so no watching is
        // started.
        if (_para.TicketMode != ActivationMode.LicenseContinue)
        {
          InitialMd5Hash = CalculateMd5Hash(LicenseActivationFile);
          timerCheckReceiptFile.Start();
        }

        UpdateGui();
      }
    }

    /// <summary>
    /// Opens the folder holding the answer file; on Windows the /select argument makes Explorer
    /// highlight the file itself. Marking the step done unlocks receipt selection.
    /// </summary>
    private void buttonExploreToLicenseUpdateFile_Click(object sender, EventArgs e)
    {
      string arg = "/select, \"" + LicenseUpdateFile + "\"";
      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        System.Diagnostics.Process.Start("explorer.exe", arg);
      else // No Explorer here (Mono): the desktop's opener shows the answer file's folder.
        Misc.ShellOpen(Path.GetDirectoryName(LicenseUpdateFile));

      ExploreToLicenseUpdateFileDone = true;
      UpdateGui();
    }

    /// <summary>
    /// Manual receipt pick: after the read/write open check, the path is shortened for
    /// labelReceiptFile's column and marked validated, which enables Next on refresh. The file's
    /// contents are checked only by the server, in CommitTransaction.
    /// </summary>
    private void buttonSelectLicenseReceiptFile_Click(object sender, EventArgs e)
    {
      OpenFileDialog openFileDialog = new OpenFileDialog()
      {
        Title = Resources.TicketsDialog_SelectLicenseReceiptFile,
        Filter = Resources.TicketsDialog_SelectLicenseActivationFile_Filter,
        RestoreDirectory = true
      };

      if (openFileDialog.ShowDialog() == DialogResult.OK)
      {
        if (!ValidateFile(Owner, openFileDialog.FileName, _para.Logger))
        {
          return;
        }

        LicenseReceiptFile = openFileDialog.FileName;

        TableLayoutPanelCellPosition p = tableLayoutPanelReceipt.GetCellPosition(labelReceiptFile);
        float length = tableLayoutPanelReceipt.GetColumnWidths()[p.Column];
        VisibleLicenseReceiptFile = ShortenPath(LicenseReceiptFile, (int) length, labelReceiptFile.Font);
        LicenseReceiptFileValidated = true;

        UpdateGui();
      }
    }

    /// <summary>
    /// buttonNext has DialogResult.OK, so a click also asks a dialog-shown form to close. This
    /// handler runs first, and the FormClosing handler then cancels the close unless finishing was
    /// allowed here.
    /// </summary>
    private void buttonNext_Click(object sender, EventArgs e)
    {
      if (WizardPage == WizardPageEnum.StartPage)
      {
        // The page is switched before StartTransaction because its success path calls UpdateGui,
        // which must draw the activation page; a failure switches back.
        WizardPage = WizardPageEnum.ActivationPage;

        if (!StartTransaction())
        {
          WizardPage = WizardPageEnum.StartPage;
          return;
        }

        UpdateGui();
        return;
      }

      // Confirming runs only while a receipt is validated and not yet completed, so
      // ReceiptCompleted blocks a repeat after success.
      if (WizardPage == WizardPageEnum.ActivationPage && LicenseReceiptFileValidated && !ReceiptCompleted)
      {
        CommitTransaction(); // in case of failure LicenseReceiptFileValidated will be set to false

        if (TransactionCompleted)
        {
          FinishingAllowed = true;
          Close();
        }

        UpdateGui();
      }
    }

    /// <summary>
    /// A close without OK during an active transaction, such as from the title bar's close box,
    /// asks for confirmation. Continue mode adds an extra question, and answering No cancels the
    /// close. A close with OK, which every Next click requests, is cancelled unless a committed
    /// receipt set FinishingAllowed on the activation page. Without an active transaction, a close
    /// without OK goes through unprompted.
    /// </summary>
    private void OfflineActivationWizardPage1_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (DialogResult != DialogResult.OK)
      {
        if (ActiveTransaction)
        {
          bool allowClosing = false;
          if (_para.TicketMode == ActivationMode.LicenseContinue)
          {
            string message = Resources.OfflineActivationWizard_NotFinished + "\n\n" +
                             Resources.OfflineActivationWizard_NotFinishedQuestion;
            if (DialogResult.Yes == MessageBox.Show(Owner, message,
              Resources.MsgBoxCaption_Std,
              MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
              allowClosing = true;
            }
          }
          else
          {
            if (DialogResult.Yes == MessageBox.Show(Owner,
              Resources.OfflineActivationWizard_NotFinished,
              Resources.MsgBoxCaption_Std,
              MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
              allowClosing = true;
            }
          }

          if (!allowClosing)
          {
            // return to the dialog
            e.Cancel = true;
            UpdateGui();
          }
        }
      }
      else
      {
        if (WizardPage != WizardPageEnum.ActivationPage || !FinishingAllowed)
        {
          // return to the dialog else the activation file may be written although not all steps are passed
          e.Cancel = true;
          UpdateGui();
        }
      }
    }

    /// <summary>
    /// Opens the explanation dialog for the first page; the second handler passes true for the
    /// second page's variant.
    /// </summary>
    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      OfflineActivationWizardExplanation explanationDlg =
        new OfflineActivationWizardExplanation(_para, false);
      explanationDlg.ShowDialog();
    }

    private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      OfflineActivationWizardExplanation explanationDlg =
        new OfflineActivationWizardExplanation(_para, true);
      explanationDlg.ShowDialog();
    }

    /// <summary>
    /// Runs every 2000 ms once a request file was picked outside continue mode. An unreadable file
    /// hashes to null and the tick is skipped, so a file still being written is retried later. Any
    /// change from the baseline means the request file was overwritten, and the file is taken as
    /// the receipt: it becomes LicenseReceiptFile and is marked validated. The GUI is refreshed
    /// only the first time.
    /// </summary>
    private void timerCheckReceiptFile_Tick_1(object sender, EventArgs e)
    {
      string hash = CalculateMd5Hash(LicenseActivationFile);

      if (string.IsNullOrEmpty(hash))
      {
        return;
      }

      if (hash != InitialMd5Hash)
      {
        LicenseReceiptFile = LicenseActivationFile;

        TableLayoutPanelCellPosition p = tableLayoutPanelReceipt.GetCellPosition(labelReceiptFile);
        float length = tableLayoutPanelReceipt.GetColumnWidths()[p.Column];
        VisibleLicenseReceiptFile = ShortenPath(LicenseReceiptFile, (int) length, labelReceiptFile.Font);
        LicenseReceiptFileValidated = true;

        if (!ReceiptFileUpdateGuiDone)
        {
          ReceiptFileUpdateGuiDone = true;
          UpdateGui();
        }
      }
    }

    /// <summary>
    /// Reapplies the width cap to all six step labels, on every refresh and on every resize.
    /// </summary>
    private void ReArrangeGrowLabels()
    {
      ReArrangeGrowLabel(growLabelStep1);
      ReArrangeGrowLabel(growLabelStep2);
      ReArrangeGrowLabel(growLabelStep3);
      ReArrangeGrowLabel(growLabelStep4);
      ReArrangeGrowLabel(growLabelStep4_1);
      ReArrangeGrowLabel(growLabelStep5);
    }

    /// <summary>
    /// Width cap = form width minus the number column's width minus 50 px. For example, a 600 px
    /// form with a 40 px first column gives 510 px. ResizeLabel is then called so the label adapts
    /// to the new cap.
    /// </summary>
    private void ReArrangeGrowLabel(GrowLabel growLabel)
    {
      TableLayoutPanelCellPosition p =
        tableLayoutPanelExplaination.GetCellPosition(labelFirst);
      float firstColumnWidth = tableLayoutPanelExplaination.GetColumnWidths()[p.Column];

      Size maxSize = growLabel.MaximumSize;
      maxSize.Width = Width - (int) firstColumnWidth - 50;
      growLabel.MaximumSize = maxSize;

      growLabel.ResizeLabel();
    }

    /// <summary>
    /// Returns the file's MD5 as 32 lowercase hex characters, two per byte via "x2". Any read or
    /// hash failure, including a missing or locked file, returns null.
    /// </summary>
    private static string CalculateMd5Hash(string fileName)
    {
      using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
      {
        try
        {
          byte[] file = File.ReadAllBytes(fileName);
          byte[] hash = md5.ComputeHash(file);
          StringBuilder sb = new StringBuilder();
          foreach (byte t in hash)
          {
            sb.Append(t.ToString("x2"));
          }

          return sb.ToString();
        }
        catch
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Fits a backslash-separated path into a width of length pixels. A path that already fits is
    /// returned unchanged. Otherwise leading segments are added one by one before "...\" and the
    /// last segment, keeping the longest form that fits; for example, C:\Users\me\Docs\a.txt may
    /// become C:\Users\...\a.txt. If even the first segment with "...\" and the file name is too
    /// wide, the result is an empty string, as it is for a too-wide path with no backslash.
    /// </summary>
    private static string ShortenPath(string path, int length, Font textFont)
    {
      string[] items = path.Split('\\');
      System.Text.StringBuilder start = new System.Text.StringBuilder(path.Length);
      string end = items[items.Length - 1];
      string result = "";

      if (TextRenderer.MeasureText(path, textFont).Width < length)
      {
        return path;
      }

      for (int i = 0; i < items.Length - 1; i++)
      {
        start.Append(items[i] + "\\");
        if (TextRenderer.MeasureText(start + @"...\" + end, textFont).Width < length)
        {
          result = start.ToString() + @"...\" + end;
        }
        else
        {
          return result;
        }
      }

      return result;
    }

    /// <summary>
    /// Opens the file with FileMode.Open, which requests read and write access with no sharing, so
    /// a missing, locked, read-only or unwritable file fails. The listed exception types show a
    /// write-protection message. Any other exception returns false without a message.
    /// </summary>
    private static bool ValidateFile(Control owner, string fileName, Logger logger)
    {
      try
      {
        using (FileStream fs = File.Open(fileName, FileMode.Open))
        {
          if (fs.CanRead && fs.CanWrite)
          {
            return true;
          }
          else
          {
            string message = Resources.OfflineActivationWizard_FileIsWriteProtected;
            Misc.ShowMessageBoxWithOwner(owner, message, Resources.MsgBoxCaption_Std,
              MessageBoxIcon.Error, logger);
            return false;
          }
        }
      }
      catch (Exception ex)
      {
        if (ex is ArgumentNullException || ex is ArgumentException || ex is IOException ||
            ex is UnauthorizedAccessException ||
            ex is NotSupportedException)
        {
          string message = Resources.OfflineActivationWizard_FolderIsWriteProtectedExplaination;
          Misc.ShowMessageBoxWithOwner(owner, message, Resources.MsgBoxCaption_Std,
            MessageBoxIcon.Information, logger);
        }
      }

      return false;
    }

    /// <summary>
    /// Returns true when the file has a directory part and, on Windows, that directory's access
    /// control list can be read. A bare file name with no directory returns false without a
    /// message. Only UnauthorizedAccessException is caught; other exceptions reach the caller.
    /// </summary>
    private static bool ValidateFilePathFromFileName(Control owner, string fileName, Logger logger)
    {
      try
      {
        string filePath = Path.GetDirectoryName(fileName);
        if (!string.IsNullOrEmpty(filePath))
        {
          // Mono has no access control lists and throws PlatformNotSupportedException.
          if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            Directory.GetAccessControl(filePath);
          return true;
        }
      }
      catch (UnauthorizedAccessException)
      {
        string message = Resources.OfflineActivationWizard_FolderIsWriteProtectedExplaination;
        Misc.ShowMessageBoxWithOwner(owner, message, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information,
          logger);
      }

      return false;
    }

    /// <summary>
    /// Decodes the Base64 answer as ASCII text and writes it next to the request file, named after
    /// it with the .WibuCmRaU extension. For example, D:\lic\req.WibuCmRaC gives
    /// D:\lic\req.WibuCmRaU. When ActivationFileName has no folder, it is changed to Serial plus
    /// .WibuCmRaC in the temp folder. On success the written path is stored in para.UpdateFileName.
    /// </summary>
    private static bool CreateRaUFile(string contentBase64, ref WibuWrapperParaObject para)
    {
      // Invalid Base64 throws FormatException, which is not caught in this method.
      byte[] bytesContent = System.Convert.FromBase64String(contentBase64);
      string content = System.Text.Encoding.ASCII.GetString(bytesContent);

      string folder = null;
      if (!string.IsNullOrEmpty(para.ActivationFileName))
      {
        folder = Path.GetDirectoryName(para.ActivationFileName);
      }

      if (string.IsNullOrEmpty(folder))
      {
        para.ActivationFileName = para.Serial + ".WibuCmRaC";
        para.ActivationFileName = Path.Combine(Path.GetTempPath(), para.ActivationFileName);
        folder = Path.GetDirectoryName(para.ActivationFileName);
      }

      string fileName = Path.GetFileNameWithoutExtension(para.ActivationFileName);
      fileName += ".WibuCmRaU";

      if (string.IsNullOrEmpty(folder))
      {
        para.Logger.Info("CreateRaUFile failed. Target path is empty", null);
        return false;
      }
      else
      {
        fileName = Path.Combine(folder, fileName);
      }

      bool saveOk = false;
      bool saveCanceled = false;
      // Retries until the write succeeds or the user cancels. Each failure opens a folder picker:
      // OK retries in the chosen folder with the same file name, Cancel gives up, and any other
      // result retries the previous path.
      while (!saveOk)
      {
        try
        {
          File.WriteAllText(fileName, content);
          saveOk = true;
        }
        catch (Exception)
        {
          FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog()
          {
            Description = Resources.OfflineActivation_BrowseFolderFailed,
            SelectedPath = Path.GetDirectoryName(para.ActivationFileName)
          };
          DialogResult result = folderBrowserDialog.ShowDialog();
          if (result == DialogResult.OK)
          {
            fileName = Path.GetFileNameWithoutExtension(para.ActivationFileName);
            fileName += ".WibuCmRaU";
            fileName = Path.Combine(folderBrowserDialog.SelectedPath, fileName);
          }

          if (result == DialogResult.Cancel)
          {
            saveOk = true;
            saveCanceled = true;
          }
        }
      }

      if (saveCanceled)
      {
        para.Logger.Info("CreateRaUFile failed. Canceled by user", null);
        return false;
      }
      else
      {
        para.UpdateFileName = fileName;
        para.Logger.Info("CreateRaUFile succeeded. Filename: " + para.UpdateFileName, null);
      }

      return true;
    }

    /// <summary>
    /// Label width caps depend on the form width, so they are recomputed on resize.
    /// </summary>
    private void OfflineActivationWizard_SizeChanged(object sender, EventArgs e)
    {
      ReArrangeGrowLabels();
    }

    /// <summary>
    /// F1 opens online help for the current language and product.
    /// </summary>
    private void OfflineActivationWizard_HelpRequested(object sender, HelpEventArgs hlpEvent)
    {
      FrmLicenseDialog.OpenOnlineHelp(_para.LanguageCode, _para.ProductName.InternName);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the controls, nests them in table layouts whose sizes, positions and texts come from
    /// the form's resource file, and wires the event handlers. buttonNext carries DialogResult.OK,
    /// which the FormClosing handler relies on. The receipt timer ticks every 2000 ms but is
    /// started only by the request file handler.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(OfflineActivationWizard));
      tableLayoutPanel1 = new TableLayoutPanel();
      tableLayoutPanelExplaination = new TableLayoutPanel();
      tableLayoutPanelReceipt = new TableLayoutPanel();
      labelReceiptFile = new Label();
      buttonSelectReceiptFile = new Button();
      growLabelStep5 = new GrowLabel();
      tableLayoutPanel_UpdateFile = new TableLayoutPanel();
      buttonLicenseActivationUpdateOpenFolder = new Button();
      labelFirst = new Label();
      growLabelStep4_1 = new GrowLabel();
      labelForth = new Label();
      growLabelStep4 = new GrowLabel();
      linkLabelHowTo1 = new LinkLabel();
      growLabelStep2 = new GrowLabel();
      tableLayoutPanelActivation = new TableLayoutPanel();
      labelActivationFile = new Label();
      buttonSelectActivationFile = new Button();
      growLabelStep3 = new GrowLabel();
      labelThird = new Label();
      linkLabelHowTo2 = new LinkLabel();
      labelSecond = new Label();
      labelFith = new Label();
      growLabelStep1 = new GrowLabel();
      tableLayoutPanel8 = new TableLayoutPanel();
      buttonNext = new Button();
      labelHeading = new Label();
      timerCheckReceiptFile = new System.Windows.Forms.Timer(components);
      tableLayoutPanel1.SuspendLayout();
      tableLayoutPanelExplaination.SuspendLayout();
      tableLayoutPanelReceipt.SuspendLayout();
      tableLayoutPanel_UpdateFile.SuspendLayout();
      tableLayoutPanelActivation.SuspendLayout();
      tableLayoutPanel8.SuspendLayout();
      SuspendLayout();
      // 
      // tableLayoutPanel1
      // 
      tableLayoutPanel1.BackColor = Color.White;
      resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
      tableLayoutPanel1.Controls.Add(tableLayoutPanelExplaination, 0, 1);
      tableLayoutPanel1.Controls.Add(tableLayoutPanel8, 0, 2);
      tableLayoutPanel1.Controls.Add(labelHeading, 0, 0);
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      // 
      // tableLayoutPanelExplaination
      // 
      resources.ApplyResources(tableLayoutPanelExplaination, "tableLayoutPanelExplaination");
      tableLayoutPanelExplaination.Controls.Add(tableLayoutPanelReceipt, 1, 11);
      tableLayoutPanelExplaination.Controls.Add(growLabelStep5, 1, 12);
      tableLayoutPanelExplaination.Controls.Add(tableLayoutPanel_UpdateFile, 1, 1);
      tableLayoutPanelExplaination.Controls.Add(labelFirst, 0, 0);
      tableLayoutPanelExplaination.Controls.Add(growLabelStep4_1, 1, 10);
      tableLayoutPanelExplaination.Controls.Add(labelForth, 0, 8);
      tableLayoutPanelExplaination.Controls.Add(growLabelStep4, 1, 8);
      tableLayoutPanelExplaination.Controls.Add(linkLabelHowTo1, 1, 2);
      tableLayoutPanelExplaination.Controls.Add(growLabelStep2, 1, 3);
      tableLayoutPanelExplaination.Controls.Add(tableLayoutPanelActivation, 1, 4);
      tableLayoutPanelExplaination.Controls.Add(growLabelStep3, 1, 5);
      tableLayoutPanelExplaination.Controls.Add(labelThird, 0, 5);
      tableLayoutPanelExplaination.Controls.Add(linkLabelHowTo2, 1, 6);
      tableLayoutPanelExplaination.Controls.Add(labelSecond, 0, 3);
      tableLayoutPanelExplaination.Controls.Add(labelFith, 0, 12);
      tableLayoutPanelExplaination.Controls.Add(growLabelStep1, 1, 0);
      tableLayoutPanelExplaination.Name = "tableLayoutPanelExplaination";
      // 
      // tableLayoutPanelReceipt
      // 
      resources.ApplyResources(tableLayoutPanelReceipt, "tableLayoutPanelReceipt");
      tableLayoutPanelReceipt.Controls.Add(labelReceiptFile, 1, 0);
      tableLayoutPanelReceipt.Controls.Add(buttonSelectReceiptFile, 0, 0);
      tableLayoutPanelReceipt.Name = "tableLayoutPanelReceipt";
      // 
      // labelReceiptFile
      // 
      resources.ApplyResources(labelReceiptFile, "labelReceiptFile");
      labelReceiptFile.ForeColor = SystemColors.InactiveCaption;
      labelReceiptFile.Name = "labelReceiptFile";
      // 
      // buttonSelectReceiptFile
      // 
      resources.ApplyResources(buttonSelectReceiptFile, "buttonSelectReceiptFile");
      buttonSelectReceiptFile.Name = "buttonSelectReceiptFile";
      buttonSelectReceiptFile.UseVisualStyleBackColor = true;
      buttonSelectReceiptFile.Click += new EventHandler(buttonSelectLicenseReceiptFile_Click);
      // 
      // growLabelStep5
      // 
      resources.ApplyResources(growLabelStep5, "growLabelStep5");
      growLabelStep5.Name = "growLabelStep5";
      // 
      // tableLayoutPanel_UpdateFile
      // 
      resources.ApplyResources(tableLayoutPanel_UpdateFile, "tableLayoutPanel_UpdateFile");
      tableLayoutPanel_UpdateFile.Controls.Add(buttonLicenseActivationUpdateOpenFolder, 0, 0);
      tableLayoutPanel_UpdateFile.Name = "tableLayoutPanel_UpdateFile";
      // 
      // buttonLicenseActivationUpdateOpenFolder
      // 
      resources.ApplyResources(buttonLicenseActivationUpdateOpenFolder, "buttonLicenseActivationUpdateOpenFolder");
      buttonLicenseActivationUpdateOpenFolder.Name = "buttonLicenseActivationUpdateOpenFolder";
      buttonLicenseActivationUpdateOpenFolder.UseVisualStyleBackColor = true;
      buttonLicenseActivationUpdateOpenFolder.Click += new EventHandler(buttonExploreToLicenseUpdateFile_Click);
      // 
      // labelFirst
      // 
      resources.ApplyResources(labelFirst, "labelFirst");
      labelFirst.Name = "labelFirst";
      // 
      // growLabelStep4_1
      // 
      resources.ApplyResources(growLabelStep4_1, "growLabelStep4_1");
      growLabelStep4_1.Name = "growLabelStep4_1";
      // 
      // labelForth
      // 
      resources.ApplyResources(labelForth, "labelForth");
      labelForth.Name = "labelForth";
      // 
      // growLabelStep4
      // 
      resources.ApplyResources(growLabelStep4, "growLabelStep4");
      growLabelStep4.Name = "growLabelStep4";
      // 
      // linkLabelHowTo1
      // 
      resources.ApplyResources(linkLabelHowTo1, "linkLabelHowTo1");
      linkLabelHowTo1.Name = "linkLabelHowTo1";
      linkLabelHowTo1.TabStop = true;
      linkLabelHowTo1.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);
      // 
      // growLabelStep2
      // 
      resources.ApplyResources(growLabelStep2, "growLabelStep2");
      growLabelStep2.Name = "growLabelStep2";
      // 
      // tableLayoutPanelActivation
      // 
      resources.ApplyResources(tableLayoutPanelActivation, "tableLayoutPanelActivation");
      tableLayoutPanelActivation.Controls.Add(labelActivationFile, 1, 0);
      tableLayoutPanelActivation.Controls.Add(buttonSelectActivationFile, 0, 0);
      tableLayoutPanelActivation.Name = "tableLayoutPanelActivation";
      // 
      // labelActivationFile
      // 
      resources.ApplyResources(labelActivationFile, "labelActivationFile");
      labelActivationFile.ForeColor = SystemColors.InactiveCaption;
      labelActivationFile.Name = "labelActivationFile";
      // 
      // buttonSelectActivationFile
      // 
      resources.ApplyResources(buttonSelectActivationFile, "buttonSelectActivationFile");
      buttonSelectActivationFile.Name = "buttonSelectActivationFile";
      buttonSelectActivationFile.UseVisualStyleBackColor = true;
      buttonSelectActivationFile.Click += new EventHandler(buttonSelectLicenseActivationFile_Click);
      // 
      // growLabelStep3
      // 
      resources.ApplyResources(growLabelStep3, "growLabelStep3");
      growLabelStep3.Name = "growLabelStep3";
      // 
      // labelThird
      // 
      resources.ApplyResources(labelThird, "labelThird");
      labelThird.Name = "labelThird";
      // 
      // linkLabelHowTo2
      // 
      resources.ApplyResources(linkLabelHowTo2, "linkLabelHowTo2");
      linkLabelHowTo2.Name = "linkLabelHowTo2";
      linkLabelHowTo2.TabStop = true;
      linkLabelHowTo2.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel2_LinkClicked);
      // 
      // labelSecond
      // 
      resources.ApplyResources(labelSecond, "labelSecond");
      labelSecond.Name = "labelSecond";
      // 
      // labelFith
      // 
      resources.ApplyResources(labelFith, "labelFith");
      labelFith.Name = "labelFith";
      // 
      // growLabelStep1
      // 
      resources.ApplyResources(growLabelStep1, "growLabelStep1");
      growLabelStep1.Name = "growLabelStep1";
      // 
      // tableLayoutPanel8
      // 
      resources.ApplyResources(tableLayoutPanel8, "tableLayoutPanel8");
      tableLayoutPanel8.Controls.Add(buttonNext, 1, 0);
      tableLayoutPanel8.Name = "tableLayoutPanel8";
      // 
      // buttonNext
      // 
      resources.ApplyResources(buttonNext, "buttonNext");
      buttonNext.DialogResult = DialogResult.OK;
      buttonNext.Name = "buttonNext";
      buttonNext.Tag = "WIZBTN";
      buttonNext.UseVisualStyleBackColor = true;
      buttonNext.Click += new EventHandler(buttonNext_Click);
      // 
      // labelHeading
      // 
      resources.ApplyResources(labelHeading, "labelHeading");
      labelHeading.ForeColor = SystemColors.HotTrack;
      labelHeading.Name = "labelHeading";
      // 
      // timerCheckReceiptFile
      // 
      timerCheckReceiptFile.Interval = 2000;
      timerCheckReceiptFile.Tick += new EventHandler(timerCheckReceiptFile_Tick_1);
      // 
      // OfflineActivationWizard
      // 
      resources.ApplyResources(this, "$this");
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(tableLayoutPanel1);
      Name = "OfflineActivationWizard";
      ShowInTaskbar = false;
      FormClosing += new FormClosingEventHandler(OfflineActivationWizardPage1_FormClosing);
      SizeChanged += new EventHandler(OfflineActivationWizard_SizeChanged);
      HelpRequested += new HelpEventHandler(OfflineActivationWizard_HelpRequested);
      tableLayoutPanel1.ResumeLayout(false);
      tableLayoutPanel1.PerformLayout();
      tableLayoutPanelExplaination.ResumeLayout(false);
      tableLayoutPanelExplaination.PerformLayout();
      tableLayoutPanelReceipt.ResumeLayout(false);
      tableLayoutPanelReceipt.PerformLayout();
      tableLayoutPanel_UpdateFile.ResumeLayout(false);
      tableLayoutPanel_UpdateFile.PerformLayout();
      tableLayoutPanelActivation.ResumeLayout(false);
      tableLayoutPanelActivation.PerformLayout();
      tableLayoutPanel8.ResumeLayout(false);
      tableLayoutPanel8.PerformLayout();
      ResumeLayout(false);
    }
  }
}
