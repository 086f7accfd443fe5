/*
 * Main window: a language box and a product list filled from a LicenseAdminConfig, which comes
 * from the constructor or is read in OnLoad. Choosing a language switches the culture and rereads
 * all labels. Open passes the selected product, its user data folder and the configuration flags
 * to LicenseSelector, along with the version and blacklist tasks started by the caller. Static
 * helpers run the container command-line tool and collect its output and exit code.
 */
using SharedResources.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Main window of the License Manager: the products and languages of the configuration, and the
    /// licence list of the chosen product. Also runs the CodeMeter command-line tool for the library.
    /// </summary>
    public class LicenseAdminDialog : Form
    {
        /// <summary>
        /// Tasks started by the caller are stored without waiting for them. CheckVersionInfo and
        /// LicenseSelector consume them later.
        /// </summary>
        private readonly Task<VersionInfo> _versTask;
        private readonly Task<Blacklist> _blacklistTask;
        private LicenseAdminConfig _config;
        /// <summary>
        /// Used until a language entry is selected.
        /// </summary>
        private string _language = Definitions.FALLBACK_THREE_LETTER_WINDOWS_LANGUAGE_NAME;

        private readonly Label lblLanguage = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
        private readonly ComboBox cBoxLanguage = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", Dock = DockStyle.Fill };
        private readonly Label lblProducts = new Label { AutoSize = true };
        private readonly ListBox listProducts = new ListBox { DisplayMember = "Name", Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly Label lblVersion = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
        private readonly Button btnOpen = new Button { AutoSize = true };
        private readonly Button btnClose = new Button { AutoSize = true, DialogResult = DialogResult.Cancel };

        /// <summary>
        /// Path of the command-line tool, set by the program from its settings; empty means its installation folder.
        /// </summary>
        public static string Cmu32Path { get; set; }

        public LicenseAdminDialog(Task<VersionInfo> versTask, Task<Blacklist> blacklistTask) : this(versTask, blacklistTask, null)
        {
        }

        public LicenseAdminDialog(Task<VersionInfo> versTask, Task<Blacklist> blacklistTask, LicenseAdminConfig config)
        {
            _versTask = versTask;
            _blacklistTask = blacklistTask;
            // Controls and the SelectedIndexChanged handler must exist before FillLists and
            // SetFirstLanguage, since selecting the first language goes through that handler.
            InitializeComponent();
            if (config != null)
            {
                _config = config;
                FillLists();
                SetFirstLanguage();
            }
        }

        private void InitializeComponent()
        {
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill, Margin = new Padding(0) };
            buttons.Controls.AddRange(new Control[] { btnClose, btnOpen });
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.Controls.Add(lblLanguage, 0, 0);
            table.Controls.Add(cBoxLanguage, 1, 0);
            table.Controls.Add(lblProducts, 0, 1);
            table.SetColumnSpan(lblProducts, 2);
            table.Controls.Add(listProducts, 0, 2);
            table.SetColumnSpan(listProducts, 2);
            table.Controls.Add(lblVersion, 0, 3);
            table.Controls.Add(buttons, 1, 3);
            Controls.Add(table);

            ClientSize = new System.Drawing.Size(420, 320);
            StartPosition = FormStartPosition.CenterScreen;
            AcceptButton = btnOpen;
            CancelButton = btnClose;
            cBoxLanguage.SelectedIndexChanged += (s, e) => ApplyLanguage(((LanguageItem)cBoxLanguage.SelectedItem).CommonDialogsCode);
            btnOpen.Click += btnOpen_Click;
            btnClose.Click += (s, e) => Close();
            SetTexts();
        }

        private void SetTexts()
        {
            Text = Definitions.LicenseManagerName;
            lblLanguage.Text = Resources.LicenseAdmin_Language;
            lblProducts.Text = Resources.DataGridViewHeading_product;
            // Shows the version of the executing assembly.
            lblVersion.Text = $"{Resources.VersionShort} {Assembly.GetExecutingAssembly().GetName().Version}";
            btnOpen.Text = Resources.LicenseDialog_license_management;
            btnClose.Text = Resources.CommonControls_Button_Close;
        }

        private void FillLists()
        {
            cBoxLanguage.Items.Clear();
            // The selection handler casts entries to LanguageItem, so the configured languages
            // must be of that type.
            cBoxLanguage.Items.AddRange(_config.Languages.ToArray());
            listProducts.Items.Clear();
            listProducts.Items.AddRange(_config.Products.ToArray());
            if (listProducts.Items.Count > 0)
            {
                // The first product is preselected, so Open works without a click.
                listProducts.SelectedIndex = 0;
            }
        }

        private void ApplyLanguage(string language)
        {
            _language = language;
            Misc.SetCultureInfo(language);
            // Rereads every label from Resources after the culture switch.
            SetTexts();
        }

        /// <summary>
        /// Reads LicenseAdminConfig.xml next to the executable; false when it is missing or unusable.
        /// </summary>
        public bool CheckCfg()
        {
            try
            {
                // Any exception while reading counts as an unusable configuration; it is not
                // logged.
                _config = LicenseAdminConfig.ReadConfig();
            }
            catch (Exception)
            {
                return false;
            }
            // Both lists must be present, but empty lists pass and leave the boxes empty.
            if (_config.Products == null || _config.Languages == null)
            {
                return false;
            }
            FillLists();
            return true;
        }

        /// <summary>
        /// Switches to the first language of the configuration.
        /// </summary>
        public void SetFirstLanguage()
        {
            if (cBoxLanguage.Items.Count > 0)
            {
                // Selecting the entry applies its language.
                cBoxLanguage.SelectedIndex = 0;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Started without a configuration (no installed product found): the shipped one is used.
            if (_config == null && CheckCfg())
            {
                // Applies the first language of the configuration just read.
                SetFirstLanguage();
            }
            base.OnLoad(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Runs after the form is visible, so any message it shows has a shown owner.
            Misc.CheckVersionInfo(this, _versTask, Definitions.LicenseManagerName, _language);
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            // With no product selected, Open does nothing.
            if (!(listProducts.SelectedItem is ProductItem product))
            {
                return;
            }
            // Per-user folder under the roaming application data, one subfolder per product name.
            string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DRAVOLIA Vision", product.Name);
            // The first set flag wins in this order: with both InhouseUser and ServerUser set, the
            // extension is "Inhouse"; with none set, it is empty.
            string headingExtension = _config.InhouseUser ? "Inhouse" : _config.ServerUser ? "Server" : _config.HostingUser ? "Hosting" : string.Empty;
            LicenseSelector.OpenLicenseSelectionFromLicenseAdmin(this, product.Name, dataPath, _language, headingExtension,
                _config.InhouseUser, _config.OfflineMode, Definitions.LicenseManagerName, _versTask, _blacklistTask);
        }

        public static string GetCmu32Path()
        {
            // An unset or empty path falls back to the tool under the 32-bit Program Files folder.
            return String.IsNullOrEmpty(Cmu32Path)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "CodeMeter", "Runtime", "bin", "cmu32.exe")
                : Cmu32Path;
        }

        /// <summary>
        /// Runs the program, collects its output and returns its exit code.
        /// </summary>
        public static int LaunchCommandLineApp(string exe, string args, bool hideWindow, bool logCall, out string stdOut, out string stdError)
        {
            var startInfo = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false,
                CreateNoWindow = hideWindow,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                // Standard error is read asynchronously while standard output is read, so neither
                // pipe can fill up and block the child process.
                var errorTask = process.StandardError.ReadToEndAsync();
                stdOut = process.StandardOutput.ReadToEnd();
                stdError = errorTask.Result;
                // Both streams are already drained here; the wait makes ExitCode available.
                process.WaitForExit();
                if (logCall)
                {
                    new Logger(null).Info("{0} {1}: exit code {2} {3}", exe, args, process.ExitCode, stdError);
                }
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Deletes the activation licence of the container (mask-serial) with the command-line tool.
        /// </summary>
        public static int DeleteUFCContainer(CmContainer container, out string stdOut, out string stdError)
        {
            // The container's string form is appended directly after -s with no space. If the tool
            // is missing, Process.Start throws and the exception reaches the caller.
            return LaunchCommandLineApp(GetCmu32Path(), "--delete-cmact-license -s" + container, true, true, out stdOut, out stdError);
        }
    }
}
