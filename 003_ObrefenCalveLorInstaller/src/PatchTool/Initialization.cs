/*
 * A wizard page that prepares a patch run when it becomes active: it disables the wizard buttons,
 * archives stale log files, loads version and setup data into the shared GlobalData singleton,
 * then re-enables the buttons and presses Next. DoInitialization reads the build version from the
 * assembly, reads the previously installed version from the registry, sets the source and temp
 * directories, stores the admin account password and reads PatchTool.ini to choose the controller
 * mode and product names. CleanupInstallerLogs runs first and moves older log, cab and rpt files
 * into per-run history folders. Any exception from DoInitialization leaves the page without
 * pressing Next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Obrefen.CalveLor.Installer.PatchTool.Properties;

namespace Obrefen.CalveLor.Installer.PatchTool
{
    /// <summary>
    /// Patch Tool Initialization.
    /// </summary>
	public class Initialization : WizardFullPage
	{
        /// <summary>
        /// Disposed in Dispose only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Shared helpers captured when the page is constructed; every method here writes through
        /// them, and GD is the same singleton that PatchToolSheet reads for its title.
        /// </summary>
        internal InstallerLog LOG = Program.Log;

        internal InstallerUtils IU = Program.IU;

        internal UserGroup UG = Program.UG;

        /// <summary>
        /// Values written to GD here (Version, ProductInstallerName and others) are read later by
        /// other wizard parts.
        /// </summary>
        internal GlobalData GD = GlobalData.Instance;

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public Initialization()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Do the needed tasks needed to initiate the UI
        /// </summary>
        private void DoInitialization()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // A missing BuildInfoAttribute makes info null, so reading info.Version throws; that
            // exception is caught below and rewrapped like every other version failure.
            try
            {
                BuildInfoAttribute info = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(BuildInfoAttribute)) as BuildInfoAttribute;
                GD.Version = info.Version;
                if (String.IsNullOrEmpty(GD.Version) || GD.Version.StartsWith("0", StringComparison.OrdinalIgnoreCase))
                {
                    // Thrown only to reach the catch, so every failure produces the same log lines
                    // and message.
                    throw new InstallerException();
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Unable to get version from AssemblyConfigurationAttribute.");
                LOG.WriteLine(ex.ToString());
                // Propagates out of the SetActive handler, so the buttons are never re-enabled and
                // Next is not pressed.
                throw new InstallerException("Unable to get version from AssemblyConfigurationAttribute.",ex);
            }

            // Get the Current Version of this product
            GD.PreviousVersion = IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "Version", string.Empty) as String;
            if (GD.PreviousVersion.StartsWith("7.0o", StringComparison.OrdinalIgnoreCase) || GD.PreviousVersion.StartsWith("7.0p", StringComparison.OrdinalIgnoreCase))
            {
                LOG.WriteLine("Previous Version found was: {0}, changing to 7.0.0.0", GD.PreviousVersion);
                GD.PreviousVersion = "7.0.0.0";
            }

            // Both source and temp directories are set to the folder that contains the running
            // assembly.
            GD.InstallationSourceDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            GD.InstallationTempDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The dump runs before the password and the ini-derived mode and names are set, so
            // those values do not appear in it.
            GD.DumpGlobalData(LOG);

            string acctName, acctPwd;
            acctName = acctPwd = string.Empty;
            // The ref strings start empty and are filled by the call; only the password is copied
            // into GD.
            UG.GetXdlAdminAccountInformation(ref acctName, ref acctPwd);
            GD.XdlAdminAccountPassword = acctPwd;
            
			GD.InstallationTempDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // PatchTool.ini must sit next to the executable; without it, initialization stops.
            string patchToolIni = Path.Combine(GD.InstallationTempDirectory, "PatchTool.ini");
            if (File.Exists(patchToolIni))
            {
                LOG.WriteLine("Using patch tool ini: {0}", patchToolIni);
            }
            else
            {
                LOG.WriteLine("INFO: Unable to locate PatchTool.ini");

                throw new FileNotFoundException(Resources.IDS_ERROR_FATALINIT);
            }

            // When the Feature key is absent, "Main" is used; upper-casing makes the match
            // case-insensitive, so "ffpm" selects the FFPM branch.
            string feature = IU.ReadPrivateProfileString("PATCHTOOL", "Feature", "Main", patchToolIni);
            feature = feature.ToUpperInvariant();

            switch (feature)
            {
                // The Main mode also picks ProductName from GD.Configuration; for any
                // configuration other than the four tested, ProductName keeps its previous value.
                case "MAIN":
                    GD.ControllerMode = GlobalData.ControlMode.Main;
                    GD.ProductInstallerName = Resources.IDS_PATCH_NAME_MAIN;
                    LOG.WriteLine(" Controller mode = CalveLor Main.");
                    if (GD.Configuration == GlobalData.Config.ProcessManager)
                    {
                        GD.ProductName = Resources.IDS_PRODUCT_NAME_PROCMGR;
                    }
                    else if (GD.Configuration == GlobalData.Config.ProcessManagerMakeReady)
                    {
                        GD.ProductName = Resources.IDS_PRODUCT_NAME_PROCMGR_MR;
                    }
                    else if (GD.Configuration == GlobalData.Config.MakeReady)
                    {
                        GD.ProductName = Resources.IDS_PRODUCT_NAME_MR;
                    }
                    else if (GD.Configuration == GlobalData.Config.Web)
                    {
                        GD.ProductName = Resources.IDS_PRODUCT_NAME_WEB;
                    }
                    break;
                case "FFPM":
                    GD.ControllerMode = GlobalData.ControlMode.FFPM;
                    GD.ProductInstallerName = Resources.IDS_PATCH_NAME_PM;
                    LOG.WriteLine(" Controller mode = Print Manager.");
                    break;
                case "FFPMAPP":
                    GD.ControllerMode = GlobalData.ControlMode.FFPMAPP;
                    GD.ProductInstallerName = Resources.IDS_PATCH_NAME_PMAPP;
                    LOG.WriteLine(" Controller mode = Print Manager APP.");
                    break;
                case "RSC":
                    GD.ControllerMode = GlobalData.ControlMode.RemoteClients;
                    GD.ProductInstallerName = Resources.IDS_PATCH_NAME_RSC;
                    LOG.WriteLine(" Controller mode = Standalone Remote Clients.");
                    break;
                case "SARMS":
                    GD.ControllerMode = GlobalData.ControlMode.RmsSA;
                    GD.ProductInstallerName = Resources.IDS_PATCH_NAME_SARMS;
                    LOG.WriteLine(" Controller mode = Standalone RMS.");
                    break;
                case "EXPRESS":
                    GD.ControllerMode = GlobalData.ControlMode.Express;
                    GD.ProductInstallerName = Resources.IDS_PATCH_NAME_EXPRESS;
                    LOG.WriteLine(" Controller mode = Express to Print.");
                    break;
                default:
                    // An unrecognized feature marks the shared status as failed before the fatal
                    // exception is thrown.
                    StatusCode.Instance.Code = StatusCode.Failed;
                    LOG.WriteLine(" Controller mode = Unknown.");
                    throw new FileNotFoundException(Resources.IDS_ERROR_FATALINIT);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Processes the SetActive event, called when the page loads.
        /// Do the installation work for now.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Cancel event args</param>
        private void Initialization_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The order matters: buttons are disabled while work runs, logs are archived before
            // the new run's setup, and Next is pressed only after initialization succeeds, so the
            // page advances without user input.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            EnableAllWizardButtons(false);
            CleanupInstallerLogs();
            DoInitialization();
            EnableAllWizardButtons(true);
            PressButton(WizardButtons.Next);

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Clean up stale log files and move them into the install history.
        /// </summary>
        private void CleanupInstallerLogs()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // All three folders are built from GD.LogsDirectory by appending a fixed suffix.
            string logFolder = GD.LogsDirectory + @"\OldLogs";
            string tempLogFolder = GD.LogsDirectory + @"\PatchLogs";
            string movedLogFolder = GD.LogsDirectory + @"\InstallHistory";
            List<string> fileList = new List<string>();

            // Move old install logs
            if (Directory.Exists(logFolder))
            {
                // Subfolders of OldLogs and PatchLogs are searched too, while the logs root is
                // searched only at its top level.
                AddFileToList(fileList, logFolder, "*.log", SearchOption.AllDirectories);
                AddFileToList(fileList, logFolder, "*.cab", SearchOption.AllDirectories);
                AddFileToList(fileList, logFolder, "*.rpt", SearchOption.AllDirectories);
            }

            // Move temp logs
            if (Directory.Exists(tempLogFolder))
            {
                AddFileToList(fileList, tempLogFolder, "*.log", SearchOption.AllDirectories);
                AddFileToList(fileList, tempLogFolder, "*.cab", SearchOption.AllDirectories);
                AddFileToList(fileList, tempLogFolder, "*.rpt", SearchOption.AllDirectories);
            }

            // Move flat logs (e.g. CM logs)
            AddFileToList(fileList, GD.LogsDirectory, "*.log", SearchOption.TopDirectoryOnly);
            AddFileToList(fileList, GD.LogsDirectory, "*.cab", SearchOption.TopDirectoryOnly);
            AddFileToList(fileList, GD.LogsDirectory, "*.rpt", SearchOption.TopDirectoryOnly);

            try
            {
                if (!Directory.Exists(movedLogFolder))
                {
                    Directory.CreateDirectory(movedLogFolder);
                }

                string destDir = string.Empty;
                string sOldTime = string.Empty;
                // The current run's timestamp prefix; files whose first 16 characters match it
                // belong to this run and are left where they are.
                string sCurTime = LOG.TimePrefix.ToString(LOG.PrefixFormat,CultureInfo.InvariantCulture);

                foreach (string file in fileList)
                {
                    try
                    {
                        // A name shorter than 16 characters makes Substring throw; the outer
                        // per-file catch logs it and the file stays in place.
                        sOldTime = Path.GetFileName(file).Substring(0, 16);
                        if (!sOldTime.Equals(sCurTime, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                // Names containing ".INSTALL" or ".PATCH", in any case, go into
                                // InstallHistory under a folder named by their 16-character
                                // prefix; other files are moved into the logs root.
                                if (file.ToUpperInvariant().Contains(".INSTALL") || file.ToUpperInvariant().Contains(".PATCH"))
                                {
                                    destDir = Path.Combine(movedLogFolder, sOldTime);
                                }
                                else
                                {
                                    destDir = GD.LogsDirectory;
                                }
                                if (!Directory.Exists(destDir))
                                {
                                    Directory.CreateDirectory(destDir);
                                }

                                // File.Move throws if the destination file already exists; the
                                // catch logs it and the loop moves on to the next file.
                                File.Move(file, Path.Combine(destDir, Path.GetFileName(file)));
                            }
                            catch (Exception ex)
                            {
                                LOG.WriteLine("INFO: Unable to move {0} to {1}", Path.GetFileName(file), destDir);
                                LOG.WriteLine("INFO: " + ex.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine("INFO: " + ex.ToString());
                    }
                }

                // clean up old install folder
                {
                    try
                    {
                        // Limit old log files to 50 directories
                        DirectoryInfo directory = new DirectoryInfo(movedLogFolder);
                        // Only direct subfolders of InstallHistory count toward the limit.
                        DirectoryInfo[] directoryList = directory.GetDirectories("*", SearchOption.TopDirectoryOnly);
                        const int maxNumberOfLogFolders = 50;
                        if (directoryList.Length > maxNumberOfLogFolders)
                        {
                            List<string> folderList = new List<string>();
                            foreach (DirectoryInfo dir in directoryList)
                            {
                                folderList.Add(dir.FullName);
                            }
                            // Sorted by full path, so the folders removed are the first names in
                            // that order; their names are the timestamp prefixes of their runs.
                            folderList.Sort();

                            // delete the oldest folders beyond the limit
                            int endIndex = directoryList.Length - maxNumberOfLogFolders;
                            // With 53 folders, endIndex is 3, so the first three sorted folders
                            // are removed and 50 remain.
                            for (int index = 0; index < endIndex; index++)
                            {
                                try
                                {
                                    // Each folder is deleted recursively; a failure is logged and
                                    // the loop continues with the next folder.
                                    Directory.Delete(folderList[index], true);
                                }
                                catch (Exception ex)
                                {
                                    LOG.WriteLine("INFO: " + ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine("INFO: " + ex.ToString());
                    }

                    // remove folders that should have been empty but may still exist
                    if (Directory.Exists(logFolder))
                    {
                        // OldLogs and PatchLogs are deleted with any files that failed to move; if
                        // the first delete throws, the outer catch skips the second.
                        Directory.Delete(logFolder, true);
                    }

                    if (Directory.Exists(tempLogFolder))
                    {
                        Directory.Delete(tempLogFolder, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: " + ex.ToString());
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Appends every match to the list; if the search throws (for example because the folder is
        /// missing), the error is logged and nothing is added.
        /// </summary>
        private void AddFileToList(List<string> list, string path, string searchPattern, SearchOption searchOption)
        {
            try
            {
                string[] files = Directory.GetFiles(path, searchPattern, searchOption);
                foreach (string file in files)
                {
                    list.Add(file);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: " + ex.ToString());
            }
        }
        
        /// <summary>
        /// Disposes of the resources (other than memory) used by the
        /// <see cref="T:System.Windows.Forms.Form"></see>.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged
        /// resources; false to releases only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The contained components are released only on an explicit dispose, never from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 15.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(248, 66);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(145, 25);
            this.label1.TabIndex = 1;
            this.label1.Text = "Initializing...";
            // 
            // Initialization
            // 
            this.Controls.Add(this.label1);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Name = "Initialization";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Initialization_SetActive);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
    #endregion Initialization
	}
}
