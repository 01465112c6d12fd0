/*
 * Fills the first wizard page with a title, subtitle, message and Next prompt chosen by
 * GD.InstallationMode, taken from the GlobalData instance shared with the other pages.
 * Welcome_Load formats the title with the product name and the subtitle with the version. Only
 * Uninstall replaces the body text. Welcome_SetActive offers just Cancel and Next, and
 * Welcome_WizardNext calls SetTopmostWindow(false) only when uninstalling.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;

using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// This is the first page of the installer and simply provides some information on initial
    /// use of the installer.  The user can either proceed with Install/Reinstall or Uninstall.
    /// </summary>
    public class Welcome : WizardFullPage
    {
        private Label titleLabel;
        private Label subtitleLabel;
        private Label messageLabel;
        private Label pressNextLabel;
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private readonly ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;
        private System.ComponentModel.IContainer components = null;

        #region Internal Methods

        public Welcome()
        {
            InitializeComponent();
        }

        #endregion

        // [event handler methods]
        #region Event Handler Methods

        private void Welcome_Load(object sender, EventArgs e)
        {
            // If the mode matches none of the four branches, these formats stay empty, and
            // AppendFormat on an empty format leaves the title and subtitle labels blank.
            string titleFormat = string.Empty;
            string subtitleFormat = string.Empty;
            // The install message and Next prompt are the defaults for every mode, and only
            // Uninstall replaces them.
            string messageText = RM.GetString("IDS_WELCOME_INSTALL_MESSAGE");
            string nextPromptText = RM.GetString("IDS_WELCOME_INSTALL_NEXT");

            if (GD.InstallationMode == GlobalData.InstallMode.Install)
            {
                titleFormat = RM.GetString("IDS_WELCOME_INSTALL_TITLE");
                subtitleFormat = RM.GetString("IDS_WELCOME_INSTALL_SUBTITLE");
            }
            else if (GD.InstallationMode == GlobalData.InstallMode.Reinstall)
            {
                titleFormat = RM.GetString("IDS_WELCOME_REINSTALL_TITLE");
                subtitleFormat = RM.GetString("IDS_WELCOME_REINSTALL_SUBTITLE");
            }
            else if (GD.InstallationMode == GlobalData.InstallMode.Upgrade)
            {
                titleFormat = RM.GetString("IDS_WELCOME_UPGRADE_TITLE");
                subtitleFormat = RM.GetString("IDS_WELCOME_UPGRADE_SUBTITLE");
            }
            else if (GD.InstallationMode == GlobalData.InstallMode.Uninstall)
            {
                titleFormat = RM.GetString("IDS_WELCOME_REMOVE_TITLE");
                subtitleFormat = RM.GetString("IDS_WELCOME_REMOVE_SUBTITLE");
                messageText = RM.GetString("IDS_WELCOME_REMOVE_MESSAGE");
                nextPromptText = RM.GetString("IDS_WELCOME_REMOVE_NEXT");
            }

            StringBuilder text = new StringBuilder();
            // The title format takes the product name as its only argument. The subtitle format
            // below takes the version.
            text.AppendFormat(titleFormat, GD.ProductName);
            this.titleLabel.Text = text.ToString();

            // A fresh builder is needed because AppendFormat appends. Reusing the old builder
            // would put the title text in front of the subtitle.
            text = new StringBuilder();
            text.AppendFormat(subtitleFormat, GD.Version);
            this.subtitleLabel.Text = text.ToString();

            this.messageLabel.Text = messageText;
            this.pressNextLabel.Text = nextPromptText;
        }

        /// <summary>
        /// Set the wizard buttons state, based on the current data.
        /// </summary>
        private void Welcome_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Back is left out of the button set, so this page offers only Cancel and Next.
            SetWizardButtons(WizardButtons.Cancel | WizardButtons.Next);
            EnableAllWizardButtons(true);

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// User clicked the Cancel button.
        /// </summary>
        private void Welcome_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // The value returned by IU.ConfirmCancelEvent becomes e.Cancel for the wizard to act
            // on.
            e.Cancel = IU.ConfirmCancelEvent();

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// User clicked the Next button.
        /// </summary>
        private void Welcome_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Only the Uninstall path changes the topmost setting. Every other mode leaves the
            // window as it is.
            if (GD.InstallationMode == GlobalData.InstallMode.Uninstall)
            {
                SetTopmostWindow(false);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer cleanup: components is disposed only when disposing is true, and then the
            // base page disposes its own resources.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each label takes its layout and text from the Welcome resource file through
        /// ApplyResources. The BackColor assignments come after that call, so the Window colour
        /// overrides whatever the resources set. The Load, SetActive, QueryCancel and WizardNext
        /// handlers are wired up at the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Welcome));
            this.titleLabel = new System.Windows.Forms.Label();
            this.subtitleLabel = new System.Windows.Forms.Label();
            this.pressNextLabel = new System.Windows.Forms.Label();
            this.messageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            resources.ApplyResources(this.titleLabel, "titleLabel");
            this.titleLabel.Name = "titleLabel";
            // 
            // subtitleLabel
            // 
            resources.ApplyResources(this.subtitleLabel, "subtitleLabel");
            this.subtitleLabel.BackColor = System.Drawing.SystemColors.Window;
            this.subtitleLabel.Name = "subtitleLabel";
            // 
            // pressNextLabel
            // 
            resources.ApplyResources(this.pressNextLabel, "pressNextLabel");
            this.pressNextLabel.BackColor = System.Drawing.SystemColors.Window;
            this.pressNextLabel.Name = "pressNextLabel";
            // 
            // messageLabel
            // 
            resources.ApplyResources(this.messageLabel, "messageLabel");
            this.messageLabel.Name = "messageLabel";
            // 
            // Welcome
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.pressNextLabel);
            this.Controls.Add(this.subtitleLabel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.messageLabel);
            this.Name = "Welcome";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.Welcome_QueryCancel);
            this.Load += new System.EventHandler(this.Welcome_Load);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Welcome_SetActive);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.Welcome_WizardNext);
            this.Controls.SetChildIndex(this.messageLabel, 0);
            this.Controls.SetChildIndex(this.titleLabel, 0);
            this.Controls.SetChildIndex(this.subtitleLabel, 0);
            this.Controls.SetChildIndex(this.pressNextLabel, 0);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
