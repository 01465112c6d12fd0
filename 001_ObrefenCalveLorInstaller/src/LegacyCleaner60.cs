/*
 * When the installer upgrades from a 6.0 version, this wizard page backs up user data from the
 * install folder and tears down the old installation. It then copies that backup back into the
 * install folder. SetActive decides whether to run and starts a BackgroundWorker. DoWork runs the
 * steps in a fixed order on the worker thread. RunWorkerCompleted turns the outcome into a status
 * code, and FinalizeWork records it in StatusCode.Instance and moves the wizard on the UI thread.
 * DoWork sets calveLorBackupDir before any backup or restore step runs, and every later step reads
 * it through the shared GD, IU and LOG objects.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;
using System.Text;
using System.Security.Principal;
using System.Collections.ObjectModel;
using System.DirectoryServices;

using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// Wizard page that removes a legacy 6.0 installation while preserving user data.
    /// </summary>
    public class LegacyCleaner60 : WizardConfigurePage
    {
        /// <summary>
        /// Product codes handed to IU.RemoveMsiPackage in RemoveAllMSIPackages. Each one is paired
        /// there with a short label, and these constants are their only use in this class.
        /// </summary>
        private const string GuidCalveLor = "{200C1245-AA36-4823-A264-711AFD12022F}";
        private const string GuidCopyService = "{DF49637A-61AF-4213-AFFE-4AB4F8C638FE}";
        private const string GuidQuickPrint = "{9B586C0E-5F6E-4C95-A16C-31B83FE6D9F5}";
        private const string GuidRemoteClients = "{E3AABCCD-E849-47B7-A500-D3FFCE8B80DA}";
        private const string GuidFireStar = "{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}";
        private const string GuidPrintManagerAPP = "{FE551022-B129-42A7-A1C3-DA96605A5313}";

        #region Declarations

        /// <summary>
        /// Product service names. StopApplicationsAndServices stops each of them with
        /// IU.StopService(name, true). The static constructor fills the list once, and the
        /// ReadOnlyCollection wrapper exposes no way to add or remove entries.
        /// </summary>
        private static ReadOnlyCollection<string> ServiceNames;
        /// <summary>
        /// Process names passed one by one to IU.StopApp before any service is stopped.
        /// </summary>
        private static ReadOnlyCollection<string> ApplicationNames;
        /// <summary>
        /// Platform services stopped after the product services, with the second StopService
        /// argument set to false instead of true.
        /// </summary>
        private static ReadOnlyCollection<string> WindowsServiceNames;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Wired in InitializeComponent. Its DoWork handler runs the whole removal off the UI
        /// thread, and its RunWorkerCompleted handler hands the result back to FinalizeWork.
        /// </summary>
        private System.ComponentModel.BackgroundWorker LegacyCleaner60Worker;
        /// <summary>
        /// Program-wide helpers captured when the page is constructed. Every method here logs,
        /// calls installer utilities and reads or writes installation settings through these shared
        /// objects. Changes made through GD, such as InstallationMode or
        /// PreviousClientNewRepositoryValue, are seen by the rest of the wizard.
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private UserGroup UG = Program.UG;
        private readonly ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;

        /// <summary>
        /// Set at the start of DoWork from GD.InstallDirectory and then only used in a log line.
        /// The removal steps read GD.InstallDirectory directly.
        /// </summary>
        private String productInstallDir = String.Empty;
        /// <summary>
        /// Empty until DoWork computes it. BackupUserData, CopyRdtRdoFolders and RestoreUserData
        /// all use it as the backup root, so they must run only after DoWork has assigned it.
        /// </summary>
        private String calveLorBackupDir = String.Empty;

        #endregion

        #region Initialization

        /// <summary>
        /// Runs once, before the first use of the class, and builds the three name lists that
        /// StopApplicationsAndServices walks in order.
        /// </summary>
        static LegacyCleaner60()
        {
            string[] serviceNames = {
				"WfFolderMonitor",
				"WfTaskMgr",
				"JMFServer",
				"WfDBServer",
				"Obrefen.CalveLor.Services.OnDemandConversionService",
				"CalveLor Batch Service",
                "AuthService",
                "UserManagementService",
                "CalveLorDirectoryServices",
                "RemotePService" ,
				"WFRCFolderUtil",
                "WXService"
			};
            ServiceNames = new ReadOnlyCollection<string>(serviceNames);

            string[] applicationNames = {
				"BtSysTray",
				"NetAgtSt",
				"WFJobManager",
				"PrintAdminApp",
				"WFBuilder",
				"WFSubmissionClient",
				"NaAdmin",
				"SecurityCert",
				"PAdmin",
				"BT",
				"DPFileManager",
				"DSMR",
				"DoMgr",
				"FFAdminTool",
				"LibAdmin",
				"LibSearch",
				"ScanAndPrint",
				"ServerManager",
				"XDODDITT",
				"diag",
				"fsdiag",
				"JobManager",
				"netagt",
				"VisualRecal",
				"acrotray",
                "XITE",
                "PDFJobManager"
			};
            ApplicationNames = new ReadOnlyCollection<string>(applicationNames);

            string[] windowsServiceNames = {
				"aspnetstate",
				"SMTPSVC",
				"MSFtpsvc",
				"W3SVC",
				"IISADMIN",
                "MSDTC"
			};
            WindowsServiceNames = new ReadOnlyCollection<string>(windowsServiceNames);
        }

        /// <summary>
        /// Only wires the worker and page events. No removal work starts until the wizard raises
        /// SetActive for this page.
        /// </summary>
        public LegacyCleaner60()
        {
            InitializeComponent();
        }

        #endregion

        #region Application Specific Code       

        /// <summary>
        /// The checks run in a fixed order: Cancelled first, then Error, and only then Result.
        /// Reading e.Result after a cancel or an error throws instead of returning a value. The
        /// unboxing cast relies on DoWork storing an int on every normal return, and both of its
        /// return paths store a StatusCode value.
        /// </summary>
        private void LegacyCleaner60Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int result = 0;

            if (e.Cancelled)
            {
                result = StatusCode.Canceled;
                LOG.WriteLine("RunWorkerCompleted: Cancelled");
            }
            else
                if (e.Error != null)
                {
                    result = StatusCode.Failed;
                    LOG.WriteLine(@"RunWorkerCompleted: Error: " + e.Error.Message);
                    // The first line logs just the message. The second logs the full exception
                    // text, including its type and stack trace.
                    LOG.WriteLine(@"RunWorkerCompleted: Error: " + e.Error);
                }
                else
                {
                    result = (int)e.Result;
                    LOG.WriteLine(@"RunWorkerCompleted: Result: " + e.Result);
                }

            // RunWorkerCompleted is normally raised on the thread that called RunWorkerAsync. When
            // it arrives on another thread, BeginInvoke queues FinalizeWork on the control's
            // thread without waiting, so all button, cursor and page changes happen on the UI
            // thread.
            if (InvokeRequired)
            {
                FinalizeWorkDelegate method = new FinalizeWorkDelegate(FinalizeWork);
                BeginInvoke(method, result);
            }
            else
                FinalizeWork(result);

            return;
        }

        /// <summary>
        /// Matches FinalizeWork's signature so it can be passed to BeginInvoke with the single
        /// result argument.
        /// </summary>
        private delegate void FinalizeWorkDelegate(int result);

        /// <summary>
        /// Every branch re-enables the wizard buttons and restores the cursor, undoing what
        /// SetActive did before the worker started. Each branch also records the outcome in the
        /// shared StatusCode.Instance. Only Success, outside Abort mode, moves forward with Next,
        /// and every other outcome jumps to the Finish page. For example, a worker returning
        /// Canceled stores Canceled and shows Finish.
        /// </summary>
        private void FinalizeWork(int result)
        {
            switch (result)
            {
                case StatusCode.Success:
                    StatusCode.Instance.Code = StatusCode.Success;
                    EnableAllWizardButtons(true);
                    Cursor = Cursors.Default;
                    // In Abort mode a successful run still ends the wizard at Finish with status
                    // 1620. Every other mode moves on with Next.
                    if (GD.InstallationMode == GlobalData.InstallMode.Abort)
                    {
                        StatusCode.Instance.Code = StatusCode.Failed;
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
                    Cursor = Cursors.Default;
                    SetActivePage("Finish");
                    break;

                case StatusCode.Failed:
                    StatusCode.Instance.Code = StatusCode.Failed;
                    EnableAllWizardButtons(true);
                    Cursor = Cursors.Default;
                    SetActivePage("Finish");
                    break;

                // Besides the code, this branch stores a message in StatusCode.Instance, so the
                // Finish page has text to go with the reboot status.
                case StatusCode.RebootRestart:
                    StatusCode.Instance.Code = StatusCode.RebootRestart;
                    StatusCode.Instance.Message = @"FinalizeWork: Reboot - Restart In Progress";
                    EnableAllWizardButtons(true);
                    Cursor = Cursors.Default;
                    SetActivePage("Finish");
                    break;

                // Any int that is not one of the four known codes, for example one returned by a
                // future step, is reported as Failed with an explanatory message written to the
                // log.
                default:
                    StatusCode.Instance.Code = StatusCode.Failed;
                    StatusCode.Instance.Message = @"Invalid Return Code, Send Log To Development For Analysis.";
                    LOG.WriteLine(StatusCode.Instance.Message);
                    EnableAllWizardButtons(true);
                    Cursor = Cursors.Default;
                    SetActivePage("Finish");
                    break;
            }
        }
        #endregion

        #region Application Events

        /// <summary>
        /// The cleaner runs only in Upgrade mode when PreviousVersion starts with 6.0, ignoring
        /// case: 6.0.2 runs, while 6.1 and 7.0 skip. In every other case the page passes straight
        /// through.
        /// </summary>
        private void LegacyCleaner60_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // we wish to remain active until the program updates us with status, so
            // disable ALL wizard buttons including Cancel
            SetWizardButtons(WizardButtons.None);
            // Buttons stay disabled and the wait cursor stays on for the whole worker run. On that
            // path, FinalizeWork is what re-enables them. The skip branch below re-enables them at
            // once.
            EnableAllWizardButtons(false);
            Cursor = Cursors.WaitCursor;

            // Check if this operation should be skipped
            if ((GD.InstallationMode == GlobalData.InstallMode.Upgrade) && 
                GD.PreviousVersion.StartsWith("6.0", StringComparison.OrdinalIgnoreCase))
            {
                // From here the page stays active while the worker runs. The wizard only advances
                // when FinalizeWork presses Next or selects Finish.
                LOG.WriteLine("Starting CalveLor 6.0 Legacy Cleaner");
                try
                {
                    // RunWorkerAsync throws InvalidOperationException while the worker is still
                    // busy, for example if the page is activated again during a run. That path
                    // ends the wizard with 1620 and switches the mode to Abort.
                    LegacyCleaner60Worker.RunWorkerAsync();
                }
                catch (InvalidOperationException ex)
                {
                    // The catch writes the full exception text to the log before it marks the run
                    // Failed and leaves for the Finish page.
                    LOG.WriteLine(ex.ToString());
                    StatusCode.Instance.Code = StatusCode.Failed;
                    GD.InstallationMode = GlobalData.InstallMode.Abort;
                    SetActivePage("Finish");
                }
            }
            else
            {
                LOG.WriteLine("***** Skipping Legacy Cleaner 6.0");
                EnableAllWizardButtons(true);
                Cursor = Cursors.Default;
                // Pressing Next advances the wizard as if the page had finished. Nothing is backed
                // up or removed on this path.
                PressButton(WizardButtons.Next);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Runs on the worker thread. It first works out where the backup goes, then backs up user
        /// data, runs the removal steps, deletes the install folder and finally restores the
        /// backup. Backup comes before every destructive step. If it returns Failed, the method
        /// stores Failed and returns before anything is stopped or removed.
        /// </summary>
        private void LegacyCleaner60Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // Only used in the log line below. Later steps read GD.InstallDirectory themselves.
            productInstallDir = GD.InstallDirectory;

            try
            {
                // The backup goes at the root of the install drive. D:\Apps\CalveLor gives
                // D:\CalveLorBackup, and \\srv\share\FF gives \\srv\share\CalveLorBackup.
                // GetDirectoryRoot throws on a null, empty or malformed path, which lands in the
                // fallback below.
                calveLorBackupDir = Path.Combine(Directory.GetDirectoryRoot(GD.InstallDirectory), @"CalveLorBackup");
            }
            catch (Exception ex)
            {
                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                LOG.WriteLine(@"INFO: Unable to get InstallDirectory root");
                LOG.WriteLine(ex.ToString());
                // fallback to hard coded drive c: (ugly but should work all the time)
                calveLorBackupDir = @"C:\CalveLorBackup";
            }

            LOG.WriteLine("Cleaning Installation Directory: " + productInstallDir);

            // Clears both status lines left over from earlier pages before the first step writes
            // its own text.
            UpdateStatus("");
            UpdateStatusDetail("");

            // Resets the progress bar before the long steps. While a child process runs, those
            // steps call ProgressBarStep once every three seconds.
            this.ProgressBarReset(3000);
        
            // Back up before removing - critical steps
            if (this.BackupUserData() == StatusCode.Failed)
            {
                // Failed here makes RunWorkerCompleted hand StatusCode.Failed to FinalizeWork,
                // which shows the Finish page with the old installation still untouched.
                e.Result = StatusCode.Failed;
                LOG.WriteLine("ERROR: Unable to back up user data!!!" );
                LOG.WriteLine("Early Exit");
                LOG.TraceExit(MethodInfo.GetCurrentMethod());
                return;
            }

            // The order of these calls matters in several places. RemoveComPlusServer starts
            // MSDTC, and UnregisterAndUninstallAll stops it again. RemoveComPlusServer,
            // UnregisterAndUninstallAll and RemoveVDI all run scripts or programs from
            // GD.InstallDirectory, so they have to come before RemoveDirectoryTree deletes that
            // folder.
            StopApplicationsAndServices();
            RemoveComPlusServer();            
            UnregisterAndUninstallAll();
            RemoveSharePointWebPart();
            RemoveVDI();
            RemoveAllMSIPackages();                      
            RemoveEnvironmentVariables();
            // RemoveIISSettings is run ten times in a row. Each call connects to IIS again,
            // searches afresh and logs its own failures, so a pass that finds nothing to remove
            // only writes log lines and returns. Each pass also resets the progress bar.
            for (int i = 0; i != 10; ++i)
                RemoveIISSettings();
            RemoveFtpSite();
            RemoveAuthorizationService();
            DeleteOnDemandConversionMessageQueues();

            #region Last Cleanup

            // Final cleanup. It removes the two local accounts, one registry tree and the whole
            // install folder.
            UpdateStatus(RM.GetString("IDS_REMOVE_FINAL_CLEAN"));
            UpdateStatusDetail("");
            // Each account is deleted only if it exists, so a machine that never had one of them
            // does not trigger a delete call for it.
            if (UG.UserExists("XDLUser"))
            {
                UG.DeleteLocalUser("XDLUser");
            }
            if (UG.UserExists("RpsUser"))
            {
                UG.DeleteLocalUser("RpsUser");
            }
            
            // Deletes the named key together with all its subkeys under HKEY_LOCAL_MACHINE.
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Visual Recall");
            // calveLorBackupDir sits at the drive root rather than under GD.InstallDirectory. For
            // any install folder below the root, this delete leaves the backup in place for
            // RestoreUserData.
            IU.RemoveDirectoryTree(GD.InstallDirectory);

            #endregion

            #region Restore User Data

            // Runs after the install folder has been deleted. It copies the backup tree back into
            // GD.InstallDirectory, so preserved user data ends up where the new version expects
            // it.
            RestoreUserData();

            #endregion

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            // Most steps catch and log their own failures, so once backup passes the run reports
            // success. An exception that escapes a step ends DoWork and arrives as e.Error, which
            // RunWorkerCompleted maps to 1620.
            e.Result = StatusCode.Success;
        }

        #endregion

        #region Support Routines


        /// <summary>
        /// Works in three passes in a fixed order: applications first, then product services, then
        /// platform services. Each name is shown on the detail line as "-&gt; name" before it is
        /// stopped. Failures are left to IU.StopApp and IU.StopService, and nothing here checks
        /// their results.
        /// </summary>
        private void StopApplicationsAndServices()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            #region Stop Applications

            UpdateStatus("");
            UpdateStatusDetail("");
            UpdateStatus(RM.GetString("IDS_STOP_APPS"));
            foreach (string s in ApplicationNames)
            {
                UpdateStatusDetail(@"-> " + s);
                IU.StopApp(s);
            }

            #endregion

            #region Stop Services

            UpdateStatus(RM.GetString("IDS_STOP_SERVICES"));
            foreach (string s in ServiceNames)
            {
                UpdateStatusDetail(@"-> " + s);

                IU.StopService(s, true);
            }
            // Stop any services which are known to be a dependency,
            // but which are not directly started by the VisualRecall package.

            foreach (string s in WindowsServiceNames)
            {
                UpdateStatusDetail(@"-> " + s);

                IU.StopService(s, false);
            }
            #endregion

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Runs RemoveServer.vbs from the install folder through cmd and CScript, passing the
        /// install folder as the script's argument. MSDTC is started first. The child's exit code
        /// is never read, and any exception from starting or waiting is logged and swallowed, so
        /// this step never fails the run.
        /// </summary>
        private void RemoveComPlusServer()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            #region Remove the COM+ VisualHelp Server

            UpdateStatus(RM.GetString("IDS_RUNNING_SCRIPTS"));
            UpdateStatusDetail(@"-> RemoveServer.vbs");

            // The Process object is created outside the try so the finally block can always close
            // it. Close releases the handle but leaves a still-running child alone.
            Process process = new Process();

            // Gray area: do we need to start the DTC service since we're gone?
            IU.StartService("MSDTC");

            try
            {
                process.StartInfo.FileName = "CMD.EXE";
                // For an install folder of D:\FF, the three pieces build /C "CScript.exe
                // "D:\FF\RemoveServer.vbs" "D:\FF"". cmd /C removes the outer pair of quotes,
                // leaving CScript.exe "D:\FF\RemoveServer.vbs" "D:\FF".
                process.StartInfo.Arguments = @"/C ""CScript.exe ";
                process.StartInfo.Arguments += @"""" + GD.InstallDirectory + @"\RemoveServer.vbs"" ";
                process.StartInfo.Arguments += @"""" + GD.InstallDirectory + @""""""; // whack above quote is intended
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                LOG.WriteLine(@"Running: " + process.StartInfo.FileName + @" " + process.StartInfo.Arguments);
                process.Start();
                // WaitForExit(3000) returns false every three seconds while the script runs, and
                // each false advances the progress bar. There is no overall timeout, so a script
                // that never exits holds the worker here.
                while (process.WaitForExit(3000) == false)
                {
                    this.ProgressBarStep();
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine(@"ERROR: Process failure");
                LOG.WriteLine(e.ToString());
            }
            finally
            {
                if ( process != null )
                {
                    process.Close();
                }
            }

            #endregion

            LOG.TraceExit(MethodInfo.GetCurrentMethod());

            return;
        }

        /// <summary>
        /// Stops MSDTC and, on anything but XP, the DllHost processes. It then removes the services
        /// listed in Constants.ServiceNames, which is a different list from the static ServiceNames
        /// above. Next it runs UnRegisterAllComObjects.bat from the install folder, and last it
        /// runs the remote-client event script. Process failures are logged and do not stop the
        /// rest of the method.
        /// </summary>
        private void UnregisterAndUninstallAll()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            UpdateStatus("");
            UpdateStatusDetail("");

            Process process = new Process();

            #region Uninstall the CalveLor Server Com objects

            // Gray area: do we really need to restart the DTC service only to stop it now?
            IU.StopService("MSDTC", false);

            // Killing DllHost.exe in Windows XP causes it to kill IIS
            // So, check to see if it is not XP and kill.
            if(GD.OperatingSystem != GlobalData.OsProduct.XP)
            {
                // On XP the DllHost processes are left running, and the comment above gives the
                // reason.
                IU.StopApp("DllHost");
            }
						
            UpdateStatus(RM.GetString("IDS_REMOVE_SERVICES"));
            // Each service is removed by name through IU.RemoveService, and its result is not
            // checked here.
            foreach (string name in Constants.ServiceNames)
            {
                UpdateStatusDetail(@"-> " + name);
                IU.RemoveService(name);
            }

            UpdateStatus(RM.GetString("IDS_RUNNING_SCRIPTS"));
            UpdateStatusDetail(@"-> UnRegisterAllComObjects");

            // run unregister batch file
            try
            {
                process.StartInfo.FileName = "CMD.EXE";
                // For D:\FF this becomes /C "D:\FF\UnRegisterAllComObjects.bat". The quotes keep
                // an install path that contains spaces together as one argument.
                process.StartInfo.Arguments = @"/C """ + GD.InstallDirectory + @"\UnRegisterAllComObjects.bat""";
                // Relative paths inside the batch file resolve against the install folder, not
                // against the installer's own current directory.
                process.StartInfo.WorkingDirectory = GD.InstallDirectory; // needed for rdocliegnt
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                LOG.WriteLine(@"Running: " + process.StartInfo.FileName + @" " + process.StartInfo.Arguments);
                process.Start();
                while (process.WaitForExit(3000) == false)
                {
                    this.ProgressBarStep();
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine(@"ERROR: Process failure");
                LOG.WriteLine(e.ToString());
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }

            #region Unregister Events For Standalone Remote Clients

            // Runs after the batch process has exited and been closed, so the two scripts never
            // run at the same time.
            UnregisterEventsForStandaloneRemoteClients();

            #endregion

            #endregion

            LOG.TraceExit(MethodInfo.GetCurrentMethod());

            return;
        }

        /// <summary>
        /// Uninstalls the packages one at a time, showing a localized detail line before each. The
        /// labels passed along with the product codes go to IU.RemoveMsiPackage. After the packages
        /// are gone, one leftover registry tree is deleted.
        /// </summary>
        private void RemoveAllMSIPackages()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            UpdateStatus(RM.GetString("IDS_REMOVE_INSTALL"));
            UpdateStatusDetail("");
            UpdateStatusDetail(RM.GetString("IDS_REMOVE_MSI_SCANNER"));
            IU.RemoveMsiPackage(GuidFireStar, "FireStar");
            UpdateStatusDetail(RM.GetString("IDS_REMOVE_MSI_CALVELOR"));
            IU.RemoveMsiPackage(GuidCalveLor, "FF");
            UpdateStatusDetail(RM.GetString("IDS_REMOVE_MSI_COPY_SERVICE"));
            IU.RemoveMsiPackage(GuidCopyService, "CS");
            UpdateStatusDetail(RM.GetString("IDS_REMOVE_MSI_FFPMAPP"));
            IU.RemoveMsiPackage(GuidPrintManagerAPP, "FFPMAPP");
            UpdateStatusDetail(RM.GetString("IDS_REMOVE_MSI_RSC"));
            IU.RemoveMsiPackage(GuidRemoteClients, "RemoteClients");

            #region Clean up orphaned vbscript control...

            // Deletes this registry tree whether or not any of the package removals above
            // succeeded.
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\Installation\UninstallList");

            #endregion

            LOG.TraceExit(MethodInfo.GetCurrentMethod());

            return;
        }

        /// <summary>
        /// Unregisters the events for Standalone Remote Clients.
        /// </summary>
        private void UnregisterEventsForStandaloneRemoteClients()
        {
            // Does nothing but log when removeeventforremote.vbs is missing. When it exists, it
            // runs the script through cmd and CScript exactly like RemoveComPlusServer. Any
            // exception is logged, so the run goes on.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            Process process = default(Process);
            process = new Process();

            try
            {
                // For D:\FF this is D:\FF\removeeventforremote.vbs. The path is built by plain
                // concatenation, so GD.InstallDirectory has to end without a trailing backslash to
                // avoid a doubled separator.
                string unregisterScript = GD.InstallDirectory + @"\removeeventforremote.vbs";

                if (File.Exists(unregisterScript))
                {
                    process = new Process();

                    process.StartInfo.FileName = "CMD.EXE";
                    process.StartInfo.Arguments = @"/C ""CScript.exe ";
                    process.StartInfo.Arguments += @"""" + unregisterScript + @""" ";
                    // Produces the same argument shape as in RemoveComPlusServer: /C "CScript.exe
                    // "<script>" "<install dir>"".
                    process.StartInfo.Arguments += @"""" + GD.InstallDirectory + @""""""; // whack above quote is intended
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    LOG.WriteLine(@"Running: " + process.StartInfo.FileName + @" " + process.StartInfo.Arguments);
                    process.Start();
                    while (process.WaitForExit(3000) == false)
                    {
                        this.ProgressBarStep();
                    }
                    process.Close();
                }
                else
                {
                    LOG.WriteLine("Not removing events for Standalone Remote Clients: {0}", unregisterScript);
                }
            }
            catch (Exception ex)
            {
                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                // mostly because we don't want to fail just because of this
                LOG.WriteLine("Exception running process: " + ex.ToString());
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Removes the IIS settings:
        /// the RMS web site or the CMS virtual directories.
        /// </summary>
        private void RemoveIISSettings()
        {
            // On XP it scans every web site and deletes the ones whose default document is
            // RepositoryServiceHome.aspx. On other systems it opens site 1 and removes the CMS and
            // CMSSearch virtual directories under its root. Each risky step has its own try, so a
            // missing site or folder is logged and the method still returns normally.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            string serverComment = string.Empty;
            string defaultDoc = string.Empty;
            Int32 wsId;

            UpdateStatus(RM.GetString("IDS_REMOVE_WEB_SITE"));
            UpdateStatusDetail("");
            // Each call resets the bar, so the ten passes made from DoWork restart the progress
            // display ten times.
            this.ProgressBarReset(500);

            if (GD.OperatingSystem == GlobalData.OsProduct.XP)
            {
                DirectoryEntry webService = null;
                try
                {
                    webService = new DirectoryEntry("IIS://localhost/W3SVC");
                    
                    // Each child gets its own try. A site that lacks a property, or whose name
                    // cannot be read, is logged, and the loop moves on to the next site.
                    foreach (DirectoryEntry mysite in webService.Children)
                    {
                        try
                        {
                            if (mysite.SchemaClassName == "IIsWebServer")
                            {
                                serverComment = mysite.InvokeGet("ServerComment").ToString();
                                LOG.WriteLine("WebSite Comment: {0}", serverComment);
                                defaultDoc = mysite.InvokeGet("DefaultDoc").ToString();

                                LOG.WriteLine("Default Doc: {0}", defaultDoc);
                                // The match ignores case, so a site whose DefaultDoc is
                                // repositoryservicehome.aspx is treated the same way.
                                if (defaultDoc.Equals("RepositoryServiceHome.aspx", StringComparison.OrdinalIgnoreCase))
                                {
                                    LOG.WriteLine("Found RMS website: {0}: {1}", mysite.Name, serverComment);
                                    // A site's Name is its numeric id. For example, "3" gives 3,
                                    // which the Delete call needs. A name that is not a number
                                    // throws a FormatException, which the per-site catch logs.
                                    wsId = Convert.ToInt32(mysite.Name, CultureInfo.InvariantCulture);
                                    mysite.Invoke("Stop");
                                    webService.Invoke("Delete", new object[2] { "IIsWebServer", wsId });
                                    // The delete is committed as soon as it is made, so sites
                                    // removed before a later failure stay removed.
                                    webService.CommitChanges();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // FxCop - Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                            LOG.WriteLine(@"INFO: " + ex.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine("Exception deleting web site: " + e.ToString());
                }
                finally
                {
                    if(webService != null)
                    {
                        // Close runs in finally, so the W3SVC entry is released even when
                        // enumeration throws.
                        webService.Close();
                    }
                }
            }
            else
            {
                DirectoryEntry defaultWebSite = null;
                DirectoryEntry vdCMS = null;
                DirectoryEntry vdCMSSearch = null;
                DirectoryEntry vdRoot = null;
                // try to get the service
                try
                {
                    // Constructing a DirectoryEntry does not connect to IIS. Connection errors
                    // surface at the first real use, which here is RefreshCache.
                    defaultWebSite = new DirectoryEntry("IIS://localhost/W3SVC/1");
                    // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                }
                catch (Exception e)
                {
                    LOG.WriteLine(@"Exception connecting to IIS server on local host: {0}", e.ToString());
                }

                // refresh the cache and schema
                try
                {
                    // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                    defaultWebSite.RefreshCache();
                }
                catch (Exception e)
                {
                    LOG.WriteLine(@"Exception refreshing IIS cache: {0}", e.ToString());
                }

                // find root virtual directory
                try
                {
                    // If binding failed, defaultWebSite or vdRoot is null and the calls below throw.
                    // Each try logs that and moves on, so the method still returns normally.
                    vdRoot = defaultWebSite.Children.Find("Root", "IIsWebVirtualDir");
                }
                // Fall through if there's a problem
                catch (DirectoryNotFoundException)
                {
                    LOG.WriteLine(@"Root Virtual Directory Directory Not Found Exception");
                }
                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                catch (Exception e)
                {
                    LOG.WriteLine(@"ERROR: Exception finding root virtual directory: {0}", e.ToString());
                }

                // delete it's CMS child virtual directory (autodetect vdir-onlys, ignore vdir-apps)
                try
                {
                    LOG.WriteLine(@"Removing CMS virtual directory.");
                    // Each removal is committed on its own, so the CMS directory stays removed
                    // even if the CMSSearch removal that follows fails.
                    vdCMS = vdRoot.Children.Find("CMS", "IIsWebVirtualDir");
                    vdRoot.Children.Remove(vdCMS);
                    vdRoot.CommitChanges();
                }
                // Fall through if there's a problem
                catch (DirectoryNotFoundException)
                {
                    LOG.WriteLine(@"CMS virtual directory Directory Not Found Exception");
                }
                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                catch (Exception e)
                {
                    LOG.WriteLine(@"ERROR: Exception deleting CMS virtual directory: {0}", e.ToString());
                }

                try
                {
                    LOG.WriteLine(@"Removing CMSSearch virtual directory.");
                    vdCMSSearch = vdRoot.Children.Find("CMSSearch", "IIsWebVirtualDir");
                    vdRoot.Children.Remove(vdCMSSearch);
                    vdRoot.CommitChanges();
                }
                // Fall through if there's a problem
                catch (DirectoryNotFoundException)
                {
                    LOG.WriteLine(@"CMSSearch virtual directory Directory Not Found Exception");
                }
                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                catch (Exception e)
                {
                    LOG.WriteLine(@"ERROR: Exception deleting CMSSearch virtual directory: {0}", e.ToString());
                }

                // Only the root directory and the site entry are closed here. Both checks allow
                // for the case where binding or Find never produced an entry.
                if (vdRoot != null)
                {
                    vdRoot.Close();
                }

                if (defaultWebSite != null)
                {
                    defaultWebSite.Close();
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());

            return;
        }

        /// <summary>
        /// Removes the share point web part.
        /// </summary>
        private void RemoveSharePointWebPart()
        {
            // Runs the same two steps once for the SharePoint 2.0 tools folder (60) and once for
            // the 3.0 tools folder (12). First, if both stsadm.exe and the packaged cab exist, it
            // runs stsadm -o deletewppack. Then, if SPRdoHelper.cab exists, it deletes it from the
            // matching LAYOUTS folder. Every failure is only logged.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            UpdateStatus("");
            UpdateStatusDetail("");

            #region SharePoint 2.0 - WSS 2.0(WebPart) - You must have Microsoft Office SharePoint Portal Server 2003 installed

            string sstsadm;
            string spWebPartCabName = "Obrefen.CalveLor.SPWebPart.cab";
            string spwebpartid = "spWebPart";
            // For D:\FF this is D:\FF\WebPart\spWebPart\Obrefen.CalveLor.SPWebPart.cab. The path
            // is only checked for existence, and stsadm receives just the file name.
            string spwebpartFile = GD.InstallDirectory + @"\WebPart\" + spwebpartid + @"\" + spWebPartCabName;
            string vpath;
            Process proces;

            // CommonProgramFiles is the machine's shared program folder, so this points at
            // stsadm.exe under its Web Server Extensions\60\BIN subfolder.
            sstsadm = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Microsoft Shared\Web Server Extensions\60\BIN\stsadm.exe";

            try
            {
                if (File.Exists(sstsadm))
                {
                    if (File.Exists(spwebpartFile))
                    {
                        UpdateStatus(RM.GetString("IDS_STATUS_REMOVE_SHAREPOINT"));
                        UpdateStatusDetail(RM.GetString("IDS_STATUS_CAB_REMOVE"));
                        // Uninstall the custom cab web part package form the web server.
                        proces = new Process();
                        proces.StartInfo.FileName = sstsadm;
                        // stsadm gets the cab file name as the package name: -o deletewppack -name
                        // Obrefen.CalveLor.SPWebPart.cab.
                        proces.StartInfo.Arguments = @"-o deletewppack";
                        proces.StartInfo.Arguments += @" -name " + spWebPartCabName;
                        proces.StartInfo.UseShellExecute = false;
                        // The working directory is the folder that holds the cab, so stsadm runs
                        // from there while it removes the package by name.
                        proces.StartInfo.WorkingDirectory = GD.InstallDirectory + @"\WebPart\" + spwebpartid;
                        proces.StartInfo.CreateNoWindow = true;
                        proces.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        LOG.WriteLine(@"Running: " + proces.StartInfo.FileName + @" " + proces.StartInfo.Arguments);
                        proces.Start();
                        while (proces.WaitForExit(3000) == false)
                        {
                            this.ProgressBarStep();
                        }
                        proces.Close();
                    }
                    else
                    {
                        LOG.WriteLine("Cannot find .cab file: {0}", spwebpartFile);
                    }
                }
                else
                {
                    LOG.WriteLine("Skipping SharePoint 2.0 uninstall.");
                }
                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
            }
            catch (Exception e)
            {
                LOG.WriteLine(@"INFO: Exception removing SharePoint WebPart: {0}", e.ToString());
            }

            // We should delete this file here...
            vpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Microsoft Shared\Web Server Extensions\60\TEMPLATE\LAYOUTS";

            try
            {
                // The delete runs even when stsadm was skipped or failed, because it sits in its
                // own try after the first one.
                String FilePath = Path.Combine(vpath, "SPRdoHelper.cab");
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine(@"Exception deleting {0}: {1}", vpath + "\\" + "SPRdoHelper.cab", e.ToString());
            }

            #endregion

            #region SharePoint 3.0

            // Same sequence as the 2.0 block, but pointing at the Web Server Extensions\12 folder.
            // The cab test reuses spwebpartFile, which is unchanged.
            sstsadm = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Microsoft Shared\Web Server Extensions\12\BIN\stsadm.exe";

            try
            {
                if (File.Exists(sstsadm))
                {
                    if (File.Exists(spwebpartFile))
                    {
                        UpdateStatus(RM.GetString("IDS_STATUS_REMOVE_SHAREPOINT"));
                        UpdateStatusDetail(RM.GetString("IDS_STATUS_CAB_REMOVE"));
                        // Uninstall the custom cab web part package form the web server.
                        proces = new Process();
                        proces.StartInfo.FileName = sstsadm;
                        proces.StartInfo.Arguments = @"-o deletewppack";
                        proces.StartInfo.Arguments += @" -name " + spWebPartCabName;
                        proces.StartInfo.UseShellExecute = false;
                        proces.StartInfo.WorkingDirectory = GD.InstallDirectory + @"\WebPart\" + spwebpartid;
                        proces.StartInfo.CreateNoWindow = true;
                        proces.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        LOG.WriteLine(@"Running: " + proces.StartInfo.FileName + @" " + proces.StartInfo.Arguments);
                        proces.Start();
                        while (proces.WaitForExit(3000) == false)
                        {
                            this.ProgressBarStep();
                        }
                        proces.Close();
                    }
                    else
                    {
                        LOG.WriteLine("Cannot find .cab file: {0}", spwebpartFile);
                    }
                }
                else
                {
                    LOG.WriteLine("Skipping SharePoint 3.0 uninstall.");
                }
                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
            }
            catch (Exception e)
            {
                LOG.WriteLine(@"INFO: Exception removing SharePoint WebPart: {0}", e.ToString());
            }

            // We should delete this file here...
            vpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Microsoft Shared\Web Server Extensions\12\TEMPLATE\LAYOUTS";

            try
            {
	            String FilePath = Path.Combine(vpath, "SPRdoHelper.cab");
	            if (File.Exists(FilePath))
	            {
	                File.Delete(FilePath);
	            }
            }
            catch (Exception e)
            {
                LOG.WriteLine(@"Exception deleting {0}: {1}", vpath + "\\" + "SPRdoHelper.cab", e.ToString());
            }

            #endregion

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// On XP it looks through the FTP service's sites for one whose ServerComment matches the
        /// localized FTP site name. The first match is stopped, removed and committed. Outside XP
        /// the method binds the FTP root and removes nothing. Every exception, including a missing
        /// FTP service, is logged and swallowed.
        /// </summary>
        public void RemoveFtpSite()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            UpdateStatus(RM.GetString("IDS_REMOVE_FTP_SITE"));
            UpdateStatusDetail("");
            // The site name comes from InstallerSupport.RM, not from the page's own RM field.
            string ftpSiteName = InstallerSupport.RM.GetString("IDS_FTP_SITE_NAME");
            try
            {
                DirectoryEntry ftpRoot = new DirectoryEntry("IIS://localhost/MSFTPSVC");

                if (GD.OperatingSystem == GlobalData.OsProduct.XP)
                {
                    DirectoryEntry ftpSite = null;
                    foreach (DirectoryEntry siteFTP in ftpRoot.Children)
                    {
                        if (siteFTP.SchemaClassName == "IIsFtpServer")
                        {
                            string siteComment = (string)siteFTP.Properties["ServerComment"].Value;
                            // what is site name from install
                            if (string.Compare(siteComment, ftpSiteName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                ftpSite = siteFTP;
                                // Stops at the first match, so at most one FTP site is removed per
                                // call.
                                break;
                            }
                        }
                    }

                    // Delete FTP Server
                    if (ftpSite != null)
                    {
                        ftpSite.Invoke("Stop", null);
                        ftpRoot.Children.Remove(ftpSite);
                        ftpRoot.CommitChanges();
                    }
                }

                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception removing FTP site: " + e.ToString());
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());

            return;
        }

        #region Remove VDI
        /// <summary>
        /// If the install folder still contains uninstall.exe, it runs it with /S and a log path
        /// inside the install folder. For D:\FF the arguments are /S "D:\FF\install.log", and the
        /// working directory is D:\FF. Without uninstall.exe the method only traces.
        /// </summary>
        private void RemoveVDI()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            if (File.Exists(GD.InstallDirectory + @"\uninstall.exe"))
            {
                LOG.WriteLine(@"Removing VDI using uninstall.exe...");
                IU.RunCommand(@""""+GD.InstallDirectory+@"\uninstall.exe""", @"/S """+GD.InstallDirectory+@"\install.log""", GD.InstallDirectory);
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #endregion
        #region Remove Environment Variables

        /// <summary>
        /// Setting a variable to an empty string deletes it. Machine-level changes go to the
        /// registry and need administrator rights. Each variable has its own try, so a failure on
        /// one does not keep the others from being removed.
        /// </summary>
        private void RemoveEnvironmentVariables()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            #region SP_..., XE_..., XT_... (Machine)
            try
            {
                Environment.SetEnvironmentVariable("SP_RELEASE", "", EnvironmentVariableTarget.Machine);
            }
            catch (Exception e)
            {
                LOG.WriteLine("SP_RELEASE: " + e.ToString());
            }

            try
            {
                Environment.SetEnvironmentVariable("SP_TEMP", "", EnvironmentVariableTarget.Machine);
            }
            catch (Exception e)
            {
                LOG.WriteLine("SP_TEMP: " + e.ToString());
            }

            try
            {
                Environment.SetEnvironmentVariable("XE_DATA_PATH", "", EnvironmentVariableTarget.Machine);
            }
            catch (Exception e)
            {
                LOG.WriteLine("XE_DATA_PATH: " + e.ToString());
            }

            try
            {
                Environment.SetEnvironmentVariable("XT_RELEASE", "", EnvironmentVariableTarget.Machine);
            }
            catch (Exception e)
            {
                LOG.WriteLine(e.ToString());
            }
            #endregion

            #region PATH (Machine)
            try
            {
                //remove the path variable from path variable list
                string path = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);
                // An empty or missing PATH is logged and left alone, which avoids writing an empty
                // value back.
                if (string.IsNullOrEmpty(path) == true)
                {
                    LOG.WriteLine(@"PATH.Machine: No machine path.");
                }
                else
                {
                    // Replaces the machine PATH with the string IU.RemoveDupPathsAndStrip builds
                    // from the current value and the install folder.
                    Environment.SetEnvironmentVariable("PATH", IU.RemoveDupPathsAndStrip(path, GD.InstallDirectory), EnvironmentVariableTarget.Machine);
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("PATH.Machine: " + e.ToString());
            }
            #endregion

            #region PATH (User)
            try
            {
                // PATH(User)
                string path = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User);
                if (string.IsNullOrEmpty(path) == true)
                {
                    LOG.WriteLine(@"PATH.User: No user path.");
                }
                else
                {
                    // Same treatment as the machine PATH, applied to the PATH of the user the
                    // installer is running as.
                    Environment.SetEnvironmentVariable("PATH", IU.RemoveDupPathsAndStrip(path, GD.InstallDirectory), EnvironmentVariableTarget.User);
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("PATH.User: " + e.ToString());
            }

            #endregion

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region Remote Authorization Service
        /// <summary>
        /// Only acts when the authorization service folder exists. It runs every Uninstall*.exe
        /// found anywhere below that folder with -i silent. One try wraps the whole search and
        /// loop, so an exception from a search or a run skips the uninstallers not yet run and is
        /// logged.
        /// </summary>
        private void RemoveAuthorizationService()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            if (Directory.Exists(GD.AuthorizationServiceInstallDirectory) == true)
            {
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(GD.AuthorizationServiceInstallDirectory);

                    // SearchOption.AllDirectories makes the search recursive. For example, both
                    // <dir>\Uninstall.exe and <dir>\sub\UninstallAgent.exe match.
                    FileInfo[] uninstallers = dir.GetFiles("Uninstall*.exe", SearchOption.AllDirectories);
                    foreach (FileInfo info in uninstallers)
                    {
                        IU.RunCommand(info.FullName, "-i silent");
                    }
                    // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                }
                catch (Exception e)
                {
                    LOG.WriteLine(e.ToString());
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #endregion
        #region Application Event Handlers

        private void LegacyCleaner60_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Refuses every cancel request while this page is active, so the wizard cannot be
            // cancelled in the middle of a removal.
            e.Cancel = true;

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Sets the banner texts and the animation once, when the page loads. The as cast hands
        /// null to LoadAnimation if the resource is missing or is not an Image.
        /// </summary>
        private void LegacyCleaner60_Load(object sender, EventArgs e)
        {
            Banner.Title = RM.GetString("IDS_LEGACYCLEANER_TITLE");
            Banner.Subtitle = RM.GetString("IDS_LEGACYCLEANER_SUBTITLE");

            // Load the animation image
            LoadAnimation(InstallerSupport.RM.GetObject("defaultAnimation") as Image);
        }

        #endregion

        #region Backup
        /// <summary>
        /// Backups the user data.
        /// </summary>
        /// <returns>Int32 - 0, or 1620 when the upgrade backup directory cannot be created</returns>
        private Int32 BackupUserData()
        {
            // Copies the named folders, then the matching files, then the contents of .con
            // folders, and finally the settings files into a separate upgrade subfolder. Only a
            // failure to create that subfolder returns Failed. Other copy results and copy errors
            // are logged or ignored, so the removal goes on without them. It also saves a registry
            // value in GD before the removal steps can delete it.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            LOG.WriteLine("Source Dir: {0}; Backup Dir {1}.", GD.InstallDirectory, calveLorBackupDir);

            int RetValue = StatusCode.Success;

            #region directories
            // These folders are relative to the install folder and are copied to the same names
            // under calveLorBackupDir. For example, D:\FF\Cabinets goes to
            // D:\CalveLorBackup\Cabinets.
            string[] directories =
			{
				"Cabinets",
				"Scan Directory",
				"Shared Files",
                "Label Files",
				"Converted Jobs",
				"Template",
				"Process Manager",
                "EZTemplates"
			};

            foreach (string d in directories)
            {
                // This text is only shown to the user. The copy itself builds its paths with
                // Path.Combine on the next line.
                UpdateStatusDetail(GD.InstallDirectory + d);
                IU.CopyDirectoryTree(System.IO.Path.Combine(GD.InstallDirectory, d), Path.Combine(calveLorBackupDir, d));
            }
            #endregion
			#region files

            string[] files =
			{
				"*.scr", "*.scs",
				"*.rdo", "*.rdt", "*.txt", "*.log",
				"*.ptf", "*.pdf", "*.xml", "*.xmp", "*.fet",
			};

            foreach (string f in files)
            {
                UpdateStatusDetail(GD.InstallDirectory + @": " + f);
                // Each pattern is a separate pass of IU.CopyDirectoryTree from the install folder
                // to the backup root, with the pattern as the file filter.
                IU.CopyDirectoryTree(GD.InstallDirectory, calveLorBackupDir, f);
            }

            #endregion
            #region .rdt and .rdo folders

            // Its bool result does not change RetValue. An exception from GetDirectories inside it
            // is not caught here and would end DoWork through e.Error.
            CopyRdtRdoFolders(new DirectoryInfo(GD.InstallDirectory), new DirectoryInfo(calveLorBackupDir));

            #endregion
			#region .\UpgradeBackup

            // Settings files go to a separate subfolder named by GD.UpgradeBackupDirectoryName,
            // for example D:\CalveLorBackup\<name>\RMSClient.properties.
            string upgradeBackupDir = Path.Combine(calveLorBackupDir, GD.UpgradeBackupDirectoryName);
            try
            {
                // Creates calveLorBackupDir as well if it is still missing, and does nothing if
                // both folders exist. This is the one call whose failure makes BackupUserData
                // return Failed.
                Directory.CreateDirectory(upgradeBackupDir);

                #region RMSServerList.properties
                try
                {
                    string propertiesv6 = GD.InstallDirectory + @"\RMSServerList.properties";
                    if (File.Exists(propertiesv6))
                    {
                        // File.Copy without the overwrite flag throws if the target already
                        // exists, for example from an earlier run. The catch logs that, and the
                        // backup goes on.
                        File.Copy(propertiesv6, upgradeBackupDir + @"\RMSServerList.properties");
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine(@"ERROR: Exception backing up RMSServerList.properties: {0}", e.ToString());
                }

                #endregion
                #region RMSClient.properties
                try
                {
                    string properties = GD.InstallDirectory + @"\RMSClient.properties";
                    if (File.Exists(properties))
                    {
                        File.Copy(properties, upgradeBackupDir + @"\RMSClient.properties");
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine(@"ERROR: Exception backing up RMSClient.properties: {0}", e.ToString());
                }
                #endregion
                #region rms\config\RmsConfig.xml
                try
                {
                    string subDirectory = @"\rms\config";
                    string file = "RmsConfig.xml";
                    // For D:\FF this copies D:\FF\rms\config\RmsConfig.xml to <backup>\<upgrade
                    // dir>\rms\config\RmsConfig.xml. The subfolder is created first because
                    // File.Copy does not create folders.
                    if (File.Exists(GD.InstallDirectory + subDirectory + @"\" + file))
                    {
                        Directory.CreateDirectory(upgradeBackupDir + subDirectory);
                        File.Copy(GD.InstallDirectory + subDirectory + @"\" + file, upgradeBackupDir + subDirectory + @"\" + file);
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine(@"ERROR: Exception backing up rms\config\RmsConfig.xml file: {0}", e.ToString());
                }


                #endregion
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"Exception creating upgrade backup directory: {0}", ex.ToString());
                RetValue = StatusCode.Failed;
            }
            #endregion
            #region ClientNewRepository
            // The value is read here, before RemoveAllMSIPackages and the registry cleanup run,
            // and kept in GD for the steps that follow this page.
            GD.PreviousClientNewRepositoryValue = (String)IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "ClientNewRepository", null);
            #endregion

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return RetValue;
        }
        #endregion
        #region Restore
        /// <summary>
        /// Restore User Data 
        /// </summary>
        private void RestoreUserData()
        {
            // Copies the entire backup tree into the install folder. The backup is deleted only
            // when the copy reports true, so a failed copy leaves it on disk. The upgrade
            // subfolder comes back too: with D:\FF and D:\CalveLorBackup, the file
            // D:\CalveLorBackup\<name>\RMSClient.properties ends up at
            // D:\FF\<name>\RMSClient.properties.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Restore the backup directory
            try
            {
                // Thanks to && short-circuiting, the copy is not attempted when the backup folder
                // does not exist.
                if (Directory.Exists(calveLorBackupDir) == true &&
                    IU.CopyDirectoryTree(calveLorBackupDir, GD.InstallDirectory) == true)
                {
                    IU.RemoveDirectoryTree(calveLorBackupDir);
                }
                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
            }
            catch (Exception e)
            {
                LOG.WriteLine("WARNING: Exception restoring CalveLor backup dir.");
                LOG.WriteLine(e.ToString());
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());

            return;
        }
        #endregion
        #region CopyRdtRdoFolders
        /// <summary>
        /// This function will copy non empty .con folders resident in CalveLor install folders.
        /// </summary>
        /// <param name="source">The source directory.</param>
        /// <param name="destination">The destination.</param>
        /// <returns>bool</returns>
        private bool CopyRdtRdoFolders(DirectoryInfo source, DirectoryInfo destination)
        {
            // This walks the whole tree below source and mirrors relative paths under destination.
            // Files are copied only from folders whose name ends in .con, so
            // D:\FF\Jobs\a.con\x.rdo goes to D:\CalveLorBackup\Jobs\a.con\x.rdo.
            bool success = true;
            // Check for .con directory
            if (string.Compare(source.Extension, ".con", StringComparison.OrdinalIgnoreCase) == 0)
            {
                FileInfo[] fileList;

                try { fileList = source.GetFiles(); }
                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                catch (Exception e)
                {
                    LOG.WriteLine("ERROR in file copy source. ");
                    LOG.WriteLine("Exception Message: " + e.Message);
                    LOG.WriteLine(e.ToString());
                    return (false);
                }

                try
                {
                    // The destination is created only when the .con folder holds files, so empty
                    // .con folders are not recreated in the backup.
                    if (fileList.Length > 0 && destination.Exists == false)
                        destination.Create();
                }
                // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                catch (Exception e)
                {
                    LOG.WriteLine("ERROR in creating destination folder. ");
                    LOG.WriteLine("Exception Message: " + e.Message);
                    LOG.WriteLine(e.ToString());
                    return (false);
                }

                foreach (FileInfo fi in fileList)
                {
                    // Overwrite is true, so a file already in the backup, for example one copied
                    // by an earlier pattern pass, is replaced. A failed copy is logged, and the
                    // remaining files are still copied.
                    try { fi.CopyTo(Path.Combine(destination.FullName, fi.Name), true); }
                    // Silence the warning: FxCop - CA1031 - DoNotCatchGeneralExceptionTypes
                    catch (Exception e)
                    {
                        success = false;
                        LOG.WriteLine(@"File copy error for: {0}", fi.Name);
                        LOG.WriteLine("Exception Message: " + e.Message);
                    }
                }
            }
            // Recursion descends into every subfolder, .con or not, building the matching
            // destination path as it goes. GetDirectories is outside any try, so an error listing
            // subfolders escapes to the caller.
            DirectoryInfo[] dirs = source.GetDirectories();
            foreach (DirectoryInfo d in dirs)
            {
                string rdPath = Path.Combine(destination.FullName, d.Name);
                // A false from any subtree makes the whole call return false. The walk still
                // finishes all the other subfolders.
                if (!CopyRdtRdoFolders(d, new DirectoryInfo(rdPath)))
                    success = false;
            }
            return (success);
        }
        #endregion
        #endregion

        #region Message Queue Methods
        /// <summary>
        /// Deletes four private message queues on the local machine, using the .\private$\name path
        /// form. Nothing here checks the results.
        /// </summary>
        public void DeleteOnDemandConversionMessageQueues()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            IU.DeleteQueue(@".\private$\conversionspending");
            IU.DeleteQueue(@".\private$\conversionsprocessing");
            IU.DeleteQueue(@".\private$\conversionscomplete");
            IU.DeleteQueue(@".\private$\conversionsscheduled");
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region Additional Methods

        /// <summary>
        /// Runs DBInstaller.exe from the installer's own folder and returns its exit code. The
        /// command line carries the database mode, log settings and installation paths. Unlike the
        /// other steps, exceptions are logged and then rethrown to the caller.
        /// </summary>
        public Int32 RemoveDatabase()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            Int32 RetValue = 0;

            UpdateStatus(RM.GetString("IDS_STATUS_DATABASE_REMOVE"));
            UpdateStatusDetail("");

            LOG.WriteLine("");
            LOG.SeparatorLine();
            LOG.WriteLine("****** Start Database Remove ******");
            LOG.WriteLine("Expected log name: " + LOG.CreateALogName("Database.Remove"));

            Process process = null;
            try
            {
                StringBuilder cmdLine = new StringBuilder();
                // The mode enum is passed as its integer value. For example, a mode whose value is
                // 2 gives -Remove=2.
                cmdLine.Append(" -Remove=" + ((int)GD.DatabaseConfigurationMode).ToString());
                cmdLine.Append(" -lf=Database.Remove");

                // The log time prefix is passed as a tick count, so the child process can build
                // log names that match the ones LOG uses.
                cmdLine.Append(@" -lt=""" + LOG.TimePrefix.Ticks.ToString() + @"""");

                cmdLine.Append(@" -ts=""" + GD.StagingArea + @"""");
                cmdLine.Append(@" -pv=""" + GD.PreviousVersion + @"""");
                cmdLine.Append(@" -pa=""" + GD.ProcessManagerAdminAccountName + @"""");
                cmdLine.Append(@" -fi=""" + GD.InstallDirectory + @"""");

                process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.FileName = "DBInstaller.exe";
                // Silence the warning:
                // FxCop - CA1820: Test for empty strings using string length
                // Assignment, not a test
                process.StartInfo.Arguments = cmdLine.ToString();
                // The working directory is the folder of the running installer assembly, not the
                // install folder.
                process.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;

                LOG.WriteLine("StartInfo.FileName: " + process.StartInfo.FileName);
                LOG.WriteLine("StartInfo.Arguments: " + process.StartInfo.Arguments);
                LOG.WriteLine("StartInfo.WorkingDirectory: " + process.StartInfo.WorkingDirectory);
                LOG.WriteLine("Starting...");
                process.Start();
                while (process.WaitForExit(3000) == false)
                {
                    this.ProgressBarStep();
                }
                // ExitCode is read only after the wait loop has seen the process exit, and it
                // becomes the method's return value unchanged.
                RetValue = process.ExitCode;
                LOG.WriteLine("Finished. ExitCode: " + process.ExitCode);
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception when running command.");
                LOG.WriteLine(e.ToString());
                // throw without an argument rethrows the same exception with its original stack
                // trace. The finally block still closes the process handle.
                throw;
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }

            LOG.WriteLine("******* End Database removal *******");
            LOG.SeparatorLine();
            LOG.WriteLine("");

            LOG.TraceExit(MethodInfo.GetCurrentMethod());

            return RetValue;
        }

        #endregion // Additional Methods

        #region Windows Form Designer generated code

        /// <summary>
        /// The components container is disposed only on an explicit dispose and only when it is not
        /// null. Base cleanup always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.LegacyCleaner60Worker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // LegacyCleaner60Worker
            // 
            this.LegacyCleaner60Worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.LegacyCleaner60Worker_DoWork);
            this.LegacyCleaner60Worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.LegacyCleaner60Worker_RunWorkerCompleted);
            // 
            // LegacyCleaner60
            // 
            this.Name = "LegacyCleaner60";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.LegacyCleaner60_QueryCancel);
            this.Load += new System.EventHandler(this.LegacyCleaner60_Load);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.LegacyCleaner60_SetActive);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
