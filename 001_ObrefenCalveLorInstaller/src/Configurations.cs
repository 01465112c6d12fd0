/*
 * Lets the user pick which product configuration to install and records that choice in the shared
 * GlobalData instance. On load it sets the banner and button captions from resources and works out
 * the platform flags from the operating system. Each time the page is activated,
 * EnableRadioButtons enables each option only when its license, the platform and any previous
 * configuration allow it. ShowWarningIfInvalidLicenseAndConfigs then sends the user back if no
 * option is left. Each radio button's CheckedChanged handler writes the product name,
 * configuration and database configuration mode into GlobalData. Moving on with Next may ask
 * whether IIS should be installed for a MakeReady setup.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// Configurations
    /// </summary>
    public class Configurations : WizardBannerPage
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
        /// FLEX
        /// </summary>
        private readonly FlexNetSupport FLEX;

        /// <summary>
        /// ServerPlatform and WorkstationPlatform are set as opposites in Configurations_Load, from
        /// the operating system. Developer mode sets both to true, so that every option passes the
        /// platform test.
        /// </summary>
        private bool ServerPlatform;
        private bool WorkstationPlatform;
        /// <summary>
        /// Set only by Configurations_EnableDeveloperMode. It decides whether the combined Process
        /// Manager and MakeReady button is shown at all.
        /// </summary>
        private bool DeveloperMode;
        private RadioButton processManagerRadioButton;
        private GroupBox configurationsGroupBox;
        private RadioButton makereadyRadioButton;
        private RadioButton webRadioButton;
        private RadioButton ProcessManagerMakeReadyRadioButton;
        /// <summary>
        /// components
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Configurations
        /// </summary>
        public Configurations()
        {
            // The controls have to exist before any handler touches them. FLEX shares the
            // program-wide log and utilities, and its license checks decide which buttons are
            // enabled.
            this.InitializeComponent();
            this.FLEX = new FlexNetSupport(this.LOG, this.IU);
        }


        /// <summary>
        /// Configurations_Load
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Configurations_Load(object sender, EventArgs e)
        {
            // Resets the choice, so that a configuration is recorded only once a radio button's
            // CheckedChanged handler has run.
            GD.Configuration = GlobalData.Config.None;

            Banner.Title = RM.GetString("IDS_CONFIGMENU_TITLE");
            Banner.Subtitle = RM.GetString("IDS_CONFIGMENU_SUBTITLE");

            configurationsGroupBox.Text = string.Empty;
            makereadyRadioButton.Text = RM.GetString("IDS_CONFIGMENU_MR");
            processManagerRadioButton.Text = RM.GetString("IDS_CONFIGMENU_PM");
            webRadioButton.Text = RM.GetString("IDS_CONFIGMENU_WEB");
            ProcessManagerMakeReadyRadioButton.Text = RM.GetString("IDS_PRODUCT_NAME_PM_MR");

            // Only Server2003 and Server2008 count as server platforms. Every other value,
            // including an unrecognised one, is treated as a workstation.
            if (GD.OperatingSystem == GlobalData.OsProduct.Server2003 ||
                GD.OperatingSystem == GlobalData.OsProduct.Server2008)
            {
                ServerPlatform = true;
                WorkstationPlatform = false;
            }
            else
            {
                ServerPlatform = false;
                WorkstationPlatform = true;
            }
        }


        /// <summary>
        /// Configurations_SetActive
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void Configurations_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Finish stays disabled on this page, so the user can only go Back or Next.
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.DisabledFinish);

            // Must run before the warning check, because that check reads the Enabled states set
            // here.
            EnableRadioButtons();

            ShowWarningIfInvalidLicenseAndConfigs();

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }


        /// <summary>
        /// EnableRadioButtons
        /// </summary>
        private void EnableRadioButtons()
        {
            // Each option needs both its license and the matching platform. On a workstation OS
            // only MakeReady can be enabled. Web accepts either of two licenses.
            makereadyRadioButton.Enabled = FLEX.IsLicenseValid("MakeReadyXX") && WorkstationPlatform;
            processManagerRadioButton.Enabled = FLEX.IsLicenseValid("ProcessManagerXX") && ServerPlatform;
            webRadioButton.Enabled = (FLEX.IsLicenseValid("WebServicesXX") || FLEX.IsLicenseValid("WebServicesNFRXX")) && ServerPlatform;

            // When an earlier configuration exists, only the button matching it can stay enabled.
            // For example, a previous ProcessManager leaves at most processManagerRadioButton
            // enabled, even if the Web license is valid. The combined button is not narrowed here.
            if (GD.PreviousConfiguration != GlobalData.Config.None)
            {
                makereadyRadioButton.Enabled = makereadyRadioButton.Enabled && GD.PreviousConfiguration == GlobalData.Config.MakeReady;
                processManagerRadioButton.Enabled = processManagerRadioButton.Enabled && GD.PreviousConfiguration == GlobalData.Config.ProcessManager;
                webRadioButton.Enabled = webRadioButton.Enabled && GD.PreviousConfiguration == GlobalData.Config.Web;
            }

            // The combined option is shown only in developer mode. It needs both licenses and has
            // no platform test.
            if (DeveloperMode)
            {
                ProcessManagerMakeReadyRadioButton.Visible = true;
                ProcessManagerMakeReadyRadioButton.Enabled = (FLEX.IsLicenseValid("ProcessManagerXX") && FLEX.IsLicenseValid("MakeReadyXX"));
            }
            else
            {
                ProcessManagerMakeReadyRadioButton.Visible = false;
                ProcessManagerMakeReadyRadioButton.Enabled = false;
            }

            // Arriving with Next, each enabled button is checked in turn. Every change of Checked
            // raises CheckedChanged, and the handlers never test Checked, so unchecking a button
            // also rewrites the shared settings.
            if (LastButtonPressed == WizardButtons.Next)
            {
                webRadioButton.Checked = webRadioButton.Enabled;
                processManagerRadioButton.Checked = processManagerRadioButton.Enabled;
                makereadyRadioButton.Checked = makereadyRadioButton.Enabled;
            }
        }


        /// <summary>
        /// ShowWarningIfInvalidLicenseAndConfigs
        /// </summary>
        private void ShowWarningIfInvalidLicenseAndConfigs()
        {
            // Becomes true if any child of the group box is enabled. That includes the combined
            // button, which is disabled outside developer mode.
            bool enabled = false;

            foreach (Control control in configurationsGroupBox.Controls)
            {
                if (control.Enabled)
                    enabled = true;
            }

            // When no option is enabled, the user is warned, Next is disabled and Back is pressed,
            // so the page cannot be passed.
            if (!enabled)
            {
                MessageBox.Show(this, RM.GetString("IDS_CONFIGMENU_LICENSE_PLATFORM"), GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                EnableWizardButton(WizardButtons.Next, false);
                PressButton(WizardButtons.Back);
            }
        }


        private void Configurations_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // The result of IU.ConfirmCancelEvent becomes e.Cancel, so that call decides whether
            // cancelling goes ahead.
            e.Cancel = IU.ConfirmCancelEvent();

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }


        private void webRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // A Web configuration needs no database step, so the mode is None.
            GD.ProductName = RM.GetString("IDS_PRODUCT_NAME_WEB");
            GD.Configuration = GlobalData.Config.Web;
            GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.None;
        }


        private void processManagerRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            GD.ProductName = RM.GetString("IDS_PRODUCT_NAME_PM");
            GD.Configuration = GlobalData.Config.ProcessManager;
            // The database mode follows the installation mode and whether IU.OracleExists()
            // returns 1. Upgrade gives Upgrade. Install gives Recreate for 1 and NewInstall
            // otherwise. Any other mode gives Rerun for 1 and NewInstall otherwise. For example,
            // Install with a result of 0 gives NewInstall.
            if (GD.InstallationMode == GlobalData.InstallMode.Upgrade)
            {
                GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.Upgrade;
            }
            else if (GD.InstallationMode == GlobalData.InstallMode.Install)
            {
                if (IU.OracleExists() == 1)
                    GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.Recreate;
                else
                    GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.NewInstall;
            }
            else
            {
                if (IU.OracleExists() == 1)
                    GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.Rerun;
                else
                    GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.NewInstall;
            }
        }

        /// <summary>
        /// Derives the database mode exactly as processManagerRadioButton_CheckedChanged does, but
        /// records the combined configuration and product name.
        /// </summary>
        private void ProcessManagerMakeReadyRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            GD.ProductName = RM.GetString("IDS_PRODUCT_NAME_PM_MR");
            GD.Configuration = GlobalData.Config.ProcessManagerMakeReady;
            if (GD.InstallationMode == GlobalData.InstallMode.Upgrade)
            {
                GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.Upgrade;
            }
            else if (GD.InstallationMode == GlobalData.InstallMode.Install)
            {
                if (IU.OracleExists() == 1)
                    GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.Recreate;
                else
                    GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.NewInstall;
            }
            else
            {
                if (IU.OracleExists() == 1)
                    GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.Rerun;
                else
                    GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.NewInstall;
            }            
        }


        private void xpressRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            GD.ProductName = RM.GetString("IDS_PRODUCT_NAME_XPRESS");
            GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.None;
        }


        /// <summary>
        /// A MakeReady configuration has no database step, so the mode is None.
        /// </summary>
        private void makereadyRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            GD.ProductName = RM.GetString("IDS_PRODUCT_NAME_MR");
            GD.Configuration = GlobalData.Config.MakeReady;
            GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.None;
        }


        private void Configurations_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            // Records the values left by the CheckedChanged handlers at the moment Next is
            // pressed.
            LOG.WriteLine("Configuration Mode: " + GD.Configuration);
            LOG.WriteLine("WF Database Configuration Mode: " + GD.DatabaseConfigurationMode);

            // Check and Set IIS for MakeReady 
            if (GD.IsAMakeReadyConfig && GD.MakereadyWithIIS)
            {
                // The prompt appears only when IIS is missing and not already marked for
                // installation. Answering No turns off IIS for MakeReady rather than blocking
                // Next.
                if (!IU.IsInternetInformationServerInstalled())
                {
                   if (!GD.InstallInternetInformationServices)
                   {
                      if (DialogResult.Yes == MessageBox.Show(RM.GetString("IDS_INIT_NO_IIS_MR"), GD.ProductInstallerName, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                      {
                          GD.InstallInternetInformationServices = true;
                      }
                      else
                      {
                          GD.InstallInternetInformationServices = false;
                          GD.MakereadyWithIIS = false;                       
                      }
                   }
                }
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void Configurations_EnableDeveloperMode(object sender, WizardEnableEventArgs e)
        {
            // Enabling developer mode lifts the platform limits and reruns EnableRadioButtons at
            // once, so the visible buttons update while the page is shown. Licenses and any
            // previous configuration still apply.
            if (e.Enabled)
            {
                ServerPlatform = true;
                WorkstationPlatform = true;
                DeveloperMode = true;
                EnableRadioButtons();

                // This message is a fixed string and is not read from the resources.
                MessageBox.Show(this, "Non-supported configurations have been enabled.", GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                LOG.WriteLine("Developer Override: Non-supported configurations have been enabled.");
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit dispose, then lets the base page
            // release its own resources.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Configurations));
            this.webRadioButton = new System.Windows.Forms.RadioButton();
            this.processManagerRadioButton = new System.Windows.Forms.RadioButton();
            this.configurationsGroupBox = new System.Windows.Forms.GroupBox();
            this.ProcessManagerMakeReadyRadioButton = new System.Windows.Forms.RadioButton();
            this.makereadyRadioButton = new System.Windows.Forms.RadioButton();
            this.configurationsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // webRadioButton
            // 
            resources.ApplyResources(this.webRadioButton, "webRadioButton");
            this.webRadioButton.Name = "webRadioButton";
            this.webRadioButton.CheckedChanged += new System.EventHandler(this.webRadioButton_CheckedChanged);
            // 
            // processManagerRadioButton
            // 
            resources.ApplyResources(this.processManagerRadioButton, "processManagerRadioButton");
            this.processManagerRadioButton.Name = "processManagerRadioButton";
            this.processManagerRadioButton.CheckedChanged += new System.EventHandler(this.processManagerRadioButton_CheckedChanged);
            // 
            // configurationsGroupBox
            // 
            this.configurationsGroupBox.Controls.Add(this.ProcessManagerMakeReadyRadioButton);
            this.configurationsGroupBox.Controls.Add(this.makereadyRadioButton);
            this.configurationsGroupBox.Controls.Add(this.webRadioButton);
            this.configurationsGroupBox.Controls.Add(this.processManagerRadioButton);
            resources.ApplyResources(this.configurationsGroupBox, "configurationsGroupBox");
            this.configurationsGroupBox.Name = "configurationsGroupBox";
            this.configurationsGroupBox.TabStop = false;
            // 
            // ProcessManagerMakeReadyRadioButton
            // 
            resources.ApplyResources(this.ProcessManagerMakeReadyRadioButton, "ProcessManagerMakeReadyRadioButton");
            this.ProcessManagerMakeReadyRadioButton.Name = "ProcessManagerMakeReadyRadioButton";
            this.ProcessManagerMakeReadyRadioButton.CheckedChanged += new System.EventHandler(this.ProcessManagerMakeReadyRadioButton_CheckedChanged);
            // 
            // makereadyRadioButton
            // 
            resources.ApplyResources(this.makereadyRadioButton, "makereadyRadioButton");
            this.makereadyRadioButton.Name = "makereadyRadioButton";
            this.makereadyRadioButton.CheckedChanged += new System.EventHandler(this.makereadyRadioButton_CheckedChanged);
            // 
            // Configurations
            // 
            this.Controls.Add(this.configurationsGroupBox);
            this.Name = "Configurations";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.Configurations_QueryCancel);
            this.Load += new System.EventHandler(this.Configurations_Load);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Configurations_SetActive);
            this.EnableDeveloperMode += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardEnableEventArgs>(this.Configurations_EnableDeveloperMode);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.Configurations_WizardNext);
            this.Controls.SetChildIndex(this.configurationsGroupBox, 0);
            this.configurationsGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
