/*
 * Drives the controller's wizard pages one at a time on a ControllerSheet, with the state kept in
 * the GlobalData and StatusCode singletons, which the constructor resets before each test. Build
 * sets the controller mode and creates the sheet. Go jumps to a page by its name. Press and Click
 * reach the non-public PressButton and OnClick through reflection, so the pages' own handlers run
 * and decide where the sheet goes. Find and Enter work on controls of the active page by name, and
 * Subtitle reads the banner where pages show their refusals. Each test then checks the active
 * page, the buttons and the values the pages wrote to GlobalData.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Xunit;

namespace Obrefen.CalveLor.Installer.Tests
{
    /// <summary>
    /// The wizard pages of controller.exe up to ReadyToInstall, on the sheet Program builds: a page is
    /// shown as the sheet shows it (Load, then SetActive) and driven with the sheet's buttons. The
    /// sheet stays hidden except for Initialization, whose worker reports through the window. No path
    /// here shows a message box.
    /// </summary>
    public class InstallerPagesTests : IDisposable
    {
        /// <summary>
        /// The singleton is shared by all tests, so a value one test sets is still there for the
        /// next. The constructor, which xUnit runs before each test, puts back the values the pages
        /// read.
        /// </summary>
        private readonly GlobalData GD = GlobalData.Instance;
        /// <summary>
        /// This is null until Build is called. Dispose handles only the last sheet built, so a test
        /// that builds a second sheet disposes the first itself.
        /// </summary>
        private ControllerSheet sheet;

        public InstallerPagesTests()
        {
            Started.Controller("Install");
            // Success and an empty record list, so StatusDisplay and the cancel path see only what
            // the test itself adds.
            StatusCode.Instance.Code = StatusCode.Success;
            StatusCode.Instance.StatusRecords.Clear();
            GD.InstallationMode = GlobalData.InstallMode.Install;
            GD.Configuration = GlobalData.Config.None;
            GD.CmsConfiguration = GlobalData.CMSConfig.None;
            GD.PreviousVersion = String.Empty;
        }

        public void Dispose()
        {
            if (sheet != null)
                sheet.Dispose();
        }

        private void Build(GlobalData.ControlMode mode)
        {
            // Set before the sheet is created, since the pages the sheet holds depend on the mode.
            GD.ControllerMode = mode;
            sheet = new ControllerSheet();
        }

        /// <summary>
        /// Shows the page of that name; a page that skips itself passes on to the next.
        /// </summary>
        private void Go(string page)
        {
            // The page is found by name, so the same call works on whichever sequence the mode
            // gave. A name the sheet lacks makes Page return null, which IndexOf then looks up.
            sheet.SetActivePage(sheet.Pages.IndexOf(Page(page)));
        }

        private WizardPage Page(string name)
        {
            // Returns the first page with that name, or null if there is none.
            foreach (WizardPage page in sheet.Pages)
            {
                if (page.Name == name)
                    return page;
            }
            return null;
        }

        private void Press(WizardButtons button)
        {
            // PressButton is non-public on WizardSheet, so reflection is used to reach it. This
            // runs the sheet's own button handling, so the active page's handlers may refuse the
            // step and stay put, as several tests check.
            typeof(WizardSheet).GetMethod("PressButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sheet, new object[] { button });
        }

        private string Active
        {
            get { return sheet.ActivePage.Name; }
        }

        private T Find<T>(string name) where T : Control
        {
            // Controls.Find with true searches all nested controls of the active page only.
            // Indexing with 0 throws when nothing has that name, so a misspelt name fails the test
            // at this point.
            return (T)sheet.ActivePage.Controls.Find(name, true)[0];
        }

        private void Click(string name)
        {
            // The sheet is hidden, so no mouse click can reach the control. Calling the protected
            // OnClick raises its Click event directly.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Find<Control>(name), new object[] { EventArgs.Empty });
        }

        private void Enter(string name, string text)
        {
            // Setting Text raises TextChanged when the text changes, so handlers that turn buttons
            // on or off run at once, as the licence test relies on.
            Find<TextBox>(name).Text = text;
        }

        private string Subtitle
        {
            get
            {
                // Only direct children of the page are searched. The first WizardBanner found
                // supplies the subtitle, and null is returned when the page has none.
                foreach (Control control in sheet.ActivePage.Controls)
                {
                    if (control is WizardBanner)
                        return ((WizardBanner)control).Subtitle;
                }
                return null;
            }
        }

        private static object Call(object target, string method, params object[] args)
        {
            // Finds a non-public instance method of the target's runtime type by name alone. If
            // there are several overloads, GetMethod throws AmbiguousMatchException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        [Fact]
        public void StartReadsCommandLineAndIniAndCancelEndsOnFinish()
        {
            // Cleared first, so that a directory left by an earlier test is not what gets checked.
            GD.InstallationSourceDirectory = String.Empty;
            Program.IU.ParseCommandLine(new string[] { "/SD:/media/CDCalveLor01/", "/TD:/TD-of-a-try" });
            Program.IU.ReadControllerIni();
            // The trailing slash of the /SD value is dropped, while the /TD value is kept as
            // given.
            Assert.Equal("/media/CDCalveLor01", GD.InstallationSourceDirectory);
            Assert.Equal("/TD-of-a-try", GD.InstallationTempDirectory);

            // Uses the controller mode GlobalData holds after the ini was read.
            Build(GD.ControllerMode);
            Go("Welcome");
            // The cancel was confirmed (1610): no question is asked again.
            StatusCode.Instance.Code = StatusCode.Canceled;
            Press(WizardButtons.Cancel);
            Assert.Equal("Finish", Active);
            Assert.True(sheet.FinishButton.Enabled);
            // Finish ends the wizard, and IsDisposed confirms that the sheet was disposed.
            Press(WizardButtons.Finish);
            Assert.True(sheet.IsDisposed);
        }

        [Fact]
        public void InitializationFindsThisHostsPrerequisiteErrors()
        {
            // Removes the key and everything below it. Passing false means no exception when the
            // key is absent, so the run starts without what an earlier test wrote there.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Obrefen\Documents On Demand", false);
            Build(GlobalData.ControlMode.Main);
            // Shown because Initialization's worker reports through the window. The loop pumps
            // messages every 20 ms for up to 60 seconds, so a worker that never finishes fails the
            // assertion below instead of hanging the run.
            sheet.Show();
            DateTime end = DateTime.Now.AddSeconds(60);
            while (Active == "Initialization" && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }

            Assert.Equal("StatusDisplay", Active);
            Assert.Equal("7.0.0.0", GD.Version);
            bool fatal = false;
            // The test expects at least one of the records found on this host to end the install.
            foreach (StatusCode.StatusRecord record in StatusCode.Instance.StatusRecords)
                fatal |= record.ExitOnError;
            Assert.True(fatal);
            // After a fatal record, StatusDisplay allows going back but not going on.
            Assert.True(sheet.BackButton.Enabled);
            Assert.False(sheet.NextButton.Enabled);
        }

        [Fact]
        public void InitializationArchivesTheLogsOfAnEarlierRun()
        {
            // CleanupInstallerLogs moves a log named this way into OldLogs, in a folder named by
            // the file's first five dot-separated fields.
            string earlier = Path.Combine(GD.LogsDirectory, "2025.01.01.10.00.Install.Install.log");
            File.WriteAllText(earlier, "earlier run");
            Build(GlobalData.ControlMode.Main);

            Call(Page("Initialization"), "CleanupInstallerLogs");
            Assert.False(File.Exists(earlier));
            Assert.True(File.Exists(Path.Combine(GD.LogsDirectory + "\\OldLogs\\2025.01.01.10.00", "2025.01.01.10.00.Install.Install.log")));
        }

        [Fact]
        public void StatusDisplayPagesThroughRecordsAndStopsOnAnError()
        {
            Build(GlobalData.ControlMode.Main);
            // Three warnings and one error: four records, more than one screen holds.
            for (int i = 0; i < 3; i++)
                StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Warning, "warning " + i, "go on", false));
            StatusCode.Instance.StatusRecords.Add(new StatusCode.StatusRecord(StatusCode.Icon.Error, "error", "stop", true));

            Go("StatusDisplay");
            // Sorted by icon, the error comes first; the fourth record is on the next screen.
            Assert.Equal("error", Find<Label>("message0").Text);
            // Next is on here because records remain for a later screen.
            Assert.True(sheet.NextButton.Enabled);
            Press(WizardButtons.Next);
            Assert.Equal("StatusDisplay", Active);
            Assert.StartsWith("warning", Find<Label>("message0").Text);
            // On the last screen Next stays off, because an error is among the records, while Back
            // stays on.
            Assert.False(sheet.NextButton.Enabled);
            Assert.True(sheet.BackButton.Enabled);

            // Without records the page passes on by itself.
            StatusCode.Instance.StatusRecords.Clear();
            sheet.Dispose();
            // A new sheet, so the page starts without the paging of the one before. With no
            // records it passes on to Welcome, the next page in the Main sequence.
            Build(GlobalData.ControlMode.Main);
            Go("StatusDisplay");
            Assert.Equal("Welcome", Active);
        }

        [Fact]
        public void WelcomeNamesTheRemoval()
        {
            GD.InstallationMode = GlobalData.InstallMode.Uninstall;
            Build(GlobalData.ControlMode.Main);
            Go("Welcome");
            // Both labels come from resource format strings, filled with the product name and the
            // version.
            Assert.Equal(String.Format(Program.RM.GetString("IDS_WELCOME_REMOVE_TITLE"), GD.ProductName), Find<Label>("titleLabel").Text);
            Assert.Equal(String.Format(Program.RM.GetString("IDS_WELCOME_REMOVE_SUBTITLE"), GD.Version), Find<Label>("subtitleLabel").Text);
            // Back is off even though StatusDisplay comes before Welcome in the sequence.
            Assert.False(sheet.BackButton.Enabled);
            Assert.True(sheet.NextButton.Enabled);
        }

        [Fact]
        public void EulaIsAgreedToWithNext()
        {
            // FFPM is a mode whose sequence puts Eula after Welcome.
            Build(GlobalData.ControlMode.FFPM);
            Go("Welcome");
            Press(WizardButtons.Next);
            Assert.Equal("Eula", Active);
            Assert.Contains("END-USER LICENSE AGREEMENT", Find<RichTextBox>("eulaTextBox").Text);
            // On Eula, Next carries the agree label, and pressing it is the agreement. Leaving the
            // page puts the usual Next label back.
            Assert.Equal(Program.RM.GetString("IDS_EULA_AGREE"), sheet.NextButton.Text);
            Press(WizardButtons.Next);
            Assert.Equal("TypeOfInstall", Active);
            Assert.Equal(Program.RM.GetString("IDS_BUTTON_NEXT"), sheet.NextButton.Text);
        }

        [Fact]
        public void AnEnteredLicenceIsRefused()
        {
            Build(GlobalData.ControlMode.Main);
            Go("LicenseMgr");
            Click("buttonAdd");
            Assert.Equal("LicenseMgrEdit", Active);
            // The same 24-character licence text enables Save, but the 18-character text disables
            // it at once through TextChanged.
            Find<ComboBox>("comboBox1").SelectedIndex = 2;
            Enter("licenseTextBox", "ABCDEF0123456789ABCDEF01");
            Find<RadioButton>("radioButton1").Checked = true;
            Assert.True(Find<Button>("buttonSave").Enabled);
            Enter("licenseTextBox", "ABCDEF0123456789AB");
            Assert.False(Find<Button>("buttonSave").Enabled);
            Enter("licenseTextBox", "ABCDEF0123456789ABCDEF01");

            // Save checks the licence data itself and refuses it. The reason shows in the banner,
            // Save turns off again, and Next returns to LicenseMgr with nothing added.
            Click("buttonSave");
            Assert.Equal(InstallerSupport.RM.GetString("IDS_LM_INVALIDLICENSEDATA"), Subtitle);
            Assert.False(Find<Button>("buttonSave").Enabled);
            Press(WizardButtons.Next);
            Assert.Equal("LicenseMgr", Active);
        }

        [Fact]
        public void ConfigurationsOffersNothingWithoutALicence()
        {
            Build(GlobalData.ControlMode.Main);
            WizardPage page = Page("Configurations");
            // No licence was saved, so none of the four configurations can be chosen.
            Call(page, "EnableRadioButtons");
            foreach (string name in new string[] { "makereadyRadioButton", "processManagerRadioButton", "webRadioButton", "ProcessManagerMakeReadyRadioButton" })
                Assert.False(page.Controls.Find(name, true)[0].Enabled);

            // A Process Manager choice on a machine without Oracle gets a new database.
            ((RadioButton)page.Controls.Find("processManagerRadioButton", true)[0]).Checked = true;
            // Checking the button writes the choice to GlobalData at once, without Next.
            Assert.Equal(GlobalData.Config.ProcessManager, GD.Configuration);
            Assert.Equal(GlobalData.DatabaseConfigMode.NewInstall, GD.DatabaseConfigurationMode);
        }

        [Fact]
        public void UpgradeWaitsForTheBackup()
        {
            GD.InstallationMode = GlobalData.InstallMode.Upgrade;
            GD.PreviousVersion = "6.1";
            Build(GlobalData.ControlMode.Main);
            Go("TypeOfInstall");
            // The label is filled with the product name, the previous version 6.1 and the current
            // version.
            Assert.Equal(String.Format(Program.RM.GetString("IDS_TYPE_MODE_UPGRADE"), GD.ProductName, "6.1", GD.Version), Find<Label>("typeLabel").Text);
            // Next stays off until the backup is confirmed with the check box.
            Assert.False(sheet.NextButton.Enabled);
            Find<CheckBox>("backupCheckBox").Checked = true;
            Assert.True(sheet.NextButton.Enabled);
        }

        [Fact]
        public void OptionsInstallWantsTheCmsServerAddress()
        {
            GD.Configuration = GlobalData.Config.ProcessManager;
            Build(GlobalData.ControlMode.Main);
            Go("OptionsInstall");
            Find<CheckBox>("submissionClientCheckBox").Checked = true;
            Find<RadioButton>("cmsClientRadioButton").Checked = true;
            // A single space counts as no address: Next keeps the page and the banner asks for
            // one.
            Enter("cmsServerTextBox", " ");
            Press(WizardButtons.Next);
            Assert.Equal("OptionsInstall", Active);
            Assert.Equal(Program.RM.GetString("IDS_OPT_CMS_ENTERADDRESS"), Subtitle);

            Enter("cmsServerTextBox", "10.0.0.5");
            Press(WizardButtons.Next);
            // CopyrightManagement and Scanners pass a Process Manager client by.
            Assert.Equal("PasswordAdmin", Active);
            Assert.True(GD.RemoteSubmissionClientRequested);
            Assert.Equal(GlobalData.CMSConfig.Client, GD.CmsConfiguration);
            Assert.Equal("10.0.0.5", GD.CmsServerAddress);
        }

        [Fact]
        public void CopyrightManagementChecksTheServersPassword()
        {
            GD.Configuration = GlobalData.Config.MakeReady;
            GD.CmsDBPassword = "old";
            Build(GlobalData.ControlMode.Main);
            Go("CopyrightManagement");
            // With MakeReady and no CMS configuration (the constructor's reset), the page skips
            // itself to Scanners and clears the stored CMS database password.
            Assert.Equal("Scanners", Active);
            Assert.Equal(String.Empty, GD.CmsDBPassword);

            GD.CmsConfiguration = GlobalData.CMSConfig.Server;
            Go("CopyrightManagement");
            Assert.Equal("sa", Find<TextBox>("dbUserNameTextBox").Text);
            Enter("dbUserPasswordTextBox1", "Secret-Passw0rd");
            // The two passwords differ only in their last character, which is enough for the page
            // to refuse them.
            Enter("dbUserPasswordTextBox2", "Secret-Passw0rc");
            Enter("proxyServerTextBox", "proxy:8080");
            Press(WizardButtons.Next);
            Assert.Equal("CopyrightManagement", Active);
            Assert.Equal(InstallerSupport.RM.GetString("IDS_UG_NOMATCH"), Subtitle);

            Enter("dbUserPasswordTextBox2", "Secret-Passw0rd");
            Press(WizardButtons.Next);
            Assert.Equal("Scanners", Active);
            Assert.Equal("Secret-Passw0rd", GD.CmsDBPassword);
            Assert.Equal("proxy:8080", GD.CmsProxyServer);
        }

        [Fact]
        public void ScannersWithoutColourLicenceScanFireStar112InBlackAndWhite()
        {
            GD.Configuration = GlobalData.Config.MakeReady;
            Build(GlobalData.ControlMode.Main);
            Go("Scanners");
            Find<RadioButton>("firestar112RadioButton").Checked = true;
            // Without a colour licence, FireStar 112 can only scan in black and white; Next stores
            // this as "0".
            Assert.False(Find<RadioButton>("colorRadioButton").Enabled);
            Assert.True(Find<RadioButton>("blackWhiteRadioButton").Checked);
            Press(WizardButtons.Next);
            Assert.Equal(GlobalData.ScannerType.FireStar112, GD.ScannerSelection.Type);
            Assert.Equal("0", GD.ScannerSelection.color);

            // FireStar 1.6 scans in colour whatever the licence.
            Go("Scanners");
            Find<RadioButton>("firestar16RadioButton").Checked = true;
            Assert.True(Find<RadioButton>("colorRadioButton").Checked);
        }

        [Fact]
        public void PasswordAdminAndPasswordServiceTakeTheAccounts()
        {
            GD.Configuration = GlobalData.Config.ProcessManager;
            // A new service account: not the one an install of another test left, whose password differs.
            Program.UG.DeleteLocalUser("XDL_ADMIN");
            Build(GlobalData.ControlMode.Main);
            Go("PasswordAdmin");
            Enter("accountNameTextBox", "pmadmin");
            Enter("passwordTextBox1", "Admin-Passw0rd");
            Enter("passwordTextBox2", "Admin-Passw0rd");
            Press(WizardButtons.Next);
            Assert.Equal("pmadmin", GD.ProcessManagerAdminAccountName);
            Assert.Equal("Admin-Passw0rd", GD.ProcessManagerAdminAccountPassword);

            Assert.Equal("PasswordService", Active);
            // The service account name is set beforehand; only its password is asked for.
            Assert.Equal("XDL_ADMIN", Find<TextBox>("accountNameTextBox").Text);
            Enter("passwordTextBox1", "Service-Passw0rd");
            // With only the first password entered, Next keeps the page.
            Press(WizardButtons.Next);
            Assert.Equal("PasswordService", Active);
            Enter("passwordTextBox2", "Service-Passw0rd");
            Press(WizardButtons.Next);
            Assert.Equal("DestinationFolder", Active);
            Assert.Equal("Service-Passw0rd", GD.XdlAdminAccountPassword);
        }

        [Fact]
        public void DestinationFolderPutsTheStagingAreaOnADriveWithRoom()
        {
            // A Windows-style folder on this host. The staging area still ends up on a drive with
            // room, here the root "/".
            GD.InstallDirectory = @"C:\Obrefen\CalveLor";
            Build(GlobalData.ControlMode.FFPM);
            Go("DestinationFolder");
            Assert.False(sheet.BackButton.Enabled);
            Press(WizardButtons.Next);
            Assert.Equal("ReadyToInstall", Active);
            Assert.Equal("/", Path.GetPathRoot(GD.StagingArea));
            // A second Next counts the needs afresh.
            FieldInfo fixedNeed = typeof(DestinationFolder).GetField("diskSpaceFixed", BindingFlags.Instance | BindingFlags.NonPublic);
            object firstCount = fixedNeed.GetValue(Page("DestinationFolder"));
            Press(WizardButtons.Back);
            Press(WizardButtons.Next);
            // If the second Next added to the count instead of counting again, diskSpaceFixed
            // would be larger than after the first Next. Equal values show it was counted again.
            Assert.Equal(firstCount, fixedNeed.GetValue(Page("DestinationFolder")));
        }

        [Fact]
        public void DestinationFolderRefusesSpacesAndCharactersBeyondLatin1()
        {
            Build(GlobalData.ControlMode.Main);
            WizardPage page = Page("DestinationFolder");
            // The é in this path is within Latin-1, so it passes. A space, or a character above
            // U+00FF as in the third path, is refused.
            Assert.False((bool)Call(page, "HasSpaceOrNonAsciiCharacter", @"C:\Obrefen\Données"));
            Assert.True((bool)Call(page, "HasSpaceOrNonAsciiCharacter", @"C:\Program Files\CalveLor"));
            Assert.True((bool)Call(page, "HasSpaceOrNonAsciiCharacter", "C:\\Obrefen\\\u8DEF"));
        }

        [Fact]
        public void ReadyToInstallSumsUpTheChoices()
        {
            // Six spaces are one level of indent. The CMS server line below has twelve, two
            // levels, under its configuration.
            string tab = "      ";
            GD.Configuration = GlobalData.Config.MakeReady;
            GD.CmsConfiguration = GlobalData.CMSConfig.Client;
            GD.CmsServerAddress = "10.0.0.5";
            // FireStar 112 with "0" is the black-and-white choice, which the summary lists with
            // the black-and-white label.
            GD.ScannerSelection = new GlobalData.ScannerInfo(GlobalData.ScannerType.FireStar112, "0");
            Build(GlobalData.ControlMode.Main);
            Go("ReadyToInstall");
            // On ReadyToInstall, Next reads Install. Back restores the usual label.
            Assert.Equal(Program.RM.GetString("IDS_BUTTON_INSTALL"), sheet.NextButton.Text);
            ListBox.ObjectCollection items = Find<ListBox>("listBox1").Items;
            Assert.True(items.Contains(tab + tab + Program.RM.GetString("IDS_CONFIGMENU_MR") + "  v" + GD.Version));
            Assert.True(items.Contains("            " + Program.RM.GetString("IDS_OPT_CMS_SEVERLABEL") + " 10.0.0.5"));
            Assert.True(items.Contains(tab + Program.RM.GetString("IDS_SCANNER_GROUPBOX2") + ": " + Program.RM.GetString("IDS_READY_INSTALL_SCANNER_BW")));

            Press(WizardButtons.Back);
            Assert.Equal("DestinationFolder", Active);
            Assert.Equal(Program.RM.GetString("IDS_BUTTON_NEXT"), sheet.NextButton.Text);
        }

        [Fact]
        public void OptionsRemoveOffersTheCmsDatabaseOfAServer()
        {
            GD.InstallationMode = GlobalData.InstallMode.Uninstall;
            RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallerUtils.InstallerKeyPrivate);
            // A stored CMS server configuration is what lets OptionsRemove offer the CMS database.
            // The value is deleted in finally so later tests do not see a server.
            key.SetValue("_cmsConfiguration", (int)GlobalData.CMSConfig.Server);
            try
            {
                Build(GlobalData.ControlMode.Main);
                Go("OptionsRemove");
                Assert.Equal("OptionsRemove", Active);
                Assert.True(Find<CheckBox>("checkBoxCMSRemoveDatabase").Enabled);
                // Only the CMS database can be chosen, since the other database check box stays
                // off.
                Assert.False(Find<CheckBox>("checkBoxRemoveDatabase").Enabled);
                Find<CheckBox>("checkBoxCMSRemoveDatabase").Checked = true;
                // Checking the box sets the removal in GlobalData at once.
                Assert.True(GD.CmsRemoveDatabase);
            }
            finally
            {
                key.DeleteValue("_cmsConfiguration");
                key.Close();
            }
        }
    }
}
