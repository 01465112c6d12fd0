/*
 * Runs DBInstaller.exe with an -install switch in a BackgroundWorker when the page becomes active
 * and the database configuration mode is NewInstall; in any other mode it presses Next at once.
 * DoWork assembles the arguments from GlobalData, starts the tool hidden and steps the progress
 * bar every three seconds until it exits. RunWorkerCompleted turns the exit code, a cancellation
 * or an exception into an int and hands it to FinalizeWork on the page's thread. FinalizeWork
 * records the code in StatusCode and moves on to Next, Finish or ProductRemove. The QueryCancel
 * and WizardBack handlers set Cancel to true unconditionally.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    public class DatabaseInstall : WizardConfigurePage
    {
        #region Members

        private IContainer components;
        /// <summary>
        /// Wired in InitializeComponent to DoWork and RunWorkerCompleted before any activation can
        /// start it.
        /// </summary>
        private BackgroundWorker DatabaseInstallWorker;

        readonly InstallerLog LOG = Program.LOG;
        readonly ResourceManager RM = Program.RM;
        /// <summary>
        /// Singleton settings object; SetActive reads its mode, DoWork its paths and names, and
        /// FinalizeWork sets InstallationMode.
        /// </summary>
        readonly GlobalData GD = GlobalData.Instance;

        /// <summary>
        /// Lets the int result travel through BeginInvoke to FinalizeWork.
        /// </summary>
        private delegate void FinalizeWorkDelegate(int result);

        #endregion

        #region Constructor

        public DatabaseInstall()
        {
            InitializeComponent();
        }

        #endregion

        #region Support methods and functions
        #region RunWorkerCompleted

        /// <summary>
        /// This method runs on the thread where the WorkerProcess was allocated.
        /// </summary>
        void DatabaseInstallWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int result = 0;

            // The order matters because e.Result throws when the run was cancelled or ended with
            // an error.
            if (e.Cancelled)
            {
                result = Constants.ERROR_INSTALL_USEREXIT;
                LOG.WriteLine("RunWorkerCompleted: Cancelled");
            }
            else if (e.Error != null)
            {
                // A rethrown DoWork exception is reported as an install failure, which leads to
                // ProductRemove.
                result = Constants.ERROR_INSTALL_FAILURE;
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.ToString());
            }
            else
            {
                // DoWork always stores an int exit code, so the unboxing cast holds on this
                // branch.
                result = (int)e.Result;
                LOG.WriteLine("RunWorkerCompleted: Result: " + e.Result.ToString());
            }

            // FinalizeWork changes wizard pages, so it is queued onto the control's thread when
            // this completion arrives elsewhere.
            if (this.InvokeRequired)
            {
                FinalizeWorkDelegate FinalizeWorkDelegateInstance = new FinalizeWorkDelegate(this.FinalizeWork);
                this.BeginInvoke(FinalizeWorkDelegateInstance, result);
            }
            else
            {
                FinalizeWork(result);
            }
        }
        #endregion

        #region FinalizeWork
        void FinalizeWork(int result)
        {
            // Unlisted exit codes take the default branch: the code is recorded as a failure and a
            // message is logged, then Finish is shown without switching to Abort mode.
            switch (result)
            {
                case StatusCode.Success:
                    StatusCode.Instance.Code = Constants.ERROR_SUCCESS;
                    EnableAllWizardButtons(true);
                    // Once the tool succeeds the page advances itself.
                    PressButton(WizardButtons.Next);
                    break;
                case Constants.ERROR_INSTALL_USEREXIT:
                    StatusCode.Instance.Code = Constants.ERROR_INSTALL_USEREXIT;
                    EnableAllWizardButtons(true);
                    SetActivePage("Finish");
                    break;
                case Constants.ERROR_INSTALL_FAILURE:
                    StatusCode.Instance.Code = Constants.ERROR_INSTALL_FAILURE;
                    // Abort mode is stored first so ProductRemove sees it when it becomes active.
                    GD.InstallationMode = GlobalData.InstallMode.Abort;
                    SetActivePage("ProductRemove");
                    break;
                default:
                    StatusCode.Instance.Code = Constants.ERROR_INSTALL_FAILURE;
                    StatusCode.Instance.Message = "Invalid Return Code, Send Log To Development For Analysis.";
                    LOG.WriteLine(StatusCode.Instance.Message);
                    SetActivePage("Finish");
                    break;
            }
        }
        #endregion

        #region QuoteArgument
        /// <summary>
        /// Quotes a value as a single command line argument.
        /// </summary>
        private static string QuoteArgument(object value)
        {
            // Encodes one value under the Windows argument-quoting rules. For example, D:\data\
            // becomes "D:\data\\", and x\"y becomes "x\\\"y": one backslash before a quote turns
            // into three.
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            // null and empty values both produce "", an explicit empty argument.
            foreach (char ch in Convert.ToString(value) ?? String.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Pending backslashes are doubled plus one only before a quote; before other
                // characters they are copied unchanged.
                quoted.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                quoted.Append(ch);
                backslashes = 0;
            }
            // Doubling trailing backslashes keeps the closing quote from being escaped.
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }
        #endregion
        #endregion

        #region Events
        #region SetActive

        private void DatabaseInstall_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            // No status initially.
            UpdateStatus();
            UpdateStatusDetail();

            // Set wizard buttons not including back.
            SetWizardButtons(WizardButtons.Cancel | WizardButtons.Help | WizardButtons.Next);

            // The tool runs only in NewInstall mode; in any other mode the page presses Next and is
            // passed.
            if (GD.DatabaseConfigurationMode == GlobalData.DatabaseConfigMode.NewInstall)
            {
                // Do the install of the database now.
                EnableAllWizardButtons(false);
                // Unlike the configure page, the progress bar is not reset here; DoWork resets it
                // when it starts.
                Cursor = Cursors.WaitCursor;

                try
                {
                    // Throws InvalidOperationException if the worker is still running from an
                    // earlier activation, which the catch turns into an abort.
                    DatabaseInstallWorker.RunWorkerAsync();
                }
                catch (InvalidOperationException ex)
                {
                    LOG.WriteLine(ex.ToString());

                    // If the worker has already run, need to tell the user it was not successful.
                    StatusCode.Instance.Code = Constants.ERROR_INSTALL_FAILURE;
                    GD.InstallationMode = GlobalData.InstallMode.Abort;
                    this.SetActivePage("ProductRemove");
                }
            }
            else
            {
                LOG.WriteLine("***** Skipping Database Install");
                // Restored before pressing Next, since the page is left straight away.
                EnableAllWizardButtons(true);
                Cursor = Cursors.Default;
                PressButton(WizardButtons.Next);
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region DoWork
        /// <summary>
        /// This method runs on thread allocated by the WorkerProcess.
        /// </summary>
        void DatabaseInstallWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Executes on a worker thread; the result goes back through e.Result and any exception
            // through e.Error.
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            int result = 0;

            // Make sure we have good status.
            UpdateStatus(RM.GetString("IDS_DATABASE_INSTALL"));
            UpdateStatusDetail();
            ProgressBarReset();

            LOG.WriteLine("****** Start Database Install ******");
            // Uses the same base name as the -lf switch, with -lt carrying LOG.TimePrefix in
            // ticks, so these must change together.
            LOG.WriteLine("Expected log name: " + LOG.CreateALogName("Database.Install"));

            Process process = null;
            try
            {
                StringBuilder command = new StringBuilder();
                // The numeric value of DatabaseConfigurationMode is passed here, and this code is
                // reached only in NewInstall mode, so -install always carries the NewInstall value.
                command.Append(" -install=" + (int)GD.DatabaseConfigurationMode);
                command.Append(" -lf=Database.Install");
                // Only digits are produced, so fixed quotes are enough here, while the other
                // values go through QuoteArgument.
                command.Append(" -lt=\"" + LOG.TimePrefix.Ticks.ToString() + "\"");
                command.Append(" -ts=" + QuoteArgument(GD.StagingArea));
                command.Append(" -pv=" + QuoteArgument(GD.PreviousVersion));
                command.Append(" -pa=" + QuoteArgument(GD.ProcessManagerAdminAccountName));
                command.Append(" -fi=" + QuoteArgument(GD.InstallDirectory));

                process = new Process();
                // With shell execution off, CreateNoWindow is honoured and the tool runs without a
                // console.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.FileName = "DBInstaller.exe";
                process.StartInfo.Arguments = command.ToString();
                // The installer's folder becomes the tool's current directory.
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;

                LOG.WriteLine("StartInfo.FileName: " + process.StartInfo.FileName);
                LOG.WriteLine("StartInfo.Arguments: " + process.StartInfo.Arguments);
                LOG.WriteLine("StartInfo.WorkingDirectory: " + process.StartInfo.WorkingDirectory);

                LOG.WriteLine("Starting...");

                // Start Process. Give status to user while running
                process.Start();
                // Each three-second timeout returns false and steps the bar; a 7-second run steps
                // it twice. There is no upper bound on the wait.
                while (!process.WaitForExit(3000))
                {
                    ProgressBarStep();
                }

                // FinalizeWork interprets this exit code, so the tool's codes must match the ones
                // it tests.
                result = process.ExitCode;
                LOG.WriteLine("Finished. ExitCode: " + process.ExitCode);
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception when running command.");
                LOG.WriteLine(ex.ToString());
                // Rethrown so BackgroundWorker reports it as e.Error, which becomes the failure
                // code.
                throw;
            }
            finally
            {
                if (process != null)
                {
                    // Releases the Process whether or not the tool ran; process is null only if
                    // building the arguments threw.
                    process.Close();
                }
            }

            LOG.WriteLine("******* End Database Install *******");

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            // Set only when no exception escaped the try block.
            e.Result = result;
        }
        #endregion

        #region QueryCancel

        private void DatabaseInstall_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Cancellation is always vetoed on this page, without asking the user.
            e.Cancel = true;

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region WizardBack
        private void DatabaseInstall_WizardBack(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Back is also absent from the buttons set in SetActive.
            e.Cancel = true;

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region WizardNext
        private void DatabaseInstall_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Load
        private void DatabaseInstall_Load(object sender, EventArgs e)
        {
            Banner.Title = RM.GetString("IDS_DBINSTALL_TITLE");
            Banner.Subtitle = RM.GetString("IDS_DBINSTALL_SUBTITLE");
            // Loaded from InstallerSupport's resource manager; a non-Image resource gives null
            // through the as cast.
            LoadAnimation(InstallerSupport.RM.GetObject("animation_installFF") as System.Drawing.Image);
        }
        #endregion
        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called by the constructor so every handler is attached before the wizard raises
        /// SetActive.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DatabaseInstall));
            this.DatabaseInstallWorker = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // DatabaseInstallWorker
            // 
            this.DatabaseInstallWorker.DoWork += new DoWorkEventHandler(this.DatabaseInstallWorker_DoWork);
            this.DatabaseInstallWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.DatabaseInstallWorker_RunWorkerCompleted);
            // 
            // DatabaseInstall
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "DatabaseInstall";
            this.QueryCancel += new CancelEventHandler(this.DatabaseInstall_QueryCancel);
            this.WizardBack += new EventHandler<WizardPageEventArgs>(this.DatabaseInstall_WizardBack);
            this.Load += new EventHandler(this.DatabaseInstall_Load);
            this.WizardNext += new EventHandler<WizardPageEventArgs>(this.DatabaseInstall_WizardNext);
            this.SetActive += new CancelEventHandler(this.DatabaseInstall_SetActive);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
