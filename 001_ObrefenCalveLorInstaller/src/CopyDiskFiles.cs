/*
 * Runs a wizard page that stages files from the installation media onto the local disk before the
 * install continues. When the page becomes active it disables the wizard buttons and starts a
 * background worker. The worker copies the Oracle, SQL Express and service pack trees that the
 * chosen configuration needs, asking for another disk when its folder is not found beside the
 * source, and then makes sure disk 1 is available again. Folder browsing asked for by the worker
 * is marshalled to the UI thread, and the shared GlobalData source directory it changes is
 * restored before the disk 1 check. The worker's outcome becomes a status code that either moves
 * on to the next page or jumps to the Finish page.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Resources;

using Obrefen.CalveLor.Installer;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;


namespace Obrefen.CalveLor.Installer
{
    ///**************************************************************************
    /// <summary>
    /// Copies the source files from the Installation CD or DVD to the default
    /// location on the installation system.
    /// </summary>
    ///**************************************************************************
    public class CopyDiskFiles : WizardConfigurePage
    {
        #region Private Data
        private IContainer components;
        /// <summary>
        /// Runs CopyDiskFilesWorker_DoWork off the UI thread and reports to
        /// CopyDiskFilesWorker_RunWorkerCompleted; both handlers are attached in
        /// InitializeComponent.
        /// </summary>
        private BackgroundWorker CopyDiskFilesWorker;
        /// <summary>
        /// These references are taken from Program and GlobalData when the page is constructed, so
        /// the page shares their log, resources and installation settings with the rest of the
        /// installer.
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private readonly ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;
        #endregion

        /// <summary>
        /// Lets FinalizeWork be posted to the UI thread with its status code when the completion
        /// handler runs on another thread.
        /// </summary>
        private delegate void FinalizeWorkDelegate(int result);

        ///**********************************************************************
        /// <summary>
        /// C'tor.
        /// </summary>
        ///**********************************************************************
        public CopyDiskFiles()
        {
            InitializeComponent();
        }

        ///**********************************************************************
        /// <summary>
        /// Background worker RunWorkerCompleted event.
        /// </summary>
        ///**********************************************************************
        private void CopyDiskFilesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Turns the worker's outcome into one of the StatusCode values that FinalizeWork
            // switches on.
            int result = 0;
            // The worker doesn't set DoWorkEventArgs.Cancel, so a user cancel from a disk prompt
            // arrives below as a Result of StatusCode.Canceled, not through this flag.
            if (e.Cancelled)
            {
                result = StatusCode.Canceled;
                LOG.WriteLine("RunWorkerCompleted: Cancelled");
            }
            else if (e.Error != null)
            {
                result = StatusCode.Failed;
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.ToString());
            }
            else
            {
                // Result is an int because DoWork only ever stores StatusCode.Canceled or
                // StatusCode.Success in it.
                result = (int)e.Result;
                LOG.WriteLine("RunWorkerCompleted: Result: " + e.Result.ToString());
            }

            // The completion event normally arrives on the thread that started the worker. This
            // check still sends FinalizeWork to the control's own thread if it arrives elsewhere,
            // and BeginInvoke returns without waiting for it.
            if (InvokeRequired)
            {
                FinalizeWorkDelegate method = new FinalizeWorkDelegate(FinalizeWork);
                BeginInvoke(method, result);
            }
            else
            {
                FinalizeWork(result);
            }
        }

        ///**********************************************************************
        /// <summary>
        /// Update UI with the background worker result.
        /// </summary>
        ///**********************************************************************
        private void FinalizeWork(int result)
        {
            // Success re-enables the buttons and presses Next so the wizard moves on without user
            // action. Cancel re-enables them and jumps to Finish. Failure jumps to Finish with the
            // buttons left disabled.
            switch (result)
            {
                case StatusCode.Success:
                    StatusCode.Instance.Code = StatusCode.Success;
                    EnableAllWizardButtons(true);
                    PressButton(WizardButtons.Next);
                    break;

                case StatusCode.Canceled:
                    StatusCode.Instance.Code = StatusCode.Canceled;
                    EnableAllWizardButtons(true);
                    SetActivePage("Finish");
                    break;

                case StatusCode.Failed:
                    StatusCode.Instance.Code = StatusCode.Failed;
                    SetActivePage("Finish");
                    break;

                // Any other code is recorded as a failure with an explanatory message, so the
                // Finish page never sees an unknown status.
                default:
                    StatusCode.Instance.Code = StatusCode.Failed;
                    StatusCode.Instance.Message = "Invalid Return Code, Send Log To Development For Analysis.";
                    LOG.WriteLine(StatusCode.Instance.Message);
                    SetActivePage("Finish");
                    break;
            }
        }

        ///**********************************************************************
        /// <summary>
        /// Page Set Active event.
        /// </summary>
        ///**********************************************************************
        private void CopyDiskFiles_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Back, Next and Cancel stay visible but disabled while the copy runs. QueryCancel and
            // WizardBack veto those actions too.
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            EnableAllWizardButtons(false);
            Cursor = Cursors.WaitCursor;
            UpdateStatus(RM.GetString("IDS_COPYFILES_INPROGRESS"));

            try
            {
                // RunWorkerAsync throws InvalidOperationException if the worker is still busy, for
                // example when the page is activated again before an earlier copy has completed.
                this.CopyDiskFilesWorker.RunWorkerAsync();
            }
            catch (System.InvalidOperationException ex)
            {
                LOG.WriteLine(ex.ToString());
                // A start failure skips the copy entirely and treats the page as failed.
                StatusCode.Instance.Code = StatusCode.Failed;
                SetActivePage("Finish");
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        ///**********************************************************************
        /// <summary>
        /// Background Worker DoWork function to copy the files.
        /// </summary>
        ///**********************************************************************
        private void CopyDiskFilesWorker_DoWork(object sender, DoWorkEventArgs ea)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // The progress bar is reset before any copying; CopyTree then steps it once for each
            // file copied.
            this.ProgressBarReset(5000);

            DialogResult promptResult = DialogResult.OK;

            // Disk prompts can repoint GD.InstallationSourceDirectory at a browsed folder, so the
            // starting value is kept here and put back before disk 1 is checked.
            string saveSourcePath = GD.InstallationSourceDirectory;
            string sourceRoot = GD.InstallationSourceDirectory;

            try
            {
                // When the source is a disk folder, matched without regard to case, its parent
                // becomes the root so the other disks' folders are looked up beside it. For
                // example a source of D:\Media\CDCalveLor01 gives a root of D:\Media and a disk 2
                // path of D:\Media\CDCalveLor02.
                if (GD.InstallationSourceDirectory.ToUpperInvariant().Contains("CDCALVELOR"))
                {
                    DirectoryInfo diSource = new DirectoryInfo(GD.InstallationSourceDirectory);
                    sourceRoot = diSource.Parent.FullName;
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("INFO: Exception getting source directory: {0}", e.ToString());
                throw;
            }

            // Source directories for the subfolders on the CD.
            string disk2SourcePath = Path.Combine(sourceRoot, @"CDCalveLor02");
            // The disk 3 and supplement folders are looked up under the same root as disk 2, so a
            // source of D:\Media\CDCalveLor01 gives D:\Media\CDSupp02 for the service pack.
            string disk3SourcePath = Path.Combine(sourceRoot, @"CDCalveLor03");
            string supp2SourcePath = Path.Combine(sourceRoot, @"CDSupp02");

            // Check for Oracle (additional files from Disk 2)
            if (GD.DatabaseConfigurationMode == GlobalData.DatabaseConfigMode.NewInstall)
            {
                LOG.WriteLine("Disk Copy: Need database files, copy disk 2.");

                try
                {
                    LOG.WriteLine("Copying Disk 2, Oracle");
                    UpdateStatus(RM.GetString("IDS_COPYFILES_DISKCOPY02"));

                    // If the disk 2 folder sits beside the source, the copy is taken from it
                    // directly. Otherwise the user is asked to insert disk 2, and the copy is read
                    // from whatever location the prompt leaves in GD.InstallationSourceDirectory.
                    if (Directory.Exists(disk2SourcePath))
                    {
                        CopyDirectoryTree(Path.Combine(disk2SourcePath, @"CalveLor\Oracle"), Path.Combine(GD.StagingArea, @"Oracle10g"));
                    }
                    else
                    {
                        promptResult = PromptForDisk(2);
                        // On cancel nothing is copied, and promptResult keeps Cancel so that every
                        // later section is skipped and the page reports Canceled.
                        if (promptResult != DialogResult.Cancel)
                        {
                            CopyDirectoryTree(Path.Combine(GD.InstallationSourceDirectory, @"CalveLor\Oracle"), Path.Combine(GD.StagingArea, @"Oracle10g"));
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine("ERROR: Exception copying Disk 2: {0}", e.ToString());
                    // Rethrowing ends DoWork, so the worker completes with e.Error set and the
                    // page fails.
                    throw;
                }
            }

            // Check for embedded SQL Express (files from disk 3)
            if (GD.CmsConfiguration == GlobalData.CMSConfig.Server && promptResult != DialogResult.Cancel)
            {
                LOG.WriteLine("Disk Copy: SqlExpress");

                try
                {
                    UpdateStatus(RM.GetString("IDS_COPYFILES_DISKCOPY03"));
                    if (Directory.Exists(disk3SourcePath))
                    {
                        // The SQL Express files go to the root of the staging area's drive, not
                        // inside the staging area. A staging area of C:\Stage gives
                        // C:\Microsoft\SqlExpress.
                        CopyDirectoryTree(Path.Combine(disk3SourcePath, @"CalveLor\SqlExpress"), Path.Combine(Path.GetPathRoot(GD.StagingArea), @"Microsoft\SqlExpress"));
                    }
                    else
                    {
                        promptResult = PromptForDisk(3);
                        if (promptResult != DialogResult.Cancel)
                        {
                            CopyDirectoryTree(Path.Combine(GD.InstallationSourceDirectory, @"CalveLor\SqlExpress"), Path.Combine(Path.GetPathRoot(GD.StagingArea), @"Microsoft\SqlExpress"));
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine("ERROR: Exception copying SQL Express files: {0}", e.ToString());
                    throw;
                }
            }

            // Check for service packs (additional operating system files from disk "10")
            if (GD.InstallWindowsServicePack && promptResult != DialogResult.Cancel)
            {
                string spFolder = string.Empty;

                // Every operating system other than Server 2003 takes the XPSP folder.
                if (GD.OperatingSystem == GlobalData.OsProduct.Server2003)
                {
                    LOG.WriteLine("Disk Copy: Need Server 2003 Service Pack 2, copy from CD Supp02.");
                    spFolder = "Server2003SP";
                }
                else
                {
                    LOG.WriteLine("Disk Copy: Need Windows XP Service Pack 2, copy from CD Supp02.");
                    spFolder = "XPSP";
                }

                try
                {
                    UpdateStatus(RM.GetString("IDS_COPYFILES_DISKCOPYSUPP02"));
                    if (Directory.Exists(supp2SourcePath))
                    {
                        CopyDirectoryTree(Path.Combine(supp2SourcePath, spFolder), Path.Combine(GD.StagingArea, @"ServicePack"));
                    }
                    else
                    {
                        // Disk 11 is the prompt whose label file is supp2.label.
                        promptResult = PromptForDisk(11);
                        if (promptResult != DialogResult.Cancel)
                        {
                            CopyDirectoryTree(Path.Combine(GD.InstallationSourceDirectory, spFolder), Path.Combine(GD.StagingArea, @"ServicePack"));
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine("ERROR: Exception copying Disk Supp02: {0}", e.ToString());
                    throw;
                }
            }

            // Check if I still have the first disk in the drive.
            try
            {
                // Restoring the saved path makes the disk 1 check look at the original source
                // rather than at a folder browsed for another disk.
                GD.InstallationSourceDirectory = saveSourcePath;
                string label1FileName;
                // These label names must match those that PromptForDisk uses for disk 1, or a disk
                // accepted here could be rejected by the prompt, or the other way round.
                switch (GD.ControllerMode)
                {
                    case GlobalData.ControlMode.RemoteClients:
                        label1FileName = "rsc1.label";
                        break;

                    case GlobalData.ControlMode.FFPMAPP:
                        label1FileName = "ffpmapp1.label";
                        break;

                    case GlobalData.ControlMode.FFPM:
                        label1FileName = "ffpm1.label";
                        break;

                    case GlobalData.ControlMode.RmsSA:
                        label1FileName = "sarms1.label";
                        break;

                    case GlobalData.ControlMode.Express:
                        label1FileName = "Express1.label";
                        break;

                    default:
                        label1FileName = "CalveLor1.label";
                        break;
                }

                // After a cancel the disk 1 check is skipped, and the page reports Canceled.
                if (promptResult != DialogResult.Cancel)
                {
                    // PromptForDisk(1) runs only when the label is missing or carries a different
                    // version; if it ends by browsing, the source directory stays at the browsed
                    // folder.
                    if (DiskLabelFound(Path.Combine(GD.InstallationSourceDirectory, label1FileName)) == false)
                    {
                        promptResult = PromptForDisk(1);
                    }
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("ERROR: Exception looking for disk 1: {0}", e.ToString());
                throw;
            }

            // A cancel at any prompt, including the final disk 1 prompt, makes the whole page
            // report Canceled even if earlier trees were copied.
            if (promptResult == DialogResult.Cancel)
            {
                ea.Result = StatusCode.Canceled;
            }
            else
            {
                ea.Result = StatusCode.Success;
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        ///**********************************************************************
        /// <summary>
        /// Display a message asking for a new CD.
        /// </summary>
        ///
        /// <param name="diskNum">disk requested</param>
        ///**********************************************************************
        private DialogResult PromptForDisk(int diskNum)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            string labelFile = string.Empty;
            string message = "";
            DialogResult result = DialogResult.OK;

            // Maps a disk number to the label file that proves the right disk is present and to
            // the message asking for it. For disk 1 both depend on the controller mode, and
            // Express shares the default message. Any other number leaves both empty; the label
            // path is then the directory itself, which is never found as a file, so only a cancel
            // ends the prompt loop.
            switch (diskNum)
            {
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

                case 10:
                    labelFile = "supp1.label";
                    message = RM.GetString("IDS_COPYFILES_INSERTSUPP01");
                    break;

                case 11:
                    labelFile = "supp2.label";
                    message = RM.GetString("IDS_COPYFILES_INSERTSUPP02");
                    break;

                default:
                    break;
            }

            try
            {
                // The loop repeats until a label with the expected version is found or the result
                // is Cancel. OK with no label file at the current location opens the folder
                // browser, and cancelling the browser returns Cancel at once. Cancel on the
                // message asks for confirmation: Yes becomes Cancel, while No leaves a result that
                // keeps the loop prompting. OK when a label file of the wrong version is present
                // simply shows the message again.
                while (!DiskLabelFound(Path.Combine(GD.InstallationSourceDirectory, labelFile)) && result != DialogResult.Cancel)
                {
                    result = ShowMessageBox(message, GD.ProductInstallerName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    if (result != DialogResult.Cancel && !File.Exists(Path.Combine(GD.InstallationSourceDirectory, labelFile)))
                    {
                        result = BrowseForFolder();
                    }
                    else if (result == DialogResult.Cancel ||
                        string.IsNullOrEmpty(GD.InstallationSourceDirectory))
                    {
                        // Prompt cancel
                        result = ShowMessageBox(RM.GetString("IDS_CANCEL_QUESTION"), GD.ProductInstallerName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (result == DialogResult.Yes)
                        {
                            result = DialogResult.Cancel;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception isn't rethrown, so the caller gets whatever result was held when
                // it happened and carries on.
                LOG.WriteLine("INFO: Exception waiting for the correct disk: {0}", e.ToString());
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());

            return result;
        }

        ///**********************************************************************
        /// <summary>
        /// Prompt for the folder where the disk is mounted.
        /// </summary>
        ///**********************************************************************
        private delegate DialogResult BrowseForFolderDelegate();
        /// <summary>
        /// PromptForDisk runs on the worker thread, so this call re-enters itself through Invoke on
        /// the UI thread and waits there for the dialog's result.
        /// </summary>
        private DialogResult BrowseForFolder()
        {
            if (this.InvokeRequired)
            {
                BrowseForFolderDelegate method = new BrowseForFolderDelegate(BrowseForFolder);
                return (DialogResult)this.Invoke(method);
            }
            else
            {
                FolderBrowserDialog folderDialog = new FolderBrowserDialog();
                folderDialog.Description = RM.GetString("IDS_COPYFILES_LOCATEDISK");
                folderDialog.ShowNewFolderButton = false;
                folderDialog.RootFolder = Environment.SpecialFolder.MyComputer;

                // The dialog is owned by this page, so it stays in front of the wizard.
                DialogResult resultBrowse = folderDialog.ShowDialog(this);

                if (resultBrowse != DialogResult.Cancel)
                {
                    // A trailing separator is trimmed before the folder is stored as the new
                    // source directory.
                    GD.InstallationSourceDirectory = (folderDialog.SelectedPath).TrimEnd(Path.DirectorySeparatorChar);
                }
                else
                {
                    // An empty source directory marks that no folder was chosen; PromptForDisk
                    // tests for it when deciding whether to ask about cancelling.
                    GD.InstallationSourceDirectory = string.Empty;
                }

                return resultBrowse;
            }
        }

        ///**********************************************************************
        /// <summary>
        /// Check if the label file is on this CD.
        /// </summary>
        ///**********************************************************************
        private bool DiskLabelFound(string labelFile)
        {
            bool result = false;

            // A missing label file counts as the wrong disk, and nothing is read from it.
            if (File.Exists(labelFile))
            {
                string diskVersion = IU.ReadPrivateProfileString("CalveLor", "Version", "0.0.0.0", labelFile);
                result = diskVersion.StartsWith(GD.Version.Split(' ')[0], StringComparison.OrdinalIgnoreCase);
            }

            return result;
        }

        ///**********************************************************************
        /// <summary>
        /// Recursively copy the files from the source directory to the
        /// destination directory.
        /// </summary>
        ///**********************************************************************
        protected bool CopyDirectoryTree(string source, string destination)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            LOG.WriteLine("Source dir: " + source);
            LOG.WriteLine("Destination: " + destination);

            // A missing source raises InstallerException, which DoWork rethrows, so the page fails
            // rather than silently skipping that tree.
            if (!Directory.Exists(source))
            {
                throw new InstallerException("Copy Disk Files: Missing source directory.");
            }

            // CopyTree either returns true or throws, so copy problems reach callers as
            // exceptions, not as a false result.
            bool result = CopyTree(source, destination);

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return result;
        }

        ///**********************************************************************
        /// <summary>
        /// Recursion assistance to actually copy the files and directories.
        /// </summary>
        ///**********************************************************************
        private bool CopyTree(string src, string dest)
        {
            string[] entries;
            bool result = true;

            // With the trailing separator in place, destination file paths can be built by
            // appending the file name.
            if (dest[dest.Length - 1] != Path.DirectorySeparatorChar)
            {
                dest += Path.DirectorySeparatorChar;
            }

            try
            {
                if (!Directory.Exists(dest))
                {
                    // CreateDirectory also creates any missing parent folders of the destination.
                    Directory.CreateDirectory(dest);
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("ERROR: Exception creating directory for file copy: {0}", e.ToString());
                throw;
            }

            try
            {
                // The entries cover both files and subdirectories; the Directory.Exists test below
                // tells them apart.
                entries = Directory.GetFileSystemEntries(src);
            }
            catch (Exception e)
            {
                LOG.WriteLine("ERROR in file copy source. ");
                LOG.WriteLine("Exception: " + e.ToString());
                LOG.WriteLine(e.ToString());
                throw;
            }

            foreach (string s in entries)
            {
                if (Directory.Exists(s))
                {
                    // Each subdirectory is recreated under the destination with the same name and
                    // copied recursively.
                    result = CopyTree(s, Path.Combine(dest, Path.GetFileName(s)));
                }
                else
                {
                    try
                    {
                        UpdateStatusDetail(Path.GetFileName(s));
                        // Existing files at the destination are overwritten, so copying the same
                        // disk again replaces earlier files.
                        File.Copy(s, dest + Path.GetFileName(s), true);
                        // The step happens only after a successful copy, so the bar is not
                        // advanced for files that failed.
                        this.ProgressBarStep();
                    }
                    catch (Exception e)
                    {
                        // A file that fails to copy is logged. Unless an earlier copy of it is
                        // already there, the error is rethrown and fails the page.
                        LOG.WriteLine("Error on file copy: {0}", s);
                        LOG.WriteLine("Exception: " + e.ToString());
                        if (!File.Exists(dest + Path.GetFileName(s)))
                        {
                            throw;
                        }
                    }
                }
            }

            return result;
        }

        ///**********************************************************************
        /// <summary>
        /// Disable the system's cancelling of this page.
        /// </summary>
        ///**********************************************************************
        private void CopyDiskFiles_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            // Vetoing the wizard's cancel keeps the copy from being abandoned part way; cancelling
            // is only possible through the disk prompts.
            e.Cancel = true;
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        ///**********************************************************************
        /// <summary>
        /// Back button clicked.
        /// </summary>
        ///**********************************************************************
        private void CopyDiskFiles_WizardBack(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            // Going back is refused while this page is shown, since the files are staged for
            // settings chosen on earlier pages.
            e.Cancel = true;
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        ///**********************************************************************
        /// <summary>
        /// Next button clicked.
        /// </summary>
        ///**********************************************************************
        private void CopyDiskFiles_WizardNext(object sender, WizardPageEventArgs e)
        {
            // Nothing is vetoed, so Next, including the press from FinalizeWork after a successful
            // copy, moves the wizard on.
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        ///**********************************************************************
        /// <summary>
        /// Page Loaded.
        /// </summary>
        ///**********************************************************************
        private void CopyDiskFiles_Load(object sender, EventArgs e)
        {
            // The banner text and animation are read from resources when the page loads, before it
            // becomes active.
            Banner.Title = RM.GetString("IDS_COPYFILES_TITLE");
            Banner.Subtitle = RM.GetString("IDS_COPYFILES_SUBTITLE");

            LoadAnimation(InstallerSupport.RM.GetObject("defaultAnimation") as Image);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit Dispose, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the worker and page events; the copy starts only when the wizard raises SetActive
        /// for this page.
        /// </summary>
        private void InitializeComponent()
        {
            this.CopyDiskFilesWorker = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // CopyDiskFilesWorker
            // 
            this.CopyDiskFilesWorker.DoWork += new DoWorkEventHandler(this.CopyDiskFilesWorker_DoWork);
            this.CopyDiskFilesWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.CopyDiskFilesWorker_RunWorkerCompleted);
            // 
            // CopyDiskFiles
            // 
            this.Name = "CopyDiskFiles";
            this.QueryCancel += new CancelEventHandler(this.CopyDiskFiles_QueryCancel);
            this.WizardBack += new EventHandler<WizardPageEventArgs>(this.CopyDiskFiles_WizardBack);
            this.Load += new EventHandler(this.CopyDiskFiles_Load);
            this.WizardNext += new EventHandler<WizardPageEventArgs>(this.CopyDiskFiles_WizardNext);
            this.SetActive += new CancelEventHandler(this.CopyDiskFiles_SetActive);
            this.ResumeLayout(false);
        }
    }
}
