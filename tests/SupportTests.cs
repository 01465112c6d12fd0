/*
 * Calls the support library directly, in the way controller.exe and PatchTool.exe call it. One
 * static InstallerLog collects output for every test in the class, and several tests read their
 * results back from its file. Each test instance gets its own InstallerUtils on that log, and all
 * tests share the GlobalData singleton. Tests that read shared settings set them first. The ini
 * test restores the shipped controller.ini in a finally block.
 */
using System;
using System.IO;
using System.Resources;
using System.Threading;
using Obrefen.CalveLor.Installer.Support;
using Xunit;

namespace Obrefen.CalveLor.Installer.Tests
{
    /// <summary>
    /// The support library's jobs, called as controller.exe and PatchTool.exe call them (run by tests/run).
    /// </summary>
    public class SupportTests
    {
        /// <summary>
        /// Static, so every test writes into the same file; tests search it with Contains or
        /// FindLast, so their order does not matter.
        /// </summary>
        private static readonly InstallerLog LOG = new InstallerLog("Tests");
        /// <summary>
        /// xUnit builds a new instance for each test, so IU is new each time while LOG is not.
        /// </summary>
        private readonly InstallerUtils IU = new InstallerUtils(LOG);
        private readonly GlobalData GD = GlobalData.Instance;

        [Fact]
        public void CommandLineGivesSourceAndTempDirectoriesWithoutTrailingSeparator()
        {
            // Built from the platform separator so the test runs on Windows and Unix. Each
            // argument ends in a separator, which must be stripped: "/SD:/media/" gives "/media".
            string sep = Path.DirectorySeparatorChar.ToString();
            // Reset first because another test may have left the mode at Uninstall.
            GD.InstallationMode = GlobalData.InstallMode.Install;

            Assert.True(IU.ParseCommandLine(new string[] { "/SD:" + sep + "media" + sep, "/TD:" + sep + "work" + sep }));
            Assert.Equal(sep + "media", GD.InstallationSourceDirectory);
            Assert.Equal(sep + "work", GD.InstallationTempDirectory);
        }

        [Fact]
        public void CommandLineUninstallSelectsRemoval()
        {
            GD.InstallationMode = GlobalData.InstallMode.Install;

            // The return value is not checked; only the switch to Uninstall is.
            IU.ParseCommandLine(new string[] { "/uninstall" });
            Assert.Equal(GlobalData.InstallMode.Uninstall, GD.InstallationMode);
        }

        [Fact]
        public void ControllerIniSetsModeAndProductNames()
        {
            // The Support assembly's own resources, which hold the Main product and installer
            // names.
            ResourceManager rm = new ResourceManager("Obrefen.CalveLor.Installer.Support.Properties.Resources", typeof(GlobalData).Assembly);

            // Reads the controller.ini shipped beside the Support assembly, which sets Main mode
            // and the default install path.
            IU.ReadControllerIni();
            Assert.Equal(GlobalData.ControlMode.Main, GD.ControllerMode);
            Assert.Equal(rm.GetString("IDS_PRODUCT_NAME_MAIN"), GD.ProductName);
            Assert.Equal(rm.GetString("IDS_INSTALLER_NAME"), GD.ProductInstallerName);
            Assert.Equal(@"C:\Obrefen\CalveLor", GD.FirstDefaultPath);
        }

        [Fact]
        public void ControllerIniWithUnknownModeIsFatal()
        {
            string ini = Path.Combine(Path.GetDirectoryName(typeof(GlobalData).Assembly.Location), "controller.ini");
            // Saved first so the finally block can put the file back whether or not the assertions
            // pass.
            string shipped = File.ReadAllText(ini);
            try
            {
                IU.WritePrivateProfileString("CONTROLLER", "controllermode", "Lite", ini);
                // An unknown mode throws ArgumentOutOfRangeException, and the next assertion shows
                // the status was set to Failed on the way.
                Assert.Throws<ArgumentOutOfRangeException>(delegate { IU.ReadControllerIni(); });
                Assert.Equal(StatusCode.Failed, StatusCode.Instance.Code);
            }
            finally
            {
                File.WriteAllText(ini, shipped);
            }
        }

        [Fact]
        public void SettingsSavedToControllerXmlAreRestored()
        {
            // Values that differ from the defaults, so the restore can be told apart from a reset.
            GD.ControllerMode = GlobalData.ControlMode.FFPM;
            GD.InstallDirectory = @"D:\Obrefen\CalveLor";
            GD.RemoteJobManagerClientRequested = true;
            GD.SaveToXml(LOG, IU);

            // Overwritten before the restore, so every asserted value has to come from
            // Controller.xml.
            GD.ControllerMode = GlobalData.ControlMode.Main;
            GD.InstallDirectory = string.Empty;
            GD.RemoteJobManagerClientRequested = false;
            GD.RestoreFromXml(LOG);

            Assert.Equal(GlobalData.ControlMode.FFPM, GD.ControllerMode);
            // Restoring also records the saved mode as the previous mode.
            Assert.Equal(GlobalData.ControlMode.FFPM, GD.PreviousControllerMode);
            Assert.Equal(@"D:\Obrefen\CalveLor", GD.InstallDirectory);
            Assert.True(GD.RemoteJobManagerClientRequested);
        }

        [Fact]
        public void LicenceCheckRefusesAFeature()
        {
            FlexNetSupport flex = new FlexNetSupport(LOG, IU);
            // An empty licence file is created only when none exists, and only that file is
            // deleted afterwards.
            bool created = !File.Exists(flex.LicenseFile);
            if (created)
            {
                File.WriteAllText(flex.LicenseFile, string.Empty);
            }
            try
            {
                // The licence client refuses the unknown feature name, and IsLicenseValid returns
                // false.
                Assert.False(flex.IsLicenseValid("MakeReadyXX"));
                // The refusal is the licence client's answer, not a failed call.
                Assert.Contains("Message: No such feature exists.", File.ReadAllText(LOG.LogFilePath));
            }
            finally
            {
                if (created)
                {
                    File.Delete(flex.LicenseFile);
                }
            }
        }

        [Fact]
        public void RegistryDumpListsTheProductKeyAndNamesAMissingKey()
        {
            // Guarantees a value under the product key for the dump to list.
            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "Version", "7.0.0.0");

            LOG.RegistryDump();
            string[] lines = File.ReadAllLines(LOG.LogFilePath);
            // The dump goes to its own file, and the log names it on a line starting with the
            // 8-character "  File: " prefix, which Substring(8) removes. FindLast takes the newest
            // dump in the shared log.
            string dump = File.ReadAllText(Array.FindLast(lines, delegate (string line) { return line.StartsWith("  File: "); }).Substring(8));
            // Searching only from the product key's section means a Version value under another
            // key cannot satisfy the check.
            Assert.Contains("\"Version\"=\"7.0.0.0\"", dump.Substring(dump.IndexOf(@"BEGIN REGISTRY DUMP: ""HKEY_LOCAL_MACHINE\Software\Obrefen""")));
            // A missing key still gets a section, with "Registry key not found" on the next line.
            Assert.Contains(@"BEGIN REGISTRY DUMP: ""HKEY_LOCAL_MACHINE\Software\Oracle""" + Environment.NewLine + "Registry key not found", dump);
        }

        [Fact]
        public void ASecondLogOfAFeatureInTheSameMinuteKeepsTheFirst()
        {
            // A second log for the same feature in the same minute has the same file name, and it
            // must not truncate the first.
            InstallerLog first = new InstallerLog("Twice");
            first.WriteLine("first line");
            new InstallerLog("Twice");
            Assert.Contains("first line", File.ReadAllText(first.LogFilePath));
        }

        [Fact]
        public void RunCommandReadsALargeStandardErrorToTheEnd()
        {
            int code = -1;
            // Writes 200000 bytes to standard error. Running on a background thread turns a hang
            // into a failed Join after 60 seconds without keeping the process alive.
            Thread run = new Thread(delegate() { code = IU.RunCommand("/bin/sh", "-c \"head -c 200000 /dev/zero >&2\""); });
            run.IsBackground = true;
            run.Start();
            Assert.True(run.Join(60000));
            Assert.Equal(0, code);
        }

        [Fact]
        public void StartupLogListsNetworkAdapters()
        {
            LOG.LogNetworkInfo();
            Assert.Contains("NETWORK ADAPTERS:", File.ReadAllText(LOG.LogFilePath));
        }

        [Fact]
        public void UtilsGivenNoLogWriteToALogOfTheirOwn()
        {
            // Given null, the utilities create a log of their own in the same folder and record
            // the null parameter there.
            new InstallerUtils(null);
            string[] logs = Directory.GetFiles(Path.GetDirectoryName(LOG.LogFilePath), "*.Install.InstallerSupport.log");
            Assert.True(Array.Exists(logs, delegate (string log) { return File.ReadAllText(log).Contains("null log parameter"); }));
        }

        [Fact]
        public void ARegistryWriteThatFailsReturnsFalse()
        {
            // A 300-character key name exceeds the registry's 255-character limit, so the write
            // fails and returns false instead of throwing.
            Assert.False(IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\" + new string('x', 300), "Version", "7.0.0.0"));
        }

        [Fact]
        public void PathEntriesWithBracesAreKeptAsText()
        {
            // From "C:\{app};C:\b;c:\B;", the braces stay literal, "c:\B" is dropped as a
            // case-insensitive repeat of "C:\b", and the empty last entry goes, giving
            // "C:\{app};C:\b".
            Assert.Equal(@"C:\{app};C:\b", IU.RemoveDupPathsAndStrip(@"C:\{app};C:\b;c:\B;", null));
        }
    }
}
