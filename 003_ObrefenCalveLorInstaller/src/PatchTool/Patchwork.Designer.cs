namespace Obrefen.CalveLor.Installer.PatchTool
{
	public partial class Patchwork
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Background worker running the patch steps.
		/// </summary>
		private System.ComponentModel.BackgroundWorker patchWorker;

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

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.patchWorker = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// patchWorker
			// 
			this.patchWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.PatchWorker_DoWork);
			this.patchWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.PatchWorker_RunWorkerCompleted);
			// 
			// Patchwork
			// 
			this.Name = "PatchWork";
			this.Load += new System.EventHandler(this.PatchWork_Load);
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.PatchWork_SetActive);
			this.ResumeLayout(false);
		}
	}
}
