/*
 * Runs the license selection dialog: it shows the entries held in _licenseBinding in
 * dgvFoundLicenses and lets the user mark entries usable, reorder them, search, activate, update,
 * return, borrow or administer them. On OK it returns the chosen entries in Result and writes the
 * list back to the encrypted cache file. Control runs from the constructor (state, columns, texts)
 * to Load (registry layout, blacklist, maintenance flags) to Shown (cache file read, overlay of
 * caller-supplied licenses, and a scan when the list is empty or a refresh is forced).
 * _licenseBinding is the grid's data source, so a grid row index is used directly as an index into
 * it. A background task built by StartQuickValidateTask checks every non-module entry, and
 * timerQuickValidateLicenses_Tick writes the results back as status, counts and row colors before
 * starting the next round.
 */
using LicenseManager.GUIHelper;
using LicenseManager.SharedDuplicates;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SharedResources.Properties;
using System.Drawing;

namespace LicenseManager.GUI
{
	/// <summary>
	/// Dialog für Lizenzierung: Auswahl der in Frage kommenden Lizenzen und Ausprägung der Klappgröße
	/// Außerdem wird beim Starten entschieden, ob dieser Dialog gezeigt wird oder nicht.
	/// </summary>
	public class FrmLicenseDialog : Form
	{
		/// <summary>
		/// Chooses the help start page by the three-letter language code: DEU, FRA, RUS and CHI
		/// each pick their own page, and null, empty or any other code keeps the English page set
		/// first. The codes are compared exactly, so "deu" falls back to English.
		/// </summary>
		public static void OpenOnlineHelp(string language, string product)
		{
			string help = "https://www.vendor.example/vision-help/LicenseMgt_ENG/Content/0_TitelCopyright/Index.htm";

			if (!string.IsNullOrEmpty(language))
			{
				if (language == "DEU")
					help = "https://www.vendor.example/vision-help/LicenseMgt_DEU/Content/0_TitelCopyright/Index.htm";
				if (language == "FRA")
					help = "https://www.vendor.example/vision-help/LicenseMgt_FRA/Content/0_TitelCopyright/Index.htm";
				if (language == "RUS")
					help = "https://www.vendor.example/vision-help/LicenseMgt_RUS/Content/0_TitelCopyright/Index.htm";
				if (language == "CHI")
					help = "https://www.vendor.example/vision-help/LicenseMgt_ZHO/Content/0_TitelCopyright/Index.htm";
			}

			// The help URL opens in the default browser.
			Misc.ShellOpen(help);
		}

		/// <summary>gewünschte Sprache</summary>
		public string Language { get; }

		/// <summary>
		/// Replaces the whole heading suffix, while SetUserWithSpecialRights and
		/// SetOfflineModeAvailable append to it. Call this one first, or the tags those two append
		/// are lost. The suffix only reaches the title when SetDialogHeading runs in Load, so all
		/// three must be called before the form is shown.
		/// </summary>
		public void SetHeadingExtension(string extension)
		{
			_headingExtension = extension;
		}

		/// <summary>
		/// Passing true tints the form light green and appends the special-user tag. Passing false
		/// only clears the flag and does not undo a tint or tag added earlier. The flag widens
		/// which rows may be returned or updated and is passed on to the ticket dialogs.
		/// </summary>
		public void SetUserWithSpecialRights(bool userWithSpecialRights)
		{
			_userWithSpecialRights = userWithSpecialRights;
			if (_userWithSpecialRights)
			{
				BackColor = Color.FromArgb(0xC0, 0xFF, 0xC0);
				_headingExtension += " [SpecialUser]";
			}
		}

		/// <summary>
		/// The flag keeps the return button enabled when nothing is selected and switches the
		/// return and update tooltips to their offline texts. When true it also appends a tag to
		/// the heading suffix.
		/// </summary>
		public void SetOfflineModeAvailable(bool offlineMode)
		{
			_offlineMode = offlineMode;
			if (_offlineMode)
				_headingExtension += " [OfflineActivationAvailable]";
		}


		/// <summary>
		/// Logger für diese Klasse und den Aufrufer
		/// </summary>
		private Logger Logger { get; }

		/// <summary>
		/// Wird auf true gesetzt, wenn die CmRuntimeVorsionen geprüft sind
		/// </summary>
		private bool CMRuntimeversionOk { get; set; }

		/// <summary>
		/// Liste der Server mit der jeweils installierten CM-Runtimeversion.
		/// Dabei bezieht sich der Schlüssel auf den Lizenzserver und der Wert auf die dort installierte Version.
		/// </summary>
		public Dictionary<string, Version> ServerRuntimeMap = new Dictionary<string, Version>();

		/// <summary>
		/// Wird beim Starten der DLL bzw. beim Anzeigen dieses Dialoges berechnet und immer dann gesetzt, wenn erst in diesem Dialog
		/// feststeht, dass der Dialog nicht angezeigt werden muss.
		/// </summary>
		public bool CalledFromStartUp { get; }

		/// <summary>
		/// Set once in the constructor. Its InternName picks the icon and the static
		/// LicenseSelector product name, and its ExternName appears in the heading and the cache
		/// label.
		/// </summary>
		public ProductName BaseProduct { get; }
		/// <summary>
		/// Numeric version string as passed in. CalculateMainVersWithYear turns it into the year
		/// form, so a value that is not an unsigned number makes the constructor throw.
		/// </summary>
		public string MainVers { get; }
		public string MainVersWithYear { get; }
		/// <summary>
		/// The same filter instance is handed to the cache file reader and writer and to
		/// ReadLicensesHelper. ReadCodeMeterLicenses clears its ActId and ProductVariant whenever
		/// resetActId is true, so callers see that change too.
		/// </summary>
		public ProductFilter BaseProductFilter { get; }

		/// <summary>
		/// Integer-divides the version by ten and adds 2000 from 180 upward. For example "200"
		/// gives 20 + 2000 = "2020", "180" gives "2018", and "170" gives "17". Convert.ToUInt32
		/// throws FormatException for non-digit text and OverflowException for values beyond the
		/// uint range.
		/// </summary>
		public static string CalculateMainVersWithYear(string mainVers)
		{
			var numVers = Convert.ToUInt32(mainVers);
			if (numVers < 180)
				return (numVers / 10).ToString();
			return (numVers / 10 + 2000).ToString();
		}
		/// <summary>
		/// In-memory copy of the values stored under the registry name DialogSettings. Location,
		/// size, column widths and display positions are all written through this one object, so
		/// every write persists the whole set.
		/// </summary>
		private readonly DialogSettings _dialogSettings = new DialogSettings();
		/// <summary>
		/// Data source of dgvFoundLicenses and the owner of the license list. Row index n in the
		/// grid is the index n passed to GetLicense, SetUsable and PullProductLicenseFrom.
		/// </summary>
		private readonly LicenseBindingSource _licenseBinding = new LicenseBindingSource();
		/// <summary>
		/// Folder that holds the encrypted license cache file. It also decides whether the cache
		/// counts as shared by all users, which changes the heading, the cache label and the
		/// OK-time message.
		/// </summary>
		private readonly string _appDataPath;
		/// <summary>
		/// Replaced with the reader's broken entries at the end of every scan.
		/// readLicensesAndWriteUserDataWorker reports and logs it after a search.
		/// </summary>
		private List<ProductLicense> _brokenProductLicense = new List<ProductLicense>();
		/// <summary>
		/// Set to true in the constructor. WriteLicenseSettings writes the cache file only while it
		/// is true.
		/// </summary>
		private bool _storeLicenseFile;
		/// <summary>
		/// When true, the Usable column is left out, OK and the settings area are hidden, Cancel
		/// becomes Close, the _LM layout fields are used, and no selection result is built.
		/// </summary>
		private bool _openedFromLicenseAdmin;

		/// <summary>
		/// Forces a full license scan in Shown even when the cache file gave entries. It also makes
		/// ReadCodeMeterLicenses look beyond localhost.
		/// </summary>
		private bool _forceRefresh;

		private bool _userWithSpecialRights;

		private bool _offlineMode;

		/// <summary>
		/// Die Schnittstelle zu codemeter um evt. Lizenzen zu reservieren.
		/// </summary>
		public readonly CmManager CMMgr = new CmManager();

		/// <summary>
		/// Starts as true so the first scan only asks localhost. A manual search sets it to false,
		/// and RefreshFoundLicenses sets it from whether the list holds server licenses.
		/// </summary>
		private bool _readFromLocalhostOnly;

		/// <summary>
		/// Licenses supplied by the caller. The constructor turns null into an empty list, so Shown
		/// can test Count without a null check.
		/// </summary>
		private readonly List<ProductLicense> _initialProdLicenses;

		/// <summary>
		/// Makes sure SetNotUsableLicense runs only once, after the first completed validation
		/// round.
		/// </summary>
		private bool _licenseStatusSet;

		/// <summary>
		/// Blacklist read that may already be running when the dialog is built. Load starts one
		/// itself if none was passed.
		/// </summary>
		private Task<Blacklist> _taskBlacklist;

		/// <summary>
		/// Containers listed by the processed blacklist. Validation marks matching rows Blocked,
		/// and OK passes the list to GetUsableLicenses.
		/// </summary>
		private List<CmContainer> _containerToBlock = new List<CmContainer>();
		/// <summary>
		/// Guard against re-entry. While it is true, RowStateChanged does not expand a selection
		/// change to the whole product block, so code that selects rows itself does not trigger a
		/// second pass.
		/// </summary>
		private bool _inSelectionUpdate;

		/// <summary>
		/// Filled from the blacklist in Load. When true, every activation, return or update is
		/// refused with a message that shows the two until strings below.
		/// </summary>
		private bool _maintenanceMode;
		private string _maintenanceModeUntilDate;
		private string _maintenanceModeUntilTime;

		private ContextMenuStrip _contextMenuStrip;
		/// <summary>
		/// Column widths captured in Shown after the first automatic resize. The context menu
		/// restores them on request.
		/// </summary>
		private List<int> _dgvFoundLicensesDefaultColWidths;
		/// <summary>
		/// True while saved display positions are being applied. It stops the
		/// ColumnDisplayIndexChanged handler from saving a half-restored order.
		/// </summary>
		private bool _indexRestorationInProgress;
		/// <summary>
		/// True until the end of Shown, so the automatic resizing done during start-up is not saved
		/// over the user's stored column widths.
		/// </summary>
		private bool _storeHeaderWidthBlocker = true;

		/// <summary>
		/// Selection outcome for the caller: the usable licenses after OK, or a Cancel code when
		/// the dialog closes with DialogResult.Cancel.
		/// </summary>
		public LicenseSelectionResult Result;

		/// <summary>
		/// Latest background validation. Its result maps each non-module License to (valid, free
		/// count, borrowed count).
		/// </summary>
		private Task<Dictionary<License, (bool, int, uint)>> _checkTask;

		#region ConstructorsAndOverrides

		/// <summary>
		/// Press Ctrl-I to show Version.
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="keyData"></param>
		/// <returns></returns>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == (Keys.Control | Keys.I))
			{
				var version = Assembly.GetExecutingAssembly().GetName().Version;
				var hint = $"Version: {version}";
				Misc.ShowMessageBoxWithOwner(Owner, hint, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Errechnet die nötigen Informationen für das Anzeigen bzw. Verbergen dieses Dialoges. Für das Anzeigen dieses
		/// Dialoges werden die Lizenzen ermittelt.
		/// Hinweis: Stellt den aktuellen Dialogstatus im Registry-Schlüssel CmRootFolder &apos;NoStartDialog&apos; nur wieder her, wenn es diesen Schlüssel gibt.</summary>
		/// <param name="product">Das zu lizenzierende Produkt</param>
		/// <param name="mainVers">Die erste Ziffer der Versionsnummer in abfallender Reihenfolge oben näher am Produkt (ab 2018 ist das 20)</param>
		/// <param name="appDataPath">Applikationspad für Speicherung von LicenseXml. Bevorzugt die Art_Ordner vom LifLoader, um den Pfad zu ermitteln: LifLoader.GetApplicationDataPath().
		/// In der customMessage können mit [APP_DATA_PATH] der Pfad für Programmdaten und mit [APP_DATA_PATH_ALL_USER] der Pfad für Programmdaten für alle Benutzer eingefügt werden.</param>
		/// <param name="language">'DEU' für Deutsch, alles Andere für Englisch (default)</param>
		/// <param name="baseProductFilter"></param>
		/// <param name="startUpCall">Gibt an, ob der Aufruf von der Dll aus kommt</param>
		/// <param name="forceRefresh">Gibt an, ob trotz NoStartDialog = true die Lizenzen ermittelt werden sollen. Wenn OpenVISION beim Start der Anwendung die.
		/// LicenseXml nicht findet, dann muss danach gesucht werden.</param>
		/// <param name="productLicenses">Gibt dem aufrufenden Programm die Möglichkeit, die Änderungsdatei der Berechtigungen anzugeben, die es für das zu bearbeitende Produkt aufgrund früher 
		/// vorgenommener Prüfungen um Änderungen an Berechtigungen dieses Produktes ergänzt hat. Wird hier eine Liste übergeben, dann wird dies von Frm_License
		/// berücksichtigt, die Lizenzen werden ermittelt und dann mit diesen überlagert. Ein Suchen nach den Lizenzen wird
		/// dadurch also ausgeschlossen. Übergibt man hier eine leere Liste nothing oder auch nichts, dann werden die Lizenzen ermittelt und angezeigt.</param>
		/// <param name="openedFromLicenseAdmin"></param>
		/// <param name="taskBlacklist"></param>
		public FrmLicenseDialog(
			ProductName product,
			string mainVers,
			string appDataPath,
			string language,
			ProductFilter baseProductFilter,
			bool startUpCall,
			bool forceRefresh,
			List<ProductLicense> productLicenses,
			bool openedFromLicenseAdmin,
			Task<Blacklist> taskBlacklist)
		{
			_taskBlacklist = taskBlacklist;
			// Static value shared with LicenseSelector, so it stays set to this product for any
			// later LicenseSelector call, including ones from other dialogs.
			LicenseSelector.ProductIntName = product.InternName;
			_openedFromLicenseAdmin = openedFromLicenseAdmin;
			_storeLicenseFile = true;
			// Runs before any Resources text is read below and before InitializeComponent applies
			// its resources.
			Misc.SetCultureInfo(language);
			Language = language;
			_appDataPath = appDataPath;

			CalledFromStartUp = startUpCall;
			BaseProduct = product;
			MainVers = mainVers;
			// Throws for a non-numeric mainVers, so a bad value stops construction here.
			MainVersWithYear = CalculateMainVersWithYear(mainVers);
			BaseProductFilter = baseProductFilter;
			// null and an empty list both mean no overlay. Shown then reads the cache file and
			// scans when needed.
			_initialProdLicenses = productLicenses ?? new List<ProductLicense>();
			// Binding settings are made before InitializeDataGridView assigns _licenseBinding as
			// the grid's data source.
			_licenseBinding.WithGui = true;
			_licenseBinding.Owner = this;
			// das mit dem Icon zu machen, muss vor dem InitializeComponent geschehen
			SetProductIcon();
			// Creates every control. All control access in this constructor must come after this
			// call.
			InitializeComponent();
			toolStripButtonLicenseMoveToTop.ToolTipText = Resources.LicenseDialog_ToolStripButtonLicenseMoveToTopToolTipText;
			toolStripButtonLicenseMoveUp.ToolTipText = Resources.LicenseDialog_ToolStripButtonLicenseMoveUpToolTipText;
			toolStripButtonLicenseMoveDown.ToolTipText = Resources.LicenseDialog_ToolStripButtonLicenseMoveDownToolTipText;
			SetControlTextsFromSharedResourcesForTranslation();
			// A menu call keeps the dialog out of the taskbar and replaces the start-style OK
			// caption set by SetControlTextsFromSharedResourcesForTranslation with the plain OK
			// text.
			if (CalledFromMenu)
			{
				ShowInTaskbar = false;
				btnOkLicenseDialog.Text = Resources.Button_OK;
			}
			// The timing and error lines added by PrependInPlaceMessage collect in this hidden
			// label. A click on it copies the text to the clipboard.
			lblInPlaceMessages.Visible = false;

			// Must run after _openedFromLicenseAdmin is set above, because that flag decides
			// whether the Usable column exists.
			InitializeDataGridView();

			// The admin view is for inspecting and maintaining licenses only, so OK, the move
			// toolbar and the settings block are hidden and Cancel acts as Close.
			if (_openedFromLicenseAdmin)
			{
				btnOkLicenseDialog.Visible = false;
				btnCancel.Visible = true;
				btnCancel.Text = Resources.Button_Close;
				toolStripMoveLicenses.Visible = false;
				tableLayoutSettingsHeading.Visible = false;
				tableLayoutSettings.Visible = false;
			}

			_forceRefresh = forceRefresh;
			_readFromLocalhostOnly = true;

			// The cache label gets one of three texts: no shared cache file yet; a shared file on
			// a start-up call, naming the product; or the plain shared-file text on a menu call.
			if (LicenseDataPathIsCommonAppData(appDataPath))
			{
				lblLicenseCache.Text = Resources.LicenseCacheFileForAllUsers;
				if (!File.Exists(LicenseBindingSource.GetLicenseFilePath(_appDataPath, ModuleCodeFilter, _openedFromLicenseAdmin)))
					lblLicenseCache.Text = Resources.NoLicenseCacheFileForAllUsersNoMenuCall;
				else if (!CalledFromMenu)
				{
					lblLicenseCache.Text = string.Format(Resources.LicenseCacheFileForAllUsersNoMenuCall, BaseProduct.ExternName);
				}
			}
			// Borrow, return and admin buttons stay hidden until SetLicenseTypeButtonsStatus finds
			// a row with a non-zero license type.
			btnBorrowLicense.Visible = false;
			btnReturnLicense.Visible = false;
			btnAdminLicense.Visible = false;

			// Logger is only assigned here, at the end, so the constructor steps above do not log.
			Logger = new Logger(BaseProductFilter.ProductIntName);
		}

		private string _headingExtension;
		/// <summary>
		/// Passes straight through to the base property. Sealing it makes the assignments made here
		/// in the constructor safe against overrides.
		/// </summary>
		public sealed override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}

		/// <summary>
		/// Module filter taken from BaseProductFilter. It is used in the cache file path and when
		/// reading and writing the file and scanning.
		/// </summary>
		public uint ModuleCodeFilter
		{
			get
			{
				return BaseProductFilter.ModuleCodeFilter;
			}
		}

		/// <summary>
		/// True when the dialog was not opened from the start-up path. It drives taskbar
		/// visibility, the OK caption and the cache label text.
		/// </summary>
		public bool CalledFromMenu
		{
			get
			{
				return !CalledFromStartUp;
			}
		}

		/// <summary>
		/// Replaces the designer texts with shared resource strings. On a remote session on Windows
		/// Server the info label gets its own text.
		/// </summary>
		private void SetControlTextsFromSharedResourcesForTranslation()
		{
			Text = Resources.LicenseDialog_license_management;
			lblSettings.Text = Resources.LicenseDialog_Label_Settings;
			lblVersionFromProduct.Text = Resources.LicenseDialog_Label_Version;
			cBoxAutomaticBooking.Text = Resources.LicenseDialog_CheckBox_Checkout;
			lblLicenses.Text = Resources.LicenseDialog_Label_Licenses;
			lblVersionFromLicenseManager.Text = Resources.LicenseDialog_Label_Licenses;
			lblLicensesInfo.Text = Resources.LicenseDialog_Label_LicensesInfo;
			if (OS.IsRemoteSessionOnWindowsServer())
			{
				lblLicensesInfo.Text = Resources.LicenseDialog_Label_LicensesInfoRemoteSessionOnWindowsServer;
			}
			btnBorrowLicense.Text = Resources.LicenseDialog_Button_BorrowLicense;
			btnReturnLicense.Text = Resources.LicenseDialog_Button_ReturnBorrowedLicense;
			btnAdminLicense.Text = Resources.LicenseDialog_Button_AdminLicense;
			btnOkLicenseDialog.Text = Resources.LicenseDialog_Button_Ok_Start;
			btnCancel.Text = Resources.LicenseDialog_Button_Cancel;
			toolStripButtonActivateLicense.ToolTipText = Resources.LicenseDialog_Button_ActivateLicense;
			toolStripButtonReturnLicense.ToolTipText = Resources.LicenseDialog_Button_ReturnLicense;
			toolStripButtonCheckForLicenseUpdate.ToolTipText = Resources.LicenseDialog_Button_CheckForLicenseUpdate;
			toolStripButtonSearchForLicenses.ToolTipText = Resources.LicenseDialog_Button_SearchForLicenses;
			toolStripButtonRemoveFromLicenseList.ToolTipText = Resources.LicenseDialog_Button_RemoveFromLicenseList;
			toolStripButtonManageCodeMeterEnvironment.ToolTipText = Resources.LicenseDialog_Button_ManageCodeMeterEnvironment;
		}
		/// <summary>
		/// Tries resource names in a fixed order and uses the first icon found. For InternName "X"
		/// and MainVers "200" the keys are "X_200_Icon", then "X_Icon", then "Vision_Icon". If none
		/// exists, the form keeps its default icon.
		/// </summary>
		private void SetProductIcon()
		{
			var keysToCheck = new string[] { BaseProduct.InternName + "_" + MainVers,
				BaseProduct.InternName, "Vision" };

			var resourceManager = new ResourceManager("SharedResources.Properties.Resources", typeof(SharedResources.Properties.Resources).Assembly);
			foreach (var key in keysToCheck)
			{
				var fromResource = resourceManager.GetObject(key + "_Icon");
				if (fromResource != null)
				{
					Icon = (Icon)fromResource;
					return;
				}
			}
		}
		/// <summary>
		/// Plain substring test: any path that contains the common application data folder counts,
		/// compared case-sensitively. A null path throws.
		/// </summary>
		private bool LicenseDataPathIsCommonAppData(string licenseDataPath)
		{
			bool ret = false;
			var commonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			if (licenseDataPath.Contains(commonAppDataPath))
			{
				ret = true;
			}
			return ret;
		}

		#endregion ConstructorsAndOverrides

		/// <summary>
		/// Mirrors the checkbox. Shown loads it from the cache file, and WriteLicenseSettings
		/// stores it back with SetAutoBook.
		/// </summary>
		public bool AutomaticBooking
		{
			get
			{
				return cBoxAutomaticBooking.Checked;
			}
			set
			{
				cBoxAutomaticBooking.Checked = value;
			}
		}

		/// <summary>
		/// Puts the newest line on top with the local time in front, so the label reads newest
		/// first.
		/// </summary>
		private void PrependInPlaceMessage(string msg)
		{
			lblInPlaceMessages.Text = $"{DateTime.Now.ToLongTimeString()} {msg}{Environment.NewLine}{lblInPlaceMessages.Text}";
		}

		/// <summary>
		/// Both labels get the same version text. Only one is shown: the licenses-heading label in
		/// admin view, otherwise the settings-heading label.
		/// </summary>
		private void SetVersionNo()
		{
			SuspendLayout();
			var versionString = $"{Resources.VersionShort} {Assembly.GetExecutingAssembly().GetName().Version}";
			lblVersionFromLicenseManager.Visible = false;
			lblVersionFromProduct.Visible = false;
			if (_openedFromLicenseAdmin)
				lblVersionFromLicenseManager.Visible = true;
			else
				lblVersionFromProduct.Visible = true;
			lblVersionFromLicenseManager.Text = versionString;
			lblVersionFromProduct.Text = versionString;
			ResumeLayout();
		}

		/// <summary>
		/// Builds "prefix - product suffix" and trims it. For example, with an empty suffix the
		/// trailing space goes away. If the cache is shared by all users and the user is not an
		/// admin, a bracketed warning is appended.
		/// </summary>
		private void SetDialogHeading()
		{
			var headingBase = _openedFromLicenseAdmin ? "DRAVOLIA License Manager - " + BaseProduct.ExternName + " " + _headingExtension :
				Resources.LicenseDialog_license_management + " - " + BaseProduct.ExternName + " " + _headingExtension;
			headingBase = headingBase.Trim();
			if (LicenseDataPathIsCommonAppData(_appDataPath) && !Misc.UserIsAnAdmin())
			{
				headingBase = headingBase + " [" + Resources.LicenseCacheWarning + "]";
			}
			Text = headingBase;
		}

		/// <summary>
		/// Runs before Shown: restores the saved layout, cleans up borrow containers, then reads
		/// the blacklist. Settings take effect before the list is filled.
		/// </summary>
		private void FrmLicenseDialog_Load(object sender, EventArgs e)
		{
			_storeHeaderWidthBlocker = true;
			this.FixTabStops();
			SetDialogHeading();
			SetVersionNo();
			RestoreDialogSettingsFromSettings();
			btnOkLicenseDialog.Select();

			//cleanup
			var wibuMgr = new WibuLicenseManager(Definitions.FIRM_CODE);
			// Removes unused borrow containers and licenses before the list is read, so they do
			// not appear as entries.
			wibuMgr.DoCleanupUnusedBorrowContainersAndLicenses(Logger);

			// No task was passed to the constructor, so the read starts here and is waited for
			// below.
			if (_taskBlacklist == null)
				_taskBlacklist = CMMgr.ReadBlacklistFromServer(Logger);

			Blacklist blacklist = null;
			try
			{
				// Blocks the UI thread until the blacklist read ends. Any failure is turned into
				// null, and the dialog then runs with no blocked containers and no maintenance
				// mode.
				blacklist = _taskBlacklist.GetAwaiter().GetResult();
			}
			catch
			{
				blacklist = null;
			}

			// ProcessBlacklist fills _containerToBlock. If it throws, the failure is swallowed and
			// the maintenance fields keep what was already set.
			if (blacklist != null)
			{
				try
				{
					CMMgr.ProcessBlacklist(blacklist, out _containerToBlock, Logger);
					_maintenanceMode = blacklist.MaintenanceMode;
					_maintenanceModeUntilDate = blacklist.MaintenanceModeUntilDate;
					_maintenanceModeUntilTime = blacklist.MaintenanceModeUntilTime;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Marks the entry usable only when the list holds exactly one row. With zero or several
		/// rows the user must choose.
		/// </summary>
		private void AutoSelectLicense()
		{
			if (_licenseBinding.Count == 1)
			{
				SetUsable(0);
			}
		}

		/// <summary>
		/// Starts from all buttons enabled and then disables them by selection. Nothing selected
		/// blocks moving and removing. Several rows block return and update. The first or last row
		/// in the selection blocks moving in that direction.
		/// </summary>
		private void SetSelectionDependentButtonStatus()
		{
			SuspendLayout();

			toolStripButtonLicenseMoveToTop.Enabled = true;
			toolStripButtonLicenseMoveUp.Enabled = true;
			toolStripButtonLicenseMoveDown.Enabled = true;
			toolStripButtonReturnLicense.Enabled = true;
			toolStripButtonCheckForLicenseUpdate.Enabled = true;
			toolStripButtonRemoveFromLicenseList.Enabled = true;
			// With nothing selected, update stays enabled and return stays enabled for special
			// users or offline mode. In those cases HandleTransactionWithoutSelection opens the
			// ticket dialog without a license.
			if (NothingSelected())
			{
				toolStripButtonLicenseMoveToTop.Enabled = false;
				toolStripButtonLicenseMoveUp.Enabled = false;
				toolStripButtonLicenseMoveDown.Enabled = false;
				if (!_userWithSpecialRights && !_offlineMode)
					toolStripButtonReturnLicense.Enabled = false;
				toolStripButtonRemoveFromLicenseList.Enabled = false;
			}
			else
			{
				// Return and update need exactly one license, so a multi-row selection turns them
				// off until the single-row branch below turns them back on.
				toolStripButtonReturnLicense.Enabled = false;
				toolStripButtonCheckForLicenseUpdate.Enabled = false;

				if (IsOnlyOneSelected())
				{
					toolStripButtonReturnLicense.Enabled = true;
					toolStripButtonCheckForLicenseUpdate.Enabled = true;
					var selectedLicense = GetOneSelectedLicense();
					if(selectedLicense == null)
						return;
					// A single selected row still cannot be returned when its status is
					// NotAvailable (unless the user has special rights), when its type is 2, or
					// when its box mask is 140 without special rights.
					if (selectedLicense.CmStatus == LicenseStatus.NotAvailable && !_userWithSpecialRights)
						toolStripButtonReturnLicense.Enabled = false;
					if (selectedLicense.LicenseType == 2)
						toolStripButtonReturnLicense.Enabled = false;
					if (selectedLicense.BoxMask == 140 && !_userWithSpecialRights)
							toolStripButtonReturnLicense.Enabled = false;
				}

				// Uses the first cell of the first and last grid rows. With full-row selection
				// this is true when the top or bottom row is part of the selection.
				if (IsFirstLineInSelection())
				{
					toolStripButtonLicenseMoveToTop.Enabled = false;
					toolStripButtonLicenseMoveUp.Enabled = false;
				}

				if (IsLastLineInSelection())
				{
					toolStripButtonLicenseMoveDown.Enabled = false;
				}

			}

			// The offline tooltips apply only in offline mode with nothing selected. Every other
			// state shows the normal texts.
			if (_offlineMode && NothingSelected())
			{
				toolStripButtonReturnLicense.ToolTipText = Resources.LicenseDialog_Tooltip_ReturnLicenseOffline;
				toolStripButtonCheckForLicenseUpdate.ToolTipText = Resources.LicenseDialog_Tooltip_UpdateLicenseOffline;
			}
			else
			{
				toolStripButtonReturnLicense.ToolTipText = Resources.LicenseDialog_Tooltip_ReturnLicense;
				toolStripButtonCheckForLicenseUpdate.ToolTipText = Resources.LicenseDialog_Tooltip_UpdateLicense;
			}
			ResumeLayout();
		}

		/// <summary>
		/// The three borrow buttons appear once any row has a non-zero type. Type 1 enables borrow
		/// and admin, type 2 enables return. Other types and no single selection leave them visible
		/// but disabled.
		/// </summary>
		private void SetLicenseTypeButtonsStatus()
		{
			SuspendLayout();
			bool 	borrowLicenses = false;
			btnBorrowLicense.Visible = false;
			btnReturnLicense.Visible = false;
			btnAdminLicense.Visible = false;
			if (dgvFoundLicenses.Rows.Count > 0)
			{
				foreach (DataGridViewRow row in dgvFoundLicenses.Rows)
				{
					if (_licenseBinding.GetLicense(row.Index).LicenseType != 0)
					{
						btnBorrowLicense.Visible = true;
						btnReturnLicense.Visible = true;
						btnAdminLicense.Visible = true;
						borrowLicenses = true;
						break;
					}
				}
			}
			if (borrowLicenses)
			{
				btnBorrowLicense.Enabled = false;
				btnReturnLicense.Enabled = false;
				btnAdminLicense.Enabled = false;

				var selectedLicense = GetOneSelectedLicense();
				if (selectedLicense != null)
				{
					switch (selectedLicense.LicenseType)
					{
						case 1:
							btnBorrowLicense.Enabled = true;
							btnAdminLicense.Enabled = true;
							break;
						case 2:
							btnReturnLicense.Enabled = true;
							break;
					}
				}
			}
			ResumeLayout();
		}

		/// <summary>
		/// Keep this order: type buttons first, then the toolbar state.
		/// </summary>
		private void UpdateStatesOfSelectionDependenceButtons()
		{
			SetLicenseTypeButtonsStatus();
			SetSelectionDependentButtonStatus();
		}

		/// <summary>
		/// Copies the current form state into _dialogSettings and writes it to the registry.
		/// </summary>
		private void StoreDialogSettingsToSettings()
		{
			_dialogSettings.Update(this);
			_dialogSettings.WriteToRegistry($@"DialogSettings");
		}

		/// <summary>
		/// Writes nothing when the cache lives in the shared program data folder and the user lacks
		/// write access. In that case it only shows a warning that depends on whether elevation is
		/// possible.
		/// </summary>
		private void WriteLicenseSettings()
		{
			var hasWriteAccess = Misc.UserHasWriteAccess(_licenseBinding.LicensesDataPath);
			if (_licenseBinding.StoredInProgDataPath() && !hasWriteAccess)
			{
				var messageText = Misc.UserCanGetElevatedRights() ? Resources.MsgBoxText_LicensesForAllUsers : Resources.MsgBoxText_LicensesForAllUsers_AskAdmin;
				Misc.ShowMessageBoxWithOwner(Owner, messageText, Resources.MsgBoxCaption_Std, MessageBoxIcon.Warning, Logger);
				return;
			}
			// Stores the auto-book choice before writing, so the next read in Shown gets the
			// checkbox state back.
			if (_storeLicenseFile)
			{
				_licenseBinding.SetAutoBook(AutomaticBooking);
				_licenseBinding.WriteLicensesToCryptedFile(CMMgr, BaseProductFilter, _appDataPath, ModuleCodeFilter, _openedFromLicenseAdmin);
			}
		}

		/// <summary>
		/// A stored width of 0 means no layout was saved yet, so the form is centered on its
		/// parent. Any read failure only adds a line to the in-place messages.
		/// </summary>
		private void RestoreDialogSettingsFromSettings()
		{
			try
			{
				_dialogSettings.ReadFromRegistry($@"DialogSettings");
				if (_dialogSettings.Width == 0)
					CenterToParent();
				else
				{
					_dialogSettings.ApplySettings(this);
					_dialogSettings.ApplyLocationAndSize(this);
				}
			}
			catch (Exception)
			{
				PrependInPlaceMessage("Cannot read dialog settings from registry.");
			}
		}

		/// <summary>
		/// Prüft ob die im Dialog zu benutzenden Lizenzen Runtimevorsion aufweisen, die nicht kompatibel zu einer der lizenzierungs-
		/// bereitstellenden Runitimeversionen sind. Wenn eine der in Frage kommenden Lizenzen wegen nicht kompatibler Version nicht
		/// genommen werden kann, dann wird geblockt.
		/// </summary>
		/// <returns>True, wenn es mit den im Dialog zu benutzenden Lizenzen keine Probleme gibt.</returns>
		private bool CheckCodeMeterRuntimeVersion()
		{
			ServerRuntimeMap = _licenseBinding.GetCodeMeterRuntimeVersionsPerServer();
			var localCmMgr = new CmManager();
			foreach (var serverCmVersionPair in ServerRuntimeMap)
			{
				if (!localCmMgr.CheckVersion(serverCmVersionPair.Value))
				{
					// The version text is only for the message: the minimum version formats as "6.80".
					// CheckVersion does the actual test.
					var messageText = string.Format(Resources.MsgBoxTextServerVersionTooOld, serverCmVersionPair.Key,
						string.Format("{0}.{1}", Definitions.CMRuntimeMinMajorVersion, Definitions.CMRuntimeMinMinorVersion));
					Misc.ShowMessageBoxWithOwner(Owner, messageText, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Builds Result from the usable entries with the blacklisted containers excluded. In admin
		/// view Result is left unchanged.
		/// </summary>
		private void StartWithSelectedLicense()
		{
			if (!_openedFromLicenseAdmin)
				Result = new LicenseSelectionResult(_licenseBinding.GetUsableLicenses(true, false, _containerToBlock));
		}

		/// <summary>
		/// Continues only when every server runtime version is accepted. It then builds the result,
		/// saves the layout, shows the shared-cache notice for non-admins, writes the cache and
		/// closes with OK.
		/// </summary>
		private void BtnOkClick(object sender, EventArgs e)
		{
			CMRuntimeversionOk = CheckCodeMeterRuntimeVersion();
			if (CMRuntimeversionOk)
			{
				StartWithSelectedLicense();
				StoreDialogSettingsToSettings();
				if (LicenseDataPathIsCommonAppData(_appDataPath) && !Misc.UserIsAnAdmin())
				{
					var infoMessage = string.Format(Resources.LicenseCacheFileForAllUsersWarning, _appDataPath);
					Misc.ShowMessageBoxWithOwner(this, infoMessage, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
				}
				WriteLicenseSettings();
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Esc also lands here because btnCancel is the form's CancelButton. In admin view this is
		/// the Close button, which saves layout and cache. Otherwise FormClosing replaces the
		/// result built at the start with a Cancel result.
		/// </summary>
		private void BtnCancelClick(object sender, EventArgs e)
		{
			StartWithSelectedLicense();
			if (_openedFromLicenseAdmin)
			{
				StoreDialogSettingsToSettings();
				WriteLicenseSettings();
			}
			else
			{
				DialogResult = DialogResult.Cancel;
			}
			CMRuntimeversionOk = true;
			Close();
		}

		/// <summary>
		/// Any close with DialogResult.Cancel, including the title bar close box, leaves Result set
		/// to Cancel.
		/// </summary>
		private void FrmLicenseDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			var button = sender as Button;
			if (button != null && string.Equals(button.Name, "btnOk") && !CMRuntimeversionOk)
			{
				e.Cancel = true;
				return;
			}

			if (DialogResult == DialogResult.Cancel)
			{
				Result = new LicenseSelectionResult(ReturnCodeEnum.Cancel);
			}
		}

		/// <summary>
		/// DoEvents lets the form paint before the slow steps below. Column sizing runs after the
		/// data is in, and width saving is re-enabled only at the end.
		/// </summary>
		private void FrmLicenseDialog_Shown(object sender, EventArgs e)
		{
			Application.DoEvents();

			// Without caller licenses the cache file is the source, and a RefreshNeeded flag from
			// the reader forces a scan. With caller licenses, the cache entries are first marked
			// not available and then overlaid by the caller's list.
			if (_initialProdLicenses.Count == 0)
			{
				_licenseBinding.ReadLicensesFromCryptedFile(CMMgr, BaseProductFilter, _appDataPath, ModuleCodeFilter, _openedFromLicenseAdmin);
				if (_licenseBinding.RefreshNeeded)
					_forceRefresh = true;
			}
			else
			{
				_licenseBinding.ReadLicensesFromCryptedFile(CMMgr, BaseProductFilter, _appDataPath, ModuleCodeFilter, _openedFromLicenseAdmin);
				_licenseBinding.SetNotAvailable();
				_licenseBinding.UpdateOrAddProductLicenses(_initialProdLicenses, false);
			}

			// An empty list or a forced refresh starts a scan with the progress dialog before the
			// grid is sized.
			if (_licenseBinding.Count == 0 || _forceRefresh)
			{
				ReadLicenses(false, new List<License>(), true);
				UpdateStatesOfSelectionDependenceButtons();
			}

			// Reads the auto-book flag from the binding after the cache was loaded.
			AutomaticBooking = _licenseBinding.GetAutoBook();
			dgvFoundLicenses.ClearSelection();
			dgvFoundLicenses.AutoResizeRows();
			// Captures the current widths as defaults and switches the columns to fixed sizing.
			// AutoResizeColumns then fits them once, and saved widths and positions are laid over
			// that.
			SetAutoSizeModeAndStoreDefaultWidth(DataGridViewAutoSizeColumnMode.None, true);
			dgvFoundLicenses.AutoResizeColumns();
			RestoreFoundLicensesDgvColumnWidths();
			RestoreFoundLicensesDgvColumnDisplayPositions();
			_storeHeaderWidthBlocker = false;
		}

		/// <summary>
		/// Copies the in-place message log to the clipboard.
		/// </summary>
		private void lblInPlaceMessages_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(lblInPlaceMessages.Text);
		}

		/// <summary>
		/// Runs a full scan (not limited to localhost). On a remote Windows Server session,
		/// unusable entries get a message box; they are always written to the log with their
		/// number, ID, server, type and session details.
		/// </summary>
		private void readLicensesAndWriteUserDataWorker()
		{
			ReadLicensesAndWriteUserData(false, null);
			if (OS.IsRemoteSessionOnWindowsServer() && _brokenProductLicense.Count > 0)
			{
				var messageText = Resources.LicenseDialog_Label_LicensesInfoRemoteSessionOnWindowsServerAfterSearch_Single;
				if (_brokenProductLicense.Count > 1)
				{
					messageText = string.Format(Resources.LicenseDialog_Label_LicensesInfoRemoteSessionOnWindowsServerAfterSearch_Multi, _brokenProductLicense.Count);
				}
				Misc.ShowMessageBoxWithOwner(this, messageText, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
			}

			if (_brokenProductLicense != null && _brokenProductLicense.Count > 0)
			{
				var messageText = $"Found {_brokenProductLicense.Count} unuseable licenses";
				Logger.Info(messageText);
				foreach (var license in _brokenProductLicense)
				{
					messageText = $"\tLicenseNumber@LicenseID: {license.Product.FeatureMap}@{license.Product.LiNo}";

					Logger.Info(messageText);
					messageText = $"\tID: {license.Product.ProductLicenseId}"; Logger.Info(messageText);
					messageText = $"\tServer: {license.Product.Server}"; Logger.Info(messageText);
					messageText = $"\tTyp: {license.Product.LicenseTypeNameAsString}"; Logger.Info(messageText);
					var serverWin = OS.IsWindowsServer() ? "Yes" : "No";
					messageText = $"\tServer OS: {serverWin}"; Logger.Info(messageText);
					var isRemote = OS.IsRemoteSession() ? "Yes" : "No";
					messageText = $"\tRemote session: {isRemote}"; Logger.Info(messageText);
				}
			}
		}

		/// <summary>
		/// The search toolbar button starts the full scan and report.
		/// </summary>
		private void butSearchLicenses_Click(object sender, EventArgs e)
		{
			readLicensesAndWriteUserDataWorker();
		}

		/// <summary>
		/// Only changes the cursor. Controls stay enabled.
		/// </summary>
		private void DisableForm(bool inAction)
		{
			Cursor.Current = inAction ? Cursors.WaitCursor : Cursors.Default;
		}

		/// <summary>
		/// A validated license is needed before the admin dialogs open. After a change, the first
		/// selected product index is kept across the reload and selected again.
		/// </summary>
		private void btnAdminLicense_Click(object sender, EventArgs e)
		{
			var mgr = new CmManager();
			// Wir müssen im Normalbetrieb tatsächlich versuchen eine Lizenz zu borgen - allein die Validierung
			// ist nicht genug - denn wenn ein anderer zur gleichen Zeit dieses Programm startet, dann wird das
			// LMNoBorrowExpiredInServer nicht geliefert.
			var curLicense = mgr.GetValidatedLicense(this, GetOneSelectedLicense(), false, false);
			if (curLicense == null)
				return;

			if (AdminLicense(curLicense))
			{
				// Die aktuelle Speicherstelle merken und durch Relaoding - was im BtbleCC_Update für
				// die Maximalanzahl der Borrowlizenzen von 3 zu einem nicht mehr synchornentroffsenen
				// Aufbau der Liste mit gepufferten License.Selected war - wieder aktuell machen.
				var savedSelectedLines = _licenseBinding.GetSelectedProductIndexes(1);

				RefreshFoundLicenses();

				if (savedSelectedLines.Count > 0)
				{
					SelectProductOnly(savedSelectedLines[0]);
				}
			}
		}

		/// <summary>
		/// Works only on a single selected row. A failed return shows the error text and logs the
		/// action string set by ReturnBorrowedLicense.
		/// </summary>
		private void btnReturnLicense_Click(object sender, EventArgs e)
		{
			DisableForm(true);
			//hole aktuell fuer das Produkt ausgewaehlten License
			var actionString = "";
			var curLicense = GetOneSelectedLicense();
			var tempLog = new Logger(BaseProduct.InternName);
			if (curLicense == null)
			{
				tempLog.Info("curLicense not found");
				return;
			}

			if (!ReturnBorrowedLicense(curLicense, ref actionString))
			{

				var message = $"{Resources.LicenseUnsuccessfullReturned} {Resources.LicenseUnsuccessfullReturnedSuggestion}";

				var caption = "Error during license operation";
				Misc.ShowMessageBoxWithOwner(Owner, message, caption, MessageBoxIcon.Error, Logger);
				tempLog.Info(actionString);
				return;
			}

			RemoveBorrowedLicenseFromDgv(curLicense);

			DisableForm(false);
		}

		/// <summary>
		/// Does nothing when the license is not in the list as a borrowed entry. Otherwise it
		/// removes that product block, finds the master entry's index, reloads and selects the
		/// master at that index.
		/// </summary>
		private void RemoveBorrowedLicenseFromDgv(License license)
		{
			var brlIndex = _licenseBinding.GetProductIndexOfBorrowedLicense(license);
			if (brlIndex < 0)
			{
				return;
			}

			_licenseBinding.PullProductLicenseFrom(brlIndex);

			btnCancel.Text = Resources.Button_Close;

			var mlIndex = _licenseBinding.GetProductIndexOfMasterLicense(license);

			// OpenVISION-47472/33945: Worst case: One borrowed license left in the list. Returning this in here
			// left in the list with selected == true but unusable. If you then readd the borrowed license it is
			// looking correct in the app.
			// OpenVISION-33945: After Return Borrowed License the selection seas lost

			RefreshFoundLicenses();
			if (mlIndex >= 0)
				SelectProductOnly(mlIndex);
		}


		/// <summary>
		/// Borrowing is refused on Windows Server. Otherwise the flow is: validate, optionally ask
		/// for an activation key that limits the borrow days, validate again, borrow, write user
		/// data on the borrowed license, then reload and select the new entry.
		/// </summary>
		private void btnBorrowLicense_Click(object sender, EventArgs e)
		{
			DisableForm(true);

			//Make sure this is not a borrowing server
			if (OS.IsWindowsServer())
			{
				var messageText = Resources.LicenseDialog_BorrowLicenseOnServer;
				Misc.ShowMessageBoxWithOwner(this, messageText, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
				return;
			}
			var mgr = new CmManager();
			var curLicense = mgr.GetValidatedLicense(this, GetOneSelectedLicense(), false, true);
			if (curLicense == null)
				return;

			Logger.Info("Button clicked: btnBorrowLicense_Click");

			// OpenVISION-36659: If activation keys are active, borrow licenses only with the certain maximum return date.
			var activationKey = "";
			// Days allowed without an activation key. With activation keys it is computed again
			// from the entered key, and a negative result stops the borrow.
			var maxBorrowDays = CmManager.GetMaxBorrowDaysFromLicense(curLicense, "", Logger);
			if (curLicense.UseActivationKeys)
			{
				var activationDialog = new ActivationDialog(curLicense, Language, BaseProduct);
				if (activationDialog.ShowDialog(this) != DialogResult.OK)
					return;

				activationKey = activationDialog.UsedActivationKey;

				maxBorrowDays = CmManager.GetMaxBorrowDaysFromLicense(curLicense, activationKey, Logger);
				if (maxBorrowDays < 0)
				{
					Logger.Info("btnBorrowLicense_Click returned. Reason: maxBorrowDays < 0");
					Misc.ShowMessageBoxWithOwner(this, Resources.License_InvalidDateInActivationKey, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
					return;
				}
			}

			// Validates again after the dialogs, because the license state may have changed while
			// they were open.
			curLicense = mgr.GetValidatedLicense(this, curLicense, false, true);
			if (curLicense != null)
			{
				var borrowedCmContainer = BorrowLicense(curLicense, (uint)maxBorrowDays, Logger);
				if (borrowedCmContainer != null)
				{
					var mgrOnBorrowedLicense = new CmManager();
					mgrOnBorrowedLicense.WriteUserData(curLicense, activationKey, Logger);

					RefreshFoundLicenses();

					var index = _licenseBinding.GetProductIndexOfBorrowedLicense(borrowedCmContainer, curLicense);
					if (index >= 0)
						SelectProductOnly(index);

					btnCancel.Text = Resources.Button_Close;
				}
			}
			DisableForm(false);
		}

		/// <summary>
		/// Compares by LiNo only: with old numbers {10, 11} and current {10, 11, 12}, only the
		/// entry with LiNo 12 is returned. An entry whose number was already present is not counted
		/// as new.
		/// </summary>
		private List<ProductLicense> FindNewProductLicenses(List<ProductLicense> oldLicenses)
		{
			var newLicenses = _licenseBinding.GetProductLicenses().ToList();
			var filteredNewLicenses = new List<ProductLicense>();
			var originalLicenses = oldLicenses.Select(l => l.Product.LiNo).ToArray();
			foreach (var each in newLicenses)
			{
				if (!originalLicenses.Contains(each.Product.LiNo))
					filteredNewLicenses.Add(each);
			}
			return filteredNewLicenses;
		}

		/// <summary>
		/// Takes a snapshot before the transaction so new entries can be found afterwards. A single
		/// new entry that can be found is selected; one that cannot gets the
		/// activated-but-not-found message.
		/// </summary>
		private void btnActivateLicense_Click(object sender, EventArgs e)
		{
			// save the current licenses for later comparison
			List<ProductLicense> currentLicenses = new List<ProductLicense>();
			foreach (var license in _licenseBinding.GetProductLicenses())
				currentLicenses.Add(license);

			var reReadLicensesDone = false;
			if (HandleLicenseCentralTransaction(sender, out reReadLicensesDone))
			{
				var newLicensesFound = FindNewProductLicenses(currentLicenses);
				var autoSelect = -1;
				if (newLicensesFound.Count == 1)
					autoSelect = _licenseBinding.GetProductLicenses().IndexOf(newLicensesFound.First());

				if (autoSelect != -1)
				{
					SelectProductOnly(autoSelect);
					return;
				}

				if (newLicensesFound.Count == 1) // no auto-selection, the license may have been activated BUT NOT VALID or not to be shown for the current program version
					Misc.ShowMessageBoxWithOwner(Owner, Resources.LicenseDialog_LicensesActivatedButNotFound, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);

			}
		}

		/// <summary>
		/// this helper class implements the transaction logic,which means starting the ActivationDialog with the mode
		/// given by the mode parameter.
		/// </summary>
		/// <param name="mode">the <see cref="ActivationMode"/> to use in the activation dialog</param>
		/// <param name="curLicense"></param>
		/// <param name="ticketStatus"></param>
		/// <param name="fileBasedDirect"></param>
		/// <returns>true, if the transaction succeeded, otherwise false</returns>
		private bool StartActivationProgressDialog(ActivationMode mode, License curLicense, TicketStatusHolder ticketStatus, bool fileBasedDirect)
		{
			// start the activation dialog
			var enterTicket = new EnterTicket(BaseProduct, mode, curLicense, ticketStatus, fileBasedDirect, _userWithSpecialRights, Language);
			return enterTicket.ShowDialog() == DialogResult.OK || enterTicket.ActionSucceeded;
		}

		/// <summary>
		/// Handle the license activation transaction procedure ...
		/// </summary>
		/// <param name="reReadLicensesDone"></param>
		/// <returns>Indicates that a there was relevant change in the licenses, true so</returns>
		private bool HandleLicenseActivation(out bool reReadLicensesDone)
		{
			reReadLicensesDone = false;
			var enterTicket = new EnterTicket(BaseProduct, ActivationMode.LicenseActivation, null, null, false, _userWithSpecialRights, Language);
			if (enterTicket.ShowDialog() == DialogResult.OK || enterTicket.ActionSucceeded)
			{
				if (enterTicket.ActionSucceeded)
				{
					ReadLicensesAndWriteUserData(true, null);
					reReadLicensesDone = true;
					var ticketId = enterTicket.GetLastActivatedTicketId();
					foreach (var i in Enumerable.Range(0, dgvFoundLicenses.RowCount))
					{
						var license = _licenseBinding.GetLicense(i);
						if (license.TicketId == ticketId)
							license.Usable = true;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Handle the license return transaction procedure ...
		/// </summary>
		/// <returns>false, the abort the transaction, true to go on</returns>
		private bool HandlePrepareLicenseReturn()
		{
			// Every check below returns false to stop the return. Only a final true lets the
			// ticket dialog open.
			var curLicense = GetOneSelectedLicense();

			// OpenVISION-33731: Break if not license object is given ...
			if (curLicense == null)
				return false;

			var askBeforeReturn = true;
			// For borrowable types, a license is refused while it still has borrowed copies or
			// when it can no longer be read back. The message names the count, with a separate
			// text for exactly one copy.
			if (curLicense.IsBorrowableLicenseType())
			{
				// wenn eine borgende Lizenz über eine neue nicht Demo - Lizenz zurückgegeben wird, nur richtig verborgte Lizenzen dürfen auch zurückgegeben werden
				var workCurLicense = CMMgr.UpdateSingleLicense(curLicense, false);
				if (workCurLicense.Product == null || workCurLicense.Product.LicenseTypeBorrowedLicenses > 0)
				{
					var messageText1 = string.Format(Resources.LicenseDialog_LicensesCanNotReturnedBorrowingMulti, workCurLicense.Product?.LicenseTypeBorrowedLicenses);
						if (workCurLicense.Product?.LicenseTypeBorrowedLicenses == 1)
					{
						messageText1 = Resources.LicenseDialog_LicensesCanNotReturnedBorrowingSingle;
					}
					Misc.ShowMessageBoxWithOwner(Owner, messageText1, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
					return false;
				}
				// A prepared borrowable license asks once about data loss, and the general
				// confirmation below is then skipped.
				if (!curLicense.LicenseIsUnprepared)
				{
					askBeforeReturn = false;
					var answer = MessageBox.Show(Owner,
						Resources.LicenseDialog_AskReturnWithDataLoss,
						Resources.MsgBoxCaption_Std, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					if (answer != DialogResult.Yes)
						return false;
				}
			}
			else
			{
				//falls die Lizenz nicht unvorbereitet ist, ein HASP key aber nicht da ist, blockieren.
				if (!GetAdminAccessIfRequired(curLicense, ActivationMode.LicenseReturn))
					return false;
			}

			// OpenVISION-33506: Do not ask
			if (askBeforeReturn)
			{
				var result = MessageBox.Show(Owner,
					Resources.LicenseDialog_AskReturn,
					Resources.MsgBoxCaption_Std,
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question);

				if (result != DialogResult.Yes)
					return false;
			}

			return true;
		}

		/// <summary>
		/// handle transactions without a selected license ... doesn't return in every cases - this we'll see ...
		/// </summary>
		/// <param name="transactionMode"></param>
		/// <param name="transactionResult"></param>
		/// <returns></returns>
		private bool HandleTransactionWithoutSelection(ActivationMode transactionMode, out bool transactionResult)
		{
			// Return and update with no single selected license open the ticket dialog with no
			// license. The return value true tells the caller that the transaction was handled
			// here.
			var curLicense = GetOneSelectedLicense();
			//OpenVisIon-30901
			if ((transactionMode == ActivationMode.LicenseReturn || transactionMode == ActivationMode.LicenseUpdate) && curLicense == null)
			{
				transactionResult = StartActivationProgressDialog(transactionMode, null, null, false);
				return true;
			}
			transactionResult = false;
			return false;
		}

		/// <summary>
		/// Reads the Tag set on the toolbar buttons in InitializeComponent. Activate and the import
		/// button share LC_ACTION_ACTIVATE; senders that are not toolbar buttons give Unknown.
		/// </summary>
		private ActivationMode CalculateTransactionMode(object sender)
		{
			var ts = sender as ToolStripButton;
			if (ts == null)
				return ActivationMode.Unknown;

			if (ts.Tag.ToString() == "LC_ACTION_RETURN")
				return ActivationMode.LicenseReturn;
			if (ts.Tag.ToString() == "LC_ACTION_ACTIVATE")
				return ActivationMode.LicenseActivation;
			if (ts.Tag.ToString() == "LC_ACTION_UPDATE")
				return ActivationMode.LicenseUpdate;
			return ActivationMode.Unknown;
		}

		/// <summary>
		/// handle the case, that a raberry ticket OR local ticket is involved in the central transaction
		/// </summary>
		/// <param name="transactionMode"></param>
		/// <param name="reReadLicensesDone"></param>
		/// <returns></returns>
		private bool HandleTransactionWithLicense(ActivationMode transactionMode, out bool reReadLicensesDone)
		{
			reReadLicensesDone = false;
			TicketStatusHolder ticketStatus = null;
			var curLicense = GetOneSelectedLicense();
			var result = false;

		// default ist false;
			var fileBasedDirect = false;
			if (!string.IsNullOrEmpty(curLicense.TicketId))
			{
				// create a new ticket status holder and do the needed message processing
				ticketStatus = new TicketStatusHolder(curLicense, BaseProduct.InternName);
				// No ticket information means the ticket could not be validated, so the
				// transaction stops with an error.
				if (ticketStatus.TicketInformationHelper == null)
				{
					var messageText = Resources.SAW_ServerError_TicketValidation;
					Misc.ShowMessageBoxWithOwner(Owner, messageText, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
					return false;
				}

				// if json results are already handled, leave this method
				if (ticketStatus.JsonResultHandled)
					return false;

				// derive the return code in accordance to the license data from the return value of feature map
				ticketStatus.TicketUpdateAvailableReturnCode = ticketStatus.TicketInformationHelper.TicketStatus;

				// Any non-zero code from the shared result handler ends the transaction, since
				// that handler has already dealt with it.
				if ((int)SortedTicketInformationHelperUtilities.HandleTicketUpdateResults(Owner, ticketStatus, curLicense, BaseProduct, transactionMode, _userWithSpecialRights, Language) != 0)
					return false;

				if (transactionMode == ActivationMode.LicenseUpdate)
				{
					// 		  [OpenVISION-24235] do not start the enter ticket dialog, if no updateable result was found...
					if (!ticketStatus.TicketInformationHelper.TicketLineUpdateOrAutoUpdateAvailable(ticketStatus.Serial, _userWithSpecialRights) || (!ticketStatus.TicketIsActivatable && !ticketStatus.TicketIsAutoUpdateable))
						return false;

					// An activatable update on localhost is applied directly and followed by a
					// rescan that writes the user data. On a remote server the user is pointed to
					// the setup downloads and, on Yes, continues in file-based mode.
					if (ticketStatus.TicketUpdateAvailableReturnCode == ReturnCodeEnum.TicketIsActivateable)
					{
						if (curLicense.IsFromLocalhost)
						{
							if (LicenseSelector.UpdateTicket(ticketStatus) == ReturnCodeEnum.TicketOperationSuccess)
							{
								ReadLicensesAndWriteUserData(false, curLicense);
								reReadLicensesDone = true;
								return true;
							}
							return false;
						}
						// The language only switches between the German and the English download
						// page. Other languages get English.
						var downloadLink = "https://www.vendor.example/visionSetups/en/";
						if (Language == "DEU")
							downloadLink = "https://www.vendor.example/visionSetups/de/";

						var foundRemoteLicenseMessage = string.Format(Resources.LicenseDialog_FoundRemoteLicense, curLicense.Server);
						var downloadSection = Resources.LicenseDialog_Downloadbereich;
						var message = new MessageDialog(foundRemoteLicenseMessage, downloadSection, downloadLink, Language, BaseProduct);
						if (message.ShowDialog() == DialogResult.Yes)
						{
							result = true;
							fileBasedDirect = true;
						}
					}
					else if (ticketStatus.TicketUpdateAvailableReturnCode == ReturnCodeEnum.TicketIsAutoUpdateable)
					{
						if (curLicense.IsFromLocalhost)
						{
							if (LicenseSelector.AutoUpdateTicket(ticketStatus) == ReturnCodeEnum.TicketOperationSuccess)
								return true;

						return false;
						}
						var downloadLink = "https://www.vendor.example/visionSetups/en/";
						if (Language == "DEU")
							downloadLink = "https://www.vendor.example/visionSetups/de/";

						var foundRemoteLicenseMessage = string.Format(Resources.LicenseDialog_FoundRemoteLicense, curLicense.Server);
						var downloadSection = Resources.LicenseDialog_Downloadbereich;
						var message = new MessageDialog(foundRemoteLicenseMessage, downloadSection, downloadLink, Language, BaseProduct);
						if (message.ShowDialog() == DialogResult.Yes)
						{
							result = true;
						}
					}
					else if (ticketStatus.TicketUpdateAvailableReturnCode == ReturnCodeEnum.TicketIsFreeToActivate)
					{
						var messageText = Resources.SAW_EnterTicket_NoUpdateFound;
						Misc.ShowMessageBoxWithOwner(Owner, messageText, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
						return false;
					}
				}

				// Return needs a rehostable ticket line and ticket. A local license is rehosted in
				// place; a remote one needs the user's Yes and then continues in file-based mode.
				if (transactionMode == ActivationMode.LicenseReturn)
				{
					// OpenVISION-24236: check, it this is a remotely available license AND allowed to rehost
					if (!ticketStatus.TicketInformationHelper.TicketLineIsRehostable(ticketStatus.Serial, _userWithSpecialRights) || !ticketStatus.TicketIsRehostable)
					{
						Misc.ShowMessageBoxWithOwner(Owner, Resources.LicenseDialog_LicensesCanNotReturned, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
						return false;
					}

					// OpenVISION-24503/24506: Check, if license is local or not. Remote licenses need to start a website
					if (curLicense.IsFromLocalhost)
					{
						if (LicenseSelector.RehostTicket(ticketStatus, Language) == ReturnCodeEnum.TicketOperationSuccess)
							return true;

						return false;
					}
					var message = string.Format(Resources.LicenseDialog_LicenseCanNotReturnedOffline, curLicense.Server);
					if (MessageBox.Show(this, message, Resources.MsgBoxCaption_Std, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						fileBasedDirect = true;
						result = true;
					}
				}
			}
			else
			result = true;
			// result is false unless one of the branches above allowed the dialog, so reaching
			// here without consent opens nothing.
			return result && StartActivationProgressDialog(transactionMode, curLicense, ticketStatus, fileBasedDirect);
		}

		/// <summary>
		/// Order of checks: maintenance mode, transaction mode from the button, the no-selection
		/// case, return preparation or the activation path, and finally the ticket handling.
		/// reReadLicensesDone is true only when a step has already rescanned the list.
		/// </summary>
		private bool HandleLicenseCentralTransaction(object sender, out bool reReadLicensesDone)
		{
			if(_maintenanceMode)
			{
				var messageText = string.Format(Resources.AdminLicense_MaintenanceMode, _maintenanceModeUntilDate, _maintenanceModeUntilTime);
				Misc.ShowMessageBoxWithOwner(null, messageText, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
				reReadLicensesDone = false;
				return false;
			}

			// get the available transaction mode ...
			var transactionMode = CalculateTransactionMode(sender);
			if (transactionMode == ActivationMode.Unknown)
			{
				reReadLicensesDone = false;
				return false;
			}

			if (HandleTransactionWithoutSelection(transactionMode, out var transactionResult))
			{
				reReadLicensesDone = false;
				return transactionResult;
			}

			reReadLicensesDone = false;
			// Activation returns from inside the switch. Only return (after preparation) and
			// update fall through to the ticket handling.
			switch (transactionMode)
			{
				// license return preparation phase
				case ActivationMode.LicenseReturn:
					{
						var mayReturn = HandlePrepareLicenseReturn();
						if (!mayReturn)
						{
							reReadLicensesDone = false;
							return false;
						}
					}

					break;
				case ActivationMode.LicenseActivation:
					{
						return HandleLicenseActivation(out reReadLicensesDone);
					}
			}

			// handle everything if a ticket is involved ...
			return HandleTransactionWithLicense(transactionMode, out reReadLicensesDone);
		}


		/// <summary>Wenn es genau einen selektierten Eintrag gibt, dann liefert diese Methode eine Referenz auf diese Lizenz, ansonsten null.</summary>
		/// <returns></returns>
		private License GetOneSelectedLicense()
		{
			if (dgvFoundLicenses.SelectedRows.Count == 1)
			{
				var rowIdx = dgvFoundLicenses.Rows.GetFirstRow(DataGridViewElementStates.Selected);
				if (rowIdx >= 0)
					return _licenseBinding.GetLicense(rowIdx);
			}
			return null;
		}

		private bool IsFirstLineInSelection()
		{
			return dgvFoundLicenses.SelectedRows.Count > 0 && dgvFoundLicenses.Rows[0].Cells[0].Selected;
		}

		private bool NothingSelected()
		{
			return dgvFoundLicenses.SelectedRows.Count == 0;
		}

		private bool IsOnlyOneSelected()
		{
			return dgvFoundLicenses.SelectedRows.Count == 1;
		}

		private bool IsLastLineInSelection()
		{
			if (dgvFoundLicenses.SelectedRows.Count > 0)
			{
				var lastLine = dgvFoundLicenses.Rows.Count - 1;
				return dgvFoundLicenses.Rows[lastLine].Cells[0].Selected;
			}
			return false;
		}

		/// <summary>
		/// Update never needs admin access, and neither do types other than 1. For type 1, an
		/// unprepared license may be returned but not used otherwise, and a prepared one needs the
		/// password dialog. A license that can no longer be read back is refused.
		/// </summary>
		private bool GetAdminAccessIfRequired(License curLicense, ActivationMode mode)
		{
			if (mode == ActivationMode.LicenseUpdate)
				return true;
			var workCurLicense = CMMgr.UpdateSingleLicense(curLicense, false).Product;
			if (workCurLicense == null)
				return false;
			if (workCurLicense.LicenseType != 1)
				return true;
			if (workCurLicense.LicenseIsUnprepared)
			{
				if (mode == ActivationMode.LicenseReturn)
					return true;
				Misc.ShowMessageBoxWithOwner(this, Resources.License_NotPrepared, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
				return false;
			}

			var passwordDialog = new PasswordDialog(workCurLicense, Language, BaseProduct);
			if (passwordDialog.ShowDialog(this) != DialogResult.OK)
				return false;
			return true;
		}

		/// <summary>
		/// An unprepared license must first get a password in the change-password dialog, which
		/// also replaces the password prompt. Only type 1 can be administered; the result is true
		/// only when the admin dialog ends with OK.
		/// </summary>
		private bool AdminLicense(License curLicense)
		{

			var doPasswordRequest = true;
			if (curLicense.LicenseIsUnprepared)
			{
				Misc.ShowMessageBoxWithOwner(this, Resources.License_NotPreparedWithPwd, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
				var changePasswordDialog = new ChangePasswordDialog(curLicense, Language, BaseProduct);
				if (changePasswordDialog.ShowDialog(this) != DialogResult.OK)
					return false;
				doPasswordRequest = false;
			}

			if (curLicense.LicenseType != 1)
			{
				Logger.Info("BorrowLicense found an unexpected LicenseType. These happens sometimes when the license server is not available");
				Misc.ShowMessageBoxWithOwner(this, Resources.License_InvalidLicenseTypeAtBorrowing, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
				return false;
			}
			if (doPasswordRequest)
			{
				var passwordDialog = new PasswordDialog(curLicense, Language, BaseProduct);
				if (passwordDialog.ShowDialog(this) != DialogResult.OK)
					return false;
			}
			var adminLicensesDialog = new AdminLicensesDialog(curLicense, Language, BaseProduct, Logger);

			if (adminLicensesDialog.ShowDialog(this) == DialogResult.OK)
				return true;
			return false;
		}

		/// <summary>
		/// Only type 2 entries can be returned. If no matching container license is found,
		/// errorResult stays 0 and the method reports success without calling the return. A thrown
		/// exception also leaves it 0.
		/// </summary>
		private bool ReturnBorrowedLicense(License curLicense, ref string message)
		{

			var errorResult = (CodeMeter.ErrorCodes2)0;
			if (curLicense.LicenseType != 2)
			{
				message = "Wrong licenses type";
				return false;
			}

			var cmLicense = CmManager.FindCmLicenseFromLicense(curLicense);
			if (cmLicense != null)
			{
				try
				{
					var wibuMgr = new WibuLicenseManager(cmLicense.FirmCode);
					errorResult = wibuMgr.ReturnLicense(cmLicense, Logger);
					if (errorResult != 0)
						message = errorResult.ToString();
				}
				catch (Exception ex)
				{
					Logger.Info("Unexpected error within ReturnBorrowedLicense: {0}", ex.Message);
					message = ex.Message;
				}
			}
			// Ergebnis wird für das gesamte Dialog genommen
			return errorResult == 0;
		}

		/// <summary>
		/// Unknown product codes keep the suite name. For example, the Vissim code with actId "A"
		/// gives "CommonDialogs.WibuCmLif.Unavailable_(BL-Vissim)_A.WibuCmLif".
		/// </summary>
		private string CalculateLifTemplateName(License license, string actId)
		{
			var prod = "BL-Suite";
			switch (license.ProductCode)
			{
				case Definitions.VisumProductCode:
					prod = "BL-Visum";
					break;
				case Definitions.VissimProductCode:
					prod = "BL-Vissim";
					break;
				case Definitions.ViswalkProductCode:
					prod = "BL-Viswalk";
					break;
				case Definitions.VistroProductCode:
					prod = "BL-Vistro";
					break;
				case Definitions.SuiteProductCode:
					prod = "BL-Suite";
					break;
			}
			const string head = "CommonDialogs.WibuCmLif.Unavailable_";
			const string tail = ".WibuCmLif";

			return head + "(" + prod + ")_" + actId + tail;
		}

		/// <summary>
		/// Matches the error by its enum name, by two decimal-digit strings that ToString gives for
		/// values without a name, and by value 212. Each match shows its own message. true means
		/// the error was reported and the caller should stop.
		/// </summary>
		private bool HandleWibuErrorResult(CodeMeter.ErrorCodes2 errorResult, Logger log)
		{
			const string LtDoTransferLicenseTransferDeactivatedCode = "LtDoTransferLicenseTransferDeactivated";
			if (errorResult.ToString() == LtDoTransferLicenseTransferDeactivatedCode)
			{
				log.Info("Unexpected error within normal BorrowedLicense: {0}", errorResult.ToString());
				Misc.ShowMessageBoxWithOwner(Owner, Resources.MsgBoxText_BorrowLicenseFailed_LtDoTransferLicenseTransferDeactivated,
						Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
				return true;
			}
			else if (errorResult.ToString() == "3489726481")
			{
				log.Info("Unexpected error within normal BorrowedLicense: {0} : LtDoTransferMaxBorrowDurationExceeded", errorResult.ToString());
				Misc.ShowMessageBoxWithOwner(Owner, Resources.MsgBoxText_BorrowLicenseFailed_LtDoTransferMaxBorrowDurationExceeded,
						Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
				return true;
			}
			else if (errorResult.ToString() == "3491496057")
			{
				log.Info("Unexpected error within normal BorrowedLicense: {0} : LtDoTransferBorrowTimeDiffTooLarge", errorResult.ToString());
				Misc.ShowMessageBoxWithOwner(Owner, Resources.MsgBoxText_BorrowLicenseFailed_LtDoTransferBorrowTimeDiffTooLarge,
						Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
				return true;
			}
			else if (errorResult == (CodeMeter.ErrorCodes2)212)
			{
				log.Info("Error within normal BorrowedLicense: {0}: ", errorResult.ToString());
				Misc.ShowMessageBoxWithOwner(Owner, Resources.MsgBoxText_BorrowLicenseFailed_NoMoreLicenses,
						Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Führt das Borgen durch und öffnet dazu den BorrowOptionsDialog
		/// </summary>
		/// <param name="curLicense"></param>
		/// <param name="maxBorrowDays">Maximale Anzahl von borgbaren Tagen. Die wird übergeben, damit Activation Keys
		/// berücksichtigt werden können.</param>
		/// <param name="log"></param>
		/// <returns>Der zum Borgen verwendete CmContainer oder null.</returns>
		private CmContainer BorrowLicense(License curLicense, uint maxBorrowDays, Logger log)
		{
			var cmMgr = new CmManager();
			// OpenVISION-56629: First check, if we are allowed to borrow (= test borrowable property of license)
			if (curLicense.LicenseType != 1)
			{
				log.Info("BorrowLicense found an unexpected LicenseType. These happens sometimes when the license server is not available");
				Misc.ShowMessageBoxWithOwner(this, Resources.License_InvalidLicenseTypeAtBorrowing, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
				return null;
			}

			var cmLicense = CmManager.FindCmLicenseFromLicense(curLicense);
			if (cmLicense != null)
			{
				// wibuMgr = box
				var wibuMgr = new WibuLicenseManager(cmLicense.FirmCode);
				try
				{
					// Prüfung, ob schon Speicherung für diese Lizenz existiert; wenn ja, dann entscheiden, ob weitermachen oder nicht.
					var borrowOptions = new BorrowOptionsDialog(curLicense, cmLicense, maxBorrowDays, Language, BaseProduct);
					if (borrowOptions.ShowDialog(this) != DialogResult.OK)
						return null;
					var borrowCmContainer = borrowOptions.GetChoosenCmContainer();

					// look for already existing licenses and do not allow them ...
					var existingLicenses = wibuMgr.ListAllLicenses(false, true, borrowCmContainer);
					// A mask of 0 skips the duplicate check. Otherwise the borrow is refused when
					// the target already holds a license with the same product code and feature
					// map.
					if (borrowCmContainer.Mask != 0)
					{
						foreach (var existingLicense in existingLicenses)
						{
							if (cmLicense.ProductCode == existingLicense.ProductCode && cmLicense.FeatureMap == existingLicense.FeatureMap)
							{
								var type = Resources.DongleTypeSoft;
								if (borrowCmContainer.Mask != Definitions.CmBoxMaskUFC)
									type = Resources.DongleTypeUSB;

								var txtMsg = string.Format(Resources.MsgBoxText_LicenseExists, type, borrowCmContainer);
								Misc.ShowMessageBoxWithOwner(Owner, txtMsg, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
								return null;
							}
						}
					}

					//########## OpenVISION-52108: HASP Fehlermeldung "User LM_NFNetwork limit reached - no more licenses for feature 1" ##########
					//zugriff auf die CM Box nochmal absichern
					var workCurLicense = cmMgr.UpdateSingleLicense(curLicense, false).Product;
					if (workCurLicense == null)
					{
						Misc.ShowMessageBoxWithOwner(Owner, Resources.MsgBoxText_LicenseChanged, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
						return null;
					}
					// A changed update counter means the license was modified since the list was
					// read, so the borrow stops instead of working on stale data.
					if (workCurLicense.UserDataUpdateCounter != curLicense.UserDataUpdateCounter)
					{
						Misc.ShowMessageBoxWithOwner(Owner, Resources.MsgBoxText_LicenseChanged, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
						return null;
					}

					var createAutomatically = borrowCmContainer.CreateAutomatically;
					if (createAutomatically)
						borrowCmContainer = wibuMgr.RegisterCmContainer(CalculateLifTemplateName(curLicense, Definitions.CMActIdBorrowClient), false);

					// The borrow seconds are read before the options dialog is disposed.
					var borrowSeconds = borrowOptions.GetBorrowSeconds();
					borrowOptions.Dispose();

					DisableForm(true);


					var result = wibuMgr.BorrowLicense(borrowCmContainer, cmLicense, borrowSeconds, log);
					if (result != 0)
					{
						var wibuErrorHandlingAvailable = HandleWibuErrorResult(result, log);
						if (wibuErrorHandlingAvailable)
							return null;

						log.Info("Unexpected error within normal BorrowedLicense: {0}", result.ToString());
						//try legacy
						if (createAutomatically)
						{
							log.Info("*** Try to use legacy container ***");
							wibuMgr.DeleteContainer(borrowCmContainer, log);
							// We need to recreate the container (like we are trying to do the same for USB) because the container 
							// creation could stored some information in the container which are not cleared even if using the useExisting flag.
							borrowCmContainer = wibuMgr.RegisterCmContainer(CalculateLifTemplateName(curLicense, Definitions.CMActIdBorrowClient_Legacy), false);
							result = wibuMgr.BorrowLicense(borrowCmContainer, cmLicense, borrowSeconds, log);
							if (result != 0)
							{
								log.Info("Unexpected error within legacy BorrowedLicense: {0}", result.ToString());
								wibuMgr.DeleteContainer(borrowCmContainer, log);
							}
						}
					}
					// Checks the final result, which may come from the legacy retry. Known errors
					// get their own message, and any other code gets the general failure text.
					if (result != 0)
					{
						var wibuErrorHandlingAvailable = HandleWibuErrorResult(result, log);
						if (wibuErrorHandlingAvailable)
							return null;

						Misc.ShowMessageBoxWithOwner(Owner, Resources.MsgBoxText_BorrowLicenseFailed, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
						log.Info("Unexpected error within BorrowedLicense: {0}", result.ToString());
						DisableForm(false);
						return null;
					}

					return borrowCmContainer;
				}
				catch (Exception ex)
				{
					Misc.ShowMessageBoxWithOwner(Owner, Resources.MsgBoxText_BorrowLicenseFailed, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
					log.Info("Unexpected error within BorrowedLicense: {0}", ex.Message);
					DisableForm(false);
					return null;
				}
			}

			DisableForm(false);
			return null;
		}
		/// <summary>
		/// Widens the scan beyond localhost for this and later scans. After the scan it writes user
		/// data only for a given borrowable license and then updates the button states. Trace
		/// prints the scan time in milliseconds.
		/// </summary>
		private void ReadLicensesAndWriteUserData(bool autoSelection, License curLicense)
		{
			// OpenVISION-8560
			var stopWatch = Stopwatch.StartNew();
			_readFromLocalhostOnly = false;
			Logger.Info("ReadLicensesAndWriteUserData...");
			ReadLicenses(false, new List<License>(),true);
			if (autoSelection)
				AutoSelectLicense();
			var stopWatchMs = stopWatch.ElapsedMilliseconds;
			Trace.WriteLine($"ReadLicenses {stopWatchMs}ms");
			if (curLicense != null && curLicense.IsBorrowableLicenseType())
			{
				var cmMgr = new CmManager();
				cmMgr.WriteUserData(curLicense, null, Logger);
			}
			UpdateStatesOfSelectionDependenceButtons();
			Logger.Info("ReadLicensesAndWriteUserData... SUCCEEDED");
		}

		/// <summary>
		/// Codemeter-Lizenzen lesen.
		/// </summary>
		/// <param name="serverOnly"></param>
		private void ReadLicenses(bool serverOnly, List<License> licensesToUpdate, bool resetActId)
		{
			var stopWatch = Stopwatch.StartNew();
			ReadCodeMeterLicenses(serverOnly, licensesToUpdate, resetActId);
			dgvFoundLicenses.ClearSelection();
			stopWatch.Stop();
			PrependInPlaceMessage($@"Getr Licenses Duration: {stopWatch.Elapsed}");
		}

		private bool QuickValidateLicenseAndGetStatistics(License license, ref int freeLicenses, ref uint borrowedLicenses)
		{
			return CMMgr.QuickValidateLicenseAndGetStatistics(license, ref freeLicenses,ref borrowedLicenses);
		}

		/// <summary>
		/// Benutzt ReadLicensesHelper, um die Lizenzen zu ermitteln.
		/// </summary>
		private void ReadCodeMeterLicenses(bool serverOnly, List<License> licensesToUpdate, bool resetActId)
		{
			if (_forceRefresh) // OpenVISION-34415/34391: If Refresh is needed, do not reset to localhost only 
				_readFromLocalhostOnly = false;
			if (resetActId)
			{
				// Clearing these two filter values makes the scan include all ActIds and product
				// variants for the base product.
				BaseProductFilter.ActId = null;
				BaseProductFilter.ProductVariant = null;
			}
			var reader = new ReadLicensesHelper(CMMgr, BaseProductFilter, ModuleCodeFilter, serverOnly, _readFromLocalhostOnly, licensesToUpdate);
			var progressHandle = new TaskDialogWrapper.ProgressHandle(true);
			Task.Run(() =>
			{
				try
				{
					reader.ReadCodeMeterLicenses();
				}
				finally
				{
					progressHandle.SetCompleted();
				}
			});
			var msg = Resources.LicenseDialog_SearchLicensesExplanation;
			var heading = Resources.SearchAllLicenses;
			var cancel = Resources.Button_Cancel; // Abbrechen
			var headingMain = Resources.LicenseDialog_license_management + " - " + BaseProduct.ExternName;
			var closeButton = TaskDialogWrapper.ShowVisionMessageDialog
				(
					Handle,
				   	headingMain,
					TaskDialogWrapper.TaskDialogIcon.None,
					heading, // SearchLicenses
					msg,
					cancel,
					null,
					null,
					null,
					null,
					null,
					null,
					progressHandle,
					1000 // OpenVISION-42444: 250ms reicht meist nicht aus, wenn der lic Server sehr lange nicht erreichbar ist, deshalb 10s bzw. 1s zur Aktualisierung des LicDlg verwenden
				);
			_licenseBinding.SetNotAvailable();
			if (closeButton == TaskDialogWrapper.VisionMessageDialogButton.AutoClosed)
			{
				Logger.Info($"Found {_licenseBinding.Count} licenses");
				_licenseBinding.UpdateOrAddProductLicenses(reader.ProductLicenses, false);
				Logger.Info($"Found {reader.ProductLicenses.Count} Product Licenses");

			}

			// The "no licenses" hint and picture show only when the list ends up empty.
			var showMessagesInGrid = _licenseBinding.Count == 0;
			lblLicensesInfo.Visible = showMessagesInGrid;
			pictureBoxInformationNoLicenseFound.Visible = showMessagesInGrid;
			dgvFoundLicenses.AutoResizeRows();
			// Errors collected by the reader are shown together in one message box, separated by
			// blank lines.
			if (reader.Messages.Count > 0)
				Misc.ShowMessageBoxWithOwner(this,
					Resources.MsgBoxText_this_errors_occurred + "\n\n" + string.Join("\n\n", reader.Messages), Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
			_brokenProductLicense = reader.BrokenProductLicenses;
		}

		/// <summary>
		/// Widths in column collection order, not display order.
		/// </summary>
		public List<int> GetColumnWidths()
		{
			return
				dgvFoundLicenses.Columns.Cast<DataGridViewColumn>().Select(curCol => curCol.Width).ToList();
		}

		/// <summary>
		/// Applies widths by collection index. Extra values or extra columns are left as they are.
		/// </summary>
		public void SetColumnWidths(List<int> colWidths)
		{
			var numberOfCols = Math.Min(colWidths.Count, dgvFoundLicenses.Columns.Count);
			for (var colNo = 0; colNo < numberOfCols; colNo++)
			{
				dgvFoundLicenses.Columns[colNo].Width = colWidths[colNo];
			}
		}

		/// <summary>
		/// Das Umschalten (nicht das Setzen) von UseLicense, also das Aktivieren bzw. Deaktivieren dieser Lizenz soll nur möglich
		/// sein, wenn es nur diese eine Lizenz gibt.
		/// In allen anderen Fällen wird diese Stelle angesprungen und dann wird das Umschalten wieder zurück
		/// genommen.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DgvFoundLicenses_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if (IsColumn(e, "ShowHideModules"))
			{
				ShowModules(e.RowIndex);
			}
			// Prüfen, ob versucht wird, die Lizenz als Netzwerklizenz zu aktivieren. Nur Borgeserver dürfen sich aktivieren.
			if(IsColumn(e, "Usable"))
			{
				var license = _licenseBinding.GetLicense(e.RowIndex);
				var licenseType = license.LicenseType;
				var borrowServerOnly = false;
				if (licenseType == 1)
				{
					borrowServerOnly = CMMgr.ActAsBorrowServerOnly(license, false);
				}
				var isBorrowServerOnlyNetworkLicense = licenseType == 1 & borrowServerOnly;
				if (isBorrowServerOnlyNetworkLicense)
				{
					Misc.ShowMessageBoxWithOwner(this, Resources.LicenseDialog_NotAsNetworkLicenseUsable, Resources.MsgBoxCaption_Std, MessageBoxIcon.Warning, Logger);
					((DataGridView)sender)[e.ColumnIndex, e.RowIndex].Value = false;
				}
			}
			dgvFoundLicenses.CommitEdit(DataGridViewDataErrorContexts.Commit);
		}

		/// <summary>
		/// Header clicks arrive with row -1 and give false, so handlers never index the binding
		/// with -1.
		/// </summary>
		private bool IsColumn(int columnIndex, int rowIndex, string columnName)
		{
			return !Equals(dgvFoundLicenses.Columns[columnIndex].Name,
				columnName) ? false : rowIndex != -1;
		}

		private bool IsColumn(DataGridViewCellEventArgs cellEvent, string columnName)
		{
			return !Equals(dgvFoundLicenses.Columns[cellEvent.ColumnIndex].Name,
				columnName) ? false : cellEvent.RowIndex != -1;
		}

		/// <summary>
		/// Copies the row's LicenseStructureVersion onto every module of its product before the
		/// module dialog lists them.
		/// </summary>
		private void ShowModules(int rowIdx)
		{ // Dialog anzeigen und Attributwerte für Module ändern
			var productIdx = _licenseBinding.GetProductIdx(rowIdx);
			var mods = _licenseBinding.GetProductModules(productIdx);
			var license = _licenseBinding.GetLicense(rowIdx);
			foreach (var m in mods)
			{
				m.LicenseStructureVersion = license.LicenseStructureVersion;
			}
			var modShow = new ShowModules(_licenseBinding.GetProductModules(productIdx));
			modShow.ShowDialog(this);
		}

		/// <summary>
		/// Runs only when the last validation has finished. A valid row gets black text, Verified
		/// status and its free/total text (red and Blocked if its box is blacklisted); an invalid
		/// row gets red text and NotAvailable. Modules and entries missing from the result are
		/// skipped.
		/// </summary>
		private void timerQuickValidateLicenses_Tick(object sender, EventArgs e)
		{
			if (_checkTask.IsCompleted)
			{
				foreach (DataGridViewRow row in dgvFoundLicenses.Rows)
				{
					var license = _licenseBinding.GetLicense(row.Index);
					if (license.IsModule || !_checkTask.Result.TryGetValue(license, out var res))
						continue;
					if (res.Item1)
					{
						SetTextColor(row, Color.Black, Color.LightGray);
						license.CmStatus = LicenseStatus.Verified;
						string freeAndTotal;
						// A TotalCount of 0 shows "1" for products and nothing for other entries.
						// Otherwise it shows free/total; for example, 3 free of 5 gives "3/5".
						if (license.TotalCount == 0)
						{
							freeAndTotal = license.IsProduct ? "1" : string.Empty;
						}
						else
						{
							var numFree = res.Item2;
							freeAndTotal = $"{numFree}/{license.TotalCount}";
						}

						license.FreeAndTotal = freeAndTotal;

						var lic = _licenseBinding.GetLicense(row.Index);
						if (_containerToBlock.Find(c => c.Mask == lic.BoxMask && c.Serial == lic.BoxSerial) != null)
						{
							SetTextColor(row, Color.Red, Color.LightGray);
							_licenseBinding.GetLicense(row.Index).CmStatus = LicenseStatus.Blocked;
						}

					}
					else
					{
						SetTextColor(row, Color.Red, Color.LightGray);
						license.CmStatus = LicenseStatus.NotAvailable;
					}
				}
				if (!_licenseStatusSet)
				{
					_licenseBinding.SetNotUsableLicense();
					_licenseStatusSet = true;
				}

				// Starts the next round, so validation repeats for as long as the timer runs.
				StartQuickValidateTask();
			}
		}

		/// <summary>
		/// Once a finished round has covered as many entries as the binding has published, the
		/// timer slows to 30 seconds. A new round starts only when none is running, with a snapshot
		/// of the non-module entries taken on the UI thread.
		/// </summary>
		private void StartQuickValidateTask()
		{
			if (_checkTask != null && _checkTask.Result.Count == _licenseBinding.PublishedLicenses)
				timerQuickValidateLicenses.Interval = 30000;
			if (_checkTask == null || _checkTask.IsCompleted || _checkTask.IsCanceled || _checkTask.IsFaulted)
			{
				var licenses = _licenseBinding.List.Cast<License>().Where(l => !l.IsModule).ToList();
				_checkTask = Task.Run(() =>
				{
					var ret = new Dictionary<License, (bool, int, uint)>();
					foreach (var license in licenses)
					{
						// A license that appears twice in the snapshot stops the timer and reports
						// the cache file as corrupt; the duplicate is not validated again.
						if (!ret.ContainsKey(license))
						{
							int freeLicenses = -1;
							uint borrowedLicenses = 0;
							bool status = QuickValidateLicenseAndGetStatistics(license, ref freeLicenses, ref borrowedLicenses);
							var stat = (status, freeLicenses,borrowedLicenses);
							ret.Add(license, stat);
						}
						else
						{
							timerQuickValidateLicenses.Stop();
							var messageText = string.Format(Resources.License_CacheCorrupt, _appDataPath);
							Misc.ShowMessageBoxWithOwner(this, messageText, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, Logger);
						}
					}
					return ret;
				});
			}
		}

		/// <summary>
		/// Stops the timer if it is running. A round already in progress still finishes.
		/// </summary>
		public void StopQuickValidateLicenseTimer()
		{
			if (timerQuickValidateLicenses.Enabled)
				timerQuickValidateLicenses.Stop();
		}

		public void StartQuickValidateLicenseTimer()
		{
			if (!timerQuickValidateLicenses.Enabled)
				timerQuickValidateLicenses.Start();
		}

		/// <summary>
		/// The first call sets a 1 second interval and hooks Tick. Later calls while the timer runs
		/// only start a new round.
		/// </summary>
		public void StartQuickValidateLicenseTaskAndTimer()
		{
			StartQuickValidateTask();
			if (!timerQuickValidateLicenses.Enabled)
			{
				timerQuickValidateLicenses.Interval = 1000;
				timerQuickValidateLicenses.Tick += timerQuickValidateLicenses_Tick;
				StartQuickValidateLicenseTimer();
			}
		}

		/// <summary>
		/// Column Names, not the fields: the Box column is named "Serial". SetTextColor uses these
		/// names.
		/// </summary>
		private List<string> GetColNames()
		{
			return new List<string>()
			       {
				       "Usable",
				       "ShowHideModules",
				       "Product",
				       "LicenseNo",
				       "LicenseName",
				       "Status",
				       "LicenseType",
				       "FreeAndTotal",
				       "ExpiryDateString",
				       "AvailableInVersionString",
				       "Server",
				       "Serial"
			       };
		}

		/// <summary>
		/// The Usable checkbox cell keeps its default colors. The DummyFill exclusion has no effect
		/// because that name is not in the list.
		/// </summary>
		private void SetTextColor(DataGridViewRow row, Color foreColor, Color selectionForeColor)
		{
			foreach (var c in GetColNames())
			{
				if (c != "Usable" && c != "DummyFill")
				{
					row.Cells[c].Style.ForeColor = foreColor;
					row.Cells[c].Style.SelectionForeColor = selectionForeColor;
				}
			}
		}

		/// <summary>
		/// Entfernt alle Zeilen, bei denen das Selektiert-Flag auf true gesetzt ist - das betrifft Produkt und zugehörige Module.
		/// </summary>
		private void RemoveAllSelectedProducts()
		{
			var dgvCurMgr = (CurrencyManager)BindingContext[dgvFoundLicenses.DataSource];
			try
			{
				_inSelectionUpdate = true;
				dgvCurMgr.SuspendBinding();
				var prodIndices = GetProductIndexes(true);
				foreach (var pi in prodIndices)
				{
					_licenseBinding.PullProductLicenseFrom(pi);
				}
				_licenseBinding.Publish(false);
			}
			finally
			{
				_inSelectionUpdate = false;
				dgvCurMgr.ResumeBinding();
				dgvFoundLicenses.AutoResizeRows();
			}
		}

		/// <summary>
		/// Scans servers only when the list already holds server licenses. Otherwise the scan stays
		/// on localhost.
		/// </summary>
		private void RefreshFoundLicenses()
		{
			_readFromLocalhostOnly = !_licenseBinding.ContainsServerLicenses();
			ReadLicenses(false, new List<License>(), true);
		}

		/// <summary>
		/// Zuweisung der Spalten. Liste muss passend zu den Anzeigeeinstellungen befüllt werden
		/// </summary>
		private void InitializeDataGridView()
		{
			dgvFoundLicenses.AutoGenerateColumns = false;
			dgvFoundLicenses.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
			dgvFoundLicenses.AllowUserToResizeRows = false;
			if (!_openedFromLicenseAdmin)
			{
				dgvFoundLicenses.Columns.Add(Usable);
			}
			dgvFoundLicenses.Columns.Add(ShowHideModules);
			dgvFoundLicenses.Columns.Add(Product);
			dgvFoundLicenses.Columns.Add(LicenseNo);
			dgvFoundLicenses.Columns.Add(LicenseName);
			dgvFoundLicenses.Columns.Add(LicenseType);
			dgvFoundLicenses.Columns.Add(Status);
			dgvFoundLicenses.Columns.Add(FreeAndTotal);
			dgvFoundLicenses.Columns.Add(ExpiryDateString);
			dgvFoundLicenses.Columns.Add(AvailableInVersionString);
			dgvFoundLicenses.Columns.Add(Server);
			dgvFoundLicenses.Columns.Add(Box);
			dgvFoundLicenses.Columns.Add(DummyFill);

			// Every data column starts with fixed sizing, because Fill would only update the last
			// column's width.
			var defAutoSizeModeForTestPurposes = DataGridViewAutoSizeColumnMode.None;
			// DataGridViewAutoSizeColumnMode.Fill ist nicht anwendbar, da hier immer nur die letzte Spaltenbreite aktualisiert wird

			if (!_openedFromLicenseAdmin)
			{
				Usable.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader; //Funktioniert nicht in Kombination mit Ermittlung der Gesamtbreite in der Größenanzeige des Dialoges. Wird nachher im Form Shown-Event auf defAutoSizeModeForTestPurposes gesetzt.
				Usable.DataPropertyName = "Usable";
				Usable.HeaderText = Resources.DataGridViewHeading_use_license;
				Usable.Name = "Usable";
				Usable.Width = 50;
				// MinimumWidth 100 is larger than Width 50, so the column ends up at least 100
				// wide.
				Usable.MinimumWidth = 100;
			}

			ShowHideModules.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
			ShowHideModules.DataPropertyName = "ShowHideModules";
			ShowHideModules.Name = "ShowHideModules";
			ShowHideModules.HeaderText = string.Empty;
			ShowHideModules.ReadOnly = true;
			ShowHideModules.ToolTipText = Resources.ToolTip_ShowModules;

			Product.AutoSizeMode = defAutoSizeModeForTestPurposes;
			Product.DataPropertyName = "ProductColumnText";
			Product.HeaderText = Resources.DataGridViewHeading_product;
			Product.Name = "Product";
			Product.ReadOnly = true;
			Product.Width = 150; //Funktioniert nicht in Kombination mit Ermittlung der Gesamtbreite in der Größenanzeige des Dialoges. Deshalb sind die Spaltenbreiten nicht in den Designer verwendet.

			LicenseNo.AutoSizeMode = defAutoSizeModeForTestPurposes;
			LicenseNo.DataPropertyName = "LicenseNoColumnText";
			LicenseNo.HeaderText = Resources.DataGridViewHeading_licenseno;
			LicenseNo.Name = "LicenseNo";
			LicenseNo.Width = 75;

			LicenseName.AutoSizeMode = defAutoSizeModeForTestPurposes;
			LicenseName.DataPropertyName = "BoundLicenseName";
			LicenseName.HeaderText = Resources.DataGridViewHeading_license_name;
			LicenseName.Name = "LicenseName";
			LicenseName.ReadOnly = false;
			LicenseName.Width = 200;

			Status.AutoSizeMode = defAutoSizeModeForTestPurposes;
			Status.DataPropertyName = "CMStatusAsString";
			Status.HeaderText = Resources.DataGridViewHeading_status_name;
			Status.Name = "Status";
			Status.ReadOnly = true;
			Status.Width = 75;

			LicenseType.AutoSizeMode = defAutoSizeModeForTestPurposes;
			LicenseType.DataPropertyName = "LicenseTypeNameAsString";
			LicenseType.HeaderText = Resources.DataGridViewHeading_license_type;
			LicenseType.Name = "LicenseType";
			LicenseType.ReadOnly = true;

			FreeAndTotal.AutoSizeMode = defAutoSizeModeForTestPurposes;
			FreeAndTotal.DataPropertyName = "FreeAndTotal";
			FreeAndTotal.HeaderText = Resources.DataGridViewHeading_numberOfUsers;
			FreeAndTotal.Name = "FreeAndTotal";
			FreeAndTotal.ReadOnly = true;
			
			ExpiryDateString.AutoSizeMode = defAutoSizeModeForTestPurposes;
			ExpiryDateString.DataPropertyName = "ExpiryDateString";
			ExpiryDateString.HeaderText = Resources.DataGridViewHeading_expiry_date;
			ExpiryDateString.Name = "ExpiryDateString";
			ExpiryDateString.ReadOnly = true;

			AvailableInVersionString.AutoSizeMode = defAutoSizeModeForTestPurposes;
			AvailableInVersionString.DataPropertyName = "AvailableInVersionString";
			AvailableInVersionString.HeaderText = Resources.DataGridViewHeading_availableInVersion;
			AvailableInVersionString.Name = "AvailableInVersionString";
			AvailableInVersionString.ReadOnly = true;

			Server.AutoSizeMode = defAutoSizeModeForTestPurposes;
			Server.DataPropertyName = "WellFormatedServerName";
			Server.HeaderText = Resources.DataGridViewHeading_server;
			Server.Name = "Server";
			Server.ReadOnly = true;

			Box.AutoSizeMode = defAutoSizeModeForTestPurposes;
			Box.DataPropertyName = "Box";
			Box.HeaderText = Resources.DataGridViewHeading_SerialNumber;
			// The Box field's column is named "Serial". Lookups by name, such as the formatting
			// and display-index code, use "Serial", not "Box".
			Box.Name = "Serial";
			Box.ReadOnly = true;
			Box.Width = 125;
			
			// DummyFill takes up the remaining width so the real columns keep their own widths.
			DummyFill.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			DummyFill.Name = "DummyFill";
			DummyFill.HeaderText = string.Empty;

			dgvFoundLicenses.DataSource = _licenseBinding;
			// Sizing to all cells runs once here. Shown later switches to fixed sizing and records
			// the defaults.
			SetAutoSizeModeAndStoreDefaultWidth(DataGridViewAutoSizeColumnMode.AllCells, false);
		}

		/// <summary>
		/// Product rows only, optionally only selected ones, sorted descending so callers can
		/// remove blocks from the bottom up without shifting the indices still to be used.
		/// </summary>
		private IEnumerable<int> GetProductIndexes(bool selectedOnly = false)
		{
			var productIndicies = dgvFoundLicenses.Rows.Cast<DataGridViewRow>()
				.Where(curRow => (!selectedOnly || curRow.Selected) && ((License)curRow.DataBoundItem).IsProduct)
				.Select(curRow => curRow.Index).ToList();
			//Zugriff von unten nach oben, damit Löschungen im Gemerge mit Sofortanzeige nicht zum Fehlschlag führen
			productIndicies.Sort();
			productIndicies.Reverse();
			return productIndicies;
		}

		/// <summary>
		/// Copies each entry's Selected flag back to its grid row, for example after entries were
		/// moved.
		/// </summary>
		private void RefreshSelection()
		{
			foreach (var i in Enumerable.Range(0, dgvFoundLicenses.RowCount))
			{
				var license = _licenseBinding.GetLicense(i);
				dgvFoundLicenses.Rows[i].Selected = license.Selected;
			}
		}

		// ganze Produkt-Blöcke müssen verschoben werden; direction == -1 : nach oben; direction == 1: nach unten verschieben
		private void MoveAllSelectedProducts(int direction, bool toBorder = false)
		{
			try
			{
				_inSelectionUpdate = true;
				_licenseBinding.MoveSelectedProducts(direction, toBorder);
				RefreshSelection();
			}
			finally
			{
				_inSelectionUpdate = false;
			}
			dgvFoundLicenses.AutoResizeRows();
		}

		private void BtnLicenseTop_Click(object sender, EventArgs e)
		{
			// Nach ganz oben verschieben, direction == -1, toBorder == true
			MoveAllSelectedProducts(-1, true);
		}

		private void BtnLicenseUp_Click(object sender, EventArgs e)
		{
			// einmal pro Schleifendurchlauf nach oben verschieben, direction == -1
			MoveAllSelectedProducts(-1);
		}

		private void BtnLicenseDown_Click(object sender, EventArgs e)
		{
			// einmal pro Schleifendurchlauf nach unten verschieben, direction == 1
			MoveAllSelectedProducts(1);
		}
		/// <summary>
		/// Fits the column to its cells, leaving out the header text.
		/// </summary>
		private void dgvFoundLicenses_ColumnHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			var col = dgvFoundLicenses.Columns[e.ColumnIndex];
			col.Width = col.GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCellsExceptHeader, false);
		}

		/// <summary>
		/// Only the first row of the product block gets the requested state, in both the grid and
		/// the entry's Selected flag. All other rows of the block are deselected, so module rows
		/// never stay selected. A negative index is ignored.
		/// </summary>
		private void SelectProductOnly(int prodRowIdx, bool selected = true)
		{
			if (prodRowIdx < 0)
				return;
			var first = true;
			foreach (var rowIdx in _licenseBinding.GetAllRowsOfProduct(prodRowIdx, false))
			{
				if (first)
				{
					dgvFoundLicenses.Rows[rowIdx].Selected = selected;
					((License)_licenseBinding[rowIdx]).Selected = selected;
					first = false;
				}
				else
				{
					dgvFoundLicenses.Rows[rowIdx].Selected = false;
					((License)_licenseBinding[rowIdx]).Selected = false;
				}
			}
		}

		private void SetUsable(int prodRowIdx, bool usable = true)
		{
			_licenseBinding.SetUsable(prodRowIdx, usable);
		}

		/// <summary>
		/// Saves widths on every change after start-up. The blocker is true until the end of Shown.
		/// </summary>
		private void dgvFoundLicenses_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			if (!_storeHeaderWidthBlocker)
			{
				StoreFoundLicensesDgvColumnWidths();
			}
		}

		/// <summary>
		/// A user selection change is narrowed to the product's first row. The guard stops the
		/// changes SelectProductOnly makes from coming back here. Button states are updated for
		/// every row change, guarded or not.
		/// </summary>
		private void DgvFoundLicenses_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
		{

			if (!_inSelectionUpdate)
			{
				if (e.StateChanged == DataGridViewElementStates.Selected)
				{
					try
					{
						_inSelectionUpdate = true;
						// Auswahlstatus gesamter Produktblock
						// OpenVISION-33774: Wenn ein einzelner Block ausgewählt wird, Auswahl verändern
						SelectProductOnly(e.Row.Index, e.Row.Selected);
					}
					finally
					{
						_inSelectionUpdate = false;
					}
				}
			}

			UpdateStatesOfSelectionDependenceButtons();
		}

		/// <summary>
		/// Looks the column up by name and returns false when no column has that name, such as
		/// Usable in admin view.
		/// </summary>
		private bool IsColumn(string colName, DataGridViewCellFormattingEventArgs e)
		{
			var colInUse = dgvFoundLicenses.Columns[colName];
			return colInUse != null && colInUse.Index == e.ColumnIndex;
		}

		/// <summary>
		/// Alle Tooltips einmal hier definieren
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DgvFoundLicenses_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			// OpenVISION-32021: Bestimmte Felder nicht bearbeitbar machen
			if (!_openedFromLicenseAdmin && e.ColumnIndex == dgvFoundLicenses.Columns["Usable"].Index)
			{
				if (dgvFoundLicenses[e.ColumnIndex, e.RowIndex].ValueType == typeof(string))
				{
					e.Value = string.Empty;
					dgvFoundLicenses[e.ColumnIndex, e.RowIndex].ReadOnly = true;
					e.FormattingApplied = true;
				}
				else
				{
					var curLicense = _licenseBinding.GetLicense(e.RowIndex);
					if (curLicense.LicenseType == 1 && curLicense.ActAsBorrowServerOnly)
					{
						e.Value = false;
						dgvFoundLicenses[e.ColumnIndex, e.RowIndex].ReadOnly = true;
						e.FormattingApplied = true;
					}
					else
						e.FormattingApplied = false;
				}
			}

			if (IsColumn("LicenseType", e))
			{
				var license = _licenseBinding.GetLicense(e.RowIndex);
				dgvFoundLicenses[e.ColumnIndex, e.RowIndex].ToolTipText = license.GetToolTipText(this);
			}

			if (IsColumn("Product", e) || IsColumn("LicenseName", e))
			{
				var license = _licenseBinding.GetLicense(e.RowIndex);
				dgvFoundLicenses[e.ColumnIndex, e.RowIndex].ToolTipText = license.GetToolTipText(this);
			}

			if (IsColumn("ShowHideModules", e))
			{
				var license = _licenseBinding.GetLicense(e.RowIndex);
				dgvFoundLicenses[e.ColumnIndex, e.RowIndex].ToolTipText = license.ShowHideModulesToolTip;
			}

			// Module rows hide their serial by drawing the text in the background color, both
			// normal and selected.
			if (IsColumn("Serial", e))
			{
				if (_licenseBinding.GetLicense(e.RowIndex).IsModule)
				{
					var cellDetails = dgvFoundLicenses[e.ColumnIndex, e.RowIndex].Style;
					// make text transparent
					cellDetails.ForeColor = cellDetails.BackColor;
					cellDetails.SelectionForeColor = cellDetails.SelectionBackColor;
				}
			}

		}

		/// <summary>
		/// Only takes the selected products off the displayed list. No license is returned.
		/// </summary>
		private void buttonRemoveFromLicenseList_Click(object sender, EventArgs e)
		{
            RemoveAllSelectedProducts();
        }

		/// <summary>
		/// Borrowed (type 2) entries are refused, and box mask 140 is refused unless the user has
		/// special rights. After a successful update the list is reloaded if that has not already
		/// happened, and the first selected product is selected again.
		/// </summary>
		private void buttonCheckForLicenseUpdate_Click(object sender, EventArgs e)
        {
            // 1) check if the selected license is allowed to be updated. That is for LicenseType 2 or BoxMask 140
            var selectedProductIndexList = _licenseBinding.GetSelectedProductIndexes(1);
            if (selectedProductIndexList.Count > 0)
            {
                var licenseToCheck = _licenseBinding.GetLicense(selectedProductIndexList[0]);
                var licenseType = licenseToCheck.LicenseType;
                var messageText = Resources.LicenseDialog_LicenseUpdateDenied;
                if (licenseType == 2)
                {
                    messageText = Resources.LicenseDialog_LicenseUpdateForBorrowClientDenied;
                    Misc.ShowMessageBoxWithOwner(Owner, messageText, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
                    return;
                }

                if (licenseToCheck.BoxMask == 140 && !_userWithSpecialRights)
                {
					messageText = Resources.LicenseDialog_LicenseUpdateForCmCloudDenied;
					Misc.ShowMessageBoxWithOwner(Owner, messageText, Resources.MsgBoxCaption_Std, MessageBoxIcon.Information, Logger);
					return;
                }

            }
			// 2) start license update
            bool reReadLicensesDone;
			if (HandleLicenseCentralTransaction(sender, out reReadLicensesDone) && selectedProductIndexList.Count > 0)
			{
                var activatedLicense = _licenseBinding.GetLicense(selectedProductIndexList[0]);
                if (!reReadLicensesDone) // [OpenVISION-34355] re-read the license, if not done in this step ...
				    RefreshFoundLicenses();
                if (selectedProductIndexList.Count > 0) SelectProductOnly(selectedProductIndexList[0]);
            }
        }

		/// <summary>
		/// After a successful return the selected product blocks are removed from the list, without
		/// a rescan.
		/// </summary>
		private void buttonReturnLicense_Click(object sender, EventArgs e)
		{
			bool reReadLicensesDone;
            if (HandleLicenseCentralTransaction(sender, out reReadLicensesDone))
				RemoveAllSelectedProducts();
        }

		/// <summary>
		/// F1 and the title bar help button both open the online help. The button handler cancels
		/// the event so the form does not enter help mode.
		/// </summary>
		private void FrmLicenseDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			OpenOnlineHelp(Language, BaseProduct.InternName);
		}

		private void FrmLicenseDialog_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
		{
			OpenOnlineHelp(Language, BaseProduct.InternName);
			e.Cancel = true;
		}

		/// <summary>
		/// The logger is set on the dialog and on its model before the CodeMeter environment dialog
		/// opens modally.
		/// </summary>
		private void buttonManageCodeMeterEnvironment_Click(object sender, EventArgs e)
		{
			var cmEnvDialog = new CodeMeterEnvDlg(Language, BaseProduct) { Logger = Logger };
			var cmEnvDialogViewModel = new CodeMeterEnvDlgViewModel(new CodeMeterEnvDlgModel(new ScaleDPI(this), Logger));
			cmEnvDialog.Logger = Logger;
			cmEnvDialog.ViewModel = cmEnvDialogViewModel;
			cmEnvDialog.ShowDialog();
		}

		#region "ColumnWidthLocationFunctions"

		/// <summary>
		/// 12 columns in admin view, 13 otherwise. The width and position methods index columns by
		/// number and do nothing if the count differs.
		/// </summary>
		private bool CheckColConsistency()
		{
			var expectedCount = 12;
			if (!_openedFromLicenseAdmin)
				expectedCount++;
			if (expectedCount != dgvFoundLicenses.Columns.Count)
				return false;

			return true;
		}

		/// <summary>
		/// Ignores names that are not in the grid, such as Usable in admin view.
		/// </summary>
		private void SetDisplayIndex(string colName, int displayIndex)
		{
			if (dgvFoundLicenses != null && dgvFoundLicenses.Columns.Contains(colName))
				dgvFoundLicenses.Columns[colName].DisplayIndex = displayIndex;
		}
		/// <summary>
		/// null when the column is missing, so callers can keep their stored value with ??.
		/// </summary>
		private int? GetDisplayIndex(string colName)
		{
			return dgvFoundLicenses?.Columns[colName]?.DisplayIndex;
		}

		/// <summary>
		/// Reads the registry again before setting any width, so width-change events fired while
		/// restoring cannot overwrite values not yet applied. A zero module-column width means no
		/// full set was stored, and nothing is changed.
		/// </summary>
		private void RestoreFoundLicensesDgvColumnWidths()
		{
			if (!CheckColConsistency())
				return;
			// workaround for a bug/special feature:
			// On loading, the order of column widht loading matters: First store all to dialogSettings and then set all columns
			_dialogSettings.ReadFromRegistry($@"DialogSettings");

			if (_openedFromLicenseAdmin)
			{
				// plausi if this is not a complete setting of settings
				if (_dialogSettings.dgvFoundLicensesColWidthShowHideModules_LM == 0) return;
				dgvFoundLicenses.Columns[0].Width = _dialogSettings.dgvFoundLicensesColWidthShowHideModules_LM;
				dgvFoundLicenses.Columns[1].Width = _dialogSettings.dgvFoundLicensesColWidthProduct_LM;
				dgvFoundLicenses.Columns[2].Width = _dialogSettings.dgvFoundLicensesColWidthLicenseNo_LM;
				dgvFoundLicenses.Columns[3].Width = _dialogSettings.dgvFoundLicensesColWidthLicenseName_LM;
				dgvFoundLicenses.Columns[4].Width = _dialogSettings.dgvFoundLicensesColWidthStatus_LM;
				dgvFoundLicenses.Columns[5].Width = _dialogSettings.dgvFoundLicensesColWidthLicenseType_LM;
				dgvFoundLicenses.Columns[6].Width = _dialogSettings.dgvFoundLicensesColWidthFreeAndTotal_LM;
				dgvFoundLicenses.Columns[7].Width = _dialogSettings.dgvFoundLicensesColWidthExpiryDateString_LM;
				dgvFoundLicenses.Columns[8].Width = _dialogSettings.dgvFoundLicensesColWidthAvailableInVersionString_LM;
				dgvFoundLicenses.Columns[9].Width = _dialogSettings.dgvFoundLicensesColWidthServer_LM;
				dgvFoundLicenses.Columns[10].Width = _dialogSettings.dgvFoundLicensesColWidthBox_LM;
			}
			else
			{
				// plausi if this is not a complete setting of settings
				if (_dialogSettings.dgvFoundLicensesColWidthShowHideModules == 0) return;
				dgvFoundLicenses.Columns[0].Width = _dialogSettings.dgvFoundLicensesColWidthUsable;
				dgvFoundLicenses.Columns[1].Width = _dialogSettings.dgvFoundLicensesColWidthShowHideModules;
				dgvFoundLicenses.Columns[2].Width = _dialogSettings.dgvFoundLicensesColWidthProduct;
				dgvFoundLicenses.Columns[3].Width = _dialogSettings.dgvFoundLicensesColWidthLicenseNo;
				dgvFoundLicenses.Columns[4].Width = _dialogSettings.dgvFoundLicensesColWidthLicenseName;
				dgvFoundLicenses.Columns[5].Width = _dialogSettings.dgvFoundLicensesColWidthStatus;
				dgvFoundLicenses.Columns[6].Width = _dialogSettings.dgvFoundLicensesColWidthLicenseType;
				dgvFoundLicenses.Columns[7].Width = _dialogSettings.dgvFoundLicensesColWidthFreeAndTotal;
				dgvFoundLicenses.Columns[8].Width = _dialogSettings.dgvFoundLicensesColWidthExpiryDateString;
				dgvFoundLicenses.Columns[9].Width = _dialogSettings.dgvFoundLicensesColWidthAvailableInVersionString;
				dgvFoundLicenses.Columns[10].Width = _dialogSettings.dgvFoundLicensesColWidthServer;
				dgvFoundLicenses.Columns[11].Width = _dialogSettings.dgvFoundLicensesColWidthBox;
			}
		}
		/// <summary>
		/// Uses the widths captured in Shown. Calling this before Shown, while the list is unset,
		/// would throw.
		/// </summary>
		private void RestoreFoundLicensesDgvDefaultColumnWidths()
		{
			if (!CheckColConsistency())
				return;
			var colNo = 0;
			foreach (var width in _dgvFoundLicensesDefaultColWidths)
			{
				dgvFoundLicenses.Columns[colNo].Width = width;
				colNo++;
			}
		}

		/// <summary>
		/// OpenVISION-FB6692: Verschobene Spalten bleiben verschoben
		/// </summary>
		private void RestoreFoundLicensesDgvColumnDisplayPositions()
		{
			if (!CheckColConsistency())
				return;
			_dialogSettings.ReadFromRegistry($@"DialogSettings");
			_indexRestorationInProgress = true;
			if (_openedFromLicenseAdmin)
			{
				SetDisplayIndex("ShowHideModules", _dialogSettings.dgvFoundLicensesColIndexShowHideModules_LM);
				SetDisplayIndex("Product", _dialogSettings.dgvFoundLicensesColIndexProduct_LM);
				SetDisplayIndex("LicenseNo", _dialogSettings.dgvFoundLicensesColIndexLicenseNo_LM);
				SetDisplayIndex("LicenseName", _dialogSettings.dgvFoundLicensesColIndexLicenseName_LM);
				SetDisplayIndex("Status", _dialogSettings.dgvFoundLicensesColIndexStatus_LM);
				SetDisplayIndex("LicenseType", _dialogSettings.dgvFoundLicensesColIndexLicenseType_LM);
				SetDisplayIndex("FreeAndTotal", _dialogSettings.dgvFoundLicensesColIndexFreeAndTotal_LM);
				SetDisplayIndex("ExpiryDateString", _dialogSettings.dgvFoundLicensesColIndexExpiryDateString_LM);
				SetDisplayIndex("AvailableInVersionString", _dialogSettings.dgvFoundLicensesColIndexAvailableInVersionString_LM);
				SetDisplayIndex("Server", _dialogSettings.dgvFoundLicensesColIndexServer_LM);
				SetDisplayIndex("Serial", _dialogSettings.dgvFoundLicensesColIndexBox_LM);
			}
			else
			{
				SetDisplayIndex("Usable", _dialogSettings.dgvFoundLicensesColIndexUsable);
				SetDisplayIndex("ShowHideModules", _dialogSettings.dgvFoundLicensesColIndexShowHideModules);
				SetDisplayIndex("Product", _dialogSettings.dgvFoundLicensesColIndexProduct);
				SetDisplayIndex("LicenseNo", _dialogSettings.dgvFoundLicensesColIndexLicenseNo);
				SetDisplayIndex("LicenseName", _dialogSettings.dgvFoundLicensesColIndexLicenseName);
				SetDisplayIndex("Status", _dialogSettings.dgvFoundLicensesColIndexStatus);
				SetDisplayIndex("LicenseType", _dialogSettings.dgvFoundLicensesColIndexLicenseType);
				SetDisplayIndex("FreeAndTotal", _dialogSettings.dgvFoundLicensesColIndexFreeAndTotal);
				SetDisplayIndex("ExpiryDateString", _dialogSettings.dgvFoundLicensesColIndexExpiryDateString);
				SetDisplayIndex("AvailableInVersionString", _dialogSettings.dgvFoundLicensesColIndexAvailableInVersionString);
				SetDisplayIndex("Server", _dialogSettings.dgvFoundLicensesColIndexServer);
				SetDisplayIndex("Serial", _dialogSettings.dgvFoundLicensesColIndexBox);
			}
			_indexRestorationInProgress = false;
		}

		/// <summary>
		/// Each column's width is read before its sizing mode changes and set again afterwards, so
		/// switching modes does not change the widths. The last column, DummyFill, is always set to
		/// Fill.
		/// </summary>
		private void SetAutoSizeModeAndStoreDefaultWidth(DataGridViewAutoSizeColumnMode autoSizeMode, bool storeDefaultWidths)
		{
			if (storeDefaultWidths)
			{
				_dgvFoundLicensesDefaultColWidths = new List<int>();
			}

			for (int colNo = 0; colNo < dgvFoundLicenses.Columns.Count; colNo++)
			{
				var colWidth = dgvFoundLicenses.Columns[colNo].Width;
				if (storeDefaultWidths)
				{
					_dgvFoundLicensesDefaultColWidths.Add(colWidth);
				}
				dgvFoundLicenses.Columns[colNo].AutoSizeMode = autoSizeMode;
				dgvFoundLicenses.Columns[colNo].Width = colWidth;
			}

			dgvFoundLicenses.Columns[dgvFoundLicenses.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
		}

		/// <summary>
		/// Puts every column back at its collection index and then saves the positions. Each
		/// DisplayIndex change also fires ColumnDisplayIndexChanged on the way.
		/// </summary>
		private void RestoreFoundLicensesDgvDefaultColumnPositions()
		{
			if (!CheckColConsistency())
				return;
			for (int colNo = 0; colNo < dgvFoundLicenses.Columns.Count; colNo++)
			{
				dgvFoundLicenses.Columns[colNo].DisplayIndex = colNo;
			}
			StoreFoundLicensesDgvColumnDisplayIndices();
		}

		/// <summary>
		/// Saves widths by collection index into the fields of the current view and writes the
		/// settings to the registry.
		/// </summary>
		private void StoreFoundLicensesDgvColumnWidths()
		{
			if (!CheckColConsistency())
				return;
			if (_openedFromLicenseAdmin)
			{
				_dialogSettings.dgvFoundLicensesColWidthShowHideModules_LM = dgvFoundLicenses.Columns[0].Width;
				_dialogSettings.dgvFoundLicensesColWidthProduct_LM = dgvFoundLicenses.Columns[1].Width;
				_dialogSettings.dgvFoundLicensesColWidthLicenseNo_LM = dgvFoundLicenses.Columns[2].Width;
				_dialogSettings.dgvFoundLicensesColWidthLicenseName_LM = dgvFoundLicenses.Columns[3].Width;
				_dialogSettings.dgvFoundLicensesColWidthStatus_LM = dgvFoundLicenses.Columns[4].Width;
				_dialogSettings.dgvFoundLicensesColWidthLicenseType_LM = dgvFoundLicenses.Columns[5].Width;
				_dialogSettings.dgvFoundLicensesColWidthFreeAndTotal_LM = dgvFoundLicenses.Columns[6].Width;
				_dialogSettings.dgvFoundLicensesColWidthExpiryDateString_LM = dgvFoundLicenses.Columns[7].Width;
				_dialogSettings.dgvFoundLicensesColWidthAvailableInVersionString_LM = dgvFoundLicenses.Columns[8].Width;
				_dialogSettings.dgvFoundLicensesColWidthServer_LM = dgvFoundLicenses.Columns[9].Width;
				_dialogSettings.dgvFoundLicensesColWidthBox_LM = dgvFoundLicenses.Columns[10].Width;
			}
			else
			{
				_dialogSettings.dgvFoundLicensesColWidthUsable = dgvFoundLicenses.Columns[0].Width;
				_dialogSettings.dgvFoundLicensesColWidthShowHideModules = dgvFoundLicenses.Columns[1].Width;
				_dialogSettings.dgvFoundLicensesColWidthProduct = dgvFoundLicenses.Columns[2].Width;
				_dialogSettings.dgvFoundLicensesColWidthLicenseNo = dgvFoundLicenses.Columns[3].Width;
				_dialogSettings.dgvFoundLicensesColWidthLicenseName = dgvFoundLicenses.Columns[4].Width;
				_dialogSettings.dgvFoundLicensesColWidthStatus = dgvFoundLicenses.Columns[5].Width;
				_dialogSettings.dgvFoundLicensesColWidthLicenseType = dgvFoundLicenses.Columns[6].Width;
				_dialogSettings.dgvFoundLicensesColWidthFreeAndTotal = dgvFoundLicenses.Columns[7].Width;
				_dialogSettings.dgvFoundLicensesColWidthExpiryDateString = dgvFoundLicenses.Columns[8].Width;
				_dialogSettings.dgvFoundLicensesColWidthAvailableInVersionString = dgvFoundLicenses.Columns[9].Width;
				_dialogSettings.dgvFoundLicensesColWidthServer = dgvFoundLicenses.Columns[10].Width;
				_dialogSettings.dgvFoundLicensesColWidthBox = dgvFoundLicenses.Columns[11].Width;
			}
			_dialogSettings.WriteToRegistry($@"DialogSettings");
		}

		/// <summary>
		/// Skips while positions are being restored. A missing column keeps its stored index.
		/// </summary>
		private void StoreFoundLicensesDgvColumnDisplayIndices()
		{
			if (!CheckColConsistency() || _indexRestorationInProgress)
				return;
			if (_openedFromLicenseAdmin)
			{ // Spalte 1 - 12, bitte Reihenfolge nicht ändern, damit im nächsten MethodCall die richtige Reihenfolge da ist!
				_dialogSettings.dgvFoundLicensesColIndexShowHideModules_LM = GetDisplayIndex("ShowHideModules") ?? _dialogSettings.dgvFoundLicensesColIndexShowHideModules_LM;
				_dialogSettings.dgvFoundLicensesColIndexProduct_LM = GetDisplayIndex("Product") ?? _dialogSettings.dgvFoundLicensesColIndexProduct_LM;
				_dialogSettings.dgvFoundLicensesColIndexLicenseNo_LM = GetDisplayIndex("LicenseNo") ?? _dialogSettings.dgvFoundLicensesColIndexLicenseNo_LM;
				_dialogSettings.dgvFoundLicensesColIndexLicenseName_LM = GetDisplayIndex("LicenseName") ?? _dialogSettings.dgvFoundLicensesColIndexLicenseName_LM;
				_dialogSettings.dgvFoundLicensesColIndexStatus_LM = GetDisplayIndex("Status") ?? _dialogSettings.dgvFoundLicensesColIndexStatus_LM;
				_dialogSettings.dgvFoundLicensesColIndexLicenseType_LM = GetDisplayIndex("LicenseType") ?? _dialogSettings.dgvFoundLicensesColIndexLicenseType_LM;
				_dialogSettings.dgvFoundLicensesColIndexFreeAndTotal_LM = GetDisplayIndex("FreeAndTotal") ?? _dialogSettings.dgvFoundLicensesColIndexFreeAndTotal_LM;
				_dialogSettings.dgvFoundLicensesColIndexExpiryDateString_LM = GetDisplayIndex("ExpiryDateString") ?? _dialogSettings.dgvFoundLicensesColIndexExpiryDateString_LM;
				_dialogSettings.dgvFoundLicensesColIndexAvailableInVersionString_LM = GetDisplayIndex("AvailableInVersionString") ?? _dialogSettings.dgvFoundLicensesColIndexAvailableInVersionString_LM;
				_dialogSettings.dgvFoundLicensesColIndexServer_LM = GetDisplayIndex("Server") ?? _dialogSettings.dgvFoundLicensesColIndexServer_LM;
				_dialogSettings.dgvFoundLicensesColIndexBox_LM = GetDisplayIndex("Serial") ?? _dialogSettings.dgvFoundLicensesColIndexBox_LM;
			}
			else
			{ // Spalte 1 - 13, bitte Reihenfolge nicht ändern, damit im nächsten MethodCall die richtige Reihenfolge da ist!
				_dialogSettings.dgvFoundLicensesColIndexUsable = GetDisplayIndex("Usable") ?? _dialogSettings.dgvFoundLicensesColIndexUsable;
				_dialogSettings.dgvFoundLicensesColIndexShowHideModules = GetDisplayIndex("ShowHideModules") ?? _dialogSettings.dgvFoundLicensesColIndexShowHideModules;
				_dialogSettings.dgvFoundLicensesColIndexProduct = GetDisplayIndex("Product") ?? _dialogSettings.dgvFoundLicensesColIndexProduct;
				_dialogSettings.dgvFoundLicensesColIndexLicenseNo = GetDisplayIndex("LicenseNo") ?? _dialogSettings.dgvFoundLicensesColIndexLicenseNo;
				_dialogSettings.dgvFoundLicensesColIndexLicenseName = GetDisplayIndex("LicenseName") ?? _dialogSettings.dgvFoundLicensesColIndexLicenseName;
				_dialogSettings.dgvFoundLicensesColIndexStatus = GetDisplayIndex("Status") ?? _dialogSettings.dgvFoundLicensesColIndexStatus;
				_dialogSettings.dgvFoundLicensesColIndexLicenseType = GetDisplayIndex("LicenseType") ?? _dialogSettings.dgvFoundLicensesColIndexLicenseType;
				_dialogSettings.dgvFoundLicensesColIndexFreeAndTotal = GetDisplayIndex("FreeAndTotal") ?? _dialogSettings.dgvFoundLicensesColIndexFreeAndTotal;
				_dialogSettings.dgvFoundLicensesColIndexExpiryDateString = GetDisplayIndex("ExpiryDateString") ?? _dialogSettings.dgvFoundLicensesColIndexExpiryDateString;
				_dialogSettings.dgvFoundLicensesColIndexAvailableInVersionString = GetDisplayIndex("AvailableInVersionString") ?? _dialogSettings.dgvFoundLicensesColIndexAvailableInVersionString;
				_dialogSettings.dgvFoundLicensesColIndexServer = GetDisplayIndex("Server") ?? _dialogSettings.dgvFoundLicensesColIndexServer;
				_dialogSettings.dgvFoundLicensesColIndexBox = GetDisplayIndex("Serial") ?? _dialogSettings.dgvFoundLicensesColIndexBox;
			}
			_dialogSettings.WriteToRegistry($@"DialogSettings");
		}
		#endregion "ColumnWidthLocationFunctions"

		public void OnResetColumnWidthsClicked(object sender, EventArgs e)
		{
			RestoreFoundLicensesDgvDefaultColumnWidths();
		}

		public void OnResetColumnPositionsClicked(object sender, EventArgs e)
		{
			RestoreFoundLicensesDgvDefaultColumnPositions();
		}

		private void dgvFoundLicenses_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
		{
			StoreFoundLicensesDgvColumnDisplayIndices();
		}

		/// <summary>
		/// A new two-item menu is built on every request. Header and data cells get it; the row
		/// header column (index below 0) gets none.
		/// </summary>
		private void dgvFoundLicenses_CellContextMenuStripNeeded(object sender, DataGridViewCellContextMenuStripNeededEventArgs e)
		{
			if (e.ColumnIndex < 0)
				return;
			_contextMenuStrip = new ContextMenuStrip();
			_contextMenuStrip.Items.Add(Resources.DataGridViewHeading_ContextMenuResetColumnWidths);
			_contextMenuStrip.Items[0].Click += OnResetColumnWidthsClicked;//OpenVISION-56620: The following does NOT work inside the CCC: RestoreFoundLicensesDgvDefaultColumnWidths;
			_contextMenuStrip.Items.Add(Resources.DataGridViewHeading_ContextMenuResetColumnPositions);
			_contextMenuStrip.Items[1].Click += OnResetColumnPositionsClicked;
			e.ContextMenuStrip = _contextMenuStrip;
		}

		/// <summary>
		/// The free/total tooltip comes from the row's license text.
		/// </summary>
		private void dgvFoundLicenses_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
		{
			if (IsColumn(e.ColumnIndex, e.RowIndex, "FreeAndTotal"))
			{
				var license = _licenseBinding.GetLicense(e.RowIndex);
				dgvFoundLicenses[e.ColumnIndex, e.RowIndex].ToolTipText = license.GetToolTipTextFreeAndTotal(this);
			}
		}

		/// <summary>
		/// Scales the 20x20 toolbar images to the current DPI.
		/// </summary>
		private void InterpolateToolStripButtonIcons()
		{
			var scale = new ScaleDPI(this);
			var newSize = scale.Scale(new Size(20, 20));
			toolStripButtonActivateLicense.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resources>("plus_20"), newSize);
			toolStripButtonReturnLicense.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resources>("minus_20"), newSize);
			toolStripButtonCheckForLicenseUpdate.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resources>("CheckUpdateLicense_20"), newSize);
			toolStripButtonSearchForLicenses.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resources>("loupe_20"), newSize);
			toolStripButtonRemoveFromLicenseList.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resources>("trash_20"), newSize);
			toolStripButtonManageCodeMeterEnvironment.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resources>("setting_20"), newSize);

			var newSizeMove = scale.Scale(new Size(20, 20));
			toolStripButtonLicenseMoveToTop.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resources>("up_double_20"), newSizeMove);
			toolStripButtonLicenseMoveUp.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resources>("up_20"), newSizeMove);
			toolStripButtonLicenseMoveDown.Image = ImageUtils.InterpolateImage(ResourceUtils.FindImages<Resources>("down_20"), newSizeMove);
		}

		// DPI Support
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			InterpolateToolStripButtonIcons();
		}

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;
		private Label lblLicenses;
		private Button btnOkLicenseDialog;
		private Label lblInPlaceMessages;
		private DataGridViewCheckBoxColumn Usable;
		private DataGridViewTextBoxColumn ShowHideModules;
		private DataGridViewTextBoxColumn Product;
		private DataGridViewTextBoxColumn LicenseNo;
		private DataGridViewTextBoxColumn LicenseName;
		private DataGridViewTextBoxColumn LicenseType;
		private DataGridViewTextBoxColumn Status;
		private DataGridViewTextBoxColumn FreeAndTotal;
		private DataGridViewTextBoxColumn ExpiryDateString;
		private DataGridViewTextBoxColumn AvailableInVersionString;
		private DataGridViewTextBoxColumn DaysUntilExpiry;
		private DataGridViewTextBoxColumn NetworkSize;
		private DataGridViewTextBoxColumn Languages;
		private DataGridViewTextBoxColumn Server;
		private DataGridViewTextBoxColumn CMRuntime;
		private DataGridViewTextBoxColumn Box;
		private DataGridViewTextBoxColumn Details;
		private DataGridViewTextBoxColumn Firmcode;
		private DataGridViewTextBoxColumn LicenseVersion;
		private DataGridViewTextBoxColumn DummyFill;
		private Button btnCancel;
		/// <summary>
		/// Tick is hooked up in StartQuickValidateLicenseTaskAndTimer, not in InitializeComponent.
		/// </summary>
		private System.Windows.Forms.Timer timerQuickValidateLicenses;
		private TableLayoutPanel tableLayoutPanel5;
		private Label sepStartverhalten;
		private TableLayoutPanel tableLayoutPanel3;
		private Label lblLicensesInfo;
		private TableLayoutPanel tableLayoutPanel2;
		private CheckBox cBoxAutomaticBooking;
		private TableLayoutPanel tableLayoutLicensesHeading;
		private Label label2;
		private TableLayoutPanel tableLayoutSettings;
		private TableLayoutPanel tableLayoutPanel1;
		private ToolTip toolTip;
		private TableLayoutPanel tableLayoutPanel7;
		private PictureBox pictureBoxInformationNoLicenseFound;
		private TableLayoutPanel tableLayoutPanel8;
		private GrowLabel lblLicenseCache;
		private Button btnBorrowLicense;
		private Button btnReturnLicense;
		private Button btnAdminLicense;
		private TableLayoutPanel tableLayoutSettingsHeading;
		private Label lblSettings;
		private Label lblVersionFromLicenseManager;
		private Label sepStartSettings;
		private Label lblVersionFromProduct;
		private TableLayoutPanel tableLayoutPanelContainer;
		private TableLayoutPanel tblLowerGrid;
		private ToolStripContainer tscLowerGrid;
		/// <summary>
		/// Its cell, column and row-state events are wired in InitializeComponent. Its columns are
		/// added in InitializeDataGridView.
		/// </summary>
		private DataGridView dgvFoundLicenses;
		private ToolStrip toolStrip1;
		private ToolStripButton toolStripButtonImportCredential;
		private ToolStrip toolStripMoveLicenses;
		private ToolStripButton toolStripButtonLicenseMoveToTop;
		private ToolStripButton toolStripButtonLicenseMoveUp;
		private ToolStripButton toolStripButtonLicenseMoveDown;
		private ToolStripButton toolStripButtonActivateLicense;
		private ToolStripButton toolStripButtonReturnLicense;
		private ToolStripButton toolStripButtonSearchForLicenses;
		private ToolStripButton toolStripButtonRemoveFromLicenseList;
		private ToolStripButton toolStripButtonManageCodeMeterEnvironment;
		private ToolStripButton toolStripButtonCheckForLicenseUpdate;

		/// <summary>
		/// components owns the timer and the tooltip, so disposing it stops the timer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. It also sets the Tag strings that CalculateTransactionMode reads, wires
		/// OK and Cancel as the accept and cancel buttons, and subscribes the form's load, shown,
		/// closing and help events.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLicenseDialog));
			this.tscLowerGrid = new ToolStripContainer();
			this.dgvFoundLicenses = new DataGridView();
			this.toolStripMoveLicenses = new ToolStrip();
			this.toolStripButtonLicenseMoveToTop = new ToolStripButton();
			this.toolStripButtonLicenseMoveUp = new ToolStripButton();
			this.toolStripButtonLicenseMoveDown = new ToolStripButton();
			this.toolStrip1 = new ToolStrip();
			this.toolStripButtonActivateLicense = new ToolStripButton();
			this.toolStripButtonReturnLicense = new ToolStripButton();
			this.toolStripButtonCheckForLicenseUpdate = new ToolStripButton();
			this.toolStripButtonSearchForLicenses = new ToolStripButton();
			this.toolStripButtonRemoveFromLicenseList = new ToolStripButton();
			this.toolStripButtonManageCodeMeterEnvironment = new ToolStripButton();
			this.toolStripButtonImportCredential = new ToolStripButton();
			this.lblLicenses = new Label();
			this.btnCancel = new Button();
			this.lblInPlaceMessages = new Label();
			this.btnOkLicenseDialog = new Button();
			this.Usable = new DataGridViewCheckBoxColumn();
			this.ShowHideModules = new DataGridViewTextBoxColumn();
			this.Product = new DataGridViewTextBoxColumn();
			this.LicenseNo = new DataGridViewTextBoxColumn();
			this.LicenseName = new DataGridViewTextBoxColumn();
			this.LicenseType = new DataGridViewTextBoxColumn();
			this.FreeAndTotal = new DataGridViewTextBoxColumn();
			this.ExpiryDateString = new DataGridViewTextBoxColumn();
			this.AvailableInVersionString = new DataGridViewTextBoxColumn();
			this.DummyFill = new DataGridViewTextBoxColumn();
			this.Status = new DataGridViewTextBoxColumn();
			this.DaysUntilExpiry = new DataGridViewTextBoxColumn();
			this.NetworkSize = new DataGridViewTextBoxColumn();
			this.Languages = new DataGridViewTextBoxColumn();
			this.Server = new DataGridViewTextBoxColumn();
			this.CMRuntime = new DataGridViewTextBoxColumn();
			this.Box = new DataGridViewTextBoxColumn();
			this.Details = new DataGridViewTextBoxColumn();
			this.Firmcode = new DataGridViewTextBoxColumn();
			this.LicenseVersion = new DataGridViewTextBoxColumn();
			this.timerQuickValidateLicenses = new System.Windows.Forms.Timer(this.components);
			this.tableLayoutPanel3 = new TableLayoutPanel();
			this.tableLayoutPanelContainer = new TableLayoutPanel();
			this.tblLowerGrid = new TableLayoutPanel();
			this.tableLayoutPanel2 = new TableLayoutPanel();
			this.btnBorrowLicense = new Button();
			this.btnReturnLicense = new Button();
			this.btnAdminLicense = new Button();
			this.tableLayoutPanel7 = new TableLayoutPanel();
			this.pictureBoxInformationNoLicenseFound = new PictureBox();
			this.lblLicensesInfo = new Label();
			this.cBoxAutomaticBooking = new CheckBox();
			this.tableLayoutPanel5 = new TableLayoutPanel();
			this.sepStartverhalten = new Label();
			this.tableLayoutLicensesHeading = new TableLayoutPanel();
			this.label2 = new Label();
			this.lblVersionFromLicenseManager = new Label();
			this.tableLayoutSettings = new TableLayoutPanel();
			this.lblLicenseCache = new GrowLabel();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.tableLayoutPanel8 = new TableLayoutPanel();
			this.tableLayoutSettingsHeading = new TableLayoutPanel();
			this.lblVersionFromProduct = new Label();
			this.sepStartSettings = new Label();
			this.lblSettings = new Label();
			this.toolTip = new ToolTip(this.components);
			this.tscLowerGrid.ContentPanel.SuspendLayout();
			this.tscLowerGrid.RightToolStripPanel.SuspendLayout();
			this.tscLowerGrid.TopToolStripPanel.SuspendLayout();
			this.tscLowerGrid.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgvFoundLicenses)).BeginInit();
			this.toolStripMoveLicenses.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.tableLayoutPanelContainer.SuspendLayout();
			this.tblLowerGrid.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.tableLayoutPanel7.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxInformationNoLicenseFound)).BeginInit();
			this.tableLayoutLicensesHeading.SuspendLayout();
			this.tableLayoutSettings.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel8.SuspendLayout();
			this.tableLayoutSettingsHeading.SuspendLayout();
			this.SuspendLayout();
			// 
			// tscLowerGrid
			// 
			// 
			// tscLowerGrid.ContentPanel
			// 
			this.tscLowerGrid.ContentPanel.Controls.Add(this.dgvFoundLicenses);
			resources.ApplyResources(this.tscLowerGrid.ContentPanel, "tscLowerGrid.ContentPanel");
			resources.ApplyResources(this.tscLowerGrid, "tscLowerGrid");
			this.tscLowerGrid.Name = "tscLowerGrid";
			// 
			// tscLowerGrid.RightToolStripPanel
			// 
			this.tscLowerGrid.RightToolStripPanel.BackColor = SystemColors.Control;
			this.tscLowerGrid.RightToolStripPanel.Controls.Add(this.toolStripMoveLicenses);
			// 
			// tscLowerGrid.TopToolStripPanel
			// 
			this.tscLowerGrid.TopToolStripPanel.BackColor = SystemColors.Control;
			this.tscLowerGrid.TopToolStripPanel.Controls.Add(this.toolStrip1);
			// 
			// dgvFoundLicenses
			// 
			this.dgvFoundLicenses.AllowUserToAddRows = false;
			this.dgvFoundLicenses.AllowUserToDeleteRows = false;
			this.dgvFoundLicenses.AllowUserToOrderColumns = true;
			this.dgvFoundLicenses.BackgroundColor = SystemColors.Window;
			this.dgvFoundLicenses.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
			dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = SystemColors.MenuBar;
			dataGridViewCellStyle1.Font = new Font("Segoe UI", 9F);
			dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle1.Padding = new Padding(2);
			dataGridViewCellStyle1.SelectionBackColor = SystemColors.MenuBar;
			dataGridViewCellStyle1.SelectionForeColor = SystemColors.WindowText;
			dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
			this.dgvFoundLicenses.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.dgvFoundLicenses.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			resources.ApplyResources(this.dgvFoundLicenses, "dgvFoundLicenses");
			this.dgvFoundLicenses.EnableHeadersVisualStyles = false;
			this.dgvFoundLicenses.GridColor = SystemColors.Control;
			this.dgvFoundLicenses.Name = "dgvFoundLicenses";
			this.dgvFoundLicenses.RowHeadersVisible = false;
			this.dgvFoundLicenses.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.dgvFoundLicenses.CellContentClick += new DataGridViewCellEventHandler(this.DgvFoundLicenses_CellContentClick);
			this.dgvFoundLicenses.CellContextMenuStripNeeded += new DataGridViewCellContextMenuStripNeededEventHandler(this.dgvFoundLicenses_CellContextMenuStripNeeded);
			this.dgvFoundLicenses.CellFormatting += new DataGridViewCellFormattingEventHandler(this.DgvFoundLicenses_CellFormatting);
			this.dgvFoundLicenses.CellToolTipTextNeeded += new DataGridViewCellToolTipTextNeededEventHandler(this.dgvFoundLicenses_CellToolTipTextNeeded);
			this.dgvFoundLicenses.ColumnDisplayIndexChanged += new DataGridViewColumnEventHandler(this.dgvFoundLicenses_ColumnDisplayIndexChanged);
			this.dgvFoundLicenses.ColumnHeaderMouseDoubleClick += new DataGridViewCellMouseEventHandler(this.dgvFoundLicenses_ColumnHeaderMouseDoubleClick);
			this.dgvFoundLicenses.ColumnWidthChanged += new DataGridViewColumnEventHandler(this.dgvFoundLicenses_ColumnWidthChanged);
			this.dgvFoundLicenses.RowStateChanged += new DataGridViewRowStateChangedEventHandler(this.DgvFoundLicenses_RowStateChanged);
			// 
			// toolStripMoveLicenses
			// 
			resources.ApplyResources(this.toolStripMoveLicenses, "toolStripMoveLicenses");
			this.toolStripMoveLicenses.GripStyle = ToolStripGripStyle.Hidden;
			this.toolStripMoveLicenses.ImageScalingSize = new Size(24, 24);
			this.toolStripMoveLicenses.Items.AddRange(new ToolStripItem[] {
				this.toolStripButtonLicenseMoveToTop,
				this.toolStripButtonLicenseMoveUp,
				this.toolStripButtonLicenseMoveDown});
			this.toolStripMoveLicenses.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
			this.toolStripMoveLicenses.Name = "toolStripMoveLicenses";
			// 
			// toolStripButtonLicenseMoveToTop
			// 
			this.toolStripButtonLicenseMoveToTop.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.toolStripButtonLicenseMoveToTop, "toolStripButtonLicenseMoveToTop");
			this.toolStripButtonLicenseMoveToTop.Name = "toolStripButtonLicenseMoveToTop";
			this.toolStripButtonLicenseMoveToTop.Click += new EventHandler(this.BtnLicenseTop_Click);
			// 
			// toolStripButtonLicenseMoveUp
			// 
			this.toolStripButtonLicenseMoveUp.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.toolStripButtonLicenseMoveUp, "toolStripButtonLicenseMoveUp");
			this.toolStripButtonLicenseMoveUp.Name = "toolStripButtonLicenseMoveUp";
			this.toolStripButtonLicenseMoveUp.Click += new EventHandler(this.BtnLicenseUp_Click);
			// 
			// toolStripButtonLicenseMoveDown
			// 
			this.toolStripButtonLicenseMoveDown.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.toolStripButtonLicenseMoveDown, "toolStripButtonLicenseMoveDown");
			this.toolStripButtonLicenseMoveDown.Name = "toolStripButtonLicenseMoveDown";
			this.toolStripButtonLicenseMoveDown.Click += new EventHandler(this.BtnLicenseDown_Click);
			// 
			// toolStrip1
			// 
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			this.toolStrip1.ImageScalingSize = new Size(24, 24);
			this.toolStrip1.Items.AddRange(new ToolStripItem[] {
				this.toolStripButtonActivateLicense,
				this.toolStripButtonReturnLicense,
				this.toolStripButtonCheckForLicenseUpdate,
				this.toolStripButtonSearchForLicenses,
				this.toolStripButtonRemoveFromLicenseList,
				this.toolStripButtonManageCodeMeterEnvironment});
			this.toolStrip1.Name = "toolStrip1";
			// 
			// toolStripButtonActivateLicense
			// 
			this.toolStripButtonActivateLicense.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.toolStripButtonActivateLicense, "toolStripButtonActivateLicense");
			this.toolStripButtonActivateLicense.Name = "toolStripButtonActivateLicense";
			this.toolStripButtonActivateLicense.Tag = "LC_ACTION_ACTIVATE";
			this.toolStripButtonActivateLicense.Click += new EventHandler(this.btnActivateLicense_Click);
			// 
			// toolStripButtonReturnLicense
			// 
			this.toolStripButtonReturnLicense.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.toolStripButtonReturnLicense, "toolStripButtonReturnLicense");
			this.toolStripButtonReturnLicense.Name = "toolStripButtonReturnLicense";
			this.toolStripButtonReturnLicense.Tag = "LC_ACTION_RETURN";
			this.toolStripButtonReturnLicense.Click += new EventHandler(this.buttonReturnLicense_Click);
			// 
			// toolStripButtonCheckForLicenseUpdate
			// 
			this.toolStripButtonCheckForLicenseUpdate.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.toolStripButtonCheckForLicenseUpdate, "toolStripButtonCheckForLicenseUpdate");
			this.toolStripButtonCheckForLicenseUpdate.Name = "toolStripButtonCheckForLicenseUpdate";
			this.toolStripButtonCheckForLicenseUpdate.Tag = "LC_ACTION_UPDATE";
			this.toolStripButtonCheckForLicenseUpdate.Click += new EventHandler(this.buttonCheckForLicenseUpdate_Click);
			// 
			// toolStripButtonSearchForLicenses
			// 
			this.toolStripButtonSearchForLicenses.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.toolStripButtonSearchForLicenses, "toolStripButtonSearchForLicenses");
			this.toolStripButtonSearchForLicenses.Name = "toolStripButtonSearchForLicenses";
			this.toolStripButtonSearchForLicenses.Click += new EventHandler(this.butSearchLicenses_Click);
			// 
			// toolStripButtonRemoveFromLicenseList
			// 
			this.toolStripButtonRemoveFromLicenseList.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.toolStripButtonRemoveFromLicenseList, "toolStripButtonRemoveFromLicenseList");
			this.toolStripButtonRemoveFromLicenseList.Name = "toolStripButtonRemoveFromLicenseList";
			this.toolStripButtonRemoveFromLicenseList.Click += new EventHandler(this.buttonRemoveFromLicenseList_Click);
			// 
			// toolStripButtonManageCodeMeterEnvironment
			// 
			this.toolStripButtonManageCodeMeterEnvironment.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.toolStripButtonManageCodeMeterEnvironment, "toolStripButtonManageCodeMeterEnvironment");
			this.toolStripButtonManageCodeMeterEnvironment.Name = "toolStripButtonManageCodeMeterEnvironment";
			this.toolStripButtonManageCodeMeterEnvironment.Click += new EventHandler(this.buttonManageCodeMeterEnvironment_Click);
			// 
			// toolStripButtonImportCredential
			// 
			resources.ApplyResources(this.toolStripButtonImportCredential, "toolStripButtonImportCredential");
			this.toolStripButtonImportCredential.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripButtonImportCredential.Name = "toolStripButtonImportCredential";
			this.toolStripButtonImportCredential.Tag = "LC_ACTION_ACTIVATE";
			this.toolStripButtonImportCredential.Click += new EventHandler(this.btnActivateLicense_Click);
			// 
			// lblLicenses
			// 
			resources.ApplyResources(this.lblLicenses, "lblLicenses");
			this.lblLicenses.Name = "lblLicenses";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new EventHandler(this.BtnCancelClick);
			// 
			// lblInPlaceMessages
			// 
			resources.ApplyResources(this.lblInPlaceMessages, "lblInPlaceMessages");
			this.lblInPlaceMessages.BackColor = Color.FromArgb(255, 255, 192);
			this.lblInPlaceMessages.BorderStyle = BorderStyle.Fixed3D;
			this.lblInPlaceMessages.Name = "lblInPlaceMessages";
			this.lblInPlaceMessages.Click += new EventHandler(this.lblInPlaceMessages_Click);
			// 
			// btnOkLicenseDialog
			// 
			resources.ApplyResources(this.btnOkLicenseDialog, "btnOkLicenseDialog");
			this.btnOkLicenseDialog.DialogResult = DialogResult.OK;
			this.btnOkLicenseDialog.Name = "btnOkLicenseDialog";
			this.btnOkLicenseDialog.UseVisualStyleBackColor = true;
			this.btnOkLicenseDialog.Click += new EventHandler(this.BtnOkClick);
			// 
			// Usable
			// 
			resources.ApplyResources(this.Usable, "Usable");
			this.Usable.Name = "Usable";
			// 
			// ShowHideModules
			// 
			resources.ApplyResources(this.ShowHideModules, "ShowHideModules");
			this.ShowHideModules.Name = "ShowHideModules";
			// 
			// Product
			// 
			resources.ApplyResources(this.Product, "Product");
			this.Product.Name = "Product";
			// 
			// LicenseNo
			// 
			resources.ApplyResources(this.LicenseNo, "LicenseNo");
			this.LicenseNo.Name = "LicenseNo";
			// 
			// LicenseName
			// 
			resources.ApplyResources(this.LicenseName, "LicenseName");
			this.LicenseName.Name = "LicenseName";
			// 
			// LicenseType
			// 
			resources.ApplyResources(this.LicenseType, "LicenseType");
			this.LicenseType.Name = "LicenseType";
			// 
			// FreeAndTotal
			// 
			resources.ApplyResources(this.FreeAndTotal, "FreeAndTotal");
			this.FreeAndTotal.Name = "FreeAndTotal";
			// 
			// ExpiryDateString
			// 
			resources.ApplyResources(this.ExpiryDateString, "ExpiryDateString");
			this.ExpiryDateString.Name = "ExpiryDateString";
			// 
			// AvailableInVersionString
			// 
			resources.ApplyResources(this.AvailableInVersionString, "AvailableInVersionString");
			this.AvailableInVersionString.Name = "AvailableInVersionString";
			// 
			// DummyFill
			// 
			resources.ApplyResources(this.DummyFill, "DummyFill");
			this.DummyFill.Name = "DummyFill";
			// 
			// Status
			// 
			resources.ApplyResources(this.Status, "Status");
			this.Status.Name = "Status";
			// 
			// DaysUntilExpiry
			// 
			resources.ApplyResources(this.DaysUntilExpiry, "DaysUntilExpiry");
			this.DaysUntilExpiry.Name = "DaysUntilExpiry";
			// 
			// NetworkSize
			// 
			resources.ApplyResources(this.NetworkSize, "NetworkSize");
			this.NetworkSize.Name = "NetworkSize";
			// 
			// Languages
			// 
			resources.ApplyResources(this.Languages, "Languages");
			this.Languages.Name = "Languages";
			// 
			// Server
			// 
			resources.ApplyResources(this.Server, "Server");
			this.Server.Name = "Server";
			// 
			// CMRuntime
			// 
			resources.ApplyResources(this.CMRuntime, "CMRuntime");
			this.CMRuntime.Name = "CMRuntime";
			// 
			// Box
			// 
			resources.ApplyResources(this.Box, "Box");
			this.Box.Name = "Box";
			// 
			// Details
			// 
			resources.ApplyResources(this.Details, "Details");
			this.Details.Name = "Details";
			// 
			// Firmcode
			// 
			resources.ApplyResources(this.Firmcode, "Firmcode");
			this.Firmcode.Name = "Firmcode";
			// 
			// LicenseVersion
			// 
			resources.ApplyResources(this.LicenseVersion, "LicenseVersion");
			this.LicenseVersion.Name = "LicenseVersion";
			// 
			// tableLayoutPanel3
			// 
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanelContainer, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel2, 0, 2);
			this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel7, 0, 1);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			// 
			// tableLayoutPanelContainer
			// 
			resources.ApplyResources(this.tableLayoutPanelContainer, "tableLayoutPanelContainer");
			this.tableLayoutPanelContainer.Controls.Add(this.tblLowerGrid, 0, 1);
			this.tableLayoutPanelContainer.Name = "tableLayoutPanelContainer";
			// 
			// tblLowerGrid
			// 
			this.tblLowerGrid.BackColor = SystemColors.ButtonShadow;
			resources.ApplyResources(this.tblLowerGrid, "tblLowerGrid");
			this.tblLowerGrid.Controls.Add(this.tscLowerGrid, 0, 0);
			this.tblLowerGrid.Name = "tblLowerGrid";
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.btnBorrowLicense, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnReturnLicense, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnAdminLicense, 2, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// btnBorrowLicense
			// 
			resources.ApplyResources(this.btnBorrowLicense, "btnBorrowLicense");
			this.btnBorrowLicense.Name = "btnBorrowLicense";
			this.btnBorrowLicense.UseVisualStyleBackColor = true;
			this.btnBorrowLicense.Click += new EventHandler(this.btnBorrowLicense_Click);
			// 
			// btnReturnLicense
			// 
			resources.ApplyResources(this.btnReturnLicense, "btnReturnLicense");
			this.btnReturnLicense.Name = "btnReturnLicense";
			this.btnReturnLicense.UseVisualStyleBackColor = true;
			this.btnReturnLicense.Click += new EventHandler(this.btnReturnLicense_Click);
			// 
			// btnAdminLicense
			// 
			resources.ApplyResources(this.btnAdminLicense, "btnAdminLicense");
			this.btnAdminLicense.Name = "btnAdminLicense";
			this.btnAdminLicense.UseVisualStyleBackColor = true;
			this.btnAdminLicense.Click += new EventHandler(this.btnAdminLicense_Click);
			// 
			// tableLayoutPanel7
			// 
			resources.ApplyResources(this.tableLayoutPanel7, "tableLayoutPanel7");
			this.tableLayoutPanel7.Controls.Add(this.pictureBoxInformationNoLicenseFound, 0, 0);
			this.tableLayoutPanel7.Controls.Add(this.lblLicensesInfo, 1, 0);
			this.tableLayoutPanel7.Name = "tableLayoutPanel7";
			// 
			// pictureBoxInformationNoLicenseFound
			// 
			resources.ApplyResources(this.pictureBoxInformationNoLicenseFound, "pictureBoxInformationNoLicenseFound");
			this.pictureBoxInformationNoLicenseFound.Name = "pictureBoxInformationNoLicenseFound";
			this.pictureBoxInformationNoLicenseFound.TabStop = false;
			// 
			// lblLicensesInfo
			// 
			resources.ApplyResources(this.lblLicensesInfo, "lblLicensesInfo");
			this.lblLicensesInfo.BackColor = SystemColors.Control;
			this.lblLicensesInfo.ForeColor = SystemColors.ControlText;
			this.lblLicensesInfo.Name = "lblLicensesInfo";
			// 
			// cBoxAutomaticBooking
			// 
			resources.ApplyResources(this.cBoxAutomaticBooking, "cBoxAutomaticBooking");
			this.cBoxAutomaticBooking.Checked = true;
			this.cBoxAutomaticBooking.CheckState = CheckState.Checked;
			this.cBoxAutomaticBooking.Name = "cBoxAutomaticBooking";
			this.cBoxAutomaticBooking.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel5
			// 
			resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
			this.tableLayoutPanel5.Name = "tableLayoutPanel5";
			// 
			// sepStartverhalten
			// 
			resources.ApplyResources(this.sepStartverhalten, "sepStartverhalten");
			this.sepStartverhalten.BorderStyle = BorderStyle.Fixed3D;
			this.sepStartverhalten.Name = "sepStartverhalten";
			// 
			// tableLayoutLicensesHeading
			// 
			resources.ApplyResources(this.tableLayoutLicensesHeading, "tableLayoutLicensesHeading");
			this.tableLayoutLicensesHeading.Controls.Add(this.label2, 1, 0);
			this.tableLayoutLicensesHeading.Controls.Add(this.lblLicenses, 0, 0);
			this.tableLayoutLicensesHeading.Controls.Add(this.lblVersionFromLicenseManager, 2, 0);
			this.tableLayoutLicensesHeading.Name = "tableLayoutLicensesHeading";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.BorderStyle = BorderStyle.Fixed3D;
			this.label2.Name = "label2";
			// 
			// lblVersionFromLicenseManager
			// 
			resources.ApplyResources(this.lblVersionFromLicenseManager, "lblVersionFromLicenseManager");
			this.lblVersionFromLicenseManager.Name = "lblVersionFromLicenseManager";
			// 
			// tableLayoutSettings
			// 
			resources.ApplyResources(this.tableLayoutSettings, "tableLayoutSettings");
			this.tableLayoutSettings.Controls.Add(this.cBoxAutomaticBooking, 0, 0);
			this.tableLayoutSettings.Name = "tableLayoutSettings";
			// 
			// lblLicenseCache
			// 
			resources.ApplyResources(this.lblLicenseCache, "lblLicenseCache");
			this.lblLicenseCache.Name = "lblLicenseCache";
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel8, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutLicensesHeading, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutSettingsHeading, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutSettings, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// tableLayoutPanel8
			// 
			resources.ApplyResources(this.tableLayoutPanel8, "tableLayoutPanel8");
			this.tableLayoutPanel8.Controls.Add(this.lblInPlaceMessages, 0, 0);
			this.tableLayoutPanel8.Controls.Add(this.btnOkLicenseDialog, 1, 0);
			this.tableLayoutPanel8.Controls.Add(this.btnCancel, 2, 0);
			this.tableLayoutPanel8.Name = "tableLayoutPanel8";
			// 
			// tableLayoutSettingsHeading
			// 
			resources.ApplyResources(this.tableLayoutSettingsHeading, "tableLayoutSettingsHeading");
			this.tableLayoutSettingsHeading.Controls.Add(this.lblVersionFromProduct, 2, 0);
			this.tableLayoutSettingsHeading.Controls.Add(this.sepStartSettings, 1, 0);
			this.tableLayoutSettingsHeading.Controls.Add(this.lblSettings, 0, 0);
			this.tableLayoutSettingsHeading.Name = "tableLayoutSettingsHeading";
			// 
			// lblVersionFromProduct
			// 
			resources.ApplyResources(this.lblVersionFromProduct, "lblVersionFromProduct");
			this.lblVersionFromProduct.Name = "lblVersionFromProduct";
			// 
			// sepStartSettings
			// 
			resources.ApplyResources(this.sepStartSettings, "sepStartSettings");
			this.sepStartSettings.BorderStyle = BorderStyle.Fixed3D;
			this.sepStartSettings.Name = "sepStartSettings";
			// 
			// lblSettings
			// 
			resources.ApplyResources(this.lblSettings, "lblSettings");
			this.lblSettings.Name = "lblSettings";
			// 
			// toolTip
			// 
			this.toolTip.AutoPopDelay = 10000;
			this.toolTip.BackColor = Color.DimGray;
			this.toolTip.ForeColor = Color.Maroon;
			this.toolTip.InitialDelay = 500;
			this.toolTip.ReshowDelay = 100;
			// 
			// FrmLicenseDialog
			// 
			this.AcceptButton = this.btnOkLicenseDialog;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.tableLayoutPanel1);
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmLicenseDialog";
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.FrmLicenseDialog_HelpButtonClicked);
			this.FormClosing += new FormClosingEventHandler(this.FrmLicenseDialog_FormClosing);
			this.Load += new EventHandler(this.FrmLicenseDialog_Load);
			this.Shown += new EventHandler(this.FrmLicenseDialog_Shown);
			this.HelpRequested += new HelpEventHandler(this.FrmLicenseDialog_HelpRequested);
			this.tscLowerGrid.ContentPanel.ResumeLayout(false);
			this.tscLowerGrid.RightToolStripPanel.ResumeLayout(false);
			this.tscLowerGrid.RightToolStripPanel.PerformLayout();
			this.tscLowerGrid.TopToolStripPanel.ResumeLayout(false);
			this.tscLowerGrid.TopToolStripPanel.PerformLayout();
			this.tscLowerGrid.ResumeLayout(false);
			this.tscLowerGrid.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgvFoundLicenses)).EndInit();
			this.toolStripMoveLicenses.ResumeLayout(false);
			this.toolStripMoveLicenses.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			this.tableLayoutPanelContainer.ResumeLayout(false);
			this.tblLowerGrid.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.tableLayoutPanel7.ResumeLayout(false);
			this.tableLayoutPanel7.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxInformationNoLicenseFound)).EndInit();
			this.tableLayoutLicensesHeading.ResumeLayout(false);
			this.tableLayoutLicensesHeading.PerformLayout();
			this.tableLayoutSettings.ResumeLayout(false);
			this.tableLayoutSettings.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel8.ResumeLayout(false);
			this.tableLayoutPanel8.PerformLayout();
			this.tableLayoutSettingsHeading.ResumeLayout(false);
			this.tableLayoutSettingsHeading.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
