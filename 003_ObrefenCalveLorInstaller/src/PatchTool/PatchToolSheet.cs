using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer.PatchTool.Properties;

namespace Obrefen.CalveLor.Installer.PatchTool
{
    /// <summary>
    /// Wizard sheet hosting the patch tool pages.
    /// </summary>
	public class PatchToolSheet : WizardSheet
	{
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Reference to singleton class containing execution global data.
        /// </summary>
        internal GlobalData GD = GlobalData.Instance;

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public PatchToolSheet()
        {
            InitializeComponent();

            // Initialization must stay first, because it fills GlobalData and presses Next before
            // Welcome and the later pages are shown.
            this.Pages.Add(new Initialization());
            this.Pages.Add(new Welcome());
            this.Pages.Add(new Patchwork());
            this.Pages.Add(new Finish());
        }

        #region PatchToolSheet Events

        /// <summary>
        /// Handle the Form Load event
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">EventArgs</param>
        private void PatchToolSheet_Load(object sender, System.EventArgs e)
        {
            //Title includes the installer name and version
            this.Text = GD.ProductInstallerName + " - " + GD.Version;
            BackButton.Text = Resources.IDS_BUTTON_BACK;
            NextButton.Text = Resources.IDS_BUTTON_NEXT;
            CancelButton.Text = Resources.IDS_BUTTON_CANCEL;
            FinishButton.Text = Resources.IDS_BUTTON_FINISH;
            this.Refresh();
        }

        /// <summary>
        /// Handles the Form Closing event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Closing event args</param>
        private void PatchToolSheet_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //If the user can't use the cancel button, it must have been done already.
            if (!CancelButton.Enabled)
            {
                // While Cancel is disabled, every attempt to close the window is refused,
                // including the title-bar close button.
                e.Cancel = true;
                return;
            }
            //If the user can't use the finish button, we're running an installer -- so cancel the installation.
            if (!FinishButton.Enabled)
            {
                // While Finish is disabled, closing goes through the active page's cancel
                // handling, which may set e.Cancel. Once Finish is enabled, the window closes
                // without that step.
                OnQueryCancel(e);
            }
        }

        #endregion PatchToolSheet Events    
 
        /// <summary>
        /// Invocation of this function lets the installation sheet open the
        /// Cancel confirmation dialog, unless the page being displayed handles
        /// the QueryCancel event by itself.
        /// </summary>
        /// <param name="e">Cancel event details.</param>
        protected override void OnQueryCancel(CancelEventArgs e)
        {
            // The base sheet handling is not called. The active page alone decides, through
            // e.Cancel, whether cancelling goes ahead.
            ActivePage.OnQueryCancel(e);
        }

        #endregion Initialization

        #region Windows Code
        /// <summary>
        /// Disposes of the resources (other than memory) used by the
        /// <see cref="T:System.Windows.Forms.Form"></see>.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged
        /// resources; false to releases only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            //Default button and location of the Wizard sheet
            this.AcceptButton = NextButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(498, 358);
            this.Name = "PatchToolSheet";
            this.TopMost = true;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.PatchToolSheet_Closing);
            this.Load += new System.EventHandler(this.PatchToolSheet_Load);
        }
        #endregion Windows Code
    }
}
