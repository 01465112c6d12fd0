using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// Offers the optional remote clients and the Copyright Management choice (none, server, or
    /// client of a server at a given address). The choices are read by ReadyToInstall,
    /// CopyrightManagement, DestinationFolder, CopyDiskFiles, ProductInstall and ProductConfigure.
    /// </summary>
    public partial class OptionsInstall : Wizard.WizardBannerPage
    {
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private readonly ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;


        public OptionsInstall()
        {
            InitializeComponent();
            helpProvider1.SetHelpString(this.cmsServerTextBox, RM.GetString("IDS_OPT_HELP_CMS_IP"));
        }

        private void OptionsInstall_Load(object sender, EventArgs e)
        {
            Banner.Title = RM.GetString("IDS_OPT_TITLE");
            Banner.Subtitle = RM.GetString("IDS_OPT_SUBTITLE");

            // Labels
            clientsGroupBox.Text = RM.GetString("IDS_OPT_GROUPBOX_CLIENTS");
            submissionClientCheckBox.Text = RM.GetString("IDS_OPT_RSCSUB");
            jobManagerClientCheckBox.Text = RM.GetString("IDS_OPT_RSCMGR");

            cmsGroupBox.Text = RM.GetString("IDS_OPT_GROUPBOX_CMS");
            cmsNoneRadioButton.Text = RM.GetString("IDS_OPT_CMS_NONE");
            cmsServerRadioButton.Text = RM.GetString("IDS_OPT_CMS_SERVER");
            cmsClientRadioButton.Text = RM.GetString("IDS_OPT_CMS_CLIENT");
            cmsServerLabel.Text = RM.GetString("IDS_OPT_CMS_SEVERLABEL");

            LoadPreviousOptions();
        }

        private void LoadPreviousOptions()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // Overwrite defaults with the selection of the previous install, if any.
            GD.LoadPreviousOptionsSelection(LOG);

            submissionClientCheckBox.Checked = GD.RemoteSubmissionClientRequested;
            jobManagerClientCheckBox.Checked = GD.RemoteJobManagerClientRequested;
            cmsServerTextBox.Text = GD.CmsServerAddress;

            // Checking the client button runs its handler, which enables the address box; any
            // other value leaves the box disabled.
            switch (GD.CmsConfiguration)
            {
                case GlobalData.CMSConfig.Server:
                    cmsServerRadioButton.Checked = true;
                    break;
                case GlobalData.CMSConfig.Client:
                    cmsClientRadioButton.Checked = true;
                    break;
                default:
                    cmsNoneRadioButton.Checked = true;
                    break;
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The server address is asked for only when this machine is a client of a remote CMS
        /// server.
        /// </summary>
        private void cmsClientRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            cmsServerLabel.Enabled = cmsClientRadioButton.Checked;
            cmsServerTextBox.Enabled = cmsClientRadioButton.Checked;
        }

        private void OptionsInstall_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            SetWizardButtons(Wizard.WizardButtons.Back | Wizard.WizardButtons.Next | Wizard.WizardButtons.Cancel);
            EnableAllWizardButtons(true);
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// All four options are written on every Next, because GlobalData may hold values restored
        /// from an earlier run. A client without a server address keeps the user on the page.
        /// </summary>
        private void OptionsInstall_WizardNext(object sender, Wizard.WizardPageEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            GD.RemoteSubmissionClientRequested = submissionClientCheckBox.Checked;
            GD.RemoteJobManagerClientRequested = jobManagerClientCheckBox.Checked;

            if (cmsServerRadioButton.Checked)
            {
                GD.CmsConfiguration = GlobalData.CMSConfig.Server;
                // The server is this machine; ProductConfigure writes this address into the CRApi
                // connection of the server too.
                GD.CmsServerAddress = "127.0.0.1";
            }
            else if (cmsClientRadioButton.Checked)
            {
                GD.CmsConfiguration = GlobalData.CMSConfig.Client;
                GD.CmsServerAddress = cmsServerTextBox.Text.Trim();

                if (GD.CmsServerAddress.Length == 0)
                {
                    Banner.SubtitleColor = Color.Red;
                    Banner.Subtitle = RM.GetString("IDS_OPT_CMS_ENTERADDRESS");
                    Banner.Refresh();
                    Console.Beep();
                    Console.Beep();
                    e.Cancel = true;
                }
            }
            else
            {
                GD.CmsConfiguration = GlobalData.CMSConfig.None;
                GD.CmsServerAddress = cmsServerTextBox.Text.Trim();
            }

            LOG.WriteLine("Remote Submission Client: " + GD.RemoteSubmissionClientRequested.ToString());
            LOG.WriteLine("Remote Job Manager Client: " + GD.RemoteJobManagerClientRequested.ToString());
            LOG.WriteLine("CMS Configuration: " + GD.CmsConfiguration.ToString() + ", Server: " + GD.CmsServerAddress);
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void OptionsInstall_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            e.Cancel = IU.ConfirmCancelEvent();
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
