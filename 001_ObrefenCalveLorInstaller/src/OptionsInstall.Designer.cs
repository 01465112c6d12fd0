namespace Obrefen.CalveLor.Installer
{
    partial class OptionsInstall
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

        private void InitializeComponent()
        {
            this.clientsGroupBox = new System.Windows.Forms.GroupBox();
            this.submissionClientCheckBox = new System.Windows.Forms.CheckBox();
            this.jobManagerClientCheckBox = new System.Windows.Forms.CheckBox();
            this.cmsGroupBox = new System.Windows.Forms.GroupBox();
            this.cmsNoneRadioButton = new System.Windows.Forms.RadioButton();
            this.cmsServerRadioButton = new System.Windows.Forms.RadioButton();
            this.cmsClientRadioButton = new System.Windows.Forms.RadioButton();
            this.cmsServerLabel = new System.Windows.Forms.Label();
            this.cmsServerTextBox = new System.Windows.Forms.TextBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.clientsGroupBox.SuspendLayout();
            this.cmsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // clientsGroupBox
            // 
            this.clientsGroupBox.Controls.Add(this.submissionClientCheckBox);
            this.clientsGroupBox.Controls.Add(this.jobManagerClientCheckBox);
            this.clientsGroupBox.Location = new System.Drawing.Point(20, 72);
            this.clientsGroupBox.Name = "clientsGroupBox";
            this.clientsGroupBox.Size = new System.Drawing.Size(460, 80);
            this.clientsGroupBox.TabIndex = 0;
            this.clientsGroupBox.TabStop = false;
            this.clientsGroupBox.Text = "clientsGroupBox";
            // 
            // submissionClientCheckBox
            // 
            this.submissionClientCheckBox.Location = new System.Drawing.Point(16, 22);
            this.submissionClientCheckBox.Name = "submissionClientCheckBox";
            this.submissionClientCheckBox.Size = new System.Drawing.Size(428, 21);
            this.submissionClientCheckBox.TabIndex = 1;
            this.submissionClientCheckBox.Text = "submissionClientCheckBox";
            // 
            // jobManagerClientCheckBox
            // 
            this.jobManagerClientCheckBox.Location = new System.Drawing.Point(16, 48);
            this.jobManagerClientCheckBox.Name = "jobManagerClientCheckBox";
            this.jobManagerClientCheckBox.Size = new System.Drawing.Size(428, 21);
            this.jobManagerClientCheckBox.TabIndex = 2;
            this.jobManagerClientCheckBox.Text = "jobManagerClientCheckBox";
            // 
            // cmsGroupBox
            // 
            this.cmsGroupBox.Controls.Add(this.cmsNoneRadioButton);
            this.cmsGroupBox.Controls.Add(this.cmsServerRadioButton);
            this.cmsGroupBox.Controls.Add(this.cmsClientRadioButton);
            this.cmsGroupBox.Controls.Add(this.cmsServerLabel);
            this.cmsGroupBox.Controls.Add(this.cmsServerTextBox);
            this.cmsGroupBox.Location = new System.Drawing.Point(20, 162);
            this.cmsGroupBox.Name = "cmsGroupBox";
            this.cmsGroupBox.Size = new System.Drawing.Size(460, 134);
            this.cmsGroupBox.TabIndex = 3;
            this.cmsGroupBox.TabStop = false;
            this.cmsGroupBox.Text = "cmsGroupBox";
            // 
            // cmsNoneRadioButton
            // 
            this.cmsNoneRadioButton.Checked = true;
            this.cmsNoneRadioButton.Location = new System.Drawing.Point(16, 22);
            this.cmsNoneRadioButton.Name = "cmsNoneRadioButton";
            this.cmsNoneRadioButton.Size = new System.Drawing.Size(428, 21);
            this.cmsNoneRadioButton.TabIndex = 4;
            this.cmsNoneRadioButton.TabStop = true;
            this.cmsNoneRadioButton.Text = "cmsNoneRadioButton";
            // 
            // cmsServerRadioButton
            // 
            this.cmsServerRadioButton.Location = new System.Drawing.Point(16, 48);
            this.cmsServerRadioButton.Name = "cmsServerRadioButton";
            this.cmsServerRadioButton.Size = new System.Drawing.Size(428, 21);
            this.cmsServerRadioButton.TabIndex = 5;
            this.cmsServerRadioButton.Text = "cmsServerRadioButton";
            // 
            // cmsClientRadioButton
            // 
            this.cmsClientRadioButton.Location = new System.Drawing.Point(16, 74);
            this.cmsClientRadioButton.Name = "cmsClientRadioButton";
            this.cmsClientRadioButton.Size = new System.Drawing.Size(428, 21);
            this.cmsClientRadioButton.TabIndex = 6;
            this.cmsClientRadioButton.Text = "cmsClientRadioButton";
            this.cmsClientRadioButton.CheckedChanged += new System.EventHandler(this.cmsClientRadioButton_CheckedChanged);
            // 
            // cmsServerLabel
            // 
            this.cmsServerLabel.Enabled = false;
            this.cmsServerLabel.Location = new System.Drawing.Point(34, 102);
            this.cmsServerLabel.Name = "cmsServerLabel";
            this.cmsServerLabel.Size = new System.Drawing.Size(160, 21);
            this.cmsServerLabel.TabIndex = 7;
            this.cmsServerLabel.Text = "cmsServerLabel";
            // 
            // cmsServerTextBox
            // 
            this.cmsServerTextBox.Enabled = false;
            this.cmsServerTextBox.Location = new System.Drawing.Point(214, 100);
            this.cmsServerTextBox.Name = "cmsServerTextBox";
            this.helpProvider1.SetShowHelp(this.cmsServerTextBox, true);
            this.cmsServerTextBox.Size = new System.Drawing.Size(192, 21);
            this.cmsServerTextBox.TabIndex = 8;
            this.cmsServerTextBox.Text = "cmsServerTextBox";
            // 
            // OptionsInstall
            // 
            this.Controls.Add(this.clientsGroupBox);
            this.Controls.Add(this.cmsGroupBox);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "OptionsInstall";
            this.Load += new System.EventHandler(this.OptionsInstall_Load);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.OptionsInstall_QueryCancel);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.OptionsInstall_SetActive);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.OptionsInstall_WizardNext);
            this.Controls.SetChildIndex(this.clientsGroupBox, 0);
            this.Controls.SetChildIndex(this.cmsGroupBox, 0);
            this.clientsGroupBox.ResumeLayout(false);
            this.cmsGroupBox.ResumeLayout(false);
            this.cmsGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox clientsGroupBox;
        private System.Windows.Forms.CheckBox submissionClientCheckBox;
        private System.Windows.Forms.CheckBox jobManagerClientCheckBox;
        private System.Windows.Forms.GroupBox cmsGroupBox;
        private System.Windows.Forms.RadioButton cmsNoneRadioButton;
        private System.Windows.Forms.RadioButton cmsServerRadioButton;
        private System.Windows.Forms.RadioButton cmsClientRadioButton;
        private System.Windows.Forms.Label cmsServerLabel;
        private System.Windows.Forms.TextBox cmsServerTextBox;
        private System.Windows.Forms.HelpProvider helpProvider1;
    }
}
