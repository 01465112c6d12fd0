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
    /// Asks for the Process Manager administrator account, which ProductInstall creates and the
    /// database pages pass on. Only Process Manager configurations use it; the others skip the
    /// page.
    /// </summary>
    public partial class PasswordAdmin : Wizard.WizardBannerPage
    {
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private UserGroup UG = Program.UG;
        private readonly ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;
        private bool skipAccountValidation = false;
        private bool changePassword = false;


        public PasswordAdmin()
        {
            InitializeComponent();
            helpProvider1.SetHelpString(this.accountNameTextBox, RM.GetString("IDS_PASWRD_ADMIN_HELP_ACCOUNT"));
            helpProvider1.SetHelpString(this.passwordTextBox1, RM.GetString("IDS_PASWRD_ADMIN_HELP_PASSWORD"));
            helpProvider1.SetHelpString(this.passwordTextBox2, RM.GetString("IDS_PASWRD_ADMIN_HELP_PASSWORD"));
        }

        /// <summary>
        /// The name is prefilled from the previous install. The password is never stored, so it is
        /// entered on every run.
        /// </summary>
        private void PasswordAdmin_Load(object sender, EventArgs e)
        {
            Banner.Title = RM.GetString("IDS_PASWRD_ADMIN_TITLE");
            Banner.Subtitle = RM.GetString("IDS_PASWRD_ADMIN_SUBTITLE");
            messageLabel.Text = RM.GetString("IDS_PASWRD_ADMIN_MESSAGE");
            groupBox1.Text = RM.GetString("IDS_PASWRD_ADMIN_GROUPBOX");
            accountNameLabel.Text = RM.GetString("IDS_PASWRD_NAME_PROCESS_MANAGER_ADMIN");
            passwordLabel.Text = RM.GetString("IDS_PASWRD_PASSWORD");
            passwordReenterLabel.Text = RM.GetString("IDS_PASWRD_REENTER");

            GD.LoadPreviousAdminNameFromRegistry(LOG);
            accountNameTextBox.Text = GD.ProcessManagerAdminAccountName;
            passwordTextBox1.Text = "";
            passwordTextBox2.Text = "";
        }

        private void PasswordAdmin_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            // Reset on every activation, since the configuration may have changed since the last
            // visit.
            skipAccountValidation = false;
            SetWizardButtons(Wizard.WizardButtons.Back | Wizard.WizardButtons.Next | Wizard.WizardButtons.Cancel);
            EnableAllWizardButtons(true);

            // Only Process Manager configurations create the administrator account. The flag is
            // set before PressButton so the Next handler takes the skip branch.
            if (!GD.IsAProcessManagerConfig)
            {
                LOG.WriteLine("***** Skipping Process Manager Administrator Account");
                skipAccountValidation = true;
                EnableAllWizardButtons(true);
                this.Cursor = Cursors.Default;
                PressButton(LastButtonPressed);
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Checks the account the way CopyrightManagement does and keeps the user on the page
        /// until it passes.
        /// </summary>
        private void PasswordAdmin_WizardNext(object sender, Wizard.WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            if (skipAccountValidation)
            {
                LOG.TraceExit(MethodBase.GetCurrentMethod());
                return;
            }

            Cursor = Cursors.WaitCursor;

            string errMsg = null;
            string accountName = accountNameTextBox.Text.Trim();

            // Check user's input
            UserGroup.Status sts = UG.CheckUserInformation(accountName, passwordTextBox1.Text.Trim(), passwordTextBox2.Text.Trim(), ref errMsg);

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
                sts = UG.CheckLocalAccountPolicy(accountName, passwordTextBox1.Text.Trim(), ref errMsg);
            }

            // Save the account if it is valid.
            if (sts == UserGroup.Status.STS_OK)
            {
                GD.ProcessManagerAdminAccountName = accountName;
                GD.ProcessManagerAdminAccountPassword = passwordTextBox1.Text.Trim();
                LOG.WriteLine("Process Manager Administrator Account: " + GD.ProcessManagerAdminAccountName);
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

        private void PasswordAdmin_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            e.Cancel = IU.ConfirmCancelEvent();
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
    }
}
