using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using Microsoft.Win32;

using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// Preparation wizard page.
    /// Copy files, install prerequisites, etc.
    /// </summary>
    public class Preparation : WizardConfigurePage
    {
        #region Private delegate definition
        // Logging stuff
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private readonly ResourceManager RM = Program.RM;

        private readonly GlobalData GD = GlobalData.Instance;

        /// <summary>
        /// Delegate used to allow this boject's UI controls to be updated.
        /// </summary>
        private delegate void FinalizeWorkDelegate(int result);
        /// <summary>
        /// Delegate used to allow this boject's UI controls to be updated.
        /// </summary>
        private delegate DialogResult BrowseForFolderDelegate();
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Preparation()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// BackgroundWorker handler for when the worker has completed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreparationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int resultCode = StatusCode.Success;

            if (e.Cancelled)
            {
                resultCode = StatusCode.Canceled;
                LOG.WriteLine("RunWorkerCompleted: Cancelled");
            }
            else if (e.Error != null)
            {
                resultCode = StatusCode.Failed;
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.ToString());
            }
            else
            {
                // The Error and Cancelled checks come first because
                // RunWorkerCompletedEventArgs.Result throws when the worker was cancelled or ended
                // with an exception. When DoWork returns normally it stores an int, so the cast
                // holds.
                resultCode = (int)e.Result;
                LOG.WriteLine("RunWorkerCompleted: Result: " + e.Result.ToString());
            }

            if (this.InvokeRequired)
            {
                // BeginInvoke queues FinalizeWork on the UI thread without waiting, because it
                // changes the buttons, the cursor and the active page.
                FinalizeWorkDelegate d = FinalizeWork;
                this.BeginInvoke(d, resultCode);
            }
            else
            {
                FinalizeWork(resultCode);
            }
        }

        /// <summary>
        /// Hand the statuscode to the final page.
        /// </summary>
        private void FinalizeWork(int result)
        {
            // Every branch re-enables the wizard buttons and restores the cursor that SetActive
            // changed. Only Success moves on with Next; every other code, including unknown ones,
            // ends on the Finish page.
            switch (result)
            {
                case StatusCode.Success:
                    StatusCode.Instance.Code = StatusCode.Success;
                    EnableAllWizardButtons(true);
                    this.Cursor = Cursors.Default;

                    // If only doing a remove, it is done now so go to the next page (finish).
                    if (GD.InstallationMode == GlobalData.InstallMode.Uninstall)
                    {
                        SetActivePage("Finish");
                    }
                    else
                    {
                        PressButton(WizardButtons.Next);
                    }
                    break;
                case StatusCode.Canceled:
                    StatusCode.Instance.Code = StatusCode.Canceled;
                    EnableAllWizardButtons(true);
                    this.Cursor = Cursors.Default;

                    SetActivePage("Finish");
                    break;
                case StatusCode.Failed:
                    StatusCode.Instance.Code = StatusCode.Failed;

                    EnableAllWizardButtons(true);
                    this.Cursor = Cursors.Default;
                    SetActivePage("Finish");
                    break;
                default:
                    StatusCode.Instance.Code = StatusCode.Failed;
                    StatusCode.Instance.Message = "Invalid Return Code, Send Log To Development For Analysis.";
                    LOG.WriteLine(StatusCode.Instance.Message);

                    EnableAllWizardButtons(true);
                    this.Cursor = Cursors.Default;
                    SetActivePage("Finish");
                    break;
            }
        }

        /// <summary>
        /// Kick off the file copy process.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Preparation_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            // Only Cancel is offered, and then all buttons are disabled until FinalizeWork
            // re-enables them.
            this.SetWizardButtons(WizardButtons.Cancel);
            EnableAllWizardButtons(false);

            this.Cursor = Cursors.WaitCursor;

            try
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is still busy.
                // The page then records Failure and goes to ProductRemove instead of starting a
                // second run.
                this.PreparationWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException ex)
            {
                LOG.WriteLine(ex.ToString());
                StatusCode.Instance.Code = StatusCode.Failed;
                this.SetActivePage("ProductRemove");
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Work done here to copy files to the local disk.
        /// </summary>
        private void Preparation_DoWork(object sender, DoWorkEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            int result = StatusCode.Success;

            this.UpdateStatus(RM.GetString("IDS_PREPARATION_SUBTITLE"));
            this.UpdateStatusDetail(string.Empty);

            if (GD.InstallInternetInformationServices || GD.InstallWindowsServicePack)
            {
                this.ShowMessageBox(RM.GetString("IDS_PREPARATIONS_OS_CD"),
                                    GD.ProductInstallerName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
            }

            // copy install files to local directory for future uninstall
            LOG.WriteLine("*** Copy installation files locally ***");
            // The files are copied and the uninstall entry is created before the abort checks. An
            // aborted install therefore still has the entry and the copied files that the
            // controller.exe /uninstall run, named in the database warning below, relies on.
            CopyUninstallFiles();

            // Create add/remove program uninstall entry
            LOG.WriteLine("*** Add/Remove Program Entry ***");
            CreateARPEntry();

            // Check for states where we would want to abort here.

            // If this is a manager, and we are doing install or repair, and the database exists in an indeterminate state, abort install.
            // Manager can not be installed with a database that we could not validate.
            if (GD.IsAProcessManagerConfig &&
                GD.InstallationMode != GlobalData.InstallMode.Upgrade &&
                IU.OracleExists() == InstallerUtils.DatabaseStatus.DATABASE_UNK)
            {
                // This check is skipped in Upgrade mode. Only an unknown database
                // status aborts; any other status goes on.
                LOG.WriteLine("Database in indeterminate state.  Abort install.");
                LOG.AddWarning(InstallerSupport.RM.GetString("IDS_WARNING_1252"));
                LOG.LogWarning("The Database was found to be in an indeterminate state.");
                LOG.LogWarning("Please run the uninstall and check the box to remove the database.");
                LOG.LogWarning("The uninstall can be run on the command line by launching:");
                LOG.LogWarning("   <cdRoot>\\Install\\controller.exe /uninstall");
                result = StatusCode.Failed;
            }

            // Check Installation requirements

            if (result == StatusCode.Success && GD.InstallInternetInformationServices)
            {
                // IIS success is judged by checking for an installed IIS afterwards, not by the
                // installer's exit code.
                this.InstallInternetInformationServices();
                if (IU.IsInternetInformationServerInstalled())
                {
                    result = StatusCode.Success;
                }
                else
                {
                    result = StatusCode.Failed;
                    LOG.AddWarning(RM.GetString("IDS_PREPARATION_IIS_FAILED"));
                }
            }

            // Each prerequisite step runs only while result is still Success. A failed IIS install
            // or a cancelled disk prompt skips the steps after it.
            if (result == StatusCode.Success && GD.InstallAcrobat)
            {
                result = InstallAcrobat();
            }

            // May not have to do anything for MSMQ, but do anyway for consistency
            if (result == StatusCode.Success)
            {
                // The MSMQ outcome never changes result. Only an exception thrown from it fails
                // the page.
                InstallMsmq();
            }

            // Always upgrade Windows Installer Service
            UpdateWindowsInstallerService();

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            // Result is set last. An exception from any step leaves it unset and surfaces as
            // e.Error, which RunWorkerCompleted maps to Failure.
            e.Result = result;
        }

        /// <summary>
        /// Install the Windows Installer Service (run from support)
        /// </summary>
        private void UpdateWindowsInstallerService()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // display a message so they know what is going on.
            this.UpdateStatus(Obrefen.CalveLor.Installer.Properties.Resources.IDS_PREPARATION_UPDATEWIS);

            if (GD.OperatingSystem == GlobalData.OsProduct.XP ||
                GD.OperatingSystem == GlobalData.OsProduct.Server2003)
            {
                
                // Only XP and Server 2003 (64-bit XP is detected as 2003) get the Windows
                // Installer update; other systems just see the status text. The return of
                // RunCommand is not used.
                IU.RunCommand(Path.Combine(GD.SupportDirectory, "wisXP-4.5.exe"),
                              @" /passive /norestart");
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Install Internet Information Services
        /// </summary>
        private void InstallInternetInformationServices()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // check for iis installation
            this.UpdateStatus(Obrefen.CalveLor.Installer.Properties.Resources.IDS_PREPARATION_IIS);

            try
            {
                string windir = Environment.GetEnvironmentVariable("windir");
                string WINNT = windir.TrimEnd(Path.PathSeparator);

                string iisLog = string.Empty;
                string iisExe = string.Empty;
                StringBuilder iisArg = new StringBuilder();

                this.UpdateStatus(RM.GetString("IDS_PREPARATION_IIS"));
                if (GD.OperatingSystem == GlobalData.OsProduct.Server2008)
                {
                    iisLog = LOG.CreateALogName("IIS.Binary");
                    iisExe = Path.Combine(Environment.SystemDirectory, "cmd.exe");
                    // "start /w" makes cmd wait until pkgmgr exits, so the wait loop below covers
                    // the whole pkgmgr run.
                    iisArg.Append(@"/c start /w pkgmgr /iu:IIS-WebServerRole;IIS-WebServer;IIS-CommonHttpFeatures;IIS-StaticContent;IIS-DefaultDocument");
                    iisArg.Append(@";IIS-DirectoryBrowsing;IIS-HttpErrors;IIS-ApplicationDevelopment;IIS-ASPNET;IIS-NetFxExtensibility;IIS-ASP;IIS-ISAPIExtensions");
                    iisArg.Append(@";IIS-ISAPIFilter;IIS-HealthAndDiagnostics;IIS-HttpLogging;IIS-RequestMonitor;IIS-Security;IIS-BasicAuthentication");
                    iisArg.Append(@";IIS-WindowsAuthentication;IIS-Performance;IIS-HttpCompressionStatic;IIS-WebServerManagementTools");
                    iisArg.Append(@";IIS-ManagementConsole;IIS-IIS6ManagementCompatibility;IIS-Metabase;IIS-WMICompatibility;IIS-LegacyScripts");
                    iisArg.Append(@";IIS-LegacySnapIn;WAS-WindowsActivationService;WAS-ProcessModel;WAS-NetFxEnvironment;WAS-ConfigurationAPI");
                    iisArg.Append(@" /quiet /norestart /l:" + iisLog);
                }
                else
                {
                    // On systems other than 2008 and 2008 R2, the log is expected at a fixed name
                    // in the Windows directory. The components come from the answer file in the
                    // support directory.
                    iisLog = Path.Combine(WINNT, "iisinst.log");
                    iisExe = Path.Combine(Environment.SystemDirectory, "sysocmgr.exe");
                    iisArg.Append("/r /q /c /i:" + WINNT + "\\inf\\sysoc.inf /u:\"" + Path.Combine(GD.SupportDirectory, "sysocmgrIIS.txt") + "\"");

                    // if iisinst.log exists, remove it so we get a clean copy of the one created this run
                    try
                    {
                        // The old log is deleted before the run, so the copy saved afterwards
                        // reflects only this run.
                        if (File.Exists(iisLog))
                        {
                            File.Delete(iisLog);
                        }
                    }
                    catch (Exception d)
                    {
                        LOG.WriteLine("INFO: " + d.ToString());
                    }
                }

                // execute the IIS installer
                try
                {
                    Process p = new Process();
                    p.StartInfo.FileName = iisExe;
                    p.StartInfo.Arguments = iisArg.ToString();
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.WorkingDirectory = Environment.SystemDirectory;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    LOG.WriteLine("  Running: " + p.StartInfo.FileName + " " + p.StartInfo.Arguments);
                    p.Start();

                    // There is no timeout. The progress bar advances every 2 seconds for as long
                    // as the installer runs.
                    while (!p.WaitForExit(2000))
                    {
                        this.ProgressBarStep();
                    }

                    LOG.WriteLine("  Exit code: " + p.ExitCode);

                    // 3010 is the Windows "success, reboot required" code. It only flags a reboot;
                    // any other code is just logged.
                    if (p.ExitCode == StatusCode.RebootRequired)
                        GD.RebootRequired = true;

                    p.Close();
                }
                catch (Exception d)
                {
                    LOG.WriteLine("ERROR: Running IIS install process: " + d.ToString());
                    throw;
                }
                finally
                {
                    // only save iisinst.log on XP and 2003
                    if (GD.OperatingSystem == GlobalData.OsProduct.XP ||
                        GD.OperatingSystem == GlobalData.OsProduct.Server2003)
                    {
                        // Before the next run (perhaps), save the IIS log to the CalveLor\Install directory so we don't overwrite it.
                        try
                        {
                            // This runs even when the install threw. The 2008 branches need no
                            // copy, because pkgmgr already logs to a name from CreateALogName.
                            if (File.Exists(iisLog))
                            {
                                string iisLogName = LOG.CreateALogName("IIS");
                                File.Copy(iisLog, iisLogName, true);
                                LOG.WriteLine("IIS Installation Log copied to: " + iisLogName);
                            }
                        }
                        catch (Exception d)
                        {
                            LOG.WriteLine("INFO: " + d.ToString());
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Install Microsoft Messsage Queue Server
        /// </summary>
        private void InstallMsmq()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            try
            {
                string windir = Environment.GetEnvironmentVariable("windir");
                string WINNT = windir.TrimEnd(Path.PathSeparator);

                string msmqLog = string.Empty;
                string msmqExe = string.Empty;
                StringBuilder msmqArg = new StringBuilder();

                this.UpdateStatus(RM.GetString("IDS_PREPARATION_MSMQ"));
                if (GD.OperatingSystem == GlobalData.OsProduct.Server2008)
                {
                    msmqLog = LOG.CreateALogName("MSMQ.Binary");
                    msmqExe = Path.Combine(Environment.SystemDirectory, "ocsetup.exe");
                    msmqArg.Append(@"MSMQ-Container;MSMQ-Server;MSMQ-Triggers;MSMQ-Multicast");
                    msmqArg.Append(@" /quiet /norestart /log:" + msmqLog);
                }
                else if (GD.OperatingSystem == GlobalData.OsProduct.Server2008)
                {
                    msmqLog = LOG.CreateALogName("MSMQ.Binary");
                    msmqExe = Path.Combine(Environment.SystemDirectory, "ocsetup.exe");
                    // This is the same as 2008, except that MSMQ-Container is left out of the
                    // feature list.
                    msmqArg.Append(@"MSMQ-Server;MSMQ-Triggers;MSMQ-Multicast");
                    msmqArg.Append(@" /quiet /norestart /log:" + msmqLog);
                }
                else
                {
                    msmqLog = Path.Combine(WINNT, "msmqinst.log");
                    msmqExe = Path.Combine(Environment.SystemDirectory, "sysocmgr.exe");
                    msmqArg.Append("/r /q /c /i:" + WINNT + "\\inf\\sysoc.inf /u:\"" + Path.Combine(GD.SupportDirectory, "sysocmgrMsmq.txt") + "\"");

                    // if msmqinst.log exists, remove it so we get a clean copy of the one created this run
                    try
                    {
                        if (File.Exists(msmqLog))
                        {
                            File.Delete(msmqLog);
                        }
                    }
                    catch (Exception d)
                    {
                        LOG.WriteLine("INFO: " + d.ToString());
                    }
                }

                // execute the MSMQ process
                try
                {
                    Process p = new Process();
                    p.StartInfo.FileName = msmqExe;
                    p.StartInfo.Arguments = msmqArg.ToString();
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.WorkingDirectory = Environment.SystemDirectory;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    LOG.WriteLine("  Running: " + p.StartInfo.FileName + " " + p.StartInfo.Arguments);
                    p.Start();

                    // Like the IIS wait, this has no timeout and steps the progress bar every 3
                    // seconds.
                    while (!p.WaitForExit(3000))
                    {
                        this.ProgressBarStep();
                    }

                    LOG.WriteLine("  Exit code: " + p.ExitCode);

                    if (p.ExitCode == StatusCode.RebootRequired)
                        GD.RebootRequired = true;

                    p.Close();
                }
                catch (Exception d)
                {
                    LOG.WriteLine("ERROR: Running MsMq Process: " + d.ToString());
                    throw;
                }
                finally
                {
                    // only save msmqinst.log on XP and 2003
                    if (GD.OperatingSystem == GlobalData.OsProduct.XP ||
                        GD.OperatingSystem == GlobalData.OsProduct.Server2003)
                    {
                        // Before the next run (perhaps), save the MSMQ log to the CalveLor\Install directory so we don't overwrite it.
                        try
                        {
                            if (File.Exists(msmqLog))
                            {
                                string msmqLogName = LOG.CreateALogName("MSMQ");
                                File.Copy(msmqLog, msmqLogName, true);
                                LOG.WriteLine("MSMQ Installation Log copied to: " + msmqLogName);
                            }
                        }
                        catch (Exception d)
                        {
                            LOG.WriteLine("INFO: " + d.ToString());
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Make sure that all required versions of Acrobat are installed.
        /// </summary>
        /// <returns></returns>
        private int InstallAcrobat()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            int result = StatusCode.Success;

            // The CalveLor core media's source files are where this application is run from.
            string calvelorSourceDirectory = GD.InstallationSourceDirectory;

            // The supplementary disks sit one level above the installation source directory,
            // so strip the last path component to get the directory they are at.
            string mediaRootDirectory = GD.InstallationSourceDirectory;
            try
            {
                // This strips the last path component, so "D:\Install" becomes "D:" and gives
                // "D:\CDSupp01" below. A path of two characters or fewer is kept as is. A longer
                // path with no separator makes Substring throw, which is logged and rethrown.
                if (mediaRootDirectory.Length > 2)
                    mediaRootDirectory = mediaRootDirectory.Substring(0, mediaRootDirectory.LastIndexOf(Path.DirectorySeparatorChar));
                LOG.WriteLine("Installation source: {0}", mediaRootDirectory);

            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception getting source directory: {0}", ex.ToString());
                throw;
            }

            #region Get Acrobat's source path

            // The preferred way - from the supplementary disk1.
            string diskSource = mediaRootDirectory + @"\CDSupp01";
            DialogResult promptResult = DialogResult.OK;
            try
            {
                this.UpdateStatus(RM.GetString("IDS_PREPARATION_ACROBAT"));

                // See if it's already there.
                if (Directory.Exists(diskSource))
                {
                    LOG.WriteLine("CDSupp01 found: " + diskSource);
                }
                else
                {
                    LOG.WriteLine("Disk Prompt: Need to install Acrobat from CDSupp01.");
                    // Disk 10 is the first supplementary disk (supp1.label). The CDSupp01 check
                    // above only tests that the folder exists, while the prompt also checks the
                    // label's version.
                    promptResult = PromptForDisk(10);
                    // After the prompt, the supplementary files are taken from wherever
                    // supp1.label was accepted or the user browsed to. After a cancelled browse
                    // this is empty, but Acrobat is then skipped below.
                    diskSource = GD.InstallationSourceDirectory;
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("ERROR: Exception inserting Disk Supp01: {0}", e.ToString());
                throw;
            }

            #endregion

            // Once we have a disk we can try to reinstall Acrobat and then we will need to get disk 1 back again.
            #region Install Acrobat

            if (promptResult != DialogResult.Cancel)
            {
                // 8.0.0 can be installed from the CDSupp01
                int acrobatResult = CheckAndInstallAcrobat(8, 0, 0, diskSource);

                // If the above fails, then we fail.  Acrobat is downlevel from 8.1.1, we must have it.  Abort install.
                if (acrobatResult != StatusCode.Success)
                {
                    // 8.0.0 is the base install that the 8.1.x patches build on. Its absence
                    // throws, which ends the page with Failure through e.Error.
                    LOG.AddWarning(InstallerSupport.RM.GetString("IDS_WARNING_1260"));
                    LOG.LogWarning("Acrobat failed to install.");
                    LOG.LogWarning("Install Acrobat manually and then try installing again.");

                    throw new ApplicationException("Acrobat failed to install.");
                }

                // 8.1.0 can be installed from the CDSupp01
                if (acrobatResult == StatusCode.Success)
                {
                    // 8.1.0 and then 8.1.1 are applied in order, each only after the previous step
                    // succeeded.
                    acrobatResult = CheckAndInstallAcrobat(8, 1, 0, diskSource);
                }

                // 8.1.1 can be installed from the CDSupp01
                if (acrobatResult == StatusCode.Success)
                {
                    acrobatResult = CheckAndInstallAcrobat(8, 1, 1, diskSource);
                }
            }
            else
            {
                result = StatusCode.Canceled;
            }
            #endregion

            // Now we need to return to disk one, and restore this app's InstallationSourceDirectory global data variable.
            #region Restore the InstallationSourceDirectory to disk1

            try
            {
                // BrowseForFolder overwrites GD.InstallationSourceDirectory while the
                // supplementary disk is being located. The core media path saved on entry is put
                // back here, before disk 1 is looked for.
                GD.InstallationSourceDirectory = calvelorSourceDirectory;

                // Now we must return to the CalveLor sources.

                string labelFile;
                switch (GD.ControllerMode)
                {
                    case GlobalData.ControlMode.RemoteClients:
                        labelFile = "rsc1.label";
                        break;

                    case GlobalData.ControlMode.FFPMAPP:
                        labelFile = "ffpmapp1.label";
                        break;
                        
                    case GlobalData.ControlMode.FFPM:
                        labelFile = "ffpm1.label";
                        break;

                    case GlobalData.ControlMode.RmsSA:
                        labelFile = "sarms1.label";
                        break;

                    case GlobalData.ControlMode.Express:
                       labelFile = "Express1.label";
                       break;

                    default:
                        labelFile = "CalveLor1.label";
                        break;
                }

                // This is the dialog's safety net.
                if (promptResult != DialogResult.Cancel && !DiskLabelFound(Path.Combine(GD.InstallationSourceDirectory, labelFile)))
                {
                    // Disk 1 is asked for only when no prompt was cancelled and the label in the
                    // restored source is missing or carries another version.
                    promptResult = PromptForDisk(1);
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("ERROR: Exception looking for disk 1: {0}", e.ToString());
                throw;
            }

            // The returned status depends only on whether a disk prompt was cancelled. A missing
            // 8.1.0 or 8.1.1 is left as a warning and does not change it.
            if (promptResult == DialogResult.Cancel)
            {
                result = StatusCode.Canceled;
            }
            else
            {
                result = StatusCode.Success;
            }

            #endregion

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// This function will determine if any Acrobat is installed.  If not it will
        /// perform the installation.  For different versions of Acrobat, the proper diskset
        /// will be prompted for to allow the install to be started.
        /// </summary>
        /// <returns></returns>
        private int CheckAndInstallAcrobat(int major, int minor, int build, string diskDirectory)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            LOG.WriteLine(" major = {0}, minor = {1}, build = {2}", major, minor, build);

            int result = StatusCode.Success;

            // This name labels the per-version msiexec log, for example "Acrobat8.1.1".
            string acrobatLogName = string.Format("Acrobat{0}.{1}.{2}", major, minor, build);
            string fullpath, installArgs, msiProperties, acrobatLabel;

            fullpath = string.Empty;
            installArgs = string.Empty;
            msiProperties = string.Empty;
            acrobatLabel = string.Empty;

            // If the desired version isn't installed then install it.
            if (!IU.IsAcrobatInstalled(major, minor, build))
            {
                LOG.WriteLine("Installing Acrobat {0}.{1}.{2}.", major, minor, build);

                // Set up the arguments for the acrobat silent install
                if (major == 8 && minor == 0 && build == 0)
                {
                    fullpath = Path.Combine(diskDirectory, @"Acrobat8.0.0\Adobe Acrobat 8 Professional\AcroPro.msi");
                    // The transform is named without a path. The working directory is set to the
                    // package folder below.
                    installArgs = "/I \"" + fullpath + "\"";
                    msiProperties = " TRANSFORMS=\"CalveLor.mst\"";

                    // This warning text is used only if the check at the end finds the version
                    // missing. It stays empty when the version was already installed.
                    acrobatLabel = InstallerSupport.RM.GetString("IDS_WARNING_1260");
                }
                else if (major == 8 && minor == 1)
                {
                    // For 8.1.x the patch is the first file found in the "Acrobat8.1.0" or
                    // "Acrobat8.1.1" folder. A missing or empty folder throws here, outside the
                    // try below, and so fails the page.
                    DirectoryInfo di = new DirectoryInfo(Path.Combine(diskDirectory, "Acrobat8.1.0"));
                    if (build == 1)
                    {
                        di = new DirectoryInfo(Path.Combine(diskDirectory, "Acrobat8.1.1"));
                    }

                    FileInfo[] fi = di.GetFiles();
                    fullpath = Path.Combine(di.FullName, fi[0].Name);

                    // /qb! shows basic progress without a cancel button, /p applies the file as a
                    // patch, and REBOOT=ReallySuppress keeps msiexec from restarting the machine.
                    installArgs = "/qb! /p \"" + fullpath + "\"";
                    msiProperties = " REBOOT=ReallySuppress";

                    acrobatLabel = InstallerSupport.RM.GetString("IDS_WARNING_1261");
                }
                else
                {
                    // Only 8.0.0, 8.1.0 and 8.1.1 are handled.
                    throw new ArgumentException("major, minor");
                }

                // Stop ACROBAT before we try to install as this can affect the silent install.
                IU.StopApp("acrobat");
                IU.StopApp("acrotray");

                try
                {
                    // Create a specific log for this install.
                    InstallerLog acrobatLogger = new InstallerLog(acrobatLogName, LOG.TimePrefix);

                    Process p = new Process();
                    p.StartInfo.FileName = "MsiExec.exe";
                    p.StartInfo.Arguments = installArgs;
                    p.StartInfo.Arguments += @" " + msiProperties;
                    // /L*v writes a verbose msiexec log to the file of the per-version logger.
                    p.StartInfo.Arguments += @" /L*v """ + acrobatLogger.LogFilePath + @"""";
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.WorkingDirectory = Path.GetDirectoryName(fullpath);

                    LOG.WriteLine("Running: " + p.StartInfo.FileName + " " + p.StartInfo.Arguments);

                    p.Start();

                    while (!p.WaitForExit(3000))
                    {
                        this.ProgressBarStep();
                    }

                    p.Close();
                }
                catch (Exception ex)
                {
                    // A failure to start or wait for msiexec is only logged. The version check
                    // below decides the result either way, since the msiexec exit code is not
                    // read.
                    LOG.WriteLine("Exception installing Acrobat {0}.{1}.{2}", major, minor, build);
                    LOG.WriteLine(ex.ToString());

                    LOG.LogWarning("Acrobat {0}.{1}.{2} failed to install.", major, minor, build);
                }
            }

            // At this point the desired Acrobat version should be installed in the system.
            // If not, issue a warning, but let the install continue.
            LOG.WriteLine("Checking to see if Acrobat actually installed...");
            if (!IU.IsAcrobatInstalled(major, minor, build))
            {
                LOG.WriteLine("Acrobat {0}.{1}.{2} was not installed.", major, minor, build);
                LOG.AddWarning(acrobatLabel);
                result = StatusCode.Failed;
            }
            else
            {
                result = StatusCode.Success;
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Prompt for disks until Cancel or the correct one is inserted.
        /// </summary>
        /// <param name="diskNum"></param>
        /// <returns>Choice of OK or Cancel</returns>
        private DialogResult PromptForDisk(int diskNum)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            string labelFile = "";
            string message = "";
            DialogResult choice = DialogResult.OK;

            switch (diskNum)
            {
                // The core media for CalveLor Server
                case 1:
                    if (GD.ControllerMode == GlobalData.ControlMode.RemoteClients)
                    {
                        labelFile = "rsc1.label";
                        message = RM.GetString("IDS_COPYFILES_INSERT_RSC");
                    }
                    else if (GD.ControllerMode == GlobalData.ControlMode.FFPM)
                    {
                        labelFile = "ffpm1.label";
                        message = RM.GetString("IDS_COPYFILES_INSERT_FFPM");
                    }
                    else if (GD.ControllerMode == GlobalData.ControlMode.FFPMAPP)
                    {
                        labelFile = "ffpmapp1.label";
                        message = RM.GetString("IDS_COPYFILES_INSERT_FFPMAPP");
                    }
                    else if (GD.ControllerMode == GlobalData.ControlMode.RmsSA)
                    {
                        labelFile = "sarms1.label";
                        message = RM.GetString("IDS_COPYFILES_INSERT_SARMS");
                    }
                    else if (GD.ControllerMode == GlobalData.ControlMode.Express)
                    {
                        labelFile = "Express1.label";
                        message = RM.GetString("IDS_COPYFILES_INSERT01");
                    }
                    else
                    {
                        labelFile = "CalveLor1.label";
                        message = RM.GetString("IDS_COPYFILES_INSERT01");
                    }
                    break;
                case 2:
                    labelFile = "CalveLor2.label";
                    message = RM.GetString("IDS_COPYFILES_INSERT02");
                    break;
                case 3:
                    labelFile = "CalveLor3.label";
                    message = RM.GetString("IDS_COPYFILES_INSERT03");
                    break;
                case 4:
                    labelFile = "CalveLor4.label";
                    message = RM.GetString("IDS_COPYFILES_INSERT04");
                    break;

                // Supplementary Disks
                case 10:
                    labelFile = "supp1.label";
                    message = RM.GetString("IDS_COPYFILES_INSERTSUPP01");
                    break;
                case 11:
                    labelFile = "supp2.label";
                    message = RM.GetString("IDS_COPYFILES_INSERTSUPP02");
                    break;
            }

            try
            {
                // This loops until the label file carries the expected version or the user
                // cancels. A cancelled folder browse returns Cancel at once and ends the loop
                // without the confirmation below.
                while ((!this.DiskLabelFound(Path.Combine(GD.InstallationSourceDirectory, labelFile))) &&
                        (choice != DialogResult.Cancel))
                {
                    choice = this.ShowMessageBox(message,
                                                 GD.ProductInstallerName,
                                                 MessageBoxButtons.OKCancel,
                                                 MessageBoxIcon.Warning);

                    // OK with the label file still absent opens the folder browser. If the file
                    // exists but its version does not match, the loop just shows the prompt again.
                    if (choice != DialogResult.Cancel &&
                        !File.Exists(Path.Combine(GD.InstallationSourceDirectory, labelFile)))
                    {
                        choice = BrowseForFolder();
                    }
                    else if (choice == DialogResult.Cancel || string.IsNullOrEmpty(GD.InstallationSourceDirectory))
                    {
                        // Verify cancellation.
                        choice = this.ShowMessageBox(RM.GetString("IDS_CANCEL_QUESTION"),
                                                     GD.ProductInstallerName,
                                                     MessageBoxButtons.YesNo,
                                                     MessageBoxIcon.Question);
                        // Yes turns into Cancel and ends the loop. No is not Cancel, so the disk
                        // prompt is shown again.
                        if (choice == DialogResult.Yes)
                        {
                            choice = DialogResult.Cancel;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the wait. The last choice is returned as it stands and the
                // exception is not rethrown.
                LOG.WriteLine("INFO: Exception waiting for the correct disk: {0}", ex.ToString());
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return choice;
        }

        /// <summary>
        /// This is thread safe for the case where we need to do UI from a worker thread.
        /// The delegate handles that.
        /// </summary>
        /// <returns></returns>
        private DialogResult BrowseForFolder()
        {
            if (this.InvokeRequired)
            {
                BrowseForFolderDelegate d = BrowseForFolder;
                // DoWork runs on the worker thread, so the dialog is shown through a synchronous
                // Invoke on the UI thread and its result is passed back.
                return (DialogResult)this.Invoke(d);
            }
            // ok by default.
            DialogResult choice = DialogResult.OK;

            // Browse to find the source.
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = RM.GetString("IDS_COPYFILES_LOCATEDISK");
            fbd.ShowNewFolderButton = false;
            fbd.RootFolder = Environment.SpecialFolder.MyComputer;

            choice = fbd.ShowDialog(this);

            if (choice != DialogResult.Cancel)
            {
                // The path is stored without a trailing separator. A cancelled browse empties the
                // source directory instead.
                GD.InstallationSourceDirectory = fbd.SelectedPath.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            }
            else
            {
                GD.InstallationSourceDirectory = string.Empty;
            }

            return choice;
        }

        /// <summary>
        /// Look for the right label, product and version number within the disk we are installing.
        /// </summary>
        /// <param name="labelFile"></param>
        /// <returns></returns>
        private bool DiskLabelFound(string labelFile)
        {
            bool found = false;
            if (File.Exists(labelFile))
            {
                // Read the label and make sure it contains what we need.
                string verFromFile = IU.ReadPrivateProfileString("CalveLor", "Version", "0.0.0.0", labelFile);
                found = verFromFile.StartsWith(GD.Version.Split(' ')[0], StringComparison.OrdinalIgnoreCase);
            }
            return found;
        }

        /// <summary>
        /// Event handler for QueryCancel
        /// </summary>
        private void Preparation_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Cancel is always refused while this page is active.
            e.Cancel = true;

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Event handler for WizardBack
        /// </summary>
        private void Preparation_WizardBack(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

             // Going back is always refused from this page.
             e.Cancel = true;

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Event handler for WizardNext
        /// </summary>
        private void Preparation_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Event handler for Load
        /// </summary>
        private void Preparation_Load(object sender, EventArgs e)
        {
            this.Banner.Title = RM.GetString("IDS_PREPARATION_TITLE");
            this.Banner.Subtitle = RM.GetString("IDS_PREPARATION_SUBTITLE");

            this.LoadAnimation(InstallerSupport.RM.GetObject("animation_installFF") as Image);
        }

        /// <summary>
        /// Create an Add/Remove uninstall program entry.
        /// </summary>
        private void CreateARPEntry()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            string uninstallRegistry = "";

            try
            {
                // The key name carries the controller mode, for example
                // "...\Uninstall\CalveLor_Sarms".
                uninstallRegistry = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_" + GD.ControllerMode.ToString();
                LOG.WriteLine("Uninstall registry: " + uninstallRegistry);

                RegistryKey rk = Registry.LocalMachine.CreateSubKey(uninstallRegistry);
                rk.SetValue("DisplayName", GD.ProductName);
                // This points at the controller.exe that CopyUninstallFiles has copied into
                // InstallerFilesDirectory, which DoWork runs first.
                rk.SetValue("UninstallString", GD.InstallerFilesDirectory + @"\controller.exe /uninstall");
                rk.SetValue("DisplayIcon", GD.InstallerFilesDirectory + @"\CalveLor.ico");
                rk.SetValue("Publisher", this.RM.GetString("IDS_PREPARATION_PUBLISHER"));
                // NoModify and NoRepair hide the Change and Repair options in Add/Remove Programs.
                rk.SetValue("NoModify", 1);
                rk.SetValue("NoRepair", 1);

                rk.Close();
            }
            catch (Exception ex)
            {
                // Registry failures, such as missing rights to HKLM, are logged, and the install
                // goes on without an entry.
                LOG.WriteLine(ex.ToString());
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Copy installation files locally for future uninstall
        /// </summary>
        private void CopyUninstallFiles()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // display a message so they know what is going on.
            this.UpdateStatus(Properties.Resources.IDS_PREPARATION_COPYFILES);

            try
            {
                DirectoryInfo di = new DirectoryInfo(GD.InstallationTempDirectory);
                // Only top-level files of the temp directory are copied; subfolders are not.
                FileInfo[] fi = di.GetFiles("*", System.IO.SearchOption.TopDirectoryOnly);

                // empty or create the InstallerFilesDirectory directory
                if (!Directory.Exists(GD.InstallerFilesDirectory))
                {
                    Directory.CreateDirectory(GD.InstallerFilesDirectory);
                }
                else
                {
                    // An existing directory is removed and recreated, so no files from an earlier
                    // install remain beside the new ones.
                    IU.RemoveDirectoryTree(GD.InstallerFilesDirectory);
                    Directory.CreateDirectory(GD.InstallerFilesDirectory);
                }

                // Copy files to CalveLor\Install directory
                foreach (FileInfo fileInfo in fi)
                {
                    fileInfo.CopyTo(Path.Combine(GD.InstallerFilesDirectory, fileInfo.Name), true);
                }
            }
            catch (Exception ex)
            {
                // Copy failures are logged and ignored. The directory may be left partly filled,
                // and the install continues.
                LOG.WriteLine("INFO: A problem occurred copying files.");
                LOG.WriteLine(ex.ToString());
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.BackgroundWorker PreparationWorker;

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Preparation));
            this.PreparationWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // PreparationWorker
            // 
            this.PreparationWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Preparation_DoWork);
            this.PreparationWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.PreparationWorker_RunWorkerCompleted);
            // 
            // Preparation
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "Preparation";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.Preparation_QueryCancel);
            this.WizardBack += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.Preparation_WizardBack);
            this.Load += new System.EventHandler(this.Preparation_Load);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.Preparation_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Preparation_SetActive);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
