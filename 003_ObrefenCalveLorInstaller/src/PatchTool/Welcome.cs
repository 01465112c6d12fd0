using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer.PatchTool.Properties;

namespace Obrefen.CalveLor.Installer.PatchTool
{
    /// <summary>
    /// Patch Tool Welcome. Shown after Initialization; Next starts the patch work.
    /// </summary>
    public class Welcome : WizardFullPage
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label initLabel;
        private System.Windows.Forms.Label nextLabel;
        private System.Windows.Forms.Label finishLabel;

        internal InstallerLog LOG = Program.Log;

        internal InstallerUtils IU = Program.IU;

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public Welcome()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load event handler.
        /// </summary>
        private void Welcome_Load(object sender, EventArgs e)
        {
            this.titleLabel.Text = Resources.IDS_WELCOME_PATCH;
            this.initLabel.Text = Resources.IDS_WELCOME_INIT;
            this.nextLabel.Text = Resources.IDS_WELCOME_NEXT;
            this.finishLabel.Text = Resources.IDS_WELCOME_FINISH;
        }

        /// <summary>
        /// Processes the SetActive event. There is no Back button, because the page before it
        /// is Initialization.
        /// </summary>
        private void Welcome_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            SetWizardButtons(WizardButtons.Cancel | WizardButtons.Next);
            EnableAllWizardButtons(true);

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// User clicked the Cancel button. The sheet closes the tool unless this sets e.Cancel.
        /// </summary>
        private void Welcome_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // ConfirmCancelEvent's result goes into e.Cancel, and true keeps the wizard open.
            e.Cancel = IU.ConfirmCancelEvent();

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Disposes of the resources (other than memory) used by the page.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged
        /// resources; false to releases only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.titleLabel = new System.Windows.Forms.Label();
            this.initLabel = new System.Windows.Forms.Label();
            this.nextLabel = new System.Windows.Forms.Label();
            this.finishLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(248, 20);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(240, 48);
            this.titleLabel.TabIndex = 1;
            this.titleLabel.Text = "titleLabel";
            // 
            // initLabel
            // 
            this.initLabel.Location = new System.Drawing.Point(248, 84);
            this.initLabel.Name = "initLabel";
            this.initLabel.Size = new System.Drawing.Size(240, 20);
            this.initLabel.TabIndex = 2;
            this.initLabel.Text = "initLabel";
            // 
            // nextLabel
            // 
            this.nextLabel.Location = new System.Drawing.Point(248, 108);
            this.nextLabel.Name = "nextLabel";
            this.nextLabel.Size = new System.Drawing.Size(240, 64);
            this.nextLabel.TabIndex = 3;
            this.nextLabel.Text = "nextLabel";
            // 
            // finishLabel
            // 
            this.finishLabel.Location = new System.Drawing.Point(248, 236);
            this.finishLabel.Name = "finishLabel";
            this.finishLabel.Size = new System.Drawing.Size(240, 64);
            this.finishLabel.TabIndex = 4;
            this.finishLabel.Text = "finishLabel";
            // 
            // Welcome
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.initLabel);
            this.Controls.Add(this.nextLabel);
            this.Controls.Add(this.finishLabel);
            this.Name = "Welcome";
            this.Load += new System.EventHandler(this.Welcome_Load);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.Welcome_QueryCancel);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Welcome_SetActive);
            this.Controls.SetChildIndex(this.titleLabel, 0);
            this.Controls.SetChildIndex(this.initLabel, 0);
            this.Controls.SetChildIndex(this.nextLabel, 0);
            this.Controls.SetChildIndex(this.finishLabel, 0);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion Initialization
    }
}
