namespace Obrefen.CalveLor.Installer
{
    partial class ProductFinalize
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.ProductFinalizeWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // ProductFinalizeWorker
            // 
            this.ProductFinalizeWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ProductFinalizeWorker_DoWork);
            this.ProductFinalizeWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ProductFinalizeWorker_RunWorkerCompleted);
            // 
            // ProductFinalize
            // 
            this.Name = "ProductFinalize";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.ProductFinalize_QueryCancel);
            this.WizardBack += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.ProductFinalize_WizardBack);
            this.Load += new System.EventHandler(this.ProductFinalize_Load);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.ProductFinalize_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.ProductFinalize_SetActive);
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.BackgroundWorker ProductFinalizeWorker;
    }
}
