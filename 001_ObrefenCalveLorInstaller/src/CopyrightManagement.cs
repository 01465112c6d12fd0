/*
 * A wizard banner page that collects the database user's password and the proxy server settings,
 * then stores them in the shared GlobalData singleton. On Load it sets the localized texts and
 * clears the boxes, then refills them from the CmsConfiguration section of the GD.CmsSrvrIni file,
 * decrypting the stored DBPassword. SetActive moves straight on when the configuration type is not
 * Server. WizardNext checks the password through UserGroup, first with CheckUserInformation and
 * then with CheckLocalAccountPolicy. It saves the password only when both checks pass and blocks
 * navigation when either fails, while the proxy values are saved on every path except a declined
 * password change.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

using Obrefen.CalveLor.Installer;
using Obrefen.CalveLor.Installer.Support;

namespace Obrefen.CalveLor.Installer {
    public class CopyrightManagement : Obrefen.CalveLor.Installer.Wizard.WizardBannerPage {
        /// <summary>
        /// These fields take the shared Program and GlobalData objects when the page is built, so
        /// any value written to GD here is the value the rest of the installer reads.
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private UserGroup UG = Program.UG;
        private readonly System.Resources.ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;
        /// <summary>
        /// This flag is set only by SetActive and read only by WizardNext, which uses it to choose
        /// between clearing the password and validating it.
        /// </summary>
        private bool skipAccountValidation = false;
        private bool changePassword = false;

        /// <summary>
        /// InitializeComponent must run first because it creates helpProvider1 and the text boxes,
        /// and the localized help strings then replace the designer's placeholder help text.
        /// </summary>
        public CopyrightManagement() {
            InitializeComponent();
            helpProvider1.SetHelpString(this.dbUserNameTextBox, RM.GetString("IDS_CMS_HELP_ACCOUNT"));
            helpProvider1.SetHelpString(this.dbUserPasswordTextBox1, RM.GetString("IDS_CMS_HELP_PASSWORD"));
            helpProvider1.SetHelpString(this.dbUserPasswordTextBox2, RM.GetString("IDS_CMS_HELP_PASSWORD"));
            helpProvider1.SetHelpString(this.proxyServerTextBox, RM.GetString("IDS_CMS_HELP_PROXYSERVER"));
            helpProvider1.SetHelpString(this.proxyPasswordTextBox, RM.GetString("IDS_CMS_HELP_PROXYPASSWORD"));
            helpProvider1.SetHelpString(this.proxyUserTextBox, RM.GetString("IDS_CMS_HELP_PROXYUSER"));
        }

        /// <summary>
        /// Fires up when the wizard CopyrightManagement page becomes active
        /// </summary>
        private void CopyrightManagement_SetActive(object sender, CancelEventArgs e) {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            skipAccountValidation = false;
            // The page starts with Back, Next and Cancel all usable, and the skip path below keeps
            // them enabled so that PressButton can act.
            SetWizardButtons(Obrefen.CalveLor.Installer.Wizard.WizardButtons.Back | Obrefen.CalveLor.Installer.Wizard.WizardButtons.Next | Obrefen.CalveLor.Installer.Wizard.WizardButtons.Cancel);
            EnableAllWizardButtons(true);

            // Only a Copyright Management server (the SQL Express install, whose sa password this
            // is) shows this page; any other configuration type skips it.
            // skipAccountValidation is set before PressButton so the Next handler takes the skip
            // branch.
            if (GD.CmsConfiguration != GlobalData.CMSConfig.Server) {
                LOG.WriteLine("***** Skipping Copyright Management Server Configuration.");
                skipAccountValidation = true;
                EnableAllWizardButtons(true);
                // The button stored in LastButtonPressed is pressed again without user input, so
                // the wizard leaves this page; if that button is Next, WizardNext runs with
                // skipAccountValidation already true.
                PressButton(LastButtonPressed);
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Fires up when click the wizard CopyrightManagement Cancel button
        /// </summary>
        private void CopyrightManagement_QueryCancel(object sender, CancelEventArgs e) {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // Setting e.Cancel to true stops the cancel, so the result of ConfirmCancelEvent
            // decides whether the wizard is left open.
            e.Cancel = IU.ConfirmCancelEvent();
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void CopyrightManagement_Load(object sender, EventArgs e) {
            Banner.Title = RM.GetString("IDS_CMS_TITLE");
            Banner.Subtitle = RM.GetString("IDS_CMS_SUBTITLE");
            this.groupBox1.Text = RM.GetString("IDS_CMS_GROUPBOX1");
            this.dbUserNameLabel.Text = RM.GetString("IDS_CMS_DBADMINNAME");
            this.passwordLabel.Text = RM.GetString("IDS_CMS_DBPASSWORD");
            this.passwordReenterLabel.Text = RM.GetString("IDS_CMS_DBPASSWORDAGAIN");
            this.groupBox2.Text = RM.GetString("IDS_CMS_GROUPBOX2");
            this.proxyServerLabel.Text = RM.GetString("IDS_CMS_PROXYSERVER");
            this.proxyUserLabel.Text = RM.GetString("IDS_CMS_PROXYUSER");
            this.proxyPasswordLabel.Text = RM.GetString("IDS_CMS_PROXYPASSWORD");
            // The user name always comes from GD.CmsDBUserName and the box is disabled, so the
            // checks at Next always use that name.
            this.dbUserNameTextBox.Text = GD.CmsDBUserName;
            this.dbUserNameTextBox.Enabled = false;
            // These boxes are cleared so that the designer's placeholder texts never show;
            // LoadPreviousCopyrightManagementSettings then overwrites them with whatever the ini
            // file holds.
            this.dbUserPasswordTextBox1.Text = "";
            this.dbUserPasswordTextBox2.Text = "";
            this.proxyServerTextBox.Text = "";
            this.proxyUserTextBox.Text = "";
            this.proxyPasswordTextBox.Text = "";
            LoadPreviousCopyrightManagementSettings();
        }

        private void LoadPreviousCopyrightManagementSettings() {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            //Read Copyright Management Settings from the existing cmsSrv.ini file, ini keys = CmsConfiguration
            string sTemp = IU.ReadPrivateProfileString("CmsConfiguration", "DBPassword", string.Empty, GD.CmsSrvrIni);

            // An absent or empty ini value gives an empty password without calling the decryption.
            // A decryption failure is logged and also gives an empty password, so the page still
            // loads.
            try {
                GD.CmsDBPassword = String.IsNullOrEmpty(sTemp) ? string.Empty : NativeMethods.getDecryptedString(sTemp);
            } catch (Exception ex) {
                GD.CmsDBPassword = string.Empty;
                LOG.WriteLine("Could not DecryptPassword: {0}", ex.Message);
            }

            this.dbUserNameTextBox.Text = GD.CmsDBUserName;
            // Both password boxes get the same saved value, so an unchanged saved password passes
            // the match check at Next.
            this.dbUserPasswordTextBox1.Text = GD.CmsDBPassword;
            this.dbUserPasswordTextBox2.Text = GD.CmsDBPassword;
            // Proxy values are shown exactly as the ini file stores them, and an absent key gives
            // an empty box.
            this.proxyServerTextBox.Text = IU.ReadPrivateProfileString("CmsConfiguration", "ProxyServer", "", GD.CmsSrvrIni);
            this.proxyUserTextBox.Text = IU.ReadPrivateProfileString("CmsConfiguration", "ProxyUserName", "", GD.CmsSrvrIni);
            this.proxyPasswordTextBox.Text = IU.ReadPrivateProfileString("CmsConfiguration", "ProxyPassword", "", GD.CmsSrvrIni);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Fires up when click the wizard CopyrightManagement Next button.
        /// Saves the wizard screen values into the ini files (for process synchronization),
        /// validate password, save the passwrord, cancel if invalid password, etc.
        /// </summary>
        private void CopyrightManagement_WizardNext(object sender, Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs e) {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // The wait cursor is set back to Default on each exit from this method: on the early
            // return at the declined prompt and after validation.
            Cursor = Cursors.WaitCursor;

            string errMsg = null;

            // Validate the local user account's password, only if the user is installing the CMS (not re-configuring)
            if (skipAccountValidation) {
                // Reached only after SetActive found a configuration type other than
                // Server. In that case the password is cleared rather than taken from the
                // boxes, even if the boxes were pre-filled from the ini file.
                GD.CmsDBPassword = "";
            } else {

                changePassword = false;

                // Check user's input
                UserGroup.Status sts = UG.CheckUserInformation(dbUserNameTextBox.Text.Trim(), dbUserPasswordTextBox1.Text.Trim(), dbUserPasswordTextBox2.Text.Trim(), ref errMsg);

                // Check for Password expiration condition.
                if (sts == UserGroup.Status.STS_PASSWORD_EXPIRED) {
                    // changePassword is cleared at each Next, so the Yes answer only carries over
                    // within the Next click that gave it.
                    if (!changePassword) {
                        // The banner first shows, in red, the expiry message that
                        // CheckUserInformation returned, and then the user is asked whether to
                        // change the password.
                        Banner.SubtitleColor = System.Drawing.Color.Red;
                        Banner.Subtitle = errMsg;
                        Banner.Refresh();
                        Console.Beep();
                        Console.Beep();
                        // Button2 (No) is the default button, so pressing Enter declines the
                        // change.
                        if (MessageBox.Show( this,
                                            RM.GetString("IDS_PASWRD_CHANGE"),
                                            GD.ProductInstallerName,
                                            MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Question,
                                            MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
                            // Treating the answer as OK lets the local account policy check below
                            // run on the entered password.
                            sts = UserGroup.Status.STS_OK;
                            changePassword = true;
                        } else {
                            // Declining keeps the wizard on this page and returns early, so the
                            // proxy values are not saved on this path.
                            e.Cancel = true;
                            Cursor = Cursors.Default;
                            return;
                        }
                    }
                }

                if (sts == UserGroup.Status.STS_OK) {
                    // This check runs only if the earlier check passed, and it overwrites errMsg,
                    // so the banner shows whichever check failed last.
                    sts = UG.CheckLocalAccountPolicy(dbUserNameTextBox.Text.Trim(), dbUserPasswordTextBox1.Text.Trim(), ref errMsg);
                }

                // Save the password if it is valid.
                if (sts == UserGroup.Status.STS_OK) {
                    // The saved password is trimmed; for example, " abc " is stored as "abc", the
                    // same trimmed text that both checks saw.
                    GD.CmsDBPassword = dbUserPasswordTextBox1.Text.Trim();
                } else {
                    // On failure the red banner shows errMsg and e.Cancel keeps the wizard on this
                    // page so the user can correct the entry.
                    Banner.SubtitleColor = System.Drawing.Color.Red;
                    Banner.Subtitle = errMsg;
                    Banner.Refresh();
                    Console.Beep();
                    Console.Beep();
                    e.Cancel = true;
                }
            }

            // We are all done with the screen.
            Cursor = Cursors.Default;

            // Save the user's selections from the screen.
            GD.CmsProxyServer = proxyServerTextBox.Text.Trim();
            // These values are saved even when e.Cancel was set by a failed check, so GD holds the
            // latest proxy entries while the page stays open.
            GD.CmsProxyUserName = proxyUserTextBox.Text.Trim();
            GD.CmsProxyPassword = proxyPasswordTextBox.Text.Trim();

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Fires up when click the wizard CopyrightManagement Back button
        /// </summary>
        private void CopyrightManagement_WizardBack(object sender, Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs e) {
            // Back only traces, so values entered on this page are not copied into GlobalData when
            // the user goes back.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        #region -- Component Designer generated code
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label proxyServerLabel;
        private System.Windows.Forms.Label proxyUserLabel;
        private System.Windows.Forms.Label proxyPasswordLabel;
        private System.Windows.Forms.TextBox proxyServerTextBox;
        private System.Windows.Forms.TextBox proxyUserTextBox;
        private System.Windows.Forms.TextBox proxyPasswordTextBox;
        private System.Windows.Forms.TextBox dbUserNameTextBox;
        private System.Windows.Forms.Label dbUserNameLabel;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label passwordReenterLabel;
        private System.Windows.Forms.TextBox dbUserPasswordTextBox1;
        private System.Windows.Forms.TextBox dbUserPasswordTextBox2;
        private System.Windows.Forms.GroupBox groupBox2;
        private readonly System.ComponentModel.Container components = null;
        /// <summary>
        /// helpProvider1 supplies the help strings attached to each text box in the constructor and
        /// in InitializeComponent.
        /// </summary>
        private System.Windows.Forms.HelpProvider helpProvider1;

        /// <summary> Clean up any resources being used. </summary>
        protected override void Dispose(bool disposing) {
            // Only the components container is disposed here; the controls on the page are
            // released by base.Dispose.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
        private void InitializeComponent() {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dbUserPasswordTextBox2 = new System.Windows.Forms.TextBox();
            this.passwordReenterLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.dbUserPasswordTextBox1 = new System.Windows.Forms.TextBox();
            this.dbUserNameTextBox = new System.Windows.Forms.TextBox();
            this.dbUserNameLabel = new System.Windows.Forms.Label();
            this.proxyPasswordTextBox = new System.Windows.Forms.TextBox();
            this.proxyUserTextBox = new System.Windows.Forms.TextBox();
            this.proxyServerTextBox = new System.Windows.Forms.TextBox();
            this.proxyPasswordLabel = new System.Windows.Forms.Label();
            this.proxyUserLabel = new System.Windows.Forms.Label();
            this.proxyServerLabel = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dbUserPasswordTextBox2);
            this.groupBox1.Controls.Add(this.passwordReenterLabel);
            this.groupBox1.Controls.Add(this.passwordLabel);
            this.groupBox1.Controls.Add(this.dbUserPasswordTextBox1);
            this.groupBox1.Controls.Add(this.dbUserNameTextBox);
            this.groupBox1.Controls.Add(this.dbUserNameLabel);
            this.groupBox1.Location = new System.Drawing.Point(20, 72);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(460, 110);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // dbUserPasswordTextBox2
            // 
            this.helpProvider1.SetHelpString(this.dbUserPasswordTextBox2, "Re-enter Help");
            this.dbUserPasswordTextBox2.Location = new System.Drawing.Point(214, 75);
            this.dbUserPasswordTextBox2.Name = "dbUserPasswordTextBox2";
            this.dbUserPasswordTextBox2.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.dbUserPasswordTextBox2, true);
            this.dbUserPasswordTextBox2.Size = new System.Drawing.Size(104, 21);
            this.dbUserPasswordTextBox2.TabIndex = 6;
            this.dbUserPasswordTextBox2.Text = "dbUserPasswordTextBox2";
            // 
            // passwordReenterLabel
            // 
            this.passwordReenterLabel.Location = new System.Drawing.Point(16, 75);
            this.passwordReenterLabel.Name = "passwordReenterLabel";
            this.passwordReenterLabel.Size = new System.Drawing.Size(120, 21);
            this.passwordReenterLabel.TabIndex = 5;
            this.passwordReenterLabel.Text = "passwordReenterLabel";
            // 
            // passwordLabel
            // 
            this.passwordLabel.Location = new System.Drawing.Point(16, 48);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(99, 21);
            this.passwordLabel.TabIndex = 3;
            this.passwordLabel.Text = "passwordLabel";
            // 
            // dbUserPasswordTextBox1
            // 
            this.helpProvider1.SetHelpString(this.dbUserPasswordTextBox1, "Enter Help");
            this.dbUserPasswordTextBox1.Location = new System.Drawing.Point(214, 48);
            this.dbUserPasswordTextBox1.Name = "dbUserPasswordTextBox1";
            this.dbUserPasswordTextBox1.PasswordChar = '*';
            this.helpProvider1.SetShowHelp(this.dbUserPasswordTextBox1, true);
            this.dbUserPasswordTextBox1.Size = new System.Drawing.Size(104, 21);
            this.dbUserPasswordTextBox1.TabIndex = 4;
            this.dbUserPasswordTextBox1.Text = "dbUserPasswordTextBox1";
            // 
            // dbUserNameTextBox
            // 
            this.helpProvider1.SetHelpString(this.dbUserNameTextBox, "DB Name Help");
            this.dbUserNameTextBox.Location = new System.Drawing.Point(214, 21);
            this.dbUserNameTextBox.Name = "dbUserNameTextBox";
            this.helpProvider1.SetShowHelp(this.dbUserNameTextBox, true);
            this.dbUserNameTextBox.Size = new System.Drawing.Size(104, 21);
            this.dbUserNameTextBox.TabIndex = 2;
            this.dbUserNameTextBox.Text = "dbUserNameTextBox";
            // 
            // dbUserNameLabel
            // 
            this.dbUserNameLabel.Location = new System.Drawing.Point(16, 21);
            this.dbUserNameLabel.Name = "dbUserNameLabel";
            this.dbUserNameLabel.Size = new System.Drawing.Size(208, 21);
            this.dbUserNameLabel.TabIndex = 1;
            this.dbUserNameLabel.Text = "dbUserNameLabel";
            // 
            // proxyPasswordTextBox
            // 
            this.helpProvider1.SetHelpString(this.proxyPasswordTextBox, "Password Help");
            this.proxyPasswordTextBox.Location = new System.Drawing.Point(248, 72);
            this.proxyPasswordTextBox.Name = "proxyPasswordTextBox";
            this.helpProvider1.SetShowHelp(this.proxyPasswordTextBox, true);
            this.proxyPasswordTextBox.Size = new System.Drawing.Size(192, 21);
            this.proxyPasswordTextBox.TabIndex = 13;
            this.proxyPasswordTextBox.Text = "proxyPasswordTextBox";
            // 
            // proxyUserTextBox
            // 
            this.helpProvider1.SetHelpString(this.proxyUserTextBox, "User Help");
            this.proxyUserTextBox.Location = new System.Drawing.Point(248, 48);
            this.proxyUserTextBox.Name = "proxyUserTextBox";
            this.helpProvider1.SetShowHelp(this.proxyUserTextBox, true);
            this.proxyUserTextBox.Size = new System.Drawing.Size(192, 21);
            this.proxyUserTextBox.TabIndex = 11;
            this.proxyUserTextBox.Text = "proxyUserTextBox";
            // 
            // proxyServerTextBox
            // 
            this.helpProvider1.SetHelpString(this.proxyServerTextBox, "Server Help");
            this.proxyServerTextBox.Location = new System.Drawing.Point(248, 24);
            this.proxyServerTextBox.Name = "proxyServerTextBox";
            this.helpProvider1.SetShowHelp(this.proxyServerTextBox, true);
            this.proxyServerTextBox.Size = new System.Drawing.Size(192, 21);
            this.proxyServerTextBox.TabIndex = 9;
            this.proxyServerTextBox.Text = "proxyServerTextBox";
            // 
            // proxyPasswordLabel
            // 
            this.proxyPasswordLabel.Location = new System.Drawing.Point(16, 72);
            this.proxyPasswordLabel.Name = "proxyPasswordLabel";
            this.proxyPasswordLabel.Size = new System.Drawing.Size(224, 23);
            this.proxyPasswordLabel.TabIndex = 12;
            this.proxyPasswordLabel.Text = "proxyPasswordLabel";
            // 
            // proxyUserLabel
            // 
            this.proxyUserLabel.Location = new System.Drawing.Point(16, 48);
            this.proxyUserLabel.Name = "proxyUserLabel";
            this.proxyUserLabel.Size = new System.Drawing.Size(224, 23);
            this.proxyUserLabel.TabIndex = 10;
            this.proxyUserLabel.Text = "proxyUserLabel";
            // 
            // proxyServerLabel
            // 
            this.proxyServerLabel.Location = new System.Drawing.Point(16, 24);
            this.proxyServerLabel.Name = "proxyServerLabel";
            this.proxyServerLabel.Size = new System.Drawing.Size(224, 23);
            this.proxyServerLabel.TabIndex = 8;
            this.proxyServerLabel.Text = "proxyServerLabel";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.proxyPasswordLabel);
            this.groupBox2.Controls.Add(this.proxyUserLabel);
            this.groupBox2.Controls.Add(this.proxyServerLabel);
            this.groupBox2.Controls.Add(this.proxyUserTextBox);
            this.groupBox2.Controls.Add(this.proxyPasswordTextBox);
            this.groupBox2.Controls.Add(this.proxyServerTextBox);
            this.groupBox2.Location = new System.Drawing.Point(20, 192);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(460, 104);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "groupBox2";
            // 
            // CopyrightManagement
            // 
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "CopyrightManagement";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.CopyrightManagement_QueryCancel);
            this.WizardBack += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.CopyrightManagement_WizardBack);
            this.Load += new System.EventHandler(this.CopyrightManagement_Load);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.CopyrightManagement_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.CopyrightManagement_SetActive);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
