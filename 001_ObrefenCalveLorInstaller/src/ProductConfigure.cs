/*
 * Runs the configuration stage of a setup wizard. Activating the page starts a background worker
 * that sets up IIS, FTP, the CMS database, the SharePoint connector, COM+ registration, registry
 * values and event logs, choosing the work by the installation configuration held in the shared
 * GlobalData singleton. DoWork runs one configuration branch and then a common tail of COM
 * registration, event log sizing and user data restore, and passes an integer status back through
 * e.Result. RunWorkerCompleted turns cancellation, an escaping exception or that status into a
 * result code, and FinalizeWork, run on the UI thread, moves the wizard on. Most steps catch and
 * log their own exceptions, so those failures do not change the status handed back. External tools
 * are polled every three seconds so the progress bar keeps moving while they run.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Wizard;
using System.Resources;
using Obrefen.CalveLor.Installer.Properties;
using Obrefen.CalveLor.Installer.Support;
using System.IO;
using System.Threading;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Reflection.Emit;
using System.Reflection;
using System.Xml;
using System.Security.Principal;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// A wizard page that performs work instead of collecting input. Back and Cancel are refused
    /// while it is shown, and the only way off the page is the page change made in FinalizeWork, or
    /// in SetActive when the worker cannot start.
    /// </summary>
    public class ProductConfigure : WizardConfigurePage
    {
        // NOTE : Following constants are copied from mdmsg.h of the Microsoft Platform SDK
        // Will execute the request if the client authenticates as anonymous
        private const Int32 MD_AUTH_ANONYMOUS = 0x00000001;
        // Will execute the request if the client authenticates with basic authentication
        private const Int32 MD_AUTH_BASIC     = 0x00000002;
        // Will execute the request if the client authenticates with NT authentication
        private const Int32 MD_AUTH_NT        = 0x00000004;

        /// <summary>
        /// Delegate for <c>FinalizeWork</c>.
        /// </summary>
        /// <param name="result">
        /// Result number from configure work.
        /// </param>
        private delegate void FinalizeWorkDelegate(int result);

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Runs ProductConfigureWorker_DoWork off the UI thread. InitializeComponent attaches its
        /// DoWork and RunWorkerCompleted handlers, and ProductConfigure_SetActive starts it each
        /// time the page becomes active.
        /// </summary>
        private System.ComponentModel.BackgroundWorker ProductConfigureWorker;

        /// <summary>
        /// Program-wide helpers captured when the page is built: the installer log, the utility
        /// wrapper, the user and group helper and the string resource table. Because they come from
        /// Program, everything this page logs goes to the same installer log.
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private UserGroup UG = Program.UG;
        private readonly ResourceManager RM = Program.RM;

        /// <summary>
        /// Save data that needs to be persistent
        /// </summary>
        private readonly GlobalData GD = GlobalData.Instance;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public ProductConfigure()
        {
            // Only wires up events and the worker; no configuration work starts until the
            // SetActive event fires.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up after the background worker is complete, determine 1606 or 1610 return from complete.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Arguments for event.</param>
        private void ProductConfigureWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int result = 0;
            // The outcomes are checked in this order because reading e.Result throws when the
            // worker was cancelled or ended with an exception. Cancellation is checked first, then
            // an exception that escaped DoWork, and only then the value DoWork stored.
            if (e.Cancelled)
            {
                // User initiated cancel.
                result = StatusCode.Canceled;
                LOG.WriteLine("RunWorkerCompleted: Cancelled");                       
            }
            else if (e.Error != null)
            {
                // Runtime caught exception.
                result = StatusCode.Failed;
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.ToString());
            }
            else
            {
                // Completed.
                result = (int)e.Result;
                // e.Result is the boxed int assigned at the end of DoWork. It holds
                // StatusCode.Success unless no configuration branch matched, in which case it
                // holds StatusCode.Failed.
                LOG.WriteLine("RunWorkerCompleted: Result: " + e.Result.ToString());
            }

            // BackgroundWorker normally raises RunWorkerCompleted on the thread that started it
            // when that thread has a Windows Forms synchronization context, so the direct call is
            // the usual path. If the event arrives on another thread, BeginInvoke queues
            // FinalizeWork on the UI thread without blocking the worker.
            if (this.InvokeRequired)
            {
                // Thread safety, perform UI actions using the form's message loop thread.
                FinalizeWorkDelegate finalizeWork = new FinalizeWorkDelegate(FinalizeWork);
                this.BeginInvoke(finalizeWork, result);
            }
            else
            {
                // Thread safe, but same thread.
                FinalizeWork(result);
            }
        }

        /// <summary>
        /// Perform finalize work with the GUI thread.
        /// </summary>
        /// <param name="result">Result number of background worker.</param>
        private void FinalizeWork(int result)
        {
            // Maps the worker status to the wizard's next step and records it in the StatusCode
            // singleton for later pages. Success re-enables the buttons and presses Next. Canceled
            // goes to Finish. Failed sets InstallationMode to Abort and goes to ProductRemove. Any
            // other number is recorded as a failure with an explanatory message but goes to
            // Finish, not to removal.
            switch (result)
            {
                case StatusCode.Success:
                    StatusCode.Instance.Code = StatusCode.Success;
                    // SetActive disabled every wizard button while the worker ran, so the buttons
                    // are turned back on before the page moves on.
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
                    // The mode is switched to Abort before the page change, so anything on
                    // ProductRemove that reads GD.InstallationMode already finds Abort.
                    GD.InstallationMode = GlobalData.InstallMode.Abort;
                    SetActivePage("ProductRemove");
                    break;
                default:
                    StatusCode.Instance.Code = StatusCode.Failed;
                    StatusCode.Instance.Message = "Invalid Return Code, Send Log To Development For Analysis.";
                    LOG.WriteLine(StatusCode.Instance.Message);
                    // An unknown status skips the removal page. Only the message written to the
                    // log and to StatusCode records that something went wrong.
                    SetActivePage("Finish");
                    break;
            }
        }

        /// <summary>
        /// Handle the setting active event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Arguments for the event.</param>
        private void ProductConfigure_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // Back, Next and Cancel are shown but disabled for the whole run. FinalizeWork
            // re-enables them for the success and cancel outcomes.
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            EnableAllWizardButtons(false);
            // Use Explicit cursor
            Cursor = Cursors.WaitCursor;
            // RunWorkerAsync throws InvalidOperationException when the worker is still busy, for
            // example if the page is activated again before the previous run has completed. That
            // case is handled like a failed configuration: the status becomes Failed, the mode
            // becomes Abort and the wizard goes to the removal page.
            try
            {
                ProductConfigureWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException exc)
            {
                LOG.WriteLine(exc.ToString());
                StatusCode.Instance.Code = StatusCode.Failed;
                GD.InstallationMode = GlobalData.InstallMode.Abort;
                SetActivePage("ProductRemove");
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Worker thread do the work.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Arguments for event.</param>
        private void ProductConfigureWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Clears the status text and resets the progress bar before any work starts. Most
            // configure helpers below set their own status line, and several reset the bar again
            // for their own steps.
            UpdateStatus("");
            UpdateStatusDetail("");
            ProgressBarReset(500);

            // Only the branch for an unmatched configuration changes this value. Failures inside
            // the helpers are logged there and do not reach it. An exception that escapes a helper
            // ends DoWork and arrives in RunWorkerCompleted as e.Error instead.
            int result = StatusCode.Success;
            // Site names come from the resource table. The web root is <install>\rms and the FTP
            // root is <install>\ProcessManager\Spool, so with InstallDirectory C:\App the values
            // are C:\App\rms and C:\App\ProcessManager\Spool.
            string siteName = RM.GetString("IDS_RMS_SITE_NAME");
            string pathToRoot = GD.InstallDirectory + "\\rms";
            string ftpSiteName = RM.GetString("IDS_FTP_SITE_NAME");
            string ftpRootDirectory = GD.InstallDirectory + "\\ProcessManager\\Spool";

            // The next three steps run for every configuration, before the branch-specific work.
            // UpdateRegistry itself only updates the status text.
            UpdateRegistry();

            // Metric defaults are copied in this early, before any branch runs; RestoreUserData at
            // the end can still put back files from a backup over them.
            ConfigureMetricSettings();

            UpdateStatus(RM.GetString("IDS_CONFIGURE_MSDTC_SECURITY"));
            UpdateStatusDetail("");
            // MSDTC security is configured through the utility wrapper for every configuration,
            // including one that matches no branch below.
            IU.ConfigureMsdtcSecurity();

            // Entire configuration
            if (GD.Configuration == GlobalData.Config.ProcessManager)
            {
                // Full Process Manager setup: a web site on port 8090 with SSL on 8091, an FTP
                // site on port 21 rooted at the spool folder, the SharePoint connector when
                // SharePointFound is nonzero, then the PDF normalizer, remote conversion settings
                // and performance tweaks.
                ConfigureIIS(siteName, pathToRoot, "8090", "8091");
                ConfigureFtpSite(ftpSiteName, ftpRootDirectory, 21);
                if (GD.SharePointFound != 0)
                {
                    ConfigureSharePointConnector();
                }
                ConfigurePDFNormalizer();
                ConfigureRemoteConversionService();
                ConfigurePerformanceEnhancements();
            }
            else if (GD.Configuration == GlobalData.Config.MakeReady)
            {
                // MakeReady registers COM objects first. The web site is built only when the user
                // asked for IIS and IIS is actually installed, so a MakeReady install without IIS
                // gets no site.
                RegisterComObjects();
                if (GD.MakereadyWithIIS && IU.IsInternetInformationServerInstalled())
                {
                    ConfigureIIS(siteName, pathToRoot, "8090", "8091");
                }
                else
                {
                    LOG.WriteLine("Makeready without IIS, skipping ConfigureIIS().");
                }
                if (GD.SharePointFound != 0)
                {
                    ConfigureSharePointConnector();
                }
                // Configure PDF Normalizer if MakeReady Client in install
                if ((GD.RemoteJobManagerClientRequested == true) || (GD.RemoteSubmissionClientRequested == true))
                {
                    ConfigurePDFNormalizer();
                }
                // CMS server setup adds virtual directories under IIS site 1, so Server mode is
                // configured only when MakeReady runs with IIS. Client mode needs no IIS and is
                // configured either way. With neither mode, CMS is left alone.
                if ((GD.CmsConfiguration == GlobalData.CMSConfig.Server) && (GD.MakereadyWithIIS == true))
                {
                    // If makeready with IIS.
                    ConfigureCMSServer();
                }
                else if (GD.CmsConfiguration == GlobalData.CMSConfig.Client)
                {
                    ConfigureCMSClient();
                }
                ConfigurePerformanceEnhancements();
            }
            else if (GD.Configuration == GlobalData.Config.ProcessManagerMakeReady)
            {
                // The combined Process Manager plus MakeReady configuration does the Process
                // Manager work and also configures the CMS server or client. Here the CMS server
                // is set up without checking for IIS, because the IIS site is always built in this
                // branch.
                ConfigureIIS(siteName, pathToRoot, "8090", "8091");
                ConfigureFtpSite(ftpSiteName, ftpRootDirectory, 21);
                if (GD.SharePointFound != 0)
                {
                    ConfigureSharePointConnector();
                }
                ConfigurePDFNormalizer();
                // Configure CMS if any CMS mode
                if (GD.CmsConfiguration == GlobalData.CMSConfig.Server)
                {
                    ConfigureCMSServer();
                }
                else if (GD.CmsConfiguration == GlobalData.CMSConfig.Client)
                {
                    ConfigureCMSClient();
                }
                ConfigureRemoteConversionService();
                ConfigurePerformanceEnhancements();
            }
            else if (GD.Configuration == GlobalData.Config.Web)
            {
                // The Web configuration registers COM objects, builds the IIS site and adds the
                // SharePoint connector when one was found. It does no FTP, PDF or CMS work.
                RegisterComObjects();
                ConfigureIIS(siteName, pathToRoot, "8090", "8091");
                if (GD.SharePointFound != 0)
                {
                    ConfigureSharePointConnector();
                }
            }
            // Individual component configuration
            else if ((GD.IsAPrintManagerAppConfig == true) || (GD.IsAPrintManagerConfig == true))
            {
                // The print-manager flags are tested only after every GD.Configuration comparison
                // above has failed, so a matching configuration value takes precedence over these
                // flags. IIS is configured only when it is installed.
                RegisterComObjects();
                if (IU.IsInternetInformationServerInstalled())
                {
                    ConfigureIIS(siteName, pathToRoot, "8090", "8091");
                }
                else
                {
                    LOG.WriteLine("IIS not installed. Skipping ConfigureIIS().");
                }
            }
            else if (GD.IsAStandaloneRemoteClientConfig == true)
            {
                // Standalone remote clients get no IIS or FTP. They get the remote events script,
                // the PDF normalizer and, through ConfigureRemoteConversionService, removal of the
                // conversion service.
                RegisterComObjects();
                RegisterEventsForStandaloneRemoteClients();
                ConfigurePDFNormalizer();
                ConfigureRemoteConversionService();
            }
            // StandaloneMakeReady Remote
            else if (GD.Configuration == GlobalData.Config.StandaloneRms)
            {
                // The StandaloneRMS registry flag is written before COM registration and the IIS
                // site are set up.
                SetStandaloneRMSRegistry();
                RegisterComObjects();
                ConfigureIIS(siteName, pathToRoot, "8090", "8091");
                if (GD.SharePointFound != 0)
                {
                    ConfigureSharePointConnector();
                }
            }
            else if (GD.Configuration == GlobalData.Config.Express)
            {
                // Express registers COM objects, sets up the PDF normalizer, builds the template
                // table file and applies the performance tweaks, which include the Vista
                // compatibility layer for Express.
                RegisterComObjects();
                ConfigurePDFNormalizer();
                ConfigureTemplates();
                ConfigurePerformanceEnhancements();
            }
            else
            {
                // No branch matched. The message is written both as a log line and as a warning,
                // and the status becomes Failed, which FinalizeWork turns into Abort and the
                // removal page. The common steps below still run before that happens.
                LOG.WriteLine("Indeterminate Configuration Mode in Product Configure.");
                LOG.LogWarning("Indeterminate Configuration Mode in Product Configure.");
                StatusCode.Instance.Code = StatusCode.Failed;
                result = StatusCode.Failed;
            }

            // This common tail runs for every configuration, including an unmatched one.
            // RestoreUserData runs last, so files it copies back into the install folder replace
            // any that earlier steps wrote there, such as the metric defaults.
            UpdateStatus(RM.GetString("IDS_REGISTER_COM"));
            UpdateStatusDetail("");
            RegisterAndInstallAll();
            ConfigureEventLogs();

            RestoreUserData();

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            // The status is boxed into e.Result here, and RunWorkerCompleted reads it only when
            // the worker was neither cancelled nor ended with an exception.
            e.Result = result;
        }

        /// <summary>
        /// Configure Website in IIS.
        /// </summary>
        /// <param name="webSiteName">Name to use for the site.</param>
        /// <param name="pathToRoot">Path to the root.</param>
        /// <param name="tcpPort">TCP/IP Port to use for the site.</param>
        /// <param name="sslPort">SSL/TCP/IP Port to use for the site.</param>
        private void ConfigureIIS(string webSiteName, string pathToRoot, string tcpPort, string sslPort)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine("Web site name: {0}", webSiteName);
            LOG.WriteLine("Path to root: {0}", pathToRoot);

            UpdateStatus(RM.GetString("IDS_CONFIGURE_IIS"));
            UpdateStatusDetail("");
            // After the reset, aspnet_regiis -ir is run from both the 1.1 and the 2.0 framework
            // folders under %SystemRoot%. -ir registers that ASP.NET version without changing
            // existing script maps, so which version serves the site is decided by the later -s
            // call.
            ProgressBarReset(500);

            // Run aspnet_regiis
            IU.RunCommand(System.IO.Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"),@"Microsoft.NET\Framework\v1.1.4322\aspnet_regiis.exe")," -ir");
            // Pin to the specific version of .NET 2.0 
            IU.RunCommand(System.IO.Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), @"Microsoft.NET\Framework\v2.0.50727\aspnet_regiis.exe")," -ir");

            // The three entries are created inside the try, but they are committed and closed in
            // finally. Properties staged before a failure are therefore still written to the
            // metabase.
            DirectoryEntry parent = null;
            DirectoryEntry webServer = null;
            DirectoryEntry root = null;
            // siteId is used for the AppRoot path and for the aspnet_regiis -s target, so it has
            // to end up as the id of the site actually configured.
            int siteId = 1;

            try
            {
                parent = new DirectoryEntry("IIS://localhost/W3SVC");

                // Full configuration we assume Server OS
                if ((GD.OperatingSystem == GlobalData.OsProduct.Server2003) ||
                        GD.OperatingSystem == GlobalData.OsProduct.Server2008)
                {
                    // On server systems a new site is created with an id one higher than the
                    // largest existing web server id; with sites 1 and 3 present, siteId becomes
                    // 4. Children of any other schema class are skipped, so their names are never
                    // parsed as numbers.
                    foreach (DirectoryEntry It in parent.Children)
                    {
                        // Find highest ID
                        if (It.SchemaClassName == "IIsWebServer")
                        {
                            int serverID = Convert.ToInt32(It.Name, CultureInfo.InvariantCulture);
                            if (serverID >= siteId)
                            {
                                siteId = serverID + 1;
                            }
                        }
                    }

                    // Create the website
                    webServer = parent.Invoke("Create", new object[] { "IIsWebServer", siteId }) as DirectoryEntry;
                    LOG.WriteLine("INFO: Web site name: {0}", webSiteName);
                    // ServerComment is the display name IIS Manager shows for the site, taken from
                    // the IDS_RMS_SITE_NAME resource.
                    webServer.Invoke("Put", new object[] { "ServerComment", webSiteName });
                }
                else
                {
                    // Every operating system value other than the two server products takes this
                    // path. The first existing web server is reused and keeps its own id, and it
                    // is stopped before its bindings are rewritten.
                    foreach (DirectoryEntry It in parent.Children)
                    {
                        // just grab the first one,
                        if (It.SchemaClassName == "IIsWebServer")
                        {
                            webServer = It;
                            siteId = Convert.ToInt32(It.Name, CultureInfo.InvariantCulture);
                            break;
                        }
                    }
                    // For the XP version we need to stop the website while configuring the ports
                    webServer.Invoke("Stop", new object[0]);
                }

                // Each Put only stages a value; the SetInfo call below writes them all to the
                // metabase at once. Bindings use the form ':port:', meaning every address, that
                // port and no host header, so tcpPort 8090 becomes ':8090:' and sslPort 8091
                // becomes ':8091:'.
                webServer.Invoke("Put", new object[] { "KeyType", "IIsWebServer" });
                LOG.WriteLine("INFO: TCP Port: {0}", tcpPort);
                webServer.Invoke("Put", new object[] { "ServerBindings", ":" + tcpPort + ":" });
                webServer.Invoke("Put", new object[] { "ServerState", 2 });
                webServer.Invoke("Put", new object[] { "FrontPageWeb", 1 });
                LOG.WriteLine("INFO: Default Document: {0}", "RepositoryServiceHome.aspx");
                webServer.Invoke("Put", new object[] { "DefaultDoc", "RepositoryServiceHome.aspx" });
                LOG.WriteLine("INFO: SSL Port: {0}", sslPort);
                webServer.Invoke("Put", new object[] { "SecureBindings", ":" + sslPort + ":" });
                webServer.Invoke("Put", new object[] { "ServerAutoStart", 1 });
                webServer.Invoke("Put", new object[] { "ServerSize", 1 });

                // SetInfo has to run before Children.Add below, because on server systems the site
                // node created by Invoke("Create") exists only in the cache until it is written.
                webServer.Invoke("SetInfo", new object[0]);


                // Create the virtual directory at the root.
                try
                {
                    // When Root already exists, as on a rerun, the error code in the comment below
                    // is turned into a lookup of the existing node. Any other COM error is
                    // rethrown to the outer catch, and finally still commits whatever was already
                    // staged.
                    root = webServer.Children.Add("Root", "IIsWebVirtualDir");
                }
                catch (COMException e)
                {
                    // -2147024713 is the error code when an entry already exist, 
                    // it means CreateSite is being called again, we should continue
                    if ((e.ErrorCode.ToString(CultureInfo.InvariantCulture)).Equals("-2147024713", StringComparison.OrdinalIgnoreCase))
                    {
                        LOG.WriteLine("INFO: Virtual directory name already exist: " + e.Message);
                        root = webServer.Children.Find("Root", "IIsWebVirtualDir");
                    }
                    else
                    {
                        throw;
                    }
                }
                
                root.Properties["AppIsolated"].Value = 2; // High protection level.
                LOG.WriteLine("INFO: Virtual Directory Path: {0}", pathToRoot);
                root.Properties["Path"].Value = pathToRoot;
                root.Properties["AccessFlags"].Value = 513; // AccessRead 0x00000001 | ScriptMaps 0x00000200

                root.Properties["FrontPageWeb"].Value = 1;
                LOG.WriteLine("INFO: Virtual Directory App Root Site ID: {0}", siteId.ToString(CultureInfo.InvariantCulture));
                // AppRoot is the metabase path of this same Root node, so for siteId 4 it reads
                // /LM/W3SVC/4/Root. It has to match the site id, or the application would be
                // rooted under a different site.
                root.Properties["AppRoot"].Value = "/LM/W3SVC/" + siteId + "/Root";
                root.Properties["AppFriendlyName"].Value = "Root";

                // The current AuthFlags are kept and the anonymous and NT bits are ORed in. A
                // current value of 2 (basic) becomes 7, and a value of 0 becomes 5.
                Int32 iAuthFlags = (int)(root.Properties["AuthFlags"].Value);
                iAuthFlags |= (MD_AUTH_ANONYMOUS | MD_AUTH_NT);     // OR 1=Anonymous: OR 4=NT Authentication
                root.Properties["AuthFlags"].Value = iAuthFlags;

            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception creating website in IIS: " + e.ToString());
            }
            finally
            {
                // Changes are committed from the innermost node outward, Root first, then the
                // site, then the W3SVC parent, and each entry is closed right after its commit.
                if(root != null)
                {
                    root.CommitChanges();
                    root.Close();
                }
                if(webServer != null)
                {
                    webServer.CommitChanges();
                    webServer.Close();
                }
                if(parent != null)
                {
                    parent.CommitChanges();
                    parent.Close();
                }
            }

            // Add aspnet_isapi.dll.  For Some reason this is not added automatically?
            Process scriptMapProcess = null;
            string results;

            try
            {
                // aspnet_regiis -s installs that framework's script maps recursively at the given
                // metabase path, here W3SVC/<siteId>/Root. It is taken from GD.DotNetFramework,
                // not from the two fixed folders used above, and its output is redirected so it
                // can be written to the log.
                scriptMapProcess = new Process();
                scriptMapProcess.StartInfo.FileName = GD.DotNetFramework + "\\aspnet_regiis.exe";
                scriptMapProcess.StartInfo.Arguments = "-s " + ("W3SVC/" + siteId.ToString(CultureInfo.InvariantCulture) + "/Root");
                scriptMapProcess.StartInfo.UseShellExecute = false;
                scriptMapProcess.StartInfo.WorkingDirectory = GD.DotNetFramework;
                scriptMapProcess.StartInfo.CreateNoWindow = true;
                scriptMapProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                scriptMapProcess.StartInfo.RedirectStandardOutput = true;

                LOG.WriteLine("Running: " + scriptMapProcess.StartInfo.FileName + " " + scriptMapProcess.StartInfo.Arguments);
                scriptMapProcess.Start();
                // Standard output is read to the end before waiting, because waiting first can
                // stall when the child fills the output pipe. ReadToEnd returns only once the tool
                // closes its output, so the progress loop after it usually ends almost at once.
                results = scriptMapProcess.StandardOutput.ReadToEnd(); 
                while (!scriptMapProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }

                LOG.WriteLine("Results for aspnet_regiis.");
                LOG.WriteLine("Exit Code: {0}", scriptMapProcess.ExitCode.ToString(CultureInfo.InvariantCulture));
                LOG.WriteLine("Standard Output: {0}", results);
                scriptMapProcess.Close();
            }
            catch (Exception e)
            {
                LOG.WriteLine("ERROR: Exception updating script maps for IIS: " + e.ToString());
            }

            try
            {
                // The Administrators group is looked up by its well-known SID, so the localized
                // group name is used on systems in other languages. Both account additions share
                // one try, so if the first throws, the network service account is not added
                // either.
                UG.AddUserToLocalGroup("ASPNET",
                    UG.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid));
                UG.AddNetworkServiceUserToAdminGroup();
            }
            catch (Exception e)
            {
                LOG.WriteLine("Unable to add ASPNET user to Administrators group.");
                LOG.WriteLine(e.ToString());
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Register our COM+ components.
        /// </summary>
        private void RegisterComObjects()
        {
            // Runs RegisterAllComObjects.bat from the install folder through CMD and appends its
            // output to a separate ComRegPC log. The method waits until the batch finishes, and
            // any exception is logged and not rethrown.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            UpdateStatus(RM.GetString("IDS_REGISTER_COM"));
            UpdateStatusDetail("");
            ProgressBarReset(500);

            // Register COM+ objects
            Process comRegisterProcess = null;
            try
            {
                // The extra log takes the main log's time prefix. Only its file name is written to
                // the main log, so the batch output has to be read from that separate file.
                InstallerLog comRegisterInstallLog = new InstallerLog("ComRegPC", LOG.TimePrefix);
                comRegisterInstallLog.WriteLine("Calling RegisterALlComObjects from ProductConfigure.RegisterComObjects()");
                LOG.WriteLine("Logging for RegisterALlComObjects is in: {0}", Path.GetFileName(comRegisterInstallLog.LogFilePath));


                comRegisterProcess = new Process();
                comRegisterProcess.StartInfo.FileName = "CMD.EXE";
                // The batch path is quoted in case InstallDirectory contains spaces. The '>>'
                // redirection is handled by the command interpreter, which is why the batch is
                // started through CMD.EXE /C and not directly.
                comRegisterProcess.StartInfo.Arguments = "/C \"" +
                    GD.InstallDirectory + "\\RegisterAllComObjects.bat\"";
                comRegisterProcess.StartInfo.Arguments += " >> " + comRegisterInstallLog.LogFileShortPath;
                comRegisterProcess.StartInfo.WorkingDirectory = GD.InstallDirectory;
                comRegisterProcess.StartInfo.UseShellExecute = false;
                comRegisterProcess.StartInfo.CreateNoWindow = true;
                comRegisterProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                comRegisterProcess.Start();
                // WaitForExit(3000) returns false each time three seconds pass without the process
                // exiting, so the bar moves one step every three seconds until the batch ends.
                // There is no overall time limit, and the same pattern is used for every external
                // process in this class.
                while (!comRegisterProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }

            }
            catch (Exception e)
            {
                LOG.WriteLine(e.ToString());
            }
            finally
            {
                if (comRegisterProcess != null)
                {
                    comRegisterProcess.Close();
                }
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Standard case is MakeReady configuration setup remoteEvents.ini for MakeReady\FTP Remote Print. When running MSI
        /// directly install this file is not created and DbConfigPrep.exe will not setup the remote events.
        /// </summary>
        private void RegisterEventsForStandaloneRemoteClients()
        {
            // Runs setupeventforremote.vbs through CScript, passing the quoted install folder and
            // then the product admin password. If the script file is missing, an error line is
            // logged and no process is started.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            Process scriptProcess = new Process();
            try
            {
                string eventBatchFilePath = GD.InstallDirectory + "\\setupeventforremote.vbs";
                // The existence check keeps a missing script from turning into a process failure.
                // The Process object is created before the check, so it exists whichever way the
                // check goes.
                if (File.Exists(eventBatchFilePath))
                {
                    scriptProcess.StartInfo.FileName = "CScript.exe";
                    scriptProcess.StartInfo.Arguments = "\"" + eventBatchFilePath + "\" ";
                    scriptProcess.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\" ";
                    scriptProcess.StartInfo.Arguments += GD.XdlAdminAccountPassword;
                    scriptProcess.StartInfo.UseShellExecute = false;
                    scriptProcess.StartInfo.CreateNoWindow = true;
                    scriptProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    LOG.WriteLineSecure(GD.XdlAdminAccountPassword, "Running: " + scriptProcess.StartInfo.FileName + " " + scriptProcess.StartInfo.Arguments);
                    scriptProcess.Start();
                    while (!scriptProcess.WaitForExit(3000))
                    {
                        ProgressBarStep();
                    }
                    scriptProcess.Close();
                }
                else
                {
                    LOG.WriteLine("ERROR: Could not find VBS file: {0}", eventBatchFilePath);
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception running process: " + e.ToString());
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Configure CMS service on server. 
        /// </summary>
        private void ConfigureCMSServer()
        {
            // Sets up the CMS server. It restarts the CCMDATABASE SQL instance, writes the CRApi
            // and proxy settings, and rebuilds the CCM database in the modes that call for it. It
            // then creates the CMS and CMSSearch virtual directories, the search users group and
            // the CMSEnabled flag, and rewrites the search web.config for this machine. Each stage
            // catches its own errors, so a failed stage is logged and the stages after it still
            // run.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            UpdateStatus(RM.GetString("IDS_CONFIGURE_CMS"));
            UpdateStatusDetail("");

            // Restart the DB to make sure CCMDATABASE is resume functioning
            IU.StopService("MSSQL$CCMDATABASE", false);
            IU.StartService("MSSQL$CCMDATABASE");
            
            // Update the paths pointing to CRApiClient, and cmsSrvr configuration files.
            IU.WritePrivateProfileString("CRApi", "CRApiConnection", GD.CmsServerAddress, GD.CmsCrapiIni);
            // The proxy values are written to the CMS server INI on every run, whether or not the
            // database is rebuilt below.
            IU.WritePrivateProfileString("CmsConfiguration", "ProxyServer", GD.CmsProxyServer, GD.CmsSrvrIni);
            IU.WritePrivateProfileString("CmsConfiguration", "ProxyUserName", GD.CmsProxyUserName, GD.CmsSrvrIni);
            IU.WritePrivateProfileString("CmsConfiguration", "ProxyPassword", GD.CmsProxyPassword, GD.CmsSrvrIni);

            // The database is rebuilt for a fresh install, for every upgrade, and for a reinstall
            // only when the user chose to remove the CMS database. Every other case, including a
            // reinstall that keeps the database, reuses the existing one.
            if ((GD.InstallationMode == GlobalData.InstallMode.Install) ||
                ((GD.CmsRemoveDatabase == true) && (GD.InstallationMode == GlobalData.InstallMode.Reinstall)) ||
                (GD.InstallationMode == GlobalData.InstallMode.Upgrade))
            {
                LOG.WriteLine("Creating CMS database.");
                // Create database files from scratch
                string encryptedPass = string.Empty;
                // If encryption throws, the unencrypted password is written to DBPassword instead,
                // and the failure is reported both as a log line and as a warning.
                try
                {
                    //Encrypt the password for storage in the INI file.
                    encryptedPass = NativeMethods.getEncryptedString(GD.CmsDBPassword);
                }
                catch (Exception e)
                {
                    encryptedPass = GD.CmsDBPassword;
                    LOG.WriteLine("ERROR: Unable to encrypt CMS password string.");
                    LOG.WriteLine(e.ToString());
                    LOG.LogWarning(RM.GetString("IDS_CONFIGURE_ENCRYPTION_FAILED"));
                }                

                IU.WritePrivateProfileString("CmsConfiguration", "DBPassword", encryptedPass, GD.CmsSrvrIni);
                StringBuilder connectionString = new StringBuilder("");
                // The connection string names the server MACHINE\CCMDATABASE, the database CCM and
                // the user, and leaves PWD= empty; the password is stored only under DBPassword.
                // On machine SRV1 with user cmsuser it reads Data
                // Source=SRV1\CCMDATABASE;database=CCM;User ID=cmsuser;PWD=.
                connectionString.AppendFormat("Data Source={0}\\CCMDATABASE;database=CCM;User ID={1};PWD=",
                    Environment.MachineName, GD.CmsDBUserName);
                IU.WritePrivateProfileString("CmsConfiguration", "DBConnectionString", connectionString.ToString(), GD.CmsSrvrIni);

                // Add Path to Activity Log directory.
                string cmsLogDir = GD.InstallDirectory + "\\cmsLogs";
                IU.WritePrivateProfileString("CMSLogging", "PendingOrderActivityLogPath", cmsLogDir, GD.CmsSrvrIni);

                // A failure to create the activity log folder is logged only as INFO, and the INI
                // entry pointing at it has already been written.
                try
                {
                    if (!Directory.Exists(cmsLogDir))
                    {
                        Directory.CreateDirectory(cmsLogDir);
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine("INFO: {0}", e.Message);
                }
                
                // OSQL.EXE is expected in the '90' tools folder under Program Files. If it is
                // missing, only an error is logged, and the RunCommand calls below then fail one
                // by one, each caught and logged.
                string osqlProgram = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    @"Microsoft SQL Server\90\Tools\Binn\OSQL.EXE");

                if (!File.Exists(osqlProgram))
                {
                    LOG.WriteLine("ERROR: Unable to find OSQL.EXE");
                    LOG.WriteLine("Path: {0}", osqlProgram);
                }

                // Detach the existing database.
                StringBuilder strBuilder = new StringBuilder("");
                LOG.WriteLine("Detaching database.");
                // The database is detached before its files are deleted, because SQL Server keeps
                // attached database files open. The command line reads -U user -S
                // MACHINE\CCMDATABASE -P password -Q"sp_detach_db 'CCM'", and the password is also
                // passed as the last RunCommand argument.
                strBuilder.AppendFormat("-U {0} -S {1}\\CCMDATABASE -P {2} -Q", GD.CmsDBUserName, Environment.MachineName, GD.CmsDBPassword);
                strBuilder.Append("\"");
                strBuilder.Append("sp_detach_db 'CCM'");
                strBuilder.Append("\"");
                try
                {
                    IU.RunCommand(osqlProgram, strBuilder.ToString(), GD.InstallDirectory, GD.CmsDBPassword);
                }
                catch (Exception e)
                {
                    LOG.WriteLine(e.ToString());
                }

                // Delete the actual database files.
                // First Get SQL Path
                string sqlPath = IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine,
                    @"SOFTWARE\Microsoft\Microsoft SQL Server\CCMDATABASE\Setup", "SQLPath", String.Empty) as string;
                // SQLPath is read from the CCMDATABASE instance's setup key. If the lookup yields
                // an empty string, Path.Combine produces relative paths such as Data\CCM.mdf,
                // which resolve against the process's current directory.
                LOG.WriteLine("SQLPath: " + sqlPath);

                // Then Delete the database file.
                string dbFilePath = Path.Combine(sqlPath, @"Data\CCM.mdf");
                try
                {
                    // The data file and the log file are each deleted only if present, in separate
                    // tries, so a locked data file does not stop the log file from being deleted.
                    if (File.Exists(dbFilePath))
                    {
                        LOG.WriteLine("Deleting db file: {0}", dbFilePath);
                        File.Delete(dbFilePath);
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine("INFO: Error deleting CMS file: {0}", dbFilePath);
                    LOG.WriteLine(e.ToString());
                }
                
                // Finally Delete the log file.
                string logFilePath = Path.Combine(sqlPath, @"Data\CCM_log.LDF");
                LOG.WriteLine("LogFile: " + logFilePath);
                try
                {
                    if (File.Exists(logFilePath))
                    {
                        LOG.WriteLine("Deleting log file: {0}", logFilePath);
                        File.Delete(logFilePath);
                    }

                }
                catch (Exception e)
                {
                    LOG.WriteLine("INFO: Error deleting CMS file: {0}", logFilePath);
                    LOG.WriteLine(e.ToString());
                }


                // Create database from file
                strBuilder = new StringBuilder("");
                // With the old files gone, createTableScript.sql from the install folder is run
                // through osql against the same instance and credentials to build the database
                // again.
                strBuilder.AppendFormat(CultureInfo.InvariantCulture, "-U {0} -S {1}\\CCMDATABASE -P {2} -i {3}\\createTableScript.sql", 
                    GD.CmsDBUserName, Environment.MachineName, GD.CmsDBPassword, GD.InstallDirectory);
                try
                {
                    IU.RunCommand(osqlProgram, strBuilder.ToString(), GD.InstallDirectory, GD.CmsDBPassword);
                }
                catch (Exception e)
                {
                    LOG.WriteLine(e.ToString());
                }
            }
            else
            {
                LOG.WriteLine("Skipping database configure, using previous database.");
            }

            // Create and configure CmsAdmin virtual directory.
            try
            {
                // Both virtual directories go under site 1's Root, each with its own default page.
                // Each call has its own try, so a failure on CMS does not stop CMSSearch from
                // being created.
                string CmsAdminPath = Path.Combine(GD.InstallDirectory, @"CMS\adminweb");
                CreateVirtualDirectory("CMS", CmsAdminPath, "CMSAdmin.aspx");
            }
            catch (Exception e)
            {
                LOG.WriteLine("Ohhhh Nooo!!!" + e.ToString());
            }

            // Create and configure CmsSearch virtual directory.
            try
            {
                string CmsSearchPath = Path.Combine(GD.InstallDirectory, @"CMS\searchweb");
                CreateVirtualDirectory("CMSSearch", CmsSearchPath, "CMSSearch.aspx");
            }
            catch (Exception e)
            {
                LOG.WriteLine("Ohhhh Nooo!!!" + e.ToString());
            }

            // The group is created whether the database was rebuilt or reused. Its second argument
            // comes from the resource table.
            UG.CreateLocalGroup("Obrefen CalveLor Copyright Management Service Search Users", RM.GetString("IDS_CONFIGURE_CMS_GROUP"));

            // CMSEnabled is stored as the string "true", not as a number. ConfigureCMSClient
            // writes the same value.
            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation", "CMSEnabled",
                "true");
            string cmsSearchWebConfigFilePath = Path.Combine(GD.InstallDirectory, @"CMS\searchweb\web.config");

            // Very specific changes need to be made to this web.config since we are pre-installing it.
            // Anything already localized needs to stay as is.
            // The value for the computer name must replace <MachineName>
            // Searching through the web.config file is safer than swapping out a whole file since we can't know what other
            // might be localized or changed between versions.
            StreamReader inFile = null;
            StreamWriter outFile = null;
            try
            {
                // The file is copied to a backup, the original is deleted, and a new file is
                // written line by line from the backup. Only a line containing both "allow roles"
                // and the <MachineName> placeholder group is replaced, with the real machine name
                // put in front of the group name. Every other line is copied unchanged. If the
                // file does not exist, nothing is done.
                if (File.Exists(cmsSearchWebConfigFilePath))
                {
                    // Create backup file
                    string backupFile = IU.CreateFileBackupCopy(cmsSearchWebConfigFilePath);
                    File.Delete(cmsSearchWebConfigFilePath);
                    inFile = new StreamReader(backupFile);
                    outFile = new StreamWriter(cmsSearchWebConfigFilePath);

                    while (!inFile.EndOfStream)
                    {
                        string line = inFile.ReadLine();
                        //copy "allow roles" line if not replaced
                        if (line.Contains("allow roles") && line.Contains(@"<MachineName>\Obrefen CalveLor Copyright Management Service Search Users"))
                        {
                            outFile.WriteLine("        <allow roles=\"" + Environment.MachineName + "\\Obrefen CalveLor Copyright Management Service Search Users" +
                                              "\" /> <!-- Allow only users who belongs to CMS Search group-->");
                        }
                        else
                        {
                            outFile.WriteLine(line);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during the rewrite adds warning 1802 from the support resources.
                // Both streams are closed in finally, so the new file is flushed and released
                // either way.
                LOG.AddWarning(InstallerSupport.RM.GetString("IDS_WARNING_1802"));
                LOG.WriteLine(e.ToString());
            }
            finally
            {
                if (inFile != null)
                {
                    inFile.Close();
                }
                if (outFile != null)
                {
                    outFile.Close();
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Configure CMS client.
        /// </summary>
        private void ConfigureCMSClient()
        {
            // The client side only points CRApi at the CMS server address, creates the same local
            // group and sets the same CMSEnabled flag as the server. It does no database or IIS
            // work.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            UpdateStatus(RM.GetString("IDS_CONFIGURE_CMS"));
            UpdateStatusDetail("");

            // Update the paths pointing to CRApiClient, and cmsSrvr configuration files.
            IU.WritePrivateProfileString("CRApi", "CRApiConnection", GD.CmsServerAddress, GD.CmsCrapiIni);
            UG.CreateLocalGroup("Obrefen CalveLor Copyright Management Service Search Users", RM.GetString("IDS_CONFIGURE_CMS_GROUP"));

            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation", "CMSEnabled",
                "true");
            LOG.TraceExit(MethodInfo.GetCurrentMethod());

        }

        /// <summary>
        /// Creates and Configures a Virtual Directory.
        /// </summary>
        /// <param name="virDirName">Virtual Directory Name.</param>
        /// <param name="realPath">Real Path to associate.</param>
        /// <param name="defDoc">Default .ASPX document for website navigation.</param>
        private void CreateVirtualDirectory(string virDirName, string realPath, string defDoc)
        {
            // Creates, or reuses if it already exists, a virtual directory named virDirName under
            // site 1's Root, maps it to realPath, sets its default page and authentication, and
            // marks it as an application. Only a failure to construct the site entry is rethrown,
            // as an InstallerException; every later failure is logged.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            //Create real path if it doesn't exist
            try
            {
                // The physical folder is created first so the new mapping points at an existing
                // path. A failure here is logged, and the IIS steps still run.
                if (!Directory.Exists(realPath))
                {
                    Directory.CreateDirectory(realPath);
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("ERROR: Unable to create the real directory required for virtual directory mapping");
                LOG.WriteLine(e.ToString());
            }

            // Create and define virtual directory.
            DirectoryEntry dirEntry = null;
            DirectoryEntry root = null;
            DirectoryEntry virDir = null;
            try
            {
                // The parent path is fixed to site id 1. Constructing a DirectoryEntry does not
                // contact IIS, so a missing server usually shows up in Children.Find below rather
                // than here.
                dirEntry = new DirectoryEntry(@"IIS://localhost/W3SVC/1");
            }
            catch (Exception e)
            {
                LOG.WriteLine(e.ToString());
                throw new InstallerException("Could not connect to IIS server on localhost", e);
            }

            try
            {
                // Root has to exist already under site 1. Find throws when it does not, and the
                // catch below logs that, leaving no virtual directory created.
                root = dirEntry.Children.Find("Root", "IIsWebVirtualDir");
                try
                {
                    virDir = root.Children.Add(virDirName, "IIsWebVirtualDir");
                }
                catch (COMException e)
                {
                    // -2147024713 is the error code when an entry already exist, 
                    // it means CreateSite is being called again, we should continue
                    if ((e.ErrorCode.ToString(CultureInfo.InvariantCulture)).Equals("-2147024713", StringComparison.OrdinalIgnoreCase))
                    {
                        LOG.WriteLine("INFO: Virtual directory name already exist: " + e.Message);
                        virDir = root.Children.Find(virDirName, "IIsWebVirtualDir");
                    }
                    else
                    {
                        throw;
                    }
                }

                // AccessRead and FrontPageWeb are added as values first, then AccessFlags is set
                // to 513 as a whole. 513 includes the read bit, so read access stays on.
                virDir.Properties["AccessRead"].Add(true);
                virDir.Properties["Path"].Value = realPath;
                virDir.Properties["FrontPageWeb"].Add(true);
                virDir.Properties["AppFriendlyName"].Value = virDirName;
                virDir.Properties["DefaultDoc"].Value = defDoc;

                virDir.Properties["AccessFlags"].Value = 513; // AccessRead 0x00000001 | ScriptMaps 0x00000200

                // The name is compared case-insensitively, so "cmssearch" also gets Basic. The
                // chosen value replaces any AuthFlags inherited from Root rather than being ORed
                // in, unlike the Root setting in ConfigureIIS.
                if (virDirName.Equals("CMSSearch", StringComparison.OrdinalIgnoreCase))
                {
                    // 2 = Basic
                    virDir.Properties["AuthFlags"].Value = MD_AUTH_BASIC;
                }
                else if (virDirName.Equals("CMS", StringComparison.OrdinalIgnoreCase))
                {
                    // 4 = Integrated Windows NT authentication
                    virDir.Properties["AuthFlags"].Value = MD_AUTH_NT;
                }
                else
                {
                    // 5 = Anonymous and NT authentication
                    virDir.Properties["AuthFlags"].Value = MD_AUTH_ANONYMOUS | MD_AUTH_NT;
                }
                // Mark the virtual directory an IIS Application
                virDir.Invoke("AppCreate", new object[] { true });
            }
            catch (Exception e)
            {
                LOG.WriteLine(e.ToString());
            }
            finally
            {
                // As in ConfigureIIS, changes are committed child first, and commits happen in
                // finally, so settings staged before a failure are still saved.
                if (virDir != null)
                {
                    virDir.CommitChanges();
                    virDir.Close();
                }
                if(root != null)
                {
                    root.CommitChanges();
                    root.Close();
                }
                if(dirEntry != null)
                {
                    dirEntry.CommitChanges();
                    dirEntry.Close();
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }


        /// <summary>
        /// Configure the FTP site.
        /// </summary>
        /// <param name="siteName">FTP site name.</param>
        /// <param name="physicalDirectory">Physical directory to use as FTP root.</param>
        /// <param name="port">FTP Port - defaults to 21.</param>
        private void ConfigureFtpSite(string siteName, string physicalDirectory, int port)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine("FTP site name: " + siteName);
            LOG.WriteLine("FTP physical directory: " + physicalDirectory);
            LOG.WriteLine("FTP port: " + port.ToString(CultureInfo.InvariantCulture));

            UpdateStatus(RM.GetString("IDS_CONFIGURE_FTP"));
            UpdateStatusDetail("");
            try
            {
                // A failure to create the FTP folder is logged, and site configuration still runs,
                // pointing at the path as given.
                if (!Directory.Exists(physicalDirectory))
                {
                    LOG.WriteLine("Creating directory: " + physicalDirectory);
                    Directory.CreateDirectory(physicalDirectory);
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception creating FTP directory: " + e.ToString());
            }

            try
            {
                DirectoryEntry ftpService = new DirectoryEntry("IIS://localhost/MSFTPSVC");
                DirectoryEntry ftpSite = null;

                // Server OSs the scripts go to IIS6 folder methods
                if ((GD.OperatingSystem == GlobalData.OsProduct.Server2003) || 
                    (GD.OperatingSystem == GlobalData.OsProduct.Server2008))
                {
                    LOG.WriteLine("Server 2003 FTP configure.");
                    // First, to attempt to reuse the Default FTP site (ID=1), let's check if it exists.
                    ftpSite = null;
                    // Site "1" is matched by its name string. When it exists, the default FTP site
                    // is rebound to the given port and root, and no second site is created.
                    foreach (DirectoryEntry v in ftpService.Children)
                    {
                        if (v.SchemaClassName == "IIsFtpServer" && v.Name == "1")
                        {
                            ftpSite = v;
                            break;
                        }
                    }
                    if (ftpSite == null)
                    {
                        LOG.WriteLine("Default FTP site does not exist");
                        // Check if RMS FTP site does not exist, then we are installing for the first time.
                        ftpSite = null;
                        // The display name is compared case-insensitively against siteName, so a
                        // site made by an earlier run of this installer is found and reused.
                        foreach (DirectoryEntry v in ftpService.Children)
                        {
                            if (v.SchemaClassName == "IIsFtpServer")
                            {
                                string ftpServerComment = v.Properties["ServerComment"].Value as string;
                                if (ftpServerComment.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                                {
                                    ftpSite = v;
                                    break;
                                }
                            }
                        }
                     
                        if(ftpSite == null)
                        {
                            LOG.WriteLine("New FTP site does not exist");
                            // GenerateFtpInstanceId returns the lowest free id from 1 to 511. The
                            // new site is committed before ROOT is added under it, because the
                            // child can only be stored under a site that already exists in the
                            // metabase.
                            int newFtpInstanceID = GenerateFtpInstanceId();
                            ftpSite = ftpService.Children.Add(newFtpInstanceID.ToString(CultureInfo.InvariantCulture), "IIsFtpServer");
                            ftpSite.Properties["ServerComment"].Value = siteName;
                            // The binding format is ':port:', every address with no host header,
                            // so port 21 gives ':21:'.
                            ftpSite.Properties["ServerBindings"].Value = string.Format(CultureInfo.InvariantCulture, ":{0}:", port);
                            ftpSite.Properties["AccessFlags"].Value = 3; // Read Write

                            ftpSite.CommitChanges();

                            DirectoryEntry ftpRoot = null;
                            ftpRoot = ftpSite.Children.Add("ROOT", "IIsFtpVirtualDir");
                            ftpRoot.Properties["Path"].Value = physicalDirectory;
                            ftpRoot.Properties["AccessFlags"].Value = 3;

                            ftpRoot.CommitChanges();
                            ftpSite.Invoke("Start", new object[0]);

                        }
                        else
                        {
                            LOG.WriteLine("New FTP site already exists");
                            // An existing site is stopped before its binding changes and is
                            // started again only after its ROOT directory has been updated.
                            ftpSite.Invoke("Stop", new object[0]);
                            ftpSite.Properties["ServerBindings"].Value = string.Format(CultureInfo.InvariantCulture, ":{0}:", port);
                            ftpSite.Properties["AccessFlags"].Value = 3;
                            ftpSite.CommitChanges();

                            // Find the root and modify it
                            DirectoryEntry ftpRoot = null;
                            foreach (DirectoryEntry child in ftpSite.Children)
                            {
                                if (child.Name.Equals("ROOT", StringComparison.OrdinalIgnoreCase))
                                {
                                    ftpRoot = child;
                                    break;
                                }
                            }
                            // ROOT is found among the site's children by a case-insensitive name
                            // match, and its folder is repointed to the spool folder with access
                            // flags 3.
                            ftpRoot.Properties["Path"].Value = physicalDirectory;
                            ftpRoot.Properties["AccessFlags"].Value = 3;

                            ftpRoot.CommitChanges();
                            ftpSite.Invoke("Start", new object[0]);
                        }
                    }
                    else
                    {
                        LOG.WriteLine("Default FTP site already exists");
                        // The default-site path does the same stop, rebind, repoint and start
                        // steps as the named-site path above, applied to site 1.
                        ftpSite.Invoke("Stop", new object[0]);
                        ftpSite.Properties["ServerBindings"].Value = string.Format(CultureInfo.InvariantCulture, ":{0}:", port);
                        ftpSite.Properties["AccessFlags"].Value = 3;
                        ftpSite.CommitChanges();

                        // Find the root and modify it
                        DirectoryEntry ftpRoot = null;
                        foreach (DirectoryEntry child in ftpSite.Children)
                        {
                            if (child.Name.Equals("ROOT", StringComparison.OrdinalIgnoreCase))
                            {
                                ftpRoot = child;
                                break;
                            }
                        }
                        ftpRoot.Properties["Path"].Value = physicalDirectory;
                        ftpRoot.Properties["AccessFlags"].Value = 3;

                        ftpRoot.CommitChanges();
                        ftpSite.Invoke("Start", new object[0]);
                    }
                }
                // Windows XP FTP is configured differently
                else if (GD.OperatingSystem == GlobalData.OsProduct.XP)
                {
                    // XP takes the first FTP server it finds, whatever its name or display name,
                    // and uses the same stop, rebind, repoint and start steps.
                    LOG.WriteLine("Windows XP FTP configure");

                    // First, let's check if there's an untouched minimal FTP site in there.
                    ftpSite = null;
                    // Here no site is ever created; the branch relies on an existing FTP server
                    // under MSFTPSVC.
                    foreach (DirectoryEntry v in ftpService.Children)
                    {
                        if (v.SchemaClassName == "IIsFtpServer")
                        {
                            ftpSite = v;
                            break;
                        }
                    }

                    // Stop the FTP site, set everything and then restart it.
                    ftpSite.Invoke("Stop", new object[0]);
                    ftpSite.Properties["ServerBindings"].Value = string.Format(CultureInfo.InvariantCulture, ":{0}:", port);
                    ftpSite.Properties["AccessFlags"].Value = 3;
                    ftpSite.CommitChanges();

                    DirectoryEntry ftpRoot = null;
                    foreach (DirectoryEntry child in ftpSite.Children)
                    {
                        if (String.Compare(child.Name, "ROOT", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            ftpRoot = child;
                            break;
                        }
                    }
                    ftpRoot.Properties["Path"].Value = physicalDirectory;
                    ftpRoot.Properties["AccessFlags"].Value = 3;
                    ftpRoot.CommitChanges();
                    ftpSite.Invoke("Start", new object[0]);
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception creating FTP site: " + e.ToString());
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Generates a new FTP instance
        /// </summary>
        /// <returns>Site Identifier</returns>
        private int GenerateFtpInstanceId()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            int siteId = -1;
            try
            {
                for (Int32 i = 1; i < 512; i++)
                {
                    try
                    {
                        using (DirectoryEntry probe = new DirectoryEntry("IIS://localhost/MSFTPSVC/" + i))
                        {
                            probe.RefreshCache();
                        }
                    }
                    catch
                    {
                        // The first id whose DirectoryEntry cannot be bound is taken, and the
                        // loop stops there.
                        siteId = i;
                    }

                    // The break stops the search at the first failed bind, so the lowest free id
                    // wins even when higher ids are also free.
                    if (siteId != -1)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception generating Ftp Instance ID: " + e.ToString());
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());

            return siteId;
        }

        /// <summary>
        /// Configure Metric Printer Settings if Metric.
        /// </summary>
        private void ConfigureMetricSettings()
        {
            // Applies metric printer defaults when the region uses the metric system. In any other
            // region it only logs a line.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            UpdateStatus(RM.GetString("IDS_CONFIGURE_METRIC_SETTINGS"));
            UpdateStatusDetail("");

            // RegionInfo.CurrentRegion follows the current user's regional setting when the
            // installer runs, not the language the operating system was installed in.
            if (RegionInfo.CurrentRegion.IsMetric == true)
            {
                LOG.WriteLine("Metric Region: Copying metric DefaultSettings.");
                // The MetricSettings tree is copied into the install folder before the DEFPPP
                // switch below runs.
                IU.CopyDirectoryTree(GD.InstallDirectory + "\\MetricSettings", GD.InstallDirectory);

                string defaultPrinterSettings = Path.Combine(GD.InstallDirectory, @"DEFPPP.XJT");
                string customPrinterSettings = Path.Combine(GD.InstallDirectory, @"DEFPPPMN.XJT");
                try
                {
                    // When DEFPPPMN.XJT exists, it becomes the new DEFPPP.XJT, and the current
                    // DEFPPP.XJT is kept as DEFPPP.XJT.bak. An older .bak is deleted first,
                    // because File.Move fails when its destination exists. Without DEFPPPMN.XJT
                    // nothing is changed.
                    if (File.Exists(customPrinterSettings))
                    {
                        if (File.Exists(defaultPrinterSettings))
                        {
                            if (File.Exists(defaultPrinterSettings + ".bak"))
                            {
                                File.Delete(defaultPrinterSettings + ".bak");
                            }
                            File.Move(defaultPrinterSettings, defaultPrinterSettings + ".bak");
                        }
                        File.Copy(customPrinterSettings, defaultPrinterSettings, true);
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine("Error switching defppp.xjt: {0}: {1}", defaultPrinterSettings, customPrinterSettings);
                    LOG.WriteLine(e.ToString());
                }
            }
            else
            {
                LOG.WriteLine("System is not in metric region.");
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Create the template table file for the UGD configuration.
        /// </summary>
        private void ConfigureTemplates()
        {
            // Calls TemplateUtil.exe with /action=CreateTableFile and /dir=<install>, plus
            // /opt=new for a fresh install or /opt=Append for a reinstall or upgrade. Any other
            // mode passes no /opt. For an install into C:\App the arguments are "
            // /action=CreateTableFile /dir=C:\App /opt=new".
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            
                StringBuilder cmdArguments = new StringBuilder();
                cmdArguments.Append(" /action=CreateTableFile");
                cmdArguments.Append(" /dir=" + GD.InstallDirectory);

                // Options should be new or append (new will create a new file from current DEFPPP while append will try to append)
                if (GD.InstallationMode == GlobalData.InstallMode.Install)
                {
                    cmdArguments.Append(" /opt=new");
                }
                else if ((GD.InstallationMode == GlobalData.InstallMode.Reinstall || GD.InstallationMode == GlobalData.InstallMode.Upgrade))
                {
                    cmdArguments.Append(" /opt=Append");
                }

                // There is no try around this call, so an exception from RunCommand ends DoWork
                // and reaches RunWorkerCompleted as e.Error.
                IU.RunCommand(Path.Combine(GD.InstallDirectory, "TemplateUtil.exe"), cmdArguments.ToString(), GD.InstallDirectory);

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        /// <summary>
        /// Applies speed-oriented tweaks for the product's admin account and, on the older systems,
        /// turns off content indexing. The Vista branch also sets a compatibility layer for
        /// CalveLorEZ.exe.
        /// </summary>
        private void ConfigurePerformanceEnhancements()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Per-user values are written into the admin account's own registry using its name and
            // password, and only when that account exists. UseOnlineContent is set to 0, and the
            // user's Temp and Tmp environment values are removed.
            if (UG.UserExists(GD.XdlAdminAccountName))
            {
                // Disable Update of file extension mappings at open to speed up opening files.
                UG.RegistrySetValueForAnotherUser(GD.XdlAdminAccountName, GD.XdlAdminAccountPassword,
                    @"Software\Microsoft\Office\11.0\Common\Internet", "UseOnlineContent", 0);

                // Remove the user's temp environment variables.
                UG.RegistryDeleteValueForAnotherUser(GD.XdlAdminAccountName, GD.XdlAdminAccountPassword,
                    "Environment", "Temp");
                UG.RegistryDeleteValueForAnotherUser(GD.XdlAdminAccountName, GD.XdlAdminAccountPassword,
                    "Environment", "Tmp");
            }

            // Configuration for Windows Server 2003 and Windows XP
            if ((GD.OperatingSystem == GlobalData.OsProduct.Server2003) ||
                (GD.OperatingSystem == GlobalData.OsProduct.XP))
            {
                // Turning off the indexing service.
                UpdateStatus(Resources.IDS_CONFIGURE_INDXSRVC);
                // The indexing service's Start value is set to the disabled start type. That takes
                // effect at the next boot; the running service is not stopped here.
                IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "SYSTEM\\CurrentControlSet\\Services\\CiSvc",
                    "Start", Constants.ServiceStartDisabled);

                // The drive walk is skipped for the remote clients controller mode; the indexing
                // service is still disabled.
                if (GD.ControllerMode != GlobalData.ControlMode.RemoteClients)
                {
                    // Only fixed drives are walked; removable, network and optical drives are
                    // skipped. Each walk visits every folder and file it can reach, so on large
                    // disks it can take a long time.
                    DriveInfo[] driveArray = DriveInfo.GetDrives();
                    foreach (DriveInfo sysDrive in driveArray)
                    {
                        if (sysDrive.DriveType == DriveType.Fixed)
                        {
                            LOG.WriteLine("Turning off indexing for drive: {0}", sysDrive.RootDirectory.Root);
                            TurnOffContentIndexing(sysDrive.RootDirectory);
                        }
                    }
                }
                UpdateStatus(String.Empty);
            }
            // Configure Windows Vista
            if ((GD.OperatingSystem == GlobalData.OsProduct.Vista) && (GD.Configuration == GlobalData.Config.Express))
            {
                // The value name is the full path of the executable and the data is the layer
                // name. Windows then runs CalveLorEZ.exe in Windows XP SP2 compatibility mode.
                String lsLayersKey = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers";
                string lsFfezPath = System.IO.Path.Combine(GD.InstallDirectory, "CalveLorEZ.exe");
                IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine,
	                lsLayersKey,
	                lsFfezPath,
	                "WINXPSP2");
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        // Remove the indexing flag on the specified directory and its subdirs.
        private void TurnOffContentIndexing(DirectoryInfo dirInfo)
        {
            // Disable indexing on the directory itself first.
            try
            {
                // NotContentIndexed is ORed into the current attributes, so flags such as ReadOnly
                // or Hidden are kept. Each step has its own empty catch, so a folder or file that
                // cannot be read or changed is skipped and the walk carries on.
                File.SetAttributes(dirInfo.FullName, File.GetAttributes(dirInfo.FullName)
                    | FileAttributes.NotContentIndexed);
                // For the RMS Push directory I still want it looked at by the indexing services so I can index that file.
                // After the Installation is completed RMS indexing will be disabled for this directory.
                if (dirInfo.Name.Equals("Startup",StringComparison.OrdinalIgnoreCase))
                {
                    // For a directory named Startup, in any case, all attributes are replaced with
                    // Normal. That also removes the flag set just above, so the directory stays
                    // indexable.
                    File.SetAttributes(dirInfo.FullName, FileAttributes.Normal);                    
                }
            }
            catch
            {
            }

            // Disable indexing on all files
            try
            {
                FileInfo[] fileArray = dirInfo.GetFiles();
                foreach (FileInfo file in fileArray)
                {
                    try
                    {
                        File.SetAttributes(file.FullName, File.GetAttributes(file.FullName)
                            | FileAttributes.NotContentIndexed);
                        // desktop.ini files get Hidden and System added again on top of the
                        // indexing flag, the attributes such files normally carry.
                        if (file.Name.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase))
                        {
                            File.SetAttributes(file.FullName, File.GetAttributes(file.FullName)
                                | FileAttributes.Hidden | FileAttributes.System);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // Recurse on all subdirs
            try
            {
                // The recursion has no depth limit. If GetDirectories fails on a folder, only that
                // folder's subtree is skipped.
                DirectoryInfo[] dirArray = dirInfo.GetDirectories();
                foreach (DirectoryInfo subDir in dirArray)
                {
                    TurnOffContentIndexing(subDir);
                }
            }
            catch
            {
            }
        }


        private void ConfigurePDFNormalizer()
        {
            // Chooses the language profile, copies jp2klib.dll next to the profiles, and then runs
            // ConfigureCCProf.exe with the install folder as its argument. Each step logs its own
            // failure, and the next step still runs.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            ConfigureCcprofLanguageProfile();

            try
            {
                // The copy overwrites any earlier jp2klib.dll in PDFN\Profiles. A failure is
                // logged only as INFO.
                File.Copy(GD.InstallDirectory + "\\jp2klib.dll",
                          GD.InstallDirectory + "\\PDFN\\Profiles\\jp2klib.dll",
                          true);
            }
            catch (Exception e)
            {
                LOG.WriteLine("INFO: Problem copying jp2klib.dll: " + e.Message);
            }

            try
            {
                // The tool runs in the install folder and is waited on with the usual three-second
                // progress loop.
                Process configureProcess = new Process();
                configureProcess.StartInfo.FileName = GD.InstallDirectory + "\\PDFN\\Profiles\\ConfigureCCProf.exe";
                configureProcess.StartInfo.Arguments = GD.InstallDirectory;
                configureProcess.StartInfo.UseShellExecute = false;
                configureProcess.StartInfo.WorkingDirectory = GD.InstallDirectory;
                configureProcess.StartInfo.CreateNoWindow = true;
                configureProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine("Running: " + configureProcess.StartInfo.FileName + " " +
                              configureProcess.StartInfo.Arguments);
                configureProcess.Start();
                while (!configureProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }
                configureProcess.Close();
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception executing ConfigureCCProf: " + e.ToString());
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        private void ConfigureSharePointConnector()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            UpdateStatus(InstallerSupport.RM.GetString("IDS_STATUS_CONFIGURE_SHAREPOINT"));
            UpdateStatusDetail("");
            ProgressBarReset(500);

            // sharepointInstance picks the folder under Web Server Extensions: 12 when
            // SharePointFound is 3 and 60 when it is 2. Any other nonzero value keeps 12. Every
            // SharePoint path below is built from it, such as ...\Web Server
            // Extensions\12\TEMPLATE\IMAGES.
            string sharepointInstance = "12"; // 2007 only version
            if (GD.SharePointFound == 3)
            {
                LOG.WriteLine("Configure SharePoint 3.0 Connector.");
                sharepointInstance = "12";
            }
            else if (GD.SharePointFound == 2)
            {
                LOG.WriteLine("Configure SharePoint 2.0 Connector.");
                sharepointInstance = "60";
            }

            UpdateStatusDetail(InstallerSupport.RM.GetString("IDS_STATUS_COPY_IMAGE_FILES"));
            // Copy *.GIF files to SharePoint folder so that it can display the icons in the document picker
            string[] sourceImageFiles = null;
            try
            {
                // The WebPart GIFs are listed here. If listing them fails, the array stays null
                // and the copy loop below does nothing.
                sourceImageFiles = Directory.GetFiles(GD.InstallDirectory + "\\WebPart", "*.gif");
            }
            catch (Exception e)
            {
                LOG.WriteLine("INFO: No image files.");
                LOG.WriteLine(e.ToString());
            }
            // Old 2.0 Version @" Web Server Extensions\60\TEMPLATE\IMAGES"
            string sharepointImagePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
                                         @"\Microsoft Shared\Web Server Extensions\" + sharepointInstance + @"\TEMPLATE\IMAGES";
            string destImageFile = string.Empty;

            // Each GIF is copied with overwrite into the SharePoint IMAGES folder. Failures are
            // logged per file, so one locked icon does not stop the rest.
            for (int i = 0; sourceImageFiles != null && i < sourceImageFiles.Length; i++)
            {
                try
                {
                    destImageFile = Path.GetFileName(sourceImageFiles[i]);
                    LOG.WriteLine("Copy: " + sourceImageFiles[i] + " -> " + sharepointImagePath + "\\" + destImageFile);
                    File.Copy(sourceImageFiles[i], sharepointImagePath + "\\" + destImageFile, true);
                }
                catch (Exception e)
                {
                    LOG.WriteLine("Exception copying image files: " + e.ToString());
                }
            }

            // Edit the Mapping.XML File
            UpdateStatusDetail(InstallerSupport.RM.GetString("IDS_STATUS_EDIT_MAPPINGS"));
            // Old 2.0 Version @" Web Server Extensions\60\TEMPLATE\XML"
            string xmlFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
                               @"\Microsoft Shared\Web Server Extensions\" + sharepointInstance + @"\TEMPLATE\XML";
            // DOCICON.XML is rebuilt into DOCNEW.XML and then swapped in, and the original is kept
            // as DOCOLD.XML.
            string mappingFile = xmlFolder + @"\DOCICON.XML";
            string tempFile = xmlFolder + @"\DOCNEW.XML";
            string tempFile2 = xmlFolder + @"\DOCOLD.XML";

            // Leftover DOCNEW and DOCOLD files are removed first, because the File.Move calls
            // further down fail when their destination already exists.
            LOG.WriteLine(@"Deleting old DOCICON temporary files first.");
            try
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
                if (File.Exists(tempFile2))
                {
                    File.Delete(tempFile2);
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception cleaning temporary DOCICON files: {0}", e.ToString());
            }


            LOG.WriteLine(@"Modifying XML file: " + mappingFile);
            try
            {
                using (StreamReader reader = new StreamReader(mappingFile))
                {
                    using (StreamWriter writer = new StreamWriter(tempFile))
                    {

                        // Look for a line with a blank file extension so that we can insert right after it
                        string line;
                        // Every line is copied. When a line contains /BYEXTENSION, in any case,
                        // the new Mapping entries are written just before it, so they land inside
                        // the ByExtension element ahead of its closing tag. If no line matches,
                        // the copy equals the original.
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.ToUpperInvariant().Contains("/BYEXTENSION"))
                            {
                                LOG.WriteLine("Adding file mappings to the XML file.");

                                // Only add the pdf mapping when not upgrading, or for SharePoint 3.0.
                                if ((GD.InstallationMode != GlobalData.InstallMode.Upgrade) || (GD.SharePointFound == 3))
                                {
                                    writer.WriteLine(@"   <Mapping Key=""pdf"" Value=""icpdf.gif""/>");
                                }

                                writer.WriteLine(@"   <Mapping Key=""vpc"" Value=""icvpc.gif""/>");
                                writer.WriteLine(@"   <Mapping Key=""xpf"" Value=""icticket.gif""/>");
                                writer.WriteLine(@"   <Mapping Key=""xjt"" Value=""icticket.gif""/>");
                                writer.WriteLine(@"   <Mapping Key=""jdf"" Value=""icticket.gif""/>");
                            }

                            // Copy over the original lines
                            writer.WriteLine(line);
                            writer.Flush();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception modifying XML File: " + e.ToString());
            }

            // For SharePoint to pickup the updated XML we need to copy the temp file over the original one. Move won't work
            try
            {
                // ReadOnly is cleared so the original can be moved. The original becomes
                // DOCOLD.XML and DOCNEW.XML takes its name. Both moves share one try, so if the
                // first fails the second is skipped and DOCICON.XML stays as it was.
                File.SetAttributes(mappingFile, File.GetAttributes(mappingFile)
                    & (~(FileAttributes.ReadOnly)));
                LOG.WriteLine("File Move: " + mappingFile + "->" + tempFile2);
                File.Move(mappingFile, tempFile2);
                LOG.WriteLine("File Move: " + tempFile + "->" + mappingFile);
                File.Move(tempFile, mappingFile);
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception copying files: " + e.ToString());
            }

            // File.Copy is called without overwrite here, so it throws when STSADM.exe.config
            // already exists. That is logged, and the existing file is kept.
            if (GD.SharePointFound == 2)
            {
                try
                {
                    // Copy the STSADM.exe.config file as well because the 2.0 major version upgrade completely removes this file.
                    string source = GD.InstallDirectory + "\\WebPart\\STSADM.exe.config";
                    string destination = Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonProgramFiles) +
                                         @"\Microsoft Shared\Web Server Extensions\60\BIN";
                    File.Copy(source, destination + "\\STSADM.exe.config");
                }
                catch (Exception e)
                {
                    LOG.WriteLine("Exception copying stsadm.exe.config: {0}", e.ToString());
                }
            }
            // Create the CAB FILE
            UpdateStatusDetail(InstallerSupport.RM.GetString("IDS_STATUS_CAB_CREATE"));
            // makecab reads the listed files relative to the WebPart working directory.
            // DiskDirectory1 puts the cab in WebPart\spWebPart, so the cab ends up at
            // WebPart\spWebPart\Obrefen.CalveLor.SPWebPart.cab, which is the path cabPath
            // names.
            string ddfFile = GD.InstallDirectory + @"\WebPart\spWebPart.ddf";
            string cabFile = @"Obrefen.CalveLor.SPWebPart.cab";
            string cabName = @"spWebPart";
            string cabPath = GD.InstallDirectory + "\\WebPart\\" + cabName + "\\" + cabFile;
            // The writer is disposed in finally, so the DDF is flushed and closed before makecab
            // reads it.
            StreamWriter setupFile = new StreamWriter(ddfFile);
            try
            {
                setupFile.WriteLine("; *** Directive file for sharePointWebPart");
                setupFile.WriteLine(";");
                setupFile.WriteLine(".OPTION EXPLICIT  ; Generate errors");
                // CabinetNameTemplate fixes the cabinet file name, and DiskDirectory1 sets the
                // output folder relative to the working directory. The six file names after the
                // directives are the files packed into the cabinet.
                setupFile.WriteLine(".Set CabinetNameTemplate=" + cabFile);
                setupFile.WriteLine(".Set DiskDirectoryTemplate=CDROM  ; All cabinets go in a single directory");
                setupFile.WriteLine(".Set CompressionType=MSZIP  ; ** All files are compressed in cabinet files");
                setupFile.WriteLine(@".Set UniqueFiles=""OFF""");
                setupFile.WriteLine(".Set Cabinet=on");
                setupFile.WriteLine(".Set DiskDirectory1=" + cabName);

                setupFile.WriteLine(@"Manifest.xml");
                setupFile.WriteLine(@"Obrefen.CalveLor.SPWebPart.dwp");
                setupFile.WriteLine(@"Obrefen.CalveLor.SPWebPart.dll");
                setupFile.WriteLine(@"CalveLorWebPart.js");
                setupFile.WriteLine(@"SaveDocument.aspx");
                setupFile.WriteLine(@"web.config");
                setupFile.WriteLine("; *** End");
            }
            finally
            {
                if (setupFile != null)
                {
                    setupFile.Dispose();
                }
            }

            try
            {
                Process makeCabProcess = new Process();
                makeCabProcess.StartInfo.FileName = "makecab.exe";
                // The DDF path is quoted because it contains InstallDirectory. The working
                // directory is WebPart, so the listed files are read from there.
                makeCabProcess.StartInfo.Arguments = "/F \"" + ddfFile + "\"";
                makeCabProcess.StartInfo.UseShellExecute = false;
                makeCabProcess.StartInfo.WorkingDirectory = GD.InstallDirectory + "\\WebPart";
                makeCabProcess.StartInfo.CreateNoWindow = true;
                makeCabProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine("Running: " + makeCabProcess.StartInfo.FileName + " " + makeCabProcess.StartInfo.Arguments);
                makeCabProcess.Start();
                while (!makeCabProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }
                makeCabProcess.Close();
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception with make cab process: " + e.ToString());
            }

            // A missing cabinet is only logged; the stsadm step below still runs.
            if (!File.Exists(cabPath))
            {
                LOG.WriteLine("Cabinet not created: " + cabPath);
            }

            // Install the webpart
            UpdateStatusDetail(InstallerSupport.RM.GetString("IDS_STATUS_CAB_INSTALL"));
            try
            {
                Process stsadmProcess = new Process();
                stsadmProcess.StartInfo.FileName = Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonProgramFiles) +
                                                   @"\Microsoft Shared\Web Server Extensions\" + sharepointInstance + @"\BIN\stsadm.exe";
                // addwppack is given only the cab file name, so its working directory has to be
                // the spWebPart folder where makecab wrote the cabinet. -force replaces an already
                // installed package, and -globalinstall puts the assembly in the global assembly
                // cache.
                stsadmProcess.StartInfo.Arguments = "-o addwppack";
                stsadmProcess.StartInfo.Arguments += " -filename " + cabFile;
                stsadmProcess.StartInfo.Arguments += " -force -globalinstall";
                stsadmProcess.StartInfo.UseShellExecute = false;
                stsadmProcess.StartInfo.WorkingDirectory = GD.InstallDirectory + "\\WebPart\\" + cabName;
                stsadmProcess.StartInfo.CreateNoWindow = true;
                stsadmProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine("Running: " + stsadmProcess.StartInfo.FileName + " " + stsadmProcess.StartInfo.Arguments);
                stsadmProcess.Start();
                while (!stsadmProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }
                stsadmProcess.Close();
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception installing the cab file: " + e.ToString());
            }

            // Copy the SPRdoHelper.cab file to the SharePoint LAYOUTS folder
            string sharepointLayoutsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
                                         @"\Microsoft Shared\Web Server Extensions\" + sharepointInstance + @"\TEMPLATE\LAYOUTS";
            try
            {
                // SPRdoHelper.cab is copied with overwrite into the LAYOUTS folder of the same
                // SharePoint version.
                File.Copy(GD.InstallDirectory + "\\WebPart\\SPRdoHelper.cab", sharepointLayoutsPath + "\\SPRdoHelper.cab", true);
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception copying SPRdoHelper.cab: {0}", e.ToString());
            }

            // Run the Customize Quick Launch Process
            try
            {
                Process shareUtilProcess = new Process();
                // The quick launch tool runs from the WebPart folder with no arguments and is
                // waited on like the other tools.
                shareUtilProcess.StartInfo.FileName = GD.InstallDirectory + "\\WebPart\\SPCustomizeQuickLaunch.exe";
                shareUtilProcess.StartInfo.UseShellExecute = false;
                shareUtilProcess.StartInfo.WorkingDirectory = GD.InstallDirectory + "\\WebPart";
                shareUtilProcess.StartInfo.CreateNoWindow = true;
                shareUtilProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine("Running: " + shareUtilProcess.StartInfo.FileName + " " + shareUtilProcess.StartInfo.Arguments);
                shareUtilProcess.Start();
                while (!shareUtilProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }
                shareUtilProcess.Close();
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception executing SPCustomizeQuickLaunch: " + e.ToString());
            }

            // Reset IIS to make sure SharePoint recognized our change.
            IU.RunCommand(Environment.GetFolderPath(Environment.SpecialFolder.System)
                                   + @"\iisreset.exe");
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        #region CCProf
        private void ConfigureCcprofLanguageProfile()
        {
            // Picks a replacement by the operating system's installed UI language, not the current
            // user's. Dutch, French, German, Italian, Spanish and Portuguese use ccprof.tv.eu;
            // Chinese, Japanese and Korean use ccprof.tv.jp; every other language keeps the
            // shipped ccprof.tv. A Japanese system, whose TwoLetterISOLanguageName is "ja", gets
            // the .jp file.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            UpdateStatus(RM.GetString("IDS_CONFIGURE_CCPROF_SETTINGS"));
            UpdateStatusDetail("");

            string ccprof = GD.InstallDirectory + @"\PDFN\Profiles\ccprof.tv"; // Fixed nws file that is loaded.
            string ccprofNew = string.Empty; // File that will replace nws.


            // Configure CC Profile for specific region regions
            CultureInfo installedUICulture = CultureInfo.InstalledUICulture;
            if (installedUICulture.TwoLetterISOLanguageName.Equals("nl")
                || installedUICulture.TwoLetterISOLanguageName.Equals("fr")
                || installedUICulture.TwoLetterISOLanguageName.Equals("de")
                || installedUICulture.TwoLetterISOLanguageName.Equals("it")
                || installedUICulture.TwoLetterISOLanguageName.Equals("es")
                || installedUICulture.TwoLetterISOLanguageName.Equals("pt"))
            {
                ccprofNew = GD.InstallDirectory + @"\PDFN\Settings\ccprof.tv.eu";
            }
            else if (installedUICulture.TwoLetterISOLanguageName.Equals("zh")
                || installedUICulture.TwoLetterISOLanguageName.Equals("ja")
                || installedUICulture.TwoLetterISOLanguageName.Equals("ko"))
            {
                ccprofNew = GD.InstallDirectory + @"\PDFN\Settings\ccprof.tv.jp";
            }

            if (String.IsNullOrEmpty(ccprofNew))
            {
                LOG.WriteLine("Using default ccprof.tv file.");
            }
            else
            {
                try
                {
                    // The swap needs both files. The current ccprof.tv is backed up and then
                    // overwritten. If either file is missing, nothing is changed and nothing is
                    // logged.
                    if (File.Exists(ccprof) && File.Exists(ccprofNew))
                    {
                        IU.CreateFileBackupCopy(ccprof);
                        File.Copy(ccprofNew, ccprof, true);
                        LOG.WriteLine("Changing ccprof.tv file to{0}.", ccprofNew);
                    }
                }
                catch (Exception e)
                {
                    LOG.WriteLine("Error switching ccprof: {0}: {1}", ccprof, ccprofNew);
                    LOG.WriteLine(e.ToString());
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region Standalone Remote RMS
        /// <summary>
        /// Set RMS Standalone Registry or Reverting back to Use SQL server mode.
        /// </summary>
        private void SetStandaloneRMSRegistry()
        {
            // Writes StandaloneRMS as the integer 1 under the Installation key. No other value is
            // written by this method.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // If we need to include something a bit more strict we can use an XML file for configuration.
            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation",
                "StandaloneRMS", 1);

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        /// <summary>
        /// Configure Scan and Print help file.
        /// </summary>
        private void ConfigureScanAndPrintHelpFile()
        {
            // Replaces scanandprint.chm with scanandprint.665e.chm and keeps the replaced file as
            // scanandprint.original.chm. Both source files have to exist. An older .original is
            // deleted first, because File.Move does not overwrite. After one run the 665e file is
            // gone, so a second run only logs the error line.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // Sending base installer using oem scan and print file that is localized.
            string chmFile = GD.InstallDirectory + @"\scanandprint.chm";
            string chmFile665E = GD.InstallDirectory + @"\scanandprint.665e.chm";
            string chmFileOriginal = GD.InstallDirectory + @"\scanandprint.original.chm";

            try
            {
                // Only if file exist it will copy.
                if (File.Exists(chmFile) && (File.Exists(chmFile665E)))
                {
                    //Delete the old localized CHM file.
                    if (File.Exists(chmFileOriginal))
                    {
                        File.Delete(chmFileOriginal);
                    }

                    // Move the localized file oem to original
                    LOG.WriteLine("Move File: {0} -> {1}", chmFile, chmFileOriginal);
                    File.Move(chmFile, chmFileOriginal);
                    // Move the 665E file to chmFile.
                    LOG.WriteLine("Move File: {0} -> {1}", chmFile665E, chmFile);
                    File.Move(chmFile665E, chmFile);
                }
                else
                {
                    LOG.WriteLine("ERROR: Cannot find scan and print help files.");
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("ERROR: Exception copying scan and print help file: {0}", e.ToString());
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #region Restore User Data
        /// <summary>
        /// If there is an upgrade or reinstall we need to intelligently restore user data.
        /// </summary>
        private void RestoreUserData()
        {
            // Puts back settings saved before a reinstall or upgrade, then removes both backup
            // folders in every mode.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Restore simple case of Reinstall
            if (GD.InstallationMode == GlobalData.InstallMode.Reinstall)
            {
                // For a reinstall, the whole backup folder tree is copied over the install folder,
                // but only if the backup folder exists.
                if (Directory.Exists(GD.ReinstallBackupDirectory))
                {
                    // If Reinstall copy previous settings.
                    LOG.WriteLine("REINSTALL -> restore settings");
                    LOG.WriteLine("INFO: Reinstall backup directory: {0}", GD.ReinstallBackupDirectory);
                    // During reinstall the scripts folder gets wiped and reinstalled.
                    // During reinstall the www folder gets wiped and reinstalled.

                    IU.CopyDirectoryTree(GD.ReinstallBackupDirectory, GD.InstallDirectory);

                    // Reinstall Restore ClientNewRepository key.
                    Object regVal = IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\CalveLorInst\\Installer\\Private",
                        "ClientNewRepository");
                    // ClientNewRepository is read from the installer's private key and copied into
                    // the Installation key only when a value was found there.
                    if (regVal != null)
                    {
                        IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation",
                            "ClientNewRepository", regVal);
                    }
                }
            }
            // The reinstall backup folder is removed in every mode, whether or not it was restored
            // from. The upgrade backup folder is likewise removed after the upgrade block.
            IU.RemoveDirectoryTree(GD.ReinstallBackupDirectory);
            string upgradeDir = GD.InstallDirectory + "\\" + GD.UpgradeBackupDirectoryName ;
            // Upgrade complex restore
            if (GD.InstallationMode == GlobalData.InstallMode.Upgrade)
            {
                // If Upgrade, restore the settings of the version it was upgrading from.
                LOG.WriteLine("Upgrade -> restore settings");
                // For an upgrade, the backup under <install>\<UpgradeBackupDirectoryName> is
                // copied over the install folder when it exists.
                if (Directory.Exists(upgradeDir))
                {
                    LOG.WriteLine("INFO: Upgrade backup directory: {0}", upgradeDir);
                    IU.CopyDirectoryTree(upgradeDir, GD.InstallDirectory);
                }

                if (GD.PreviousClientNewRepositoryValue != null)
                {
                    LOG.WriteLine("INFO: Restoring ClientNewRepository: {0}", GD.PreviousClientNewRepositoryValue);
                    // A previous value of "2" is stored as "4"; any other value is restored
                    // unchanged. The comparison is on the string, so only the exact text "2" is
                    // translated.
                    if (GD.PreviousClientNewRepositoryValue == "2")
                    {
                        LOG.WriteLine("Translating 2 to 4 for the upgrade.");
                        GD.PreviousClientNewRepositoryValue = "4";
                    }
                    IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation",
                        "ClientNewRepository", GD.PreviousClientNewRepositoryValue);
                }

                // Perform Settings File conversion if the new file is present
                string ugdconv = Path.Combine(GD.InstallDirectory, "ugdconvSettings.exe");
                // The settings converter runs only when it is present, and only after the
                // backed-up files are back in place, so it works on the restored settings.
                if (File.Exists(ugdconv))
                {
                    // We want to wait on this to finish before continuing
                    IU.RunCommand(ugdconv);
                }
            }
            IU.RemoveDirectoryTree(upgradeDir);
            
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region Swiss Knife Options
        /// <summary>
        /// Only updates the status text and trace log; it writes nothing to the registry.
        /// </summary>
        private void UpdateRegistry()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            UpdateStatus(RM.GetString("IDS_UPDATE_REGISTRY"));
            UpdateStatusDetail("");
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region MSI Actions
        /// <summary>
        /// Register all COM+ objects. Registration is run twice so that services layered over one another
        /// are cleaned up and registered properly on the second run.
        /// </summary>
        public void RegisterAndInstallAll()
        {
            // Runs, in order: COM registration pass 1, Auth.exe -remove, RemoveServer.vbs, COM
            // registration pass 2, Auth.exe -install, and for Process Manager or Express the
            // workflow setup script. Each step has its own try, so a failure is logged and the
            // next step still runs.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            Process cmdProcess = null;
            // The first pass writes to a ComRegPC1 log file, which is merged into the main
            // installer log in finally, even when the run failed.
            String comRegLogPath1 = LOG.CreateALogName("ComRegPC1");

            try
            {
                cmdProcess = new Process();
                cmdProcess.StartInfo.FileName = "CMD.EXE";
                cmdProcess.StartInfo.Arguments = "/C \"" +
                    GD.InstallDirectory + "\\RegisterAllComObjects.bat\"";
                cmdProcess.StartInfo.Arguments += " >> " + comRegLogPath1;
                cmdProcess.StartInfo.WorkingDirectory = GD.InstallDirectory;
                cmdProcess.StartInfo.UseShellExecute = false;
                cmdProcess.StartInfo.CreateNoWindow = true;
                cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine("Running: " + cmdProcess.StartInfo.FileName + " " + cmdProcess.StartInfo.Arguments);
                cmdProcess.Start();
                while (!cmdProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception running process: " + e.ToString());
            }
            finally
            {
                if (cmdProcess != null)
                {
                    cmdProcess.Close();
                }
                //  Merge the reg log with the installer log.
                LOG.MergeFile("ComRegPC1", comRegLogPath1, true);
            }

            // Auth registration is removed only when Auth.exe is in the install folder, so the
            // later -install step runs against a clean state.
            try
            {
                // Remove the Auth registration
                if (File.Exists(Path.Combine(GD.InstallDirectory, "Auth.exe")))
                {
                    cmdProcess = new Process();
                    cmdProcess.StartInfo.FileName = "CMD.EXE";
                    cmdProcess.StartInfo.Arguments = "/C \"" +
                        GD.InstallDirectory + "\\Auth.exe\" -remove";
                    cmdProcess.StartInfo.UseShellExecute = false;
                    cmdProcess.StartInfo.WorkingDirectory = GD.InstallDirectory;
                    cmdProcess.StartInfo.CreateNoWindow = true;
                    cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    LOG.WriteLine("Running: " + cmdProcess.StartInfo.FileName + " " + cmdProcess.StartInfo.Arguments);
                    cmdProcess.Start();
                    while (!cmdProcess.WaitForExit(3000))
                    {
                        ProgressBarStep();
                    }
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception running process: " + e.ToString());
            }
            finally
            {
                if (cmdProcess != null)
                {
                    cmdProcess.Close();
                }
            }

            try
            {
                // Orphan/Remove old non-existent components (which are always cfgs)
                cmdProcess = new Process();
                cmdProcess.StartInfo.FileName = "CMD.EXE";
                // When CMD /C sees more than two quote characters, it strips the first and the
                // last one. The outer pair is removed, and the quotes around the script path and
                // the install folder remain. The command run is CScript.exe
                // "C:\App\RemoveServer.vbs" "C:\App".
                cmdProcess.StartInfo.Arguments = "/C \"CScript.exe ";
                cmdProcess.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\\RemoveServer.vbs\" ";
                cmdProcess.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\"\"";
                cmdProcess.StartInfo.UseShellExecute = false;
                cmdProcess.StartInfo.CreateNoWindow = true;
                cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine("Running: " + cmdProcess.StartInfo.FileName + " " + cmdProcess.StartInfo.Arguments);
                cmdProcess.Start();
                while (!cmdProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception running process: " + e.ToString());
            }
            finally
            {
                if (cmdProcess != null)
                {
                    cmdProcess.Close();
                }
            }

            // Register COM+ objects
            string comRegLogPath2 = LOG.CreateALogName("ComRegPC2");
            // The second registration pass runs after the old components were removed, and its
            // output goes to its own ComRegPC2 log, which is merged in the same way as the first.
            try
            {
                cmdProcess = new Process();
                cmdProcess.StartInfo.FileName = "CMD.EXE";
                cmdProcess.StartInfo.Arguments = "/C \"" +
                    GD.InstallDirectory + "\\RegisterAllComObjects.bat\"";
                cmdProcess.StartInfo.Arguments += " >> " + comRegLogPath2;
                cmdProcess.StartInfo.WorkingDirectory = GD.InstallDirectory;
                cmdProcess.StartInfo.UseShellExecute = false;
                cmdProcess.StartInfo.CreateNoWindow = true;
                cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine("Running: " + cmdProcess.StartInfo.FileName + " " + cmdProcess.StartInfo.Arguments);
                cmdProcess.Start();
                while (!cmdProcess.WaitForExit(3000))
                {
                    ProgressBarStep();
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception running process:");
                LOG.WriteLine(e.ToString());
            }
            finally
            {
                if (cmdProcess != null)
                {
                    cmdProcess.Close();
                }
                //  Merge the reg log with the installer log.
                LOG.MergeFile("ComRegPC2", comRegLogPath2, true);
            }

            // Auth.exe -install runs after both registration passes, again only when the
            // executable exists.
            try
            {
                // Register Auth
                if (File.Exists(Path.Combine(GD.InstallDirectory, "Auth.exe")))
                {
                    cmdProcess = new Process();
                    cmdProcess.StartInfo.FileName = "CMD.EXE";
                    cmdProcess.StartInfo.Arguments = "/C \"" +
                        GD.InstallDirectory + "\\Auth.exe\" -install";
                    cmdProcess.StartInfo.UseShellExecute = false;
                    cmdProcess.StartInfo.WorkingDirectory = GD.InstallDirectory;
                    cmdProcess.StartInfo.CreateNoWindow = true;
                    cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    LOG.WriteLine("Running: " + cmdProcess.StartInfo.FileName + " " + cmdProcess.StartInfo.Arguments);
                    cmdProcess.Start();
                    while (!cmdProcess.WaitForExit(3000))
                    {
                        ProgressBarStep();
                    }
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception running process: " + e.ToString());
            }
            finally
            {
                if (cmdProcess != null)
                {
                    cmdProcess.Close();
                }
            }

            try
            {
                // Only Process Manager or Express configurations run the workflow setup script,
                // and Express uses SetupPDFWFEZ.vbs. The account and password come from
                // GetXdlAdminAccountInformation, and the password is appended without quotes after
                // the quoted install folder.
                if ((GD.IsAProcessManagerConfig == true) || (GD.IsAExpressConfig  == true))
                {
                    string account = string.Empty;
                    string password = string.Empty;
                    UG.GetXdlAdminAccountInformation( ref account, ref password );

                    // Make sure to set any settings first before setting up all xdl admin for all users.
                    LOG.WriteLine("Running SetupPDFWF.vbs ...");
                    cmdProcess = new Process();
                    cmdProcess.StartInfo.FileName = "CScript.exe";
                    cmdProcess.StartInfo.Arguments = string.Empty;
                    if (GD.IsAExpressConfig == true)
                    {
                        cmdProcess.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\\SetupPDFWFEZ.vbs\" ";
                    }
                    else
                    {
                    cmdProcess.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\\SetupPDFWF.vbs\" ";
                    }
                    cmdProcess.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\" ";
                    cmdProcess.StartInfo.Arguments += password;
                    cmdProcess.StartInfo.UseShellExecute = false;
                    cmdProcess.StartInfo.CreateNoWindow = true;
                    cmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    LOG.WriteLineSecure(GD.XdlAdminAccountPassword,"Running: " + cmdProcess.StartInfo.FileName + " " + cmdProcess.StartInfo.Arguments);
                    cmdProcess.Start();
                    while (!cmdProcess.WaitForExit(3000))
                    {
                        ProgressBarStep();
                    }
                    cmdProcess.Close();
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine("Exception running process: " + e.ToString());
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        /// <summary>
        /// Configure event log size to 2 MB and overwrite events as needed.
        /// </summary>
        private void ConfigureEventLogs()
        {
            // Sets MaxSize to 1024 * 2048 = 2,097,152 bytes, which is 2 MB, and Retention to 0 on
            // every log key under Services\Eventlog, such as Application and System.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            RegistryKey regKey = null;

            string[] regNames = null;
            try
            {
                // The Eventlog key is opened read-only just to list its subkeys, and it is closed
                // in finally before any values are written.
                regKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\Eventlog");
                regNames = regKey.GetSubKeyNames();
            }
            catch (Exception e)
            {
                LOG.WriteLine("Info: Unable to obtain list of service names.");
                LOG.WriteLine(e.ToString());
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
            // MaxSize is written as a DWORD count of bytes, so 2,097,152 matches the 2 MB in the
            // summary.
            int maxSize = 1024 * 2048;

            // Each value is written through the utility wrapper into the per-log key, for example
            // SYSTEM\CurrentControlSet\Services\Eventlog\Application.
            for (int i = 0; i < regNames.Length; i++)
            {
                // Same as all services. This makes sure the events are cleared out as new events are added.
                IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "SYSTEM\\CurrentControlSet\\Services\\Eventlog\\" + regNames[i],
                    "MaxSize", maxSize);
                IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, "SYSTEM\\CurrentControlSet\\Services\\Eventlog\\" + regNames[i],
                    "Retention", 0);
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Configure the remote conversion services based on platform
        /// </summary>
        private void ConfigureRemoteConversionService()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // controller.ini is read from the folder of the running installer assembly, not from
            // the install folder. A missing key yields "true", so only an explicit "false", in any
            // case, turns remote conversion off.
            string fileName = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\controller.ini";
            if (IU.ReadPrivateProfileString("CONTROLLER", "RemoteConversionEnabled", "true", fileName).Equals("false",
                                                                                                              StringComparison.OrdinalIgnoreCase))
            {
                LOG.WriteLine("Disable Remote Conversion Service for FX");

				// Instead of deleting the Conversion service, we add an additional switch to turn off via configuation file.
                string wfBuilderConfigFile = Path.Combine(GD.InstallDirectory, "WFBuilder.exe.config");
                if (File.Exists(wfBuilderConfigFile))
                {
                    LOG.WriteLine("Config file: " + wfBuilderConfigFile);
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // With XmlResolver set to null, no external DTDs or entities are fetched
                        // while the config file loads.
                        doc.XmlResolver = null;
                        doc.Load(wfBuilderConfigFile);
                        XmlNode root = doc.SelectSingleNode("configuration/appSettings");
                        XmlNodeList nodeList = root.ChildNodes;
                        foreach(XmlNode node in nodeList) 
                        {
                            // An add element matches when its first attribute's value is
                            // RemoteConversion, in any case, and its second attribute is then set
                            // to "disable". This depends on the attribute order key then value, as
                            // in <add key="RemoteConversion" value="..."/>.
                            if (node.LocalName.Equals("add", StringComparison.Ordinal) && node.Attributes[0].Value.ToString().Equals("RemoteConversion", StringComparison.OrdinalIgnoreCase))
                            {
                                LOG.WriteLine("Setting config file value to disable remote conversion.");
                                node.Attributes[1].Value = "disable";
                            }
                        }
                        // The document is saved even when no element matched, so the file is
                        // rewritten with whatever formatting XmlDocument produces.
                        doc.Save(wfBuilderConfigFile);
                    }
                    catch (Exception e)
                    {
                        LOG.WriteLine("Error Updating config file.");
                        LOG.WriteLine(e.ToString());
                    }
                }
            }

            // The conversion service is removed from remote clients, since remoteodc.exe was placed in the installation folder earlier.
            if (GD.IsAStandaloneRemoteClientConfig== true) 
            {
                // For standalone remote clients, both service names are stopped, the three files
                // are deleted when present, and both service keys are removed from the registry. A
                // failed delete is logged as INFO, and the remaining removals still run.
                LOG.WriteLine("Removing obsolete remote conversion service and file.");

                IU.StopService("remoteodc", true);
                IU.StopService("Obrefen On-Demand Conversion Service", true);

                if (File.Exists(Path.Combine(GD.InstallDirectory, "Obrefen.CalveLor.Services.OnDemandConversionService.exe")))
                {
                    LOG.WriteLine("Disabling Remote Conversion Service - removing Obrefen.CalveLor.Services.OnDemandConversionService.exe");
                    try
                    {
                        File.Delete(Path.Combine(GD.InstallDirectory, "Obrefen.CalveLor.Services.OnDemandConversionService.exe"));
                    }
                    catch (Exception e)
                    {
                        LOG.WriteLine("INFO: " + e.Message);
                    }
                }

                if (File.Exists(Path.Combine(GD.InstallDirectory, "remoteodc.exe")))
                {
                    LOG.WriteLine("Disabling Remote Conversion Service - removing remoteodc.exe");
                    try
                    {
                        File.Delete(Path.Combine(GD.InstallDirectory, "remoteodc.exe"));
                    }
                    catch (Exception e)
                    {
                        LOG.WriteLine("INFO: " + e.Message);
                    }
                }

                if (File.Exists(Path.Combine(GD.InstallDirectory, "remoteodc.exe.config")))
                {
                    LOG.WriteLine("Disabling Remote Conversion Service - removing remoteodc.exe.config");
                    try
                    {
                        File.Delete(Path.Combine(GD.InstallDirectory, "remoteodc.exe.config"));
                    }
                    catch (Exception e)
                    {
                        LOG.WriteLine("INFO: " + e.Message);
                    }
                }

                IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, "SYSTEM\\CurrentControlSet\\Services\\remoteodc");
                IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, "SYSTEM\\CurrentControlSet\\Services\\Obrefen On-Demand Conversion Service");
                // The service keys were deleted while the system may still hold those services, so
                // a reboot is flagged for the rest of the installer.
                GD.RebootRequired = true;
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #region Events
        #region Wizard Events
        /// <summary>
        /// Cancel is not allowed on this page.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Cancel arguments.</param>
        private void ProductConfigure_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // Always refuses the cancel request, so the Cancel button has no effect while this
            // page is shown.
            e.Cancel = true;
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Handle wizard next event.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Arguments for event including if to cancel.</param>
        private void ProductConfigure_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // Nothing to check here. Next is pressed by FinalizeWork once the worker reports
            // success.
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Handle wizard back event.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Arguments of eventincluding if to cancel.</param>
        private void ProductConfigure_WizardBack(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // Back is always refused. The page leaves only through FinalizeWork or the error path
            // in SetActive.
            e.Cancel = true;
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        /// <summary>
        /// Perform load of other UI defaults specifically for banner and animation.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Arguments for event.</param>
        private void ProductConfigure_Load(object sender, EventArgs e)
        {
            // Localize the Banner
            Banner.Title = RM.GetString("IDS_CONFIGURE_TITLE");
            // The banner text and the animation image both come from resource tables, so they
            // follow the localized resources.
            Banner.Subtitle = RM.GetString("IDS_CONFIGURE_SUBTITLE");

            // Load Animation for install
            LoadAnimation(InstallerSupport.RM.GetObject("animation_configFF") as Image);
        }
        #endregion

        #region Designer generated code
        /// <summary>
        /// Clean up any used resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only for a managed dispose, and only when it was created; the
            // base page is disposed in either case.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize the UI of this page.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProductConfigure));
            this.ProductConfigureWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // ProductConfigureWorker
            // 
            this.ProductConfigureWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ProductConfigureWorker_DoWork);
            this.ProductConfigureWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ProductConfigureWorker_RunWorkerCompleted);
            // 
            // ProductConfigure
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "ProductConfigure";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.ProductConfigure_QueryCancel);
            this.WizardBack += new EventHandler<WizardPageEventArgs>(this.ProductConfigure_WizardBack);
            this.Load += new System.EventHandler(this.ProductConfigure_Load);
            this.WizardNext += new EventHandler<WizardPageEventArgs>(this.ProductConfigure_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.ProductConfigure_SetActive);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
