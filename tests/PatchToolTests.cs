/*
 * Drives PatchTool.exe's Program and PatchToolSheet against an installed system built in place.
 * LayInstalledSystem first fills Program's static log, utilities and user group through
 * Started.PatchTool. It then writes Controller.xml and the registry values and reloads the
 * settings into the shared GlobalData singleton. Program's private static methods are reached by
 * reflection through CallProgram. Page changes that happen off the message loop are waited for by
 * pumping events in RunUntil. GlobalData.Instance and StatusCode.Instance carry over between
 * tests, so tests set the mode, configuration or status they depend on before acting.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.PatchTool;
using Obrefen.CalveLor.Installer.Support;
using Xunit;
using PatchProgram = Obrefen.CalveLor.Installer.PatchTool.Program;

namespace Obrefen.CalveLor.Installer.Tests
{
    /// <summary>
    /// PatchTool.exe's jobs on an installed system laid as the installer leaves it: the start's recovery of
    /// Controller.xml from the last install log, then the sheet's pages Initialization, Patchwork and Finish.
    /// </summary>
    public class PatchToolTests
    {
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE where the layout writes the installed version, and where
        /// the patch run is later checked for Version and SetPageSize.
        /// </summary>
        private const string InstallationKey = @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation";
        /// <summary>
        /// The process-wide singleton, so settings left by one test are seen by the next.
        /// </summary>
        private readonly GlobalData GD = GlobalData.Instance;

        /// <summary>
        /// The installed system: the product folder, the installed version and the service account in the
        /// registry, Controller.xml written by the installer's save code; then the settings restored as Main does.
        /// </summary>
        private void LayInstalledSystem()
        {
            // Must come first, because SaveToXml and the registry calls below go through
            // PatchProgram.Log, IU and UG, which Started.PatchTool fills.
            Started.PatchTool();
            // GetFullPath resolves against the current directory, so the product folder lies under
            // the test's working folder.
            GD.InstallDirectory = Path.GetFullPath("CalveLor");
            // CreateDirectory does nothing if the folder exists, and WriteAllText overwrites the
            // file, so the layout can be repeated in one run.
            Directory.CreateDirectory(Path.Combine(GD.InstallDirectory, "ICCProfiles"));
            File.WriteAllText(Path.Combine(GD.InstallDirectory, "ICCProfiles/Sample.icc"), "icc");
            // Set before SaveToXml so Controller.xml records Main mode and the MakeReady
            // configuration.
            GD.ControllerMode = GlobalData.ControlMode.Main;
            GD.Configuration = GlobalData.Config.MakeReady;
            GD.SaveToXml(PatchProgram.Log, PatchProgram.IU);
            PatchProgram.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, InstallationKey, "Version", "7.0p1");
            // Written through the same call the installer uses; Initialization later reads the
            // password back into XdlAdminAccountPassword.
            PatchProgram.UG.PutAccountRegistryInformation("InstallServiceUser", "XDL_ADMIN", "Secret#1");

            // Cleared first, so a MakeReady value after RestoreFromXml can only have come from the
            // file.
            GD.Configuration = GlobalData.Config.None;
            GD.RestoreFromXml(PatchProgram.Log);
        }

        private static object CallProgram(string method, params object[] args)
        {
            // GetMethod returns null for an unknown or public name, and Invoke then throws;
            // exceptions raised inside the method arrive wrapped in TargetInvocationException.
            return typeof(PatchProgram).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
        }

        private static void RunUntil(PatchToolSheet sheet, string pageName)
        {
            // Polls for up to 60 seconds. DoEvents lets the sheet's queued page changes run on
            // this thread, and the final assertion reports the page reached if time runs out.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (sheet.ActivePage.Name != pageName && DateTime.Now < end)
            {
                Application.DoEvents();
            }
            Assert.Equal(pageName, sheet.ActivePage.Name);
        }

        [Fact]
        public void ControllerXmlIsRecoveredFromTheLastInstallLogWithConfigurationData()
        {
            Started.PatchTool();
            GD.ControllerMode = GlobalData.ControlMode.Main;
            GD.Configuration = GlobalData.Config.MakeReady;
            // The installer's Finish saves Controller.xml and merges it into its log as XmlCfg lines (dated after the
            // logs other tests leave in the same folder).
            InstallerLog installLog = new InstallerLog("Install", new DateTime(2100, 1, 1, 10, 0, 0));
            GD.SaveToXml(installLog, PatchProgram.IU);
            // The full path the search must return for the log above.
            string withData = Path.GetFullPath(Path.Combine(GD.LogsDirectory, "2100.01.01.10.00.Install.Install.log"));
            // A later install log without configuration data is passed over.
            File.WriteAllText(Path.Combine(GD.LogsDirectory, "2100.02.01.10.00.Install.Install.log"), "XmlCfg  <installer>\n");
            // With Controller.xml gone, the system is in the state that calls for recovery from
            // the log.
            File.Delete(GD.ControllerXmlFile);
            GD.Configuration = GlobalData.Config.None;

            string found = (string)CallProgram("FindLastLogWithConfigurationData");
            Assert.Equal(withData, found);
            // RestoreConfigurationFile rewrites Controller.xml from the log and returns true.
            // RestoreFromXml then reads it, showing MakeReady survived the round trip.
            Assert.True((bool)CallProgram("RestoreConfigurationFile", found));
            GD.RestoreFromXml(PatchProgram.Log);
            Assert.Equal(GlobalData.Config.MakeReady, GD.Configuration);
        }

        [Fact]
        public void InitializationReadsTheInstalledSystemAndGoesOnToWelcome()
        {
            LayInstalledSystem();
            PatchToolSheet sheet = new PatchToolSheet();
            // Initialization has finished and moved on by the time Show returns, so the assertions
            // follow without pumping events.
            sheet.Show();

            Assert.Equal("Welcome", sheet.ActivePage.Name);
            Assert.Equal("7.0.0.0", GD.PreviousVersion);
            Assert.Equal("Secret#1", GD.XdlAdminAccountPassword);
            // The temp directory is the folder holding PatchTool's own assembly.
            Assert.Equal(Path.GetDirectoryName(typeof(PatchProgram).Assembly.Location), GD.InstallationTempDirectory);
            Assert.Equal(GlobalData.ControlMode.Main, GD.ControllerMode);
            // The name comes from PatchTool's own resources, not from the Support library's
            // resources that SupportTests uses.
            ResourceManager rm = new ResourceManager("Obrefen.CalveLor.Installer.PatchTool.Properties.Resources", typeof(PatchProgram).Assembly);
            Assert.Equal(rm.GetString("IDS_PRODUCT_NAME_MR"), GD.ProductName);
            sheet.Hide();
        }

        [Fact]
        public void PatchworkPatchesTheInstalledSystemAndEndsOnFinish()
        {
            LayInstalledSystem();
            // The payload beside PatchTool.exe carries the localized RMS string manager, as stubs/patch does.
            string payload = Path.GetDirectoryName(typeof(PatchProgram).Assembly.Location);
            Directory.CreateDirectory(Path.Combine(payload, "Resources/en"));
            // Copied with overwrite set, so a second run does not fail on the existing file.
            File.Copy(Path.Combine(payload, "../../../../stubs/patch/GacFiles/Obrefen.CalveLor.Rms.StringManager.dll"), Path.Combine(payload, "Resources/en/Obrefen.CalveLor.Rms.StringManager.dll"), true);
            PatchToolSheet sheet = new PatchToolSheet();
            sheet.Show();
            // Set to Failed first, so Success at the end can only come from the patch run.
            StatusCode.Instance.Code = StatusCode.Failed;

            // Next on Welcome starts Patchwork, which moves on to Finish by itself; RunUntil pumps
            // events until it gets there.
            sheet.NextButton.PerformClick();
            RunUntil(sheet, "Finish");

            InstallerUtils IU = PatchProgram.IU;
            Assert.Equal(StatusCode.Success, StatusCode.Instance.Code);
            Assert.Equal(GD.Version, IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, InstallationKey, "Version"));
            // Expected as the integer 1, not as a string.
            Assert.Equal(1, IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, InstallationKey, "SetPageSize"));
            Assert.Equal(GD.InstallerFilesDirectory + @"\controller.exe /uninstall",
                IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_Main", "UninstallString"));
            Assert.Contains("GacInstall success: ", File.ReadAllText(PatchProgram.Log.LogFilePath));
            sheet.Hide();
        }

        [Fact]
        public void FinishSavesTheSettingsAndAsksForARestart()
        {
            LayInstalledSystem();
            PatchToolSheet sheet = new PatchToolSheet();
            sheet.Show();
            File.Delete(GD.ControllerXmlFile);
            StatusCode.Instance.Code = StatusCode.Success;

            // Index 3 jumps straight to Finish and skips Patchwork; entering Finish sets
            // RebootRequired and writes Controller.xml.
            sheet.SetActivePage(3);
            Assert.True(GD.RebootRequired);
            Assert.True(File.Exists(GD.ControllerXmlFile));

            // The last page offers only Cancel, which finishes the wizard.
            sheet.CancelButton.PerformClick();
            // The restart runs outside the test process and is recorded in this stubs log. The
            // loop sleeps rather than pumping events, polling for up to 10 seconds.
            string stubsLog = Environment.GetEnvironmentVariable("CALVELOR_STUBS_LOG");
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!(File.Exists(stubsLog) && File.ReadAllText(stubsLog).Contains("shutdown -r -t 11")) && DateTime.Now < end)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Contains("shutdown -r -t 11", File.ReadAllText(stubsLog));
        }
    }
}
