/*
 * Shows the user which kind of setup will run and controls the Next button accordingly, reading
 * everything from the GlobalData instance shared with the other pages. The Load handler sets the
 * banner text, the large icon and the checkbox caption, and hides the warning panel. The SetActive
 * handler then fills in the message and the warning for GD.InstallationMode. In Upgrade mode, Next
 * stays disabled until the backup checkbox is ticked, and BackupCheckBox_CheckedChanged keeps it
 * in step after that. On Next, the page may ask whether to install IIS and stores the answer in GD
 * for later steps.
 */
using System;
using System.Drawing;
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
    /// This page allows the user to select which type of installation to run: Install/Reinstall or Uninstall.
    /// </summary>
    public class TypeOfInstall : WizardBannerPage
    {
        #region Member Variables

        /// <summary>
        /// The logger, utilities and string resources come from Program's static members, so this
        /// page writes to the same log and reads the same string table as the other pages.
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private readonly ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;
        private PictureBox typePicture;
        private Label typeLabel;
        private Panel warningPanel;
        private Label warningLabel;
        private PictureBox warningPicture;
        private CheckBox backupCheckBox;
        private System.ComponentModel.IContainer components = null;

        #endregion

        // [internal methods]
        #region Internal Methods

        public TypeOfInstall()
        {
            InitializeComponent();
        }

        #endregion

        // [event handler methods]
        #region Event Handler Methods

        /// <summary>
        /// Set the wizard buttons state, based on the current data.
        /// </summary>
        private void TypeOfInstall_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // All buttons are enabled first so that the Upgrade branch below can turn Next back
            // off. In the reverse order, Next would stay enabled even with the backup box
            // unticked.
            SetWizardButtons(WizardButtons.Back | WizardButtons.Cancel | WizardButtons.Next);
            EnableAllWizardButtons(true);

            StringBuilder message = new StringBuilder();
            StringBuilder warnings = new StringBuilder();
            Bitmap bitmap;

            // Upgrade and Reinstall show the warning panel. Any other mode, Install included,
            // falls to the default and hides it.
            switch (GD.InstallationMode)
            {
                case GlobalData.InstallMode.Upgrade:
                    // Next follows the checkbox, so it is disabled on entry unless the box was
                    // already ticked on an earlier visit to this page.
                    EnableWizardButton(WizardButtons.Next, backupCheckBox.Checked);

                    // The format string receives three arguments in order: product name, previous
                    // version and new version.
                    message.AppendFormat(RM.GetString("IDS_TYPE_MODE_UPGRADE"), GD.ProductName, GD.PreviousVersion, GD.Version);
                    typeLabel.Text = message.ToString();

                    warnings.Append(RM.GetString("IDS_TYPE_WARN_UPGRADE"));
                    warningLabel.Text = warnings.ToString();
                    bitmap = InstallerSupport.RM.GetObject("warning_16") as Bitmap;
                    // Magenta pixels in the resource bitmap become transparent so the icon blends
                    // with the panel background.
                    bitmap.MakeTransparent(Color.Magenta);
                    warningPicture.Image = bitmap;
                    warningPanel.Show();
                    backupCheckBox.Visible = true;
                    break;

                case GlobalData.InstallMode.Reinstall:
                    message.AppendFormat(RM.GetString("IDS_TYPE_MODE_REINSTALL"), GD.ProductName);
                    typeLabel.Text = message.ToString();

                    warnings.AppendFormat(RM.GetString("IDS_TYPE_WARN_REINSTALL"), GD.Version);
                    warningLabel.Text = warnings.ToString();
                    bitmap = InstallerSupport.RM.GetObject("info_16") as Bitmap;
                    bitmap.MakeTransparent(Color.Magenta);
                    warningPicture.Image = bitmap;
                    warningPanel.Show();
                    // Only the checkbox is hidden. The panel text stays visible, and Next remains
                    // enabled from the earlier EnableAllWizardButtons call.
                    backupCheckBox.Visible = false;
                    break;

                default:
                    message.AppendFormat(RM.GetString("IDS_TYPE_MODE_INSTALL"), GD.ProductName, GD.Version);
                    typeLabel.Text = message.ToString();
                    // The backup checkbox is a child of warningPanel, so hiding the panel also
                    // hides it without changing its Visible flag.
                    warningPanel.Hide();
                    break;
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// User clicked the Cancel button.
        /// </summary>
        private void TypeOfInstall_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Whatever IU.ConfirmCancelEvent returns is handed back to the wizard as e.Cancel.
            e.Cancel = IU.ConfirmCancelEvent();

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// User clicked the Next button.
        /// </summary>
        private void TypeOfInstall_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Only the FFPMAPP and FFPM controller modes check for the web server; every other mode
            // skips the question.
            if (GD.ControllerMode == GlobalData.ControlMode.FFPMAPP || GD.ControllerMode == GlobalData.ControlMode.FFPM)
            {
                // The question is asked only when IU reports IIS as missing. If IIS is present,
                // neither GD flag is changed here.
                if (!IU.IsInternetInformationServerInstalled())
                {
                    if (DialogResult.Yes == MessageBox.Show(RM.GetString("IDS_INIT_NO_IIS_FFPM"), GD.ProductInstallerName, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        GD.InstallInternetInformationServices = true;

                        LOG.WriteLine("User selected YES to install IIS query.");
                    }
                    else
                    {
                        GD.InstallInternetInformationServices = false;
                        // Declining clears both flags. Accepting sets only
                        // InstallInternetInformationServices and leaves MakereadyWithIIS as it
                        // was.
                        GD.MakereadyWithIIS = false;

                        LOG.WriteLine("User selected NO to install IIS query.");
                    }
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// User clicked the Back button.
        /// </summary>
        private void TypeOfInstall_WizardBack(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void TypeOfInstall_Load(object sender, EventArgs e)
        {
            Banner.Title = RM.GetString("IDS_TYPE_TITLE");
            Banner.Subtitle = RM.GetString("IDS_TYPE_SUBTITLE");

            warningPanel.Hide();

            Bitmap bitmap = InstallerSupport.RM.GetObject("insertDisk_32") as Bitmap;
            bitmap.MakeTransparent(Color.Magenta);
            typePicture.Image = bitmap;

            backupCheckBox.Text = RM.GetString("IDS_TYPE_BACKCOMPLETED");
        }

        private void BackupCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on every tick and untick. The checkbox can only be seen in Upgrade mode, so
            // this is where it controls Next.
            EnableWizardButton(WizardButtons.Next, backupCheckBox.Checked);
        }

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
        /// Lays out the controls at fixed pixel positions. The warning picture, warning label and
        /// backup checkbox are children of warningPanel, so showing or hiding the panel affects all
        /// three together, and the page's event handlers are wired up here.
        /// </summary>
        private void InitializeComponent()
        {
            this.typePicture = new System.Windows.Forms.PictureBox();
            this.typeLabel = new System.Windows.Forms.Label();
            this.warningPanel = new System.Windows.Forms.Panel();
            this.backupCheckBox = new System.Windows.Forms.CheckBox();
            this.warningLabel = new System.Windows.Forms.Label();
            this.warningPicture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.typePicture)).BeginInit();
            this.warningPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.warningPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // typePicture
            // 
            this.typePicture.Location = new System.Drawing.Point(20, 72);
            this.typePicture.Name = "typePicture";
            this.typePicture.Size = new System.Drawing.Size(32, 32);
            this.typePicture.TabIndex = 1;
            this.typePicture.TabStop = false;
            // 
            // typeLabel
            // 
            this.typeLabel.Location = new System.Drawing.Point(60, 72);
            this.typeLabel.Name = "typeLabel";
            this.typeLabel.Size = new System.Drawing.Size(400, 52);
            this.typeLabel.TabIndex = 2;
            this.typeLabel.Text = "typeLabel";
            // 
            // warningPanel
            // 
            this.warningPanel.Controls.Add(this.backupCheckBox);
            this.warningPanel.Controls.Add(this.warningLabel);
            this.warningPanel.Controls.Add(this.warningPicture);
            this.warningPanel.Location = new System.Drawing.Point(60, 140);
            this.warningPanel.Name = "warningPanel";
            this.warningPanel.Size = new System.Drawing.Size(415, 155);
            this.warningPanel.TabIndex = 3;
            // 
            // backupCheckBox
            // 
            this.backupCheckBox.AutoSize = true;
            this.backupCheckBox.Location = new System.Drawing.Point(28, 135);
            this.backupCheckBox.Name = "backupCheckBox";
            this.backupCheckBox.Size = new System.Drawing.Size(107, 17);
            this.backupCheckBox.TabIndex = 2;
            this.backupCheckBox.Text = "backupCheckBox";
            this.backupCheckBox.UseVisualStyleBackColor = true;
            this.backupCheckBox.CheckedChanged += new System.EventHandler(this.BackupCheckBox_CheckedChanged);
            // 
            // warningLabel
            // 
            this.warningLabel.Location = new System.Drawing.Point(25, 0);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new System.Drawing.Size(390, 124);
            this.warningLabel.TabIndex = 1;
            this.warningLabel.Text = "warningLabel";
            // 
            // warningPicture
            // 
            this.warningPicture.Location = new System.Drawing.Point(0, 0);
            this.warningPicture.Name = "warningPicture";
            this.warningPicture.Size = new System.Drawing.Size(16, 16);
            this.warningPicture.TabIndex = 0;
            this.warningPicture.TabStop = false;
            // 
            // TypeOfInstall
            // 
            this.AutoSize = true;
            this.Controls.Add(this.warningPanel);
            this.Controls.Add(this.typeLabel);
            this.Controls.Add(this.typePicture);
            this.Name = "TypeOfInstall";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.TypeOfInstall_QueryCancel);
            this.WizardBack += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.TypeOfInstall_WizardBack);
            this.Load += new System.EventHandler(this.TypeOfInstall_Load);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.TypeOfInstall_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.TypeOfInstall_SetActive);
            this.Controls.SetChildIndex(this.typePicture, 0);
            this.Controls.SetChildIndex(this.typeLabel, 0);
            this.Controls.SetChildIndex(this.warningPanel, 0);
            ((System.ComponentModel.ISupportInitialize)(this.typePicture)).EndInit();
            this.warningPanel.ResumeLayout(false);
            this.warningPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.warningPicture)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
