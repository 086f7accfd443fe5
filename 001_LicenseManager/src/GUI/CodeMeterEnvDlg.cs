using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using LicenseManager.GUIHelper;
using LicenseManager.SharedDuplicates;
using static LicenseManager.GUI.OfflineActivationWizard;
using Resource = SharedResources.Properties.Resources;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Dialog over the license server search list (upper grid) and the containers (lower grid).
    /// ViewModel and Logger must be set before the form is shown, because Load refreshes the list
    /// through the view model and errors are logged.
    /// </summary>
    public class CodeMeterEnvDlg : Form
    {
        private ICodeMeterEnvDlgViewModel _viewModel;
        private ContextMenuStrip contextMenuStrip;
        private Font _lockedContainerFont;
        private IContainer components;
        private Label sepStartSettings;
        private TableLayoutPanel tableLayoutPanelCerticateHeading;
        private Label label2;
        private Label lblLicensesContainer;
        private TableLayoutPanel tableLayoutPanelServerSearchlistHeading;
        private Label lblLicenseServerPLURAL;
        private Timer timerReadCodeMeterEnv;
        private DataGridView dgvContainer;
        private TableLayoutPanel tableLayoutPanelMainForm;
        private TableLayoutPanel tableLayoutPanelMainCommands;
        private Button buttonClose;
        private TableLayoutPanel tableLayoutPanelContainer;
        private TableLayoutPanel tblLowerGrid;
        private ToolStripContainer tscLowerGrid;
        private ToolStrip toolStrip1;
        private ToolStripButton toolBtnServerList;
        private ToolStripButton toolBtnRefreshServer;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolButtonEditServer;
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton2;
        private ToolStripButton toolStripButton3;
        private ToolStripSplitButton toolStripSplitButton1;
        private ToolStripSplitButton toolStripSplitButton2;
        private ToolStripButton toolStripButton4;
        private ToolStripButton toolStripButtonImportCredential;
        private ToolStripButton toolStripButtonImportLIF;
        private ToolStripButton toolStripButtonRemoveContainer;
        private ToolStripButton toolStripButtonReloadContainerList;
        private CheckBox checkBoxBroadcast;
        private ProgressSpinner progressSpinner;
        private TableLayoutPanel tblUpperGrids;
        private TableLayoutPanel tblLeftGrid;
        private ToolStripContainer tscLeftGrid;
        private DataGridView dgvServerSearchlistRegistry;
        private ToolStrip tsLeftGrid;
        private ToolStripButton toolStripButtonUpdateServer;
        private ToolStripButton toolStripButtonAddServer;
        private ToolStripButton toolStripButtonRemoveServer;
        private ToolStripButton toolStripButtonEditServer;
        private ToolStripButton toolStripButtonRemoteUpdateCreate;
        private ToolStripButton toolStripButtonRemoteUpdateImport;

        /// <summary>
        /// Called only on Windows NT. The HRESULT is ignored, and FindInitialFolder treats a null
        /// or empty path as failure.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetKnownFolderPath", CharSet = CharSet.Unicode)]
        static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);

        /// <summary>
        /// Gets or sets a value indicating whether the search list is updating.
        /// </summary>
        private bool UpdateSearchListInProgress { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the search list controls are being updated.
        /// </summary>
        private bool EnableDisableSearchListControlsInProgress { get; set; }

        /// <summary>
        /// Gets or sets binding source of search list.
        /// </summary>
        /// <remarks>
        /// Must not be readonly.
        /// </remarks>
        private BindingSource LicenseServerSearchListBindingSource { get; set; } = new BindingSource();

        /// <summary>
        /// Gets or sets binding source of container list.
        /// </summary>
        /// <remarks>
        /// Must not be readonly.
        /// </remarks>
        private BindingSource ContainerBindingSource { get; set; } = new BindingSource();

        /// <summary>
        /// The dialog setting
        /// </summary>
        private readonly DialogSettings _dialogSettings = new DialogSettings();

        public Logger Logger { get; set; }

        private string Language { get; }

        private ProductName Product { get; }

        public CodeMeterEnvDlg(string languageCode, ProductName product)
        {
            Language = languageCode;
            Product = product;
            // ApplyResources in InitializeComponent reads the current UI culture, so the culture
            // is set first. The texts set afterwards override the resource texts and need the
            // created controls.
            Misc.SetCultureInfo(languageCode);
            // must be called after setting the culture in form.
            InitializeComponent();
            // Set texts from SharedResource.
            SetControlTextsFromSharedResourcesForTranslation();
        }

        // Set texts from SharedResource.
        private void SetControlTextsFromSharedResourcesForTranslation()
        {
            Text = Resource.CodeMeterEnvDialog_Heading;

            lblLicenseServerPLURAL.Text = Resource.CodeMeterEnvDialog_Label_LicenseServer;
            checkBoxBroadcast.Text = Resource.CodeMeterEnvDialog_CheckBox_Broadcast;
            lblLicensesContainer.Text = Resource.CodeMeterEnvDialog_Label_LicensesContainer;
            buttonClose.Text = Resource.CommonControls_Button_Close;

            toolStripButtonUpdateServer.ToolTipText = Resource.CodeMeterEnvDialog_Button_UpdateServer;
            toolStripButtonAddServer.ToolTipText = Resource.CodeMeterEnvDialog_Button_AddServer;
            toolStripButtonRemoveServer.ToolTipText = Resource.CodeMeterEnvDialog_Button_RemoveServer;
            toolStripButtonEditServer.ToolTipText = Resource.CodeMeterEnvDialog_Button_EditServer;

            toolStripButtonReloadContainerList.ToolTipText = Resource.CodeMeterEnvDialog_Button_ReloadContainerList;
            toolStripButtonImportCredential.ToolTipText = Resource.CodeMeterEnvDialog_Button_ImportCredential;
            toolStripButtonImportLIF.ToolTipText = Resource.CodeMeterEnvDialog_Button_ImportLIF;
            toolStripButtonRemoveContainer.ToolTipText = Resource.CodeMeterEnvDialog_Button_RemoveContainer;
            toolStripButtonRemoteUpdateCreate.ToolTipText = Resource.CodeMeterEnvDialog_Button_RemoteUpdateCreate;
            toolStripButtonRemoteUpdateImport.ToolTipText = Resource.CodeMeterEnvDialog_Button_RemoteUpdateImport;
        }

        // Store/ restore location and size to  or from settings (register).
        private void StoreDialogSettingsToSettings()
        {
            _dialogSettings.Update(this);
            // Uses the same key as RestoreDialogSettingsFromSettings. Renaming one of them loses
            // the saved position and size.
            _dialogSettings.WriteToRegistry("DialogSettings_CodeMeterEnv");
        }

        private void RestoreDialogSettingsFromSettings()
        {
            try
            {
                _dialogSettings.ReadFromRegistry("DialogSettings_CodeMeterEnv");

                if (_dialogSettings.Width == 0)
                {
                    // Save settings never done, open in the middle of parent form.
                    CenterToParent();
                    return;
                }

                _dialogSettings.ApplySettings(this);
                _dialogSettings.ApplyLocationAndSize(this);
            }
            catch (Exception)
            {
                // Error while reading the settings, use default
            }
        }

        internal ICodeMeterEnvDlgViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                // Columns are looked up by ContainerInfo property names. Renaming Name, Serial or
                // Type gives a null column here.
                ContainerBindingSource.DataSource = _viewModel.Model.ContainerInfos;
                dgvContainer.DataSource = ContainerBindingSource;
                dgvContainer.Columns[nameof(ContainerInfo.Name)].HeaderText = Resource.DataGridViewHeading_ContainerName;
                dgvContainer.Columns[nameof(ContainerInfo.Serial)].HeaderText = Resource.DataGridViewHeading_SerialNumber;
                dgvContainer.Columns[nameof(ContainerInfo.Type)].HeaderText = Resource.DataGridViewHeading_license_type;
                LicenseServerSearchListBindingSource.DataSource = _viewModel.Model.ServerSearchListEntries;
                this.dgvServerSearchlistRegistry.DataSource = this.LicenseServerSearchListBindingSource;
            }
        }

        private void InterpolateToolStripButtons()
        {
            ScaleDPI scaleDPI = new ScaleDPI(this);
            // Runs on every handle creation, so a recreated handle gets its images again at the
            // scaled size.
            Size size = scaleDPI.Scale(new Size(20, 20));

            // Toolstrip container search
            toolStripButtonReloadContainerList.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resource>("loupe_20"), size);

            // Toolstrip container operations
            toolStripButtonImportCredential.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resource>("credentials_20"), size);
            toolStripButtonImportLIF.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resource>("softcontainer_20"), size);
            toolStripButtonRemoveContainer.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resource>("minus_20"), size);
            toolStripButtonRemoteUpdateCreate.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resource>("import_file_20"), size);
            toolStripButtonRemoteUpdateImport.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resource>("export_file_20"), size);

            // Toolstrip server list operations
            toolStripButtonUpdateServer.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resource>("loupe_20"), size);
            toolStripButtonAddServer.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resource>("plus_20"), size);
            toolStripButtonRemoveServer.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resource>("minus_20"), size);
            toolStripButtonEditServer.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resource>("edit_black_20"), size);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Form.HandleCreated" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            InterpolateToolStripButtons();
        }

        /// <summary>
        /// Handles the cmu32 operation exception.
        /// </summary>
        /// <param name="ex">Cmu32OperationException containing outputs from cmu32 call.</param>
        private void HandleException(Cmu32OperationException ex)
        {
            LogStdOutAndStdError(ex.Message, ex.StdOut, ex.StdError);

            // The shown text prefers StdOut, then StdError, then Message. All three are logged
            // first.
            string message = ex.Message;

            if (!string.IsNullOrEmpty(ex.StdError))
            {
                message = ex.StdError;
            }

            if (!string.IsNullOrEmpty(ex.StdOut))
            {
                message = ex.StdOut;
            }

            Misc.ShowMessageBoxWithOwner(this, message, Resource.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
        }

        public void RemoveCredentialsOrContainer()
        {
            // The grid selects one row at most, so this returns only when nothing is selected.
            if (dgvContainer.SelectedRows.Count != 1)
            {
                return;
            }

            int rowID = dgvContainer.Rows.GetFirstRow(DataGridViewElementStates.Selected);
            // The grid row index is used as the binding source index.
            ContainerInfo containerInfo = (ContainerInfo)ContainerBindingSource[rowID];

            try
            {
                // if container is softcontainer with validated license - then ask
                if (containerInfo.IsSoftContainer)
                {
                    if (containerInfo.IsSoftContainerBorrowing)
                    {
                        if (MessageBox.Show(this.Owner, Resource.CmEnvRemoveBorrowContainerWarning, Resource.MsgBoxCaption_Std, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            this.Logger.Info($@"User canceled operation to delete: {containerInfo.Serial}");
                            return;
                        }

                        this.Logger.Info($@"RemoveBorrowingContainer by hand and intended: {containerInfo.Serial}");
                    }
                    else if (containerInfo.IsDemoSoftContainer)
                    {
                        if (MessageBox.Show(this.Owner, Resource.CmEnvRemoveDemoContainerWarning, Resource.MsgBoxCaption_Std, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            this.Logger.Info($@"User canceled operation to delete: {containerInfo.Serial}");
                            return;
                        }

                        this.Logger.Info($@"RemoveDemoContainer by hand and intended: {containerInfo.Serial}");
                    }
                    else if (CmManager.FindCmLicenseFromContainer(new CmContainer(containerInfo.Serial), false, 6000459u).Count(licenseInfo => licenseInfo.ProductCode != 900000000u) > 0)
                    {
                        string warning = string.Format(Resource.CmEnvRemoveSoftContainerWarning, containerInfo.Serial);
                        this.Logger?.Info(warning);

                        if (MessageBox.Show(this.Owner, warning, Resource.MsgBoxCaption_Std, MessageBoxButtons.YesNo, MessageBoxIcon.Error) != DialogResult.Yes)
                        {
                            this.Logger.Info($@"User canceled operation to delete: {containerInfo.Serial}");
                            return;
                        }

                        this.Logger.Info($@"RemoveContainer by hand and intended :{containerInfo.Serial}");
                    }
                }

                string stdOut;
                string stdError;
                // A non-zero result is only logged. A message appears only for a
                // Cmu32OperationException.
                if (this._viewModel.RemoveCredentialsOrSoftdongle(containerInfo, out stdOut, out stdError) != 0)
                {
                    this.LogStdOutAndStdError($@"RemoveCredentialsOrSoftContainer by hand and intended: {containerInfo.Serial}", stdOut, stdError);
                }
            }
            catch (Cmu32OperationException ex)
            {
                this.HandleException(ex);
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            RemoveCredentialsOrContainer();
        }

        private void contextFunctionRemoveSoftcontainer(object sender, EventArgs e)
        {
            RemoveCredentialsOrContainer();
        }

        private void contextFunctionRemoveCredentials(object sender, EventArgs e)
        {
            RemoveCredentialsOrContainer();
        }

        private void contextFunctionCreateRaC(object sender, EventArgs e)
        {
            this.CreateContextFile();
        }

        private void contextFunctionRemoveServer(object sender, EventArgs e)
        {
            this.toolStripButtonRemoveServer_Click(sender, e);
        }

        private void contextFunctionEditServer(object sender, EventArgs e)
        {
            this.toolStripButtonEditServer_Click(sender, e);
        }

        /// <summary>
        /// Asks for a folder, starting at the last one saved. On OK the choice is saved and
        /// returned. On cancel, aborted stays true and the Downloads or temp folder is returned.
        /// </summary>
        public static string GetFolder(string heading, out bool aborted)
        {
            aborted = true;
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = heading;
            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.SelectedPath = CommonDialogs.Properties.Settings.Default.Folder_Path;
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                aborted = false;
                if (!string.IsNullOrEmpty(CommonDialogs.Properties.Settings.Default.Folder_Path))
                {
                    CommonDialogs.Properties.Settings.Default.Folder_Path = folderBrowserDialog.SelectedPath;
                }

                {
                    CommonDialogs.Properties.Settings.Default.Folder_Path = folderBrowserDialog.SelectedPath;
                    CommonDialogs.Properties.Settings.Default.Save();
                    return folderBrowserDialog.SelectedPath;
                }
            }

            return FindInitialFolder();
        }

        private void CreateContextFile()
        {
            if (dgvContainer.SelectedRows.Count != 1)
            {
                return;
            }

            int rowID = dgvContainer.Rows.GetFirstRow(DataGridViewElementStates.Selected);
            ContainerInfo containerInfo = (ContainerInfo)ContainerBindingSource[rowID];
            string folder = GetFolder(Resource.CodeMeterEnv_BrowsFolder_For_RaC, out bool aborted);
            if (aborted)
            {
                return;
            }

            try
            {
                // Every reported file must exist afterwards. A single missing file shows the error
                // instead of the success message, and an empty list counts as success.
                this._viewModel.CreateContextFile(containerInfo: containerInfo, folder: folder, out List<string> raUAndRaRFiles);
                foreach (string file in raUAndRaRFiles)
                {
                    if (!File.Exists(file))
                    {
                        Misc.ShowMessageBoxWithOwner(this, Resource.CodeMeterEnv_LicenseUpdateReceiptRequestError, Resource.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
                        return;
                    }
                }

                Misc.ShowMessageBoxWithOwner(this, Resource.CodeMeterEnv_LicenseUpdateReceiptRequestSuccess, Resource.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
            }
            catch (Cmu32OperationException ex)
            {
                HandleException(ex);
            }
        }

        private void EnableSelectionDependentButtons_Container(bool singleSelection, bool isCMCloudContainer, bool isSoftContainer, bool isLocked)
        {
            this.SuspendLayout();

            bool hasValidSelection = singleSelection;
            // A hardware container is one that is neither cloud nor soft. Update and receipt files
            // are offered for unlocked soft and hardware containers; removal only for cloud and
            // soft ones.
            bool isHardWareContainer = !isCMCloudContainer && !isSoftContainer;

            // is update or receipt allowed?
            this.toolStripButtonRemoteUpdateCreate.Enabled = !isLocked && hasValidSelection && (isSoftContainer || isHardWareContainer);

            // is delete allowed?
            this.toolStripButtonRemoveContainer.Enabled = hasValidSelection && (isCMCloudContainer || isSoftContainer);
            this.toolStripButtonRemoveContainer.ToolTipText = Resource.CmEnvRemoveContainerOrCredentials;

            // The soft container tooltip is set last, so it wins if both flags are set.
            if (isCMCloudContainer)
            {
                this.toolStripButtonRemoveContainer.ToolTipText = Resource.CmEnvRemoveCredentials;
            }

            if (isSoftContainer)
            {
                this.toolStripButtonRemoveContainer.ToolTipText = Resource.CmEnvRemoveContainer;
            }

            this.ResumeLayout();
        }

        private void SetSelectionDependentButtonStatus_Container()
        {
            this.SuspendLayout();

            bool hasSelectedRow = this.dgvContainer.SelectedRows.Count == 1;
            // DataBoundItem is the ContainerInfo behind the row. When nothing is selected both
            // buttons end up disabled.
            ContainerInfo containerInfo = hasSelectedRow ? (ContainerInfo)this.dgvContainer.SelectedRows[0].DataBoundItem : null;
            bool isCloudContainer = false;
            bool isSoftContainer = false;
            bool isLocked = false;

            if (containerInfo != null)
            {
                isLocked = containerInfo.IsLocked();
                isSoftContainer = containerInfo.IsSoftContainer;
                isCloudContainer = containerInfo.IsCloudContainer;
            }

            this.EnableSelectionDependentButtons_Container(hasSelectedRow, isCloudContainer, isSoftContainer, isLocked);

            this.ResumeLayout();
        }

        private void dgvContainer_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            SetSelectionDependentButtonStatus_Container();
        }

        private void buttonAddServer_Click(object sender, EventArgs e)
        {
            this._viewModel.OpenWebAdminServerSearchlist();
        }

        protected bool GetFilename(out string filename, out ImportEnum importtype, DragEventArgs e)
        {
            bool ret = false;

            filename = String.Empty;
            importtype = ImportEnum.Unknown;

            // Only drags that allow Copy are accepted, and the single path comes from "FileNameW".
            // Extensions are compared lower-cased, so "A.WBC" counts as a credential. Any other
            // extension returns false.
            if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                if (e.Data.GetData("FileNameW") is Array data)
                {
                    if (data.Length == 1 && data.GetValue(0) is String)
                    {
                        filename = ((String[])data)[0];
                        String ext = Path.GetExtension(filename).ToLowerInvariant();
                        if (ext == ".wibucmrau")
                        {
                            importtype = ImportEnum.UpdateOrReceipt;
                            ret = true;
                        }
                        if (ext == ".wibucmlif")
                        {
                            importtype = ImportEnum.Container;
                            ret = true;
                        }
                        if (ext == ".wbc")
                        {
                            importtype = ImportEnum.Credential;
                            ret = true;
                        }
                    }
                }
            }
            return (ret);
        }

        private void CodeMeterEnvDlg_DragEnter(object sender, DragEventArgs e)
        {
            // Any file drop is accepted here. Count and type are checked on drop, so the user gets
            // a message instead of a refused cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
        }

        private void CodeMeterEnvDlg_DragDrop(object sender, DragEventArgs e)
        {
            // More than one file is refused before the type is looked at.
            if (((string[])e.Data.GetData(DataFormats.FileDrop)).Length != 1)
            {
                Misc.ShowMessageBoxWithOwner(this, Resource.ImportFile_DragDropError_NumberOfFiles, Resource.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
                return;
            }

            if (!GetFilename(out string filename, out ImportEnum importtype, e))
            {
                Misc.ShowMessageBoxWithOwner(this, Resource.ImportFile_DragDropError_WrongFileType, Resource.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
                return;
            }

            // Credentials and containers use the same import and differ only in the success text.
            // The last branch handles UpdateOrReceipt, since GetFilename returns false for
            // Unknown.
            if (importtype == ImportEnum.Credential)
            {
                try
                {
                    this._viewModel.ImportCredentialsOrSoftDongle(filename);
                    Misc.ShowMessageBoxWithOwner(this, Resource.ImportFile_Success_Credentials, Resource.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
                }
                catch (Cmu32OperationException ex)
                {
                    HandleException(ex);
                }
            }
            else if (importtype == ImportEnum.Container)
            {
                try
                {
                    _viewModel.ImportCredentialsOrSoftDongle(filename);
                    Misc.ShowMessageBoxWithOwner(this, Resource.ImportFile_Success_Container, Resource.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
                }
                catch (Cmu32OperationException ex)
                {
                    HandleException(ex);
                }
            }
            else
            {
                try
                {
                    this._viewModel.ImportRaU(filename, importtype, out string stdOut, out string stdError);
                    Misc.ShowMessageBoxWithOwner(this, Resource.ImportFile_Success_RaC_Update, Resource.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
                }
                catch (Cmu32OperationException ex)
                {
                    HandleException(ex);
                }
            }
        }

        private void ButtonImportFileWorker(string filter, string successMessage)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = filter,
                FilterIndex = 0,
                RestoreDirectory = true
            };
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    this._viewModel.ImportCredentialsOrSoftDongle(openFileDialog.FileName);
                    Misc.ShowMessageBoxWithOwner(this, successMessage, Resource.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
                }
                catch (Cmu32OperationException ex)
                {
                    HandleException(ex);
                }
            }
        }

        private void buttonImportCredentials_Click(object sender, EventArgs e)
        {
            this.ButtonImportFileWorker(Resource.FileOpenDialogFilterCmCloudCredentials, Resource.ImportFile_Success_Credentials);
        }

        private void buttonImportContainer_Click(object sender, EventArgs e)
        {
            this.ButtonImportFileWorker(Resource.FileOpenDialogFilterContainer, Resource.ImportFile_Success_Container);
        }

        private void EnableDisableProggressSpinner(bool enabled)
        {
            this.progressSpinner.Visible = enabled;
        }

        private void EnableDisableSearchListControls()
        {
            this.SuspendLayout();

            // While this flag is set, checkBoxBroadcast_CheckedChanged ignores the Checked value
            // assigned further down instead of writing it back as a broadcast entry.
            this.EnableDisableSearchListControlsInProgress = true;

            this.buttonClose.Enabled = !this.UpdateSearchListInProgress;

            this.toolStripButtonUpdateServer.Enabled = !this.UpdateSearchListInProgress;
            this.toolStripButtonAddServer.Enabled = !this.UpdateSearchListInProgress;
            this.toolStripButtonRemoveServer.Enabled = !this.UpdateSearchListInProgress;
            this.toolStripButtonEditServer.Enabled = !this.UpdateSearchListInProgress;

            this.checkBoxBroadcast.Enabled = !this.UpdateSearchListInProgress;

            // During a refresh every control, Close included, stays disabled and the selection is
            // not read, since the list is being replaced.
            if (this.UpdateSearchListInProgress)
            {
                this.ResumeLayout();
                this.EnableDisableSearchListControlsInProgress = false;

                // Start spinner
                this.EnableDisableProggressSpinner(true);
                return;
            }

            // Stop spinner
            this.EnableDisableProggressSpinner(false);
            this.buttonClose.Enabled = true;

            // The grid selects one row at most. The row's own Selected flag is read, because Mono
            // raises RowStateChanged before it updates SelectedRows.
            int position;
            ServerSearchListInfo serverEntry = this.GetSelectedServerListEntry(out position);
            bool hasSelectedRow = serverEntry != null;
            bool isRegistryServerEntry = false;
            bool isBroadCast = false;
            if (hasSelectedRow)
            {
                if (serverEntry.RegistryEntry)
                {
                    isRegistryServerEntry = true;
                }

                if (serverEntry.IsBroadcastEntry)
                {
                    isBroadCast = true;
                }
            }

            // Remove needs a registry entry. Edit also excludes the broadcast entry.
            this.toolStripButtonRemoveServer.Enabled = hasSelectedRow && isRegistryServerEntry;
            this.toolStripButtonEditServer.Enabled = hasSelectedRow && isRegistryServerEntry && !isBroadCast;

            // This is set from code and reflects the entry the view model reports after each
            // refresh.
            this.checkBoxBroadcast.Checked = this._viewModel.HasBroadcastEntry();

            this.EnableDisableSearchListControlsInProgress = false;

            this.ResumeLayout();
        }

        private void dgvGridServerSearchlistRegistry_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            EnableDisableSearchListControls();
        }

        private ServerSearchListInfo GetSelectedServerListEntry(out int position)
        {
            // No selected row gives null and position -1. A row that the list no longer holds gives
            // null too: Mono selects rows while it removes one, before the grid drops it.
            position = this.dgvServerSearchlistRegistry.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Selected)?.Index ?? -1;
            return position < 0 || position >= this.LicenseServerSearchListBindingSource.Count ? null : this._viewModel.GetEntryServerRegistryInfo(position);
        }

        /// <summary>
        /// A negative position does nothing. With decPosition the row above is chosen, clamped to
        /// 0: removing row 3 selects row 2, and removing row 0 selects row 0. A position past the
        /// last row leaves nothing selected.
        /// </summary>
        private void SetServerListEntrySelection(int position, bool decPosition)
        {
            if (position < 0)
            {
                return;
            }

            if (decPosition)
            {
                position--;
                if (position < 0)
                {
                    position = 0;
                }
            }

            this.dgvServerSearchlistRegistry.ClearSelection();
            if (position < this.dgvServerSearchlistRegistry.RowCount)
            {
                this.dgvServerSearchlistRegistry.Rows[position].Selected = true;
            }
        }

        private void CodeMeterEnvDlg_Load(object sender, EventArgs e)
        {
            this.RestoreDialogSettingsFromSettings();

            this.dgvServerSearchlistRegistry.StretchLastColumn();

            // Not awaited: Load returns while the refresh runs. The search list controls stay
            // disabled and closing is refused until it ends.
            this.RefreshServerSearchList();

            this.EnableDisableSearchListControls();
        }

        private void toolStripButtonAddServer_Click(object sender, EventArgs e)
        {
            using CodeMeterServerEditInsertForm addWindow = new CodeMeterServerEditInsertForm(this.Logger);
            if (addWindow.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            this.EnableDisableProggressSpinner(true);

            string newIpAddr = addWindow.IpAdressOrServerName;

            // The view model gets the selected row's index, or the row count when no row is
            // selected.
            int lenSelected = this.dgvServerSearchlistRegistry.Rows.GetRowCount(DataGridViewElementStates.Selected);
            int position = this.dgvServerSearchlistRegistry.Rows.Count;
            if (lenSelected > 0)
            {
                position = this.dgvServerSearchlistRegistry.SelectedRows[0].Index;
            }

            ServerSearchListInfo.Status status;

            string stdOut;
            string stdError;
            if (!this._viewModel.AddEntryServerRegistryInfo(position, newIpAddr, out status, out stdOut, out stdError))
            {
                string msg;
                switch (status)
                {
                    case ServerSearchListInfo.Status.Exists:
                        msg = Resource.CodeMeterEnv_LicenseServerExists;
                        break;

                    case ServerSearchListInfo.Status.InvalidName:
                        msg = Resource.CodeMeterEnv_LicenseServerInvalidName;
                        break;

                    default:
                        msg = Resource.CodeMeterEnv_LicenseServerUnknownError;
                        break;
                }

                this.EnableDisableProggressSpinner(false);
                this.LogStdOutAndStdError("AddEntryServerRegistryInfo", stdOut, stdError);

                Misc.ShowMessageBoxWithOwner(this, msg, Resource.MsgBoxCaption_Std, MessageBoxIcon.Error, this.Logger);
                return;
            }

            this.SetServerListEntrySelection(position, false);

            this.RefreshServerSearchList();
        }

        private Task RefreshServerSearchList()
        {
            return RefreshServerSearchListAsync();
        }

        private async Task RefreshServerSearchListAsync()
        {
            // The await resumes on the UI thread through the WinForms synchronization context, so
            // controls can be set after it. Errors are only logged, so the flag is always cleared
            // again.
            this.UpdateSearchListInProgress = true;
            this.EnableDisableSearchListControls();
            try
            {
                await this._viewModel.RefreshServerSearchList(default);
            }
            catch (Exception ex)
            {
                this.Logger.Info("RefreshServerSearchList failed: " + ex.Message);
            }

            this.UpdateSearchListInProgress = false;
            this.EnableDisableSearchListControls();
        }

        private void toolStripButtonRemoveServer_Click(object sender, EventArgs e)
        {
            int position;
            ServerSearchListInfo entry = this.GetSelectedServerListEntry(out position);
            if (!entry.RegistryEntry)
            {
                Misc.ShowMessageBoxWithOwner(this, Resource.CodeMeterEnv_LicenseServerNotExistsDelete, Resource.MsgBoxCaption_Std, MessageBoxIcon.Information, this.Logger);
                return;
            }

            this.EnableDisableProggressSpinner(true);

            string stdOut;
            string stdError;
            this._viewModel.RemoveEntryServerRegistryInfo(position, out stdOut, out stdError);

            this.LogStdOutAndStdError("RemoveEntryServerRegistryInfo", stdOut, stdError);

            // Selects the row above the removed one before the list is reloaded.
            this.SetServerListEntrySelection(position, decPosition: true);
            this.RefreshServerSearchList();
        }

        private void toolStripButtonEditServer_Click(object sender, EventArgs e)
        {
            int position;
            ServerSearchListInfo entry = this.GetSelectedServerListEntry(out position);
            if (!entry.RegistryEntry)
            {
                Misc.ShowMessageBoxWithOwner(this, Resource.CodeMeterEnv_LicenseServerNotExistsEdit, Resource.MsgBoxCaption_Std, MessageBoxIcon.Information, this.Logger);
                return;
            }

            if (entry.IsBroadcastEntry)
            {
                Misc.ShowMessageBoxWithOwner(this, Resource.CodeMeterEnv_LicenseServerBroadcastEditDeny, Resource.MsgBoxCaption_Std, MessageBoxIcon.Information, this.Logger);
                return;
            }

            using CodeMeterServerEditInsertForm editWindow = new CodeMeterServerEditInsertForm(entry.Name, this.Logger);
            if (editWindow.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            this.EnableDisableProggressSpinner(true);

            string newIpAddr = editWindow.IpAdressOrServerName;

            ServerSearchListInfo.Status status;
            string stdOut;
            string stdError;
            if (!this._viewModel.EditEntryServerRegistryInfo(position, newIpAddr, out status, out stdOut, out stdError))
            {
                // Status Exists shows no message. Every failure is logged and stops the spinner.
                if (status != ServerSearchListInfo.Status.Exists)
                {
                    if (status == ServerSearchListInfo.Status.InvalidName)
                    {
                        Misc.ShowMessageBoxWithOwner(this, Resource.CodeMeterEnv_LicenseServerInvalidName, Resource.MsgBoxCaption_Std, MessageBoxIcon.Error, this.Logger);
                    }
                    else
                    {
                        Misc.ShowMessageBoxWithOwner(this, Resource.CodeMeterEnv_LicenseServerUnknownError, Resource.MsgBoxCaption_Std, MessageBoxIcon.Error, this.Logger);
                    }
                }

                this.LogStdOutAndStdError("EditEntryServerRegistryInfo", stdOut, stdError);
                this.EnableDisableProggressSpinner(false);

                return;
            }

            this.SetServerListEntrySelection(position, false);
            this.RefreshServerSearchList();
        }

        private void CodeMeterEnvDlg_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            FrmLicenseDialog.OpenOnlineHelp(Language, Product.InternName);
        }

        private void CodeMeterEnvDlg_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            FrmLicenseDialog.OpenOnlineHelp(Language, Product.InternName);
        }

        private void dgvServerSearchlistRegistry_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            try
            {
                // Row -1 is the header. Exceptions from the view model are dropped, so a tooltip
                // request cannot break the grid.
                if (e.RowIndex > -1)
                {
                    e.ToolTipText = this._viewModel.GetToolTipForRowServerRegistryInfo(e.RowIndex);
                }
            }
            catch (Exception)
            {
            }
        }

        private void dgvContainer_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // paint it in red if container is locked
            if (_viewModel.IsContainerFromRowLocked(e.RowIndex))
            {
                // The italic font is made once from the first locked cell's font and reused for
                // all later cells.
                e.CellStyle.Font = _lockedContainerFont ??= new Font(e.CellStyle.Font, FontStyle.Italic);
                e.CellStyle.ForeColor = Color.Red;
            }
        }

        private void toolStripButtonReloadContainerList_Click(object sender, EventArgs e)
        {
            this._viewModel.RefreshContainerList();
        }

        private void CodeMeterEnvDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.StoreDialogSettingsToSettings();
        }

        private void LogStdOutAndStdError(string message, string stdOut, string stdError)
        {
            if (!string.IsNullOrEmpty(message))
            {
                this.Logger.Info(message);
            }

            if (!string.IsNullOrEmpty(stdError))
            {
                this.Logger.Info("Details stdError:" + stdError);
            }
            if (!string.IsNullOrEmpty(stdOut))
            {
                this.Logger.Info("Details stdOut:" + stdOut);
            }
        }

        private void checkBoxBroadcast_CheckedChanged(object sender, EventArgs e)
        {
            if (this.EnableDisableSearchListControlsInProgress)
            {
                return;
            }

            this.EnableDisableProggressSpinner(true);

            bool enable = this.checkBoxBroadcast.Checked;

            string stdOut;
            string stdError;
            // A non-zero result is only logged. The list reloads either way, and the reload sets
            // the box from the entry that actually exists.
            if (this._viewModel.SetBroadcastEntry(enable, out stdOut, out stdError) != 0)
            {
                this.LogStdOutAndStdError("SetBroadcastEntry", stdOut, stdError);
            }

            this.RefreshServerSearchList();
        }

        private void toolStripButtonUpdateServer_Click(object sender, EventArgs e)
        {
            this.RefreshServerSearchList();
        }

        private void CodeMeterEnvDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while a refresh runs, because its continuation still sets
            // controls.
            e.Cancel = this.UpdateSearchListInProgress;
        }

        private void toolStripButtonRemoteUpdateCreate_Click(object sender, EventArgs e)
        {
            this.CreateContextFile();
        }

        private void toolStripButtonRemoteUpdateImport_Click(object sender, EventArgs e)
        {
            this.ImportRaCFileWorker();
        }

        private void ImportRaCFileWorker()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = Resource.FileOpenDialogFilterLicenseUpdateFiles,
                FilterIndex = 0,
                RestoreDirectory = true
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Files picked here always import as Update, while a dropped .wibucmrau file
                    // goes in as UpdateOrReceipt.
                    this._viewModel.ImportRaU(openFileDialog.FileName, ImportEnum.Update, out string stdOut, out string stdError);
                    this.LogStdOutAndStdError(nameof(ImportRaCFileWorker), stdOut, stdError);
                    Misc.ShowMessageBoxWithOwner(this, Resource.ImportFile_Success_RaC_Update, Resource.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
                }
                catch (Cmu32OperationException ex)
                {
                    HandleException(ex);
                }
            }
        }

        public static string FindInitialFolder()
        {
            string pathWithEnv;
            // On Windows this is the Downloads known folder, read through shell32.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SHGetKnownFolderPath(KnownFolder.Downloads, 0, IntPtr.Zero, out pathWithEnv);
            else // No shell32 under Mono: the usual Downloads folder in the home directory stands in.
                pathWithEnv = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            var initialDirectory = pathWithEnv;
            // A null or empty path falls back to the temp folder.
            if (string.IsNullOrEmpty(pathWithEnv))
            {
                initialDirectory = Path.GetTempPath();
            }

            return initialDirectory;
        }

        private void dgvContainer_CellContextMenuStripNeeded(object sender, DataGridViewCellContextMenuStripNeededEventArgs e)
        {
            // Row header cells, in column -1, get no menu.
            if (e.ColumnIndex < 0)
            {
                return;
            }

            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                // A right-click first selects the row under the cursor, so the menu and its
                // actions refer to that row.
                dgvContainer.Rows[e.RowIndex].Selected = true;
            }

            ContainerInfo containerInfo = dgvContainer.SelectedRows.Count == 1 ? (ContainerInfo)dgvContainer.SelectedRows[0].DataBoundItem : null;
            bool cmCloudContainer = false;
            bool isSoftContainer = false;
            if (containerInfo != null)
            {
                isSoftContainer = containerInfo.IsSoftContainer;
                cmCloudContainer = containerInfo.IsCloudContainer;
            }

            // One menu field serves both grids. The previous menu is disposed each time a new one
            // is built.
            this.contextMenuStrip?.Dispose();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();

            if (isSoftContainer)
            {
                // item: remove soft container
                this.contextMenuStrip.Items.Add(Resource.CmEnvRemoveContainer);
                int position = this.contextMenuStrip.Items.Count - 1;
                this.contextMenuStrip.Items[position].Click += new EventHandler(this.contextFunctionRemoveSoftcontainer);
            }
            else if (cmCloudContainer)
            {
                this.contextMenuStrip.Items.Add(Resource.CmEnvRemoveCredentials);
                int position = this.contextMenuStrip.Items.Count - 1;
                this.contextMenuStrip.Items[position].Click += new EventHandler(this.contextFunctionRemoveCredentials);
            }

            // Cloud credentials get no file items. Both file items run the same CreateContextFile.
            if (!cmCloudContainer)
            {
                // item: create license update request file
                this.contextMenuStrip.Items.Add(Resource.CodeMeterEnvDialog_Button_RemoteUpdateCreateActivationFile);
                int position = this.contextMenuStrip.Items.Count - 1;
                this.contextMenuStrip.Items[position].Click += new EventHandler(this.contextFunctionCreateRaC);

                // item: create receipt request file
                this.contextMenuStrip.Items.Add(Resource.CodeMeterEnvDialog_Button_RemoteUpdateCreateReceiptFile);
                // position + 1 is the receipt item just added.
                this.contextMenuStrip.Items[position + 1].Click += new EventHandler(this.contextFunctionCreateRaC);
            }

            e.ContextMenuStrip = this.contextMenuStrip;
        }

        private void dgvServerSearchlistRegistry_CellContextMenuStripNeeded(object sender, DataGridViewCellContextMenuStripNeededEventArgs e)
        {
            if (e.ColumnIndex < 0)
            {
                return;
            }

            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                this.dgvServerSearchlistRegistry.Rows[e.RowIndex].Selected = true;
            }

            // A menu is built only for a single selected row; otherwise none is shown.
            if (this.dgvServerSearchlistRegistry.SelectedRows.Count == 1)
            {
                this.contextMenuStrip?.Dispose();
                this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();

                int position;
                ServerSearchListInfo entry = this.GetSelectedServerListEntry(out position);
                if (entry.RegistryEntry)
                {
                    this.contextMenuStrip.Items.Add(Resource.CodeMeterEnvDialog_Button_RemoveServer);
                    position = this.contextMenuStrip.Items.Count - 1;
                    this.contextMenuStrip.Items[position].Click += new EventHandler(this.contextFunctionRemoveServer);
                }

                if (entry.RegistryEntry && !entry.IsBroadcastEntry)
                {
                    this.contextMenuStrip.Items.Add(Resource.CodeMeterEnvDialog_Button_EditServer);
                    position = this.contextMenuStrip.Items.Count - 1;
                    this.contextMenuStrip.Items[position].Click += new EventHandler(this.contextFunctionEditServer);
                }

                e.ContextMenuStrip = this.contextMenuStrip;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle cellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CodeMeterEnvDlg));
            System.Windows.Forms.DataGridViewCellStyle cellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.tscLowerGrid = new System.Windows.Forms.ToolStripContainer();
            this.dgvContainer = new System.Windows.Forms.DataGridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonReloadContainerList = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonImportCredential = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonImportLIF = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRemoveContainer = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRemoteUpdateCreate = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRemoteUpdateImport = new System.Windows.Forms.ToolStripButton();
            this.tscLeftGrid = new System.Windows.Forms.ToolStripContainer();
            this.progressSpinner = new LicenseManager.SharedDuplicates.ProgressSpinner();
            this.dgvServerSearchlistRegistry = new System.Windows.Forms.DataGridView();
            this.tsLeftGrid = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonUpdateServer = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonAddServer = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRemoveServer = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonEditServer = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSplitButton1 = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripSplitButton2 = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolBtnServerList = new System.Windows.Forms.ToolStripButton();
            this.toolBtnRefreshServer = new System.Windows.Forms.ToolStripButton();
            this.sepStartSettings = new System.Windows.Forms.Label();
            this.tableLayoutPanelCerticateHeading = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.lblLicensesContainer = new System.Windows.Forms.Label();
            this.tableLayoutPanelServerSearchlistHeading = new System.Windows.Forms.TableLayoutPanel();
            this.lblLicenseServerPLURAL = new System.Windows.Forms.Label();
            this.timerReadCodeMeterEnv = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanelMainForm = new System.Windows.Forms.TableLayoutPanel();
            this.checkBoxBroadcast = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanelMainCommands = new System.Windows.Forms.TableLayoutPanel();
            this.buttonClose = new System.Windows.Forms.Button();
            this.tableLayoutPanelContainer = new System.Windows.Forms.TableLayoutPanel();
            this.tblLowerGrid = new System.Windows.Forms.TableLayoutPanel();
            this.tblUpperGrids = new System.Windows.Forms.TableLayoutPanel();
            this.tblLeftGrid = new System.Windows.Forms.TableLayoutPanel();
            this.toolButtonEditServer = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.tscLowerGrid.ContentPanel.SuspendLayout();
            this.tscLowerGrid.TopToolStripPanel.SuspendLayout();
            this.tscLowerGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvContainer)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.tscLeftGrid.ContentPanel.SuspendLayout();
            this.tscLeftGrid.TopToolStripPanel.SuspendLayout();
            this.tscLeftGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvServerSearchlistRegistry)).BeginInit();
            this.tsLeftGrid.SuspendLayout();
            this.tableLayoutPanelCerticateHeading.SuspendLayout();
            this.tableLayoutPanelServerSearchlistHeading.SuspendLayout();
            this.tableLayoutPanelMainForm.SuspendLayout();
            this.tableLayoutPanelMainCommands.SuspendLayout();
            this.tableLayoutPanelContainer.SuspendLayout();
            this.tblLowerGrid.SuspendLayout();
            this.tblUpperGrids.SuspendLayout();
            this.tblLeftGrid.SuspendLayout();
            this.SuspendLayout();
            // 
            // tscLowerGrid.ContentPanel
            // 
            this.tscLowerGrid.ContentPanel.Controls.Add(this.dgvContainer);
            resources.ApplyResources(this.tscLowerGrid.ContentPanel, "tscLowerGrid.ContentPanel");
            resources.ApplyResources(this.tscLowerGrid, "tscLowerGrid");
            this.tscLowerGrid.Name = "tscLowerGrid";
            // 
            // tscLowerGrid.TopToolStripPanel
            // 
            this.tscLowerGrid.TopToolStripPanel.BackColor = System.Drawing.SystemColors.Control;
            this.tscLowerGrid.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // dgvContainer
            // 
            this.dgvContainer.AllowUserToAddRows = false;
            this.dgvContainer.AllowUserToDeleteRows = false;
            this.dgvContainer.AllowUserToResizeRows = false;
            this.dgvContainer.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvContainer.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvContainer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvContainer.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            cellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            cellStyle1.BackColor = System.Drawing.SystemColors.MenuBar;
            cellStyle1.Font = new System.Drawing.Font("Segoe UI", 9F);
            cellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            cellStyle1.Padding = new System.Windows.Forms.Padding(2);
            cellStyle1.SelectionBackColor = System.Drawing.SystemColors.MenuBar;
            cellStyle1.SelectionForeColor = System.Drawing.SystemColors.WindowText;
            cellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvContainer.ColumnHeadersDefaultCellStyle = cellStyle1;
            this.dgvContainer.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dgvContainer, "dgvContainer");
            this.dgvContainer.EnableHeadersVisualStyles = false;
            this.dgvContainer.GridColor = System.Drawing.SystemColors.Control;
            this.dgvContainer.MultiSelect = false;
            this.dgvContainer.Name = "dgvContainer";
            this.dgvContainer.ReadOnly = true;
            this.dgvContainer.RowHeadersVisible = false;
            this.dgvContainer.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvContainer.CellContextMenuStripNeeded += new System.Windows.Forms.DataGridViewCellContextMenuStripNeededEventHandler(this.dgvContainer_CellContextMenuStripNeeded);
            this.dgvContainer.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgvContainer_CellFormatting);
            this.dgvContainer.RowStateChanged += new System.Windows.Forms.DataGridViewRowStateChangedEventHandler(this.dgvContainer_RowStateChanged);
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonReloadContainerList,
            this.toolStripButtonImportCredential,
            this.toolStripButtonImportLIF,
            this.toolStripButtonRemoveContainer,
            this.toolStripButtonRemoteUpdateCreate,
            this.toolStripButtonRemoteUpdateImport});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripButtonReloadContainerList
            // 
            this.toolStripButtonReloadContainerList.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonReloadContainerList, "toolStripButtonReloadContainerList");
            this.toolStripButtonReloadContainerList.Name = "toolStripButtonReloadContainerList";
            this.toolStripButtonReloadContainerList.Click += new System.EventHandler(this.toolStripButtonReloadContainerList_Click);
            // 
            // toolStripButtonImportCredential
            // 
            this.toolStripButtonImportCredential.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonImportCredential, "toolStripButtonImportCredential");
            this.toolStripButtonImportCredential.Name = "toolStripButtonImportCredential";
            this.toolStripButtonImportCredential.Click += new System.EventHandler(this.buttonImportCredentials_Click);
            // 
            // toolStripButtonImportLIF
            // 
            this.toolStripButtonImportLIF.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonImportLIF, "toolStripButtonImportLIF");
            this.toolStripButtonImportLIF.Name = "toolStripButtonImportLIF";
            this.toolStripButtonImportLIF.Click += new System.EventHandler(this.buttonImportContainer_Click);
            // 
            // toolStripButtonRemoveContainer
            // 
            this.toolStripButtonRemoveContainer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonRemoveContainer, "toolStripButtonRemoveContainer");
            this.toolStripButtonRemoveContainer.Name = "toolStripButtonRemoveContainer";
            this.toolStripButtonRemoveContainer.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // toolStripButtonRemoteUpdateCreate
            // 
            this.toolStripButtonRemoteUpdateCreate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonRemoteUpdateCreate, "toolStripButtonRemoteUpdateCreate");
            this.toolStripButtonRemoteUpdateCreate.Name = "toolStripButtonRemoteUpdateCreate";
            this.toolStripButtonRemoteUpdateCreate.Click += new System.EventHandler(this.toolStripButtonRemoteUpdateCreate_Click);
            // 
            // toolStripButtonRemoteUpdateImport
            // 
            this.toolStripButtonRemoteUpdateImport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonRemoteUpdateImport, "toolStripButtonRemoteUpdateImport");
            this.toolStripButtonRemoteUpdateImport.Name = "toolStripButtonRemoteUpdateImport";
            this.toolStripButtonRemoteUpdateImport.Click += new System.EventHandler(this.toolStripButtonRemoteUpdateImport_Click);
            // 
            // tscLeftGrid.ContentPanel
            // 
            this.tscLeftGrid.ContentPanel.Controls.Add(this.progressSpinner);
            this.tscLeftGrid.ContentPanel.Controls.Add(this.dgvServerSearchlistRegistry);
            resources.ApplyResources(this.tscLeftGrid.ContentPanel, "tscLeftGrid.ContentPanel");
            resources.ApplyResources(this.tscLeftGrid, "tscLeftGrid");
            this.tscLeftGrid.Name = "tscLeftGrid";
            // 
            // tscLeftGrid.TopToolStripPanel
            // 
            this.tscLeftGrid.TopToolStripPanel.BackColor = System.Drawing.SystemColors.Control;
            this.tscLeftGrid.TopToolStripPanel.Controls.Add(this.tsLeftGrid);
            // 
            // progressSpinner
            // 
            this.progressSpinner.Animate = true;
            this.progressSpinner.AnimationSteps = 32;
            this.progressSpinner.ArcLength = 120F;
            this.progressSpinner.ArcWidth = 3F;
            this.progressSpinner.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.progressSpinner, "progressSpinner");
            this.progressSpinner.MaxWidth = 0;
            this.progressSpinner.Name = "progressSpinner";
            this.progressSpinner.SpinSeconds = 0.5F;
            // 
            // dgvServerSearchlistRegistry
            // 
            this.dgvServerSearchlistRegistry.AllowUserToAddRows = false;
            this.dgvServerSearchlistRegistry.AllowUserToDeleteRows = false;
            this.dgvServerSearchlistRegistry.AllowUserToResizeRows = false;
            this.dgvServerSearchlistRegistry.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCellsExceptHeader;
            this.dgvServerSearchlistRegistry.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgvServerSearchlistRegistry.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvServerSearchlistRegistry.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvServerSearchlistRegistry.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            cellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            cellStyle2.BackColor = System.Drawing.SystemColors.MenuBar;
            cellStyle2.Font = new System.Drawing.Font("Segoe UI", 9F);
            cellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            cellStyle2.SelectionBackColor = System.Drawing.SystemColors.MenuBar;
            cellStyle2.SelectionForeColor = System.Drawing.SystemColors.WindowText;
            cellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvServerSearchlistRegistry.ColumnHeadersDefaultCellStyle = cellStyle2;
            this.dgvServerSearchlistRegistry.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvServerSearchlistRegistry.ColumnHeadersVisible = false;
            resources.ApplyResources(this.dgvServerSearchlistRegistry, "dgvServerSearchlistRegistry");
            this.dgvServerSearchlistRegistry.EnableHeadersVisualStyles = false;
            this.dgvServerSearchlistRegistry.GridColor = System.Drawing.SystemColors.Control;
            this.dgvServerSearchlistRegistry.MultiSelect = false;
            this.dgvServerSearchlistRegistry.Name = "dgvServerSearchlistRegistry";
            this.dgvServerSearchlistRegistry.ReadOnly = true;
            this.dgvServerSearchlistRegistry.RowHeadersVisible = false;
            this.dgvServerSearchlistRegistry.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvServerSearchlistRegistry.ShowCellErrors = false;
            this.dgvServerSearchlistRegistry.ShowRowErrors = false;
            this.dgvServerSearchlistRegistry.CellContextMenuStripNeeded += new System.Windows.Forms.DataGridViewCellContextMenuStripNeededEventHandler(this.dgvServerSearchlistRegistry_CellContextMenuStripNeeded);
            this.dgvServerSearchlistRegistry.CellToolTipTextNeeded += new System.Windows.Forms.DataGridViewCellToolTipTextNeededEventHandler(this.dgvServerSearchlistRegistry_CellToolTipTextNeeded);
            this.dgvServerSearchlistRegistry.RowStateChanged += new System.Windows.Forms.DataGridViewRowStateChangedEventHandler(this.dgvGridServerSearchlistRegistry_RowStateChanged);
            // 
            // tsLeftGrid
            // 
            this.tsLeftGrid.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.tsLeftGrid, "tsLeftGrid");
            this.tsLeftGrid.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsLeftGrid.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.tsLeftGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonUpdateServer,
            this.toolStripButtonAddServer,
            this.toolStripButtonRemoveServer,
            this.toolStripButtonEditServer});
            this.tsLeftGrid.Name = "tsLeftGrid";
            // 
            // toolStripButtonUpdateServer
            // 
            this.toolStripButtonUpdateServer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonUpdateServer, "toolStripButtonUpdateServer");
            this.toolStripButtonUpdateServer.Name = "toolStripButtonUpdateServer";
            this.toolStripButtonUpdateServer.Click += new System.EventHandler(this.toolStripButtonUpdateServer_Click);
            // 
            // toolStripButtonAddServer
            // 
            this.toolStripButtonAddServer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonAddServer, "toolStripButtonAddServer");
            this.toolStripButtonAddServer.Name = "toolStripButtonAddServer";
            this.toolStripButtonAddServer.Click += new System.EventHandler(this.toolStripButtonAddServer_Click);
            // 
            // toolStripButtonRemoveServer
            // 
            this.toolStripButtonRemoveServer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonRemoveServer, "toolStripButtonRemoveServer");
            this.toolStripButtonRemoveServer.Name = "toolStripButtonRemoveServer";
            this.toolStripButtonRemoveServer.Click += new System.EventHandler(this.toolStripButtonRemoveServer_Click);
            // 
            // toolStripButtonEditServer
            // 
            this.toolStripButtonEditServer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonEditServer, "toolStripButtonEditServer");
            this.toolStripButtonEditServer.Name = "toolStripButtonEditServer";
            this.toolStripButtonEditServer.Click += new System.EventHandler(this.toolStripButtonEditServer_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.Name = "toolStripButton1";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            this.toolStripButton2.Name = "toolStripButton2";
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButton3, "toolStripButton3");
            this.toolStripButton3.Name = "toolStripButton3";
            // 
            // toolStripSplitButton1
            // 
            this.toolStripSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripSplitButton1, "toolStripSplitButton1");
            this.toolStripSplitButton1.Name = "toolStripSplitButton1";
            // 
            // toolStripSplitButton2
            // 
            this.toolStripSplitButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripSplitButton2, "toolStripSplitButton2");
            this.toolStripSplitButton2.Name = "toolStripSplitButton2";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolBtnServerList
            // 
            resources.ApplyResources(this.toolBtnServerList, "toolBtnServerList");
            this.toolBtnServerList.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnServerList.Name = "toolBtnServerList";
            this.toolBtnServerList.Click += new System.EventHandler(this.buttonAddServer_Click);
            // 
            // toolBtnRefreshServer
            // 
            resources.ApplyResources(this.toolBtnRefreshServer, "toolBtnRefreshServer");
            this.toolBtnRefreshServer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnRefreshServer.Name = "toolBtnRefreshServer";
            this.toolBtnRefreshServer.Click += new System.EventHandler(this.toolStripButtonUpdateServer_Click);
            // 
            // sepStartSettings
            // 
            resources.ApplyResources(this.sepStartSettings, "sepStartSettings");
            this.sepStartSettings.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.sepStartSettings.Name = "sepStartSettings";
            // 
            // tableLayoutPanelCerticateHeading
            // 
            resources.ApplyResources(this.tableLayoutPanelCerticateHeading, "tableLayoutPanelCerticateHeading");
            this.tableLayoutPanelCerticateHeading.Controls.Add(this.label2, 1, 0);
            this.tableLayoutPanelCerticateHeading.Controls.Add(this.lblLicensesContainer, 0, 0);
            this.tableLayoutPanelCerticateHeading.Name = "tableLayoutPanelCerticateHeading";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Name = "label2";
            // 
            // lblLicensesContainer
            // 
            resources.ApplyResources(this.lblLicensesContainer, "lblLicensesContainer");
            this.lblLicensesContainer.Name = "lblLicensesContainer";
            // 
            // tableLayoutPanelServerSearchlistHeading
            // 
            resources.ApplyResources(this.tableLayoutPanelServerSearchlistHeading, "tableLayoutPanelServerSearchlistHeading");
            this.tableLayoutPanelServerSearchlistHeading.Controls.Add(this.lblLicenseServerPLURAL, 0, 0);
            this.tableLayoutPanelServerSearchlistHeading.Controls.Add(this.sepStartSettings, 1, 0);
            this.tableLayoutPanelServerSearchlistHeading.Name = "tableLayoutPanelServerSearchlistHeading";
            // 
            // lblLicenseServerPLURAL
            // 
            resources.ApplyResources(this.lblLicenseServerPLURAL, "lblLicenseServerPLURAL");
            this.lblLicenseServerPLURAL.Name = "lblLicenseServerPLURAL";
            // 
            // timerReadCodeMeterEnv
            // 
            this.timerReadCodeMeterEnv.Interval = 200;
            // 
            // tableLayoutPanelMainForm
            // 
            resources.ApplyResources(this.tableLayoutPanelMainForm, "tableLayoutPanelMainForm");
            this.tableLayoutPanelMainForm.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanelMainForm.Controls.Add(this.checkBoxBroadcast, 0, 2);
            this.tableLayoutPanelMainForm.Controls.Add(this.tableLayoutPanelMainCommands, 0, 5);
            this.tableLayoutPanelMainForm.Controls.Add(this.tableLayoutPanelContainer, 0, 4);
            this.tableLayoutPanelMainForm.Controls.Add(this.tableLayoutPanelCerticateHeading, 0, 3);
            this.tableLayoutPanelMainForm.Controls.Add(this.tableLayoutPanelServerSearchlistHeading, 0, 0);
            this.tableLayoutPanelMainForm.Controls.Add(this.tblUpperGrids, 0, 1);
            this.tableLayoutPanelMainForm.Name = "tableLayoutPanelMainForm";
            // 
            // checkBoxBroadcast
            // 
            resources.ApplyResources(this.checkBoxBroadcast, "checkBoxBroadcast");
            this.checkBoxBroadcast.Name = "checkBoxBroadcast";
            this.checkBoxBroadcast.UseVisualStyleBackColor = true;
            this.checkBoxBroadcast.CheckedChanged += new System.EventHandler(this.checkBoxBroadcast_CheckedChanged);
            // 
            // tableLayoutPanelMainCommands
            // 
            resources.ApplyResources(this.tableLayoutPanelMainCommands, "tableLayoutPanelMainCommands");
            this.tableLayoutPanelMainCommands.Controls.Add(this.buttonClose, 1, 0);
            this.tableLayoutPanelMainCommands.Name = "tableLayoutPanelMainCommands";
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelContainer
            // 
            resources.ApplyResources(this.tableLayoutPanelContainer, "tableLayoutPanelContainer");
            this.tableLayoutPanelContainer.Controls.Add(this.tblLowerGrid, 0, 1);
            this.tableLayoutPanelContainer.Name = "tableLayoutPanelContainer";
            // 
            // tblLowerGrid
            // 
            this.tblLowerGrid.BackColor = System.Drawing.SystemColors.ButtonShadow;
            resources.ApplyResources(this.tblLowerGrid, "tblLowerGrid");
            this.tblLowerGrid.Controls.Add(this.tscLowerGrid, 0, 0);
            this.tblLowerGrid.Name = "tblLowerGrid";
            // 
            // tblUpperGrids
            // 
            resources.ApplyResources(this.tblUpperGrids, "tblUpperGrids");
            this.tblUpperGrids.Controls.Add(this.tblLeftGrid, 0, 1);
            this.tblUpperGrids.Name = "tblUpperGrids";
            // 
            // tblLeftGrid
            // 
            this.tblLeftGrid.BackColor = System.Drawing.SystemColors.ButtonShadow;
            resources.ApplyResources(this.tblLeftGrid, "tblLeftGrid");
            this.tblLeftGrid.Controls.Add(this.tscLeftGrid, 0, 0);
            this.tblLeftGrid.Name = "tblLeftGrid";
            // 
            // toolButtonEditServer
            // 
            this.toolButtonEditServer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolButtonEditServer, "toolButtonEditServer");
            this.toolButtonEditServer.Name = "toolButtonEditServer";
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButton4, "toolStripButton4");
            this.toolStripButton4.Name = "toolStripButton4";
            // 
            // CodeMeterEnvDlg
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelMainForm);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CodeMeterEnvDlg";
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.CodeMeterEnvDlg_HelpButtonClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CodeMeterEnvDlg_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CodeMeterEnvDlg_FormClosed);
            this.Load += new System.EventHandler(this.CodeMeterEnvDlg_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.CodeMeterEnvDlg_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.CodeMeterEnvDlg_DragEnter);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.CodeMeterEnvDlg_HelpRequested);
            this.tscLowerGrid.ContentPanel.ResumeLayout(false);
            this.tscLowerGrid.TopToolStripPanel.ResumeLayout(false);
            this.tscLowerGrid.TopToolStripPanel.PerformLayout();
            this.tscLowerGrid.ResumeLayout(false);
            this.tscLowerGrid.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvContainer)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tscLeftGrid.ContentPanel.ResumeLayout(false);
            this.tscLeftGrid.TopToolStripPanel.ResumeLayout(false);
            this.tscLeftGrid.TopToolStripPanel.PerformLayout();
            this.tscLeftGrid.ResumeLayout(false);
            this.tscLeftGrid.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvServerSearchlistRegistry)).EndInit();
            this.tsLeftGrid.ResumeLayout(false);
            this.tsLeftGrid.PerformLayout();
            this.tableLayoutPanelCerticateHeading.ResumeLayout(false);
            this.tableLayoutPanelCerticateHeading.PerformLayout();
            this.tableLayoutPanelServerSearchlistHeading.ResumeLayout(false);
            this.tableLayoutPanelServerSearchlistHeading.PerformLayout();
            this.tableLayoutPanelMainForm.ResumeLayout(false);
            this.tableLayoutPanelMainForm.PerformLayout();
            this.tableLayoutPanelMainCommands.ResumeLayout(false);
            this.tableLayoutPanelMainCommands.PerformLayout();
            this.tableLayoutPanelContainer.ResumeLayout(false);
            this.tblLowerGrid.ResumeLayout(false);
            this.tblUpperGrids.ResumeLayout(false);
            this.tblLeftGrid.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code
    }
}
