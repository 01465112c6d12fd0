using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// Asks for the password of the fixed service account (XDL_ADMIN), which ProductInstall
    /// creates for Process Manager, Web, standalone remote client and Express configurations. The
    /// other configurations skip the page.
    /// </summary>
    public partial class PasswordService : Wizard.WizardBannerPage
    {
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private UserGroup UG = Program.UG;
        private readonly ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;
        private bool skipAccountValidation = false;
        private bool changePassword = false;


        public PasswordService()
        {
            InitializeComponent();
            helpProvider1.SetHelpString(this.passwordTextBox1, RM.GetString("IDS_PASWRD_SERVICE_HELP_PASSWORD"));
            helpProvider1.SetHelpString(this.passwordTextBox2, RM.GetString("IDS_PASWRD_SERVICE_HELP_PASSWORD"));
        }

        /// <summary>
        /// The account name is fixed and only shown. The password boxes are prefilled with the
        /// password stored by a previous install, if any.
        /// </summary>
        private void PasswordService_Load(object sender, EventArgs e)
        {
            Banner.Title = RM.GetString("IDS_PASWRD_SERVICE_TITLE");
            Banner.Subtitle = RM.GetString("IDS_PASWRD_SERVICE_SUBTITLE");
            messageLabel.Text = RM.GetString("IDS_PASWRD_SERVICE_MESSAGE");
            groupBox1.Text = RM.GetString("IDS_PASWRD_SERVICE_GROUPBOX");
            accountNameLabel.Text = RM.GetString("IDS_PASWRD_NAME_XDLADMIN");
            passwordLabel.Text = RM.GetString("IDS_PASWRD_PASSWORD");
            passwordReenterLabel.Text = RM.GetString("IDS_PASWRD_REENTER");

            accountNameTextBox.Text = GD.XdlAdminAccountName;
            accountNameTextBox.Enabled = false;

            string account = string.Empty;
            string password = string.Empty;
            if (UG.GetXdlAdminAccountInformation(ref account, ref password))
            {
                passwordTextBox1.Text = password;
                passwordTextBox2.Text = password;
            }
            else
            {
                passwordTextBox1.Text = "";
                passwordTextBox2.Text = "";
            }
        }

        private void PasswordService_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            // Reset on every activation, since the configuration may have changed since the last
            // visit.
            skipAccountValidation = false;
            SetWizardButtons(Wizard.WizardButtons.Back | Wizard.WizardButtons.Next | Wizard.WizardButtons.Cancel);
            EnableAllWizardButtons(true);

            // The same configurations for which ProductInstall creates the service account. The
            // flag is set before PressButton so the Next handler takes the skip branch.
            if (!(GD.IsAProcessManagerConfig || GD.IsAWebConfig || GD.IsAStandaloneRemoteClientConfig || GD.IsAExpressConfig))
            {
                LOG.WriteLine("***** Skipping Service Account Password");
                skipAccountValidation = true;
                EnableAllWizardButtons(true);
                this.Cursor = Cursors.Default;
                PressButton(LastButtonPressed);
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Checks the password the way CopyrightManagement does and keeps the user on the page
        /// until it passes.
        /// </summary>
        private void PasswordService_WizardNext(object sender, Wizard.WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            if (skipAccountValidation)
            {
                LOG.TraceExit(MethodBase.GetCurrentMethod());
                return;
            }

            Cursor = Cursors.WaitCursor;

            string errMsg = null;

            // Check user's input
            UserGroup.Status sts = UG.CheckUserInformation(GD.XdlAdminAccountName, passwordTextBox1.Text.Trim(), passwordTextBox2.Text.Trim(), ref errMsg);

            // Check for Password expiration condition.
            if (sts == UserGroup.Status.STS_PASSWORD_EXPIRED)
            {
                if (!changePassword)
                {
                    Banner.SubtitleColor = Color.Red;
                    Banner.Subtitle = errMsg;
                    Banner.Refresh();
                    Console.Beep();
                    Console.Beep();
                    if (MessageBox.Show(this,
                                        RM.GetString("IDS_PASWRD_CHANGE"),
                                        GD.ProductInstallerName,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        sts = UserGroup.Status.STS_OK;
                        changePassword = true;
                    }
                    else
                    {
                        e.Cancel = true;
                        Cursor = Cursors.Default;
                        LOG.TraceExit(MethodBase.GetCurrentMethod());
                        return;
                    }
                }
            }

            if (sts == UserGroup.Status.STS_OK)
            {
                sts = UG.CheckLocalAccountPolicy(GD.XdlAdminAccountName, passwordTextBox1.Text.Trim(), ref errMsg);
            }

            // Save the password if it is valid.
            if (sts == UserGroup.Status.STS_OK)
            {
                GD.XdlAdminAccountPassword = passwordTextBox1.Text.Trim();
            }
            else
            {
                Banner.SubtitleColor = Color.Red;
                Banner.Subtitle = errMsg;
                Banner.Refresh();
                Console.Beep();
                Console.Beep();
                e.Cancel = true;
            }

            Cursor = Cursors.Default;
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void PasswordService_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            e.Cancel = IU.ConfirmCancelEvent();
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
    }
}
