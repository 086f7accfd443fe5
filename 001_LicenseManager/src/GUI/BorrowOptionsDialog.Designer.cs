namespace LicenseManager.GUI
{
    partial class BorrowOptionsDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BorrowOptionsDialog));
            this.lblBorrowUntilDate = new System.Windows.Forms.Label();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonRefreshContainer = new System.Windows.Forms.Button();
            this.comboBoxContainer = new System.Windows.Forms.ComboBox();
            this.labelContainer = new System.Windows.Forms.Label();
            this.labelBorrowTo = new System.Windows.Forms.Label();
            this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.lblMaxBorrowDurationDateHeading = new System.Windows.Forms.Label();
            this.lblBorrowDays = new System.Windows.Forms.Label();
            this.dateTimeInstanceCreation = new System.Windows.Forms.DateTimePicker();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.lblMaxBorrowDurationDateValue = new System.Windows.Forms.Label();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel8.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblBorrowUntilDate
            // 
            resources.ApplyResources(this.lblBorrowUntilDate, "lblBorrowUntilDate");
            this.lblBorrowUntilDate.Name = "lblBorrowUntilDate";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.buttonRefreshContainer, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.comboBoxContainer, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.labelContainer, 0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // buttonRefreshContainer
            // 
            resources.ApplyResources(this.buttonRefreshContainer, "buttonRefreshContainer");
            this.buttonRefreshContainer.FlatAppearance.BorderSize = 0;
            this.buttonRefreshContainer.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.buttonRefreshContainer.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.buttonRefreshContainer.Name = "buttonRefreshContainer";
            this.buttonRefreshContainer.UseVisualStyleBackColor = true;
            this.buttonRefreshContainer.Click += new System.EventHandler(this.buttonRefreshContainer_Click);
            // 
            // comboBoxContainer
            // 
            resources.ApplyResources(this.comboBoxContainer, "comboBoxContainer");
            this.comboBoxContainer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxContainer.FormattingEnabled = true;
            this.comboBoxContainer.Name = "comboBoxContainer";
            // 
            // labelContainer
            // 
            resources.ApplyResources(this.labelContainer, "labelContainer");
            this.labelContainer.Name = "labelContainer";
            // 
            // labelBorrowTo
            // 
            resources.ApplyResources(this.labelBorrowTo, "labelBorrowTo");
            this.labelBorrowTo.Name = "labelBorrowTo";
            // 
            // tableLayoutPanel8
            // 
            resources.ApplyResources(this.tableLayoutPanel8, "tableLayoutPanel8");
            this.tableLayoutPanel8.Controls.Add(this.btnCancel, 2, 0);
            this.tableLayoutPanel8.Controls.Add(this.btnOk, 1, 0);
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.Tag = "";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // lblMaxBorrowDurationDateHeading
            // 
            resources.ApplyResources(this.lblMaxBorrowDurationDateHeading, "lblMaxBorrowDurationDateHeading");
            this.lblMaxBorrowDurationDateHeading.Name = "lblMaxBorrowDurationDateHeading";
            // 
            // lblBorrowDays
            // 
            resources.ApplyResources(this.lblBorrowDays, "lblBorrowDays");
            this.lblBorrowDays.Name = "lblBorrowDays";
            // 
            // dateTimeInstanceCreation
            // 
            resources.ApplyResources(this.dateTimeInstanceCreation, "dateTimeInstanceCreation");
            this.dateTimeInstanceCreation.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimeInstanceCreation.Name = "dateTimeInstanceCreation";
            this.dateTimeInstanceCreation.Value = new System.DateTime(2015, 6, 9, 12, 48, 2, 0);
            this.dateTimeInstanceCreation.ValueChanged += new System.EventHandler(this.DateTimeInstanceCreation_ValueChanged);
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel8, 0, 1);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblBorrowUntilDate, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblMaxBorrowDurationDateHeading, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelBorrowTo, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblMaxBorrowDurationDateValue, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.lblBorrowDays, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.dateTimeInstanceCreation, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // lblMaxBorrowDurationDateValue
            // 
            resources.ApplyResources(this.lblMaxBorrowDurationDateValue, "lblMaxBorrowDurationDateValue");
            this.lblMaxBorrowDurationDateValue.Name = "lblMaxBorrowDurationDateValue";
            // 
            // BorrowOptionsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel4);
            this.MaximizeBox = false;
            this.Name = "BorrowOptionsDialog";
            this.ShowInTaskbar = false;
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.BorrowOptionsDialog_HelpRequested);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel8.ResumeLayout(false);
            this.tableLayoutPanel8.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lblBorrowUntilDate;
        private System.Windows.Forms.Label lblMaxBorrowDurationDateHeading;
        private System.Windows.Forms.DateTimePicker dateTimeInstanceCreation;
        private System.Windows.Forms.Label lblBorrowDays;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Button buttonRefreshContainer;
        private System.Windows.Forms.ComboBox comboBoxContainer;
        private System.Windows.Forms.Label labelContainer;
        private System.Windows.Forms.Label labelBorrowTo;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label lblMaxBorrowDurationDateValue;
    }
}
