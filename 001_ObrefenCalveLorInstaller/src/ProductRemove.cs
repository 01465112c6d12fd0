/*
 * Removes the installed product from the machine as one page of a setup wizard. When the page
 * becomes active it asks for confirmation in Uninstall mode, then starts a BackgroundWorker whose
 * DoWork runs a fixed sequence of stop, unregister, uninstall and delete steps chosen by
 * GD.InstallationMode; modes other than Uninstall, Reinstall and Abort pass the page without
 * removing anything. Most steps catch and log their own exceptions so the sequence goes on, while
 * RemoveDatabase rethrows and ends the run. Many steps run external tools and add one progress
 * step for every three seconds a tool keeps running. RunWorkerCompleted turns the outcome into a
 * status code, and FinalizeWork, on the UI thread, records it in StatusCode.Instance and GD,
 * queues RunOnce cleanup and moves the wizard on.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.DirectoryServices;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.EnterpriseServices;
using System.Reflection;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;

using System.IO;
using Microsoft.Win32;

using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer.Support;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// A wizard page whose removal work runs on a background thread. The page thread only prompts,
    /// starts the worker and reacts to its completion.
    /// </summary>
    public class ProductRemove : WizardConfigurePage
    {

        /// <summary>
        /// These references are copied from the Program and GlobalData statics when the page is
        /// constructed, so this page shares the same log, utilities, resources and GD object as the
        /// rest of the installer. GD carries the mode, paths and flags that DoWork and its steps
        /// read, and DoWork also writes the install directory into it.
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private UserGroup UG = Program.UG;
        private readonly System.Resources.ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;

        /// <summary>
        /// Created and wired in InitializeComponent. SetActive starts it, DoWork runs the removal
        /// off the UI thread, and RunWorkerCompleted receives the int that DoWork stores in
        /// e.Result.
        /// </summary>
        private System.ComponentModel.BackgroundWorker ProductRemoveWorker;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The constructor only builds the designer components. Removal starts when the wizard
        /// raises SetActive, not here.
        /// </summary>
        public ProductRemove()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Converts the worker outcome into one int status and hands it to FinalizeWork on the
        /// control's thread.
        /// </summary>
        private void ProductRemoveWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int finalResult = 0;
            // The order of the checks matters. Reading e.Result throws when the run was cancelled
            // or ended with an exception, so those two cases are tested before Result is touched.
            if (e.Cancelled) 
            {
                finalResult = StatusCode.Canceled;
                LOG.WriteLine("RunWorkerCompleted: Cancelled");
            }
            else if(e.Error != null) 
            {
                // An exception that escapes DoWork lands here and becomes Failed. RemoveDatabase's
                // rethrow is one such exception. The log receives the short message first and then
                // the full text with the stack.
                finalResult = StatusCode.Failed;
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.ToString());
            }
            else 
            {
                // The cast holds because DoWork stores an int. result is never reassigned there,
                // so a normal return brings StatusCode.Success.
                finalResult = (int) e.Result;
                LOG.WriteLine("RunWorkerCompleted: Result: " + e.Result.ToString());
            }

            // FinalizeWork changes wizard buttons and pages, so it must run on the thread that
            // owns this control. When the event already arrives on that thread it is called
            // directly. Otherwise BeginInvoke queues it there and returns without waiting.
            if (!this.InvokeRequired)
            {
                // managed thread
                this.FinalizeWork(finalResult);
            }
            else
            {
                // appdomain thread
                FinalizeWorkDelegate d = new FinalizeWorkDelegate(this.FinalizeWork);
                this.BeginInvoke(d, new object[] { finalResult });
            }
        }

        /// <summary>
        /// Matches FinalizeWork's signature so it can be passed to BeginInvoke. The object array
        /// given there carries the single int argument.
        /// </summary>
        private delegate void FinalizeWorkDelegate(int result);

        /// <summary>
        /// Maps the status into StatusCode.Instance and GD, then chooses where the wizard goes
        /// next. It is the only place the worker's result affects the UI.
        /// </summary>
        private void FinalizeWork(int result)
        {
            // The case labels are StatusCode constants. Any other integer falls to the default
            // branch and is treated as a failure.
            switch (result)
            {
                case StatusCode.Success:
                    {
                        // RebootRequired is set on success and on both failure branches. It stays
                        // as it was only when the outcome is Canceled.
                        StatusCode.Instance.Code = StatusCode.Success;
                        GD.RebootRequired = true;

                        // Write Command To Remove Fixed Dir And InstallerFiles 
                        // On Reboot
                        StringBuilder ArgumentString =
                            new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));

                        // Reinstall leaves the installer files directory in place. The other modes
                        // have cmd.exe delete it the next time Windows processes RunOnce. With
                        // ComSpec C:\Windows\system32\cmd.exe and the directory D:\Inst, the value
                        // is: C:\Windows\system32\cmd.exe  /C RMDIR /S /Q  "D:\Inst".
                        if (GD.InstallationMode != GlobalData.InstallMode.Reinstall) 
                        {
                            ArgumentString.Append("  /C RMDIR /S /Q  ");
                            ArgumentString.Append("\"" + GD.InstallerFilesDirectory + "\"");
                            // The value name differs from ProductInstall, which
                            // RemoveRunOnceRegistry deletes, and from the directory-removal value
                            // that RemoveCleanFiles writes. Each RunOnce entry therefore stands on
                            // its own.
                            IU.RegistrySetValue(
                                InstallerUtils.HKey.LocalMachine,
                                @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce",
                                "RemoveInstallerFixedFiles",
                                ArgumentString.ToString());
                        }

                        // SetActive disabled every button before the worker started. They are
                        // turned back on here, before the Abort and non-Abort paths split.
                        EnableAllWizardButtons(true); 
                        // An Abort run ends with code 1620 and goes straight to Finish even when
                        // every step succeeded. Every other mode advances with Next.
                        if (GD.InstallationMode == GlobalData.InstallMode.Abort) 
                        {
                            StatusCode.Instance.Code = StatusCode.Failed;
                            SetActivePage("Finish");
                        }
                        else 
                        {
                            // PressButton simulates a click on Next, so a successful run moves on
                            // without any user input.
                            PressButton(WizardButtons.Next);
                        }
                        

                        break;
                    }
                // Reached through the Cancelled branch of RunWorkerCompleted. The buttons are
                // re-enabled and the wizard jumps straight to Finish.
                case StatusCode.Canceled://User Cancelled
                    {
                        StatusCode.Instance.Code = StatusCode.Canceled;
                        EnableAllWizardButtons(true); 
                        SetActivePage("Finish");
                        break;
                    }
                // Both an exception from DoWork and an explicit Failed code end here. The wizard
                // skips directly to Finish with a reboot requested.
                case StatusCode.Failed:
                    {
                        StatusCode.Instance.Code = StatusCode.Failed;
                        GD.RebootRequired = true;
                        SetActivePage("Finish");
                        break;
                    }
                // Any unexpected code is recorded as Failed together with a fixed message, which
                // is also written to the log, and the wizard goes to Finish.
                default:
                    {
                        StatusCode.Instance.Code = StatusCode.Failed;
                        StatusCode.Instance.Message = "Invalid Return Code, Send Log To Development For Analysis.";
                        LOG.WriteLine(StatusCode.Instance.Message);
                        GD.RebootRequired = true;
                        SetActivePage("Finish");
                        break;
                    }
            }
        }

        /// <summary>
        /// Handle the SetActive event, to start our worker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductRemove_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs when the wizard shows this page. The handler decides whether to prompt, start
            // the worker or skip the page.
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // The button set is declared first and then disabled as a whole, so nothing is
            // clickable while the prompt or the worker runs. FinalizeWork or the skip branch below
            // enables the buttons again.
            SetWizardButtons(WizardButtons.Back | WizardButtons.Finish | WizardButtons.Cancel);
            EnableAllWizardButtons(false);
            this.Cursor = Cursors.WaitCursor;
            // Only a full removal asks for confirmation. Reinstall and Abort start the worker without
            // a prompt.
            if (GD.InstallationMode == GlobalData.InstallMode.Uninstall)
            {
                // No is the starting value, and Button2 (No) is the default button in both
                // prompts. Pressing Enter therefore declines the removal.
                DialogResult result = DialogResult.No;
                if (GD.IsAExpressConfig) 
                {
                    // {0} receives the EZTemplates folder and {1} the install directory. For D:\FF
                    // these are D:\FF\EZTemplates and D:\FF. GD.InstallDirectory here is the value
                    // held before the page opened, and DoWork later reads it again from the
                    // registry.
                    string messageString = string.Format(CultureInfo.InvariantCulture,
                                Properties.Resources.IDS_REMOVE_EXPRESS_DATAWARNING,
                                Path.Combine(GD.InstallDirectory, "EZTemplates"),
                                GD.InstallDirectory);
                    result = MessageBox.Show(
                        this,
                        messageString,
                        GD.ProductInstallerName,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2);
                }
                else 
                {
                    result = MessageBox.Show(
                        this,
                        RM.GetString("IDS_REMOVE_QUESTION"),
                        GD.ProductInstallerName,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2);
                }
                // On this path the worker never starts. The page sets Canceled itself and jumps to
                // Finish without going through FinalizeWork.
                if (result == DialogResult.No)
                {
                    // Removal confirmation was canceled by the user
                    LOG.WriteLine("User selected NO to remove product.");
                    StatusCode.Instance.Code = StatusCode.Canceled;
                    SetActivePage("Finish");
                    LOG.WriteLine("Early Exit #1");
                    LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
                    return; // early exit
                }
                else
                {
                    LOG.WriteLine("User selected YES to remove product.");
                }
            }

            // This is where we start the remove.
            if (GD.InstallationMode == GlobalData.InstallMode.Uninstall ||
                GD.InstallationMode == GlobalData.InstallMode.Reinstall ||
                GD.InstallationMode == GlobalData.InstallMode.Abort)
            {
                // Only Uninstall, Reinstall and Abort reach the worker, and the mode is logged so
                // the log shows which sequence DoWork will run.
                LOG.WriteLine("Starting uninstall. InstallationMode is {0}", GD.InstallationMode);
                try
                {
                    // RunWorkerAsync throws InvalidOperationException if the worker is already
                    // busy. That case is logged and recorded as a failed Abort.
                    this.ProductRemoveWorker.RunWorkerAsync();
                }
                catch (InvalidOperationException ex)
                {
                    LOG.WriteLine(ex.ToString());
                    StatusCode.Instance.Code = StatusCode.Failed;
                    // The mode stored in GD is changed to Abort, and any later reader of
                    // GD.InstallationMode sees that value instead of the one the run began with.
                    GD.InstallationMode = GlobalData.InstallMode.Abort;
                    SetActivePage("Finish");
                }
            }
            else
            {
                // Modes other than Uninstall, Reinstall and Abort pass this page by pressing
                // Next.
                LOG.WriteLine("***** Skipping Product Remove page");
                // For every other mode nothing is removed. The buttons are enabled again, the wait
                // cursor is cleared, and Next is pressed programmatically so the page is passed
                // over.
                EnableAllWizardButtons(true);
                this.Cursor = Cursors.Default;
                PressButton(WizardButtons.Next);
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. It picks one of two step sequences by
        /// GD.InstallationMode and calls the steps in a fixed order. Nothing runs for modes other
        /// than Uninstall, Abort and Reinstall, although SetActive never starts the worker for
        /// those modes.
        /// </summary>
        private void ProductRemoveWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // No step below changes result, so a normal return reports Success. A failure reaches
            // RunWorkerCompleted only when an exception leaves one of the steps.
            int result = StatusCode.Success;

            // The install directory is reloaded from the registry before any step runs, and every
            // later step builds its paths from GD.InstallDirectory. The read has to come before
            // FinalRegistryCleanUp, because that method deletes the registry tree holding this
            // value.
            GD.InstallDirectory = 
                (string)IU.RegistryGetValue(
                InstallerUtils.HKey.LocalMachine,
                @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                "A_XDODDIR");

            LOG.WriteLine("Removing from Installation Directory: " + GD.InstallDirectory);

            // Status and detail text are cleared, so nothing left from an earlier page is shown
            // while the first step starts.
            UpdateStatus("");
            UpdateStatusDetail("");

            // int ProgressBar steps
            ProgressBarReset(3000); 

            // The schema tool runs before anything is stopped or deleted, while
            // CalveLorPropSchema.exe is still in the install directory. Abort and Reinstall skip it.
            if (GD.InstallationMode == GlobalData.InstallMode.Uninstall)
            {
                UnregisterSchemas();
            }

            // Uninstall and Abort run the same sequence, and its order matters.
            // RemoveComPlusServer starts MSDTC and UnregisterAndUninstallAll stops it again.
            // RemoveSharePointWebPart acts only while its .cab is still under the install
            // directory, so it comes before RemoveCleanFiles. RevokeUserRights looks the account
            // up by name, so it comes before DeleteUserAccounts.
            if (GD.InstallationMode == GlobalData.InstallMode.Uninstall ||
                GD.InstallationMode == GlobalData.InstallMode.Abort)
            {
                // Stop Applications and Services
                StopApplicationsAndServices();

                // Remove MSI Packages.
                RemoveComPlusServer();

                UnregisterAndUninstallAll();

                RemoveSharePointWebPart();

                // Checks for uninstall.exe inside the install directory, so it has to run before
                // RemoveCleanFiles deletes that directory. If it ran after the deletion, it would
                // find nothing and do nothing.
                RemoveVDI();
                
                RemoveAllMSIPackages();

                // Both database steps depend on flags read from GD. The CMS instance and the
                // product database are each removed only when their own flag is true.
                if (GD.CmsRemoveDatabase) 
                {
                    CMSRemoveDatabase();
                }

                // PATH entries are stripped using GD.InstallDirectory, which at this point still
                // holds the value read from the registry at the start.
                RemoveEnvironmentVariables();

                // Remove remaining web site settings
                for (int i = 0; i < 10; i++)
                {
                    // Each pass resets the progress bar to 500 steps, replacing the 3000-step
                    // range set at the start, and scans the web sites again. A pass that finds
                    // nothing to remove only writes to the log.
                    RemoveIISSettings();
                }

                RemoveFtpSite();

                if (GD.RemoveDatabase) 
                {
                    // Any failure in RemoveDatabase is rethrown, which ends DoWork here and skips
                    // every later step. Its returned exit code is not read.
                    RemoveDatabase();
                }

                // remove authorization service.
                RemoveAuthorizationService();

                // Delete ODC message queues
                IU.DeleteOnDemandConversionMessageQueues();
                // The final-clean status text stays visible through the registry and file steps
                // that follow, because those steps set no status of their own. RevokeUserRights is
                // the next step that changes it.
                UpdateStatus(RM.GetString("IDS_REMOVE_FINAL_CLEAN"));
                UpdateStatusDetail("");

                // Final File Cleanup
                RemoveRunOnceRegistry();
                // Runs after RemoveRunOnceRegistry and before RemoveCleanFiles. It deletes the
                // registry tree that held the install directory value, which does not matter here
                // because GD already holds that value.
                FinalRegistryCleanUp();
                RemoveCleanFiles();
                IU.DeleteTempDirectories();

                //Final Clean Up
                RevokeUserRights();
                DeleteUserAccounts();
                // The uninstall entry is removed last. A run that throws earlier therefore leaves
                // the entry in place.
                DeleteArpEntry();

            }
            else if (GD.InstallationMode == GlobalData.InstallMode.Reinstall)
            {
                // The backup runs first, while the settings files are still on disk. Reinstall does
                // only part of the removal. It skips VDI, both databases, environment variables,
                // the authorization service, message queues, file, registry and account cleanup,
                // and the uninstall entry.
                BackupReinstallStuff();

                // Stop Applications and Services
                StopApplicationsAndServices();

                // Remove MSI Packages.
                RemoveComPlusServer();
                UnregisterAndUninstallAll();
                // Reinstall does not call RemoveVDI or RemoveCleanFiles, so uninstall.exe and the
                // rest of the install directory stay on disk in this mode.
                RemoveSharePointWebPart();

                RemoveAllMSIPackages();

                // Remove remaining web site settings
                for (int i = 0; i < 10; i++)
                {
                    RemoveIISSettings();
                }
                RemoveFtpSite();

                // Reinstall ends after deleting the ProductInstall RunOnce value. The install
                // directory, the registry trees and the accounts stay in place.
                UpdateStatus(RM.GetString("IDS_REMOVE_FINAL_CLEAN"));
                UpdateStatusDetail("");
                // Final File Cleanup
                RemoveRunOnceRegistry();
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());

            // RunWorkerCompleted casts this int back out of e.Result.
            e.Result = result;

            return; // This is the completion of the background worker.
            // Next we expect RunWorkerCompleted to be called.
        }

        /// <summary>
        /// Removes the database instance from the machine.
        /// </summary>
        /// <returns>The exit code.  Returns the DBInstaller.exe exit code.</returns>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public int RemoveDatabase()
        {
            // Runs DBInstaller.exe in remove mode and waits for it to finish. Unlike the other
            // steps, it lets every exception escape to DoWork.
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            int exitCode = 0;
            UpdateStatus(RM.GetString("IDS_STATUS_DATABASE_REMOVE"));
            UpdateStatusDetail("");

            LOG.WriteLine("****** Start Database Remove ******");
            // The name logged here is the one built from the same Database.Remove label passed
            // with -lf, so it shows where the tool's own log should appear.
            LOG.WriteLine("Expected log name: " + LOG.CreateALogName("Database.Remove"));

            Process uninstallProcess = null;
            try
            {
                #region build arguments
                StringBuilder argument = new StringBuilder();
                // The (int) cast turns the enum into its number. If DatabaseConfigurationMode were
                // 2 and StagingArea were C:\Stage, the string would begin -Remove=2
                // -lf=Database.Remove -lt="<ticks>" -ts="C:\Stage". The path and name values are
                // wrapped in quotes so spaces do not split them.
                argument.Append(" -Remove=" + (int)GD.DatabaseConfigurationMode);
                argument.Append(" -lf=Database.Remove");
                argument.Append(" -lt=\"" + LOG.TimePrefix.Ticks.ToString() + "\"");
                argument.Append(" -ts=\"" + GD.StagingArea + "\"");
                argument.Append(" -pv=\"" + GD.PreviousVersion + "\"");
                argument.Append(" -pa=\"" + GD.ProcessManagerAdminAccountName + "\"");
                argument.Append(" -fi=\"" + GD.InstallDirectory + "\"");
                #endregion

                #region Create the process
                uninstallProcess = new Process();
                // UseShellExecute false starts the file directly rather than through the shell,
                // and CreateNoWindow only takes effect in that mode.
                uninstallProcess.StartInfo.UseShellExecute = false;
                uninstallProcess.StartInfo.FileName = "DBInstaller.exe";
                uninstallProcess.StartInfo.Arguments = argument.ToString();
                // The working directory is the folder that holds the running installer assembly,
                // not the product install directory.
                uninstallProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                uninstallProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                uninstallProcess.StartInfo.CreateNoWindow = true;

                LOG.WriteLine("StartInfo.FileName: " + uninstallProcess.StartInfo.FileName);
                LOG.WriteLine("StartInfo.Arguments: " + uninstallProcess.StartInfo.Arguments);
                LOG.WriteLine("StartInfo.WorkingDirectory: " + uninstallProcess.StartInfo.WorkingDirectory);
                #endregion

                #region Create the command
                LOG.WriteLine("Starting...");

                uninstallProcess.Start();

                // WaitForExit(3000) returns false each time three seconds pass with the tool still
                // running, and each false adds one progress step. A tool that runs 10 seconds
                // gives three steps: the waits end at 3, 6 and 9 seconds, and the fourth returns
                // true at 10.
                while (!uninstallProcess.WaitForExit(3000))
                {
                    // Pump a progress bar tick
                    ProgressBarStep();
                }
                #endregion

                // ExitCode is read before Close, because Close releases the process resources that
                // ExitCode is read from.
                exitCode = uninstallProcess.ExitCode;
                LOG.WriteLine("Finished. ExitCode: " + uninstallProcess.ExitCode);

            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception when running command.");
                LOG.WriteLine(ex.ToString());
                // throw; keeps the original stack trace. The exception leaves DoWork, and
                // RunWorkerCompleted maps it to Failed.
                throw;
            }
            finally
            {
                // uninstallProcess is null only when an exception occurs before or during its
                // construction. Close runs on the normal path and on the exception path.
                if (uninstallProcess != null)
                {
                    uninstallProcess.Close();
                }
            }

            LOG.WriteLine("******* End Database removal *******");

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            return exitCode;
        }

        /// <summary>
        /// Walks three fixed name lists from Constants: applications, then product services, then
        /// Windows services, and finally the application list a second time. IU.StopService
        /// receives true for the product services and false for the Windows services.
        /// </summary>
        private void StopApplicationsAndServices()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
			
            UpdateStatus("");
            UpdateStatusDetail("");

            UpdateStatus(RM.GetString("IDS_STOP_APPS"));
            // stop apps
            foreach (string AppName in Constants.ApplicationNames)
            {
                UpdateStatusDetail("-> " + AppName);
                IU.StopApp(AppName);
            }

            UpdateStatus(RM.GetString("IDS_STOP_SERVICES"));
            // stop services
            foreach (string ServiceName in Constants.ServiceNames)
            {
                UpdateStatusDetail("-> " + ServiceName);
                IU.StopService(ServiceName, true);
            }

            // stop windows services
            foreach (string ServiceName in Constants.WindowsServiceNames)
            {
                UpdateStatusDetail("-> " + ServiceName);
                IU.StopService(ServiceName, false);
            }

            UpdateStatus(RM.GetString("IDS_STOP_APPS"));
            // stop apps again
            foreach (string AppName in Constants.ApplicationNames)
            {
                UpdateStatusDetail("-> " + AppName);
                IU.StopApp(AppName);
            }
			
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Runs RemoveServer.vbs through cmd.exe and CScript and waits for it, stepping the
        /// progress bar. If the script cannot start or run, the error is logged and swallowed, so
        /// DoWork goes on.
        /// </summary>
        private void RemoveComPlusServer()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            UpdateStatus(RM.GetString("IDS_RUNNING_SCRIPTS"));
            UpdateStatusDetail("-> RemoveServer.vbs");

            Process RemoveServer = new Process();

            IU.StartService("MSDTC");

            try
            {
                //RemoveServer.vbs Script
                RemoveServer.StartInfo.FileName = "CMD.EXE";
                // For D:\FF the full argument string is /C "CScript.exe "D:\FF\RemoveServer.vbs"
                // "D:\FF"". The outer quotes wrap the whole command, and cmd.exe strips the first
                // and last quote of such a /C string, which leaves CScript with the two quoted
                // paths.
                RemoveServer.StartInfo.Arguments = "/C \"CScript.exe ";
                RemoveServer.StartInfo.Arguments +=
                    "\"" + GD.InstallDirectory +
                    "\\RemoveServer.vbs\" ";
                RemoveServer.StartInfo.Arguments +=
                    "\"" + GD.InstallDirectory + "\"\"";

                RemoveServer.StartInfo.UseShellExecute = false;
                RemoveServer.StartInfo.CreateNoWindow = true;
                RemoveServer.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine("Running: " + RemoveServer.StartInfo.FileName + " " + RemoveServer.StartInfo.Arguments);

                RemoveServer.Start();
                // Uses the same three-second wait as RemoveDatabase: one progress step for each
                // interval in which the script is still running.
                while (!RemoveServer.WaitForExit(3000))
                {
                    ProgressBarStep();
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("ERROR: Process failure");
                LOG.WriteLine(ex.ToString());
            }
            finally
            {
                if (RemoveServer != null) 
                {
                    RemoveServer.Close();
                }
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Removes the product's services and unregisters COM objects by running a batch file from
        /// the install directory, then runs the remote-client event script. Process failures are
        /// logged and do not stop the method.
        /// </summary>
        private void UnregisterAndUninstallAll()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
			
            UpdateStatus("");
            UpdateStatusDetail("");
            
            Process unregisterProcess = new Process();
            
            // MSDTC is stopped, and on systems other than Server2008 DllHost is ended, before
            // services are removed and COM objects unregistered.
            IU.StopService("MSDTC", false);

            if (GD.OperatingSystem != GlobalData.OsProduct.Server2008)
            {
                IU.StopApp("DllHost");
            }

            UpdateStatus(RM.GetString("IDS_REMOVE_SERVICES"));
            // kill the services so files can be deleted
            foreach (string ServiceName in Constants.ServiceNames)
            {
                UpdateStatusDetail("-> " + ServiceName);
                // IU.RemoveService is applied only to Constants.ServiceNames. The Windows services
                // that StopApplicationsAndServices stopped stay registered.
                IU.RemoveService(ServiceName);
            }

            UpdateStatus(RM.GetString("IDS_RUNNING_SCRIPTS"));
            // Unregister all components for all versions
            UpdateStatusDetail("-> UnRegisterAllComObjects");
            try
            {
                unregisterProcess.StartInfo.FileName = "CMD.EXE"; // There is a 260 char limit on filenames.
                // For D:\FF this is /C "D:\FF\UnRegisterAllComObjects.bat", and the batch file
                // runs with D:\FF as its current directory, so relative paths inside it resolve
                // against the install directory.
                unregisterProcess.StartInfo.Arguments = "/C \"" + GD.InstallDirectory +
                    "\\UnRegisterAllComObjects.bat\"";
                unregisterProcess.StartInfo.WorkingDirectory = GD.InstallDirectory;
                unregisterProcess.StartInfo.UseShellExecute = false;
                unregisterProcess.StartInfo.CreateNoWindow = true;
                unregisterProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine("Running: " + unregisterProcess.StartInfo.FileName
                    + " " + unregisterProcess.StartInfo.Arguments);

                unregisterProcess.Start();
                while (!unregisterProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("ERROR: Process failure");
                LOG.WriteLine(ex.ToString());
            }
            finally
            {
                if (unregisterProcess != null)
                {
                    unregisterProcess.Close();
                }
            }

            // Runs after the batch file has finished. The called method catches its own
            // exceptions, so it cannot end this method early.
            UnregisterEventsForStandaloneRemoteClients();

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Uninstalls five MSI packages in a fixed order, then deletes the UninstallList registry
        /// key.
        /// </summary>
        private void RemoveAllMSIPackages()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            UpdateStatus(RM.GetString("IDS_REMOVE_INSTALL"));
            UpdateStatusDetail("");

            UpdateStatusDetail(RM.GetString("IDS_REMOVE_MSI_SCANNER"));
            // Each call passes a product code and a short label to IU.RemoveMsiPackage. The later
            // removals run whatever the earlier ones achieved, unless one of the calls throws.
            IU.RemoveMsiPackage("{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}", @"FireStar");

            UpdateStatusDetail(RM.GetString("IDS_REMOVE_MSI_CALVELOR"));
            IU.RemoveMsiPackage("{200C1245-AA36-4823-A264-711AFD12022F}", @"FF");

            UpdateStatusDetail(RM.GetString("IDS_REMOVE_MSI_COPY_SERVICE"));
            IU.RemoveMsiPackage("{DF49637A-61AF-4213-AFFE-4AB4F8C638FE}", @"CS");

            UpdateStatusDetail(RM.GetString("IDS_REMOVE_MSI_FFPMAPP"));
            IU.RemoveMsiPackage("{FE551022-B129-42A7-A1C3-DA96605A5313}", @"FFPMAPP");

            UpdateStatusDetail(RM.GetString("IDS_REMOVE_MSI_RSC"));
            IU.RemoveMsiPackage("{E3AABCCD-E849-47B7-A500-D3FFCE8B80DA}", @"RemoteClients");

            // Delete Package Code List
            LOG.WriteLine("Delete uninstall list from the registry");
            try
            {
                // CreateSubKey opens the Installation key with write access, creating it if
                // absent, and DeleteSubKey needs that write access. Passing false makes a missing
                // UninstallList a no-op. An UninstallList that still has subkeys makes
                // DeleteSubKey throw, and the catch logs it.
                RegistryKey softObrefenInstall = Registry.LocalMachine.CreateSubKey(@"Software\Obrefen\Documents On Demand\CurrentVersion\Installation");
                softObrefenInstall.DeleteSubKey(@"UninstallList", false);
                softObrefenInstall.Close();
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Error Deleting Uninstall List from registry: " + ex.ToString());
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Runs removeeventforremote.vbs from the install directory through cmd.exe and CScript,
        /// but only when that file exists. Any exception is logged and swallowed.
        /// </summary>
        private void UnregisterEventsForStandaloneRemoteClients()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            Process proc = new Process();
            try
            {
                string scriptFilename = GD.InstallDirectory + "\\removeeventforremote.vbs";
                // The argument string is quoted the same way as in RemoveComPlusServer: the script
                // path and the install directory each in quotes, inside one outer pair that
                // cmd.exe strips.
                if (File.Exists(scriptFilename)) {
                    proc.StartInfo.FileName = "CMD.EXE";
                    proc.StartInfo.Arguments = "/C \"CScript.exe ";
                    proc.StartInfo.Arguments += "\"" + scriptFilename + "\" ";
                    proc.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\"\"";
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    LOG.WriteLine("Running: " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);

                    proc.Start();
                    while (!proc.WaitForExit(3000))
                    {
                        ProgressBarStep();
                    }

                    proc.Close();
                }
                else {
                    LOG.WriteLine("Not removing events for Standalone Remote Clients: {0}", scriptFilename);
                    
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception running process: " + ex.ToString());
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes product web sites or virtual directories from IIS through the ADSI provider. The
        /// operating system value decides which of two layouts is searched.
        /// </summary>
        private void RemoveIISSettings()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            UpdateStatus(RM.GetString("IDS_REMOVE_WEB_SITE"));
            UpdateStatusDetail("");
            // The reset gives this pass its own 500-step range, and DoWork repeats the whole pass
            // several times.
            ProgressBarReset(500);

            string IISSettingsServerComment = string.Empty;
            string IISSettingsDefaultDoc = string.Empty;

            // Server2003 and Server2008 scan every site under W3SVC. Any other OsProduct value
            // edits virtual directories of site 1 instead.
            if ((GD.OperatingSystem == GlobalData.OsProduct.Server2003) ||
                    (GD.OperatingSystem == GlobalData.OsProduct.Server2008))
            {
                DirectoryEntry iisServer = null;
                try
                {
                    iisServer = new DirectoryEntry("IIS://localhost/W3SVC");
                    // The outer try covers opening W3SVC and enumerating its children. The inner
                    // try lets one site whose properties cannot be read be logged as INFO while
                    // the scan moves on to the rest.
                    foreach (DirectoryEntry iisEntry in iisServer.Children)
                    {
                        try
                        {
                            if (iisEntry.SchemaClassName == "IIsWebServer")
                            {
                                IISSettingsServerComment = iisEntry.InvokeGet("ServerComment").ToString();
                                LOG.WriteLine("WebSite Comment: {0}", IISSettingsServerComment); ;

                                IISSettingsDefaultDoc = iisEntry.InvokeGet("DefaultDoc").ToString();
                                LOG.WriteLine("Default Doc: {0}", IISSettingsDefaultDoc); ;

                                // A site is picked by its default document, not by its name. Only
                                // a DefaultDoc equal to RepositoryServiceHome.aspx, in any case,
                                // matches, so a value that lists that page together with others
                                // does not.
                                if (IISSettingsDefaultDoc.Equals("RepositoryServiceHome.aspx", StringComparison.OrdinalIgnoreCase))
                                {

                                    LOG.WriteLine("Found RMS website: {0}: {1}", iisEntry.Name, IISSettingsServerComment);
                                    // The child's name is its numeric site id, for example "3",
                                    // which the parent's Delete call needs as an int. The site is
                                    // stopped first, and CommitChanges writes the deletion.
                                    int SiteNumber = Convert.ToInt32(iisEntry.Name, CultureInfo.InvariantCulture);
                                    iisEntry.Invoke("Stop", new object[0]);
                                    iisServer.Invoke("Delete", new object[] { "IIsWebServer", SiteNumber });
                                    iisServer.CommitChanges();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LOG.WriteLine("INFO: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("Exception deleting web site: " + ex.ToString());
                }
                finally
                {
                    if (iisServer != null)
                    {
                        iisServer.Close();
                    }
                }
            }
            else
            {
                DirectoryEntry iisServer = null;
                DirectoryEntry cmsVirtualDir = null;
                DirectoryEntry cmsSearchVirtualDir = null;
                DirectoryEntry root = null;

                //connect to local IIS server
                try
                {
                    iisServer = new DirectoryEntry("IIS://localhost/W3SVC/1");
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("Exception connecting to IIS server on local host: {0}", ex.ToString());
                }

                // Refresh the cache from the metabase.
                try
                {
                    // Each stage has its own try. A failure in one stage is logged, and the stages
                    // after it are still attempted.
                    iisServer.RefreshCache();
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("Exception refreshing IIS cache: {0}", ex.ToString());
                }

                // find root virtual directory.
                try
                {
                    root = iisServer.Children.Find("Root", "IIsWebVirtualDir");
                }
                catch (DirectoryNotFoundException)
                {
                    LOG.WriteLine("Root Virtual Directory Directory Not Found Exception");
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("ERROR: Exception finding root virtual directory: {0}", ex.ToString());
                }

                try
                {
                    LOG.WriteLine("Removing CMS virtual directory.");
                    // Children.Find throws DirectoryNotFoundException when CMS is absent, and that
                    // case is logged as not found. Otherwise the entry is removed from Root and
                    // committed. CMSSearch below is handled the same way.
                    cmsVirtualDir = root.Children.Find("CMS", "IIsWebVirtualDir");
                    root.Children.Remove(cmsVirtualDir);
                    root.CommitChanges();
                }
                catch (DirectoryNotFoundException)
                {
                    LOG.WriteLine("CMS virtual directory Directory Not Found Exception");
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("ERROR: Exception deleting CMS virtual directory: {0}", ex.ToString());
                }

                try
                {
                    LOG.WriteLine("Removing CMSSearch virtual directory.");
                    cmsSearchVirtualDir = root.Children.Find("CMSSearch", "IIsWebVirtualDir");
                    root.Children.Remove(cmsSearchVirtualDir);
                    root.CommitChanges();
                }
                catch (DirectoryNotFoundException)
                {
                    LOG.WriteLine("CMSSearch virtual directory Directory Not Found Exception");
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("ERROR: Exception deleting CMSSearch virtual directory: {0}", ex.ToString());
                }

                if (root != null)
                {
                    root.Close();
                }

                if (iisServer != null)
                {
                    iisServer.Close();
                }
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Removes the web part package with the stsadm tool and deletes SPRdoHelper.cab. Both are
        /// done once under the 60 and once under the 12 Web Server Extensions folders, and each
        /// half catches its own errors.
        /// </summary>
        private void RemoveSharePointWebPart()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            UpdateStatus("");
            UpdateStatusDetail("");
            // Remove SPWebPart Settings
            string stsadmPath;
            string layoutDir;
            const string CAB_NAME = "Obrefen.CalveLor.SPWebPart.cab";
            const string WEBPART_PACKAGE = @"spWebPart";
            // For C:\FF this is C:\FF\WebPart\spWebPart\Obrefen.CalveLor.SPWebPart.cab.
            string SPFullCabName = GD.InstallDirectory + @"\WebPart" + @"\" + WEBPART_PACKAGE + @"\" + CAB_NAME;
            string SPRdoHelperFullCabName = string.Empty;

            // The stsadm path is built under Common Files. This first half checks the 60 folder,
            // and the second half repeats every step for the 12 folder.
            stsadmPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);

            stsadmPath = stsadmPath + @"\Microsoft Shared\Web Server Extensions\60\BIN\stsadm.exe";
            try
            {
                // The package is removed only when both stsadm.exe and the cab under the install
                // directory exist. When either is missing, the method logs which one and moves on.
                if (File.Exists(stsadmPath))
                {
                    if (File.Exists(SPFullCabName))
                    {
                        //remove through CAB
                        UpdateStatus(RM.GetString("IDS_STATUS_REMOVE_SHAREPOINT"));
                        UpdateStatusDetail(RM.GetString("IDS_STATUS_CAB_REMOVE"));

                        Process SPCommand2003 = new Process();
                        SPCommand2003.StartInfo.FileName = stsadmPath;
                        // stsadm receives -o deletewppack -name followed by the cab's file name.
                        // It is given the package name, not a path, and runs with the cab's folder
                        // as its working directory.
                        SPCommand2003.StartInfo.Arguments = "-o deletewppack"; 
                        SPCommand2003.StartInfo.Arguments += " -name " + CAB_NAME;
                        SPCommand2003.StartInfo.UseShellExecute = false;
                        SPCommand2003.StartInfo.WorkingDirectory = GD.InstallDirectory + @"\WebPart" + @"\" + WEBPART_PACKAGE;
                        SPCommand2003.StartInfo.CreateNoWindow = true;
                        SPCommand2003.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        LOG.WriteLine("Running: " + SPCommand2003.StartInfo.FileName + " " + SPCommand2003.StartInfo.Arguments);

                        SPCommand2003.Start();
                        while (!SPCommand2003.WaitForExit(3000))
                        {
                            ProgressBarStep();
                        }
                        SPCommand2003.Close();
                    }
                    else
                    {
                        LOG.WriteLine("Cannot find .cab file: {0}", SPFullCabName);
                    }
                }
                else
                {
                    LOG.WriteLine("Skipping SharePoint 2.0 uninstall.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception removing SharePoint WebPart: {0}", ex.ToString());
            }
            // SPRdoHelper.cab is deleted from LAYOUTS whether or not stsadm ran above, and a
            // missing file is skipped by the Exists check.
            layoutDir =
                Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
                @"\Microsoft Shared\Web Server Extensions\60\TEMPLATE\LAYOUTS";

            try
            {
                SPRdoHelperFullCabName = Path.Combine(layoutDir, "SPRdoHelper.cab");
                if (File.Exists(SPRdoHelperFullCabName))
                {
                    File.Delete(SPRdoHelperFullCabName);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception deleting {0}: {1}", SPRdoHelperFullCabName, ex.ToString());
            }

            // The second half repeats the same checks and commands with the 12 folder.
            stsadmPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);

            stsadmPath = stsadmPath + @"\Microsoft Shared\Web Server Extensions\12\BIN\stsadm.exe";
            try
            {
                if (File.Exists(stsadmPath))
                {
                    if (File.Exists(SPFullCabName))
                    {
                        //remove through CAB
                        UpdateStatus(RM.GetString("IDS_STATUS_REMOVE_SHAREPOINT"));
                        UpdateStatusDetail(RM.GetString("IDS_STATUS_CAB_REMOVE"));

                        Process SPCommand2007 = new Process();
                        SPCommand2007.StartInfo.FileName = stsadmPath;
                        SPCommand2007.StartInfo.Arguments = "-o deletewppack"; 
                        SPCommand2007.StartInfo.Arguments += " -name " + CAB_NAME;
                        SPCommand2007.StartInfo.UseShellExecute = false;
                        SPCommand2007.StartInfo.WorkingDirectory = GD.InstallDirectory + @"\WebPart" + @"\" + WEBPART_PACKAGE;
                        SPCommand2007.StartInfo.CreateNoWindow = true;
                        SPCommand2007.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        LOG.WriteLine("Running: " + SPCommand2007.StartInfo.FileName + " " + SPCommand2007.StartInfo.Arguments);

                        SPCommand2007.Start();
                        while (!SPCommand2007.WaitForExit(3000))
                        {
                            ProgressBarStep();
                        }
                        SPCommand2007.Close();
                    }
                    else
                    {
                        LOG.WriteLine("Cannot find .cab file: {0}", SPFullCabName);
                    }
                }
                else
                {
                    LOG.WriteLine("Skipping SharePoint 3.0 uninstall.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception removing SharePoint WebPart: {0}", ex.ToString());
            }
            layoutDir =
                Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
                @"\Microsoft Shared\Web Server Extensions\12\TEMPLATE\LAYOUTS";

            try
            {
                SPRdoHelperFullCabName = Path.Combine(layoutDir, "SPRdoHelper.cab");
                if (File.Exists(SPRdoHelperFullCabName))
                {
                    File.Delete(SPRdoHelperFullCabName);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception deleting {0}: {1}", SPRdoHelperFullCabName, ex.ToString());
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Remove ftp site from IIS.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public void RemoveFtpSite()
        {
            // Deletes one FTP site, found by its description, from the IIS FTP service. Any
            // exception is logged and swallowed.
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            UpdateStatus(RM.GetString("IDS_REMOVE_FTP_SITE"));
            UpdateStatusDetail("");

            // The site name comes from InstallerSupport.RM, a different resource manager from the
            // page's RM.
            string siteName = InstallerSupport.RM.GetString("IDS_FTP_SITE_NAME");

            try
            {
                DirectoryEntry iisServer = new DirectoryEntry("IIS://localhost/MSFTPSVC");
                // Only Server2003 and Server2008 change anything. For other OS values the method
                // opens MSFTPSVC and returns without changes.
                if (GD.OperatingSystem == GlobalData.OsProduct.Server2003 || 
                    GD.OperatingSystem == GlobalData.OsProduct.Server2008)
                {
                    DirectoryEntry iisEntryFound = null;
                    foreach (DirectoryEntry iisEntry in iisServer.Children)
                    {
                        if (iisEntry.SchemaClassName == "IIsFtpServer")
                        {
                            // ServerComment is compared with the resource name ignoring case. The
                            // loop stops at the first match, so each call removes at most one FTP
                            // site.
                            string siteDescription = (string)iisEntry.Properties["ServerComment"].Value;

                            // compare without case sensitivity
                            if (0 == String.Compare(siteDescription,
                                               siteName,
                                               StringComparison.OrdinalIgnoreCase))
                            {
                                // match
                                iisEntryFound = iisEntry;
                                break;
                            }
                        }
                    }

                    if (iisEntryFound != null)
                    {
                        // The site is stopped before it is removed from the children, and
                        // CommitChanges writes the removal.
                        iisEntryFound.Invoke("Stop", new object[0]);
                        iisServer.Children.Remove(iisEntryFound);
                        iisServer.CommitChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception removing FTP site: " + ex.ToString());
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Removes a single RunOnce value. It runs in both the Uninstall and the Reinstall
        /// sequences.
        /// </summary>
        private void RemoveRunOnceRegistry()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // clean state file
            try
            {
                RegistryKey runOnceKey =
                    Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce");
                LOG.WriteLine("    Registry:  Deleting RunOnce - ProductInstall");
                // Passing false makes a missing ProductInstall value a no-op. The
                // directory-removal values that RemoveCleanFiles and FinalizeWork write are
                // created after this runs, so they are not touched here.
                runOnceKey.DeleteValue("ProductInstall", false);
                runOnceKey.Close();
            }
            catch (Exception ex)
            {
                LOG.WriteLine("    Error deleting reg key: RunOnce-ProductInstall");
                LOG.WriteLine(ex.ToString());
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes the install tree and then any empty parent folders. If the install directory
        /// survives, its deletion is queued in RunOnce. The method also removes the PrinterAdmin
        /// folder and two ini files, each step inside its own try.
        /// </summary>
        private void RemoveCleanFiles()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // Delete the Inf folder which was left out in RemComTL.exe
            try
            {
                // Inf is removed on its own first, so a failure there is logged separately and
                // does not stop the full-tree removal that follows.
                if (Directory.Exists(GD.InstallDirectory + @"\Inf"))
                {
                    LOG.WriteLine("Deleting Directory: " + GD.InstallDirectory + "\\Inf");
                    IU.RemoveDirectoryTree(GD.InstallDirectory + "\\Inf");
                }

            }
            catch (Exception ex)
            {
                LOG.WriteLine("Error Deleting Directory: " + ex.ToString());
            }

			//Revised to delete files and folder which are not being deleted by uninstalls above
            try
            {
                LOG.WriteLine("Deleting remaining files: " + GD.InstallDirectory);
                // After the whole install tree is removed, the loop climbs from its parent and
                // deletes each folder that is empty. It stops at the first folder that still has
                // entries.
                IU.RemoveDirectoryTree(GD.InstallDirectory);

                // Delete the path if it is empty.
                LOG.WriteLine("Deleting empty path to install directory");
                DirectoryInfo dir = new DirectoryInfo(GD.InstallDirectory);
                FileSystemInfo[] infos;
                string parentDir = "";
                // For C:\A\B\FF, with C:\A\B left empty and C:\A holding other folders, C:\A\B is
                // deleted, then C:\A is found non-empty and the loop ends. The install directory
                // itself is never deleted by this loop.
                do
                {
                    parentDir = dir.Parent.FullName;
                    dir = new DirectoryInfo(parentDir);
                    infos = dir.GetFileSystemInfos();
                    if (infos.Length == 0)
                        Directory.Delete(parentDir);
                } while (infos.Length == 0);
            }
            catch (Exception ex)
            {
                // Any exception ends the walk and is logged as INFO. This includes reaching a
                // drive root, where Parent is null.
                LOG.WriteLine("INFO: Deleting empty path: " + ex.Message);
            }
            finally
            {
                // Some files may be in use during deletion, delete again after reboot
                if(Directory.Exists(GD.InstallDirectory))
                {
                    // The finally block runs even when the walk throws. If the install directory
                    // still exists, a RunOnce value is added so cmd.exe deletes it with RMDIR /S
                    // /Q the next time Windows processes RunOnce.
                    StringBuilder RemoveDirSwitch = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
                    RemoveDirSwitch.Append("  /C RMDIR /S /Q  ");
                    RemoveDirSwitch.Append("\"" + GD.InstallDirectory + "\"");
                    IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce",
                        "RemoveCalveLorDir", RemoveDirSwitch);
                }
            }

            try
            {
                // PrinterAdmin lives under GD.FixedDirectory, not under the install directory, so
                // the tree removal above does not reach it.
                if (Directory.Exists(GD.FixedDirectory + @"\PrinterAdmin"))
                {
                    LOG.WriteLine("Deleting Directory: " + GD.FixedDirectory + @"\PrinterAdmin");
                    IU.RemoveDirectoryTree(GD.FixedDirectory + @"\PrinterAdmin");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception deleting directory: " + ex.ToString());
            }


            try
            {
                // Each ini file is deleted only if it exists, and each sits in its own try, so a
                // failure on the first still lets the second be tried.
                if (File.Exists(GD.CmsSrvrIni))
                {
                    File.Delete(GD.CmsSrvrIni);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Error deleting file: {0}", GD.CmsSrvrIni);
                LOG.WriteLine(ex.ToString());
            }

            try
            {
                if (File.Exists(GD.CmsCrapiIni))
                {
                    File.Delete(GD.CmsCrapiIni);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Error deleting file: {0}", GD.CmsCrapiIni);
                LOG.WriteLine(ex.ToString());
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Removes the CCMDATABASE SQL Server instance, its data folder, its registry tree and a
        /// local group. There is no try here, so an exception from these calls ends DoWork.
        /// </summary>
        private void CMSRemoveDatabase()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            UpdateStatus(RM.GetString("IDS_REMOVE_CMS_DATABASE"));
            UpdateStatusDetail("");

            // The instance service is stopped before setup.exe is asked to remove it.
            IU.StopService("MSSQL$CCMDATABASE", true);

            // Both paths are read before the instance's registry tree is deleted below, because
            // SQLPath is stored inside that tree.
            string sqlUserDataPath = IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine,
                                                         "SOFTWARE\\Microsoft\\Microsoft SQL Server\\CCMDATABASE\\Setup", "SQLPath", string.Empty) as string;
            string bootstrapDir = IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine,
                                                      "SOFTWARE\\Microsoft\\Microsoft SQL Server\\90\\Bootstrap", "BootstrapDir", string.Empty) as string;
            IU.RunCommand(Path.Combine(bootstrapDir, "setup.exe"), "/qn REMOVE=SQL_Engine INSTANCENAME=CCMDATABASE");
            // The data folder is deleted after setup.exe has run, using the SQLPath value read
            // earlier.
            IU.RemoveDirectoryTree(sqlUserDataPath);
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Microsoft\\Microsoft SQL Server\\CCMDATABASE");
            // The local group is deleted last, after the instance itself is gone.
            UG.DeleteLocalGroup("Obrefen CalveLor Copyright Management Service Search Users");

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Copies two properties files, the rms\config tree and one registry value to places that
        /// survive the partial removal of Reinstall. Each copy catches and logs its own failure.
        /// </summary>
        private void BackupReinstallStuff()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            UpdateStatus(RM.GetString("IDS_BACKUP"));
            UpdateStatusDetail("");
            ///////////////////////////////////////////////////////////
            /// Put the backup folder in the root of drive with InstallDir.
            /// In vista, root is "C:" and in 2003, root is "C:\".
            /// With path requirement, put it under it's own folder.
            try
            {
                // For D:\FF the root is "D:\", giving "D:\\CalveLorReinstallBackup". Windows path
                // handling accepts the doubled separator. If this throws, ReinstallBackupDirectory
                // keeps its earlier value.
                GD.ReinstallBackupDirectory = Directory.GetDirectoryRoot(GD.InstallDirectory) +
                    @"\CalveLorReinstallBackup";
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception getting InstallDirectory root: {0}", ex.ToString());
            }

            LOG.WriteLine("INFO: Reinstall backup directory: {0}", GD.ReinstallBackupDirectory);

            try
            {
                // CreateDirectory does nothing when the folder already exists, so a backup folder
                // left by an earlier run is reused.
                Directory.CreateDirectory(GD.ReinstallBackupDirectory);
            }
            catch (Exception ex)
            {
                LOG.WriteLine("ERROR: Exception creating backup directory: {0}", ex.ToString());
            }

            // Backup first file.
            try
            {
                string fromFilename = GD.InstallDirectory + @"\" +
                    "RMSServerList.properties";
                if (File.Exists(fromFilename))
                {
                    // File.Copy is called without overwrite, so it throws when the backup folder
                    // already holds this file. The catch logs the exception and the older copy
                    // stays.
                    File.Copy(fromFilename, GD.ReinstallBackupDirectory + @"\" +
                        "RMSServerList.properties");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("ERROR: Exception backing up {0}: {1}", "RMSServerList.properties", ex.ToString());
            }

            // Backup second file.
            try
            {
                string fromFilename = GD.InstallDirectory + @"\" +
                    "RMSClient.properties";
                if (File.Exists(fromFilename))
                {
                    File.Copy(fromFilename, GD.ReinstallBackupDirectory + @"\" +
                        "RMSClient.properties");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("ERROR: Exception backing up {0}: {1}", "RMSClient.properties", ex.ToString());
            }

            // Backup data directory
            try
            {
                string configDir;
                configDir = @"\rms\config";
                // \rms\config is appended to both the install directory and the backup folder, the
                // target is created first, and the tree is copied into it.
                if (Directory.Exists(GD.InstallDirectory + configDir))
                {
                    Directory.CreateDirectory(GD.ReinstallBackupDirectory + configDir);
                    IU.CopyDirectoryTree(GD.InstallDirectory + configDir,
                        GD.ReinstallBackupDirectory + configDir);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("ERROR: Exception backing up {0} directory: {1}", @"rms\config", ex.ToString());
            }

            // Preserve the ClientNewRepository registry value
            object value;
            // The copy goes under CalveLorInst. Only Reinstall calls this method, and Reinstall never
            // runs FinalRegistryCleanUp, which deletes the whole CalveLorInst tree, so the copy
            // survives.
            value = IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation",
                    "ClientNewRepository", null);
            // A missing value comes back as the null default and nothing is written.
            if (value != null)
            {
                IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine,
                    @"Software\Obrefen\CalveLorInst\Installer\Private",
                    "ClientNewRepository", value);
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes the product's entry under the Uninstall key of HKEY_LOCAL_MACHINE. Any exception
        /// is logged.
        /// </summary>
        public void DeleteArpEntry()
        {
            //Delete only in final uninstall
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            string uninstallKeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";

            try
            {
                LOG.WriteLine(@"Deleting Key: " + uninstallKeyPath + "CalveLor_" + GD.ControllerMode);
                // CreateSubKey opens the Uninstall key with write access, creating it if absent,
                // because DeleteSubKey needs a writable parent.
                RegistryKey uninstallKey = Registry.LocalMachine.CreateSubKey(uninstallKeyPath);
                // The key name is "CalveLor_" followed by GD.ControllerMode. With false, a missing
                // key is ignored.
                uninstallKey.DeleteSubKey(@"CalveLor_" + GD.ControllerMode, false);
                uninstallKey.Close();
                LOG.WriteLine("INFO: Finished deleting ARP entry.");
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception in registry read: {0}", ex.ToString());
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Deletes the product's registry trees from HKEY_LOCAL_MACHINE and from the .DEFAULT hive,
        /// then copies one print command value between two document classes.
        /// </summary>
        public void FinalRegistryCleanUp()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            //Delete all reg keys and values
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Documents On Demand");
            // The CalveLorInst tree is deleted here too, which is why this method must not run in
            // Reinstall.
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Obrefen Document Submission");
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Firestar");
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\PDFW");
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\DocuCS");
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\CalveLorInst");
            // The two trees removed here sit under the .DEFAULT hive of HKEY_USERS, not under
            // HKEY_LOCAL_MACHINE.
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.Users, @".DEFAULT\SOFTWARE\Obrefen\Documents On Demand");
            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.Users, @".DEFAULT\SOFTWARE\Obrefen\Obrefen Document Submission");

            LOG.WriteLine("Restoring Adobe registry values.");
            // The empty value name reads the key's default value. When it is non-empty, it is
            // written over the same command of the class ending in .7; an empty result leaves that
            // key unchanged.
            string stringValue = (string)IU.RegistryGetValue(
                InstallerUtils.HKey.ClassesRoot,
                @"AcroExch.Document\shell\Print\command",
                "",
                string.Empty);
            if(!string.IsNullOrEmpty(stringValue))
            {
                IU.RegistrySetValue(
                    InstallerUtils.HKey.ClassesRoot,
                    @"AcroExch.Document.7\shell\Print\command",
                    "",
                    stringValue);
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The admin account named in GD and its profiles are deleted only outside an express
        /// configuration. XDLUser and RpsUser are deleted in every configuration.
        /// </summary>
        private void DeleteUserAccounts()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // The admin account name is read from GD, so this relies on the same value that
            // RevokeUserRights used just before.
            if (!GD.IsAExpressConfig) {
                UG.DeleteLocalUser(GD.XdlAdminAccountName);
                UG.CleanUpXdlAdminProfiles();
            }
            UG.DeleteLocalUser("XDLUser");
            UG.DeleteLocalUser("RpsUser");
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Revokes each right in Constants.XdlAdminRights from the admin account, one NtRights run
        /// per right.
        /// </summary>
        private void RevokeUserRights()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // The literal status text is replaced at once by the resource string, and the progress
            // bar ends up with a 500-step range for the tool runs.
            UpdateStatus("Revoking User Rights...");
            ProgressBarReset(500);
            UpdateStatus(RM.GetString("IDS_FINALIZE_GRANTING"));
            ProgressBarReset(500);

            if (UG.UserExists(GD.XdlAdminAccountName))
            {
                // The account is looked up by name first. If it is missing, only a log line is
                // written and no tool runs.
                foreach (string right in Constants.XdlAdminRights)
                {
                    RevokeRight(GD.XdlAdminAccountName, right);
                }
            }
            else
            {
                LOG.WriteLine("User does not exits: " + GD.XdlAdminAccountName);
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Runs NtRights.exe once for one user and right, waits while stepping the progress bar,
        /// and logs the exit code. Exceptions are logged and swallowed.
        /// </summary>
        private void RevokeRight(string user, string right)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            LOG.WriteLine("   User: {0}, Right: {1}", user, right);
            UpdateStatusDetail(user + ": " + right);

            try
            {
                Process ntRightsProcess = new Process();
                // NtRights.exe is taken from the installer files directory, which is still present
                // during this run. FinalizeWork only queues that directory for deletion at the
                // next RunOnce processing.
                ntRightsProcess.StartInfo.FileName = Path.Combine(GD.InstallerFilesDirectory, "NtRights.exe");
                ntRightsProcess.StartInfo.Arguments = "-r " + right + " -u " + user;
                ntRightsProcess.StartInfo.CreateNoWindow = true;
                ntRightsProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine("Running: " + ntRightsProcess.StartInfo.FileName + " " + ntRightsProcess.StartInfo.Arguments);

                ntRightsProcess.Start();
                while (!ntRightsProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }
                // The exit code is only logged. A nonzero result does not stop the loop over the
                // remaining rights.
                int result = ntRightsProcess.ExitCode;
                ntRightsProcess.Close();

                LOG.WriteLine("   Result: " + result.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception revoking rights: " + ex.ToString());
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Runs the install directory's uninstall.exe when it exists. Otherwise the method only
        /// traces.
        /// </summary>
        private void RemoveVDI()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            if (File.Exists(GD.InstallDirectory + @"\uninstall.exe"))
            {
                LOG.WriteLine("Removing VDI using uninstall.exe...");
                IU.RunCommand(
                    @"""" + GD.InstallDirectory + @"\uninstall.exe" + @"""",
                    @"/S """ + GD.InstallDirectory + @"\" + "install.log" + @"""",
                    GD.InstallDirectory);
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Removes four machine-level variables and strips install-directory entries from both the
        /// machine PATH and the user PATH. Each change has its own try.
        /// </summary>
        private void RemoveEnvironmentVariables()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // Remove files paths.
            try
            {
                // Setting a machine-level variable to an empty string deletes it. Because each
                // variable has its own try, one failure is logged and the others are still
                // removed.
                Environment.SetEnvironmentVariable("SP_RELEASE", "", EnvironmentVariableTarget.Machine);
            }
            catch (Exception ex)
            {
                LOG.WriteLine("SP_RELEASE: " + ex.ToString());
            }

            // Remove temp dir paths.
            try
            {
                Environment.SetEnvironmentVariable("SP_TEMP", "", EnvironmentVariableTarget.Machine);
            }
            catch (Exception ex)
            {
                LOG.WriteLine("SP_TEMP: " + ex.ToString());
            }

            // Remove data path.
            try
            {
                Environment.SetEnvironmentVariable("XE_DATA_PATH", "", EnvironmentVariableTarget.Machine);
            }
            catch (Exception ex)
            {
                LOG.WriteLine("XE_DATA_PATH: " + ex.ToString());
            }


            // Remove product file area file path
            try
            {
                Environment.SetEnvironmentVariable("XT_RELEASE", "", EnvironmentVariableTarget.Machine);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(ex.ToString());
            }


            // Remove system path entry.
            try
            {
                // An empty or missing machine PATH is logged and left alone. Otherwise the value
                // rewritten by IU.RemoveDupPathsAndStrip with the install directory is stored
                // back.
                string specificPath =
                    Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);
                if (string.IsNullOrEmpty(specificPath))
                {
                    LOG.WriteLine("PATH.Machine: No machine path.");
                }
                else
                {
                    Environment.SetEnvironmentVariable("PATH",
                        IU.RemoveDupPathsAndStrip(specificPath, GD.InstallDirectory),
                        EnvironmentVariableTarget.Machine);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("PATH.Machine: " + ex.ToString());
            }

            // Remove user path entries.
            try
            {
                // The User target is the account running the installer, and it gets the same
                // treatment as the machine PATH above.
                string specificPath =
                    Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User);
                if (string.IsNullOrEmpty(specificPath))
                {
                    LOG.WriteLine("PATH.User: No user path.");
                }
                else
                {
                    Environment.SetEnvironmentVariable("PATH",
                        IU.RemoveDupPathsAndStrip(specificPath, GD.InstallDirectory),
                        EnvironmentVariableTarget.User);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("PATH.User: " + ex.ToString());
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Runs every uninstaller found in the authorization service folder, but only when that
        /// folder exists.
        /// </summary>
        private void RemoveAuthorizationService()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // The folder and its subfolders are searched for files whose names start with
            // Uninstall and end in .exe. Each one runs with -i silent, in the order GetFiles
            // returns them. An exception stops the rest of the list.
            if (Directory.Exists(GD.AuthorizationServiceInstallDirectory))
            {
                try
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(GD.AuthorizationServiceInstallDirectory);
                    FileInfo[] uninstallFiles = directoryInfo.GetFiles("Uninstall*.exe", SearchOption.AllDirectories);

                    foreach (FileInfo file in uninstallFiles)
                    {
                        IU.RunCommand(file.FullName, "-i silent");
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(ex.ToString());
                }
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        ///  UnregisterSchemas will unregister any existing PrimaryPropSchema
        /// </summary>
        private void UnregisterSchemas()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                string schemaExePath = Path.Combine(GD.InstallDirectory, "CalveLorPropSchema.exe");
                // Nothing runs when CalveLorPropSchema.exe is absent from the install directory.
                if (File.Exists(schemaExePath))
                {
                    // Two spaces separate the switch from the .propdesc path, and the path is
                    // appended without quotes.
                    StringBuilder arguments = new StringBuilder("-unregister  ");
                    // For D:\FF the schema file is
                    // D:\XDLCabinets\FFExport_Output\ObrefenCalveLor.propdesc, on the root of the
                    // install drive.
                    arguments.Append(Path.Combine(Path.GetPathRoot(GD.InstallDirectory),
                        @"XDLCabinets\FFExport_Output\ObrefenCalveLor.propdesc"));
                    
                    IU.RunCommand(schemaExePath, arguments.ToString());

                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Ignoring exception.");
                LOG.WriteLine(ex.ToString());
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// used to handle the Cancel button, Query Cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductRemove_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting e.Cancel vetoes the wizard's cancel request, so the removal cannot be
            // stopped from this page once it starts.
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // Do not allow it in this page so disable VK_ESCAPE
            e.Cancel = true;
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The title and subtitle come from the page's RM, while the animation comes from
        /// InstallerSupport.RM. The as Image cast yields null when that resource is not an Image.
        /// </summary>
        private void ProductRemove_Load(object sender, System.EventArgs e)
        {
            base.Banner.Title = RM.GetString("IDS_REMOVE_TITLE");
            base.Banner.Subtitle = RM.GetString("IDS_REMOVE_SUBTITLE");
            base.LoadAnimation(InstallerSupport.RM.GetObject("animation_configFF") as Image);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit Dispose, not from a finalizer,
            // and the base class then releases the rest.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ProductRemoveWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            //
            // ProductRemoveWorker
            //
            this.ProductRemoveWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ProductRemoveWorker_DoWork);
            this.ProductRemoveWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ProductRemoveWorker_RunWorkerCompleted);
            //
            // ProductRemove
            //
            this.Name = "ProductRemove";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.ProductRemove_QueryCancel);
            this.Load += new System.EventHandler(this.ProductRemove_Load);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.ProductRemove_SetActive);
            this.ResumeLayout(false);

        }
    }
}
