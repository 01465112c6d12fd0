namespace Obrefen.CalveLor.Installer
{
    partial class PasswordService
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
            this.messageLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.accountNameLabel = new System.Windows.Forms.Label();
            this.accountNameTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox1 = new System.Windows.Forms.TextBox();
            this.passwordReenterLabel = new System.Windows.Forms.Label();
            this.passwordTextBox2 = new System.Windows.Forms.TextBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(20, 72);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(460, 40);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "messageLabel";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.accountNameLabel);
            this.groupBox1.Controls.Add(this.accountNameTextBox);
            this.groupBox1.Controls.Add(this.passwordLabel);
            this.groupBox1.Controls.Add(this.passwordTextBox1);
            this.groupBox1.Controls.Add(this.passwordReenterLabel);
            this.groupBox1.Controls.Add(this.passwordTextBox2);
            this.groupBox1.Location = new System.Drawing.Point(20, 120);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(460, 110);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // accountNameLabel
            // 
            this.accountNameLabel.Location = new System.Drawing.Point(16, 21);
            this.accountNameLabel.Name = "accountNameLabel";
            this.accountNameLabel.Size = new System.Drawing.Size(192, 21);
            this.accountNameLabel.TabIndex = 2;
            this.accountNameLabel.Text = "accountNameLabel";
            // 
            // accountNameTextBox
            // 
            this.accountNameTextBox.Location = new System.Drawing.Point(214, 21);
            this.accountNameTextBox.Name = "accountNameTextBox";
            this.accountNameTextBox.Size = new System.Drawing.Size(192, 21);
            this.accountNameTextBox.TabIndex = 3;
            // 
            // passwordLabel
            // 
            this.passwordLabel.Location = new System.Drawing.Point(16, 48);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(192, 21);
            this.passwordLabel.TabIndex = 4;
            this.passwordLabel.Text = "passwordLabel";
            // 
            // passwordTextBox1
            // 
            this.passwordTextBox1.Location = new System.Drawing.Point(214, 48);
            this.passwordTextBox1.Name = "passwordTextBox1";
            this.passwordTextBox1.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.passwordTextBox1, true);
            this.passwordTextBox1.Size = new System.Drawing.Size(192, 21);
            this.passwordTextBox1.TabIndex = 5;
            // 
            // passwordReenterLabel
            // 
            this.passwordReenterLabel.Location = new System.Drawing.Point(16, 75);
            this.passwordReenterLabel.Name = "passwordReenterLabel";
            this.passwordReenterLabel.Size = new System.Drawing.Size(192, 21);
            this.passwordReenterLabel.TabIndex = 6;
            this.passwordReenterLabel.Text = "passwordReenterLabel";
            // 
            // passwordTextBox2
            // 
            this.passwordTextBox2.Location = new System.Drawing.Point(214, 75);
            this.passwordTextBox2.Name = "passwordTextBox2";
            this.passwordTextBox2.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.passwordTextBox2, true);
            this.passwordTextBox2.Size = new System.Drawing.Size(192, 21);
            this.passwordTextBox2.TabIndex = 7;
            // 
            // PasswordService
            // 
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PasswordService";
            this.Load += new System.EventHandler(this.PasswordService_Load);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.PasswordService_QueryCancel);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.PasswordService_SetActive);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.PasswordService_WizardNext);
            this.Controls.SetChildIndex(this.messageLabel, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label accountNameLabel;
        private System.Windows.Forms.TextBox accountNameTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox1;
        private System.Windows.Forms.Label passwordReenterLabel;
        private System.Windows.Forms.TextBox passwordTextBox2;
        private System.Windows.Forms.HelpProvider helpProvider1;
    }
}
