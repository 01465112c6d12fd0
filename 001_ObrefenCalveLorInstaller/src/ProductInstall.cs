/*
 * Runs the product installation from one wizard page. When the page becomes active in Install,
 * Upgrade or Reinstall mode, it starts a BackgroundWorker. The worker sets machine environment
 * variables, installs prerequisites, adjusts local accounts, runs the configuration's setup
 * package through LaunchSetup, copies localized resources, then installs the extra components
 * picked by GD.Configuration. DoWork reports an integer code in e.Result; RunWorkerCompleted maps
 * that code, or a cancel or exception, to a result and hands it to FinalizeWork on the UI thread,
 * which records it in the StatusCode singleton and moves to the next page, Finish or
 * ProductRemove. The GlobalData singleton GD carries the mode, configuration, paths, reboot flag
 * and package counter that these steps read and change.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Resources;

using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;



namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// Navigation is locked while the install runs: the Back and Cancel handlers near the end of
    /// the class refuse every request, and the buttons are re-enabled only by FinalizeWork, and
    /// only on success or cancel.
    /// </summary>
    public class ProductInstall : WizardConfigurePage
    {
        /// <summary>
        /// The log, utility and resource objects are the shared static instances on Program, so
        /// this page writes to the same log and uses the same helpers as the rest of the installer.
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        /// <summary>
        /// Local user and group helper used by CommitAllUserAccounts and, for Process Manager
        /// configurations, by InstallCommonPrinterSupport.
        /// </summary>
        private UserGroup UG = Program.UG;
        private readonly ResourceManager RM = Program.RM;
        /// <summary>
        /// Process-wide settings singleton; this page reads it and also writes InstallationMode,
        /// RebootRequired and MsiCount back into it.
        /// </summary>
        private readonly GlobalData GD = Obrefen.CalveLor.Installer.Support.GlobalData.Instance;
        /// <summary>
        /// License helper built in the constructor; it is used only for the Express license check
        /// and the license file path inside LaunchSetup.
        /// </summary>
        private readonly FlexNetSupport FlexNetSup;
        /// <summary>
        /// Runs ProductInstallWorker_DoWork off the UI thread; its two event handlers are attached
        /// in InitializeComponent.
        /// </summary>
        private System.ComponentModel.BackgroundWorker ProductInstallWorker;
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// InitializeComponent runs first so the worker exists and its handlers are attached before
        /// the page can be activated; the license helper is built afterwards from the log and
        /// utility fields, which their initializers have already set.
        /// </summary>
        public ProductInstall()
        {
            InitializeComponent();
            this.FlexNetSup = new FlexNetSupport( this.LOG, this.IU );
        }
        /**
        /// <summary> 
        /// This event is raised when the product install worker is completed.
        /// </summary> 
        **/
        private void ProductInstallWorker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            // Precedence is cancel, then exception, then the worker's own code. e.Result is read
            // only in the last branch because RunWorkerCompletedEventArgs.Result throws when the
            // run was cancelled or faulted. The (int) cast relies on DoWork setting e.Result to an
            // int on each of its return paths, which it does. An exception thrown out of DoWork,
            // such as the SQL Express failure, arrives here as e.Error and becomes RC_ERROR.
            int result = InstallerSupport.RC_SUCCESS;

            if( e.Cancelled )
            {
                result = InstallerSupport.RC_CANCEL;
                LOG.WriteLine( "RunWorkerCompleted: Cancelled" );
            }
            else if( e.Error != null )
            {
                result = InstallerSupport.RC_ERROR;
                LOG.WriteLine( "RunWorkerCompleted: Error: " + e.Error.Message );
                LOG.WriteLine( "RunWorkerCompleted: Error: " + e.Error.ToString() );
            }
            else
            {
                result = (int)e.Result;
                LOG.WriteLine( "RunWorkerCompleted: Result: " + e.Result.ToString() );
            }

            // FinalizeWork changes wizard buttons and pages, which must happen on the thread that
            // owns the control. When this handler runs on another thread, BeginInvoke queues
            // FinalizeWork on the UI thread with the result in the argument array and returns at
            // once; otherwise FinalizeWork is called directly.
            if( this.InvokeRequired )
            {
                FinalizeWorkDelegate method = new FinalizeWorkDelegate( FinalizeWork );
                this.BeginInvoke( method, new object[] { result } );
            }
            else
            {
                FinalizeWork( result );
            }
        }


        /**
        /// <summary>
        /// Ensure thread saftey when run from background worker thread.
        /// </summary>
        /// <param name="result"></param>
        **/
        private delegate void FinalizeWorkDelegate( int result );
        /// <summary>
        /// Runs on the UI thread with the code mapped in RunWorkerCompleted and records the outcome
        /// in the StatusCode singleton before navigating.
        /// </summary>
        private void FinalizeWork( int result )
        {
            // Success moves on with Next. Cancel jumps to Finish without rollback. Error switches
            // to Abort and shows the removal page. Any other value ends on Finish with an error
            // status but no rollback.
            switch( result )
            {
                case InstallerSupport.RC_SUCCESS:
                    StatusCode.Instance.Code = StatusCode.Success;
                    // Buttons are enabled before the press because SetActive disabled them all;
                    // Next is pressed from code, and ProductInstall_WizardNext does not stop it.
                    EnableAllWizardButtons( true );
                    PressButton( WizardButtons.Next );
                    break;

                case InstallerSupport.RC_CANCEL:
                    StatusCode.Instance.Code = StatusCode.Canceled;
                    EnableAllWizardButtons( true );
                    SetActivePage( "Finish" );
                    break;

                case InstallerSupport.RC_ERROR:
                    StatusCode.Instance.Code = StatusCode.Failed;
                    // The mode is switched to Abort before the removal page is activated, so it is
                    // already set when that page becomes active. Buttons are not re-enabled on
                    // this path.
                    GD.InstallationMode = GlobalData.InstallMode.Abort;
                    SetActivePage( "ProductRemove" );
                    break;

                default:
                    // Any code other than the three known constants lands here; the message is
                    // stored on the status singleton and written to the log.
                    StatusCode.Instance.Code = StatusCode.Failed;
                    StatusCode.Instance.Message = "Invalid Return Code, Send Log To Development For Analysis.";
                    LOG.WriteLine( StatusCode.Instance.Message );
                    SetActivePage( "Finish" );
                    break;
            }
        }

        /// <summary>
        /// Runs each time the page becomes active. Only Cancel is shown and every button is
        /// disabled before the worker starts, so nothing can be pressed until FinalizeWork enables
        /// the buttons again.
        /// </summary>
        private void ProductInstall_SetActive( object sender, CancelEventArgs e )
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            SetWizardButtons( WizardButtons.Cancel );
            EnableAllWizardButtons( false );
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

            // Only these three modes run the install; any other mode, Abort for example, fails
            // straight to Finish.
            if( ( GD.InstallationMode == GlobalData.InstallMode.Install )
                || ( GD.InstallationMode == GlobalData.InstallMode.Upgrade )
                || ( GD.InstallationMode == GlobalData.InstallMode.Reinstall ) )
            {
                LOG.WriteLine( "*** Install CalveLor ***" );

                try
                {
                    // RunWorkerAsync throws InvalidOperationException when the worker is already
                    // busy, for example if the page is activated again while a run is still going.
                    // That case is handled like a failed install: Abort mode and the removal page.
                    ProductInstallWorker.RunWorkerAsync();
                }
                catch( System.InvalidOperationException ioe )
                {
                    LOG.WriteLine( ioe.ToString() );
                    StatusCode.Instance.Code = StatusCode.Failed;
                    GD.InstallationMode = GlobalData.InstallMode.Abort;
                    SetActivePage( "ProductRemove" );
                }
            }
            else
            {
                // Unlike the failure path above, this one leaves InstallationMode unchanged and
                // goes to Finish instead of ProductRemove.
                LOG.WriteLine( "This isn't an Install or an Upgrade or a REINSTALL." );
                StatusCode.Instance.Code = StatusCode.Failed;
                SetActivePage( "Finish" );
            }
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /// <summary>
        /// Runs on the worker thread, in a fixed order: environment variables, optional Windows
        /// service pack, .NET (not for StandaloneRms), C++ redistributables, local accounts,
        /// message queue removal, the main setup package, then MSDTC security, localized files and
        /// the per-configuration extras. Nothing in this method catches exceptions; one that
        /// escapes a step ends the run and reaches RunWorkerCompleted as e.Error. Each return path
        /// sets e.Result to RC_SUCCESS, RC_CANCEL or RC_ERROR.
        /// </summary>
        private void ProductInstallWorker_DoWork( object sender, DoWorkEventArgs e )
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            UpdateStatus( RM.GetString( "IDS_INSTALL_CONFIG" ) );
            UpdateStatusDetail( "" );
            ProgressBarReset( 500 );

            // Machine-scope variables and PATH are written before any installer in this method is
            // launched.
            SetEnvironmentVariables();

            // Runs only when GD.InstallWindowsServicePack is set; failures inside become warnings
            // and do not stop the run.
            if( GD.InstallWindowsServicePack )
            {
                InstallWindowsServicePack();
            }

            if( GD.Configuration != GlobalData.Config.StandaloneRms )
            {
                // Skipped only for StandaloneRms; inside, the .NET 2.0 service pack check is
                // further skipped on Vista.
                InstallDotNet();
            }

            // Runs for every configuration and ignores the results of both packages.
            InstallVisualStudio2005Redistributables();

            // StandaloneRms and PrintManagerApp leave local accounts untouched, including
            // the XDLUser and RpsUser removals.
            if( ( GD.Configuration != GlobalData.Config.StandaloneRms ) && ( GD.Configuration != GlobalData.Config.PrintManagerApp ) )
            {
                // Reached by all other configurations, Process Manager, Web, Express and remote
                // clients among them; which accounts are created or deleted is decided inside by
                // the configuration checks.
                CommitAllUserAccounts();
            }

            // Remove old OnDemand message queues.
            IU.DeleteOnDemandConversionMessageQueues();

            // Need to launch child MSIs to do actual work. Pass individual option to child MSI's to control execution flow.
            LOG.WriteLine( "*** Launch Setup Executable ***" );
            // LaunchSetup returns RC_SUCCESS, RC_CANCEL or RC_ERROR. It throws for an unknown
            // controller mode or configuration, or when opening the package throws, and such a
            // throw ends DoWork here.
            int installReturnCode = LaunchSetup();

            // Only exit code 0 goes on to MSDTC, localized files and the extras. A reboot-required
            // or cancel code ends DoWork here with that result, so the extras and the RunOnce
            // cleanup below do not run. Every other non-zero code switches to Abort and reports
            // an error.
            if( installReturnCode != InstallerSupport.RC_SUCCESS )
            {
                switch( installReturnCode )
                {
                    case InstallerSupport.SUCCESS_REBOOT_REQUIRED:
                        LOG.WriteLine( "MSI installation requires a reboot." );
                        // The worker still reports success; the restart is carried only by
                        // GD.RebootRequired.
                        e.Result = InstallerSupport.RC_SUCCESS;
                        GD.RebootRequired = true;
                        break;
                    case InstallerSupport.RC_CANCEL:
                        LOG.WriteLine( "MSI installation canceled by the user." );
                        e.Result = InstallerSupport.RC_CANCEL;
                        break;
                    default:
                        LOG.WriteLine( "*** Installation Terminated ***" );
                        LOG.WriteLine( "*** Aborting Installation ***" );
                        // Abort is set here on the worker thread, and FinalizeWork sets it again
                        // when it receives RC_ERROR.
                        GD.InstallationMode = GlobalData.InstallMode.Abort;
                        LOG.WriteLine( "ABORT Before end of method." );
                        LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
                        e.Result = InstallerSupport.RC_ERROR;
                        return;
                }
                return;
            }
            IU.ConfigureMsdtcSecurity();

            CopyLocalizedFiles();
            ProgressBarReset( 500 );

            // The checks run in order and the first match wins, so the exact Config comparisons
            // are tried before the IsA... properties. Every branch except Express installs Web
            // Service Enhancements; Express installs only common printer support and ICC profiles.
            // A configuration that matches none of them fails the run even though the main package
            // has already been installed.
            if( GD.Configuration == GlobalData.Config.ProcessManager )
            {
                // Install Web Service Enhancements.
                InstallWebServiceEnhancements();

                // Install CM, CP, Tape Tool.
                InstallAuthorizationService();
                InstallCommonPrinterSupport();
            }
            else if( GD.Configuration == GlobalData.Config.MakeReady )
            {
                // Install Scanner.
                InstallScannerSoftware();

                // Install Web Service Enhancements.
                InstallWebServiceEnhancements();

                // Install CM, CP, ICC Profiles, and Tape Tool.
                InstallCommonPrinterSupport();
                InstallIccProfiles();
                // Only the MakeReady and Process Manager plus MakeReady branches add the CMS
                // server, and only for the server role; an exception from it ends the run with an
                // error.
                if( GD.CmsConfiguration == GlobalData.CMSConfig.Server )
                {
                    InstallCMSServer();
                }
            }
            else if( GD.Configuration == GlobalData.Config.ProcessManagerMakeReady )
            {
                // Install Scanner.
                InstallScannerSoftware();

                // Install Web Service Enhancements.
                InstallWebServiceEnhancements();

                // Install CM, CP, ICC Profiles, and Tape Tool.
                InstallAuthorizationService();
                InstallCommonPrinterSupport();
                InstallIccProfiles();
                if( GD.CmsConfiguration == GlobalData.CMSConfig.Server )
                {
                    InstallCMSServer();
                }
            }
            else if( GD.Configuration == GlobalData.Config.Web )
            {
                // Install Web Service Enhancements.
                InstallWebServiceEnhancements();

                // Install CP, and Tape Tool.
                InstallCommonPrinterSupport();
            }
            else if( GD.IsAPrintManagerAppConfig )
            {
                // Install Web Service Enhancements.
                InstallWebServiceEnhancements();

                // Install CP, and Tape Tool.
                InstallCommonPrinterSupport();
            }
            else if( GD.IsAPrintManagerConfig )
            {
                // Install Web Service Enhancements.
                InstallWebServiceEnhancements();

                // Install CP, and Tape Tool.
                InstallCommonPrinterSupport();
            }
            else if( GD.IsAStandaloneRemoteClientConfig )
            {
                // Install Web Service Enhancements.
                InstallWebServiceEnhancements();

                // Install CPA.
                InstallCommonPrinterSupport();
            }
            else if( GD.IsAStandaloneRmsConfig )
            {
                // Install Web Service Enhancements.
                InstallWebServiceEnhancements();
            }
            else if( GD.IsAExpressConfig )
            {
                // Install CP, and ICC Profiles.
                InstallCommonPrinterSupport();
                InstallIccProfiles();
            }
            else
            {
                // Reached after the main package already ran; RC_ERROR makes FinalizeWork switch
                // to Abort and show the removal page.
                LOG.WriteLine( "Indeterminate Configuration Mode in Product Install." );
                LOG.LogWarning( "Indeterminate Configuration Mode in Product Install." );
                StatusCode.Instance.Code = StatusCode.Failed;
                e.Result = InstallerSupport.RC_ERROR;
                return;
            }

            // Runs only on the full success path: any pending RunOnce value named ProductInstall
            // under HKLM is removed.
            IU.RegistryDeleteValue( InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "ProductInstall" );

            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
            e.Result = InstallerSupport.RC_SUCCESS;
        }


        /// <summary>
        /// Runs the main setup package chosen by GD.ControllerMode and decides whether it
        /// installed. It reads the package's ProductCode, records it in the uninstall list, builds
        /// one command line from GD, then runs the setup executable and waits. The exit code is
        /// then mapped: cancel is passed on, reboot-required becomes success, and anything else is
        /// checked against the installed state of the product. On success it writes install
        /// settings to the registry; on the success and cancel paths it removes three leftover keys
        /// before returning.
        /// </summary>
        private int LaunchSetup()
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            UpdateStatus( RM.GetString( "IDS_INSTALL_LAUNCH_SETUP" ) );
            UpdateStatusDetail( "" );
            ProgressBarReset( 500 );
            int retVal = InstallerSupport.RC_SUCCESS;

            string msiFile;
            string exaFile;

            // Each mode names a folder under the source directory that holds an .msi and an .exe
            // with the same base name, and each one sets GD.RebootRequired before anything runs.
            // An unknown mode throws InvalidOperationException, which DoWork does not catch.
            switch( GD.ControllerMode )
            {
                case GlobalData.ControlMode.Main:
                    msiFile = @"CalveLor\CalveLor.msi";
                    exaFile = @"CalveLor\CalveLor.exe";
                    GD.RebootRequired = true;
                    break;
                case GlobalData.ControlMode.FFPM:
                    msiFile = @"PrintManager\PrintManager.msi";
                    exaFile = @"PrintManager\PrintManager.exe";
                    GD.RebootRequired = true;
                    break;
                case GlobalData.ControlMode.FFPMAPP:
                    msiFile = @"PrintManagerApp\PrintManagerApp.msi";
                    exaFile = @"PrintManagerApp\PrintManagerApp.exe";
                    GD.RebootRequired = true;
                    break;
                case GlobalData.ControlMode.RemoteClients:
                    msiFile = @"RemoteClients\RemoteClients.msi";
                    exaFile = @"RemoteClients\RemoteClients.exe";
                    GD.RebootRequired = true;
                    break;
                case GlobalData.ControlMode.RmsSA:
                    msiFile = @"StandaloneRMS\StandaloneRMS.msi";
                    exaFile = @"StandaloneRMS\StandaloneRMS.exe";
                    GD.RebootRequired = true;
                    break;
                case GlobalData.ControlMode.Express:
                    msiFile = @"Express\Express.msi";
                    exaFile = @"Express\Express.exe";
                    GD.RebootRequired = true;
                    break;
                default:
                    throw new InvalidOperationException( "Indeterminate Controller Mode." );
            }

            int msiHandle = 0;
            string msiPath = System.IO.Path.Combine( GD.InstallationSourceDirectory, msiFile );
            // Capacity of the buffer that receives the product code; it is passed by reference, so
            // the native call can report the length it wrote or needs.
            int productSize = 256;
            StringBuilder productCode = new StringBuilder( productSize );
            int msiResult;
            try
            {
                // The package is opened only to read its ProductCode property. Return codes are
                // logged but not checked; if no handle comes back, the lookup is skipped and
                // productCode keeps no text.
                msiResult = NativeMethods.MsiOpenPackage( msiPath, ref msiHandle );
                LOG.WriteLine( "msiResult: {0}", msiResult );

                if( ( msiHandle != 0 ) && ( retVal >= InstallerSupport.RC_SUCCESS ) )
                {
                    msiResult = NativeMethods.MsiGetProductProperty( msiHandle, "ProductCode", productCode, ref productSize );
                    LOG.WriteLine( "NativeMethods.MsiGetProductProperty() returned: " + msiResult );
                    // The handle is closed before the setup executable starts.
                    msiResult = NativeMethods.MsiCloseHandle( msiHandle );
                    LOG.WriteLine( "NativeMethods.MsiCloseHandle(msiHandle) returned: " + msiResult );
                }
            }
            catch( Exception ex )
            {
                LOG.WriteLine( "INFO: We've not seen this MSI Failure before. Yikes!!!" );
                LOG.WriteLine( ex.ToString() );
                // Any exception from the native calls is logged and rethrown, so it leaves
                // LaunchSetup and DoWork and arrives in RunWorkerCompleted as e.Error.
                throw;
            }

            LOG.WriteLine( "Product Code: " + productCode.ToString() );

            // The uninstall list entry is written before the package runs, so it exists even when
            // the run fails, is cancelled or throws. The value name is the counter plus the mode's
            // enum name. With MsiCount 0 and mode CalveLor it is "0_CalveLor", and it holds the
            // product code. The counter then moves to 1, so a second package gets a distinct name.
            RegistryKey key = Registry.LocalMachine.CreateSubKey( @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation\UninstallList" );
            key.SetValue( GD.MsiCount.ToString( CultureInfo.InvariantCulture ) + "_" + GD.ControllerMode, productCode.ToString() );
            key.Close();
            GD.MsiCount += 1;

            Process setup = new Process();
            setup.StartInfo.FileName = System.IO.Path.Combine( GD.InstallationSourceDirectory, exaFile );
            // /S and /V start the command line; the text after /V is one double-quoted block,
            // opened on the next line and closed after the log switch, and every property appended
            // in between lands inside it. Quotes inside the block are written as backslash-quote
            // so they survive. With InstallDirectory C:\P the line begins /S /V"/qb!
            // INSTALLDIR=\"C:\P\".
            setup.StartInfo.Arguments = "/S /V";
            setup.StartInfo.Arguments += "\"/qb! INSTALLDIR=\\\"" + GD.InstallDirectory + "\\\"";

            setup.StartInfo.Arguments += " HIDEHIGHSECURITY=" + GD.HideHighSecurity;
            setup.StartInfo.Arguments += " A_DISPLAYLANG=\\\"" + GD.DisplayLanguage + "\\\"";
            setup.StartInfo.Arguments += " ALLUSERS=1";  // Not sure this switch is needed since the MSI's themiselves set ALLUSERS=1.
            setup.StartInfo.Arguments += " LAUNCHED_FROM_CONTROLLER=1";
            setup.StartInfo.Arguments += " ARPSYSTEMCOMPONENT=1";   // Hide from user's and don't display in Add/Remove Programs in XP
            // Windows Installer is told not to restart; a needed restart comes back as the
            // reboot-required exit code handled after the run.
            setup.StartInfo.Arguments += " REBOOT=ReallySuppress";

            InstallerLog MsiLog;

            // The configuration picks the option flag and the short name of the package log.
            // StandaloneRemoteClients passes no configuration flag.
            switch( GD.Configuration )
            {
                case GlobalData.Config.ProcessManager:
                    setup.StartInfo.Arguments += " PROCESS_MANAGER_CFG=1";
                    // Each package log gets a short configuration tag plus the main log's
                    // TimePrefix.
                    MsiLog = new InstallerLog( "PM", LOG.TimePrefix );
                    LOG.WriteLine( "Install Config = Process Manager" );
                    break;
                case GlobalData.Config.MakeReady:
                    setup.StartInfo.Arguments += " MAKEREADY_CFG=1";
                    MsiLog = new InstallerLog( "MR", LOG.TimePrefix );
                    LOG.WriteLine( "Install Config = MakeReady" );
                    break;
                case GlobalData.Config.ProcessManagerMakeReady:
                    setup.StartInfo.Arguments += " PROCESS_MANAGER_CFG=1";
                    setup.StartInfo.Arguments += " MAKEREADY_CFG=1";
                    MsiLog = new InstallerLog( "PMMR", LOG.TimePrefix );
                    LOG.WriteLine( "Install Config = Process Manager + Makeready" );
                    break;
                case GlobalData.Config.Web:
                    setup.StartInfo.Arguments += " WEB_UTIL_CFG=1";
                    MsiLog = new InstallerLog( "WS", LOG.TimePrefix );
                    LOG.WriteLine( "Install Config = Web" );
                    break;
                case GlobalData.Config.PrintManager:
                    setup.StartInfo.Arguments += " FFPM_CFG=1";
                    MsiLog = new InstallerLog( "FFPM", LOG.TimePrefix );
                    LOG.WriteLine( "Install Config = Print Manager" );
                    break;
                case GlobalData.Config.PrintManagerApp:
                    setup.StartInfo.Arguments += " FFPMAPP_CFG=1";
                    MsiLog = new InstallerLog( "FFPMAPP", LOG.TimePrefix );
                    LOG.WriteLine( "Install Config = Print Manager Advanced Print Path" );
                    break;
                case GlobalData.Config.StandaloneRemoteClients:
                    MsiLog = new InstallerLog( "RSC", LOG.TimePrefix );
                    LOG.WriteLine( "Install Config = Standalone Remote Clients" );
                    break;
                case GlobalData.Config.StandaloneRms:
                    setup.StartInfo.Arguments += " SARMS_CFG=1";
                    MsiLog = new InstallerLog( "RmsSA", LOG.TimePrefix );
                    LOG.WriteLine( "Install Config = Standalone RMS" );
                    break;
                case GlobalData.Config.Express:
                    setup.StartInfo.Arguments += " EXPRESS_CFG=1";
                    MsiLog = new InstallerLog( "EX", LOG.TimePrefix );
                    LOG.WriteLine( "Install Config = CalveLor EX" );
                    break;
                default:
                    LOG.WriteLine( "Install Config = Unknown" );
                    // An unknown configuration throws InstallerException before the setup
                    // executable is started; DoWork does not catch it.
                    throw new InstallerException( "Unknown GlobalData configuration" );
            }

            if( GD.RemoteJobManagerClientRequested )
            {
                LOG.WriteLine( "Installing Remote Job Manager Client" );
                // The client options here are independent flags and can both appear on one command
                // line.
                setup.StartInfo.Arguments += " JOB_MANAGER_CLIENT_OPTION=1";
            }

            if( GD.RemoteSubmissionClientRequested ) // Remote CalveLor EX Submission Client.
            {
                LOG.WriteLine( "Installing Remote Submission Client" );
                setup.StartInfo.Arguments += " SUBMISSION_CLIENT_OPTION=1";
            }

            if( GD.CmsConfiguration == GlobalData.CMSConfig.Server )
            {
                LOG.WriteLine( "Installing Copyright Management Server." );
                // CCMS_OPTION is 2 for the server role and 1 for client only; any other CMS
                // setting adds no property.
                setup.StartInfo.Arguments += " CCMS_OPTION=2";
            }
            else if( GD.CmsConfiguration == GlobalData.CMSConfig.Client )
            {
                LOG.WriteLine( "Installing Copyright Management Client Only." );
                setup.StartInfo.Arguments += " CCMS_OPTION=1";
            }

            // The two scanning values are written before the package runs, inside the Installation
            // key. The not-installed path below deletes that whole key tree, so it removes these
            // values again.
            if( GD.IsAMakeReadyConfig )
            {
                LOG.WriteLine( "Allowing Scan & Print to be installed." );
                setup.StartInfo.Arguments += " SCANNER_OPTION=1";

                // Set 3p scanning switch to basic. May change later.
                IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "3rdPartyScanning", 1 );
                IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "3rdPartyScanningDiagnosticLog", 0 );
            }

            setup.StartInfo.Arguments += " SHAREPOINT=" + GD.SharePointFound.ToString(CultureInfo.InvariantCulture);

            if( !GD.TapeToolOption )
            {
                LOG.WriteLine( "Turning the Tape Tool option off." );
                // When the option is on, no TAPE_TOOL_OPTION property is passed at all.
                setup.StartInfo.Arguments += " TAPE_TOOL_OPTION=0";
            }

            // Scanner type and color values go on the command line for every configuration, not
            // only MakeReady.
            setup.StartInfo.Arguments += " A_SCANTYPE=" + GD.ScannerSelection.A_SCANTYPE;
            setup.StartInfo.Arguments += " A_CLRSCNREQ=" + GD.ScannerSelection.color;

            LOG.WriteLine( "See MSI log file: " + MsiLog.LogFilePath );
            // Verbose package log; the path is quoted with escaped quotes because it sits inside
            // the /V block.
            setup.StartInfo.Arguments += " /Lv* \\\"" + MsiLog.LogFilePath + "\\\"";
            // Closes the quoted block opened after /V; anything appended after this point would
            // fall outside it.
            setup.StartInfo.Arguments += "\"";

            try
            {
                LOG.WriteLine( "Running: " + setup.StartInfo.FileName + " " + setup.StartInfo.Arguments );
                setup.Start();
                // WaitForExit blocks the worker thread, with no progress steps, until the setup
                // process ends.
                setup.WaitForExit();

                // Check the return code to determine if the install was successfully completed.
                retVal = setup.ExitCode;
                LOG.WriteLine( "Return Code: " + setup.ExitCode.ToString( CultureInfo.InvariantCulture ) );
                // Close comes after the exit code has been read, because a closed Process object
                // no longer gives it.
                setup.Close();
            }
            catch( Win32Exception w32e )
            {
                // A Win32Exception, for instance when the executable cannot be found or started,
                // is reported as a cancel. This catch must stay ahead of the SystemException one,
                // because Win32Exception derives from SystemException.
                LOG.WriteLine( w32e.ToString() );
                return InstallerSupport.RC_CANCEL;
            }
            catch( System.SystemException se )
            {
                // Any other system exception from starting or waiting becomes an error. Neither
                // early return runs the trailing key removals.
                LOG.WriteLine( se.ToString() );
                return InstallerSupport.RC_ERROR;
            }

            // A cancel code skips the installed-state check and the settings writes, but it still
            // runs the trailing key removals and is returned as RC_CANCEL.
            if( retVal == InstallerSupport.RC_CANCEL )
            {
                LOG.WriteLine( "Cancel detected while running an installer." );
            }
            else if( retVal == InstallerSupport.SUCCESS_REBOOT_REQUIRED )
            {
                LOG.WriteLine( "Reboot required to to complete or continue the configuration." );
                GD.RebootRequired = true;
                // Counted as success from here on, so the settings below are written too.
                retVal = InstallerSupport.RC_SUCCESS;
            }
            else
            {
                // For any other exit code, 0 and failure codes alike, the result comes from
                // Windows Installer's view of the product: INSTALLSTATE_DEFAULT counts as
                // installed and success, and any other state counts as a failure.
                LOG.WriteLine( "QueryProductState for product code {0}", productCode.ToString() );
                int productInstallState = NativeMethods.MsiQueryProductState( productCode.ToString() );

                if( productInstallState != NativeMethods.INSTALLSTATE_DEFAULT )
                {
                    LOG.WriteLine( "Product not installed.  Installed State returning: {0}.", productInstallState.ToString( CultureInfo.InvariantCulture ) );
                    // Ensure CalveLor registry entries are trimmed since "something" wrote items like "HKLM:\Software\Obrefen\Documents On Demand\CurrentVersion\Installation".
                    LOG.WriteLine( "Returning early!" );
                    // Removes the whole Installation tree, including the uninstall list entry
                    // written before the run and the scanning values, then returns before the
                    // settings writes and the trailing removals.
                    IU.RegistryDeleteSubKeyTree( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation" );
                    return InstallerSupport.RC_ERROR;
                }
                else
                {
                    LOG.WriteLine( "Install State Default." );
                    retVal = InstallerSupport.RC_SUCCESS;
                }
            }

            // retVal is RC_SUCCESS or RC_CANCEL at this point, so only a success writes these
            // values.
            if( retVal == InstallerSupport.RC_SUCCESS )
            {
                // Write the MSI registry information we've added since we can't trust the MSI to do it in the same reboot.
                IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "A_XDODDIR", GD.InstallDirectory );
                IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "InstallPath", GD.InstallDirectory );
                // Configuration is passed here as the enum itself, and its integer value goes to
                // ConfigurationEnum on the next line.
                IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "Configuration", GD.Configuration );
                IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "ConfigurationEnum", (int)GD.Configuration );
                IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "FixedDirectory", GD.FixedDirectory );
                // Backwards compatible Inf file processing.
                string fileName = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ) + @"\controller.ini";
                // controller.ini is read from the folder of the running assembly. A missing file
                // or key gives the default false. The comparison ignores case, so True or TRUE
                // also turns ConfigurationVal on; any other text removes the value.
                string value = IU.ReadPrivateProfileString( "CONFIGURATION", "ConfigurationVal", "false", fileName );
                if( value.Equals( "true", StringComparison.OrdinalIgnoreCase ) )
                {
                    IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "ConfigurationVal", (int)GD.Configuration );
                }
                else
                {
                    IU.RegistryDeleteValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "ConfigurationVal" );
                }

                // For Express, when neither license feature checks out, ConfigurationVal is
                // written whatever the ini setting said and ConfigurationTxt is added. A
                // placeholder license file is created if none exists, and the .xrxe file type is
                // registered if it is not registered yet.
                if( GD.IsAExpressConfig )
                {
                    // Check for valid license file
                    if( !FlexNetSup.IsLicenseValid( "ExpressToPrintXX" ) && !FlexNetSup.IsLicenseValid( "ExpressToPrintNfrXX" ) )
                    {
                        // no valid license present
                        IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "ConfigurationVal", (int)GD.Configuration );
                        IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "ConfigurationTxt", GD.Configuration );

                        // Create a dummy license file if one doesn't exist.
                        string licensePath = FlexNetSup.LicenseFile;
                        // An existing license file is left as it is; only a missing one is
                        // created. The finally block disposes the writer even if writing throws.
                        if( !File.Exists( licensePath ) )
                        {
                            StreamWriter sw = new StreamWriter( licensePath );
                            try
                            {
                                sw.WriteLine( "\n\nFEATURE FeatureOneXX xeroxpswd 7.0 01-jan-0000 0 <LICENSE_SIGNATURE> HOSTID=000000 TS_OK" );
                                sw.Flush();
                            }
                            finally
                            {
                                if( sw != null )
                                {
                                    sw.Dispose();
                                }
                            }
                        }

                        // Register .xrxe if not already done.
                        string test = IU.RegistryGetValue( InstallerUtils.HKey.ClassesRoot, @".xrxe\OpensWithProgIds", "XRXViewer.Document", null ) as string;
                        if( String.IsNullOrEmpty( test ) )
                        {
                            IU.RegistrySetValue( InstallerUtils.HKey.ClassesRoot, @".xrxe", "", "XRXViewer.Document" );
                            IU.RegistrySetValue( InstallerUtils.HKey.ClassesRoot, @".xrxe", "Content Type", "application/vnd.ms-xrxdocument" );
                            IU.RegistrySetValue( InstallerUtils.HKey.ClassesRoot, @".xrxe\bootstrap", "", "bootstrap.xrx.90" );
                            IU.RegistrySetValue( InstallerUtils.HKey.ClassesRoot, @".xrxe\OpensWithProgIds", "XRXViewer.Document", DateTime.Today.Ticks.ToString( CultureInfo.InvariantCulture ) );
                            System.Threading.Thread.Sleep( 3000 );  // let registry catch up
                            IU.RegistrySetValue( InstallerUtils.HKey.ClassesRoot, @".xrxe\OpensWithProgIds", "XRXPrint.Document", DateTime.Today.Ticks.ToString( CultureInfo.InvariantCulture ) );
                            IU.RegistrySetValue( InstallerUtils.HKey.ClassesRoot, @".xrxe\PersistentHandler", "", "{B3E7A258-B129-11D5-A264-4AB4F8C638FE}" );
                        }
                    }
                }
            }

            // These removals run on the success and cancel paths; the early error returns above
            // skip them.
            IU.RegistryDeleteSubKey( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation\A_SCANREQ" );
            IU.RegistryDeleteSubKey( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\DSMR\Scanning\useTwain" );
            IU.RegistryDeleteSubKeyTree( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation\Fubar" );
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
            return retVal;
        }


        /// <summary>
        /// Makes local groups and users match the configuration. Process Manager configurations get
        /// their two groups, the administrator user and its membership; other configurations have
        /// those two groups deleted. Process Manager, Web, remote client and Express configurations
        /// store the service account credentials in the registry and create that user with a
        /// profile and Administrators membership; the rest have that user deleted. XDLUser and
        /// RpsUser are removed whenever they exist.
        /// </summary>
        private void CommitAllUserAccounts()
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );

            UpdateStatus( RM.GetString( "IDS_COMMIT_ACCOUNTS" ) );
            UpdateStatusDetail( "" );
            ProgressBarReset( 500 );

            // Add accounts for the PM administrator groups
            if( GD.IsAProcessManagerConfig )
            {
                LOG.WriteLine( "Create PM administrator account and groups." );
                UG.CreateLocalGroup( GD.ProcessManagerAdministratorsGroup, "CalveLor Process Manager Administrators" );
                UG.CreateLocalGroup( GD.ProcessManagerOperatorsGroup, "CalveLor Process Manager Operators" );
                UG.CreateLocalUser( GD.ProcessManagerAdminAccountName, GD.ProcessManagerAdminAccountPassword, "Process Manager Administrator" );
                UG.AddUserToLocalGroup( GD.ProcessManagerAdminAccountName, GD.ProcessManagerAdministratorsGroup );
            }
            else
            {
                LOG.WriteLine( "Deleting PM Groups, since not a PM config." );
                UG.DeleteLocalGroup( GD.ProcessManagerAdministratorsGroup );
                UG.DeleteLocalGroup( GD.ProcessManagerOperatorsGroup );
            }

            if( GD.IsAProcessManagerConfig || GD.IsAWebConfig || GD.IsAStandaloneRemoteClientConfig || GD.IsAExpressConfig )
            {
                // Encrypt and store XDL Admin access account information.
                LOG.WriteLine( "Encrypting account in registry: InstallServiceUser" );
                // Credentials are stored before the account is created, so they are already in the
                // registry if creation fails.
                UG.PutAccountRegistryInformation( "InstallServiceUser", GD.XdlAdminAccountName, GD.XdlAdminAccountPassword );
                LOG.WriteLine( "Creating local user account: XDL Admin Account" );
                UG.CreateLocalUser( GD.XdlAdminAccountName, GD.XdlAdminAccountPassword, "Obrefen CalveLor Service Account" );
                UG.CreateUserProfile( GD.XdlAdminAccountName, GD.XdlAdminAccountPassword );
                // The Administrators group is looked up by its well-known SID, so the local name
                // is used whatever the system language.
                UG.AddUserToLocalGroup( GD.XdlAdminAccountName, UG.GetLocalName( WellKnownSidType.BuiltinAdministratorsSid ) );
            }
            else
            {
                LOG.WriteLine( "Deleting unused account: " + GD.XdlAdminAccountName );
                UG.DeleteLocalUser( GD.XdlAdminAccountName );
            }

            // Arguably shouldn't patronize XDL and RPS by deleting
            // accounts since we didn't create them.
            if( UG.UserExists( "XDLUser" ) )
            {
                UG.DeleteLocalUser( "XDLUser" );
            }

            if( UG.UserExists( "RpsUser" ) )
            {
                UG.DeleteLocalUser( "RpsUser" );
            }

            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /// <summary>
        /// Copies localized and resource files into the install directory in three passes. First
        /// the Resources tree, filtered file by file in RecursiveResources. Then the ResourcesFX
        /// folders when present: AllCfg first, then the one folder for the first matching
        /// configuration check. Last, the RMS string manager DLL goes into the GAC if the file
        /// exists. RecursiveResources and AddFileToGac catch and log their own failures.
        /// </summary>
        private void CopyLocalizedFiles()
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            UpdateStatus( RM.GetString( "IDS_STATUS_COPY_LOCALIZED_FILES" ) );
            UpdateStatusDetail( "" );
            RecursiveResources( System.IO.Path.Combine( GD.InstallationSourceDirectory, "Resources" ) );

            // Copy FEX Localized Files.
            UpdateStatus( RM.GetString( "IDS_STATUS_COPY_FXLOCALIZED_FILES" ) );
            UpdateStatusDetail( "" );
            // The whole FX pass is skipped when ResourcesFX is absent; when it is present, AllCfg
            // is copied for every configuration before the configuration-specific folder.
            if( Directory.Exists( System.IO.Path.Combine( GD.InstallationSourceDirectory, "ResourcesFX" ) ) )
            {
                LOG.WriteLine( "Copying FX localized files." );
                IU.CopyDirectoryTree( System.IO.Path.Combine( GD.InstallationSourceDirectory, "ResourcesFX\\AllCfg" ), GD.InstallDirectory );
                if( GD.IsAMakeReadyConfig )
                {
                    IU.CopyDirectoryTree( System.IO.Path.Combine( GD.InstallationSourceDirectory, "ResourcesFX\\Makeready" ), GD.InstallDirectory );
                }
                else if( GD.IsAProcessManagerConfig )
                {
                    IU.CopyDirectoryTree( System.IO.Path.Combine( GD.InstallationSourceDirectory, "ResourcesFX\\ProcessManager" ), GD.InstallDirectory );
                }
                else if( GD.IsAWebConfig )
                {
                    IU.CopyDirectoryTree( System.IO.Path.Combine( GD.InstallationSourceDirectory, "ResourcesFX\\WebServices" ), GD.InstallDirectory );
                }
                else if( GD.IsAPrintManagerAppConfig )
                {
                    IU.CopyDirectoryTree( System.IO.Path.Combine( GD.InstallationSourceDirectory, "ResourcesFX\\PrintManagerApp" ), GD.InstallDirectory );
                }
                else if( GD.IsAPrintManagerConfig )
                {
                    IU.CopyDirectoryTree( System.IO.Path.Combine( GD.InstallationSourceDirectory, "ResourcesFX\\PrintManager" ), GD.InstallDirectory );
                }
                else if( GD.IsAExpressConfig )
                {
                    IU.CopyDirectoryTree( System.IO.Path.Combine( GD.InstallationSourceDirectory, "ResourcesFX\\Express" ), GD.InstallDirectory );
                }
                else if( GD.IsAStandaloneRemoteClientConfig )
                {
                    IU.CopyDirectoryTree( System.IO.Path.Combine( GD.InstallationSourceDirectory, "ResourcesFX\\RemoteClients" ), GD.InstallDirectory );
                }
                else if( GD.IsAStandaloneRmsConfig )
                {
                    IU.CopyDirectoryTree( System.IO.Path.Combine( GD.InstallationSourceDirectory, "ResourcesFX\\RmsServer" ), GD.InstallDirectory );
                }
            }

            // Get new RMS string manager from XDL4.7 and add to the GAC.
            string fileName = GD.InstallationSourceDirectory;
            // StandaloneRms keeps the DLL directly in Resources; every other configuration has it
            // in the nested rms\gacutil folder. With source D:\S and configuration Web, the path
            // is D:\S\Resources\xdod\rms\gacutil\ followed by the DLL name.
            if( GD.Configuration == GlobalData.Config.StandaloneRms )
            {
                fileName += @"\Resources\Obrefen.CalveLor.Rms.StringManager.dll";
            }
            else
            {
                fileName += @"\Resources\xdod\rms\gacutil\Obrefen.CalveLor.Rms.StringManager.dll";
            }
            if( File.Exists( fileName ) )
            {
                AddFileToGac( fileName );
            }
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /// <summary>
        /// Replaces an assembly in the GAC with a copy placed in the install directory. Each step
        /// has its own catch that only logs, so a failed remove, install or register does not stop
        /// the later steps, and nothing is thrown to the caller.
        /// </summary>
        private void AddFileToGac( string fileName )
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            LOG.WriteLine( "Adding {0} to the GAC.", fileName );
            System.EnterpriseServices.Internal.Publish p = new System.EnterpriseServices.Internal.Publish();
            try
            {
                // The assembly is removed by its file name without the extension; a failure here,
                // for instance when nothing is registered under that name, is only logged.
                p.GacRemove( Path.GetFileNameWithoutExtension( fileName ) );
                LOG.WriteLine( "GacRemove success: {0}", Path.GetFileNameWithoutExtension( fileName ) );
            }
            catch( Exception e )
            {
                LOG.WriteLine( "FYI: GacRemove exception: {0}", e.Message );
            }

            // The copy, not the source file, is what gets installed and registered. Source
            // D:\S\Resources\A.dll and install directory C:\P give C:\P\A.dll, overwritten if it
            // is already there.
            string fileToUpdate = GD.InstallDirectory + @"\" + Path.GetFileName( fileName );
            try
            {
                File.Copy( fileName, fileToUpdate, true );
                // GacInstall shares a try with the copy, so a failed copy skips it;
                // RegisterAssembly below is still attempted.
                p.GacInstall( fileToUpdate );
                LOG.WriteLine( "GacInstall success: " + fileToUpdate );
            }
            catch( Exception e )
            {
                LOG.WriteLine( "ERROR during GacInstall() GAC file: {0}", fileToUpdate );
                LOG.WriteLine( "Exception Message: " + e.Message );
                LOG.WriteLine( e.ToString() );
            }
            try
            {
                p.RegisterAssembly( fileToUpdate );
                LOG.WriteLine( "RegisterAssembly success: " + fileToUpdate );
            }
            catch( Exception e )
            {
                LOG.WriteLine( "ERROR during RegisterAssembly() GAC file: " + fileToUpdate );
                LOG.WriteLine( "Exception Message: " + e.Message );
                LOG.WriteLine( e.ToString() );
            }
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /**
        /// <summary>
        /// Recursive function to copy localized files to the installation directory
        /// </summary>
        /// <param name="currentDirectory"></param>
        **/
        private void RecursiveResources( string currentDirectory )
        {
            // Handles one directory: copies the qualifying files, then recurses into each
            // subdirectory, so the tree is walked depth first with one progress step per
            // directory. A .resources.dll goes into InstallDirectory\<name of its parent folder>
            // when InstallDirectory\En already has a file of that name, or when its name contains
            // InstallerSupport or InstSupCS.resources. Any other file is copied only over a
            // same-named file at the install root, or, for the web part file, over one already in
            // WebPart. All other files are skipped.
            ProgressBarStep();
            LOG.WriteLine( "" );
            LOG.WriteLine( "Resource Directory: " + currentDirectory );

            try
            {
                string[] fileEntries = System.IO.Directory.GetFiles( currentDirectory );
                string fileName = string.Empty;
                string localeDir = string.Empty;
                const string dwpFile = "Obrefen.CalveLor.SPWebPart.dwp";
                for( int i = 0; i < fileEntries.Length; i++ )
                {
                    // Each file has its own catch, so a failed copy is logged and the rest of the
                    // folder continues.
                    try
                    {
                        fileName = Path.GetFileName( fileEntries[i] );
                        LOG.WriteLine( "Resource File: " + fileName );
                        if( fileName.IndexOf( ".resources.dll", 0, StringComparison.OrdinalIgnoreCase ) >= 0 )
                        {
                            UpdateStatusDetail( fileName );
                            if( File.Exists( GD.InstallDirectory + @"\En\" + fileName ) )
                            {
                                // Example: Resources\de\X.resources.dll, with
                                // C:\P\En\X.resources.dll present, creates C:\P\de and copies the
                                // file there, overwriting any earlier copy. A resource file
                                // sitting directly in Resources would use Resources as its folder
                                // name.
                                localeDir = Path.GetFileName( Path.GetDirectoryName( fileEntries[i] ) );
                                LOG.WriteLine( "Create Locale Directory: " + GD.InstallDirectory + @"\" + localeDir );
                                Directory.CreateDirectory( GD.InstallDirectory + @"\" + localeDir );
                                LOG.WriteLine( "--Copy to: " + GD.InstallDirectory + @"\" + localeDir + @"\" + fileName );
                                File.Copy( fileEntries[i], GD.InstallDirectory + @"\" + localeDir + @"\" + fileName, true );
                            }
                            else if( fileName.IndexOf( "InstallerSupport", 0, StringComparison.OrdinalIgnoreCase ) >= 0 )
                            {
                                UpdateStatusDetail( fileName );
                                localeDir = Path.GetFileName( Path.GetDirectoryName( fileEntries[i] ) );
                                LOG.WriteLine( "Create Locale Directory: " + GD.InstallDirectory + @"\" + localeDir );
                                Directory.CreateDirectory( GD.InstallDirectory + @"\" + localeDir );
                                LOG.WriteLine( "--Copy to: " + GD.InstallDirectory + @"\" + localeDir + @"\" + fileName );
                                File.Copy( fileEntries[i], GD.InstallDirectory + @"\" + localeDir + @"\" + fileName, true );
                            }
                            else if( fileName.IndexOf( "InstSupCS.resources", 0, StringComparison.OrdinalIgnoreCase ) >= 0 )
                            {
                                UpdateStatusDetail( fileName );
                                localeDir = Path.GetFileName( Path.GetDirectoryName( fileEntries[i] ) );
                                LOG.WriteLine( "Create Locale Directory: " + GD.InstallDirectory + @"\" + localeDir );
                                Directory.CreateDirectory( GD.InstallDirectory + @"\" + localeDir );
                                LOG.WriteLine( "--Copy to: " + GD.InstallDirectory + @"\" + localeDir + @"\" + fileName );
                                File.Copy( fileEntries[i], GD.InstallDirectory + @"\" + localeDir + @"\" + fileName, true );
                            }
                        }
                        else if( File.Exists( GD.InstallDirectory + @"\" + fileName ) )
                        {
                            LOG.WriteLine( "--Copy to: " + GD.InstallDirectory + @"\" + fileName );
                            File.Copy( fileEntries[i], GD.InstallDirectory + @"\" + fileName, true );
                        }
                        else if( fileName.Equals( dwpFile, StringComparison.OrdinalIgnoreCase )
                                 && File.Exists( GD.InstallDirectory + @"\WebPart\" + fileName ) )
                        {
                            LOG.WriteLine( "--Copy to: " + GD.InstallDirectory + @"\WebPart\" + fileName );
                            File.Copy( fileEntries[i], GD.InstallDirectory + @"\WebPart\" + fileName, true );
                        }
                    }
                    catch( Exception e )
                    {
                        LOG.WriteLine( "Error copying localized resource: " + fileName );
                        LOG.WriteLine( e.ToString() );
                    }
                }
            }
            catch( Exception e )
            {
                LOG.WriteLine( e.ToString() );
            }

            // Subdirectories are listed in a separate try, so a failure to list the files still
            // lets the walk go deeper, and a failure here stops only this branch.
            try
            {
                string[] subdirs = System.IO.Directory.GetDirectories( currentDirectory );
                foreach( string subdir in subdirs )
                {
                    RecursiveResources( subdir );
                }
            }
            catch( Exception e )
            {
                LOG.WriteLine( e.ToString() );
            }
        }


        /// <summary>
        /// Records the chosen scanner type in the registry and runs a scanner setup only for the
        /// FireStar112 and FireStar16 types. The color choice and the removal of scanner shortcuts
        /// then apply to every type. Failures in the setup run become warnings; the exit code is
        /// logged and returned.
        /// </summary>
        private int InstallScannerSoftware()
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            UpdateStatus( RM.GetString( "IDS_STATUS_SCANNER" ) );
            UpdateStatusDetail( "" );
            ProgressBarReset( 500 );
            int scannerRetVal = InstallerSupport.SUCCESS;

            LOG.WriteLine( "Scanner Selection: {0}  Value: {1}", GD.ScannerSelection.Name, GD.ScannerSelection.Type );
            IU.RegistrySetValue( InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "ScannerSelection", (int)GD.ScannerSelection.Type );
            if( GD.ScannerSelection.Type == GlobalData.ScannerType.FireStar112 ||
                GD.ScannerSelection.Type == GlobalData.ScannerType.FireStar16 )
            {
                // Intentionally NOT using an MSI launcher here. We want a simple pass-thru launch without MSI RunningApps() dependencies.
                Process scanner = new Process();
                try
                {
                    // The first file listed in Support\<FolderName> under the source directory is
                    // taken as the setup. If the folder is missing or empty, the error is logged
                    // and FileName stays unset, so Start in the next block throws and the warning
                    // path runs.
                    string[] scannerFile = Directory.GetFiles( System.IO.Path.Combine( GD.InstallationSourceDirectory, "Support\\" + GD.ScannerSelection.FolderName ) );
                    scanner.StartInfo.FileName = "\"" + scannerFile[0] + "\"";
                    LOG.WriteLine( "Scanner File: " + scanner.StartInfo.FileName );
                }
                catch( Exception e )
                {
                    LOG.WriteLine( "ERROR: Unable to get the scanner file." );
                    LOG.WriteLine( "Exception: {0}", e.ToString() );
                }

                try
                {
                    LOG.WriteLine( "Installing FireStar scanner." );
                    string fireStarLogFile = LOG.CreateALogName( "FireStar" );
                    LOG.WriteLine( "MSI Logging sent to: " + fireStarLogFile );

                    // The arguments follow the LaunchSetup pattern of /S /V and a quoted block;
                    // here the two closing quotes after the log path end both the path and the
                    // block.
                    scanner.StartInfo.Arguments = "-s -a /S /V\" /qr ALLUSERS=1 ARPSYSTEMCOMPONENT=1 ";
                    scanner.StartInfo.Arguments += "/L*vx \"" + fireStarLogFile + "\"\"";
                    scanner.StartInfo.UseShellExecute = false;
                    scanner.StartInfo.WorkingDirectory = GD.InstallationTempDirectory;
                    scanner.StartInfo.CreateNoWindow = true;
                    scanner.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    scanner.Start();

                    // Polls every 3000 ms and steps the progress bar on each timeout, so the bar
                    // moves while the setup runs.
                    while( !scanner.WaitForExit( 3000 ) )
                    {
                        ProgressBarStep();
                    }

                    scannerRetVal = scanner.ExitCode;
                    LOG.WriteLine( "Scanner installation exit code: {0}", scannerRetVal.ToString( CultureInfo.InvariantCulture ) );
                    scanner.Close();
                }
                catch( Exception e )
                {
                    LOG.WriteLine( "Exception installing scanner software: {0}", e.ToString() );
                    // The warning text comes from the shared InstallerSupport resources, and the
                    // log lines that follow tell the user to run the scanner setup by hand.
                    LOG.AddWarning( InstallerSupport.RM.GetString( "IDS_WARNING_1600" ) );
                    LOG.LogWarning( "You may need to run the Firestar scanner installation separately." );
                    LOG.LogWarning( "The installation executable can be found on the cd in either the \"Firestar 1.6\" or \"Firestar 1.1.2+\" directory." );
                    LOG.LogWarning( "Follow the on screen installation instructions." );
                }
            }
            else
            {
                LOG.WriteLine( GD.ScannerSelection.Name + ": No install action taken" );
            }

            // Any color value other than "1", an unset one included, removes the two scanner color
            // configuration values.
            if( GD.ScannerSelection.color != "1" )
            {
                // FireStar  disable color.
                LOG.WriteLine( "Disabling color for scanner" );
                IU.RegistryDeleteValue( InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Obrefen\\Firestar", "_TW_FSLConfigCME" );
                IU.RegistryDeleteValue( InstallerUtils.HKey.LocalMachine, "SOFTWARE\\Obrefen\\Firestar", "_TW_FSConfigOne" );
            }

            // Runs for every scanner type, including those with no setup run.
            foreach( string shortcut in Constants.ScannerShortcuts )
            {
                IU.DeleteItemFromSpecialFolder( shortcut, (int)Environment.SpecialFolder.CommonPrograms );
            }

            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
            return scannerRetVal;
        }


        /**
        /// <summary>
        /// Install Web Service Enhancements 3.0.
        /// </summary>
        **/
        private void InstallWebServiceEnhancements()
        {
            // Installs the Web Service Enhancements runtime by running msiexec on the package in
            // the support folder, polling for exit every 3000 ms. There is no try block, so a
            // failure to start msiexec ends DoWork with an error; the install's own result shows
            // only in msiexec's exit code, which is not read.
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            UpdateStatus( RM.GetString( "IDS_INSTALL_WSE" ) );
            UpdateStatusDetail( "" );
            ProgressBarReset( 500 );

            LOG.WriteLine( "Installing WebServiceEnhancements" );
            Process wse = new Process();

            wse.StartInfo.FileName = "MsiExec.exe";
            // The package path contains spaces, so it is quoted; with SupportDirectory C:\S the
            // arguments become /I "C:\S\WebServiceEnhancements\Microsoft WSE 3.0 Runtime.msi"
            // /qb!.
            wse.StartInfo.Arguments = "/I \"" + System.IO.Path.Combine( GD.SupportDirectory, "WebServiceEnhancements" );
            wse.StartInfo.Arguments += "\\Microsoft WSE 3.0 Runtime.msi\" /qb!";
            wse.StartInfo.UseShellExecute = false;
            wse.StartInfo.WorkingDirectory = System.IO.Path.Combine( GD.SupportDirectory, "WebServiceEnhancements" );
            wse.StartInfo.CreateNoWindow = true;
            wse.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            LOG.WriteLine( "Running: " + wse.StartInfo.FileName + " " + wse.StartInfo.Arguments );
            wse.Start();

            while( !wse.WaitForExit( 3000 ) )
            {
                ProgressBarStep();
            }

            wse.Close();
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /**
        /// <summary>
        /// Install the MS Sql* Server
        /// </summary>
        **/
        private void InstallCMSServer()
        {
            // A thin wrapper; exceptions from InstallSqlExpress pass through to DoWork and end the
            // run with an error.
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            InstallSqlExpress();
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /**
        /// <summary>
        /// Install the SqlExpress Database
        /// </summary>
        **/
        private void InstallSqlExpress()
        {
            // Installs or upgrades the SQL Express engine as a named instance. The Windows
            // Installer update runs first, then the engine's product state picks Upgrade or
            // ADDLOCAL. Success is judged by querying the product state again afterwards, not by
            // the exit code. If the engine is not installed, or the run throws, a warning is added
            // and an exception ends DoWork, which sends the wizard to ProductRemove.
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            UpdateStatus( RM.GetString( "IDS_CMS_STATUS" ) );
            UpdateStatusDetail( "" );
            ProgressBarReset( 500 );

            // Paths here are built from the root of the staging area: with StagingArea
            // E:\Stage\Data this runs
            // E:\Microsoft\SqlExpress\WindowsInstaller-KB893803-v2-x86.exe. Its result is not
            // checked.
            IU.RunCommand( System.IO.Path.Combine( System.IO.Path.GetPathRoot( GD.StagingArea ), "Microsoft\\SqlExpress\\WindowsInstaller-KB893803-v2-x86.exe" ), "/norestart /passive" );

            const string sqlProduct = "{B0F9497C-52B4-4686-8E73-74D866BBDF59}"; // SQL_Engine: the database engine
            int state = NativeMethods.MsiQueryProductState( sqlProduct );
            string upgradeOrAddlocal;

            // An engine already installed under this product code is upgraded; in any other state
            // it gets a fresh ADDLOCAL.
            if( state == NativeMethods.INSTALLSTATE_DEFAULT )
            {
                LOG.WriteLine( "Upgrading SQL Express..." );
                upgradeOrAddlocal = " Upgrade=SQL_Engine";

            }
            else
            {
                LOG.WriteLine( "Installing SqlExpress..." );
                upgradeOrAddlocal = " ADDLOCAL=SQL_Engine";
            }

            Process SqlExpress = null;
            string SqlExprLogFile = LOG.CreateALogName( "SqlExpr" );
            try
            {
                SqlExpress = new Process();

                SqlExpress.StartInfo.FileName = System.IO.Path.Combine( System.IO.Path.GetPathRoot( GD.StagingArea ), "Microsoft\\SqlExpress\\SQLEXPR_ADV.EXE" );
                SqlExpress.StartInfo.Arguments = " /qb";
                // Instance name, security mode and log file are fixed; only the password and the
                // Upgrade or ADDLOCAL choice vary between runs.
                SqlExpress.StartInfo.Arguments += " INSTANCENAME=\"CCMDATABASE\"";
                SqlExpress.StartInfo.Arguments += upgradeOrAddlocal;
                SqlExpress.StartInfo.Arguments += " SAPWD=\"" + GD.CmsDBPassword + "\"";
                SqlExpress.StartInfo.Arguments += " SECURITYMODE=SQL";
                SqlExpress.StartInfo.Arguments += " LOGNAME=\"" + SqlExprLogFile + "\"";
                SqlExpress.StartInfo.UseShellExecute = false;
                SqlExpress.StartInfo.WorkingDirectory = System.IO.Path.Combine( System.IO.Path.GetPathRoot( GD.StagingArea ), "Microsoft\\SqlExpress" );
                SqlExpress.StartInfo.CreateNoWindow = true;
                SqlExpress.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // Scrub the SA Password from log file(s).
                LOG.WriteLineSecure( GD.CmsDBPassword, "SqlExpr CMD: {0} {1}", SqlExpress.StartInfo.FileName, SqlExpress.StartInfo.Arguments );
                SqlExpress.Start();

                while( !SqlExpress.WaitForExit( 3000 ) )
                {
                    ProgressBarStep();
                }

                LOG.WriteLine( "SQL Express exitCode: " + SqlExpress.ExitCode );
            }
            catch( Exception e )
            {
                LOG.WriteLine( "Error installing SqlExpress" );
                LOG.AddWarning( InstallerSupport.RM.GetString( "IDS_WARNING_1601" ) );
                LOG.WriteLine( e.ToString() );
                // The exception is rethrown after the warning, so it still ends DoWork; the
                // finally block closes the process first.
                throw;
            }
            finally
            {
                if( SqlExpress != null )
                {
                    // The Process is closed on every path, the rethrow included.
                    SqlExpress.Close();
                }
            }

            int sqlExprState = NativeMethods.MsiQueryProductState( sqlProduct );
            // This post-run check decides the outcome: an engine found installed passes whatever
            // the exit code was.
            if( sqlExprState == NativeMethods.INSTALLSTATE_DEFAULT )
            {
                LOG.WriteLine( @"SQL Express installed success." );
            }
            else
            {
                LOG.WriteLine( @"SQL Express was not installed." );
                LOG.AddWarning( InstallerSupport.RM.GetString( "IDS_WARNING_1601" ) );
                throw new System.IO.FileNotFoundException( @"SQL Express failed to install." );
            }
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /**
        /// <summary>
        /// Install the Common Print Architecture
        /// </summary>
        **/
        private void InstallCommonPrinterSupport()
        {
            // Runs two silent installers from CommonPrinter in the support folder, CPA first and
            // CPS second, each given its install directory, log folder and a generated log name.
            // Failures never stop the install: a non-SUCCESS return or an exception only adds a
            // warning, and CPS runs even if CPA failed.
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );

            // CPA
            StringBuilder cpaParameters = new StringBuilder( "-i silent" );
            // With CPAdminInstallDirectory C:\CPA and LogsDirectory C:\Logs, the parameters read
            // -i silent -DUSER_INSTALL_DIR="C:\CPA" -DINSTALL_LOG_DESTINATION="C:\Logs"
            // -DINSTALL_LOG_NAME= followed by the generated name, which is not quoted.
            cpaParameters.Append( " -DUSER_INSTALL_DIR=\"" + GD.CPAdminInstallDirectory + "\"" );
            cpaParameters.Append( " -DINSTALL_LOG_DESTINATION=\"" + GD.LogsDirectory + "\"" );
            cpaParameters.Append( " -DINSTALL_LOG_NAME=" + LOG.CreateALogName( "CPA" ) );
            // For Process Manager configurations, CPA gets -DSECURE=TRUE, and the printer
            // administrators group is created and the Process Manager administrator added to it
            // before CPA runs. Other configurations get FALSE and no group.
            if( GD.IsAProcessManagerConfig )
            {
                cpaParameters.Append( " -DSECURE=TRUE" );
                UG.CreateLocalGroup( "Obrefen CalveLor Common Printer Administrators", "CalveLor Printer Administrators" );
                UG.AddUserToLocalGroup( GD.ProcessManagerAdminAccountName, "Obrefen CalveLor Common Printer Administrators" );
            }
            else
            {
                cpaParameters.Append( " -DSECURE=FALSE" );
            }
            try
            {
                if( ( IU.RunCommand( System.IO.Path.Combine( GD.SupportDirectory, @"CommonPrinter\CPA_install.exe" ), cpaParameters.ToString() ) ) != InstallerSupport.SUCCESS )
                {
                    LOG.AddWarning( InstallerSupport.RM.GetString( "IDS_WARNING_1602" ) );
                }
            }
            catch( Exception )
            {
                LOG.AddWarning( InstallerSupport.RM.GetString( "IDS_WARNING_1604" ) );
            }

            // CPS
            StringBuilder cpsParameters = new StringBuilder( "-i silent" );
            cpsParameters.Append( " -DUSER_INSTALL_DIR=\"" + GD.CPStatusInstallDirectory + "\"" );
            cpsParameters.Append( " -DINSTALL_LOG_DESTINATION=\"" + GD.LogsDirectory + "\"" );
            cpsParameters.Append( " -DINSTALL_LOG_NAME=" + LOG.CreateALogName( "CPS" ) );
            try
            {
                if( ( IU.RunCommand( System.IO.Path.Combine( GD.SupportDirectory, @"CommonPrinter\CPS_install.exe" ), cpsParameters.ToString() ) ) != InstallerSupport.SUCCESS )
                {
                    LOG.AddWarning( InstallerSupport.RM.GetString( "IDS_WARNING_1603" ) );
                }
            }
            catch( Exception )
            {
                LOG.AddWarning( InstallerSupport.RM.GetString( "IDS_WARNING_1603" ) );
            }

            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
            return;
        }


        /**
        /// <summary>
        /// Install the Authorization Service
        /// </summary>
        **/
        private void InstallAuthorizationService()
        {
            // Follows the CPA pattern for the authorization service installer: a non-SUCCESS
            // result or an exception adds the same warning, and the install goes on.
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );

            StringBuilder asParameters = new StringBuilder( "-i silent" );
            asParameters.Append( " -DUSER_INSTALL_DIR=\"" + GD.AuthorizationServiceInstallDirectory + "\"" );
            asParameters.Append( " -DINSTALL_LOG_DESTINATION=\"" + GD.LogsDirectory + "\"" );
            asParameters.Append( " -DINSTALL_LOG_NAME=" + LOG.CreateALogName( "AS" ) );
            try
            {
                if( ( IU.RunCommand( System.IO.Path.Combine( GD.SupportDirectory, @"AuthorizationService\AS_install.exe" ), asParameters.ToString() ) ) != InstallerSupport.SUCCESS )
                {
                    LOG.AddWarning( InstallerSupport.RM.GetString( "IDS_WARNING_1604" ) );
                }
            }
            catch( Exception )
            {
                LOG.AddWarning( InstallerSupport.RM.GetString( "IDS_WARNING_1604" ) );
            }
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /**
        /// <summary>
        /// Install Microsoft .NET 1.1 Framework
        /// </summary>
        **/
        private void InstallDotNet()
        {
            // .NET 1.1 is installed when the Install value under its setup key is anything but 1;
            // a missing value reads as 0. On systems other than Vista, the .NET 2.0 SP value is
            // read the same way, and 0 or missing runs the SP1 installer. The results of both
            // installers are ignored.
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            int netVersion = 0;

            // Check to see if .NET 1.1 is installed.
            netVersion = (int)IU.RegistryGetValue( InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v1.1.4322", "Install", 0 );
            if( netVersion != 1 )
            {
                LOG.WriteLine( "Installing .NET 1.1" );
                // /q:a and /c: go to the self-extracting package, with the msiexec command it
                // should run quoted after /c:.
                string netParameters = "/q:a /c:\"msiexec.exe /qb! /inetfx.msi\" ";
                IU.RunCommand( System.IO.Path.Combine( GD.SupportDirectory, @"dotnetfx-1.1.exe" ), netParameters );
            }
            else
            {
                LOG.WriteLine( ".NET 1.1 already installed." );
            }

            if( GD.OperatingSystem != GlobalData.OsProduct.Vista )
            {
                netVersion = (int)IU.RegistryGetValue( InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v2.0.50727", "SP", 0 );  //Service Pack 1
                if( netVersion == 0 )
                {
                    LOG.WriteLine( "Installing .NET 2.0 Service Pack 1" );
                    string netParameters = @"/passive /norestart";
                    IU.RunCommand( System.IO.Path.Combine( GD.SupportDirectory, @"NetFx20SP1_x86.exe" ), netParameters );
                }
                else
                {
                    LOG.WriteLine( ".NET 2.0 Service Pack 1 or higher already installed." );
                }
            }
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
            return;
        }


        /**
        /// <summary>
        /// Launch the respective Windows Service Pack 
        /// </summary>
        **/
        private void InstallWindowsServicePack()
        {
            // Runs the first .exe found in StagingArea\ServicePack passively and without a
            // restart, logging to a file named after the OS: Server2003 gets one log name and
            // every other system the XP one. Any failure, a missing folder or no .exe included,
            // only adds a warning, and the exit code is not read.
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            InstallerLog servicePackLog = null;
            if( GD.OperatingSystem == GlobalData.OsProduct.Server2003 )
            {
                LOG.WriteLine( "Installing Server 2003 Service Pack" );
                servicePackLog = new InstallerLog( "2003.sp", LOG.TimePrefix );
            }
            else
            {
                LOG.WriteLine( "Installing Windows XP Service Pack" );
                servicePackLog = new InstallerLog( "xp.sp", LOG.TimePrefix );
            }

            Process sp = new Process();
            try
            {
                DirectoryInfo di = new DirectoryInfo( GD.StagingArea + "\\ServicePack" );
                FileInfo[] spFile = di.GetFiles( "*.exe" );
                // spFile[0] throws when no .exe is present, and that lands in the catch below.
                sp.StartInfo.FileName = spFile[0].FullName;
                // The log path is passed unquoted, in its short form.
                sp.StartInfo.Arguments = "/Passive /Norestart /Verbose /Log:" + servicePackLog.LogFileShortPath;

                LOG.WriteLine( "Launching: " + sp.StartInfo.FileName + " " + sp.StartInfo.Arguments );
                sp.Start();

                while( !sp.WaitForExit( 3000 ) )
                {
                    ProgressBarStep();
                }
            }
            catch( Exception e )
            {
                LOG.WriteLine( "INFO: Exception installing Windows Service Pack: {0}", e.Message );
                LOG.AddWarning( RM.GetString( "IDS_INSTALL_SERVICEPACKFAILED" ) );
            }
            finally
            {
                if( sp != null )
                {
                    sp.Close();
                }
            }

            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /**
        /// <summary>
        /// Install missing Visual Studio 2005 Redistributables
        /// </summary>
        **/
        private void InstallVisualStudio2005Redistributables()
        {
            // Installs the base redistributable and then its SP1 package with the same quiet
            // arguments; neither result is checked.
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            IU.RunCommand( System.IO.Path.Combine( GD.SupportDirectory, "vcredist_x86.exe" ), " /q:a /c:\"msiexec /i vcredist.msi /qb!\"" );
            IU.RunCommand( System.IO.Path.Combine( GD.SupportDirectory, "vcredist_x86.sp1.exe" ), " /q:a /c:\"msiexec /i vcredist.msi /qb!\"" );
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        #region --------------------------- Wizard Button Event Handlers ----------------------------

        /// <summary>
        /// Every Back request is refused, so the page cannot be left through Back during or after
        /// the install.
        /// </summary>
        private void ProductInstall_WizardBack( object sender, WizardPageEventArgs e )
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            e.Cancel = true;
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /// <summary>
        /// Does nothing, so Next goes ahead, the press from FinalizeWork included.
        /// </summary>
        private void ProductInstall_WizardNext( object sender, WizardPageEventArgs e )
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /// <summary>
        /// Every cancel request is refused while this page is active.
        /// </summary>
        private void ProductInstall_QueryCancel(Object sender, CancelEventArgs e)
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            e.Cancel = true;
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }
        #endregion --------------------- Wizard Button Event Handlers ----------------------------


        /// <summary>
        /// Sets the banner text and animation when the page loads; the animation image comes from
        /// InstallerSupport.RM rather than this page's RM.
        /// </summary>
        private void ProductInstall_Load( object sender, EventArgs e )
        {
            Banner.Title = RM.GetString( "IDS_PRODUCTINSTALL_TITLE" );
            Banner.Subtitle = RM.GetString( "IDS_PRODUCTINSTALL_SUBTITLE" );
            base.LoadAnimation( InstallerSupport.RM.GetObject( "animation_installFF" ) as Image );

        }

        /// <summary>
        /// Writes machine-scope environment variables for the installed product and tidies the
        /// machine and user PATH. Each step has its own try, so a failure is logged and the next
        /// step still runs; nothing is thrown to DoWork.
        /// </summary>
        private void SetEnvironmentVariables()
        {
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );

            // Create TEMP directory if it doesn't exist.
            String TempDir = Environment.GetEnvironmentVariable( "windir" ) + "\\temp";
            try
            {
                // %windir%\temp is created if missing; SP_TEMP below points at it whether or not
                // creation succeeded.
                if( !Directory.Exists( TempDir ) )
                    Directory.CreateDirectory( TempDir );
            }
            catch( Exception e )
            {
                LOG.WriteLine( "Unable to create temp directory: " + TempDir );
                LOG.WriteLine( e.Message );
            }

            // Set release directory (overrides the ASIA/programs/release directory ).
            try
            {
                // SP_RELEASE and XT_RELEASE both point to InstallDirectory\Convert, while
                // XE_DATA_PATH points to InstallDirectory\Data.
                Environment.SetEnvironmentVariable( "SP_RELEASE", GD.InstallDirectory + "\\Convert", EnvironmentVariableTarget.Machine );
            }
            catch( Exception e )
            {
                LOG.WriteLine( "SP_RELEASE: " + e.ToString() );
            }

            // Set temp directory (overrides the ASIA/var/temp directory ).
            try
            {
                Environment.SetEnvironmentVariable( "SP_TEMP", TempDir, EnvironmentVariableTarget.Machine );
            }
            catch( Exception e )
            {
                LOG.WriteLine( "SP_TEMP: " + e.ToString() );
            }

            // Set xecvt/xecheck directory (needed by Check and Apollo)
            try
            {
                Environment.SetEnvironmentVariable( "XE_DATA_PATH", GD.InstallDirectory + "\\Data", EnvironmentVariableTarget.Machine );
            }
            catch( Exception e )
            {
                LOG.WriteLine( "XE_DATA_PATH: " + e.ToString() );
            }

            // Set xecvt/xecheck directory (needed by Check and Apollo)
            try
            {
                Environment.SetEnvironmentVariable( "XT_RELEASE", GD.InstallDirectory + "\\Convert", EnvironmentVariableTarget.Machine );
            }
            catch( Exception e )
            {
                LOG.WriteLine( e.ToString() );
            }

            // Set the path.
            try
            {
                // Example: machine PATH C:\A, system folder C:\Windows\system32, windir C:\Windows
                // and install directory C:\P give
                // C:\A;C:\Windows\system32;C:\Windows;C:\Windows\system32\Wbem;C:\P;C:\P\Convert\bin;C:\P\JRE\bin;C:\P\JRE\bin\Client.
                // That string goes through RemoveDupPathsAndStrip with an empty second argument
                // before being written. An empty machine PATH leaves a leading semicolon.
                string orgPath = Environment.GetEnvironmentVariable( "PATH", EnvironmentVariableTarget.Machine );
                if( string.IsNullOrEmpty( orgPath ) )
                {
                    orgPath = string.Empty;
                }
                StringBuilder sbPath = new StringBuilder( orgPath );
                string sys32 = Environment.GetFolderPath( System.Environment.SpecialFolder.System );
                sbPath.Append( ";" + sys32 );
                sbPath.Append( ";" + Environment.GetEnvironmentVariable( "windir" ) );
                sbPath.Append( ";" + sys32 + @"\Wbem" );
                sbPath.Append( ";" + GD.InstallDirectory );
                sbPath.Append( ";" + GD.InstallDirectory + @"\Convert\bin" );
                sbPath.Append( ";" + GD.InstallDirectory + @"\JRE\bin" );
                sbPath.Append( ";" + GD.InstallDirectory + @"\JRE\bin\Client" );

                Environment.SetEnvironmentVariable( "PATH", IU.RemoveDupPathsAndStrip( sbPath.ToString(), "" ), EnvironmentVariableTarget.Machine );
            }
            catch( Exception e )
            {
                LOG.WriteLine( e.ToString() );
            }

            // Clean up user path section.
            try
            {
                string orgUserPath = Environment.GetEnvironmentVariable( "PATH", EnvironmentVariableTarget.User );
                if( string.IsNullOrEmpty( orgUserPath ) )
                {
                    LOG.WriteLine( "PATH.User: No user path." );
                }
                else
                {
                    // The user PATH is rewritten through the same helper, this time with
                    // InstallDirectory as the second argument; when there is no user PATH it is
                    // left unchanged.
                    Environment.SetEnvironmentVariable( "PATH", IU.RemoveDupPathsAndStrip( orgUserPath, GD.InstallDirectory ),
                             EnvironmentVariableTarget.User );
                }
            }
            catch( Exception e )
            {
                LOG.WriteLine( "PATH.User: " + e.ToString() );
            }
            // Set the TOP path.
            try
            {
                // CTKTOP points at InstallDirectory\ctk.
                Environment.SetEnvironmentVariable( "CTKTOP", GD.InstallDirectory + "\\ctk", EnvironmentVariableTarget.Machine );
            }
            catch( Exception e )
            {
                LOG.WriteLine( e.ToString() );
            }
            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
        }


        /**
        /// <summary>
        /// Installs ICC profiles into the MS Profile branch
        /// </summary>
        /// <returns>True if a profile was installed</returns>
        **/
        private bool InstallIccProfiles()
        {

            // Collects .ic? files from the shared color profile folder under Common Program Files,
            // or from InstallDirectory\ICCProfiles if the first search finds none. Each one is
            // installed into the system color directory, after any existing same-named profile
            // there is removed. Returns true when at least one profile installed; a warning is
            // added only when none did and GD.AcrobatRequired is set.
            LOG.TraceEnter( System.Reflection.MethodBase.GetCurrentMethod() );
            #region Installs ICC profiles into the MS Profile branch ---------------------

            bool ProfileStatus = false;
            string profilePath = string.Empty;
            string[] iccFiles = new string[0];

            //  Get a list of ICC files in the Adobe color profile directory.
            try
            {
                profilePath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonProgramFiles ), @"Adobe\Color\Profiles" );
                // The pattern *.ic? matches both .icc and .icm files, in all subfolders. A failed
                // search leaves the empty array, which triggers the fallback below.
                iccFiles = Directory.GetFiles( profilePath, "*.ic?", SearchOption.AllDirectories );
            }
            catch( Exception e )
            {
                LOG.WriteLine( "INFO: Problem locating ICC Profiles in: {0}", profilePath );
                LOG.WriteLine( e.ToString() );
            }

            //  Try alternate directory if none were found.
            if( iccFiles.Length < 1 )
            {
                LOG.WriteLine( "ICC Profiles not found, trying alternate location." );
                try
                {
                    profilePath = Path.Combine( GD.InstallDirectory, @"ICCProfiles" );
                    iccFiles = Directory.GetFiles( profilePath, "*.ic?", SearchOption.AllDirectories );
                }
                catch( Exception e )
                {
                    LOG.WriteLine( "INFO: Problem locating alternate ICC Profiles in: {0}", profilePath );
                    LOG.WriteLine( e.ToString() );
                }
            }

            if( iccFiles.Length > 0 )
            {
                //  Initialize the output color Directory
                uint lpdwSize = 512; // Maximum path/file length
                // The buffer capacity matches the size passed by reference, 512 characters.
                StringBuilder pszDestName = new StringBuilder( "", (int)lpdwSize );
                try
                {
                    NativeMethods.GetColorDirectory( null, pszDestName, ref lpdwSize );
                }
                catch( Exception e )
                {
                    LOG.WriteLine( "INFOR: " + e.ToString() );
                    // If the lookup throws, the directory is empty, and each output path below
                    // becomes just the file name.
                    pszDestName = new StringBuilder( String.Empty );
                }

                // Loop through the ICC files in the Adobe shared directory.
                foreach( string iccFile in iccFiles )
                {
                    try
                    {
                        // Remove profile before installing it as this insures we are using the latest profile.
                        string outputFullPath = Path.Combine( pszDestName.ToString(), Path.GetFileName( iccFile ) );
                        if( File.Exists( outputFullPath ) == true )
                        {
                            try
                            {
                                NativeMethods.UninstallColorProfile( null, outputFullPath, true );
                                if( File.Exists( outputFullPath ) )
                                {
                                    File.Delete( outputFullPath );
                                }
                            }
                            catch( Exception e )
                            {
                                LOG.WriteLine( "INFO: " + e.ToString() );
                            }
                        }

                        try
                        {
                            bool iccSuccess = NativeMethods.InstallColorProfile( null, iccFile );
                            // The last Win32 error is read right after the call, before any other
                            // call can change it, and is logged only on failure.
                            int retError = Marshal.GetLastWin32Error();
                            if( iccSuccess )
                            {
                                LOG.WriteLine( "Installed profile: {0}", iccFile );
                                ProfileStatus = true;
                            }
                            else
                            {
                                LOG.WriteLine( "Failed to install profile {0}, System return code = {1}", iccFile, retError );
                            }
                        }
                        catch( Exception e )
                        {
                            LOG.WriteLine( "ERROR Installing Profile: " + iccFile );
                            LOG.WriteLine( e.ToString() );
                        }
                    }

                    catch
                    {
                        // Throw away the exception
                    }
                }
            }
            else
            {
                LOG.WriteLine( "No profiles installed. Unable to locate ICC Profiles." );
            }

            // No ICC profiles installed.
            if( !ProfileStatus && GD.AcrobatRequired )
            {
                LOG.AddWarning( RM.GetString( "IDS_INSTALL_WARNING_ICC" ) );
            }

            LOG.TraceExit( System.Reflection.MethodBase.GetCurrentMethod() );
            return ( ProfileStatus );

            #endregion
        }


        /// <summary>
        /// components stays null in InitializeComponent, so only the base class disposes anything
        /// here.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }


        /// <summary>
        /// Creates the worker and attaches every handler on this page; SetActive starts the worker,
        /// so the worker handlers must be attached before the page is activated.
        /// </summary>
        private void InitializeComponent()
        {
            this.ProductInstallWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // ProductInstallWorker
            // 
            this.ProductInstallWorker.DoWork += new System.ComponentModel.DoWorkEventHandler( this.ProductInstallWorker_DoWork );
            this.ProductInstallWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler( this.ProductInstallWorker_RunWorkerCompleted );
            // 
            // ProductInstall
            // 
            this.Name = "ProductInstall";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler( this.ProductInstall_QueryCancel );
            this.WizardBack += new System.EventHandler<WizardPageEventArgs>( this.ProductInstall_WizardBack );
            this.Load += new System.EventHandler( this.ProductInstall_Load );
            this.WizardNext += new System.EventHandler<WizardPageEventArgs>( this.ProductInstall_WizardNext );
            this.SetActive += new System.ComponentModel.CancelEventHandler( this.ProductInstall_SetActive );
            this.ResumeLayout( false );
        }
    }
}
