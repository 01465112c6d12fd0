using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    public partial class ProductFinalize : WizardConfigurePage
    {
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private UserGroup UG = Program.UG;
        private readonly System.Resources.ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;

        public ProductFinalize()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Delegate that is called at the end of the background worker to finish the work on the UI thread.
        /// </summary>
        /// <param name="result"></param>
        private delegate void FinalizeWorkDelegate(int result);

        /// <summary>
        /// During background work, response to the RunWorkerCompleted event is to perform some final actions for
        /// installation of all of the components.  The result code is checked and the installer advances
        /// to the next page if no error.  If there is an error while trying to write the information to the
        /// registry, then the installer goes to the Finish form with the error displayed. Should the user
        /// cancel the background work, the installation also goes to the Finish form.
        /// </summary>
        private void ProductFinalizeWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int result = 0;

            if (e.Cancelled)
            {
                result = StatusCode.Canceled; // User Cancelled
                LOG.WriteLine("RunWorkerCompleted: Cancelled");
            }
            else if (e.Error != null)
            {
                result = StatusCode.Failed; // General Installation Errors
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.ToString());
            }
            else
            {
                result = (int)e.Result;
                LOG.WriteLine("RunWorkerCompleted: Result: " + e.Result.ToString());
            }

            if (this.InvokeRequired)
            {
                FinalizeWorkDelegate fwd = new FinalizeWorkDelegate(this.FinalizeWork);
                this.BeginInvoke(fwd, new object[] { result });
            }
            else
            {
                this.FinalizeWork(result);
            }
        } // ProductFinalizeWorker_RunWorkerCompleted


        /// <summary>
        /// When the background worker has completed its work and has returned its result code, go to the appropriate form
        /// to complete the installation.
        /// </summary>
        /// <param name="result">the function result from the background work</param>
        private void FinalizeWork(int result)
        {
            switch (result)
            {
                case StatusCode.Success:
                    // Success
                    StatusCode.Instance.Code = StatusCode.Success;
                    this.EnableAllWizardButtons(true);
                    if (GD.InstallationMode == GlobalData.InstallMode.Abort)
                    {
                        StatusCode.Instance.Code = StatusCode.Failed;
                        this.SetActivePage("Finish");
                    }
                    else
                        this.PressButton(WizardButtons.Next);
                    break;

                case StatusCode.Canceled:	// ERROR_INSTALL_USEREXIT
                    StatusCode.Instance.Code = StatusCode.Canceled;
                    this.EnableAllWizardButtons(true);
                    this.SetActivePage("Finish");
                    break;

                case StatusCode.Failed:	// ERROR_INSTALL_SERVICE_FAILURE, General
                    StatusCode.Instance.Code = StatusCode.Failed;
                    this.SetActivePage("Finish");
                    break;

                default:	// General Error.  Should never see
                    StatusCode.Instance.Code = StatusCode.Failed;
                    StatusCode.Instance.Message = "Invalid Return Code, Send Log To Development For Analysis.";
                    LOG.WriteLine(StatusCode.Instance.Message);
                    this.SetActivePage("Finish");
                    break;
            }
        } // FinalizeWork


        /// <summary>
        /// When this form is shown, start the background work.  These will consist of copying job options files,
        /// modifying InDesign files, copying installation files and removing TWAIN files.
        /// </summary>
        private void ProductFinalize_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Set the wizard buttons before starting the background worker process
            this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Help);

            // Disable all wizard buttons.  They are enabled in FinalizeWork
            this.EnableAllWizardButtons(false);

            Cursor = Cursors.WaitCursor;

            try
            {
                // Trigger the background process and go away
                this.ProductFinalizeWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException ex)
            {
                LOG.WriteLine(ex.ToString());
                StatusCode.Instance.Code = StatusCode.Failed;
                GD.InstallationMode = GlobalData.InstallMode.Abort;
                this.SetActivePage("ProductRemove");
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // ProductFinalize_SetAcitve


        /// <summary>
        /// Main function of the screen is operating while the background worker is performing the actions
        /// that complete the install of the components.
        /// </summary>
        private void ProductFinalizeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            FinalizeRegistry();

            if (GD.Configuration == GlobalData.Config.ProcessManager)
            {
                CopyJobOptionsFiles();
                ModifyIndesignDirectory();
                CreateImpositionJobsDirectory();
                GrantXdlAdminRights();
                ConfigureDirectoryAccess();

                if (GD.DatabaseConfigurationMode != GlobalData.DatabaseConfigMode.Upgrade)
                    CreateDefaultWorkflows();
            }
            else if (GD.Configuration == GlobalData.Config.MakeReady)
            {
                CopyJobOptionsFiles();
                ModifyIndesignDirectory();
                GrantXdlAdminRights();
                ConfigureDirectoryAccess();
            }
            else if (GD.Configuration == GlobalData.Config.ProcessManagerMakeReady)
            {
                CopyJobOptionsFiles();
                ModifyIndesignDirectory();
                CreateImpositionJobsDirectory();
                GrantXdlAdminRights();
                ConfigureDirectoryAccess();

                if (GD.DatabaseConfigurationMode != GlobalData.DatabaseConfigMode.Upgrade)
                    CreateDefaultWorkflows();
            }
            else if (GD.Configuration == GlobalData.Config.Web)
            {
                CopyJobOptionsFiles();
                ModifyIndesignDirectory();
                GrantXdlAdminRights();
                ConfigureDirectoryAccess();
            }
            else if (GD.IsAPrintManagerAppConfig || GD.IsAPrintManagerConfig)
            {
                ConfigureDirectoryAccess();
            }
            else if (GD.Configuration == GlobalData.Config.StandaloneRemoteClients)
            {
                GrantXdlAdminRights();
                ConfigureDirectoryAccess();
            }
            else if (GD.Configuration == GlobalData.Config.StandaloneRms)
            {
                CopyJobOptionsFiles();
                ModifyIndesignDirectory();
                GrantXdlAdminRights();
            }
            else if (GD.Configuration == GlobalData.Config.Express)
            {
                CopyJobOptionsFiles();
                ModifyIndesignDirectory();
                GrantXdlAdminRights();
                ConfigureDirectoryAccess();
            }

            LOG.WriteLine("*** Copy installation files locally ***");
            CopyInstallationFiles();

            RemoveTwainFilesFromSytem32();
            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation", "Version", GD.Version);

            // Remove the groups created by the Print manager setups
            UG.DeleteLocalGroup("Process Manager Administrators");
            UG.DeleteLocalGroup("Process Manager Operators");                       

            if (File.Exists(GD.InstallDirectory + "\\FxConfig.exe"))
            {
                GD.WriteConfigFileForFX(GD.InstallDirectory + "\\fxConfig.xml", LOG);
                IU.RunCommand(GD.InstallDirectory + "\\FxConfig.exe", GD.InstallDirectory + "\\fxConfig.xml");
                // The file holds the passwords in clear text, so it goes once FxConfig.exe has read it.
                File.Delete(GD.InstallDirectory + "\\fxConfig.xml");
            }

            IU.DeleteTempDirectories();
            
            LOG.TraceExit(MethodBase.GetCurrentMethod());

            e.Result = StatusCode.Success;

        } // ProductFinalizeWorker_DoWork


        /// <summary>
        /// This initializes the workflow database and creates two default workflows
        /// </summary>
        private void CreateDefaultWorkflows()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            this.UpdateStatus(RM.GetString("IDS_WFUTIL"));
            this.ProgressBarReset(500);

            IU.StartService("WFDBServer");

            for (int i = 0; i < 6; i++)
            {
                System.Threading.Thread.Sleep(5000);
                this.ProgressBarStep();
            }

            LOG.WriteLine("***  Initialize Database  ***");
            this.UpdateStatus(RM.GetString("IDS_WFUTIL"));
            Process process = new Process();
            try
            {
                InstallerLog innerLogFile = new InstallerLog("WfUtil", LOG.TimePrefix);

                LOG.WriteLine("Logging for WFUtil.exe is in: {0}",
                    Path.GetFileName(innerLogFile.LogFilePath));

                process.StartInfo.FileName = "CMD.EXE";
                process.StartInfo.Arguments = "/C \"\"" + GD.InstallDirectory + "\\WFUtil.exe\"";
                process.StartInfo.Arguments += " /init";
                process.StartInfo.Arguments += " >> " + innerLogFile.LogFileShortPath + "\"";

                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = GD.InstallDirectory;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                LOG.WriteLine("Launching: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);
                process.Start();
                while (!process.WaitForExit(3000))
                {
                    this.ProgressBarStep();
                }
                int exitCode = process.ExitCode;
                process.Close();

                LOG.WriteLine("Returned: " + exitCode.ToString(CultureInfo.InvariantCulture));

                if (exitCode != 0)
                {
                    LOG.AddWarning(InstallerSupport.RM.GetString("IDS_WARNING_2000"));
                    LOG.LogWarning("After reboot, try running: {0}", GD.InstallDirectory + "\\WFUtil.exe /init");
                    LOG.LogWarning("If that fails, try just creating the default workflows by running: {0}", GD.InstallDirectory + "\\WFUtil.exe /CreateDefaultWorkflows");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception initializing database: " + ex.ToString());
            }
            finally
            {
                if (process != null)
                    process.Close();
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        } // CreateDefaultWorkflows


        /// <summary>
        /// This creates the directory for impostion jobs to read from.
        /// </summary>
        private void CreateImpositionJobsDirectory()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            this.UpdateStatus("Creating Imposition Jobs Directory...");
            this.ProgressBarReset(500);
            try
            {
                Directory.CreateDirectory(GD.InstallDirectory + "\\ImpositionJobs");
                LOG.WriteLine("Create Directory: " + GD.InstallDirectory + "\\ImpositionJobs");
            }
            catch
            {
                LOG.WriteLine("Failed to create ImpositionJobs directory: " + GD.InstallDirectory + "\\ImpositionJobs");
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        } // CreateImpositionJobsDirectory


        /// <summary>
        /// This copies the job options files to the appropriate Acrobat Distill Job Options directory
        /// and makes sure they are writeable.
        /// </summary>
        private void CopyJobOptionsFiles()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            string jobOptionsDirectory = (string)IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Adobe\\Acrobat Distiller\\8.0", "JobOptionsFolder", string.Empty);
            if (String.IsNullOrEmpty(jobOptionsDirectory))
            {
                LOG.WriteLine("Error getting jobOptionsDirectory for Acrobat.");
                if (GD.AcrobatRequired)
                    LOG.AddWarning("Unable to located Adobe job options files.");
            }
            else
            {
                this.ModifyJobOptionsDirectory(jobOptionsDirectory);
            }
            // Also copy to the alternate folder, if found.
            jobOptionsDirectory = (string)IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Adobe\\PDF Settings", "", string.Empty);
            if (String.IsNullOrEmpty(jobOptionsDirectory))
            {
                LOG.WriteLine("No entry found for alternate job Options Directory.");
                return;
            }
            else
            {
                this.ModifyJobOptionsDirectory(jobOptionsDirectory);
            }
        } // CopyJobOptionsFiles

        private void ModifyJobOptionsDirectory(string jobOptionsDirectory)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.WriteLine("Job Options Directory: " + jobOptionsDirectory);

            // JOBOPTIONS for Adobe_8 does not work in Windows Vista due to special security settings for the them. So we explcitly delete
            // that and set needed persmissions so that the installation can be successfull.
            if (GD.OperatingSystem == GlobalData.OsProduct.Vista)
                OverrideAdobeSecuritySettingsWindowsVista(jobOptionsDirectory);

            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid), jobOptionsDirectory);
            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.WorldSid), jobOptionsDirectory);

            // Get a list of all files that exist in the Job Options Directory.
            // If we find any, make sure that they have normal attribues rather than read-only.
            string[] jobOptionFileArray = null;  // This is the list of found job options files.

            try
            {
                jobOptionFileArray = Directory.GetFiles(jobOptionsDirectory, "*.joboptions");

                foreach (string s in jobOptionFileArray)
                {
                    try
                    {
                        File.SetAttributes(s, FileAttributes.Normal);
                    }
                    catch (Exception e)
                    {
                        LOG.WriteLine("{0} : {1}", e.Message, s);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Directory.GetFiles(jobOptionsDirectory, '*.joboptions');");
                LOG.WriteLine(ex.ToString());
            }

            // Get a list of job options files that we are shipping with install files.
            // We will copy these to the JobOptions Directory
            string[] svrJobOptionFileArray = null;
            try
            {
                svrJobOptionFileArray = Directory.GetFiles(GD.InstallDirectory, "*.joboptions");
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Directory.GetFiles(GD.InstallDirectory, '*.joboptions');");
                LOG.WriteLine(ex.ToString());
            }

            // Copy all job options files that we are shipping to the Job Options Directory
            if ((svrJobOptionFileArray != null) && (svrJobOptionFileArray.Length > 0))
            {
                LOG.WriteLine("*** Copying Job Options Files ***");
                for (int i = 0; i < svrJobOptionFileArray.Length; i++)
                {
                    try
                    {
                        svrJobOptionFileArray[i] = Path.GetFileName(svrJobOptionFileArray[i]);
                        LOG.WriteLine("Copy: " + GD.InstallDirectory + "\\" + svrJobOptionFileArray[i] + " -> " +
                            jobOptionsDirectory + "\\" + svrJobOptionFileArray[i]);
                        File.Copy(GD.InstallDirectory + "\\" + svrJobOptionFileArray[i], jobOptionsDirectory + "\\" + svrJobOptionFileArray[i], false);
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine(ex.ToString());
                    }
                }

                // Get a list of all job options files in the Job Options Directory.
                // If we find any, make sure that they have normal attribues rather than read-only.
                jobOptionFileArray = Directory.GetFiles(jobOptionsDirectory, "*.joboptions");
                foreach (string s in jobOptionFileArray)
                {
                    try
                    {
                        File.SetAttributes(s, FileAttributes.Normal);
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine("INFO: Problem setting file attributes: " + ex.Message);
                    }
                }
            }
            else
            {
                LOG.WriteLine("INFO: Did not find any job option files to copy.");
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // ModifyJobOptionsDirectory


        /// <summary>
        /// This method will override the custom security settings imposed by Adobe Acrobat in Windows Vista for certain files
        /// so that it can be accessed and modified without Access Denied errors.
        /// </summary>
        /// <param name="fullPath">Full path of the file whose security settings are overidden.</param>
        private void OverrideAdobeSecuritySettingsWindowsVista(string fullPath)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            if (String.IsNullOrEmpty(fullPath))
                throw new System.ArgumentNullException("fullPath");

            // Adobe Acrobat 8 on Windows Vista has custom security settings for the files in program data folder that trigger 
            // Access Denied errors when we attempt to access or change those files. So we have to take Ownership,
            // grant permissions, change attribs and continue with our install.
            try
            {
                DirectoryInfo di = new DirectoryInfo(fullPath);
                string programDataPath = di.Parent.Parent.FullName;

                // takeown /F "C:\ProgramData\Adobe" /A /R  /D Y
                IU.RunCommand("takeown", "/F \"" + programDataPath + "\" /A /R /D Y");

                // icacls "C:\ProgramData\Adobe" /grant administrators:F /T
                IU.RunCommand("icacls", "\"" + programDataPath + "\" /grant administrators:F /T");

                // attrib +R +H "C:\ProgramData\Adobe\*" /S /D

                IU.RunCommand("attrib", "+R +H \"" + programDataPath + "\\*\" /S /D");
                IU.RunCommand("attrib", "-R -H \"" + programDataPath + "\\*\" /S /D");
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: {0}", ex.Message);
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // OverrideAdobeSecuritySettingsWindowsVista


        /// <summary>
        /// This copies indesign files to the appropriate indesign directory
        /// and makes sure indesign files are writeable.
        /// </summary>
        private void ModifyIndesignDirectory()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            string indesignDirectory = (string)IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Adobe\\PDF Admin Settings", "", string.Empty);

            if (String.IsNullOrEmpty(indesignDirectory))
            {
                LOG.WriteLine("InDesign Directory Not Found. No Modifications made.");
            }
            else
            {
                LOG.WriteLine("InDesign Directory: " + indesignDirectory);

                // JOBOPTIONS for Adobe_8 does not work in Windows Vista due to special security settings for the them. So we explcitly delete
                // that and set needed persmissions so that the installation can be successfull.
                if (GD.OperatingSystem == GlobalData.OsProduct.Vista)
                    OverrideAdobeSecuritySettingsWindowsVista(indesignDirectory);

                UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid), indesignDirectory);
                UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.WorldSid), indesignDirectory);

                // Get a list of all files that exist in the InDesign Directory.
                // If we find any, make sure that they have normal attributes rather than read-only.
                string[] indesignFileArray = null;
                try
                {
                    indesignFileArray = Directory.GetFiles(indesignDirectory, "*", SearchOption.AllDirectories);

                    foreach (string s in indesignFileArray)
                    {
                        try
                        {
                            File.SetAttributes(s, FileAttributes.Normal);
                        }
                        catch (Exception e)
                        {
                            LOG.WriteLine("{0} : {1}", e.Message, s);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("Directory.GetFiles(indesignDirectory, '*');");
                    LOG.WriteLine(ex.ToString());
                }
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // ModifyIndesignDirectory


        public void CopyInstallationFiles()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            this.UpdateStatus("Copying Installation Files...");
            this.ProgressBarReset(500);
       
            // Let's make a copy Tool Orant pre-Upgrade directory for uninstall and remove the others
            IU.CopyDirectoryTree(Path.Combine(GD.InstallationTempDirectory, "Orant"), Path.Combine(GD.InstallDirectory, "OrantPreUpgrade"));
            IU.RemoveDirectoryTree(Path.Combine(GD.InstallationTempDirectory, "Export"));
            IU.RemoveDirectoryTree(Path.Combine(GD.InstallationTempDirectory, "Support"));

            LOG.WriteLine("Copying files from: {0} to {1}.", GD.InstallationTempDirectory, GD.InstallerFilesDirectory);
            if (!IU.CopyDirectoryTree(GD.InstallationTempDirectory, GD.InstallerFilesDirectory))
            {
                LOG.WriteLine("Copy error while populating: " + GD.InstallerFilesDirectory);
                this.ShowMessageBox(RM.GetString("IDS_INSTALL_FILES_NOT_COPIED"), GD.ProductInstallerName,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // CopyInstallationFiles


        /// <summary>
        /// This tool grants the appropriate rights listed in the Constants.XdlAdminRights to the User.
        /// </summary>
        private void GrantXdlAdminRights()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            this.UpdateStatus(RM.GetString("IDS_FINALIZE_GRANTING"));
            this.ProgressBarReset(500);

            // If the local account exists, make it a member of local admin group and grant the rights.
            if (UG.UserExists(GD.XdlAdminAccountName))
            {
                UG.AddUserToLocalGroup(GD.XdlAdminAccountName, UG.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid));
                foreach (string s in Constants.XdlAdminRights)
                {
                    GrantRight(GD.XdlAdminAccountName, s);
                }
            }
            else
            {
                LOG.WriteLine("User does not exits: " + GD.XdlAdminAccountName);
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // GrantXdlAdminRights


        /// <summary>
        /// This grants the appropriate rights to the Obrefen CalveLor PrintManager or Publish User account
        /// telling it what rights are needed.
        /// </summary>
        /// <param name="user">User account to grant Rights to</param>
        /// <param name="right">Right to grant to that account</param>
        private void GrantRight(string user, string right)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.WriteLine("   User: {0}, Right: {1}", user, right);

            this.UpdateStatusDetail(user + ": " + right);
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = Path.Combine(GD.InstallationTempDirectory, "NtRights.exe");
                process.StartInfo.Arguments = "+r " + right + " -u \"" + user + "\"";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                LOG.WriteLine("Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);
                process.Start();
                while (!process.WaitForExit(3000))
                {
                    this.ProgressBarStep();
                }
                int exitCode = process.ExitCode;
                process.Close();

                LOG.WriteLine("   Result: " + exitCode.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception granting privileges: " + e.ToString());
                StringBuilder infoMessage = new StringBuilder();
                infoMessage.AppendFormat("Problem granting {0} rights: {1}: {2}", user, right, e.Message);
                LOG.AddWarning(infoMessage.ToString());
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // GrantRight


        /// <summary>
        /// Make appropriate registry entries during finalize
        /// </summary>
        private void FinalizeRegistry()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            Microsoft.Win32.RegistryKey regKey;

            // Disable retention of Application logs
            try
            {
                LOG.WriteLine("Registry Set: [HKLM\\SYSTEM\\CurrentControlSet\\Services\\EventLog\\Application] Retention=\"0\"");
                regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\EventLog\\Application");
                regKey.SetValue("Retention", 0);
                regKey.Close();
            }
            catch (Exception e)
            {
                LOG.WriteLine("INFO: Exception writing registry: {0}", e.ToString());
            }

            if (GD.ControllerMode != GlobalData.ControlMode.FFPM)
            {
                LOG.WriteLine("Associating PDF with domgr.exe...");
                string commandValue = "\"" + GD.InstallDirectory + "\\domgr.exe\" \"%1\"";
                IU.RegistrySetValue(InstallerUtils.HKey.ClassesRoot, "AcroExch.Document.7\\shell\\Print\\command", "", commandValue);
            }

            if (GD.IsAMakeReadyConfig)
            {
                IU.RegistryExport(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Obrefen\\DocuCS", "TempKey.REG");
                IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Obrefen\\DocuCS");
                IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Obrefen\\DocuCS", "Temp", "temp");
                UG.GrantFullControlToRegistryKey(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Obrefen\\DocuCS", UG.GetLocalName(WellKnownSidType.BuiltinUsersSid));
                UG.GrantFullControlToRegistryKey(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Obrefen\\DocuCS", UG.GetLocalName(WellKnownSidType.BuiltinPowerUsersSid));
                IU.RegistryImport("TempKey.REG");
                IU.RegistryDeleteSubKey(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Obrefen\\DocuCS\\Temp");
                IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Obrefen\\DocuCS\\3.5", "InstallDir", GD.InstallDirectory);
            }

            // Set the ImapiService to start automatically.
            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "SYSTEM\\CurrentControlSet\\Services\\ImapiService", "Start", Constants.ServiceStartAutomatic);

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // FinalizeRegistry


        /// <summary>
        /// This configures the install directory
        /// </summary>
        private void ConfigureDirectoryAccess()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Dump the ACL.
            UG.DumpDirectoryAcl(GD.InstallDirectory);

            // Always give administrators full access
            // We shouldn't have to do this because 
            // the desktop installer is supposed to set the permission
            // to the installation directory but pmCopyFiles occasionally
            // resets the permissions.
            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid), GD.InstallDirectory);
            
            if (GD.IsAProcessManagerConfig)
            {
                    // first get the current ACL...
                    DirectorySecurity ds = Directory.GetAccessControl(GD.InstallDirectory);

                    // remove the inherited ACL...
                  ds.SetAccessRuleProtection(true, false); // protected, not inherited (copied)
                    // and reset the new ACL...
                    Directory.SetAccessControl(GD.InstallDirectory, ds);

                    // now grant the Process Manager groups rights...
                   
                    UG.GrantFullAccessToDirectory(GD.ProcessManagerAdministratorsGroup, GD.InstallDirectory);
                    UG.GrantFullAccessToDirectory(GD.ProcessManagerOperatorsGroup, GD.InstallDirectory);
                    UG.GrantFullControlToRegistryKey(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion", GD.ProcessManagerAdministratorsGroup);
                    UG.GrantFullControlToRegistryKey(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion", GD.ProcessManagerOperatorsGroup);

                    // for Windows 7, Everyone and Users need access to execute files under the install directory
                    if (GD.Configuration == GlobalData.Config.ProcessManagerMakeReady)
                    {
                        UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.WorldSid), GD.InstallDirectory);
                        UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.BuiltinUsersSid), GD.InstallDirectory);
                    }            
            }
            else
            {
                // strictly propagate inheritance from the parent ACL and make it mutable (i.e., can be modified with SetAccessControl)
                DirectorySecurity dsInherited = Directory.GetAccessControl(GD.InstallDirectory);
                dsInherited.SetAccessRuleProtection(false, true); // unprotected (inherits from parent)
                Directory.SetAccessControl(GD.InstallDirectory, dsInherited);
       
                // for Windows 7, Everyone and Users need access to execute files under the install directory
                UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.WorldSid), GD.InstallDirectory);
                UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.BuiltinUsersSid), GD.InstallDirectory);
            }

            // Dump the ACL.
            UG.DumpDirectoryAcl(GD.InstallDirectory);

            // Have to give the Everyone Group write access to the twain directory
            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.WorldSid), Environment.GetEnvironmentVariable("SystemRoot") + "\\twain_32");

            // Have to give the Network Service user write access to system32\inetsrv folder.
            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.NetworkServiceSid), Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\inetsrv");

            // Printer Setup needs this directory for configuration
            string CXScannerPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Common Files\\Obrefen\\Scanner";
            if (!Directory.Exists(CXScannerPath))
            {
                try
                {
                    Directory.CreateDirectory(CXScannerPath);
                }
                catch
                {
                    LOG.WriteLine("Error creating directory: {0}", CXScannerPath);

                }
            }
            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.WorldSid), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Common Files\\Obrefen");
            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.BuiltinUsersSid), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Common Files\\Obrefen");
            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.WorldSid), CXScannerPath);
            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.BuiltinUsersSid), CXScannerPath);

            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.WorldSid), GD.FixedDirectory);

            // Have to give the NticketCmd user read access to printeradmin directory.
            string printerAdminPath = GD.FixedDirectory + "\\PrinterAdmin";
            if (!Directory.Exists(printerAdminPath))
            {
                try
                {
                    Directory.CreateDirectory(printerAdminPath);
                }
                catch
                {
                    LOG.WriteLine("Error creating directory: {0}", printerAdminPath);
                }
            }
            UG.GrantFullAccessToDirectory(UG.GetLocalName(WellKnownSidType.WorldSid), printerAdminPath);

            // Remove the Make Ready users group
            UG.DeleteLocalGroup("Obrefen CalveLor Makeready Users");

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // ConfigureDirectoryAccess

        /// <summary>
        /// This removes the TWAIN files from the system directory.
        /// </summary>
        private void RemoveTwainFilesFromSytem32()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            string[] files = new string[] {
                    "twain_32.dll", "twain.dll", "twunk_16.exe", "twunk_32.exe"};

            string targetFile = string.Empty;
            foreach (string file in files)
            {
                try
                {
                    targetFile = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.System), file);
                    if (File.Exists(targetFile))
                    {
                        File.Delete(targetFile);
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine(e.ToString());
                    NativeMethods.MoveFileEx(targetFile, null, NativeMethods.MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
                }
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // RemoveTwainFilesFromSytem32

        //***********************************************************************
        // WIZARD BUTTON METHODS
        //***********************************************************************
        #region Wizard Button Methods

        private void ProductFinalize_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Can not cancel while in the middle of the background worker
            e.Cancel = true;

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        } // ProductFinalize_QueryCancel


        private void ProductFinalize_WizardBack(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Disable back
            e.Cancel = true;

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // ProductFinalize_WizardBack


        private void ProductFinalize_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Allow the pages to have their normal progression

            LOG.TraceExit(MethodBase.GetCurrentMethod());

        } // ProductFinalize_WizardNext

        #endregion // Wizard Button Methods


        /// <summary>
        /// Set up this page's graphics.
        /// </summary>
        private void ProductFinalize_Load(object sender, EventArgs e)
        {
            // Set up this page's text.
            Banner.Title = RM.GetString("IDS_FINAL_TITLE");
            Banner.Subtitle = RM.GetString("IDS_FINAL_SUBTITLE");

            LoadAnimation(InstallerSupport.RM.GetObject("animation_finalizeInstall") as Image);
        }
    }
}
