/*
 * Top-level wizard window that builds its list of pages in the constructor, based on
 * GD.InstallationMode and GD.ControllerMode, so GlobalData must hold those modes before
 * construction. Flows without a Configurations page set GD.Configuration here to a fixed value. On
 * load it sets the window title and navigation button captions from resources. Closing and
 * cancelling are first passed to the active page; if the page allows it, the sheet keeps the
 * window open and jumps to the last page, which is Finish in every flow. WndProc answers the
 * registered QueryCancelAutoPlay message with 1, which tells Windows to cancel AutoPlay while the
 * wizard is in the foreground.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Resources;
using System.Security.Permissions;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.LicenseTool;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Microsoft.Win32;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// ControllerSheet
    /// </summary>
    public class ControllerSheet : WizardSheet
    {
        /// <summary>
        /// LOG
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;

        /// <summary>
        /// IU
        /// </summary>
        private readonly InstallerUtils IU = Program.IU;

        /// <summary>
        /// RM
        /// </summary>
        private readonly ResourceManager RM = Program.RM;

        /// <summary>
        /// GD
        /// </summary>
        private readonly GlobalData GD = GlobalData.Instance;

        /// <summary>
        /// queryCancelAutoPlay
        /// </summary>
        private uint queryCancelAutoPlay = 0;

        /// <summary>
        /// components
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// WndProc
        /// </summary>
        /// <param name="m">The <see cref="System.Windows.Forms.Message"/> instance containing the event data.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Normal message handling runs first.
            base.WndProc(ref m);

            // The message ID is registered only once, with 0 meaning "not yet registered".
            // RegisterWindowMessage returns the same ID for the same string system-wide.
            if (queryCancelAutoPlay == 0) queryCancelAutoPlay = NativeMethods.RegisterWindowMessage("QueryCancelAutoPlay");
            if (m.Msg == queryCancelAutoPlay)
            {
                m.Result = (IntPtr)1;
            }
        }

        /// <summary>
        /// ControllerSheet
        /// </summary>
        public ControllerSheet()
        {
            InitializeComponent();

            // Every flow except Uninstall picks its pages from the controller mode.
            if (GD.InstallationMode != GlobalData.InstallMode.Uninstall)
            {
                // SW Upgrade, SW Update,  & Copy Files
                if (GD.ControllerMode == GlobalData.ControlMode.Main)
                {
                    // Pages are added in the order the wizard holds them. Each branch ends with
                    // Finish, which OnQueryCancel relies on when it jumps to the last index.
                    Pages.Add(new Initialization());
                    Pages.Add(new StatusDisplay());
                    Pages.Add(new Welcome());
                    Pages.Add(new LicenseTool.LicenseMgr(LOG, IU));
                    Pages.Add(new LicenseTool.LicenseMgrEdit(LOG, IU));
                    Pages.Add(new Configurations());
                    Pages.Add(new TypeOfInstall());
                    Pages.Add(new OptionsInstall());
                    Pages.Add(new CopyrightManagement());
                    Pages.Add(new Scanners());
                    Pages.Add(new PasswordAdmin());
                    Pages.Add(new PasswordService());
                    Pages.Add(new DestinationFolder());
                    Pages.Add(new ReadyToInstall());
                    Pages.Add(new Preparation());
                    Pages.Add(new CopyDiskFiles());
                    Pages.Add(new LegacyCleaner60());
                    Pages.Add(new ProductRemove());
                    Pages.Add(new ProductInstall());
                    Pages.Add(new DatabaseInstall());
                    Pages.Add(new ProductConfigure());
                    Pages.Add(new DatabaseConfigure());
                    Pages.Add(new ProductFinalize());
                    Pages.Add(new Finish());
                }
                else if (GD.ControllerMode == GlobalData.ControlMode.FFPM)
                {
                    Pages.Add(new Initialization());
                    Pages.Add(new StatusDisplay());
                    Pages.Add(new Welcome());
                    Pages.Add(new Eula());
                    // No page in this flow offers a choice of configuration, so it is fixed here
                    // while the list is being built.
                    GD.Configuration = GlobalData.Config.PrintManager;
                    Pages.Add(new TypeOfInstall());
                    Pages.Add(new DestinationFolder());
                    Pages.Add(new ReadyToInstall());
                    Pages.Add(new Preparation());
                    Pages.Add(new LegacyCleaner60());
                    Pages.Add(new ProductRemove());
                    Pages.Add(new ProductInstall());
                    Pages.Add(new ProductConfigure());
                    Pages.Add(new ProductFinalize());
                    Pages.Add(new Finish());
                }
                else if (GD.ControllerMode == GlobalData.ControlMode.FFPMAPP)
                {
                    Pages.Add(new Initialization());
                    Pages.Add(new StatusDisplay());
                    Pages.Add(new Welcome());
                    // Unlike the Main flow, this flow passes two extra arguments to LicenseMgr.
                    Pages.Add(new LicenseTool.LicenseMgr(LOG, IU, true, "PrintManagerAppXX"));
                    Pages.Add(new LicenseTool.LicenseMgrEdit(LOG, IU));
                    GD.Configuration = GlobalData.Config.PrintManagerApp;
                    Pages.Add(new TypeOfInstall());
                    Pages.Add(new DestinationFolder());
                    Pages.Add(new ReadyToInstall());
                    Pages.Add(new Preparation());
                    Pages.Add(new LegacyCleaner60());
                    Pages.Add(new ProductRemove());
                    Pages.Add(new ProductInstall());
                    Pages.Add(new ProductConfigure());
                    Pages.Add(new ProductFinalize());
                    Pages.Add(new Finish());
                }
                else if (GD.ControllerMode == GlobalData.ControlMode.RemoteClients)
                {
                    Pages.Add(new Initialization());
                    Pages.Add(new StatusDisplay());
                    Pages.Add(new Welcome());
                    Pages.Add(new TypeOfInstall());
                    // This flow has no Configurations page, so the configuration is fixed here. It
                    // is set after TypeOfInstall has been constructed.
                    GD.Configuration = GlobalData.Config.StandaloneRemoteClients;
                    Pages.Add(new PasswordService());
                    Pages.Add(new DestinationFolder());
                    Pages.Add(new ReadyToInstall());
                    Pages.Add(new Preparation());
                    Pages.Add(new LegacyCleaner60());
                    Pages.Add(new ProductRemove());
                    Pages.Add(new ProductInstall());
                    Pages.Add(new ProductConfigure());
                    Pages.Add(new ProductFinalize());
                    Pages.Add(new Finish());
                }
                else if (GD.ControllerMode == GlobalData.ControlMode.RmsSA)
                {
                    Pages.Add(new Initialization());
                    Pages.Add(new StatusDisplay());
                    Pages.Add(new Welcome());
                    Pages.Add(new TypeOfInstall());
                    GD.Configuration = GlobalData.Config.StandaloneRms;
                    Pages.Add(new DestinationFolder());
                    Pages.Add(new ReadyToInstall());
                    Pages.Add(new Preparation());
                    Pages.Add(new LegacyCleaner60());
                    Pages.Add(new ProductRemove());
                    Pages.Add(new ProductInstall());
                    Pages.Add(new ProductConfigure());
                    Pages.Add(new ProductFinalize());
                    Pages.Add(new Finish());
                }
                else if (GD.ControllerMode == GlobalData.ControlMode.Express)
                {
                    Pages.Add(new Initialization());
                    Pages.Add(new StatusDisplay());
                    Pages.Add(new Welcome());
                    Pages.Add(new Eula());
                    Pages.Add(new TypeOfInstall());
                    GD.Configuration = GlobalData.Config.Express;
                    Pages.Add(new PasswordService());
                    Pages.Add(new DestinationFolder());
                    Pages.Add(new ReadyToInstall());
                    Pages.Add(new Preparation());
                    Pages.Add(new LegacyCleaner60());
                    Pages.Add(new ProductRemove());
                    Pages.Add(new ProductInstall());
                    Pages.Add(new ProductConfigure());
                    Pages.Add(new ProductFinalize());
                    Pages.Add(new Finish());
                }
                else
                {
                    // An unrecognised controller mode gives a wizard with only the Finish page.
                    Pages.Add(new Finish());
                }
            }
            else
            {
                // Uninstall needs no license or configuration pages, only removal options and the
                // removal itself.
                Pages.Add(new Initialization());
                Pages.Add(new StatusDisplay());
                Pages.Add(new Welcome());
                Pages.Add(new OptionsRemove());
                Pages.Add(new ProductRemove());
                Pages.Add(new Finish());
            }
        }


        /// <summary>
        /// ControllerSheet_Load
        /// </summary>
        private void ControllerSheet_Load(object sender, EventArgs e)
        {
            // NOTE: sheet not title bar
            this.Text = GD.ProductInstallerName + "  ";

            // Setting the navigation button captions
            BackButton.Text = RM.GetString("IDS_BUTTON_BACK");
            NextButton.Text = RM.GetString("IDS_BUTTON_NEXT");
            CancelButton.Text = RM.GetString("IDS_BUTTON_CANCEL");
            FinishButton.Text = RM.GetString("IDS_BUTTON_FINISH");

            // Repaints so that the new captions show at once.
            Refresh();
        }


        /// <summary>
        /// ControllerSheet_Closing
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void ControllerSheet_Closing(object sender, CancelEventArgs e)
        {
            // Checks to see of the Cancel button is disable and handle it.
            if (!CancelButton.Enabled)
            {
                // While Cancel is disabled, closing the window is refused outright.
                e.Cancel = true;
                return;
            }

            // Checks to see of the Finish button is disable and handle it.
            if (!FinishButton.Enabled)
            {
                // With Finish disabled, closing counts as a cancel request. If the active page
                // allows it, OnQueryCancel still blocks the close and jumps to Finish. Once Finish
                // is enabled, the window closes normally.
                OnQueryCancel(e);
            }
        }


        /// <summary>
        /// OnQueryCancel
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        protected override void OnQueryCancel(CancelEventArgs e)
        {
            // The active page decides first. For example, Configurations sets e.Cancel from
            // IU.ConfirmCancelEvent. If the page does not cancel, the sheet cancels the close
            // itself and shows the last page, so the wizard ends through Finish rather than by
            // closing.
            ActivePage.OnQueryCancel(e);

            if (!e.Cancel)
            {
                e.Cancel = true;
                SetActivePage(Pages.Count - 1);
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit dispose, then lets the base
            // sheet release its own resources.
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
            this.SuspendLayout();
            // 
            // ControllerSheet
            // 
            this.AcceptButton = this.NextButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(500, 361);
            this.HelpButton = true;
            this.Name = "ControllerSheet";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ControllerSheet_Closing);
            this.Load += new System.EventHandler(this.ControllerSheet_Load);
            this.ResumeLayout(false);

        }

    }
}
