namespace Obrefen.CalveLor.Installer
{
    partial class Scanners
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Scanners));
            this.scannerTypeGroupBox = new System.Windows.Forms.GroupBox();
            this.noScannerRadioButton = new System.Windows.Forms.RadioButton();
            this.firestar16RadioButton = new System.Windows.Forms.RadioButton();
            this.firestar112RadioButton = new System.Windows.Forms.RadioButton();
            this.ScanningTypeGroupBox = new System.Windows.Forms.GroupBox();
            this.colorRadioButton = new System.Windows.Forms.RadioButton();
            this.blackWhiteRadioButton = new System.Windows.Forms.RadioButton();
            this.scannerTypeGroupBox.SuspendLayout();
            this.ScanningTypeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // scannerTypeGroupBox
            // 
            this.scannerTypeGroupBox.Controls.Add(this.noScannerRadioButton);
            this.scannerTypeGroupBox.Controls.Add(this.firestar16RadioButton);
            this.scannerTypeGroupBox.Controls.Add(this.firestar112RadioButton);
            resources.ApplyResources(this.scannerTypeGroupBox, "scannerTypeGroupBox");
            this.scannerTypeGroupBox.Name = "scannerTypeGroupBox";
            this.scannerTypeGroupBox.TabStop = false;
            // 
            // noScannerRadioButton
            // 
            this.noScannerRadioButton.Checked = true;
            resources.ApplyResources(this.noScannerRadioButton, "noScannerRadioButton");
            this.noScannerRadioButton.Name = "noScannerRadioButton";
            this.noScannerRadioButton.TabStop = true;
            this.noScannerRadioButton.CheckedChanged += new System.EventHandler(this.noScannerRadioButton_CheckedChanged);
            // 
            // firestar16RadioButton
            // 
            resources.ApplyResources(this.firestar16RadioButton, "firestar16RadioButton");
            this.firestar16RadioButton.Name = "firestar16RadioButton";
            this.firestar16RadioButton.CheckedChanged += new System.EventHandler(this.firestar16RadioButton_CheckedChanged);
            // 
            // firestar112RadioButton
            // 
            resources.ApplyResources(this.firestar112RadioButton, "firestar112RadioButton");
            this.firestar112RadioButton.Name = "firestar112RadioButton";
            this.firestar112RadioButton.CheckedChanged += new System.EventHandler(this.firestar112RadioButton_CheckedChanged);
            // 
            // ScanningTypeGroupBox
            // 
            this.ScanningTypeGroupBox.Controls.Add(this.colorRadioButton);
            this.ScanningTypeGroupBox.Controls.Add(this.blackWhiteRadioButton);
            resources.ApplyResources(this.ScanningTypeGroupBox, "ScanningTypeGroupBox");
            this.ScanningTypeGroupBox.Name = "ScanningTypeGroupBox";
            this.ScanningTypeGroupBox.TabStop = false;
            // 
            // colorRadioButton
            // 
            resources.ApplyResources(this.colorRadioButton, "colorRadioButton");
            this.colorRadioButton.Name = "colorRadioButton";
            // 
            // blackWhiteRadioButton
            // 
            this.blackWhiteRadioButton.Checked = true;
            resources.ApplyResources(this.blackWhiteRadioButton, "blackWhiteRadioButton");
            this.blackWhiteRadioButton.Name = "blackWhiteRadioButton";
            this.blackWhiteRadioButton.TabStop = true;
            // 
            // Scanners
            // 
            this.Controls.Add(this.ScanningTypeGroupBox);
            this.Controls.Add(this.scannerTypeGroupBox);
            resources.ApplyResources(this, "$this");
            this.Name = "Scanners";
            this.Load += new System.EventHandler(this.Scanners_Load);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.Scanners_QueryCancel);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Scanners_SetActive);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.Scanners_WizardNext);
            this.Controls.SetChildIndex(this.scannerTypeGroupBox, 0);
            this.Controls.SetChildIndex(this.ScanningTypeGroupBox, 0);
            this.scannerTypeGroupBox.ResumeLayout(false);
            this.ScanningTypeGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox scannerTypeGroupBox;
        private System.Windows.Forms.RadioButton noScannerRadioButton;
        private System.Windows.Forms.GroupBox ScanningTypeGroupBox;
        private System.Windows.Forms.RadioButton colorRadioButton;
        private System.Windows.Forms.RadioButton blackWhiteRadioButton;
        private System.Windows.Forms.RadioButton firestar16RadioButton;
        private System.Windows.Forms.RadioButton firestar112RadioButton;
    }
}
