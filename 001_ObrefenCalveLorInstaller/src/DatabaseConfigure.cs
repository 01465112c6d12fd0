/*
 * When the page becomes active in either Process Manager configuration, it disables the wizard
 * buttons and starts a BackgroundWorker. The worker runs DBInstaller.exe with a -configure switch
 * and values taken from GlobalData, stepping the progress bar every three seconds until the tool
 * exits. The exit code, or a user-exit or failure code when the run was cancelled or threw, goes
 * to RunWorkerCompleted. That handler passes it to FinalizeWork on the page's thread, which
 * records it in StatusCode and moves the wizard to Next, Finish or ProductRemove. Other
 * configurations press Next at once, and the QueryCancel and WizardBack handlers set Cancel to
 * true unconditionally.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    public class DatabaseConfigure : WizardConfigurePage
    {
        #region Members

        private IContainer components;
        /// <summary>
        /// Created and wired to DoWork and RunWorkerCompleted in InitializeComponent, so both
        /// handlers are attached before SetActive can start it.
        /// </summary>
        private BackgroundWorker DatabaseConfigureWorker;

        readonly InstallerLog LOG = Program.LOG;
        readonly ResourceManager RM = Program.RM;
        /// <summary>
        /// Shared singleton holding the wizard's settings; DoWork reads its values and FinalizeWork
        /// writes InstallationMode.
        /// </summary>
        readonly GlobalData GD = GlobalData.Instance;

        /// <summary>
        /// Carries FinalizeWork's int argument through BeginInvoke when the completion arrives off
        /// the page's thread.
        /// </summary>
        private delegate void FinalizeWorkDelegate(int result);

        #endregion

        #region Constructor

        public DatabaseConfigure()
        {
            InitializeComponent();
        }

        #endregion

        #region Support methods and functions
        #region RunWorkerCompleted

        /// <summary>
        /// This method runs on the thread where the WorkerProcess was allocated.
        /// </summary>
        void DatabaseConfigureWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int result = 0;

            // Cancelled and Error are tested before Result because reading e.Result throws when
            // either is set.
            if (e.Cancelled)
            {
                result = Constants.ERROR_INSTALL_USEREXIT;
                LOG.WriteLine("RunWorkerCompleted: Cancelled");
            }
            else if (e.Error != null)
            {
                // An exception rethrown by DoWork lands here, and mapping it to the failure code
                // sends the wizard to ProductRemove.
                result = Constants.ERROR_INSTALL_FAILURE;
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.ToString());
            }
            else
            {
                // DoWork stores the tool's exit code as a boxed int, which this cast relies on.
                result = (int)e.Result;
                LOG.WriteLine("RunWorkerCompleted: Result: " + e.Result.ToString());
            }

            // BeginInvoke queues FinalizeWork on the control's thread without waiting, so wizard
            // navigation never runs on a worker thread.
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
            // Only three codes are recognised. Any other exit code, for example a value the tool
            // returns for an unexpected state, falls to default: it is recorded as a failure and
            // the wizard goes to Finish without setting Abort.
            switch (result)
            {
                case StatusCode.Success:
                    StatusCode.Instance.Code = Constants.ERROR_SUCCESS;
                    EnableAllWizardButtons(true);
                    // Pressing Next advances the wizard with no user input once the tool succeeds.
                    PressButton(WizardButtons.Next);
                    break;
                case Constants.ERROR_INSTALL_USEREXIT:
                    StatusCode.Instance.Code = Constants.ERROR_INSTALL_USEREXIT;
                    EnableAllWizardButtons(true);
                    SetActivePage("Finish");
                    break;
                case Constants.ERROR_INSTALL_FAILURE:
                    StatusCode.Instance.Code = Constants.ERROR_INSTALL_FAILURE;
                    // Abort is set before switching, so ProductRemove is entered with
                    // InstallationMode already Abort.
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
            // Builds one argument using the Windows command-line quoting rules. Backslashes are
            // counted and emitted only when the next character is known. For example, C:\Program
            // Files\ becomes "C:\Program Files\\" and a"b becomes "a\"b".
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            // A null or empty value yields a bare pair of quotes, so the switch still receives an
            // explicit empty argument.
            foreach (char ch in Convert.ToString(value) ?? String.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // When n backslashes precede a quote they become 2n+1, so they stay literal and
                // the quote is escaped. Before any other character they are copied as they are.
                quoted.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                quoted.Append(ch);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not read as escaped.
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }
        #endregion
        #endregion

        #region Events
        #region SetActive

        private void DatabaseConfigure_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            // No status initially.
            UpdateStatus();
            UpdateStatusDetail();

            // Set wizard buttons not including back.
            SetWizardButtons(WizardButtons.Cancel | WizardButtons.Help | WizardButtons.Next);

            // Only the Process Manager configurations run the tool; every other configuration skips
            // the page by pressing Next.
            if (GD.Configuration == GlobalData.Config.ProcessManagerMakeReady ||
                GD.Configuration == GlobalData.Config.ProcessManager)
            {
                // Do the configure and update database now.
                EnableAllWizardButtons(false);
                Cursor = Cursors.WaitCursor;
                // The bar starts from empty each time the tool runs.
                ProgressBarReset();

                try
                {
                    // RunWorkerAsync throws InvalidOperationException while the worker is still
                    // busy, so a second activation during a run is caught below instead of
                    // starting a second tool.
                    DatabaseConfigureWorker.RunWorkerAsync();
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
                LOG.WriteLine("***** Skipping Database Configure");
                // Buttons are re-enabled and the cursor restored because PressButton(Next) leaves
                // the page immediately.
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
        void DatabaseConfigureWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread; its return value and any exception reach
            // RunWorkerCompleted.
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            int result = 0;

            // Make sure we have good status.
            UpdateStatus(RM.GetString("IDS_DATABASE_CONFIGURE"));
            UpdateStatusDetail();
            ProgressBarReset();

            LOG.WriteLine("****** Start Database Configuration ******");
            // The same base name is passed as -lf below, and -lt passes the ticks of
            // LOG.TimePrefix, so the three values must stay in step.
            LOG.WriteLine("Expected log name: " + LOG.CreateALogName("Database.Configure"));

            Process process = null;
            try
            {
                StringBuilder command = new StringBuilder();
                // The numeric value of the enum is sent, so renumbering DatabaseConfigurationMode
                // changes what the tool receives.
                command.Append(" -configure=" + (int)GD.DatabaseConfigurationMode);
                command.Append(" -lf=Database.Configure");
                // Ticks are digits only, so plain quotes suffice; path and account values go
                // through QuoteArgument because they may hold spaces, quotes or backslashes.
                command.Append(" -lt=\"" + LOG.TimePrefix.Ticks.ToString() + "\"");
                command.Append(" -ts=" + QuoteArgument(GD.StagingArea));
                command.Append(" -pv=" + QuoteArgument(GD.PreviousVersion));
                command.Append(" -pa=" + QuoteArgument(GD.ProcessManagerAdminAccountName));
                command.Append(" -fi=" + QuoteArgument(GD.InstallDirectory));

                process = new Process();
                // Shell execution must be off for CreateNoWindow to take effect.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.FileName = "DBInstaller.exe";
                process.StartInfo.Arguments = command.ToString();
                // The tool runs with the installer's own folder as its current directory.
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;

                LOG.WriteLine("StartInfo.FileName: " + process.StartInfo.FileName);
                LOG.WriteLine("StartInfo.Arguments: " + process.StartInfo.Arguments);
                LOG.WriteLine("StartInfo.WorkingDirectory: " + process.StartInfo.WorkingDirectory);

                LOG.WriteLine("Starting...");

                // Start Process. Give status to user while running
                process.Start();
                // WaitForExit returns false on each three-second timeout, so a 10-second run steps
                // the bar three times. There is no overall limit, and the loop waits for as long
                // as the tool runs.
                while (!process.WaitForExit(3000))
                {
                    ProgressBarStep();
                }

                // The tool's exit code becomes the page result, so it must match one of the codes
                // FinalizeWork recognises.
                result = process.ExitCode;
                LOG.WriteLine("Finished. ExitCode: " + process.ExitCode);
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Exception when running command.");
                LOG.WriteLine(ex.ToString());
                // The rethrow keeps the stack trace, and BackgroundWorker hands the exception to
                // RunWorkerCompleted as e.Error.
                throw;
            }
            finally
            {
                if (process != null)
                {
                    // Runs on success and on failure; the null check covers an exception thrown
                    // before the Process object exists.
                    process.Close();
                }
            }

            LOG.WriteLine("******* End Database Configuration *******");

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            // Not reached when an exception is rethrown, so Result stays unset in that case.
            e.Result = result;
        }
        #endregion

        #region QueryCancel

        private void DatabaseConfigure_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Setting Cancel unconditionally means the QueryCancel request never asks the user,
            // unlike the EULA page's prompt.
            e.Cancel = true;

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region WizardBack
        private void DatabaseConfigure_WizardBack(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Matches SetActive, which leaves Back off the button set.
            e.Cancel = true;

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region WizardNext
        private void DatabaseConfigure_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Load
        private void DatabaseConfigure_Load(object sender, EventArgs e)
        {
            Banner.Title = RM.GetString("IDS_DBCONFIG_TITLE");
            Banner.Subtitle = RM.GetString("IDS_DBCONFIG_SUBTITLE");
            // The image comes from InstallerSupport's resources rather than the page's RM; the as
            // cast yields null if the resource is not an Image.
            LoadAnimation(InstallerSupport.RM.GetObject("animation_configFF") as Image);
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
        /// Runs from the constructor; the worker and page events must be attached here before the
        /// wizard raises SetActive.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DatabaseConfigure));
            this.DatabaseConfigureWorker = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // DatabaseConfigureWorker
            // 
            this.DatabaseConfigureWorker.DoWork += new DoWorkEventHandler(this.DatabaseConfigureWorker_DoWork);
            this.DatabaseConfigureWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.DatabaseConfigureWorker_RunWorkerCompleted);
            // 
            // DatabaseConfigure
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "DatabaseConfigure";
            this.QueryCancel += new CancelEventHandler(this.DatabaseConfigure_QueryCancel);
            this.WizardBack += new EventHandler<WizardPageEventArgs>(this.DatabaseConfigure_WizardBack);
            this.Load += new EventHandler(this.DatabaseConfigure_Load);
            this.WizardNext += new EventHandler<WizardPageEventArgs>(this.DatabaseConfigure_WizardNext);
            this.SetActive += new CancelEventHandler(this.DatabaseConfigure_SetActive);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
