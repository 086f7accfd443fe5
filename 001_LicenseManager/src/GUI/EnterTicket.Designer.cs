namespace LicenseManager.GUI
{
    partial class EnterTicket
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnterTicket));
            this.labelLicenseKey = new System.Windows.Forms.Label();
            this.edTicket = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelContainer = new System.Windows.Forms.TableLayoutPanel();
            this.btnRefreshContainers = new System.Windows.Forms.Button();
            this.comboBoxContainer = new System.Windows.Forms.ComboBox();
            this.labelContainerValue = new System.Windows.Forms.Label();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.radioBtnActivationModeFileBased = new System.Windows.Forms.RadioButton();
            this.labelActivationValue = new System.Windows.Forms.Label();
            this.radioBtnActivationModeDirect = new System.Windows.Forms.RadioButton();
            this.labelActivation = new System.Windows.Forms.Label();
            this.labelContainer = new System.Windows.Forms.Label();
            this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
            this.lblInPlaceMessages = new System.Windows.Forms.Label();
            this.okBtn = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanelContainer.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel8.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelLicenseKey
            // 
            resources.ApplyResources(this.labelLicenseKey, "labelLicenseKey");
            this.labelLicenseKey.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelLicenseKey.Name = "labelLicenseKey";
            // 
            // edTicket
            // 
            resources.ApplyResources(this.edTicket, "edTicket");
            this.edTicket.Name = "edTicket";
            this.edTicket.TextChanged += new System.EventHandler(this.edTicket_TextChanged);
            this.edTicket.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edTicket_KeyDown);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelContainer, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelActivation, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelLicenseKey, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.edTicket, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelContainer, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanelContainer
            // 
            resources.ApplyResources(this.tableLayoutPanelContainer, "tableLayoutPanelContainer");
            this.tableLayoutPanelContainer.Controls.Add(this.btnRefreshContainers, 2, 0);
            this.tableLayoutPanelContainer.Controls.Add(this.comboBoxContainer, 1, 0);
            this.tableLayoutPanelContainer.Controls.Add(this.labelContainerValue, 0, 0);
            this.tableLayoutPanelContainer.Name = "tableLayoutPanelContainer";
            // 
            // btnRefreshContainers
            // 
            resources.ApplyResources(this.btnRefreshContainers, "btnRefreshContainers");
            this.btnRefreshContainers.FlatAppearance.BorderSize = 0;
            this.btnRefreshContainers.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.btnRefreshContainers.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnRefreshContainers.Name = "btnRefreshContainers";
            this.btnRefreshContainers.UseVisualStyleBackColor = true;
            this.btnRefreshContainers.Click += new System.EventHandler(this.btnRefreshContainers_Click);
            // 
            // comboBoxContainer
            // 
            resources.ApplyResources(this.comboBoxContainer, "comboBoxContainer");
            this.comboBoxContainer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxContainer.FormattingEnabled = true;
            this.comboBoxContainer.Name = "comboBoxContainer";
            this.comboBoxContainer.SelectedValueChanged += new System.EventHandler(this.comboBoxContainer_SelectedValueChanged);
            // 
            // labelContainerValue
            // 
            resources.ApplyResources(this.labelContainerValue, "labelContainerValue");
            this.labelContainerValue.Name = "labelContainerValue";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.radioBtnActivationModeFileBased, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.labelActivationValue, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.radioBtnActivationModeDirect, 0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // radioBtnActivationModeFileBased
            // 
            resources.ApplyResources(this.radioBtnActivationModeFileBased, "radioBtnActivationModeFileBased");
            this.radioBtnActivationModeFileBased.Name = "radioBtnActivationModeFileBased";
            this.radioBtnActivationModeFileBased.UseVisualStyleBackColor = true;
            // 
            // labelActivationValue
            // 
            resources.ApplyResources(this.labelActivationValue, "labelActivationValue");
            this.labelActivationValue.Name = "labelActivationValue";
            // 
            // radioBtnActivationModeDirect
            // 
            resources.ApplyResources(this.radioBtnActivationModeDirect, "radioBtnActivationModeDirect");
            this.radioBtnActivationModeDirect.Checked = true;
            this.radioBtnActivationModeDirect.Name = "radioBtnActivationModeDirect";
            this.radioBtnActivationModeDirect.TabStop = true;
            this.radioBtnActivationModeDirect.UseVisualStyleBackColor = true;
            this.radioBtnActivationModeDirect.CheckedChanged += new System.EventHandler(this.radioBtnActivationModeDirect_CheckedChanged);
            // 
            // labelActivation
            // 
            this.labelActivation.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this.labelActivation, "labelActivation");
            this.labelActivation.Name = "labelActivation";
            // 
            // labelContainer
            // 
            resources.ApplyResources(this.labelContainer, "labelContainer");
            this.labelContainer.Name = "labelContainer";
            // 
            // tableLayoutPanel8
            // 
            resources.ApplyResources(this.tableLayoutPanel8, "tableLayoutPanel8");
            this.tableLayoutPanel8.Controls.Add(this.lblInPlaceMessages, 0, 0);
            this.tableLayoutPanel8.Controls.Add(this.okBtn, 1, 0);
            this.tableLayoutPanel8.Controls.Add(this.btnCancel, 2, 0);
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            // 
            // lblInPlaceMessages
            // 
            resources.ApplyResources(this.lblInPlaceMessages, "lblInPlaceMessages");
            this.lblInPlaceMessages.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.lblInPlaceMessages.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblInPlaceMessages.Name = "lblInPlaceMessages";
            // 
            // okBtn
            // 
            resources.ApplyResources(this.okBtn, "okBtn");
            this.okBtn.Name = "okBtn";
            this.okBtn.Tag = "StartTicketValidation";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel8, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // EnterTicket
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "EnterTicket";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EnterTicket_FormClosing);
            this.Load += new System.EventHandler(this.EnterTicket_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.EnterTicket_HelpRequested);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanelContainer.ResumeLayout(false);
            this.tableLayoutPanelContainer.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel8.ResumeLayout(false);
            this.tableLayoutPanel8.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelLicenseKey;
        public System.Windows.Forms.TextBox edTicket;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.Label lblInPlaceMessages;
        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label labelActivation;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.RadioButton radioBtnActivationModeDirect;
        private System.Windows.Forms.RadioButton radioBtnActivationModeFileBased;
        private System.Windows.Forms.Label labelContainer;
        private System.Windows.Forms.ComboBox comboBoxContainer;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelContainer;
        private System.Windows.Forms.Button btnRefreshContainers;
        private System.Windows.Forms.Label labelContainerValue;
        private System.Windows.Forms.Label labelActivationValue;
    }
}
