using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    public class OptionsRemove : Wizard.WizardBannerPage
    {
        private IContainer components;
        private GroupBox groupBox1;
        private CheckBox checkBoxRemoveDatabase;
        private CheckBox checkBoxCMSRemoveDatabase;
        private PictureBox pictureBox1;
        private Label label1;

        /// <summary>
        /// Logger, utilities, string resources and global state are shared instances taken from
        /// Program and GlobalData, so every change to GD here is visible to the rest of the
        /// installer.
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private readonly System.Resources.ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;

        public OptionsRemove()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every activation, including returns via Back, so enabled states are worked out
        /// again from current configuration each time.
        /// </summary>
        private void OptionsRemove_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // Enable/Disable wizard buttons
            base.SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            base.SetTopmostWindow(true);

            //Enable database removal if Databases are installed
            if (GD.IsAProcessManagerConfig)
            {
                // Any nonzero result from IU.OracleExists counts as "present" and enables the box;
                // zero leaves it disabled.
                checkBoxRemoveDatabase.Enabled = (IU.OracleExists() != 0) ? true : false;
            }
            else
            {
                // Clearing the flag as well as disabling the box stops a stale true value from
                // triggering the confirmation or a removal in a non-Process Manager setup.
                GD.RemoveDatabase = false;
                checkBoxRemoveDatabase.Enabled = false;
            }

            // The registry value is cast straight to CMSConfig; if it is missing, the default
            // CMSConfig.None is used, which leaves the CMS box disabled.
            GD.CmsConfiguration = (GlobalData.CMSConfig)IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine,
                      @"Software\Obrefen\CalveLorInst\Installer\Private", @"_cmsConfiguration", (int)GlobalData.CMSConfig.None);

            // Enable Copyright Management Service database removal if configured remotely
            if (GD.CmsConfiguration == GlobalData.CMSConfig.Server)
            {
                // Only a Server configuration allows CMS data removal; every other value, None
                // included, disables it.
                checkBoxCMSRemoveDatabase.Enabled = true;
            }
            else
            {
                checkBoxCMSRemoveDatabase.Enabled = false;
            }

            //if no DB installed, skip the page
            if (!checkBoxRemoveDatabase.Enabled && !checkBoxCMSRemoveDatabase.Enabled)
            {
                // With nothing to remove, the page enables all buttons and presses Next itself, so
                // the user never sees it; WizardNext still runs on that press.
                LOG.WriteLine("***** Skipping OptionsRemove");
                // Enable wizard buttons
                base.EnableAllWizardButtons(true);

                Cursor = Cursors.Default;
                this.PressButton(WizardButtons.Next);
            }
            else
            {
                LOG.WriteLine("At least one database is installed.");
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Checks the Process Manager removal first, then CMS. Declining either prompt sets
        /// e.Cancel and returns at once, so the page stays open, the final flag values are not
        /// logged, and the later prompt is not shown.
        /// </summary>
        private void OptionsRemove_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            //popup message if user wishes to remove database
            if (GD.RemoveDatabase == true)
            {
                // The default button is Button2 (No), so pressing Enter on the warning keeps the
                // database.
                if (MessageBox.Show(this, RM.GetString("IDS_REMOVE_DATABASECONFIRM"), GD.ProductInstallerName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    LOG.WriteLine("Database Removal: User confirmed Oracle Database removal.");
                }
                else
                {
                    LOG.WriteLine("Database Removal: Oracle removal not confirmed.");
                    e.Cancel = true;
                    LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
                    return;
                }
            }

            //popup message if user wishes to remove database
            if (GD.CmsRemoveDatabase == true)
            {
                if (MessageBox.Show(this, RM.GetString("IDS_REMOVE_DATABASECONFIRM_CMS"), GD.ProductInstallerName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    LOG.WriteLine("Database Removal: User confirmed Copyright Management Service data removal.");
                }
                else
                {
                    LOG.WriteLine("Database Removal: Copyright Management Service removal not confirmed.");
                    e.Cancel = true;
                    LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
                    return;
                }
            }

            //Process Manager DB set to remove
            LOG.WriteLine("Remove PM database remove set to: " + GD.RemoveDatabase);
            //Copyright Management Services DB set to remove
            LOG.WriteLine("Remove CMS database remove set to: " + GD.CmsRemoveDatabase);

            // Topmost mode is released only when the page is actually left; on a declined prompt
            // the early return keeps it on.
            base.SetTopmostWindow(false);
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Handles the Load event, which runs before SetActive logic applies, so both flags and
        /// checkboxes begin unchecked and disabled.
        /// </summary>
        private void OptionsRemove_Load(object sender, EventArgs e)
        {
            // Localization of form items properties
            base.Banner.Title = RM.GetString("IDS_OPT_REMOVE_TITLE");
            base.Banner.Subtitle = RM.GetString("IDS_OPT_REMOVE_SUBTITLE");
            groupBox1.Text = RM.GetString("IDS_OPT_REMOVE_GROUPBOX");
            checkBoxRemoveDatabase.Checked = false;
            checkBoxRemoveDatabase.Enabled = false;
            checkBoxRemoveDatabase.Text = RM.GetString("IDS_OPT_REMOVE_DATABASE");

            checkBoxCMSRemoveDatabase.Checked = false;
            checkBoxCMSRemoveDatabase.Enabled = false;
            // The CMS box starts hidden and is made visible at the end of this method only when
            // the current region's three-letter ISO code is "USA"; visibility is separate from the
            // enabled state set in SetActive.
            checkBoxCMSRemoveDatabase.Visible = false;
            checkBoxCMSRemoveDatabase.Text = RM.GetString("IDS_OPT_CMS_REMOVE_DATABASE");


            // The warning icon comes from InstallerSupport's resources, not RM, and its magenta
            // pixels are made transparent before display.
            System.Drawing.Bitmap image = InstallerSupport.RM.GetObject(@"warning_24") as System.Drawing.Bitmap;
            image.MakeTransparent(System.Drawing.Color.Magenta);
            pictureBox1.Image = image;

            label1.Text = RM.GetString("IDS_OPT_REMOVE_DATABASE_WARNING");

            // Initialize database remove selection
            GD.RemoveDatabase = false;
            //Initialize DB remove selection
            GD.CmsRemoveDatabase = false;

            // Show Copyright Management Services DB removal if the region is US.
            if (RegionInfo.CurrentRegion.ThreeLetterISORegionName.Equals("USA"))
                checkBoxCMSRemoveDatabase.Visible = true;
        }

        /// <summary>
        /// Whatever IU.ConfirmCancelEvent returns becomes e.Cancel, so a true result vetoes the
        /// wizard cancel.
        /// </summary>
        private void OptionsRemove_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            e.Cancel = IU.ConfirmCancelEvent();
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void checkBoxRemoveDatabase_CheckedChanged(object sender, EventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // These handlers are the only place on this page where user checkbox input reaches GD.
            GD.RemoveDatabase = checkBoxRemoveDatabase.Checked;
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void checkBoxCMSRemoveDatabase_CheckedChanged(object sender, EventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            GD.CmsRemoveDatabase = checkBoxCMSRemoveDatabase.Checked;
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so the null check is what keeps
            // this from throwing.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the group box, both checkboxes, the icon and the warning label, and
        /// wires the page's Load, SetActive, WizardNext and QueryCancel events plus both
        /// CheckedChanged handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.checkBoxCMSRemoveDatabase = new CheckBox();
            this.checkBoxRemoveDatabase = new CheckBox();
            this.pictureBox1 = new PictureBox();
            this.label1 = new Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxCMSRemoveDatabase);
            this.groupBox1.Controls.Add(this.checkBoxRemoveDatabase);
            this.groupBox1.Location = new System.Drawing.Point(20, 72);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(450, 90);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // checkBoxCMSRemoveDatabase
            // 
            this.checkBoxCMSRemoveDatabase.Location = new System.Drawing.Point(25, 53);
            this.checkBoxCMSRemoveDatabase.Name = "checkBoxCMSRemoveDatabase";
            this.checkBoxCMSRemoveDatabase.Size = new System.Drawing.Size(400, 25);
            this.checkBoxCMSRemoveDatabase.TabIndex = 1;
            this.checkBoxCMSRemoveDatabase.Text = "checkBoxCmsRemoveDatabase";
            this.checkBoxCMSRemoveDatabase.UseVisualStyleBackColor = true;
            this.checkBoxCMSRemoveDatabase.CheckedChanged += new System.EventHandler(this.checkBoxCMSRemoveDatabase_CheckedChanged);
            // 
            // checkBoxRemoveDatabase
            // 
            this.checkBoxRemoveDatabase.Location = new System.Drawing.Point(25, 23);
            this.checkBoxRemoveDatabase.Name = "checkBoxRemoveDatabase";
            this.checkBoxRemoveDatabase.Size = new System.Drawing.Size(400, 24);
            this.checkBoxRemoveDatabase.TabIndex = 0;
            this.checkBoxRemoveDatabase.Text = "checkBoxRemoveDatabase";
            this.checkBoxRemoveDatabase.UseVisualStyleBackColor = true;
            this.checkBoxRemoveDatabase.CheckedChanged += new System.EventHandler(this.checkBoxRemoveDatabase_CheckedChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(20, 178);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(24, 24);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(60, 178);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(400, 117);
            this.label1.TabIndex = 3;
            this.label1.Text = "label1";
            // 
            // OptionsRemove
            // 
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Name = "OptionsRemove";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.OptionsRemove_QueryCancel);
            this.Load += new System.EventHandler(this.OptionsRemove_Load);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.OptionsRemove_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.OptionsRemove_SetActive);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
