namespace LicenseManager.GUI
{
    partial class OfflineActionOptionsDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OfflineActionOptionsDialog));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelLicenseReceiptFile = new System.Windows.Forms.Label();
            this.labelExplanation = new System.Windows.Forms.Label();
            this.licenseActivationFile = new System.Windows.Forms.Label();
            this.licenseUpdateFile = new System.Windows.Forms.Label();
            this.licenseReceiptFileValue = new System.Windows.Forms.Label();
            this.labelHeading1 = new System.Windows.Forms.Label();
            this.labelExplanation2 = new System.Windows.Forms.Label();
            this.buttonOpenExplorer = new System.Windows.Forms.Button();
            this.labelLicenseUpdateFile = new System.Windows.Forms.Label();
            this.labelLicenseActivationFile = new System.Windows.Forms.Label();
            this.buttonSelectReceiptFile = new System.Windows.Forms.Button();
            this.buttonSelectActivationFile = new System.Windows.Forms.Button();
            this.tableLayoutPanel_Navigation = new System.Windows.Forms.TableLayoutPanel();
            this.buttonFinish = new System.Windows.Forms.Button();
            this.timerCheckReceiptFile = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel_Navigation.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.tableLayoutPanel1.Controls.Add(this.labelLicenseReceiptFile, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.labelExplanation, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.licenseActivationFile, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.licenseUpdateFile, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.licenseReceiptFileValue, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.labelHeading1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelExplanation2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonOpenExplorer, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.labelLicenseUpdateFile, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.labelLicenseActivationFile, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.buttonSelectReceiptFile, 2, 5);
            this.tableLayoutPanel1.Controls.Add(this.buttonSelectActivationFile, 2, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // labelLicenseReceiptFile
            // 
            resources.ApplyResources(this.labelLicenseReceiptFile, "labelLicenseReceiptFile");
            this.labelLicenseReceiptFile.Name = "labelLicenseReceiptFile";
            // 
            // labelExplanation
            // 
            resources.ApplyResources(this.labelExplanation, "labelExplanation");
            this.tableLayoutPanel1.SetColumnSpan(this.labelExplanation, 3);
            this.labelExplanation.Name = "labelExplanation";
            // 
            // licenseActivationFile
            // 
            resources.ApplyResources(this.licenseActivationFile, "licenseActivationFile");
            this.licenseActivationFile.Name = "licenseActivationFile";
            // 
            // licenseUpdateFile
            // 
            resources.ApplyResources(this.licenseUpdateFile, "licenseUpdateFile");
            this.licenseUpdateFile.Name = "licenseUpdateFile";
            // 
            // licenseReceiptFileValue
            // 
            resources.ApplyResources(this.licenseReceiptFileValue, "licenseReceiptFileValue");
            this.licenseReceiptFileValue.ForeColor = System.Drawing.SystemColors.InactiveCaption;
            this.licenseReceiptFileValue.Name = "licenseReceiptFileValue";
            // 
            // labelHeading1
            // 
            resources.ApplyResources(this.labelHeading1, "labelHeading1");
            this.tableLayoutPanel1.SetColumnSpan(this.labelHeading1, 2);
            this.labelHeading1.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.labelHeading1.Name = "labelHeading1";
            // 
            // labelExplanation2
            // 
            resources.ApplyResources(this.labelExplanation2, "labelExplanation2");
            this.tableLayoutPanel1.SetColumnSpan(this.labelExplanation2, 3);
            this.labelExplanation2.Name = "labelExplanation2";
            // 
            // buttonOpenExplorer
            // 
            resources.ApplyResources(this.buttonOpenExplorer, "buttonOpenExplorer");
            this.buttonOpenExplorer.Name = "buttonOpenExplorer";
            this.buttonOpenExplorer.UseVisualStyleBackColor = true;
            this.buttonOpenExplorer.Click += new System.EventHandler(this.buttonOpenExplorer_Click);
            // 
            // labelLicenseUpdateFile
            // 
            resources.ApplyResources(this.labelLicenseUpdateFile, "labelLicenseUpdateFile");
            this.labelLicenseUpdateFile.Name = "labelLicenseUpdateFile";
            // 
            // labelLicenseActivationFile
            // 
            resources.ApplyResources(this.labelLicenseActivationFile, "labelLicenseActivationFile");
            this.labelLicenseActivationFile.Name = "labelLicenseActivationFile";
            // 
            // buttonSelectReceiptFile
            // 
            resources.ApplyResources(this.buttonSelectReceiptFile, "buttonSelectReceiptFile");
            this.buttonSelectReceiptFile.Name = "buttonSelectReceiptFile";
            this.buttonSelectReceiptFile.UseVisualStyleBackColor = true;
            this.buttonSelectReceiptFile.Click += new System.EventHandler(this.buttonSelectReceiptFile_Click);
            // 
            // buttonSelectActivationFile
            // 
            resources.ApplyResources(this.buttonSelectActivationFile, "buttonSelectActivationFile");
            this.buttonSelectActivationFile.Name = "buttonSelectActivationFile";
            this.buttonSelectActivationFile.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel_Navigation
            // 
            resources.ApplyResources(this.tableLayoutPanel_Navigation, "tableLayoutPanel_Navigation");
            this.tableLayoutPanel_Navigation.Controls.Add(this.buttonFinish, 4, 0);
            this.tableLayoutPanel_Navigation.Name = "tableLayoutPanel_Navigation";
            // 
            // buttonFinish
            // 
            resources.ApplyResources(this.buttonFinish, "buttonFinish");
            this.buttonFinish.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonFinish.Name = "buttonFinish";
            this.buttonFinish.UseVisualStyleBackColor = true;
            // 
            // timerCheckReceiptFile
            // 
            this.timerCheckReceiptFile.Interval = 2000;
            this.timerCheckReceiptFile.Tick += new System.EventHandler(this.timerCheckReceiptFile_Tick);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel_Navigation, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // OfflineActionOptionsDialog
            // 
            this.AcceptButton = this.buttonFinish;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "OfflineActionOptionsDialog";
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel_Navigation.ResumeLayout(false);
            this.tableLayoutPanel_Navigation.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label labelLicenseActivationFile;
        private System.Windows.Forms.Label labelLicenseUpdateFile;
        private System.Windows.Forms.Label labelExplanation;
        private System.Windows.Forms.Button buttonFinish;
        private System.Windows.Forms.Label licenseActivationFile;
        private System.Windows.Forms.Label licenseUpdateFile;
        private System.Windows.Forms.Timer timerCheckReceiptFile;
        private System.Windows.Forms.Label labelHeading1;
        private System.Windows.Forms.Label labelExplanation2;
        private System.Windows.Forms.Button buttonOpenExplorer;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel_Navigation;
        private System.Windows.Forms.Label labelLicenseReceiptFile;
        private System.Windows.Forms.Label licenseReceiptFileValue;
        private System.Windows.Forms.Button buttonSelectReceiptFile;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button buttonSelectActivationFile;
    }
}
