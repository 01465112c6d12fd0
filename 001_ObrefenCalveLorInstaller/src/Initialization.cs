/*
 * Drives the installer's initialization wizard page. Activating the page disables the wizard
 * buttons and starts a BackgroundWorker. The worker archives old log files, rejects an install
 * over products it cannot upgrade, reads the build version, settles the Install, Upgrade or
 * Reinstall mode and the install directory, and then runs the prerequisite checks. Each check
 * writes flags into the GlobalData singleton and appends StatusRecords to the StatusCode
 * singleton. Passed checks are echoed into the list view through ShowSuccessMessage, which hops to
 * the UI thread. The worker's integer result goes through RunWorkerCompleted to FinalizeWork,
 * which sets StatusCode.Instance.Code, re-enables the buttons and presses Next.
 */
namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// Installer Initialization Screen.
    /// </summary>
    public partial class Initialization : Wizard.WizardBannerPage
    {
        #region Fields
        /// <summary>
        /// Reading and writing to LOG file.
        /// </summary>
        readonly Support.InstallerLog LOG = Program.LOG;

        /// <summary>
        /// Installation library.
        /// </summary>
        readonly Support.InstallerUtils IU = Program.IU;

        /// <summary>
        /// Resource strings.
        /// </summary>
        readonly System.Resources.ResourceManager RM = Program.RM;

        /// <summary>
        /// Shared singleton. Mode, version, directory and install flags written by this page are
        /// read by the rest of the installer through this same instance.
        /// </summary>
        readonly Support.GlobalData GD = Support.GlobalData.Instance;
        #endregion Fields

        /// <summary>
        /// Lets RunWorkerCompleted post FinalizeWork to the UI thread with BeginInvoke when it is
        /// raised on another thread.
        /// </summary>
        private delegate void FinalizeWorkDelegate(int result);

        /// <summary>
        /// Lets ShowSuccessMessage re-invoke itself on the UI thread when it is called from the
        /// worker thread.
        /// </summary>
        private delegate void ShowSuccessMessageCallback(string text);

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public Initialization()
        {
            // Must run first, because listView1 is created inside InitializeComponent and is null
            // until then.
            InitializeComponent();

            listView1.AllowColumnReorder = false;
            // Copies the page colour so that the borderless list blends into the page background.
            listView1.BackColor = this.BackColor;
            listView1.CheckBoxes = false;
            listView1.FullRowSelect = false;
            listView1.GridLines = false;
            listView1.LabelEdit = false;
            listView1.Sorting = System.Windows.Forms.SortOrder.None;
            // List view mode shows one column of text items, each with a small icon, so the check
            // results read as a vertical checklist.
            listView1.View = System.Windows.Forms.View.List;
            // Each item's icon index is a Support.StatusCode.Icon value cast to int, so the order
            // of this image list must match that enum.
            listView1.SmallImageList = Support.StatusCode.Instance.ImageList16;
        }

        /// <summary>
        /// Appends one passed-check line to the list. The prerequisite checks call it from the
        /// worker thread, so it usually takes the Invoke path first.
        /// </summary>
        private void ShowSuccessMessage(string msgId)
        {
            // True when the call comes from the BackgroundWorker thread rather than the thread
            // that owns listView1.
            if (listView1.InvokeRequired)
            {
                ShowSuccessMessageCallback callback = new ShowSuccessMessageCallback(ShowSuccessMessage);
                // Invoke is synchronous. The worker thread waits here until the UI thread has
                // added the item, so messages appear in the same order as the checks.
                Invoke(callback, new object[] { msgId });
                return;
            }
            else
            {
                // msgId is a resource key, and the displayed text is the localized string. The Ok
                // icon marks the line as a passed check.
                listView1.Items.Add(RM.GetString(msgId), (int)Support.StatusCode.Icon.Ok);
                // An empty item is added as a spacer, so each message takes two list rows.
                listView1.Items.Add("");
                listView1.Refresh();
                // This runs on the UI thread, so the page is blocked for 300 ms after each
                // message. That paces the list, and the Refresh above makes the item visible
                // before the pause.
                System.Threading.Thread.Sleep(300);
            }
        }
        #endregion Constructors

        #region Event Requests
        /// <summary>
        /// Runs each time the page becomes active. It clears the previous output and starts a fresh
        /// run of the initialization worker.
        /// </summary>
        private void Initialization_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // Only Back is offered, and the call that follows disables even that, so the user
            // cannot leave the page while the worker runs. FinalizeWork restores Back and Next.
            SetWizardButtons(Wizard.WizardButtons.Back);
            EnableAllWizardButtons(false);

            // The wait cursor stays until FinalizeWork sets it back to Default.
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            // Clears the list so that returning to this page does not keep results from an earlier
            // run.
            listView1.Items.Clear();

            // Keeps the installer window on top while the checks run.
            SetTopmostWindow(true);

            try
            {
                // Runs InitializationWorker_DoWork on a thread-pool thread and returns at once.
                // The result arrives later in InitializationWorker_RunWorkerCompleted.
                this.InitializationWorker.RunWorkerAsync();
            }
            catch (System.InvalidOperationException ioex)
            {
                // RunWorkerAsync throws InvalidOperationException when the worker is already busy,
                // for example when SetActive fires again before a previous run has finished.
                LOG.WriteLine(ioex.ToString());
                Support.StatusCode.Instance.Code = Support.StatusCode.Failed;
                // Skips the checks and goes straight to the Finish page, with the status code set
                // to Failed.
                SetActivePage("Finish");
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Runs on the worker thread. Exceptions thrown here are not caught by the method and reach
        /// RunWorkerCompleted as e.Error, which maps them to Failed. Returned outcomes go back as
        /// an int in eventArgs.Result.
        /// </summary>
        private void InitializationWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs eventArgs)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // Each later stage runs only while this value is still Success, so the first stage to
            // fail decides the result.
            int result = Support.StatusCode.Success;

            // Pauses the worker thread for one second before any work starts. The UI thread is not
            // affected.
            System.Threading.Thread.Sleep(1000);

            // Log archiving runs before every other step, including in modes that skip the install
            // checks. It swallows its own errors, so it cannot stop initialization.
            CleanupInstallerLogs();

            // Check if CalveLor is already installed, and if we can upgrade it.
            if (GD.InstallationMode == Support.GlobalData.InstallMode.Install && this.IsAnotherVersionAlreadyInstalledThatWeDoNotKnowHowToUpgrade())
            {
                //If we know this is going to be incompatible with a previous install
                //we would rather prevent the user from installing at all instead of
                //letting them get mid way through the install process.
                if (Support.StatusCode.Instance.StatusRecords.Count > 0)
                {
                    //Clear any prior status records as we are aborting the install.
                    //Don't confuse the user with multiple sets of errors.
                    Support.StatusCode.Instance.StatusRecords.Clear();
                }
                // TraceExit is logged here and again at the end of the method, because this branch
                // does not return early; it only sets result.
                LOG.WriteLine("Early Exit: Unable to upgrade installed software.");
                LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
                // After the clear above, this is the only record in the list, so the user sees the
                // single reason the install is blocked.
                Support.StatusCode.Instance.StatusRecords.Add(
                    new Support.StatusCode.StatusRecord(
                        Support.StatusCode.Icon.Error,
                        RM.GetString("IDS_INIT_CALVELOR_EXISTS"),
                        RM.GetString("IDS_INIT_CALVELOR_EXISTS_ACTION"),
                        true));
                // A non-Success value makes both the version stage and CheckPrerequisites skip, so
                // FinalizeWork receives PrerequisitesMissing directly.
                result = Support.StatusCode.PrerequisitesMissing;
            }
            // Reached in every mode. Upgrade or Reinstall chosen before this page still reads the
            // build version here, but skips the Install-only block below.
            if (result == Support.StatusCode.Success)
            {
                //Get the Version info from the assembly attributes.
                try
                {
                    // GetCustomAttribute returns null when the assembly has no BuildInfoAttribute.
                    // Reading Version then throws, and the catch below turns that into an
                    // InstallerException.
                    Support.BuildInfoAttribute versionAttribute = (Support.BuildInfoAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(Support.BuildInfoAttribute));
                    GD.Version = versionAttribute.Version;

                    // Rejects an empty version or any version that begins with "0". For example,
                    // "0.9.1" throws and "7.0.2" passes.
                    if (string.IsNullOrEmpty(GD.Version) || GD.Version.StartsWith("0", System.StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InstallerException();
                    }
                }
                catch (System.Exception ex)
                {
                    // This catch also catches the InstallerException thrown just above, so every
                    // failure to read a version ends up wrapped in a new InstallerException with
                    // the original as its inner exception.
                    LOG.WriteLine("Unable to get version from AssemblyConfigurationAttribute.");
                    LOG.WriteLine(ex.ToString());
                    // The exception ends the worker, and RunWorkerCompleted reports it as Failed.
                    throw new InstallerException("Unable to get version from AssemblyConfigurationAttribute.", ex);
                }

                // The test uses the mode set before this page. When the block switches the mode to
                // Upgrade or Reinstall, the directory setup below still runs in the same pass.
                if (GD.InstallationMode == Support.GlobalData.InstallMode.Install)
                {
                    //if this is an upgrade of an existing 6.x install, switch the mode.
                    try
                    {
                        // GD.PreviousVersion was filled in as a side effect of
                        // IsAnotherVersionAlreadyInstalledThatWeDoNotKnowHowToUpgrade. That call
                        // happens only in Install mode, which is also the only mode that reaches
                        // this block. Moving or removing that call leaves this value unset.
                        if (string.IsNullOrEmpty(GD.PreviousVersion))
                        {
                            //We are now assuming a full install.
                            LOG.WriteLine("Previous version information not found.");
                        }
                        else
                        {
                            // Prefix match on the stored version string. "6.0.3" and "6.10" both
                            // match here and switch the mode to Upgrade, while "7.0.1" falls to
                            // the Reinstall branch.
                            if (GD.PreviousVersion.StartsWith("6.0", System.StringComparison.OrdinalIgnoreCase)
                                || GD.PreviousVersion.StartsWith("6.1", System.StringComparison.OrdinalIgnoreCase))
                            {
                                LOG.WriteLine("Upgrade from version: " + GD.PreviousVersion);
                                // CheckPrerequisitesForInstallReinstallUpgrade reads this updated
                                // mode later, and it still runs its checks for Upgrade.
                                GD.InstallationMode = Support.GlobalData.InstallMode.Upgrade;
                            }
                            else if (GD.PreviousVersion.StartsWith("7.0", System.StringComparison.OrdinalIgnoreCase))
                            {
                                LOG.WriteLine("Reinstalling version: " + GD.PreviousVersion);
                                // A matching 7.0 install is treated as a reinstall of the same
                                // version, not as a fresh install.
                                GD.InstallationMode = Support.GlobalData.InstallMode.Reinstall;
                            }
                            else // don't install.
                            {
                                LOG.WriteLine("Unknown existing CalveLor version: " + GD.PreviousVersion);
                                throw new InstallerException("Unknown CalveLor Version");
                            }
                        }
                    }
                    catch
                    {
                        // Rethrows the original exception unchanged, so an InstallerException from
                        // the unknown-version branch ends the worker with its stack trace kept.
                        throw;
                    }
                    // Moved this section out of the PreviousVersion check because the first
                    // installation hits this because the registry value is not set yet.
                    SetDefaultInstallDirectory();

                    //create the installer files directory.
                    try
                    {
                        // Directory.CreateDirectory also creates any missing parent folders. The
                        // Exists test only skips the call when the folder is already there.
                        if (!System.IO.Directory.Exists(GD.InstallerFilesDirectory))
                        {
                            System.IO.Directory.CreateDirectory(GD.InstallerFilesDirectory);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LOG.WriteLine("ERROR: Exception creating Installation Files Directory: {0}", ex.ToString());
                        // A folder that cannot be created ends the whole initialization as Failed,
                        // unlike the log folders, whose creation errors are only logged.
                        throw new InstallerException("Exception creating Installation Files Directory", ex);
                    }
                }
            }

            // Prerequisites are checked only when neither the upgrade test nor the version stage
            // has set a failure.
            if (result == Support.StatusCode.Success)
            {
                // The result becomes either Success or PrerequisitesMissing. The StatusRecords
                // collected along the way hold the details.
                result = CheckPrerequisites();
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            // Always an int on normal completion. RunWorkerCompleted casts e.Result back to int
            // and depends on that.
            eventArgs.Result = result;
        }

        /// <summary>
        /// Turns the worker's outcome into one status value. Cancellation comes first, then any
        /// exception, and otherwise the int stored in e.Result.
        /// </summary>
        private void InitializationWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The default is only a placeholder. Each of the three branches below assigns result.
            int result = 0;
            // True only if cancellation was requested through CancelAsync and DoWork set e.Cancel.
            // DoWork here sets neither itself.
            if (e.Cancelled)
            {
                result = Support.StatusCode.Canceled;
                LOG.WriteLine("RunWorkerCompleted: Cancelled");
            }
            else if (e.Error != null)
            {
                // Covers any exception thrown from DoWork, including the InstallerExceptions for
                // version and directory failures. Both the message and the full trace are logged.
                result = Support.StatusCode.Failed;
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
                LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.ToString());
            }
            else
            {
                // Reading e.Result is valid here only because Cancelled and Error were both ruled
                // out first. On those paths, reading it throws.
                result = (int)e.Result;
                LOG.WriteLine("RunWorkerCompleted: Result: " + e.Result.ToString());
            }

            // RunWorkerCompleted is normally raised on the thread that called RunWorkerAsync. This
            // check covers the case where it is not, and posts FinalizeWork to the UI thread
            // without waiting.
            if (this.InvokeRequired)
            {
                FinalizeWorkDelegate callback = new FinalizeWorkDelegate(FinalizeWork);
                this.BeginInvoke(callback, new object[] { result });
            }
            else
            {
                FinalizeWork(result);
            }
        }

        /// <summary>
        /// Runs on the UI thread. It stores the final status, restores the buttons and cursor, and
        /// then presses Next so that the wizard moves on without user input.
        /// </summary>
        private void FinalizeWork(int result)
        {
            // Worked mapping: Canceled maps to Canceled and Finish, Failed maps to Failed and
            // Finish, and every other value, PrerequisitesMissing included, maps to Success with
            // no page change.
            switch (result)
            {
                case Support.StatusCode.Canceled:
                    Support.StatusCode.Instance.Code = Support.StatusCode.Canceled;
                    SetActivePage("Finish");
                    break;
                case Support.StatusCode.Failed:
                    Support.StatusCode.Instance.Code = Support.StatusCode.Failed;
                    SetActivePage("Finish");
                    break;
                // PrerequisitesMissing and Success both land here, so only Canceled and Failed
                // reach the Finish page from this switch.
                default:
                    Support.StatusCode.Instance.Code = Support.StatusCode.Success;
                    break;
            }

            // Blocks the UI thread for two seconds so the last list entries stay on screen before
            // the page moves on.
            System.Threading.Thread.Sleep(2000);
            // Back and Next are set as available and then enabled, undoing the lock applied in
            // Initialization_SetActive.
            SetWizardButtons(Wizard.WizardButtons.Back | Wizard.WizardButtons.Next);
            EnableAllWizardButtons(true);

            // Restores the cursor set to WaitCursor when the page was activated.
            this.Cursor = System.Windows.Forms.Cursors.Default;

            // Just press the next key and move to the intro page!
            PressButton(Wizard.WizardButtons.Next);
            // The Next press above runs on every path, including after SetActivePage("Finish") has
            // been requested for Canceled or Failed.
            return;
        }

        /// <summary>
        /// Gets the service pack version for the current Operating System.
        /// </summary>
        /// <returns>Integer version or 0 if no service pack.</returns>
        int GetServicePackVersion()
        {
            // Returns the service pack number of the running OS, or 0 when Windows reports none.
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            int version = 0;
            // An empty string means no service pack is installed, and the result stays 0.
            string osServicePack = System.Environment.OSVersion.ServicePack;

            if (string.IsNullOrEmpty(osServicePack))
            {
                LOG.WriteLine("Service pack not found");
            }
            else
            {
                /* 
                 * Service pack strings are in the format of "Service Pack 1", so we need to
                 * parse the passed in value for the last, 2-digit, space delimited string (digit).
                 */
                LOG.WriteLine("Service Pack string: " + osServicePack);
                // Takes the last two characters and parses them. "Service Pack 3" gives " 3",
                // which parses to 3 because leading white space is allowed, and "Service Pack 12"
                // gives 12. A string shorter than two characters makes Substring throw.
                version = System.Convert.ToInt32(osServicePack.Substring(osServicePack.Length - 2, 2), System.Globalization.CultureInfo.InvariantCulture);
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            return version;
        }

        /// <summary>
        /// Get basic prerequisite checks with progress indicator report
        /// </summary>
        int CheckPrerequisites()
        {
            // Counts failed checks instead of stopping at the first one, so the user sees every
            // problem at once. Each failure adds its own StatusRecord.
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            int error = 0;

            // Check administrative authority.
            System.Security.Principal.WindowsIdentity userIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
            // Role checks go through a WindowsPrincipal built from the current process identity.
            System.Security.Principal.WindowsPrincipal userPrincipal = new System.Security.Principal.WindowsPrincipal(userIdentity);
            // IsInRole checks the token that the process runs with, so an account in the
            // Administrators group without elevation can fail this check.
            if (!userPrincipal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
            {
                error++;
                LOG.WriteLine("Prerequisite Missing: No Administrative Rights");
                Support.StatusCode.Instance.StatusRecords.Add(
                    new Support.StatusCode.StatusRecord(
                        Support.StatusCode.Icon.Error,
                        RM.GetString("IDS_INIT_ADMINISTRATOR_FAIL"),
                        RM.GetString("IDS_INIT_LOGON_ADMIN"),
                        true));
            }
            else
            {
                // Only passes are echoed into the list. Failures go only into StatusRecords.
                this.ShowSuccessMessage("IDS_INIT_ADMINISTRATOR");
            }

            // Check for XDL_ADMIN.
            if (userIdentity.Name.ToUpperInvariant().Contains(GD.XdlAdminAccountName.ToUpperInvariant()))
            {
                error++;
                LOG.WriteLine("Prerequisite Missing: Logged on as XDL_ADMIN.");
                Support.StatusCode.Instance.StatusRecords.Add(
                    new Support.StatusCode.StatusRecord(
                        Support.StatusCode.Icon.Error,
                        RM.GetString("IDS_INIT_XDLADMIN_LOGGEDON"),
                        RM.GetString("IDS_INIT_LOGON_ADMIN"),
                        true));
            }

            // Check on other running instances of msiexec.
            if (this.IsAnotherInstallerRunning())
            {
                // Any running process named msiexec counts, whatever product it is handling.
                error++;
                LOG.WriteLine("Prerequisite Missing: Another Installer is running.");
                Support.StatusCode.Instance.StatusRecords.Add(
                    new Support.StatusCode.StatusRecord(
                        Support.StatusCode.Icon.Error,
                        RM.GetString("IDS_INIT_ANOTHERINSTALL_FAIL"),
                        RM.GetString("IDS_INIT_ANOTHERINSTALL_ACTION"),
                        true));
            }
            else
            {
                this.ShowSuccessMessage("IDS_INIT_ANOTHERINSTALL");
            }
            
            // Check for prerequisites on install reinstall and upgrade only.
            if (CheckPrerequisitesForInstallReinstallUpgrade() != 0)
            {
                // The sub-check returns a count or a status code. Any non-zero value adds exactly
                // one to this tally, however many problems it found.
                error++;
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());

            // Collapses any positive count to PrerequisitesMissing. Zero failures give Success.
            return (error != 0) ? Support.StatusCode.PrerequisitesMissing : Support.StatusCode.Success;
        }

        /// <summary>
        /// Prerequisite checks unique for install reinstall or upgrade only.
        /// </summary>
        /// <returns>Number of errors found; 0 = No errors</returns>
        int CheckPrerequisitesForInstallReinstallUpgrade()
        {
            // Covers checks that matter only for Install, Reinstall and Upgrade, on OS, service
            // pack, IIS, Acrobat, SharePoint and controller mode. Its early exits return
            // PrerequisitesMissing directly.
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // Any mode other than Install, Reinstall or Upgrade skips every check below and
            // reports success.
            if ((GD.InstallationMode != Support.GlobalData.InstallMode.Install) &&
                (GD.InstallationMode != Support.GlobalData.InstallMode.Reinstall) &&
                (GD.InstallationMode != Support.GlobalData.InstallMode.Upgrade))
            {
                // Returning 0 here leaves CheckPrerequisites' error count unchanged.
                LOG.WriteLine("   Skipping These Checks. Exit Early.");
                LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
                return 0;
            }

            // Only the XP MakeReady branch near the end assigns this. The service pack and Acrobat
            // errors add records but leave it at 0.
            int error = 0;
            // controller.ini is looked up in the folder that holds the running installer assembly.
            string controllerIniPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\controller.ini";
            // Read once up front, and used only in the service pack section below.
            int osServicePack = GetServicePackVersion();

            #region OS Check
            // Check Operating System.
            if (GD.OperatingSystem == Support.GlobalData.OsProduct.XP)
            {
                // XP, Server 2003 and Vista are the only accepted systems. Any other value of
                // GD.OperatingSystem takes the early exit below.
                this.ShowSuccessMessage("IDS_INIT_OSXP");
            }
            else if (GD.OperatingSystem == Support.GlobalData.OsProduct.Server2003)
            {
                this.ShowSuccessMessage("IDS_INIT_OS2003");
            }
            else if (GD.OperatingSystem == Support.GlobalData.OsProduct.Vista)
            {
                this.ShowSuccessMessage("IDS_INIT_OSVISTA");
            }
            else
            {
                // Discards records from earlier checks, such as a missing-admin error, so that the
                // unsupported-OS error is the only one shown.
                if (Support.StatusCode.Instance.StatusRecords.Count > 0)
                {
                    // Clearing only when Count is above zero gives the same result as clearing an
                    // empty list.
                    Support.StatusCode.Instance.StatusRecords.Clear();
                }
                Support.StatusCode.Instance.StatusRecords.Add(
                    new Support.StatusCode.StatusRecord(
                        Support.StatusCode.Icon.Error,
                        RM.GetString("IDS_INIT_OSNOTSUPPORTED"),
                        RM.GetString("IDS_INIT_OSNOTSUPPORTED_ACTION"),
                        true));
                LOG.WriteLine("Early Exit: Bad OS");
                LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());

                return Support.StatusCode.PrerequisitesMissing;
            }
            #endregion
            // This success line is added on every run that gets past the OS check, with no test in
            // this method.
            this.ShowSuccessMessage("IDS_INIT_DOT_NET");
            #region Windows Operating System
            // A missing key or file returns the "true" default, so the service pack install is
            // enabled unless controller.ini says otherwise.
            string installServicePack = IU.ReadPrivateProfileString("controller", "InstallWindowsServicePack", "true", controllerIniPath);
            // Only the exact text "true", in any case, enables it. For example, "yes" or "1"
            // counts as false.
            bool bInstallOSSP = installServicePack.Equals("true", System.StringComparison.OrdinalIgnoreCase);

            #region OS SP
            // These controller modes never install a Windows service pack, whatever controller.ini
            // says. The XP and Server 2003 branches then report a missing service pack as a
            // blocking error.
            if ((GD.ControllerMode == Support.GlobalData.ControlMode.FFPM) ||
                (GD.ControllerMode == Support.GlobalData.ControlMode.FFPMAPP) ||
                (GD.ControllerMode == Support.GlobalData.ControlMode.Express) ||
                (GD.ControllerMode == Support.GlobalData.ControlMode.RemoteClients) ||
                (GD.ControllerMode == Support.GlobalData.ControlMode.RmsSA))
            {
                // Overrides the controller.ini setting for the branches below.
                bInstallOSSP = false;
                GD.InstallWindowsServicePack = false;
            }

            // Thresholds: XP needs service pack 3 or later, Server 2003 needs 2 or later, and
            // Vista needs 1 or later.
            if (GD.OperatingSystem == Support.GlobalData.OsProduct.XP)
            {
                // Example: on XP with service pack 2, osServicePack is 2, and the install flag
                // then decides between a warning and an error.
                if (osServicePack < 3)
                {
                    // When the installer is allowed to install the service pack, a missing one
                    // only gives a Warning record with false as its last argument.
                    if (bInstallOSSP)
                    {
                        // Tells later installer steps to install the service pack.
                        GD.InstallWindowsServicePack = true;
                        LOG.WriteLine("Prerequisite Missing: Warning XP requires service pack 3.");
                        Support.StatusCode.Instance.StatusRecords.Add(
                            new Support.StatusCode.StatusRecord(
                                Support.StatusCode.Icon.Warning,
                                RM.GetString("IDS_INIT_SP_XP_WARNING"),
                                RM.GetString("IDS_INIT_SP_XP_ACTION"),
                                false));
                    }
                    else
                    {
                        // Without permission to install it, the missing service pack becomes an
                        // Error record with true as its last argument, asking the user to install
                        // it themselves.
                        GD.InstallWindowsServicePack = false;
                        LOG.WriteLine("Prerequisite Missing: XP requires service pack 2.");
                        Support.StatusCode.Instance.StatusRecords.Add(
                            new Support.StatusCode.StatusRecord(
                                Support.StatusCode.Icon.Error,
                                RM.GetString("IDS_INIT_SP_XP_WARNING"),
                                RM.GetString("IDS_INIT_INSTALL_REQUIRED"),
                                true));
                    }
                }
                else
                {
                    GD.InstallWindowsServicePack = false;
                    this.ShowSuccessMessage("IDS_INIT_SP_XP_OK");
                }   
            }
            else if (GD.OperatingSystem == Support.GlobalData.OsProduct.Server2003)
            {
                // Same pattern as XP, but the required service pack level is 2.
                if (osServicePack < 2)
                {
                    if (bInstallOSSP)
                    {
                        GD.InstallWindowsServicePack = true;
                        LOG.WriteLine("Prerequisite Missing: Warning: Server 2003 requires service pack 2.");
                        Support.StatusCode.Instance.StatusRecords.Add(
                            new Support.StatusCode.StatusRecord(
                                Support.StatusCode.Icon.Warning,
                                RM.GetString("IDS_INIT_SP_2003_WARNING"),
                                RM.GetString("IDS_INIT_SP_2003_ACTION"),
                                false));
                    }
                    else
                    {
                        GD.InstallWindowsServicePack = false;
                        LOG.WriteLine("Prerequisite Missing: Error: Server 2003 requires service pack 2.");
                        Support.StatusCode.Instance.StatusRecords.Add(
                            new Support.StatusCode.StatusRecord(
                                Support.StatusCode.Icon.Error,
                                RM.GetString("IDS_INIT_SP_2003_WARNING"),
                                RM.GetString("IDS_INIT_INSTALL_REQUIRED"),
                                true));
                    }
                }
                else
                {
                    GD.InstallWindowsServicePack = false;
                    this.ShowSuccessMessage("IDS_INIT_SP_2003_OK");
                }
            }
            else if (GD.OperatingSystem == Support.GlobalData.OsProduct.Vista)
            {
                // On Vista the installer never installs a service pack. A missing one is always an
                // error.
                GD.InstallWindowsServicePack = false; //we can't install this since it already installed
                // Example: Vista with no service pack gives osServicePack 0, which is below 1, so
                // an Error record is added.
                if (osServicePack < 1)
                {
                    LOG.WriteLine("Prerequisite Missing: Error: Windows Vista requires service pack 1.");
                    Support.StatusCode.Instance.StatusRecords.Add(
                        new Support.StatusCode.StatusRecord(
                            Support.StatusCode.Icon.Error,
                            RM.GetString("IDS_INIT_SP_VISTA_ERROR"),
                            RM.GetString("IDS_INIT_INSTALL_REQUIRED"),
                            true));
                }
                else
                {
                    this.ShowSuccessMessage("IDS_INIT_SP_VISTA_OK");
                }
            }
            #endregion OS SP

            #region IIS
            // An existing IIS wins over every controller mode: nothing is installed, and a success
            // line is shown.
            if (IU.IsInternetInformationServerInstalled())
            {
                GD.InstallInternetInformationServices = false;
                LOG.WriteLine("IIS is installed and configured for CalveLor.");
                this.ShowSuccessMessage("IDS_INIT_IIS_OK");
            }
            else if (GD.ControllerMode == Support.GlobalData.ControlMode.Main)
            {
                // In Main mode, XP or Vista with MakereadyWithIIS gives only an Info record, and
                // IIS is not installed.
                if (((GD.OperatingSystem == Support.GlobalData.OsProduct.Vista) ||
                     (GD.OperatingSystem == Support.GlobalData.OsProduct.XP)) &&
                    GD.MakereadyWithIIS)
                {
                    GD.InstallInternetInformationServices = false;
                    Support.StatusCode.Instance.StatusRecords.Add(
                        new Support.StatusCode.StatusRecord(
                            Support.StatusCode.Icon.Info,
                            RM.GetString("IDS_INIT_IIS_WARNING"),
                            RM.GetString("IDS_INIT_IIS_WARNING_OPTION"),
                            false));
                }
                else
                {
                    // Otherwise Main mode installs IIS and adds a Warning record telling the user
                    // so.
                    GD.InstallInternetInformationServices = true;
                    Support.StatusCode.Instance.StatusRecords.Add(
                        new Support.StatusCode.StatusRecord(
                            Support.StatusCode.Icon.Warning,
                            RM.GetString("IDS_INIT_IIS_WARNING"),
                            RM.GetString("IDS_INIT_IIS_WARNING_ACTION"),
                            false));
                }
            }
            else if (GD.ControllerMode == Support.GlobalData.ControlMode.RmsSA)
            {
                // RmsSA always installs IIS when it is missing.
                GD.InstallInternetInformationServices = true;
                Support.StatusCode.Instance.StatusRecords.Add(
                    new Support.StatusCode.StatusRecord(
                        Support.StatusCode.Icon.Warning,
                        RM.GetString("IDS_INIT_IIS_WARNING"),
                        RM.GetString("IDS_INIT_IIS_WARNING_ACTION"),
                        false));
            }
            else if ((GD.ControllerMode == Support.GlobalData.ControlMode.FFPM) ||
                (GD.ControllerMode == Support.GlobalData.ControlMode.FFPMAPP))
            {
                // FFPM modes only add an Info record and do not install IIS.
                GD.InstallInternetInformationServices = false;
                Support.StatusCode.Instance.StatusRecords.Add(
                    new Support.StatusCode.StatusRecord(
                        Support.StatusCode.Icon.Info,
                        RM.GetString("IDS_INIT_IIS_WARNING"),
                        RM.GetString("IDS_INIT_IIS_WARNING_OPTION"),
                        false));
            }
            else
            {
                // Any other mode leaves IIS missing without adding a record. The gap appears only
                // in the log.
                GD.InstallInternetInformationServices = false;
                LOG.WriteLine("IIS is not configured for CalveLor");
            }
            #endregion IIS
            #endregion Windows Operating System

            #region Acrobat
            // Acrobat is checked only when GlobalData marks it as required. Otherwise the install
            // flag is forced off.
            if (GD.AcrobatRequired)
            {
                // check for Acrobat version.
                bool bInstallAcrobat = true;
                // A missing key defaults to "true", so Acrobat is installed when needed unless
                // controller.ini disables it.
                string installAcrobatValue = IU.ReadPrivateProfileString(
                    "controller",
                    "InstallAcrobat",
                    "true",
                    controllerIniPath);
                // Unlike the service pack setting, only the exact text "false", in any case,
                // disables the install. Any other value, such as "no", keeps it enabled.
                if (installAcrobatValue.Equals("false", System.StringComparison.OrdinalIgnoreCase))
                {
                    bInstallAcrobat = false;
                }
                // The check is made with the arguments 8, 1, 1. A result of false leads to either
                // a Warning and install, or an Error, depending on bInstallAcrobat.
                if (!IU.IsAcrobatInstalled(8, 1, 1))
                {
                    if (bInstallAcrobat)
                    {
                        GD.InstallAcrobat = true;
                        LOG.WriteLine("Prerequisite Missing: Warning: Acrobat not installed.");
                        Support.StatusCode.Instance.StatusRecords.Add(
                            new Support.StatusCode.StatusRecord(
                                Support.StatusCode.Icon.Warning,
                                RM.GetString("IDS_INIT_ACROBAT_WARNING"),
                                RM.GetString("IDS_INIT_ACROBAT_ACTION"),
                                false));
                    }
                    else
                    {
                        GD.InstallAcrobat = false;
                        LOG.WriteLine("Prerequisite Missing: Error: Acrobat not installed.");
                        Support.StatusCode.Instance.StatusRecords.Add(
                            new Support.StatusCode.StatusRecord(
                                Support.StatusCode.Icon.Error,
                                RM.GetString("IDS_INIT_ACROBAT_WARNING"),
                                RM.GetString("IDS_INIT_INSTALL_REQUIRED"),
                                true));
                    }
                }
                else
                {
                    GD.InstallAcrobat = false;
                    this.ShowSuccessMessage("IDS_INIT_ACROBAT_OK");
                }
            }
            else
            {
                GD.InstallAcrobat = false;
                LOG.WriteLine(
                    "INFO: Skipping Acrobat installation check, controller mode is {0}.", GD.ControllerMode);
            }
            #endregion Acrobat

            #region SharePoint
            // SharePoint detection never blocks: it only records the detected version, or 0, in
            // GlobalData.
            int sharepointVersionInstalled = IsSharePointInstalled();
            // 0 means not detected. 3 and 2 are the versions returned by IsSharePointInstalled.
            if (sharepointVersionInstalled == 0)
            {
                LOG.WriteLine("SharePoint was not detected on this machine.");
                GD.SharePointFound = 0;
            }
            else
            {
                LOG.WriteLine("SharePoint version {0} was detected on this machine.", 
                    sharepointVersionInstalled.ToString(System.Globalization.CultureInfo.InvariantCulture));
                this.ShowSuccessMessage("IDS_INIT_SHAREPOINT_FOUND");
                // Later installer steps read the version number stored here, not just a yes or no.
                GD.SharePointFound = sharepointVersionInstalled;
            }
            #endregion SharePoint

            #region FFPM-APP and CalveLor Express configuration
            // FFPMAPP and Express are accepted only on XP or Vista, the workstation systems among
            // the three allowed.
            if ((GD.ControllerMode == Support.GlobalData.ControlMode.FFPMAPP) ||
                (GD.ControllerMode == Support.GlobalData.ControlMode.Express))
            {
                LOG.WriteLine("Checking OS for FFPM-APP and Express");
                // Server 2003 passed the OS check above, but it is rejected here for these two
                // modes.
                if ((GD.OperatingSystem == Support.GlobalData.OsProduct.XP) ||
                    (GD.OperatingSystem == Support.GlobalData.OsProduct.Vista))
                {
                    LOG.WriteLine("Installing {0} config on {1}", GD.ControllerMode, GD.OperatingSystem);
                }
                else
                {
                    // As with the unsupported-OS exit, earlier records are discarded so that only
                    // this error is shown.
                    if (Support.StatusCode.Instance.StatusRecords.Count > 0)
                    {
                        Support.StatusCode.Instance.StatusRecords.Clear();
                    }
                    Support.StatusCode.Instance.StatusRecords.Add(
                        new Support.StatusCode.StatusRecord(
                            Support.StatusCode.Icon.Error,
                            RM.GetString("IDS_INIT_WRONG_OS"),
                            RM.GetString("IDS_INIT_WORKSTATION_REQUIRED"),
                            true));
                    LOG.WriteLine("Early Exit, FFPM-APP and Express are not supported on installed OS.");
                    LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
                    // Returns before the MakeReady check, so a Main-mode XP problem cannot add a
                    // second record here.
                    return Support.StatusCode.PrerequisitesMissing;
                }
            }
            #endregion

            #region MakeReady
            // If XP and MakeReady, need to check for field override file.
            if (GD.ControllerMode == Support.GlobalData.ControlMode.Main)
            {
                // In Main mode, only XP needs the override file. On Server 2003 and Vista, Main
                // mode passes this section.
                if ((GD.OperatingSystem == Support.GlobalData.OsProduct.XP))
                {
                    // A fixed file on drive C acts as a field override that allows Main mode on
                    // XP.
                    if (System.IO.File.Exists("c:\\makereadyxp.txt"))
                    {
                        LOG.WriteLine("Field Overide Found: Allowing Makeready on XP");
                    }
                    else
                    {
                        // Unlike the early exits, this does not return, so the method reaches its
                        // end and returns PrerequisitesMissing.
                        error = Support.StatusCode.PrerequisitesMissing;
                        LOG.WriteLine("Prerequisite Missing: Error: No XP Configurations.");
                        // Inserted at index 0, so this error is listed ahead of any warnings added
                        // earlier in the run.
                        Support.StatusCode.Instance.StatusRecords.Insert(0,
                            new Support.StatusCode.StatusRecord(
                                Support.StatusCode.Icon.Error,
                                RM.GetString("IDS_INIT_NOXPCONFIGS"),
                                RM.GetString("IDS_INIT_NOXPCONFIGS_ACTION"),
                                true));
                    }
                }
            }
            #endregion MakeReady

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            // Either 0, or PrerequisitesMissing from the MakeReady branch. CheckPrerequisites
            // treats any non-zero value the same way.
            return error;
        }

        /// <summary>
        /// Picks GD.InstallDirectory: first the directory recorded by an earlier install, then the
        /// first of three default paths that IU.IsGoodDrive accepts, and finally a fixed path on
        /// drive C.
        /// </summary>
        private void SetDefaultInstallDirectory()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                // The `as string` cast gives null when the stored value is not a string. The
                // emptiness test below treats that like a missing value.
                GD.InstallDirectory = IU.RegistryGetValue(
                        Support.InstallerUtils.HKey.LocalMachine,
                        "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation",
                        "A_XDODDIR",
                        string.Empty) as string;

                // An existing install location is reused as is. Only when none is recorded are the
                // default paths tried, in fixed order.
                if (string.IsNullOrEmpty(GD.InstallDirectory))
                {
                    LOG.WriteLine("Checking default installation paths...");
                    // This is the first or default check for an install path.
                    if (IU.IsGoodDrive(GD.FirstDefaultPath))
                    {
                        LOG.WriteLine("Using first default path: {0}", GD.FirstDefaultPath);
                        GD.InstallDirectory = GD.FirstDefaultPath;
                    }
                    else if (IU.IsGoodDrive(GD.SecondDefaultPath))
                    {
                        LOG.WriteLine("Using second default path: {0}", GD.SecondDefaultPath);
                        GD.InstallDirectory = GD.SecondDefaultPath;
                    }
                    else if (IU.IsGoodDrive(GD.ThirdDefaultPath))
                    {
                        LOG.WriteLine("Using third default path: {0}", GD.ThirdDefaultPath);
                        GD.InstallDirectory = GD.ThirdDefaultPath;
                    }
                    else // Autodetect for the Calvelor directory did not work.
                    {
                        // Used when none of the three defaults sits on a drive that IsGoodDrive
                        // accepts.
                        GD.InstallDirectory = "C:\\Obrefen\\CalveLor";
                        LOG.WriteLine("Default install dir: {0}", GD.InstallDirectory);
                    }
                }
                else
                {
                    LOG.WriteLine("Setting Default Install Directory: " + GD.InstallDirectory);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception during the lookup falls back to the same fixed path, so
                // GD.InstallDirectory is always set when this method returns.
                GD.InstallDirectory = "C:\\Obrefen\\CalveLor";
                LOG.WriteLine("INFO: Exception setting the default installation directory: {0}", ex.ToString());
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Returns 3 when the 12.0 registry key reports SharePoint as installed, 2 when only the
        /// 6.0 key does, and 0 otherwise. The newer key is checked first.
        /// </summary>
        int IsSharePointInstalled()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            int version = 0;

            try
            {
                LOG.WriteLine("Checking for SharePoint 3.0 Installation");
                // A missing value returns string.Empty. A non-string value becomes null, and the
                // Equals call then throws, which the catch turns into 0.
                string regProductName = IU.RegistryGetValue(
                    Support.InstallerUtils.HKey.LocalMachine,
                    "SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\12.0",
                    "SharePoint",
                    string.Empty) as string;
                // The test needs the exact word "Installed", in any case. Any other text leaves
                // version at 0.
                if (regProductName.Equals("Installed", System.StringComparison.OrdinalIgnoreCase))
                {
                    LOG.WriteLine("SharePoint installation confirmed.");
                    version = 3;
                }
            }
            catch (System.Exception ex)
            {
                LOG.WriteLine("INFO: " + ex.Message);
                version = 0;
            }
            // The 6.0 key is read only when the 12.0 check found nothing, so a machine with both
            // keys reports 3.
            if (version == 0)
            {
                try
                {
                    LOG.WriteLine("Checking for SharePoint 2.0 Installation");
                    // Same lookup and failure handling as the 12.0 check, but under the 6.0 key.
                    string regProductName = IU.RegistryGetValue(
                        Support.InstallerUtils.HKey.LocalMachine,
                        "SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\6.0",
                        "SharePoint",
                        string.Empty) as string;
                    if (regProductName.Equals("Installed", System.StringComparison.OrdinalIgnoreCase))
                    {
                        LOG.WriteLine("SharePoint installation confirmed.");
                        version = 2;
                    }
                }
                catch (System.Exception ex)
                {
                    LOG.WriteLine("INFO: " + ex.Message);
                    version = 0;
                }
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            // Any exception during either lookup is logged at INFO level and counts as "not
            // installed", never as a failure.
            return version;
        }


        /// <summary>
        /// Returns true when at least one process named msiexec exists. A failure to list processes
        /// is logged and treated as none found.
        /// </summary>
        bool IsAnotherInstallerRunning()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            bool found = false;
            try
            {
                // GetProcessesByName matches the process name without the .exe extension and
                // returns an empty array when nothing matches.
                System.Diagnostics.Process[] p_array = System.Diagnostics.Process.GetProcessesByName("msiexec");
                if (p_array.Length > 0)
                {
                    found = true;
                    LOG.WriteLine("Found running msiexec.");
                }
            }
            catch (System.Exception ex)
            {
                // Returning false here lets installation continue when the process list cannot be
                // read.
                LOG.WriteLine("INFO: Exception checking for installation processes: {0}", ex.ToString());
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            return found;
        }

        /// <summary>
        /// Returns true when an existing product blocks this install. As a side effect it stores
        /// the installed version in GD.PreviousVersion, which DoWork reads afterwards.
        /// </summary>
        bool IsAnotherVersionAlreadyInstalledThatWeDoNotKnowHowToUpgrade()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            bool incompatibleProductFound = false;

            LOG.WriteLine("Checking Registry: HKLM Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation");
            // Empty or null when no earlier version is recorded. In that case only the QuickPrint
            // and FFPM Lite checks below can block.
            GD.PreviousVersion = IU.RegistryGetValue(
                Support.InstallerUtils.HKey.LocalMachine,
                "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation",
                "Version",
                string.Empty) as string;
            if (!string.IsNullOrEmpty(GD.PreviousVersion))
            {
                // check Version and Configuration
                LOG.WriteLine("Found CalveLor Version: " + GD.PreviousVersion);
                // 6.0, 6.1, or 7.0 without Oracle 11g counts as upgradable, provided the
                // controller mode matches the one used before.
                if (GD.PreviousVersion.StartsWith("6.0", System.StringComparison.OrdinalIgnoreCase)
                    || GD.PreviousVersion.StartsWith("6.1", System.StringComparison.OrdinalIgnoreCase)
                    || (GD.PreviousVersion.StartsWith("7.0", System.StringComparison.OrdinalIgnoreCase) && !IU.Oracle11gExists()))
                {
                    LOG.WriteLine("Found compatible version: " + GD.PreviousVersion);
                    incompatibleProductFound = false;

                    // A change of controller mode between the old install and this one blocks the
                    // upgrade, even for a compatible version.
                    if (GD.ControllerMode != GD.PreviousControllerMode)
                    {
                        incompatibleProductFound = true;
                        LOG.WriteLine("Controller Modes do not match! Can Not Upgrade");
                    }
                }
                else if (GD.PreviousVersion.StartsWith("7.0", System.StringComparison.OrdinalIgnoreCase) && IU.Oracle11gExists())
                {
                    // 7.0 with Oracle 11g is blocked and also shown to the user at once in two
                    // message boxes.
                    incompatibleProductFound = true;
                    LOG.WriteLine("Found CalveLor 7.0 with Oracle 11g.");
                    // MessageBox.Show is called here from the worker thread with no owner window,
                    // and each box waits for OK before the checks continue.
                    System.Windows.Forms.MessageBox.Show("CalveLor 7.0 Oracle 11g is no longer supported.",
                        GD.ProductInstallerName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    System.Windows.Forms.MessageBox.Show("CalveLor 7.0 - Oracle 11g Database must be uninstalled before trying to install with Oracle 10g.",
                        GD.ProductInstallerName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                else
                {
                    LOG.WriteLine("Can not upgrade from version {0}.", GD.PreviousVersion);
                    incompatibleProductFound = true;
                }
                // The FFPM modes are blocked whenever any earlier version is found, even one that
                // is compatible.
                if ((GD.ControllerMode == Support.GlobalData.ControlMode.FFPM) ||
                    (GD.ControllerMode == Support.GlobalData.ControlMode.FFPMAPP))
                {
                    incompatibleProductFound = true;
                }
            }
            // Check Quickprint
            int quickPrintState = Support.NativeMethods.MsiQueryProductState("{9B586C0E-5F6E-4C95-A16C-31B83FE6D9F5}");
            // This check and the FFPM Lite check below run even when no earlier CalveLor version
            // was found. Only the fully installed state blocks; other product states do not.
            if (quickPrintState == Support.NativeMethods.INSTALLSTATE_DEFAULT)
            {
                LOG.WriteLine("QuickPrint Installed: Can not upgrade Quickprint.");
                incompatibleProductFound = true;
            }

            #region Check for FFPM Lite
            // A non-empty InstallPath under the FFPM key is taken to mean that FFPM Lite is
            // present.
            string strFFPMLitePath = IU.RegistryGetValue(
                Support.InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\FFPM", "InstallPath", string.Empty) as string;
            // None of these checks resets the flag to false, so one blocking product is enough to
            // make the method return true.
            if (!string.IsNullOrEmpty(strFFPMLitePath))
            {
                LOG.WriteLine("Found FFPM Lite on this machine: {0}", strFFPMLitePath);

                // FFPM Lite blocks the install unless the configuration is Express.
                if (GD.Configuration != Support.GlobalData.Config.Express)
                {
                    LOG.WriteLine("Cannot install because FFPM Lite was found.");
                    incompatibleProductFound = true;
                }
            }
            #endregion

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
            return incompatibleProductFound;
        }


        #endregion Event Requests

        #region Wizard Requests
        /// <summary>
        /// Decides whether the wizard may cancel. Whatever IU.ConfirmCancelEvent returns becomes
        /// e.Cancel, and true stops the cancel.
        /// </summary>
        private void Initialization_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // CancelEventArgs.Cancel set to true tells the wizard to stay on this page.
            e.Cancel = IU.ConfirmCancelEvent();
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Only traced. Moving forward from this page needs no extra work.
        /// </summary>
        private void Initialization_WizardNext(object sender, Wizard.WizardPageEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Only traced. Moving back from this page needs no extra work.
        /// </summary>
        private void Initialization_WizardBack(object sender, Wizard.WizardPageEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }
        #endregion Wizard Requests

        /// <summary>
        /// Archives top-level .log, .cab and .rpt files from earlier runs into timestamp-named
        /// subfolders of OldLogs or PatchLogs, then trims OldLogs to its 24 newest subfolders. Each
        /// step logs its own errors and carries on.
        /// </summary>
        private void CleanupInstallerLogs()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // Built by string concatenation, so GD.LogsDirectory is expected to have no trailing
            // backslash.
            string oldLogsPath = GD.LogsDirectory + "\\OldLogs";
            string oldPatchLogsPath = GD.LogsDirectory + "\\PatchLogs";

            // Make sure the old logs and old patch logs directories exist.
            try
            {
                // A failure to create either folder is only logged. Moving files into it then
                // fails per file, and those failures are logged too.
                if (!System.IO.Directory.Exists(oldLogsPath))
                {
                    System.IO.Directory.CreateDirectory(oldLogsPath);
                }
            }
            catch
            {
                LOG.WriteLine("INFO: Problem creating old logs directory: {0}", oldLogsPath);
            }
            // Make sure the old patch logs directories exist.
            try
            {
                if (!System.IO.Directory.Exists(oldPatchLogsPath))
                {
                    System.IO.Directory.CreateDirectory(oldPatchLogsPath);
                }
            }
            catch
            {
                LOG.WriteLine("INFO: Problem creating patch logs directory: {0}", oldPatchLogsPath);
            }

            // Find all of the logs to move.
            System.Collections.Generic.List<string> allLogs = new System.Collections.Generic.List<string>();
            try
            {
                // Only the top level of the logs folder is scanned, so files already moved into
                // OldLogs or PatchLogs are never picked up again.
                string[] allLogFiles = System.IO.Directory.GetFiles(GD.LogsDirectory, "*.log", System.IO.SearchOption.TopDirectoryOnly);
                foreach (string name in allLogFiles)
                {
                    allLogs.Add(name);
                }
            }
            catch(System.Exception ex)
            {
                LOG.WriteLine("INFO: " + ex.ToString());
            }
            try
            {
                // Each file type has its own try block, so a failing search for one pattern does
                // not stop the others.
                string[] allCabFiles = System.IO.Directory.GetFiles(GD.LogsDirectory, "*.cab", System.IO.SearchOption.TopDirectoryOnly);
                foreach (string name in allCabFiles)
                {
                    allLogs.Add(name);
                }
            }
            catch(System.Exception ex)
            {
                LOG.WriteLine("INFO: "+ex.ToString());
            }
            try
            {
                // The same pattern as the .log and .cab searches, for .rpt files.
                string[] allRptFiles = System.IO.Directory.GetFiles(GD.LogsDirectory, "*.rpt", System.IO.SearchOption.TopDirectoryOnly);
                foreach (string name in allRptFiles)
                {
                    allLogs.Add(name);
                }
            }
            catch(System.Exception ex)
            {
                LOG.WriteLine("INFO: "+ex.ToString());
            }
            string moveToDirectory = string.Empty;
            string directoryName = string.Empty;
            // The current run's log prefix, formatted like the start of its file names. Files
            // whose first 16 characters match it belong to this run.
            string currentTimePrefix = LOG.TimePrefix.ToString(
                LOG.PrefixFormat, System.Globalization.CultureInfo.InvariantCulture); // current log output

            // For Each log file in the Installer Log Files/Installer Logs Directory.
            foreach (string logFileName in allLogs)
            {
                try
                {
                    // The first 16 characters of the file name act both as the run identifier and
                    // as the name of the archive subfolder. A name shorter than 16 characters
                    // makes Substring throw, and that file is logged and left in place.
                    directoryName = System.IO.Path.GetFileName(logFileName).Substring(0, 16);

                    //Skip over any logs that are for the current installation run.
                    if (!directoryName.Equals(currentTimePrefix, System.StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Searches the whole path, in any case. Any match after the first
                            // character sends the file to PatchLogs; otherwise it goes to OldLogs.
                            if (logFileName.IndexOf("Patch", System.StringComparison.OrdinalIgnoreCase) > 0)
                            {
                                // Name of the new destination directory.
                                moveToDirectory = oldPatchLogsPath + "\\" + directoryName;
                            }
                            else
                            {
                                // Name of the new destination directory.
                                moveToDirectory = oldLogsPath + "\\" + directoryName;
                            }
                            // Create the new destination directory.
                            if (!System.IO.Directory.Exists(moveToDirectory))
                            {
                                // All files from one earlier run share a prefix, so they collect
                                // in the same subfolder, which is created on the first file of
                                // that run.
                                System.IO.Directory.CreateDirectory(moveToDirectory);
                            }
                            // Move the current log file to the new directory.
                            System.IO.File.Move(logFileName,System.IO.Path.Combine(moveToDirectory,System.IO.Path.GetFileName(logFileName)));
                        }
                        catch (System.Exception ex)
                        {
                            // Reached for example when a file with the same name already exists in
                            // the destination, because File.Move does not overwrite. The file
                            // stays where it was.
                            LOG.WriteLine("INFO: Unable to move {0} to {1}", 
                                System.IO.Path.GetFileName(logFileName), moveToDirectory);
                            LOG.WriteLine("INFO: " + ex.ToString());
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Catches the Substring failure for short names, so one bad file does not stop
                    // the rest from moving.
                    LOG.WriteLine("INFO: " + ex.ToString());
                }
            }

            // Delete old old installation log files.
            try
            {
                // Only OldLogs is trimmed. PatchLogs subfolders are never counted or deleted here.
                System.IO.DirectoryInfo logsDirInfo = new System.IO.DirectoryInfo(System.IO.Path.Combine(GD.LogsDirectory, "OldLogs"));
                System.IO.DirectoryInfo[] oldLogsDirInfo = logsDirInfo.GetDirectories("*", System.IO.SearchOption.TopDirectoryOnly);
                // Up to 24 run folders are kept. Trimming starts only at 25 or more.
                if (oldLogsDirInfo.Length > 24)
                {
                    System.Collections.Generic.List<string> logsToDelete = new System.Collections.Generic.List<string>();
                    foreach (System.IO.DirectoryInfo logsToDeleteDirInfo in oldLogsDirInfo)
                    {
                        logsToDelete.Add(logsToDeleteDirInfo.FullName);
                    }
                    // The folders are named by timestamp prefix, so sorting the full paths as text
                    // puts the oldest runs first, as long as the prefix sorts chronologically.
                    logsToDelete.Sort();

                    // Example: 30 folders give max = 6, so the first six after sorting are deleted
                    // and 24 remain.
                    int max = logsToDelete.Count - 24;
                    for (int i = 0; i < max; i++)
                    {
                        try
                        {
                            // Deletes recursively. A folder that cannot be deleted is logged and
                            // skipped, and the loop continues.
                            System.IO.Directory.Delete(logsToDelete[i],true);
                        }
                        catch(System.Exception ex)
                        {
                            LOG.WriteLine("INFO: "+ex.Message);
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                LOG.WriteLine("INFO: " + ex.ToString());
            }
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Sets the localized banner title and subtitle once, when the page loads.
        /// </summary>
        private void Initialization_Load(object sender, System.EventArgs e)
        {
            Banner.Title = RM.GetString("IDS_INIT_TITLE");
            Banner.Subtitle = RM.GetString("IDS_INIT_SUBTITLE");
        }
    }
};
