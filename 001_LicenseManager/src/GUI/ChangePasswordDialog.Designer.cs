namespace LicenseManager.GUI
{
    partial class ChangePasswordDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangePasswordDialog));
            this.textBoxPwdNew = new System.Windows.Forms.TextBox();
            this.labelNewPassword = new System.Windows.Forms.Label();
            this.labelReplayPassword = new System.Windows.Forms.Label();
            this.textBoxPwdRepeat = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.labelCurrentPwd = new System.Windows.Forms.Label();
            this.textBoxPwdCurrent = new System.Windows.Forms.TextBox();
            this.labelReadyIn = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxPwdNew
            // 
            resources.ApplyResources(this.textBoxPwdNew, "textBoxPwdNew");
            this.tableLayoutPanel1.SetColumnSpan(this.textBoxPwdNew, 2);
            this.textBoxPwdNew.Name = "textBoxPwdNew";
            // 
            // labelNewPassword
            // 
            resources.ApplyResources(this.labelNewPassword, "labelNewPassword");
            this.labelNewPassword.Name = "labelNewPassword";
            // 
            // labelReplayPassword
            // 
            resources.ApplyResources(this.labelReplayPassword, "labelReplayPassword");
            this.labelReplayPassword.Name = "labelReplayPassword";
            // 
            // textBoxPwdRepeat
            // 
            resources.ApplyResources(this.textBoxPwdRepeat, "textBoxPwdRepeat");
            this.tableLayoutPanel1.SetColumnSpan(this.textBoxPwdRepeat, 2);
            this.textBoxPwdRepeat.Name = "textBoxPwdRepeat";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // labelCurrentPwd
            // 
            resources.ApplyResources(this.labelCurrentPwd, "labelCurrentPwd");
            this.labelCurrentPwd.Name = "labelCurrentPwd";
            // 
            // textBoxPwdCurrent
            // 
            resources.ApplyResources(this.textBoxPwdCurrent, "textBoxPwdCurrent");
            this.tableLayoutPanel1.SetColumnSpan(this.textBoxPwdCurrent, 2);
            this.textBoxPwdCurrent.Name = "textBoxPwdCurrent";
            // 
            // labelReadyIn
            // 
            resources.ApplyResources(this.labelReadyIn, "labelReadyIn");
            this.tableLayoutPanel1.SetColumnSpan(this.labelReadyIn, 3);
            this.labelReadyIn.ForeColor = System.Drawing.Color.Red;
            this.labelReadyIn.Name = "labelReadyIn";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.labelCurrentPwd, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnCancel, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.labelNewPassword, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnOk, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.labelReplayPassword, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelReadyIn, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.textBoxPwdRepeat, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.textBoxPwdCurrent, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxPwdNew, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // ChangePasswordDialog
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.Name = "ChangePasswordDialog";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ChangePasswordDialog_FormClosing);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ChangePasswordDialog_HelpRequested);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TextBox textBoxPwdNew;
        private System.Windows.Forms.Label labelNewPassword;
        private System.Windows.Forms.Label labelReplayPassword;
        private System.Windows.Forms.TextBox textBoxPwdRepeat;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label labelCurrentPwd;
        private System.Windows.Forms.TextBox textBoxPwdCurrent;
        private System.Windows.Forms.Label labelReadyIn;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
