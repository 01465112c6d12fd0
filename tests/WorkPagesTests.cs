/*
 * Runs the installer's work pages and Finish by building a ControllerSheet for a control mode and
 * an install mode. Build then strips every page it is not told to keep, and RunToFinish shows the
 * sheet and pumps Windows Forms messages until Finish is active or 120 seconds pass. The
 * constructor puts the shared GlobalData and StatusCode singletons back into one known state and
 * points the work folders at a scratch folder beside the file named by CALVELOR_STUBS_LOG. Tests
 * then check the status code, registry values, files on disk and the command lines the pages left
 * in that log file. A few tests only build the sheet and call private page members by reflection.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Xunit;

namespace Obrefen.CalveLor.Installer.Tests
{
    /// <summary>
    /// The installer's work pages (Preparation to ProductFinalize) and Finish, on the sheet ControllerSheet builds for
    /// a mode: the pages the test does not go through are taken out, the sheet is shown and runs from its first page
    /// on, each page moving on as it does (Next, or the page it names) until Finish. The install media is stubs/media.
    /// No path here shows a message box (the OS disk notice, the removal question and disk prompts are avoided).
    /// </summary>
    public class WorkPagesTests : IDisposable
    {
        /// <summary>
        /// Installation record under HKEY_LOCAL_MACHINE, read for A_XDODDIR, Version,
        /// ConfigurationTxt, StandaloneRMS and the UninstallList subkey.
        /// </summary>
        private const string InstallationKey = @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation";
        /// <summary>
        /// Add/Remove Programs entry. Preparation writes its UninstallString, and
        /// LayInstalledProduct writes its DisplayName so removal tests can see whether it survives.
        /// </summary>
        private const string ArpKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_RmsSA";
        /// <summary>
        /// Product code handed to MsiQueryProductState. LayInstalledProduct also names a file in
        /// msi-products after it.
        /// </summary>
        private const string CalveLorCode = "{200C1245-AA36-4823-A264-711AFD12022F}";
        /// <summary>
        /// Four parent steps up from the test assembly's folder. GetFullPath collapses the ".."
        /// parts into one absolute path.
        /// </summary>
        private static readonly string Stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(WorkPagesTests).Assembly.Location), "../../../../stubs"));
        /// <summary>
        /// One shared instance: every test writes into it, so each test relies on the constructor
        /// resetting the fields it reads.
        /// </summary>
        private readonly GlobalData GD = GlobalData.Instance;
        /// <summary>
        /// The environment variable must be set before the class is first used. Without it,
        /// GetDirectoryName returns null and Path.Combine throws while the static field is
        /// initialised.
        /// </summary>
        private static readonly string Scratch = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("CALVELOR_STUBS_LOG")), "work-pages");
        /// <summary>
        /// Read from Program in the constructor, after Started.Controller has run.
        /// </summary>
        private InstallerUtils IU;
        /// <summary>
        /// Stays null until Build runs. Dispose frees it.
        /// </summary>
        private ControllerSheet sheet;

        /// <summary>
        /// The state the front pages leave: source and temp folders, install folder, staging area, no prerequisites.
        /// </summary>
        public WorkPagesTests()
        {
            // Runs before Program.IU is read on the next line.
            Started.Controller("Install");
            IU = Program.IU;
            // StatusCode.Instance is shared across tests, so a Failed or Canceled code left by an
            // earlier test is cleared here.
            StatusCode.Instance.Code = StatusCode.Success;
            GD.InstallationSourceDirectory = Path.Combine(Stubs, "media/CDCalveLor01");
            // CreateDirectory also returns a folder that already exists, so later tests reuse it.
            // FullName gives the absolute path the pages are handed.
            GD.InstallationTempDirectory = Directory.CreateDirectory(Path.Combine(Scratch, "td")).FullName;
            // Overwrite is true so that a copy left by an earlier test does not make File.Copy
            // throw.
            File.Copy(Path.Combine(Stubs, "bin/windows-program"), Path.Combine(GD.InstallationTempDirectory, "NtRights.exe"), true);
            GD.InstallDirectory = Directory.CreateDirectory(Path.Combine(Scratch, "CalveLor")).FullName;
            // Only named, not created. The failing CopyDiskFiles test makes part of it itself
            // before running.
            GD.StagingArea = Path.Combine(Scratch, "Staging");
            // Prerequisites, reboot, CMS and database work are all switched off, so a page does
            // only what the test turns back on.
            GD.InstallInternetInformationServices = false;
            GD.InstallWindowsServicePack = false;
            GD.InstallAcrobat = false;
            GD.RebootRequired = false;
            GD.CmsConfiguration = GlobalData.CMSConfig.None;
            GD.RemoveDatabase = false;
            GD.CmsRemoveDatabase = false;
            GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.None;
            // Tests that need an earlier release set this themselves, as the LegacyCleaner60 tests
            // do.
            GD.PreviousVersion = String.Empty;
        }

        public void Dispose()
        {
            // Null when a test never reached Build.
            if (sheet != null)
                sheet.Dispose();
        }

        /// <summary>
        /// The sheet of the mode with only the named pages (in the sheet's order) and Finish.
        /// </summary>
        private void Build(GlobalData.ControlMode mode, GlobalData.InstallMode installMode, params string[] pages)
        {
            // Both modes are set before the sheet is constructed, so the sheet is built for them.
            GD.ControllerMode = mode;
            GD.InstallationMode = installMode;
            sheet = new ControllerSheet();
            // Names are padded with spaces on both sides so Contains matches whole names only. For
            // example, "Preparation" gives " Preparation Finish ", and a page named "Prep" would
            // look for " Prep " and be removed. With no names the string is "  Finish ", which
            // keeps Finish alone.
            string keep = " " + String.Join(" ", pages) + " Finish ";
            // Walks backwards so that RemoveAt does not shift pages the loop has yet to visit.
            for (int i = sheet.Pages.Count - 1; i >= 0; i--)
            {
                if (!keep.Contains(" " + sheet.Pages[i].Name + " "))
                    sheet.Pages.RemoveAt(i);
            }
        }

        /// <summary>
        /// Runs the sheet of the mode from the first of the named pages until Finish.
        /// </summary>
        private void Run(GlobalData.ControlMode mode, GlobalData.InstallMode installMode, params string[] pages)
        {
            // With no names, the sheet holds only Finish and starts on it.
            Build(mode, installMode, pages);
            RunToFinish();
        }

        private void RunToFinish()
        {
            // Show does not block, so this thread pumps the messages itself through DoEvents while
            // the pages move on.
            sheet.Show();
            // A page that never moves on stops the wait after 120 seconds. The assert below then
            // fails, reporting the page the sheet stopped on.
            DateTime end = DateTime.Now.AddSeconds(120);
            while (sheet.ActivePage.Name != "Finish" && DateTime.Now < end)
            {
                Application.DoEvents();
            }
            Assert.Equal("Finish", sheet.ActivePage.Name);
        }

        private object Value(string key, string name)
        {
            // The last argument is null, and tests compare against null to tell that a value is
            // absent or was deleted.
            return IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, key, name, null);
        }

        private static string StubsLog()
        {
            string log = Environment.GetEnvironmentVariable("CALVELOR_STUBS_LOG");
            // A missing log reads as empty text, so Contains checks fail instead of throwing, and
            // Finish's Substring on the earlier length still works.
            return File.Exists(log) ? File.ReadAllText(log) : String.Empty;
        }

        /// <summary>
        /// Makes the product look installed so that removal pages have something to act on.
        /// </summary>
        private void LayInstalledProduct()
        {
            // An empty file named after the product code goes in msi-products beside the log. The
            // install folder goes in the installation record, and a DisplayName goes in the
            // uninstall entry.
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("CALVELOR_STUBS_LOG")), "msi-products"));
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("CALVELOR_STUBS_LOG")), "msi-products/" + CalveLorCode), "");
            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, InstallationKey, "A_XDODDIR", GD.InstallDirectory);
            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, ArpKey, "DisplayName", "CalveLor");
        }

        [Fact]
        public void PreparationCopiesTheInstallerAndAddsTheUninstallEntry()
        {
            // Gives Preparation an installer in the temp folder to copy. The asserts below look
            // for it in InstallerFilesDirectory.
            File.WriteAllText(Path.Combine(GD.InstallationTempDirectory, "controller.exe"), "");

            Run(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Install, "Preparation");
            Assert.Equal(StatusCode.Success, StatusCode.Instance.Code);
            Assert.True(File.Exists(Path.Combine(GD.InstallerFilesDirectory, "controller.exe")));
            Assert.Equal(GD.InstallerFilesDirectory + @"\controller.exe /uninstall", Value(ArpKey, "UninstallString"));
            Assert.Contains("sysocmgr.exe /r /q /c", StubsLog());
        }

        [Fact]
        public void PreparationThatCannotInstallAcrobatEndsOnFinishWithoutRollback()
        {
            // Asks for Acrobat in Main mode. The AcroPro.msi command is run, the page records
            // warning IDS_WARNING_1260 and the status ends Failed.
            GD.InstallAcrobat = true;

            // ProductRemove is kept in the sheet, yet InstallationMode stays Install: this failure
            // does not switch to the Abort rollback.
            Run(GlobalData.ControlMode.Main, GlobalData.InstallMode.Install, "Preparation", "ProductRemove");
            Assert.Equal(StatusCode.Failed, StatusCode.Instance.Code);
            Assert.Equal(GlobalData.InstallMode.Install, GD.InstallationMode);
            Assert.Contains(InstallerSupport.RM.GetString("IDS_WARNING_1260"), Program.LOG.WarningsList);
            Assert.Contains("AcroPro.msi TRANSFORMS=CalveLor.mst", StubsLog());
        }

        [Fact]
        public void CopyDiskFilesCopiesTheDatabaseAndServicePackDisksToTheStagingArea()
        {
            // A new database and the service pack together choose which disks are staged. The
            // expected result is one setup.exe from each.
            GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.NewInstall;
            GD.InstallWindowsServicePack = true;
            string[] staged = null;

            Build(GlobalData.ControlMode.Main, GlobalData.InstallMode.Install, "CopyDiskFiles");
            // Finish deletes the staging area: it is read as the page moves on.
            sheet.Pages[0].WizardNext += delegate { staged = Directory.GetFiles(GD.StagingArea, "*.exe", SearchOption.AllDirectories); };
            RunToFinish();
            // Sorted because GetFiles promises no order, and the expected array is in name order.
            Array.Sort(staged);
            Assert.Equal(StatusCode.Success, StatusCode.Instance.Code);
            Assert.Equal(new string[] { Path.Combine(GD.StagingArea, "Oracle10g/setup.exe"), Path.Combine(GD.StagingArea, "ServicePack/WindowsXP-KB936929-SP3-x86.exe") }, staged);
        }

        [Fact]
        public void CopyDiskFilesThatCannotCopyAFileEndsOnFinishAsFailed()
        {
            GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.NewInstall;
            // A folder in the place of disk 2's setup.exe (holding another, as Mono copies into a folder).
            Directory.CreateDirectory(Path.Combine(GD.StagingArea, "Oracle10g/setup.exe/setup.exe"));

            Run(GlobalData.ControlMode.Main, GlobalData.InstallMode.Install, "CopyDiskFiles");
            Assert.Equal(StatusCode.Failed, StatusCode.Instance.Code);
        }

        [Fact]
        public void LegacyCleaner60RemovesTheOldReleaseAndKeepsItsUserData()
        {
            // User data under Cabinets holding "job", next to a release file, with an earlier
            // release recorded. The page must delete only Old.dll and must run RemoveServer.vbs.
            Directory.CreateDirectory(Path.Combine(GD.InstallDirectory, "Cabinets"));
            File.WriteAllText(Path.Combine(GD.InstallDirectory, "Cabinets/job.pdf"), "job");
            File.WriteAllText(Path.Combine(GD.InstallDirectory, "Old.dll"), "");
            GD.PreviousVersion = "6.0.3";

            Run(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Upgrade, "LegacyCleaner60");
            Assert.Equal(StatusCode.Success, StatusCode.Instance.Code);
            Assert.Equal("job", File.ReadAllText(Path.Combine(GD.InstallDirectory, "Cabinets/job.pdf")));
            Assert.False(File.Exists(Path.Combine(GD.InstallDirectory, "Old.dll")));
            Assert.Contains("RemoveServer.vbs", StubsLog());
        }

        [Fact]
        public void LegacyCleaner60ThatCannotMakeTheSettingsBackupKeepsTheOldRelease()
        {
            // Backup folder at the root of the install folder's drive, outside the scratch folder.
            string backup = Path.Combine(Directory.GetDirectoryRoot(GD.InstallDirectory), "CalveLorBackup");
            // A file stands where the settings' backup folder goes.
            Directory.CreateDirectory(backup);
            // A file with the backup folder's name blocks the page from creating that folder, so
            // the page fails and Old.dll must stay.
            File.WriteAllText(Path.Combine(backup, GD.UpgradeBackupDirectoryName), "");
            File.WriteAllText(Path.Combine(GD.InstallDirectory, "Old.dll"), "");
            GD.PreviousVersion = "6.0.3";
            try
            {
                Run(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Upgrade, "LegacyCleaner60");
                Assert.Equal(StatusCode.Failed, StatusCode.Instance.Code);
                Assert.True(File.Exists(Path.Combine(GD.InstallDirectory, "Old.dll")));
            }
            finally
            {
                // Removed in finally because it lies outside the scratch folder and would block
                // the backup in later tests.
                Directory.Delete(backup, true);
            }
        }

        [Fact]
        public void ProductInstallInstallsTheProductAndRecordsTheInstallation()
        {
            // Deleted first so that finding it afterwards shows ProductInstall put it there.
            string gacFile = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("CALVELOR_STUBS_LOG")), "gac/Obrefen.CalveLor.Rms.StringManager.dll");
            File.Delete(gacFile);

            Run(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Install, "ProductInstall");
            Assert.Equal(StatusCode.Success, StatusCode.Instance.Code);
            Assert.Equal(NativeMethods.INSTALLSTATE_DEFAULT, NativeMethods.MsiQueryProductState(CalveLorCode));
            Assert.Equal(GD.InstallDirectory, Value(InstallationKey, "A_XDODDIR"));
            // The value name is MsiCount minus one plus "_RmsSA". With MsiCount at 3, the name
            // would be "2_RmsSA".
            Assert.Equal(CalveLorCode, Value(InstallationKey + @"\UninstallList", (GD.MsiCount - 1) + "_RmsSA"));
            Assert.True(File.Exists(Path.Combine(GD.InstallDirectory, "RmsServer.txt")));
            Assert.True(File.Exists(Path.Combine(GD.InstallDirectory, "de/InstallerSupport.OneDotNet.resources.dll")));
            Assert.True(File.Exists(gacFile));
            // The constructor set this false, so true here comes from the install.
            Assert.True(GD.RebootRequired);
        }

        [Fact]
        public void ProductInstallInstallsTheColourProfilesAndMarksAnUnlicensedExpressAsTrial()
        {
            // Remembers whether a license file already existed, so that finally deletes only one
            // this test made.
            string licenseFile = new FlexNetSupport(Program.LOG, IU).LicenseFile;
            bool laid = File.Exists(licenseFile);
            // Buffer of 512 characters. GetColorDirectory is given the same count by reference.
            uint size = 512;
            System.Text.StringBuilder colourDirectory = new System.Text.StringBuilder((int)size);
            NativeMethods.GetColorDirectory(null, colourDirectory, ref size);
            string profile = Path.Combine(colourDirectory.ToString(), "StandInRGB.icc");
            // Deleted first so that its presence afterwards shows the install copied the profile.
            File.Delete(profile);
            try
            {
                Run(GlobalData.ControlMode.Express, GlobalData.InstallMode.Install, "ProductInstall");
                Assert.Equal(StatusCode.Success, StatusCode.Instance.Code);
                Assert.Equal("Express", Value(InstallationKey, "ConfigurationTxt"));
                Assert.True(File.Exists(profile));
                // The license the page writes for Express carries this FEATURE line.
                Assert.Contains("FEATURE FeatureOneXX", File.ReadAllText(licenseFile));
            }
            finally
            {
                if (!laid)
                    File.Delete(licenseFile);
            }
        }

        [Fact]
        public void ProductInstallThatLeavesNoProductRollsBackThroughProductRemove()
        {
            // Media whose package has no ProductCode: its setup installs nothing.
            string media = Path.Combine(Scratch, "media");
            // A copy of the media, so that overwriting its package with an empty file leaves the
            // shared media as it was.
            IU.CopyDirectoryTree(GD.InstallationSourceDirectory, media);
            File.WriteAllText(Path.Combine(media, "StandaloneRMS/StandaloneRMS.msi"), "");
            GD.InstallationSourceDirectory = media;
            // A product is laid down first, so the rollback has one to remove and an uninstall
            // entry to delete.
            LayInstalledProduct();

            Run(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Install, "ProductInstall", "ProductRemove", "ProductConfigure");
            Assert.Equal(StatusCode.Failed, StatusCode.Instance.Code);
            Assert.Equal(GlobalData.InstallMode.Abort, GD.InstallationMode);
            Assert.NotEqual(NativeMethods.INSTALLSTATE_DEFAULT, NativeMethods.MsiQueryProductState(CalveLorCode));
            Assert.Null(Value(ArpKey, "DisplayName"));
            // The rollback schedules RemoveInstallerFixedFiles under RunOnce.
            Assert.NotNull(Value(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerFixedFiles"));
            // After the rollback the sheet goes to Finish: ProductConfigure (which marks StandaloneRMS) does not run.
            Assert.Null(Value(InstallationKey, "StandaloneRMS"));
        }

        [Fact]
        public void ReinstallPreviewRemovesTheProductAndKeepsItsEntries()
        {
            LayInstalledProduct();
            // Deleted first so that its absence afterwards shows a reinstall schedules no removal.
            IU.RegistryDeleteValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerFixedFiles");
            // The CMS virtual folders a CMS server install makes under site 1 (this host is no Windows Server).
            DirectoryEntries root = new DirectoryEntry("IIS://localhost/W3SVC/1/Root").Children;
            // Virtual folders added under site 1's Root for ProductRemove to take out. Find throws
            // DirectoryNotFoundException once they are gone.
            root.Add("CMS", "IIsWebVirtualDir");
            root.Add("CMSSearch", "IIsWebVirtualDir");

            Run(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Reinstall, "ProductRemove");
            Assert.Throws<DirectoryNotFoundException>(() => root.Find("CMS", "IIsWebVirtualDir"));
            Assert.Throws<DirectoryNotFoundException>(() => root.Find("CMSSearch", "IIsWebVirtualDir"));
            Assert.Equal(StatusCode.Success, StatusCode.Instance.Code);
            Assert.NotEqual(NativeMethods.INSTALLSTATE_DEFAULT, NativeMethods.MsiQueryProductState(CalveLorCode));
            // A reinstall keeps the uninstall entry and the install folder while the product
            // itself is removed.
            Assert.Equal("CalveLor", Value(ArpKey, "DisplayName"));
            Assert.True(Directory.Exists(GD.InstallDirectory));
            Assert.Null(Value(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerFixedFiles"));
        }

        [Theory]
        [InlineData("DatabaseInstall", "DBInstaller.exe -install=")]
        [InlineData("DatabaseConfigure", "DBInstaller.exe -configure=")]
        public void DatabasePagesRunDBInstallerForTheProcessManager(string page, string command)
        {
            GD.DatabaseConfigurationMode = GlobalData.DatabaseConfigMode.NewInstall;
            GD.Configuration = GlobalData.Config.ProcessManager;

            Run(GlobalData.ControlMode.Main, GlobalData.InstallMode.Install, page);
            Assert.Equal(StatusCode.Success, StatusCode.Instance.Code);
            // The mode is written as its integer value. The expected text is the command, that
            // number, then " -lf=".
            Assert.Contains(command + (int)GlobalData.DatabaseConfigMode.NewInstall + " -lf=", StubsLog());
        }

        [Fact]
        public void ProductConfigureConfiguresTheStandaloneRms()
        {
            Run(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Install, "ProductConfigure");
            Assert.Equal(StatusCode.Success, StatusCode.Instance.Code);
            Assert.Equal(1, Value(InstallationKey, "StandaloneRMS"));
            // 2097152 bytes is 2 × 1024 × 1024, that is 2 MiB.
            Assert.Equal(2097152, Value(@"SYSTEM\CurrentControlSet\Services\Eventlog\application", "MaxSize"));
            Assert.Contains("aspnet_regiis.exe -s W3SVC/1/Root", StubsLog());
            // This host is no Windows Server: the first web site, site 1, is the product's.
            DirectoryEntry site = new DirectoryEntry("IIS://localhost/W3SVC/1");
            // Binding with no address or host name, on port 8090.
            Assert.Equal(":8090:", site.Properties["ServerBindings"].Value);
            Assert.Equal("RepositoryServiceHome.aspx", site.Properties["DefaultDoc"].Value);
            Assert.Equal(GD.InstallDirectory + @"\rms", site.Children.Find("Root", "IIsWebVirtualDir").Properties["Path"].Value);
        }

        [Fact]
        public void ANewFtpSiteTakesTheFirstFreeId()
        {
            Build(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Install, "ProductConfigure");
            // The sheet is only built, not shown. Build kept ProductConfigure first and Finish
            // after it, so Pages[0] is the page whose private method is invoked.
            Assert.Equal(2, typeof(ProductConfigure).GetMethod("GenerateFtpInstanceId", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sheet.Pages[0], null));
        }

        [Fact]
        public void AReinstalledExpressAppendsToItsTemplateTable()
        {
            // TemplateUtil.exe must exist in the install folder for ConfigureTemplates to run it.
            // The logged command must carry /opt=Append for a reinstall.
            File.Copy(Path.Combine(Stubs, "bin/windows-program"), Path.Combine(GD.InstallDirectory, "TemplateUtil.exe"), true);
            Build(GlobalData.ControlMode.Express, GlobalData.InstallMode.Reinstall, "ProductConfigure");
            typeof(ProductConfigure).GetMethod("ConfigureTemplates", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sheet.Pages[0], null);
            Assert.Contains("TemplateUtil.exe /action=CreateTableFile /dir=" + GD.InstallDirectory + " /opt=Append", StubsLog());
        }

        [Fact]
        public void ProductFinalizeRecordsTheVersionAndKeepsTheInstallerFiles()
        {
            // Icon in the temp folder that ProductFinalize must copy into InstallerFilesDirectory.
            File.WriteAllText(Path.Combine(GD.InstallationTempDirectory, "CalveLor.ico"), "");
            // FxConfig.exe is placed in the install folder so that the page can run it.
            File.Copy(Path.Combine(Stubs, "bin/windows-program"), Path.Combine(GD.InstallDirectory, "FxConfig.exe"), true);

            Run(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Install, "ProductFinalize");
            // FxConfig.exe is handed the passwords in fxConfig.xml, which is not left behind.
            Assert.Contains("FxConfig.exe", StubsLog());
            Assert.False(File.Exists(Path.Combine(GD.InstallDirectory, "fxConfig.xml")));
            Assert.Equal(StatusCode.Success, StatusCode.Instance.Code);
            Assert.Equal(GD.Version, Value(InstallationKey, "Version"));
            Assert.True(File.Exists(Path.Combine(GD.InstallerFilesDirectory, "CalveLor.ico")));
            Assert.Equal(Constants.ServiceStartAutomatic, Value(@"SYSTEM\CurrentControlSet\Services\ImapiService", "Start"));
            // The Print verb of AcroExch.Document.7 must point at domgr.exe in the install folder,
            // quoted, with "%1" as its argument.
            Assert.Equal("\"" + GD.InstallDirectory + "\\domgr.exe\" \"%1\"", IU.RegistryGetValue(InstallerUtils.HKey.ClassesRoot, @"AcroExch.Document.7\shell\Print\command", ""));
        }

        [Fact]
        public void ProductFinalizeKeepsTheDocuCSSettingsOfAMakeReady()
        {
            GD.Configuration = GlobalData.Config.MakeReady;
            // A Server value laid before the page runs. It must survive, and InstallDir must be
            // set beside it.
            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\DocuCS\3.5", "Server", "calvelor01");

            // Its folder rights cannot be set under Mono, so the page fails after FinalizeRegistry.
            Run(GlobalData.ControlMode.Main, GlobalData.InstallMode.Install, "ProductFinalize");
            Assert.Equal("calvelor01", Value(@"SOFTWARE\Obrefen\DocuCS\3.5", "Server"));
            Assert.Equal(GD.InstallDirectory, Value(@"SOFTWARE\Obrefen\DocuCS\3.5", "InstallDir"));
        }

        [Theory]
        [InlineData(StatusCode.Success, GlobalData.InstallMode.Install, true, true)]
        [InlineData(StatusCode.Failed, GlobalData.InstallMode.Install, true, true)]
        [InlineData(StatusCode.Canceled, GlobalData.InstallMode.Install, false, false)]
        [InlineData(StatusCode.Success, GlobalData.InstallMode.Uninstall, false, true)]
        [InlineData(StatusCode.Success, GlobalData.InstallMode.Reinstall, true, true)]
        public void FinishSavesTheSettingsOfAnInstallAndAsksForTheRestart(int code, GlobalData.InstallMode mode, bool saved, bool restart)
        {
            // Deleted first so that its presence afterwards shows Finish saved the settings.
            File.Delete(GD.ControllerXmlFile);
            StatusCode.Instance.Code = code;
            GD.RebootRequired = true;
            // A Version value is laid so that its deletion by a removal can be seen.
            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, InstallationKey, "Version", GD.Version);
            // Snapshot of the log, so only text added after this point is searched for the
            // shutdown.
            string before = StubsLog();

            // No pages are named, so the sheet holds only Finish and starts on it with the code
            // and mode set above.
            Run(GlobalData.ControlMode.RmsSA, mode);
            Assert.Equal(saved, File.Exists(GD.ControllerXmlFile));
            // Rows show a canceled install clearing RebootRequired, and every other row keeping
            // it.
            Assert.Equal(restart, GD.RebootRequired);
            // The installation record is dropped and the restart is issued only once Finish is
            // clicked.
            sheet.FinishButton.PerformClick();
            // Only a removal drops the installation record.
            Assert.Equal(mode == GlobalData.InstallMode.Uninstall, Value(InstallationKey, "Version") == null);
            // Waits up to 10 seconds only when a restart is expected. Otherwise the deadline is
            // now, the loop never runs and the check below sees the log as it is.
            DateTime end = DateTime.Now.AddSeconds(restart ? 10 : 0);
            while (!StubsLog().Substring(before.Length).Contains("shutdown -r -f -t 11") && DateTime.Now < end)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Equal(restart, StubsLog().Substring(before.Length).Contains("shutdown -r -f -t 11"));
        }

        [Fact]
        public void FinishShowsTheWarningsOfASuccessfulInstall()
        {
            // A warning logged before Finish is reached. Finish must show it in richTextBox1 under
            // the IDS_FINISH_WARNINGS heading.
            Program.LOG.AddWarning("Warning 1603: test");

            Run(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Install);
            Finish finish = (Finish)sheet.ActivePage;
            // label1 and richTextBox1 are private fields of Finish, so they are read by
            // reflection.
            Label label = (Label)typeof(Finish).GetField("label1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(finish);
            RichTextBox text = (RichTextBox)typeof(Finish).GetField("richTextBox1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(finish);
            Assert.Equal(Program.RM.GetString("IDS_FINISH_WARNINGS"), label.Text);
            Assert.Contains("Warning 1603: test", text.Text);
        }
    }
}
