namespace Obrefen.CalveLor.Installer
{
    partial class Initialization
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.ComponentModel.BackgroundWorker InitializationWorker;
        private System.Windows.Forms.ListView listView1;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Initialization));
            this.InitializationWorker = new System.ComponentModel.BackgroundWorker();
            this.listView1 = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // InitializationWorker
            // 
            this.InitializationWorker.WorkerReportsProgress = true;
            this.InitializationWorker.WorkerSupportsCancellation = true;
            this.InitializationWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.InitializationWorker_DoWork);
            this.InitializationWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.InitializationWorker_RunWorkerCompleted);
            // 
            // listView1
            // 
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            // 
            // Initialization
            // 
            this.Controls.Add(this.listView1);
            resources.ApplyResources(this, "$this");
            this.Name = "Initialization";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.Initialization_QueryCancel);
            this.WizardBack += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.Initialization_WizardBack);
            this.Load += new System.EventHandler(this.Initialization_Load);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.Initialization_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Initialization_SetActive);
            this.Controls.SetChildIndex(this.listView1, 0);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
