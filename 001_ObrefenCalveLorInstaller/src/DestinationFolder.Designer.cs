namespace Obrefen.CalveLor.Installer
{
    partial class DestinationFolder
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
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DestinationFolder));
        this.changeButton = new System.Windows.Forms.Button();
      this.selectedInstallDirectory = new System.Windows.Forms.Label();
      this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.cpaInstallDirectory = new System.Windows.Forms.Label();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.changeButtonCpa = new System.Windows.Forms.Button();
      this.groupBox1.SuspendLayout();
      this.groupBox3.SuspendLayout();
      this.SuspendLayout();
      // 
      // changeButton
      // 
      resources.ApplyResources(this.changeButton, "changeButton");
      this.changeButton.Name = "changeButton";
      this.changeButton.Click += new System.EventHandler(this.changeButton_Click);
      // 
      // selectedInstallDirectory
      // 
      this.selectedInstallDirectory.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.selectedInstallDirectory, "selectedInstallDirectory");
      this.selectedInstallDirectory.Name = "selectedInstallDirectory";
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.selectedInstallDirectory);
      this.groupBox1.Controls.Add(this.changeButton);
      resources.ApplyResources(this.groupBox1, "groupBox1");
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.TabStop = false;
      // 
      // cpaInstallDirectory
      // 
      resources.ApplyResources(this.cpaInstallDirectory, "cpaInstallDirectory");
      this.cpaInstallDirectory.Name = "cpaInstallDirectory";
      // 
      // groupBox3
      // 
      this.groupBox3.Controls.Add(this.changeButtonCpa);
      this.groupBox3.Controls.Add(this.cpaInstallDirectory);
      resources.ApplyResources(this.groupBox3, "groupBox3");
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.TabStop = false;
      // 
      // changeButtonCpa
      // 
      resources.ApplyResources(this.changeButtonCpa, "changeButtonCpa");
      this.changeButtonCpa.Name = "changeButtonCpa";
      this.changeButtonCpa.Click += new System.EventHandler(this.changeButtonCpa_Click);
      // 
      // DestinationFolder
      // 
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.groupBox3);
      this.Name = "DestinationFolder";
      this.Load += new System.EventHandler(this.DestinationFolder_Load);
      this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.DestinationFolder_QueryCancel);
      this.SetActive += new System.ComponentModel.CancelEventHandler(this.DestinationFolder_SetActive);
      this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.DestinationFolder_WizardNext);
      this.Controls.SetChildIndex(this.groupBox3, 0);
      this.Controls.SetChildIndex(this.groupBox1, 0);
      this.groupBox1.ResumeLayout(false);
      this.groupBox3.ResumeLayout(false);
      this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label selectedInstallDirectory;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button changeButton;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label cpaInstallDirectory;
        private System.Windows.Forms.Button changeButtonCpa;
    }
}
