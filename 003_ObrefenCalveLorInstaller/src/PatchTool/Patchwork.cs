/*
 * Performs the patch step of a setup wizard page: activating the page starts a background worker
 * that stops programs and services, copies patch files, updates the registry, COM, global assembly
 * cache and scanner driver state, then restores services and cleans up. The steps run in a fixed
 * order, and a step that returns a failure code skips the later ones while clean-up still runs.
 * Files that cannot be replaced now are staged on their drive and moved at the next boot, which
 * sets the shared reboot flag in GD. The worker's status returns through RunWorkerCompleted and
 * FinalizeWork, which set the shared StatusCode and move the wizard on.
 */
namespace Obrefen.CalveLor.Installer.PatchTool
{
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Security.Principal;
	using System.Text;
	using System.Threading;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using Obrefen.CalveLor.Installer.PatchTool.Properties;
	using Obrefen.CalveLor.Installer.Support;
	using Obrefen.CalveLor.Installer.Wizard;

	public partial class Patchwork : WizardConfigurePage
	{
		/// <summary>
		/// Special folder id of the common programs folder.
		/// </summary>
		private const int CSIDL_COMMON_PROGRAMS = Constants.CsidlCommonPrograms;

		/// <summary>
		/// For logging messages.
		/// </summary>
		internal InstallerLog LOG = Program.Log;

		/// <summary>
		/// Utilities for the Install.
		/// </summary>
		internal InstallerUtils IU = Program.IU;

		/// <summary>
		/// User Group utility instance
		/// </summary>
		internal UserGroup UG = Program.UG;

		/// <summary>
		/// Common data helper
		/// </summary>
		internal GlobalData GD = GlobalData.Instance;

		/// <summary>Initializes a new instance of the Patchwork class.
		/// </summary>
		public Patchwork()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Delegate used to finalize the work on the UI thread.
		/// </summary>
		/// <param name="result">The result code.</param>
		private delegate void FinalizeWorkDelegate(int result);

		/// <summary>
		/// OnComplete event handler. OnComplete: See the DoWork event wiring forms event designer.
		/// </summary>
		/// <param name="sender">sending object</param>
		/// <param name="e">event arguments</param>
		private void PatchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Starts from Success; exactly one of the three branches below replaces it.
			int finalResult = StatusCode.Success;

			// Cancelled and Error are tested before e.Result, because reading Result after a
			// cancelled or faulted run raises an exception instead of returning a value.
			if (e.Cancelled)
			{
				finalResult = StatusCode.Canceled;
				this.LOG.WriteLine("RunWorkerCompleted: Cancelled");
			}
			else if (e.Error != null)
			{
				finalResult = StatusCode.Failed;
				// Message is logged first as a short line; ToString adds the exception type and
				// stack trace for diagnosis.
				this.LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.Message);
				this.LOG.WriteLine("RunWorkerCompleted: Error: " + e.Error.ToString());
			}
			else
			{
				// DoWork always stores an int status in e.Result, so the unboxing cast holds; for
				// example, a failed scanner update arrives here as StatusCode.Failed, not as an
				// Error.
				finalResult = (int)e.Result;
				this.LOG.WriteLine("RunWorkerCompleted: Result: " + e.Result.ToString());
			}

			// RunWorkerCompleted is normally raised on the thread that called RunWorkerAsync,
			// which is the UI thread here; the check still routes FinalizeWork to the control's
			// thread if the event arrives elsewhere, since FinalizeWork touches buttons and the
			// cursor.
			if (this.InvokeRequired)
			{
				FinalizeWorkDelegate finalize = new FinalizeWorkDelegate(this.FinalizeWork);
				// BeginInvoke queues the call and returns at once, so this handler finishes before
				// FinalizeWork runs.
				this.BeginInvoke(finalize, finalResult);
			}
			else
			{
				this.FinalizeWork(finalResult);
			}
		}

		/// <summary>
		/// Method to allow invoking from a different thread.
		/// </summary>
		/// <param name="result">The result code.</param>
		private void FinalizeWork(int result)
		{
			// Maps the worker status onto the shared StatusCode instance; any value other than
			// Canceled or Failed counts as Success.
			switch (result)
			{
				case StatusCode.Canceled:
					StatusCode.Instance.Code = StatusCode.Canceled;
					// Cancel and failure go straight to the page named Finish instead of to the
					// next page.
					this.SetActivePage("Finish");
					break;

				case StatusCode.Failed:
					StatusCode.Instance.Code = StatusCode.Failed;
					this.SetActivePage("Finish");
					break;

				// Success leaves the current page in place; the Next press at the end moves the
				// wizard on.
				default:
					StatusCode.Instance.Code = StatusCode.Success;
					break;
			}

			// The buttons were disabled when the page became active, and they are re-enabled only
			// here, after the work has ended, in every branch.
			this.SetWizardButtons(WizardButtons.Finish);
			this.EnableAllWizardButtons(true);

			this.Cursor = Cursors.Default;
			// Advances the wizard automatically, so the user never has to press Next on this page.
			this.PressButton(WizardButtons.Next);
		}

		/// <summary>
		/// SetActive event handler. SetActive: Called when this page is made the active page in the wizard
		/// </summary>
		private void PatchWork_SetActive(object sender, CancelEventArgs e)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());

			// The buttons are locked and the wait cursor shown before the worker starts;
			// FinalizeWork undoes both when the work is done.
			this.SetWizardButtons(WizardButtons.Finish);
			this.EnableAllWizardButtons(false);
			this.Cursor = Cursors.WaitCursor;

			try
			{
				// Returns at once; PatchWorker_DoWork runs on a worker thread, and its result
				// comes back through PatchWorker_RunWorkerCompleted.
				this.patchWorker.RunWorkerAsync();
			}
			catch (InvalidOperationException wx)
			{
				// RunWorkerAsync throws InvalidOperationException when the worker is already busy,
				// for example if this page becomes active again while a run is still going; that
				// run is then treated as failed.
				this.LOG.WriteLine(wx.ToString());
				StatusCode.Instance.Code = StatusCode.Failed;
				// Abort mode is set only on this path; the normal worker paths leave
				// InstallationMode unchanged.
				GD.InstallationMode = GlobalData.InstallMode.Abort;
				this.SetActivePage("Finish");
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Load event handler.
		/// </summary>
		private void PatchWork_Load(object sender, EventArgs e)
		{
			// The banner text is set once, on load, not on every activation.
			this.Banner.Title = Resources.IDS_PATCHWORK_TITLE;
			this.Banner.Subtitle = GD.ProductName;
		}

		/// <summary>
		/// DoWork event handler. Called by the the backgroundWorker component's RunWorkerAsynch implementation
		/// </summary>
		private void PatchWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());

			this.UpdateStatus(Resources.IDS_STATUS01);
			// Resets the bar to nine units. DoWork itself steps it up to ten times, and nested
			// methods add their own ProgressBarStep calls or reset it to 500, so the bar shows
			// activity rather than an exact fraction.
			this.ProgressBarReset(9);

			// returnCode gates every later step: once a step returns anything but Success, the
			// remaining guarded steps are skipped.
			int returnCode = StatusCode.Success;

			this.UpdateStatus(Resources.IDS_STATUS02);
			this.ProgressBarStep();
			// Both shutdowns run before CopyPatchFiles; files that are still locked during copying
			// are deferred to reboot by CopyFileAfterReboot.
			returnCode = this.ShutdownApplications();
			this.UpdateStatusDetail(Resources.IDS_PATCHING);

			if (returnCode == StatusCode.Success)
			{
				this.UpdateStatus(Resources.IDS_STATUS03);
				this.ProgressBarStep();
				// Besides stopping services, this step disables the generic ones and saves their
				// start type, which CleanUpAndFinalize later restores.
				returnCode = this.ShutdownServices();
				this.UpdateStatusDetail(Resources.IDS_PATCHING);
			}

			if (returnCode == StatusCode.Success)
			{
				this.UpdateStatus(Resources.IDS_STATUS04);
				this.ProgressBarStep();
				// CopyPatchFiles returns Success even when individual copies fail, because those
				// copies are deferred to reboot instead of failing the run.
				returnCode = this.CopyPatchFiles();
				this.UpdateStatusDetail(Resources.IDS_PATCHING);
			}

			if (returnCode == StatusCode.Success)
			{
				this.UpdateStatus(Resources.IDS_STATUS05);
				this.ProgressBarStep();
				returnCode = this.DoRegistryChanges();
				this.UpdateStatusDetail(Resources.IDS_PATCHING);
			}

			if (returnCode == StatusCode.Success)
			{
				this.UpdateStatus(Resources.IDS_STATUS06);
				this.ProgressBarStep();
				// Runs after the copy and the registry changes; the registration scripts it starts
				// are taken from the install directory that the copy has just updated.
				returnCode = this.RegisterComObjects();
				this.UpdateStatusDetail(Resources.IDS_PATCHING);
			}

			if (returnCode == StatusCode.Success)
			{
				this.UpdateStatus(Resources.IDS_STATUS07);
				this.ProgressBarStep();
				// Of the steps in this chain, only UpdateScannerDrivers ever returns a code other
				// than Success; when it does, the version and common printer steps below are
				// skipped.
				returnCode = this.UpdateScannerDrivers();
				this.UpdateStatusDetail(Resources.IDS_PATCHING);
			}

			if (returnCode == StatusCode.Success)
			{
				this.UpdateStatus(Resources.IDS_STATUS10);
				this.ProgressBarStep();
				// Returns nothing, so returnCode is left as it was; the version is written only
				// when every earlier step succeeded.
				this.UpdateVersionInformation();
			}

			if (returnCode == StatusCode.Success)
			{
				this.UpdateStatus(Resources.IDS_STATUS12);
				this.ProgressBarStep();
				returnCode = this.UpdateCommonPrinterSupport();
				this.UpdateStatusDetail(Resources.IDS_PATCHING);
			}

			this.UpdateStatus(Resources.IDS_STATUS11);
			this.ProgressBarStep();
			// Clean-up runs after a failed step too; its result counts only when every step before it succeeded.
			int cleanUpCode = this.CleanUpAndFinalize();
			// For example, if UpdateScannerDrivers returned Failed, clean-up still runs, but its
			// own code is discarded and e.Result stays Failed.
			if (returnCode == StatusCode.Success)
			{
				returnCode = cleanUpCode;
			}
			this.UpdateStatusDetail(Resources.IDS_PATCHING);

			// If success, run the FX configuration utility.
			if (returnCode == StatusCode.Success && File.Exists(GD.InstallDirectory + "\\FxConfig.exe"))
			{
				// The utility is optional: it runs only when FxConfig.exe exists in the install
				// directory and the whole chain, clean-up included, succeeded.
				this.UpdateStatus(Resources.IDS_STATUSFX);
				this.ProgressBarStep();
				// The configuration file is written next to the utility, and its path is passed as
				// the only argument.
				GD.WriteConfigFileForFX(GD.InstallDirectory + "\\fxConfig.xml", this.LOG);
				IU.RunCommand(GD.InstallDirectory + "\\FxConfig.exe", GD.InstallDirectory + "\\fxConfig.xml");
				// The file holds the passwords in clear text, so it goes once FxConfig.exe has read it.
				File.Delete(GD.InstallDirectory + "\\fxConfig.xml");
				this.UpdateStatusDetail(Resources.IDS_PATCHING);
			}

			// Always an int status, which RunWorkerCompleted unboxes.
			e.Result = returnCode;

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Shuts down any DOD application.
		/// </summary>
		/// <returns>Zero on success.</returns>
		private int ShutdownApplications()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			// Never changed below, so this method always reports Success; a program that fails to
			// stop does not stop the patch.
			int returnCode = StatusCode.Success;

			this.LOG.WriteLine("Shutting down applications...");

			// Names are collected in upper case and deduplicated with Contains, so each program is
			// stopped at most once; for example, a constant Viewer and an installed viewer.exe
			// both become VIEWER.
			Collection<string> allApps = new Collection<string>();
			string upperCaseName = null;

			// Add all the applications specified in the constants list.
			foreach (string app in Constants.ApplicationNames)
			{
				upperCaseName = app.ToUpperInvariant();
				if (!allApps.Contains(upperCaseName))
				{
					allApps.Add(upperCaseName);
				}
			}

			// Also add all the exe names in the installed directory as there are cases where that is a DOD application even though
			// they are not present in the applications list in constants
			DirectoryInfo dirInfo = new DirectoryInfo(GD.InstallDirectory);
			// Only top-level executables count. GetFiles throws if the install directory is
			// missing, and nothing here catches it, so the worker would end with an error.
			FileInfo[] fileInfo = dirInfo.GetFiles("*.exe", SearchOption.TopDirectoryOnly);
			foreach (FileInfo file in fileInfo)
			{
				upperCaseName = Path.GetFileNameWithoutExtension(file.Name).ToUpperInvariant();
				if (!allApps.Contains(upperCaseName))
				{
					allApps.Add(upperCaseName);
				}
			}

			foreach (string app in allApps)
			{
				// Stopping starts only after the full list is built, so the order is the constants
				// first, then names found only in the directory.
				this.IU.StopApp(app);
			}

			this.UpdateStatusDetail(string.Empty);

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());

			return returnCode;
		}

		/// <summary>
		/// Shuts down any DOD services.
		/// </summary>
		/// <returns>Zero on success.</returns>
		private int ShutdownServices()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.LOG.WriteLine("Shutting down generic services...");
			// Disabling before stopping means the service cannot be started again until
			// EnableServiceRestoreState restores the saved start type during CleanUpAndFinalize.
			foreach (string service in Constants.ServiceNames)
			{
				this.UpdateStatusDetail("--> " + service);
				this.DisableServiceSaveState(service);
				this.IU.StopService(service, false);
			}

			this.LOG.WriteLine("Shutting down Windows services...");
			// Windows services are only stopped, not disabled, so nothing is saved for them and
			// clean-up leaves their start type alone.
			foreach (string service in Constants.WindowsServiceNames)
			{
				this.UpdateStatusDetail("--> " + service);
				this.IU.StopService(service, false);
			}

			// In case application services were started as a process independent of the servie.
			foreach (string service in Constants.ServiceNames)
			{
				 this.UpdateStatusDetail("--> " + service);
				 // Stops any process named like a generic service, in case it runs outside the
				 // service manager; by this point the services themselves are disabled and
				 // stopped.
				 this.IU.StopApp(service);				
			}

			this.UpdateStatusDetail("");
			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());

			// Always Success; the results of IU.StopService and IU.StopApp are not checked here.
			return StatusCode.Success;
		}

		/// <summary>
		/// Disables a service.
		/// </summary>
		/// <param name="serviceName">Name of the service.</param>
		private void DisableServiceSaveState(string serviceName)
		{
			// -999 is the default passed to the read, and the branch below runs only when a
			// different value comes back.
			int startTypeSaved = (int)this.IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName, "Start", -999);

			if (startTypeSaved != -999)
			{
				// The original start type is copied to StartSaved before Start is overwritten, so
				// EnableServiceRestoreState can restore it. For example, Start 2 becomes
				// StartSaved 2, and Start is set to Constants.ServiceStartDisabled.
				this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName, "StartSaved", startTypeSaved);
				this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName, "Start", Constants.ServiceStartDisabled);
			}

			byte[] failureActions = (byte[])this.IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\serviceName", "FailureActions", null);
			if (failureActions != null)
			{
				this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\serviceName", "FailureActionsSaved", failureActions);
				this.IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName + @"\FailureActions");
			}
		}

		/// <summary>
		/// Enables a service.
		/// </summary>
		/// <param name="serviceName">Name of the service.</param>
		private void EnableServiceRestoreState(string serviceName)
		{
			// Reads the value that DisableServiceSaveState saved; with no saved value, the read
			// yields the -999 default and the start type is left alone.
			int startTypeSaved = (int)this.IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName, "StartSaved", -999);

			if (startTypeSaved != -999)
			{
				// Writes the saved start type back into Start; for example, StartSaved 2 restores
				// Start to 2.
				this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName, "Start", startTypeSaved);
				this.IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName + "StartSaved");
			}

			byte[] failureActions = (byte[])this.IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\serviceName", "FailureActionsSaved", null);
			if (failureActions != null)
			{
				this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\serviceName", "FailureActions", failureActions);
				this.IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName + @"\FailureActionsSaved");
			}
		}

		/// <summary>
		/// Copies Patch Files.
		/// </summary>
		/// <returns>Zero on success.</returns>
		private int CopyPatchFiles()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());

			// Never changed below; copy problems are logged or deferred to reboot, so this step
			// reports Success unless an exception escapes.
			int returnCode = StatusCode.Success;

			// Copy over CalveLor Patch files...
			string sourceDirectory = Path.Combine(GD.InstallationTempDirectory, "PatchFiles");
			// Each source folder is optional and is skipped when it is absent from the extracted
			// temporary directory.
			if (Directory.Exists(sourceDirectory))
			{
				this.LOG.WriteLine("Copying patch files...");
				// true means only files that already exist in the install directory are replaced;
				// PatchFiles adds nothing new.
				this.CopyDirectoryTree(sourceDirectory, GD.InstallDirectory, true);
			}

			// Copy over New CalveLor files...
			sourceDirectory = Path.Combine(GD.InstallationTempDirectory, "NewFiles");
			if (Directory.Exists(sourceDirectory))
			{
				this.LOG.WriteLine("Copying new files...");
				// false copies every file, creating new ones and overwriting existing ones.
				this.CopyDirectoryTree(sourceDirectory, GD.InstallDirectory, false);
			}

			// Copy over New CalveLor files (ProcessManager)...
			sourceDirectory = Path.Combine(GD.InstallationTempDirectory, "NewFilesPM");
			// Configuration-specific sets are copied only for the matching configuration and after
			// the common sets, so they overwrite any file with the same name.
			if (GD.IsAProcessManagerConfig && Directory.Exists(sourceDirectory))
			{
				this.LOG.WriteLine("Copying new Process Manager files...");
				this.CopyDirectoryTree(sourceDirectory, GD.InstallDirectory, false);
			}

			// Copy over New CalveLor files (MakeReady)...
			sourceDirectory = Path.Combine(GD.InstallationTempDirectory, "NewFilesMR");
			if (GD.IsAMakeReadyConfig && Directory.Exists(sourceDirectory))
			{
				this.LOG.WriteLine("Copying new Makready files...");
				this.CopyDirectoryTree(sourceDirectory, GD.InstallDirectory, false);
			}

			// Copy over GAC files...
			sourceDirectory = Path.Combine(GD.InstallationTempDirectory, "GacFiles");
			if (Directory.Exists(sourceDirectory))
			{
				this.LOG.WriteLine("Updating GAC files...");
				// UpdateGlobalAssemblyCache also copies each assembly into the install directory
				// before installing it into the global assembly cache.
				this.UpdateGlobalAssemblyCache(sourceDirectory);
			}

			// Copy over Job Options files...
			this.CopyJobOptionsFiles();

			// Open up the InDesign settings folder...
			this.ModifyIndesignDirectory();

			// Job options and ICC profiles are handled after the trees are copied, because both
			// take source files from the install directory; in RmsSA and RemoteClients modes,
			// profiles are not installed at all.
			if (GD.ControllerMode == GlobalData.ControlMode.RmsSA || GD.ControllerMode == GlobalData.ControlMode.RemoteClients)
			{
				this.LOG.WriteLine("INFO: Skipping Install ICC profiles: RemoteClients or RmsSA mode.");
			}
			else if (!InstallIccProfiles())
			{
				// A failed profile install only shows a warning box; it does not change
				// returnCode.
				MessageBox.Show(this, "There was a problem installing ICC profiles.\nPlease install using Windows File Explorer", GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			// Copy over ServerApp Install Files...
			sourceDirectory = Path.Combine(GD.InstallationTempDirectory, "Install");
			if (Directory.Exists(sourceDirectory))
			{
				this.LOG.WriteLine("Copying Installer files...");
				// Installer files go to GD.InstallerFilesDirectory, not the install directory; the
				// uninstall entry created later points at controller.exe there.
				this.CopyDirectoryTree(sourceDirectory, GD.InstallerFilesDirectory, false);
			}

			// Copy over Locallized files...
			this.CopyLocalizedFiles();

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());

			return returnCode;
		}

		/// <summary>
		/// Does the registry changes needed.
		/// </summary>
		/// <returns>Always zero.</returns>
		private int DoRegistryChanges()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			int returnCode = StatusCode.Success;

			this.LOG.WriteLine("Doing generic registry changes...");

			// Errors inside CreateARPEntry are caught and logged there, so they never affect the
			// return value.
			this.CreateARPEntry();

			// The Express configuration writes SetPageSize 0; every other configuration writes 1.
			if (GD.IsAExpressConfig)
			{
				this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "SetPageSize", 0);
			}
			else
			{
				this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation", "SetPageSize", 1);
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
			return returnCode;
		}

		/// <summary>
		/// Creates the link to the Installers add remove prorgrams
		/// </summary>
		private void CreateARPEntry()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			string regName = string.Empty;

			try
			{
				// Add registry entries for add/remove programs...
				regName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalveLor_" + GD.ControllerMode.ToString();
				// The key name ends with the controller mode, so mode RmsSA gives an entry ending
				// in _RmsSA, and each mode installed on the machine gets its own uninstall entry.
				this.LOG.WriteLine("Uninstall registry: " + regName);

				// CreateSubKey opens the key if it already exists, so running the patch again
				// updates the same entry instead of adding another.
				RegistryKey keyEntries = Registry.LocalMachine.CreateSubKey(regName);
				keyEntries.SetValue("DisplayName", GD.ProductName);
				// Uninstalling runs controller.exe with /uninstall from the installer files folder
				// that CopyPatchFiles filled.
				keyEntries.SetValue("UninstallString", GD.InstallerFilesDirectory + @"\controller.exe /uninstall");
				keyEntries.SetValue("DisplayIcon", GD.InstallerFilesDirectory + @"\CalveLor.ico");
				keyEntries.SetValue("Publisher", Resources.IDS_OBREFEN_CORP);
				// NoModify and NoRepair set to 1 hide the Change and Repair options for this entry
				// in the Windows programs list.
				keyEntries.SetValue("NoModify", 1);
				keyEntries.SetValue("NoRepair", 1);
				keyEntries.Close();
			}
			catch (Exception rx)
			{
				// Any registry failure is only logged, and the patch continues without the
				// uninstall entry.
				this.LOG.WriteLine(rx.ToString());
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Registers all the needed COM object
		/// </summary>
		/// <returns>Always zero.</returns>
		private int RegisterComObjects()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());

			this.LOG.WriteLine("Registering COM objects...");

			// All the work and all the error handling happen in RegisterAndInstallAll, which logs
			// failures instead of returning them, hence the fixed Success.
			RegisterAndInstallAll();

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
			return StatusCode.Success;
		}

		/// <summary>
		/// Updates the scanner driver if needed.
		/// </summary>
		/// <returns>
		/// Zero on success, otherwise an error code.
		/// </returns>
		private int UpdateScannerDrivers()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.UpdateStatusDetail("FireStar...");

			int returnCode = StatusCode.Success;
			string firestarVersion = string.Empty;
			string fileDirectory = string.Empty;
			string[] files;

			// Scanner packages are looked up in folders next to the running installer executable,
			// not in the temporary extraction directory.
			string baseDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Windows Installer reports INSTALLSTATE_DEFAULT when the product is installed; any
			// other state skips the whole scanner block, shortcut removal included.
			int fireStarState = NativeMethods.MsiQueryProductState("{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}");

			if (fireStarState == NativeMethods.INSTALLSTATE_DEFAULT)
			{
				try
				{
					// OpenSubKey returns null when the key is missing, so GetValue then throws and
					// the catch supplies the fallback version.
					RegistryKey scannerKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrefen\Firestar");
					firestarVersion = (string)scannerKey.GetValue("Version");
					this.LOG.WriteLine("Scanner version: " + firestarVersion);
				}
				catch
				{
					firestarVersion = "0.0.0.0";
					this.LOG.WriteLine("ERROR: Can not get the scanner version.");
					MessageBox.Show(Resources.IDS_SCANNERERROR, "Scanner Version Check", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}

				if (Directory.Exists(baseDirectory + "\\Firestar 1.6\\") && firestarVersion.StartsWith("2.", StringComparison.OrdinalIgnoreCase))
				{
					this.UpdateStatusDetail("Firestar 1.6");
					fileDirectory = baseDirectory + "\\Firestar 1.6\\";
					this.LOG.WriteLine("Patching Firestar 1.6 scanner.");
				}
				else if (Directory.Exists(baseDirectory + "\\Firestar 1.1.2+\\") && firestarVersion.StartsWith("1.", StringComparison.OrdinalIgnoreCase))
				{
					this.UpdateStatusDetail("Firestar 1.1.2+");
					fileDirectory = baseDirectory + "\\Firestar 1.1.2+\\";
					this.LOG.WriteLine("Patching Firestar 1.1.2+ scanner.");
				}
				else
				{
					fileDirectory = string.Empty;
				}

				if (!string.IsNullOrEmpty(fileDirectory))
				{
					try
					{
						this.LOG.WriteLine("Removing existing scanner drivers.");
						NativeMethods.MsiSetInternalUI(99, null);
						// The installed product is removed first through Windows Installer; a
						// failure here is only logged, and the new package still runs.
						NativeMethods.MsiConfigureProduct("{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}", Constants.InstallLevelDefault, NativeMethods.INSTALLSTATE_ABSENT);
					}
					catch (Exception mx)
					{
						this.LOG.WriteLine("INFO: Exception while running MSI commands.");
						this.LOG.WriteLine(mx.ToString());
					}

					try
					{
						this.LOG.WriteLine("Installing new scanner drivers.");
						// The first entry in the folder is taken as the package to run; an empty
						// folder makes files[0] throw, which the catch turns into Failed.
						files = Directory.GetFileSystemEntries(fileDirectory);

						Process scannerInstaller = new Process();
						scannerInstaller.StartInfo.FileName = files[0];
						scannerInstaller.StartInfo.Arguments = "-s -a /S /V\" /qr ALLUSERS=1 ARPSYSTEMCOMPONENT=1 ";
						// The log name comes from LOG.CreateALogName, so the package's own log is
						// named like the installer's other logs.
						scannerInstaller.StartInfo.Arguments += "/L*vx \"" + LOG.CreateALogName("FireStar") + "\"\"";
						scannerInstaller.StartInfo.WorkingDirectory = fileDirectory;
						// UseShellExecute false starts the file directly and lets CreateNoWindow
						// take effect.
						scannerInstaller.StartInfo.UseShellExecute = false;
						scannerInstaller.StartInfo.CreateNoWindow = true;
						scannerInstaller.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						this.LOG.WriteLine("StartInfo.FileName: " + scannerInstaller.StartInfo.FileName);
						this.LOG.WriteLine("StartInfo.Arguments: " + scannerInstaller.StartInfo.Arguments);
						this.LOG.WriteLine("StartInfo.FileWorkingDirectoryName: " + scannerInstaller.StartInfo.WorkingDirectory);
						scannerInstaller.Start();

						// Polls every 5 seconds instead of waiting once, so the progress bar keeps
						// moving while the package runs; there is no time limit.
						while (!scannerInstaller.WaitForExit(5000))
						{
							this.ProgressBarStep();
						}

						// The exit code is only logged; success is judged by the product state
						// query below.
						this.LOG.WriteLine("ExitCode: " + scannerInstaller.ExitCode);
					}
					catch (Exception wx)
					{
						this.LOG.WriteLine("ERROR: Running Firestar patch. Dir: " + fileDirectory);
						this.LOG.WriteLine("Exception Message: " + wx.Message);
						this.LOG.WriteLine(wx.ToString());
						MessageBox.Show(Resources.IDS_SCANNERERROR, "Scanner Run Installer", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						returnCode = StatusCode.Failed;
					}
				}

				try
				{
					// Re-queries the product after removal and reinstall; a query exception sets
					// the state to unknown, which fails the check below.
					fireStarState = NativeMethods.MsiQueryProductState("{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}");
				}
				catch (Exception mqx)
				{
					this.LOG.WriteLine("INFO: Execption for post install MsiQueryProductState.");
					this.LOG.WriteLine(mqx.ToString());
					fireStarState = Constants.InstallStateUnknown;
				}

				// A product that is not installed at this point means the package failed or was
				// cancelled, or that removal succeeded but the reinstall did not; the step then
				// returns Failed.
				if (fireStarState != NativeMethods.INSTALLSTATE_DEFAULT)
				{
					this.LOG.WriteLine("ERROR: Scanner patch did not install or was Canceled by user.");
					MessageBox.Show(Resources.IDS_SCANNERERROR, "Scanner MsiQueryProductState", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					returnCode = StatusCode.Failed;
				}

				// Remove scanner application shortcuts...
				foreach (string name in Constants.ScannerShortcuts)
				{
					// Scanner shortcuts are removed whenever the product was installed at the
					// start, even when the new package failed.
					this.IU.DeleteItemFromSpecialFolder(name, CSIDL_COMMON_PROGRAMS);
				}
			}

			// Allow everyone full access to these common file folders...
			string localName = null;
			// From here on, the code runs whether or not the scanner product is installed;
			// CommonFilesDir holds the machine's common files folder path.
			string commonFilesDir = this.IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion", "CommonFilesDir") as string;
			if (string.IsNullOrEmpty(commonFilesDir))
			{
				this.LOG.WriteLine("ERROR: Unable to locate common files folder.");
			}
			else
			{
				string obrefenDir = Path.Combine(commonFilesDir, "Obrefen");
				string scannerDir = Path.Combine(commonFilesDir, @"Obrefen\Scanner");

				// The scanner folder is created if needed so that permissions can be set on it; a
				// creation failure is only logged, and the grants below are still attempted.
				if (!Directory.Exists(scannerDir))
				{
					try
					{
						Directory.CreateDirectory(scannerDir);
					}
					catch
					{
						this.LOG.WriteLine("Error creating directory: {0}", scannerDir);
					}
				}

				// Account names come from well-known SIDs, so the Everyone and Users groups are
				// found under their local, possibly translated, names.
				localName = this.UG.GetLocalName(WellKnownSidType.WorldSid);
				// The vendor folder and its scanner subfolder both get full access for Everyone
				// and Users, four grants in all.
				this.UG.GrantFullAccessToDirectory(localName, obrefenDir);

				localName = this.UG.GetLocalName(WellKnownSidType.BuiltinUsersSid);
				this.UG.GrantFullAccessToDirectory(localName, obrefenDir);

				localName = this.UG.GetLocalName(WellKnownSidType.WorldSid);
				this.UG.GrantFullAccessToDirectory(localName, scannerDir);

				localName = this.UG.GetLocalName(WellKnownSidType.BuiltinUsersSid);
				this.UG.GrantFullAccessToDirectory(localName, scannerDir);
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());

			return returnCode;
		}

		/// <summary>
		/// Updates the release version information.
		/// </summary>
		private void UpdateVersionInformation()
		{
			// Both registry writes use the same GD.Version, so the two keys agree after this step.
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());

			// Update Product version here...
			this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Obrefen\Documents On Demand\CurrentVersion\Installation", "Version", GD.Version);

			// Update installer private data...
			this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"Software\Obrefen\CalveLorInst\Installer\Private", "_version", GD.Version);

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Cleans up and finalize any needed changes.
		/// </summary>
		/// <returns>nothing or final code for exit.</returns>
		private int CleanUpAndFinalize()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			// Never changed below, so clean-up reports Success unless an exception escapes; its
			// steps log problems or add warnings instead.
			int result = StatusCode.Success;

			// Restore services to their original settings.
			foreach (string service in Constants.ServiceNames)
			{
				this.UpdateStatusDetail("--> " + service);
				// Reverses DisableServiceSaveState for each generic service, using the same
				// Constants.ServiceNames list that ShutdownServices used.
				this.EnableServiceRestoreState(service);
			}

			// Every logical drive is checked, because CopyFileAfterReboot stages files on the root
			// of whichever drive holds the destination.
			string[] drives = Directory.GetLogicalDrives();
			StringBuilder sb = null;
			// RunOnce value names get a running suffix starting at 100, so two drives give
			// RemoveInstallerTemp100 and RemoveInstallerTemp101, and neither overwrites the other.
			int counter = 100;
			foreach (string drive in drives)
			{
				// Handle anything left in holding pattern.
				if (Directory.Exists(drive + "InstallerTempMoveFiles"))
				{
					// A staging folder means some file is waiting for its boot-time move, so a
					// reboot is needed.
					this.GD.RebootRequired = true;
					// A null destination with delay-until-reboot schedules a deletion for the next
					// boot. Pending operations run in the order they were registered, so the
					// folder is handled after the file moves that empty it.
					uint move = NativeMethods.MoveFileEx(drive + "InstallerTempMoveFiles", null, NativeMethods.MOVEFILE_DELAY_UNTIL_REBOOT);
					if (0 == move)
					{
						this.LOG.WriteLine("Error: MoveFileEx() failed: {0}", drive + "InstallerTempMoveFiles");
					}
				}

				// Remove it.
				if (Directory.Exists(drive + "InstallerTemp"))
				{
					this.GD.RebootRequired = true;

					// The command runs through the command interpreter named in ComSpec; RMDIR /S
					// /Q removes a folder tree without prompting.
					sb = new StringBuilder(Environment.GetEnvironmentVariable("ComSpec"));
					sb.Append("  /C RMDIR /S /Q  ");
					sb.Append(drive + "InstallerTempMoveFiles");

					// Windows runs RunOnce commands once, at the next logon, and removes the value
					// afterwards.
					this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RemoveInstallerTemp" + counter, sb);
					counter++;
				}
			}

			// Get ORACLE HOME install dir
			string oracleHomeDir = this.IU.GetOracleInstallDirectory();
			// Database patching and default workflow creation run only when a database home
			// directory is found.
			if (!string.IsNullOrEmpty(oracleHomeDir))
			{
				// Its return value is not used; a launch failure there only logs and sets
				// RebootRequired.
				this.RunDatabasePatchScritps(oracleHomeDir);

				// Create default workflows...
				this.CreateDefaultWorkflows();
			}

			// Delete TWAIN files from the system directory
			this.RemoveTwainFilesFromSytem32();

			// Update runtime PATH with proper entries, in case user had to logon again.
			try
			{
				// The machine-level PATH is read, extended and written back; writing with
				// EnvironmentVariableTarget.Machine needs administrator rights, and any failure is
				// only logged.
				string currentSetting = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);

				if (string.IsNullOrEmpty(currentSetting))
				{
					// A missing PATH becomes empty so the appends below still work, leaving a
					// leading separator.
					currentSetting = string.Empty;
				}

				StringBuilder builder = new StringBuilder(currentSetting);
				string system32Directory = Environment.GetFolderPath(Environment.SpecialFolder.System);

				// Entries are appended whether or not they are already present; the combined
				// string goes through IU.RemoveDupPathsAndStrip before it is stored.
				builder.Append(";" + system32Directory);
				builder.Append(";" + Environment.GetEnvironmentVariable("windir"));
				builder.Append(";" + system32Directory + @"\Wbem");
				builder.Append(";" + GD.InstallDirectory);
				builder.Append(";" + GD.InstallDirectory + @"\Convert\bin");
				builder.Append(";" + GD.InstallDirectory + @"\JRE\bin");
				builder.Append(";" + GD.InstallDirectory + @"\JRE\bin\Client");
				Environment.SetEnvironmentVariable("PATH", this.IU.RemoveDupPathsAndStrip(builder.ToString(), string.Empty), EnvironmentVariableTarget.Machine);
			}
			catch (Exception mx)
			{
				this.LOG.WriteLine(mx.ToString());
			}

			// Also update Process space PATH, in case RebootRequired is not true.
			try
			{
				// The process copy of PATH is updated separately, because changing the machine
				// value does not reach this running process, while programs started later in this
				// run inherit the process value.
				string currentSetting = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);

				if (string.IsNullOrEmpty(currentSetting))
				{
					currentSetting = string.Empty;
				}

				StringBuilder builder = new StringBuilder(currentSetting);
				builder.Append(";" + GD.InstallDirectory);
				builder.Append(";" + GD.InstallDirectory + @"\Convert\bin");
				builder.Append(";" + GD.InstallDirectory + @"\JRE\bin");
				builder.Append(";" + GD.InstallDirectory + @"\JRE\bin\Client");
				Environment.SetEnvironmentVariable("PATH", this.IU.RemoveDupPathsAndStrip(builder.ToString(), string.Empty), EnvironmentVariableTarget.Process);
			}
			catch (Exception wx)
			{
				this.LOG.WriteLine("INFO: problem setting Process path.", wx.ToString());
			}

			// Grant rights to XdlAdmin account
			this.GrantXdlAdminRights();

			// Install Web Service Enhancements, if the package is present.
			string pathForEnhancementsSetupFiles = Path.Combine(GD.InstallationTempDirectory, @"Support\WebServiceEnhancements");
			// InstallWebServiceEnhancements has no try block, so an exception from starting its
			// installer escapes clean-up and the worker ends with an error.
			if (Directory.Exists(pathForEnhancementsSetupFiles))
			{
				this.InstallWebServiceEnhancements();
			}

			// Delete hotfolder script directory...
			string hotFolderScriptDir = Path.Combine(GD.InstallDirectory, @"Scripts\Hotfolder");
			if (Directory.Exists(hotFolderScriptDir))
			{
				try
				{
					// A recursive delete; any failure is swallowed, and the folder stays.
					Directory.Delete(hotFolderScriptDir, true);
				}
				catch
				{
					// Left over if not able to delete. We tried.
				}
			}

			// Launch the Express to Print template util.
			if (GD.IsAExpressConfig)
			{
				this.LOG.WriteLine("Running Express to Print template utility.");

				// For example, with install directory C:\App, the RunOnce command becomes
				// C:\App\TemplateUtil.exe followed by /action=CreateTableFile /opt=Append
				// /dir=C:\App.
				StringBuilder strParameters = new StringBuilder();
				strParameters.Append(" /action=CreateTableFile");
				strParameters.Append(" /opt=Append");
				strParameters.Append(" /dir=" + GD.InstallDirectory);

				StringBuilder strTempUtility = new StringBuilder(Path.Combine(GD.InstallDirectory, "TemplateUtil.exe"));
				strTempUtility.Append("  ");
				strTempUtility.Append(strParameters.ToString());

				// Scheduled through RunOnce instead of being run now, so the utility runs at the
				// next logon.
				this.IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "RunTemplateUtil", strTempUtility);
			}

			// Last step, rename any log files.
			this.IU.SanitizeLogFiles();

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
			return result;
		}

		/// <summary>
		/// Copies all job options files.
		/// </summary>
		private void CopyJobOptionsFiles()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());

			// Acrobat job options files.
			string jobOptionsDirectory = (string)this.IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Adobe\Acrobat Distiller\8.0", "JobOptionsFolder", string.Empty);

			// An empty result means the setting is absent; a user-facing warning is added only
			// when the configuration marks the PDF product as required, otherwise the absence is
			// just logged.
			if (string.IsNullOrEmpty(jobOptionsDirectory))
			{
				this.LOG.WriteLine("Error getting jobOptionsDirectory for Acrobat.");
				if (GD.AcrobatRequired)
				{
					this.LOG.AddWarning("Unable to located Adobe job options files.");
				}
			}
			else
			{
				this.ModifyJobOptionsDirectory(jobOptionsDirectory);
			}

			// Acrobat 9 Pro job options files.
			string otherJobOptionsDirectory = (string)this.IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Adobe\PDF Settings", string.Empty, string.Empty);
			// The second location is the default, unnamed value of its key, read by passing an
			// empty value name; when both locations are set, both are processed.
			if (string.IsNullOrEmpty(otherJobOptionsDirectory))
			{
				this.LOG.WriteLine("No entry found for alternate job Options Directory.");
			}
			else
			{
				this.ModifyJobOptionsDirectory(otherJobOptionsDirectory);
			}
		}

		/// <summary>
		/// Modifies the job options directory.
		/// </summary>
		/// <param name="jobOptionsDirectory">The job options directory.</param>
		private void ModifyJobOptionsDirectory(string jobOptionsDirectory)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.LOG.WriteLine("Job Options Directory: " + jobOptionsDirectory);

			// Only on Vista is ownership of the settings tree taken first, before access is
			// granted below.
			if (GD.OperatingSystem == GlobalData.OsProduct.Vista)
			{
				this.OverrideAdobeSecuritySettingsWindowsVista(jobOptionsDirectory);
			}

			// Administrators and Everyone get full access to the folder before any attribute
			// change or copy.
			string account = this.UG.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid);
			this.UG.GrantFullAccessToDirectory(account, jobOptionsDirectory);

			account = this.UG.GetLocalName(WellKnownSidType.WorldSid);
			this.UG.GrantFullAccessToDirectory(account, jobOptionsDirectory);

			string[] jobOptionsFiles = null;
			try
			{
				// Existing option files are reset to Normal attributes first, which clears
				// read-only; a failure on one file is logged, and the rest continue.
				jobOptionsFiles = Directory.GetFiles(jobOptionsDirectory, "*.joboptions");
				foreach (string name in jobOptionsFiles)
				{
					try
					{
						File.SetAttributes(name, FileAttributes.Normal);
					}
					catch (Exception rx)
					{
						this.LOG.WriteLine("{0} : {1}", rx.Message, name);
					}
				}
			}
			catch (Exception wx)
			{
				this.LOG.WriteLine("Directory.GetFiles(jobOptionsDirectory, '*.joboptions');");
				this.LOG.WriteLine(wx.ToString());
			}

			string[] newJobOptionsFiles = null;
			try
			{
				// The sources are the *.joboptions files that the copy step placed in the install
				// directory; a read failure leaves the array null, which counts as nothing to
				// copy.
				newJobOptionsFiles = Directory.GetFiles(GD.InstallDirectory, "*.joboptions");
			}
			catch (Exception mx)
			{
				this.LOG.WriteLine("Directory.GetFiles(GD.InstallDirectory, '*.joboptions');");
				this.LOG.WriteLine(mx.ToString());
			}

			if (newJobOptionsFiles != null && newJobOptionsFiles.Length > 0)
			{
				this.LOG.WriteLine("*** Copying Job Options Files ***");
				for (int z = 0; z < newJobOptionsFiles.Length; z++)
				{
					try
					{
						// Each array entry is replaced by its bare file name, so the same name
						// builds both the source and the destination path.
						newJobOptionsFiles[z] = Path.GetFileName(newJobOptionsFiles[z]);
						this.LOG.WriteLine("Copy: " + GD.InstallDirectory + @"\" + newJobOptionsFiles[z] + " -> " + jobOptionsDirectory + @"\" + newJobOptionsFiles[z]);
						// overwrite is false, so a file already in the target folder is kept;
						// File.Copy then throws, and the exception is only logged.
						File.Copy(GD.InstallDirectory + @"\" + newJobOptionsFiles[z], jobOptionsDirectory + @"\" + newJobOptionsFiles[z], false);
					}
					catch (Exception sx)
					{
						this.LOG.WriteLine(sx.ToString());
					}
				}

				// Attributes are reset again on the whole folder, which now includes the newly
				// copied files; this GetFiles call is not guarded, so a failure here leaves the
				// method.
				jobOptionsFiles = Directory.GetFiles(jobOptionsDirectory, "*.joboptions");
				foreach (string name in jobOptionsFiles)
				{
					try
					{
						File.SetAttributes(name, FileAttributes.Normal);
					}
					catch (Exception rx)
					{
						this.LOG.WriteLine("INFO: Problem setting file attributes: " + rx.Message);
					}
				}
			}
			else
			{
				this.LOG.WriteLine("INFO: Did not find any job option files to copy.");
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Takes ownership of the Adobe settings folder two levels above the given path,
		/// grants administrators full access and resets the file attributes.
		/// </summary>
		/// <param name="fullPath">The full path.</param>
		private void OverrideAdobeSecuritySettingsWindowsVista(string fullPath)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());

			// An empty path throws before the try, so the exception reaches the caller; both
			// callers check for an empty path first.
			if (string.IsNullOrEmpty(fullPath))
			{
				throw new ArgumentNullException("fullPath");
			}

			try
			{
				DirectoryInfo info = new DirectoryInfo(fullPath);
				// Works on the folder two levels up; for example, C:\Data\Vendor\Tool\Settings
				// gives C:\Data\Vendor. A path too short for two parents makes Parent null, and
				// the catch logs it.
				string parentDirectory = info.Parent.Parent.FullName;
				// TrimEnd drops a trailing separator so the quoted argument does not end in a
				// backslash right before its closing quote.
				string softwareAdobeDir = parentDirectory.TrimEnd(Path.DirectorySeparatorChar);

				// takeown with /A gives ownership to the Administrators group, /R recurses and /D
				// Y answers its prompts with yes; icacls then grants administrators full control
				// over the whole tree.
				this.IU.RunCommand("takeown", "/F \"" + softwareAdobeDir + "\" /A /R /D Y");
				this.IU.RunCommand("icacls", "\"" + softwareAdobeDir + "\" /grant administrators:F /T");
				this.IU.RunCommand("attrib", "+R +H \"" + softwareAdobeDir + @"\*"" /S /D");
				this.IU.RunCommand("attrib", "-R -H \"" + softwareAdobeDir + @"\*"" /S /D");
			}
			catch (Exception wx)
			{
				this.LOG.WriteLine("INFO: {0}", wx.Message);
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Modifies the indesign directory.
		/// </summary>
		private void ModifyIndesignDirectory()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());

			// The folder comes from the default value of the admin settings key; an empty value
			// means nothing is changed.
			string indesignDirectory = (string)this.IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Adobe\PDF Admin Settings", string.Empty, string.Empty);

			if (string.IsNullOrEmpty(indesignDirectory))
			{
				this.LOG.WriteLine("InDesign Directory Not Found. No Modifications made.");
			}
			else
			{
				this.LOG.WriteLine("InDesign Directory: " + indesignDirectory);

				if (GD.OperatingSystem == GlobalData.OsProduct.Vista)
				{
					this.OverrideAdobeSecuritySettingsWindowsVista(indesignDirectory);
				}

				string account = this.UG.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid);
				this.UG.GrantFullAccessToDirectory(account, indesignDirectory);

				account = this.UG.GetLocalName(WellKnownSidType.WorldSid);
				this.UG.GrantFullAccessToDirectory(account, indesignDirectory);

				string[] indesignFiles = null;
				try
				{
					// Unlike the job options folder, attributes are reset on every file in every
					// subfolder, and no files are copied here.
					indesignFiles = Directory.GetFiles(indesignDirectory, "*", SearchOption.AllDirectories);
					foreach (string name in indesignFiles)
					{
						try
						{
							File.SetAttributes(name, FileAttributes.Normal);
						}
						catch (Exception rx)
						{
							this.LOG.WriteLine("{0} : {1}", rx.Message, name);
						}
					}
				}
				catch (Exception wx)
				{
					this.LOG.WriteLine("Directory.GetFiles(indesignDirectory, '*');");
					this.LOG.WriteLine(wx.ToString());
				}
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Runs the database patch scritps.
		/// </summary>
		/// <param name="oracleHomeDir">The oracle home dir.</param>
		private int RunDatabasePatchScritps(string oracleHomeDir)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			int returnCode = StatusCode.Success;

			// The SQL output gets its own log, created with the main log's TimePrefix.
			InstallerLog SqlLog = new InstallerLog("Patch.SqlScript", LOG.TimePrefix);

			string databasePassword = "DB_PASSWORD_PLACEHOLDER";
			string patchDOD = GD.InstallDirectory + @"\Orant\dgppatch.sql";
			string patchWF = GD.InstallDirectory + @"\Orant\wfpatch.sql";
			// The wrapper script is written next to the two patch scripts and runs them in order:
			// the main patch first, then the workflow patch.
			string wrapperFile = GD.InstallDirectory + @"\Orant\runDgpPatch.sql";

			// Create the patchScript file...
			try
			{
                // Overwrites any wrapper left from an earlier run; a write failure is only logged,
                // and the launch below still happens.
                StreamWriter patchWriter = new StreamWriter(wrapperFile);
				// Output is spooled to the short form of the log path, while the PROMPT line
				// echoes the full path into the spool.
				patchWriter.WriteLine("SPOOL " + SqlLog.LogFileShortPath + ";");
				patchWriter.WriteLine("PROMPT \"SPOOL " + SqlLog.LogFilePath + ";\"");
				patchWriter.WriteLine("SET LINE 120;");
				patchWriter.WriteLine("SET PAGESIZE 160;");
				patchWriter.WriteLine("PROMPT \"Connect to docuser account...");
				// ECHO is off around CONNECT so that the connect line, which carries the password
				// through &1, is not echoed into the spool.
				patchWriter.WriteLine("SET ECHO OFF;");
				// &1 is replaced by the first argument given after the script name on the command
				// line, which is the password passed in Arguments below.
				patchWriter.WriteLine("CONNECT docuser/&1;");
				patchWriter.WriteLine("SET ECHO ON;");
				patchWriter.WriteLine("PROMPT");
				patchWriter.WriteLine("@" + patchDOD);
				patchWriter.WriteLine("PROMPT");
				patchWriter.WriteLine("@" + patchWF);
				patchWriter.WriteLine("PROMPT \"EXIT SQL.SQLCODE COMMIT;\"");
				// EXIT with SQL.SQLCODE commits and hands the last SQL error code back as the
				// process exit code.
				patchWriter.WriteLine("EXIT SQL.SQLCODE COMMIT;");
                patchWriter.Flush();
				patchWriter.Close();
			}
			catch (Exception x)
			{
				this.LOG.WriteLine(x.ToString());
			}

			// Launch it...
			try
			{
				Process sqlPlus = new Process();
				sqlPlus.StartInfo.FileName = oracleHomeDir + @"\bin\SqlPlus.exe";
				// /NOLOG starts without connecting; the script connects by itself, using the
				// password passed as its argument.
				sqlPlus.StartInfo.Arguments = " /NOLOG @\"" + wrapperFile + "\" " + databasePassword;
				sqlPlus.StartInfo.CreateNoWindow = true;
				sqlPlus.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				this.LOG.WriteLine("SQL Script log file: " + SqlLog.LogFilePath);
				this.LOG.WriteLineSecure(databasePassword, "Run script: {0} {1}", sqlPlus.StartInfo.FileName, sqlPlus.StartInfo.Arguments);
				sqlPlus.Start();
				// Waits without a limit, and the exit code is not read; only a failure to start or
				// wait counts as Failed here, and errors inside the scripts appear only in the
				// spooled log.
				sqlPlus.WaitForExit();
				sqlPlus.Close();
			}
			catch (Exception x)
			{
				this.LOG.WriteLine("Error running sql patch script");
				this.LOG.WriteLine("Exception: " + x);
				returnCode = StatusCode.Failed;
				// A launch failure also flags that a reboot is needed.
				GD.RebootRequired = true;
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
			return returnCode;
		}

		/// <summary>
		/// Installs the color ICC profiles.
		/// </summary>
		private bool InstallIccProfiles()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			// success becomes true as soon as any single profile installs; for example, three
			// profiles with one installed still return true.
			bool success = false;

			// Look in first source...
			string iccFilesDir = string.Empty;
			string[] iccFiles = new string[0];
			try
			{
				iccFilesDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"Adobe\Color\Profiles");
				// *.ic? picks up profile files such as .icc and .icm, in all subfolders.
				iccFiles = Directory.GetFiles(iccFilesDir, "*.ic?", SearchOption.AllDirectories);
			}
			catch (Exception mx)
			{
				this.LOG.WriteLine("INFO: Problem locating ICC Profiles in: {0}", iccFilesDir);
				this.LOG.WriteLine(mx.ToString());
			}

			// Try alternate location
			if (iccFiles.Length < 1)
			{
				// The fallback is the ICCProfiles folder in the install directory, filled by the
				// copy step earlier; it is tried only when the first source gave no files or
				// failed.
				this.LOG.WriteLine("ICC Profiles not found, trying alternate location.");
				try
				{
					iccFilesDir = Path.Combine(GD.InstallDirectory, "ICCProfiles");
					iccFiles = Directory.GetFiles(iccFilesDir, "*.ic?", SearchOption.AllDirectories);
				}
				catch (Exception mx)
				{
					this.LOG.WriteLine("INFO: Problem locating alternate ICC Profiles in: {0}", iccFilesDir);
					this.LOG.WriteLine(mx.ToString());
				}
			}

			if (iccFiles.Length > 0)
			{
				uint maxPath = 512;
				StringBuilder profileDirectory = new StringBuilder(string.Empty, (int)maxPath);
				try
				{
					NativeMethods.GetColorDirectory(null, profileDirectory, ref maxPath);
				}
				catch (Exception wx)
				{
					this.LOG.WriteLine("INFOR: " + wx.ToString());
					// After a failure the folder name is empty, so Path.Combine below yields bare
					// file names, which resolve against the working directory.
					profileDirectory = new StringBuilder(string.Empty);
				}

				foreach (string iccProfile in iccFiles)
				{
					try
					{
						// In case Acrobat puts zero length files into the system folder. After install of new one.
						try
						{
							File.SetAttributes(iccProfile, FileAttributes.Normal);
						}
						catch
						{
						}

						// Delete here, in case the file dates are newer and the next command will not install the profile!
						string destFile = Path.Combine(profileDirectory.ToString(), Path.GetFileName(iccProfile));
						// Uninstall is asked to delete the file too (true); if the file is still
						// there afterwards, it is deleted directly.
						if (File.Exists(destFile))
						{
							try
							{
								File.SetAttributes(destFile, FileAttributes.Normal);
							}
							catch
							{
							}

							try
							{
								NativeMethods.UninstallColorProfile(null, destFile, true);

								if (File.Exists(destFile))
								{
									File.Delete(destFile);
								}
							}
							catch (Exception mx)
							{
								this.LOG.WriteLine("INFO: " + mx.ToString());
							}
						}

						try
						{
							bool result = NativeMethods.InstallColorProfile(null, iccProfile);
							// Read straight after the call, before logging can replace the
							// thread's last error.
							int lastError = Marshal.GetLastWin32Error();

							if (result)
							{
								this.LOG.WriteLine("Installed profile: {0}", iccProfile);
								success = true;
							}
							else
							{
								this.LOG.WriteLine("Failed to install profile {0}, System return code = {1}", iccProfile, lastError);
							}
						}
						catch (Exception x)
						{
							this.LOG.WriteLine("ERROR Installing Profile: " + iccProfile);
							this.LOG.WriteLine(x.ToString());
						}
					}
					catch
					{
						// Intentionally left blank...
					}
				}
			}
			else
			{
				this.LOG.WriteLine("No profiles installed. Unable to locate ICC Profiles.");
			}

			// A warning is added only when the configuration marks the PDF product as required;
			// otherwise a total failure is just logged and returned as false.
			if (!success && GD.AcrobatRequired)
			{
				this.LOG.AddWarning(Resources.IDS_INSTALL_WARNING_ICC);
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
			// A false return makes CopyPatchFiles show a warning box; it does not fail the patch.
			return success;
		}

		/// <summary>
		/// Update the Common Printer Support.
		/// </summary>
		/// <returns>Always returns zero, intead we log a warning if something minor happens.</returns>
		private int UpdateCommonPrinterSupport()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());

			// CPA step, only if included.
			string cpaPath = Path.Combine(GD.SupportDirectory, @"CommonPrinter\CPA_install.exe");
			// Each installer runs only if its executable is present in the support folder, and the
			// two are independent of each other.
			if (File.Exists(cpaPath))
			{
				StringBuilder cpaParams = new StringBuilder("-i silent");
				// For example, with log name L the arguments become -i silent
				// -DUSER_INSTALL_DIR="<dir>" -DINSTALL_LOG_DESTINATION="<logs>"
				// -DINSTALL_LOG_NAME=L -DSECURE=FALSE outside Process Manager configurations.
				cpaParams.Append(" -DUSER_INSTALL_DIR=\"" + GD.CPAdminInstallDirectory + "\"");
				cpaParams.Append(" -DINSTALL_LOG_DESTINATION=\"" + GD.LogsDirectory + "\"");

				cpaParams.Append(" -DINSTALL_LOG_NAME=" + this.LOG.CreateALogName("CPA"));
				if (GD.IsAProcessManagerConfig)
				{
					// SECURE is TRUE only for the Process Manager configuration.
					cpaParams.Append(" -DSECURE=TRUE");
				}
				else
				{
					cpaParams.Append(" -DSECURE=FALSE");
				}

				try
				{
					// A non-zero exit and a thrown exception each add a different warning; neither
					// changes the Success return.
					if (IU.RunCommand(cpaPath, cpaParams.ToString()) != 0)
					{
						this.LOG.AddWarning(InstallerSupport.RM.GetString("IDS_WARNING_1602"));
					}
				}
				catch
				{
					this.LOG.AddWarning(InstallerSupport.RM.GetString("IDS_WARNING_1604"));
				}
			}

			// CPS step
			string cpsPath = Path.Combine(GD.SupportDirectory, @"CommonPrinter\CPS_install.exe");
			if (File.Exists(cpsPath))
			{
				StringBuilder cpsParams = new StringBuilder("-i silent");
				cpsParams.Append(" -DUSER_INSTALL_DIR=\"" + GD.CPStatusInstallDirectory + "\"");
				cpsParams.Append(" -DINSTALL_LOG_DESTINATION=\"" + GD.LogsDirectory + "\"");

				cpsParams.Append(" -DINSTALL_LOG_NAME=" + this.LOG.CreateALogName("CPS"));

				try
				{
					// Unlike the first installer, both failure paths here add the same warning
					// text.
					if (IU.RunCommand(cpsPath, cpsParams.ToString()) != 0)
					{
						this.LOG.AddWarning(InstallerSupport.RM.GetString("IDS_WARNING_1603"));
					}
				}
				catch
				{
					this.LOG.AddWarning(InstallerSupport.RM.GetString("IDS_WARNING_1603"));
				}
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
			return StatusCode.Success;
		}

		/// <summary>
		/// Copy localized files...
		/// </summary>
		private void CopyLocalizedFiles()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());

			// Copy over localized files for CalveLor...
			this.UpdateStatus(Resources.IDS_STATUS_COPY_LOCALIZED_FILES);
			this.UpdateStatusDetail(string.Empty);

			// The source is Resources\<language> under the installation source; for example,
			// ResourceLanguage fr gives Resources\fr.
			string localizedFilesDirectory = Path.Combine(GD.InstallationSourceDirectory, @"Resources\" + GD.ResourceLanguage);

			if (Directory.Exists(localizedFilesDirectory))
			{
				// RecursiveResources walks the whole language folder, the help subfolder included,
				// before the vignettes are handled.
				this.RecursiveResources(localizedFilesDirectory);
			}

			// Vignettes are copied only for the Express configuration, and only the .wmv files at
			// the top of help, overwriting existing ones.
			string vigSrcDirectory = Path.Combine(localizedFilesDirectory, "help");
			if (GD.IsAExpressConfig && Directory.Exists(vigSrcDirectory))
			{
				this.LOG.WriteLine("Copying Express to Print vignettes.");

				try
				{
					string vigDestDirectory = Path.Combine(GD.InstallDirectory, "help");
					if (!Directory.Exists(vigDestDirectory))
					{
						Directory.CreateDirectory(vigDestDirectory);
					}

					FileInfo[] vigs = new DirectoryInfo(vigSrcDirectory).GetFiles("*.wmv", SearchOption.TopDirectoryOnly);

					foreach (FileInfo vig in vigs)
					{
						try
						{
							File.Copy(vig.FullName, Path.Combine(vigDestDirectory, vig.Name), true);
						}
						catch (Exception x)
						{
							this.LOG.WriteLine("INFO Error copying vignette: {0}", vig.Name);
							this.LOG.WriteLine(x.ToString());
						}
					}
				}
				catch (Exception x)
				{
					this.LOG.WriteLine("INFO: Error while copying vignettes");
					this.LOG.WriteLine(x.ToString());
				}
			}

			// Copy over FX localized files for CalveLor...
			this.UpdateStatus(Resources.IDS_STATUS_COPY_FXLOCALIZED_FILES);
			this.UpdateStatusDetail(string.Empty);
			// FX files use a parallel ResourcesFX\<language> folder.
			localizedFilesDirectory = Path.Combine(GD.InstallationSourceDirectory, @"ResourcesFX\" + GD.ResourceLanguage);

			if (Directory.Exists(localizedFilesDirectory))
			{
				this.LOG.WriteLine("Copying FX localized files.");

				// Copy AllCfg files...
				this.IU.CopyDirectoryTree(Path.Combine(localizedFilesDirectory, @"AllCfg"), GD.InstallDirectory);

				// Copy the matching set per install mode...
				if (GD.IsAMakeReadyConfig)
				{
					// Exactly one configuration set is copied after AllCfg, and the else-if order
					// decides when several flags are set; for example, a MakeReady configuration
					// that is also Process Manager gets only the Makeready set.
					this.IU.CopyDirectoryTree(Path.Combine(localizedFilesDirectory, @"Makeready"), GD.InstallDirectory);
				}
				else if (GD.IsAProcessManagerConfig)
				{
					this.IU.CopyDirectoryTree(Path.Combine(localizedFilesDirectory, @"ProcessManager"), GD.InstallDirectory);
				}
				else if (GD.IsAWebConfig)
				{
					this.IU.CopyDirectoryTree(Path.Combine(localizedFilesDirectory, @"WebServices"), GD.InstallDirectory);
				}
				else if (GD.IsAPrintManagerAppConfig)
				{
					this.IU.CopyDirectoryTree(Path.Combine(localizedFilesDirectory, @"PrintManagerApp"), GD.InstallDirectory);
				}
				else if (GD.IsAPrintManagerConfig)
				{
					this.IU.CopyDirectoryTree(Path.Combine(localizedFilesDirectory, @"PrintManager"), GD.InstallDirectory);
				}
				else if (GD.IsAExpressConfig)
				{
					this.IU.CopyDirectoryTree(Path.Combine(localizedFilesDirectory, @"Express"), GD.InstallDirectory);
				}
				else if (GD.IsAStandaloneRemoteClientConfig)
				{
					this.IU.CopyDirectoryTree(Path.Combine(localizedFilesDirectory, @"RemoteClients"), GD.InstallDirectory);
				}
				else if (GD.IsAStandaloneRmsConfig)
				{
					this.IU.CopyDirectoryTree(Path.Combine(localizedFilesDirectory, @"RmsServer"), GD.InstallDirectory);
				}
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Adds a file to CalveLor folder and then to the gac cache.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		private void AddFileToGac(string fileName)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.LOG.WriteLine("Adding {0} to the GAC.", fileName);

			System.EnterpriseServices.Internal.Publish publish = new System.EnterpriseServices.Internal.Publish();

			try
			{
				// Removal is by simple name without extension and may fail when the assembly is
				// not in the cache; that failure is expected and only logged.
				publish.GacRemove(Path.GetFileNameWithoutExtension(fileName));
				this.LOG.WriteLine("GacRemove success: {0}", Path.GetFileNameWithoutExtension(fileName));
			}
			catch (Exception wx)
			{
				this.LOG.WriteLine("FYI: GacRemove exception: {0}", wx.Message);
			}

			// The file is copied into the install directory first and installed into the cache
			// from there.
			string gacFileName = GD.InstallDirectory + "\\" + Path.GetFileName(fileName);

			try
			{
				File.Copy(fileName, gacFileName, true);

				publish.GacInstall(gacFileName);
				this.LOG.WriteLine("GacInstall success: " + gacFileName);
			}
			catch (Exception rx)
			{
				this.LOG.WriteLine("ERROR during GacInstall() GAC file: {0}", gacFileName);
				this.LOG.WriteLine("Exception Message: " + rx.Message);
				this.LOG.WriteLine(rx.ToString());
			}

			try
			{
				// RegisterAssembly registers the copy for COM; it runs even if the cache install
				// failed.
				publish.RegisterAssembly(gacFileName);
				this.LOG.WriteLine("RegisterAssembly success: " + gacFileName);
			}
			catch (Exception sx)
			{
				this.LOG.WriteLine("ERROR during RegisterAssembly() GAC file: " + gacFileName);
				this.LOG.WriteLine("Exception Message: " + sx.Message);
				this.LOG.WriteLine(sx.ToString());
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Recursively copies the localized resource strring dll's.
		/// </summary>
		/// <param name="currentDirectory">The current directory.</param>
		private void RecursiveResources(string currentDirectory)
		{
			// One progress step per directory visited, this one included.
			this.ProgressBarStep();
			this.LOG.WriteLine(string.Empty);
			this.LOG.WriteLine("Resource Directory: " + currentDirectory);

			// Make surce they are in the right directories...
			string[] files;
			try
			{
				files = Directory.GetFiles(currentDirectory);
				string file = string.Empty;
				string fileName = string.Empty;
				string culture = string.Empty;
				// The web part file is handled separately below, because it lives in the WebPart
				// subfolder rather than the install directory root.
				const string webPartName = "Obrefen.CalveLor.SPWebPart.dwp";
				for (int index = 0; index < files.Length; index++)
				{
					try
					{
						file = Path.GetFileName(files[index]);
						fileName = string.Empty;

						this.LOG.WriteLine("Resource File: {0}", file);

						// Hanlde resource dll's in culture sub-directories...
						if (file.IndexOf(".resources.dll", 0, StringComparison.OrdinalIgnoreCase) >= 0)
						{
							// Resource DLLs go to a culture folder named after their source
							// folder.
							this.UpdateStatusDetail(file);
							// A resource DLL is copied when its English counterpart exists under
							// InstallDirectory\En; for example, ...\de\App.resources.dll goes to
							// InstallDirectory\de\App.resources.dll if En\App.resources.dll is
							// present.
							if (File.Exists(Path.Combine(Path.Combine(GD.InstallDirectory, "En"), file)))
							{
								culture = Path.GetFileName(Path.GetDirectoryName(files[index]));
								this.ForceFileCopy(files[index], Path.Combine(Path.Combine(GD.InstallDirectory, culture), file));
							}
							else if (file.IndexOf("InstallerSupport.resources", 0, StringComparison.OrdinalIgnoreCase) >= 0 || file.IndexOf("InstSupCS.resources", 0, StringComparison.OrdinalIgnoreCase) >= 0)
							{
								// The installer support resources are copied even without an
								// English counterpart.
								culture = Path.GetFileName(Path.GetDirectoryName(files[index]));
								this.ForceFileCopy(files[index], Path.Combine(Path.Combine(GD.InstallDirectory, culture), file));
							}
						}
						else
						{
							// Other files only replace files already in the install directory
							// root; no new files are added, apart from the web part file.
							fileName = Path.Combine(GD.InstallDirectory, file);
							if (File.Exists(fileName))
							{
								this.ForceFileCopy(files[index], fileName);
							}
							else if (file.Equals(webPartName, StringComparison.OrdinalIgnoreCase))
							{
								fileName = Path.Combine(Path.Combine(GD.InstallDirectory, @"WebPart"), file);
								if (File.Exists(fileName))
								{
									this.ForceFileCopy(files[index], fileName);
								}
							}
						}
					}
					catch (Exception x)
					{
						this.LOG.WriteLine("Error copying localized resource: " + file);
						this.LOG.WriteLine(x.ToString());
					}

					// This check sits outside the copy's try, so a matching file is added to the
					// cache even if its copy failed.
					if (file.ToUpperInvariant().Contains("RMS.STRINGMANAGER"))
					{
						this.AddFileToGac(files[index]);
					}
				}
			}
			catch (Exception rx)
			{
				this.LOG.WriteLine(rx.ToString());
			}

			// Recurse on all subdirectories...
			try
			{
				// Subdirectories are processed after all the files of this one, depth first; an
				// error listing them is logged and stops the descent from this directory.
				string[] directories = Directory.GetDirectories(currentDirectory);
				foreach (string directory in directories)
				{
					this.RecursiveResources(directory);
				}
			}
			catch (Exception mx)
			{
				this.LOG.WriteLine(mx.ToString());
			}
		}

		/// <summary>
		/// Forces the file copy.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="destination">The destination.</param>
		private void ForceFileCopy(string source, string destination)
		{
			this.LOG.WriteLine("--Force Copy {0} --> {1}", source, destination);

			try
			{
				// Each of the three steps has its own try, so a failure in one is logged and the
				// next is still attempted.
				Directory.CreateDirectory(Path.GetDirectoryName(destination));
			}
			catch (Exception dx)
			{
				this.LOG.WriteLine("--Error Creating Directory: {0} : {1}", dx.Message, destination);
			}

			try
			{
				// Clears read-only on the destination so the overwrite can succeed; when the file
				// does not exist yet, this throws and is only logged.
				File.SetAttributes(destination, FileAttributes.Normal);
			}
			catch (Exception ax)
			{
				this.LOG.WriteLine("--Error Setting Attributes: {0} : {1}", ax.Message, destination);
			}

			try
			{
				// Overwrite is true; a locked destination is only logged, not deferred to reboot
				// as it is in CopyTree.
				File.Copy(source, destination, true);
			}
			catch (Exception cx)
			{
				this.LOG.WriteLine("--Error Copying File: {0} : {1}", cx.Message, destination);
			}
		}

		/// <summary>
		/// Copies a directory tree.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="copyOnlyExistingFiles">if set to <c>true</c> [copy only existing files].</param>
		/// <returns>true on success</returns>
		private bool CopyDirectoryTree(string source, string destination, bool copyOnlyExistingFiles)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.LOG.WriteLine("Source dir: " + source);
			this.LOG.WriteLine("Destination: " + destination);

			// A thin wrapper that logs the endpoints around the recursive CopyTree.
			bool bresult = this.CopyTree(source, destination, copyOnlyExistingFiles);

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
			return bresult;
		}

		/// <summary>
		/// Copies a directory tree. Recursive
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="copyOnlyExistingFiles">if set to <c>true</c> [copy only existing files].</param>
		/// <returns>true on success</returns>
		private bool CopyTree(string source, string destination, bool copyOnlyExistingFiles)
		{
			bool returnResult = true;

			string[] sourceFiles;

			// A trailing separator is added so names can be appended by concatenation; for
			// example, C:\App becomes C:\App\, and x.dll maps to C:\App\x.dll. An empty
			// destination makes this index throw.
			if (destination[destination.Length - 1] != Path.DirectorySeparatorChar)
			{
				destination += Path.DirectorySeparatorChar;
			}

			if (!Directory.Exists(destination))
			{
				// Created even in copy-only-existing mode, so empty matching folders can appear;
				// this call is not guarded, so a failure propagates up to the worker.
				Directory.CreateDirectory(destination);
			}

			try
			{
				sourceFiles = Directory.GetFileSystemEntries(source);
			}
			catch (Exception rx)
			{
				this.LOG.WriteLine("ERROR in file copy source. ");
				this.LOG.WriteLine("Exception Message: " + rx.Message);
				this.LOG.WriteLine(rx.ToString());
				// An unreadable source aborts only this directory level, which returns false.
				return false;
			}

			// Copy source files (not directories) to destination...
			foreach (string file in sourceFiles)
			{
				// Subdirectories recurse with the same mode into the destination folder of the
				// same name.
				if (Directory.Exists(file))
				{
					returnResult = this.CopyTree(file, destination + Path.GetFileName(file), copyOnlyExistingFiles);
				}
				else
				{
					try
					{
						if (File.Exists(destination + Path.GetFileName(file)))
						{
							// Clears read-only on an existing destination so the overwrite below
							// can succeed.
							File.SetAttributes(destination + Path.GetFileName(file), FileAttributes.Normal);
						}

						if (copyOnlyExistingFiles)
						{
							// In copy-only-existing mode, a source file with no counterpart in the
							// destination is skipped silently.
							if (File.Exists(destination + Path.GetFileName(file)))
							{
								this.LOG.WriteLine("Copy existing file: " + file);
								File.Copy(file, destination + Path.GetFileName(file), true);
							}
						}
						else
						{
							this.LOG.WriteLine("Copy new file: " + file);
							File.Copy(file, destination + Path.GetFileName(file), true);
						}
					}
					catch (Exception rx)
					{
						this.LOG.WriteLine("INFO: " + rx.Message);
						// Any copy failure, such as a file held open by a running program, hands
						// the file to CopyFileAfterReboot, which stages it for replacement at the
						// next boot.
						this.CopyFileAfterReboot(file, destination + Path.GetFileName(file));
					}
				}
			}

			return returnResult;
		}

		/// <summary>
		/// Modifies a file to be copied to a new location after a reboot.
		/// </summary>
		/// <param name="sourceFileName">Name of the source file.</param>
		/// <param name="destinationFileName">Name of the destination file.</param>
		private void CopyFileAfterReboot(string sourceFileName, string destinationFileName)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.LOG.WriteLine("Scheduling file for copy after reboot: " + Path.GetFileName(sourceFileName));

			// Staging happens on the root of the destination's own drive, so D:\App\x.dll stages
			// as D:\InstallerTempMoveFiles\x.dll and the boot-time move stays on one volume.
			string tempPath = Path.GetPathRoot(destinationFileName) + "InstallerTempMoveFiles";
			if (!Directory.Exists(tempPath))
			{
				Directory.CreateDirectory(tempPath);
			}

			tempPath += @"\";
			// Not guarded; if this copy fails, the exception leaves CopyTree's catch and
			// propagates up to the worker.
			File.Copy(sourceFileName, tempPath + Path.GetFileName(sourceFileName), true);

			// REPLACE_EXISTING with DELAY_UNTIL_REBOOT records the move for the next boot and
			// overwrites the locked file at that time; a zero return means it was not recorded,
			// and that is only logged.
			if (NativeMethods.MoveFileEx(tempPath + Path.GetFileName(sourceFileName), destinationFileName, NativeMethods.MOVEFILE_REPLACE_EXISTING | NativeMethods.MOVEFILE_DELAY_UNTIL_REBOOT) == 0)
			{
				this.LOG.WriteLine("Error: MoveFileEx() failed: {0}", tempPath + Path.GetFileName(sourceFileName));
			}

			// Set even when scheduling failed; CleanUpAndFinalize later schedules removal of the
			// staging folder.
			GD.RebootRequired = true;

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Removes TWAIN file from system32.
		/// </summary>
		private void RemoveTwainFilesFromSytem32()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			// Four fixed file names are removed from the system folder.
			string[] files =
			{
				"twain_32.dll",
				"twain.dll",
				"twunk_16.exe",
				"twunk_32.exe"
			};

			string fileName = string.Empty;
			foreach (string file in files)
			{
				try
				{
					// Each file is deleted now when possible; a failure, such as the file being in
					// use, schedules its deletion for the next boot instead.
					fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), file);
					if (File.Exists(fileName))
					{
						File.Delete(fileName);
					}
				}
				catch (Exception x)
				{
					this.LOG.WriteLine(x.ToString());
					// A null destination with DELAY_UNTIL_REBOOT schedules the delete; this path
					// does not set RebootRequired.
					uint move = NativeMethods.MoveFileEx(fileName, null, NativeMethods.MOVEFILE_DELAY_UNTIL_REBOOT);
					if (0 == move)
					{
						this.LOG.WriteLine("Error: MoveFileEx() failed: {0}", fileName);
					}
				}
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Grants the Xdl admin account the needed rights.
		/// </summary>
		private void GrantXdlAdminRights()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.UpdateStatus(Resources.IDS_GRANT_XDLADMIN_RIGHTS);
			// The bar is reset to 500 units because each right's wait loop steps it every 3
			// seconds.
			this.ProgressBarReset(500);

			// Nothing is granted when the account does not exist; only a log line is written.
			if (this.UG.UserExists(GD.XdlAdminAccountName))
			{
				// The Administrators group is looked up by SID, so its local, possibly translated,
				// name is used.
				this.UG.AddUserToLocalGroup(GD.XdlAdminAccountName, this.UG.GetLocalName(WellKnownSidType.BuiltinAdministratorsSid));
				// Each right in Constants.XdlAdminRights is granted by a separate NtRights.exe
				// run.
				foreach (string right in Constants.XdlAdminRights)
				{
					this.GrantRight(GD.XdlAdminAccountName, right);
				}
			}
			else
			{
				this.LOG.WriteLine("User does not exits: " + GD.XdlAdminAccountName);
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Grants the right.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="right">The right.</param>
		private void GrantRight(string user, string right)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.LOG.WriteLine("   User: {0}, Right: {1}", user, right);
			this.UpdateStatusDetail(user + ": " + right);

			try
			{
				Process rights = new Process();
				// The tool is taken from the install subfolder next to the running executable, not
				// from the install directory.
				rights.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"install\NtRights.exe");
				// For example, right R and user U give the arguments +r R -u U.
				rights.StartInfo.Arguments = "+r " + right + " -u " + user;
				rights.StartInfo.CreateNoWindow = true;
				rights.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				this.LOG.WriteLine("Running: " + rights.StartInfo.FileName + " " + rights.StartInfo.Arguments);
				rights.Start();

				// Polls every 3 seconds so the bar keeps moving; there is no time limit.
				while (!rights.WaitForExit(3000))
				{
					this.ProgressBarStep();
				}

				// The exit code is only logged; a non-zero code adds no warning, while an
				// exception does.
				int result = rights.ExitCode;
				rights.Close();
				this.LOG.WriteLine("   Result: " + result.ToString(CultureInfo.InvariantCulture));
			}
			catch (Exception ex)
			{
				this.LOG.WriteLine("Exception granting privileges: " + ex.ToString());

				StringBuilder message = new StringBuilder();
				message.AppendFormat("Problem granting {0} rights: {1}: {2}", user, right, ex.Message);
				this.LOG.AddWarning(message.ToString());
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Updates the global assembly cache from the files we have.
		/// </summary>
		/// <param name="gacFilesDir">The gac files dir.</param>
		private void UpdateGlobalAssemblyCache(string gacFilesDir)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			// Every entry in the folder, file or directory, is treated as an assembly; the listing
			// is not guarded, so a failure propagates.
			string[] versionFiles = Directory.GetFileSystemEntries(gacFilesDir);
			System.EnterpriseServices.Internal.Publish publish = new System.EnterpriseServices.Internal.Publish();
			string gacFileName;
			string version;
			foreach (string versionFile in versionFiles)
			{
				// Copy the assembly into the install directory first...
				gacFileName = Path.Combine(GD.InstallDirectory, Path.GetFileName(versionFile));

				try
				{
					// The cache operations below use the copy in the install directory; a failed
					// copy is logged, and the steps continue with whatever file is already there.
					File.Copy(versionFile, gacFileName, true);
					this.LOG.WriteLine("File copied: {0} -> {1}", versionFile, gacFileName);
				}
				catch (Exception cx)
				{
					this.LOG.WriteLine("Error: File copy failed. " + cx.Message);
				}

				// Reads the version without running the assembly's code; this call is not guarded,
				// so a file that is not a loadable assembly stops the method with an exception
				// that ends the worker.
				version = Assembly.ReflectionOnlyLoadFrom(gacFileName).GetName().Version.ToString();
				// Matching traced references are cleared before GacRemove, using the name without
				// extension and the version just read.
				this.RemoveTracedRefereceCounts(Path.GetFileNameWithoutExtension(gacFileName), version);

				try
				{
					// Removing and then installing replaces any cached copy; each of the three
					// operations has its own try, and a failure is only logged.
					publish.GacRemove(gacFileName);
					this.LOG.WriteLine("Gac Remove: " + gacFileName);
				}
				catch (Exception rx)
				{
					this.LOG.WriteLine("ERROR during Global Assembly Cache remove: " + gacFileName);
					this.LOG.WriteLine("Exception Message: " + rx.Message);
					this.LOG.WriteLine(rx.ToString());
				}

				try
				{
					publish.GacInstall(gacFileName);
					this.LOG.WriteLine("Gac Install: " + gacFileName);
				}
				catch (Exception mx)
				{
					this.LOG.WriteLine("ERROR during Global Assembly Cache install: " + gacFileName);
					this.LOG.WriteLine("Exception Message: " + mx.Message);
					this.LOG.WriteLine(mx.ToString());
				}

				try
				{
					publish.RegisterAssembly(gacFileName);
					this.LOG.WriteLine("RegisterAssembly: " + gacFileName);
				}
				catch (Exception sx)
				{
					this.LOG.WriteLine("ERROR during RegisterAssembly() Gac file: " + gacFileName);
					this.LOG.WriteLine("Exception Message: " + sx.Message);
					this.LOG.WriteLine(sx.ToString());
				}
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Removes the traced refereerance counts.
		/// </summary>
		/// <param name="assemblyName">Name of the assembly.</param>
		/// <param name="assemblyVersion">The assembly version.</param>
		private void RemoveTracedRefereceCounts(string assemblyName, string assemblyVersion)
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.LOG.WriteLine("  Name: {0}", assemblyName);
			this.LOG.WriteLine("  Version: {0}", assemblyVersion);

			string assemblyStart = assemblyName + ",Version=\"" + assemblyVersion;

			RegistryKey key = null;
			string[] valueNames = null;

			// Local machine...
			try
			{
				this.LOG.WriteLine(@"Searching registry: [HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Installer\Assemblies\Global]");
				// OpenSubKey returns null when the key is missing; GetValueNames then throws, the
				// catch logs it, and valueNames stays null.
				key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Installer\Assemblies\Global");
				valueNames = key.GetValueNames();
			}
			catch (Exception mx)
			{
				this.LOG.WriteLine("Info: Unable to obtain list of assembly traced reference values for local machine.");
				this.LOG.WriteLine(mx.ToString());
			}
			finally
			{
				if (key != null)
				{
					key.Close();
				}
			}

			this.LOG.WriteLine("Checking values for starts with: {0}", assemblyStart);
			if (valueNames != null)
			{
				foreach (string name in valueNames)
				{
					if (name.StartsWith(assemblyStart, StringComparison.OrdinalIgnoreCase))
					{
						// Deletion goes through IU rather than through the key opened above, which
						// was opened read-only and is already closed.
						this.IU.RegistryDeleteValue(InstallerUtils.HKey.LocalMachine, @"SOFTWARE\Classes\Installer\Assemblies\Global", name);
					}
				}
			}

			// Current user...
			try
			{
				this.LOG.WriteLine(@"Searching registry: [HKEY_CURRENT_USER\Software\Microsoft\Installer\Assemblies\Global]");
				// The same search, in the current user's installer assembly list.
				key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Installer\Assemblies\Global");
				valueNames = key.GetValueNames();
			}
			catch (Exception mx)
			{
				this.LOG.WriteLine("Info: Unable to obtain list of assembly traced reference values for current user.");
				this.LOG.WriteLine(mx.ToString());
			}
			finally
			{
				if (key != null)
				{
					key.Close();
				}
			}

			this.LOG.WriteLine("Checking values for starts with: {0}", assemblyStart);
			if (valueNames != null)
			{
				foreach (string valueName in valueNames)
				{
					if (valueName.StartsWith(assemblyStart, StringComparison.OrdinalIgnoreCase))
					{
						this.IU.RegistryDeleteValue(InstallerUtils.HKey.CurrentUser, @"Software\Microsoft\Installer\Assemblies\Global", valueName);
					}
				}
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Registers the and install all.
		/// </summary>
		public void RegisterAndInstallAll()
		{
			// Runs up to six external steps in a fixed order: register COM objects, Auth -remove,
			// RemoveServer.vbs, register again, Auth -install, then the PDF workflow script. Each
			// step has its own try, so a failure is logged and the next step still runs.
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			string logFileShortPath = null;
			Process command = null;

			// First round...
			logFileShortPath = this.LOG.CreateALogName("ComRegPC1");
			try
			{
				command = new Process();
				command.StartInfo.FileName = "CMD.EXE";
				command.StartInfo.Arguments = "/C \"" + GD.InstallDirectory + "\\RegisterAllComObjects.bat\"";
				// The batch output is appended to its own log file, which the finally block merges
				// into the main log under ComRegPC1 even when the run failed.
				command.StartInfo.Arguments += " >> " + logFileShortPath;
				command.StartInfo.WorkingDirectory = GD.InstallDirectory;
				command.StartInfo.UseShellExecute = false;
				command.StartInfo.CreateNoWindow = true;
				command.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				this.LOG.WriteLine("Running: " + command.StartInfo.FileName + " " + command.StartInfo.Arguments);
				command.Start();

				// Polls every 3 seconds so the bar keeps moving; none of these waits has a time
				// limit, and exit codes are not checked.
				while (!command.WaitForExit(3000))
				{
					this.ProgressBarStep();
				}
			}
			catch (Exception wx)
			{
				this.LOG.WriteLine("Exception running process: " + wx.ToString());
			}
			finally
			{
				if (command != null)
				{
					command.Close();
				}

				this.LOG.MergeFile("ComRegPC1", logFileShortPath, true);
			}

			// Intermediate Auth command, if present...
			try
			{
				// Skipped without error when Auth.exe is not in the install directory.
				if (File.Exists(Path.Combine(GD.InstallDirectory, "Auth.exe")))
				{
					command = new Process();
					command.StartInfo.FileName = "CMD.EXE";
					command.StartInfo.Arguments = "/C \"" + GD.InstallDirectory + "\\Auth.exe\" -remove";
					command.StartInfo.UseShellExecute = false;
					command.StartInfo.WorkingDirectory = GD.InstallDirectory;
					command.StartInfo.CreateNoWindow = true;
					command.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					this.LOG.WriteLine("Running: " + command.StartInfo.FileName + " " + command.StartInfo.Arguments);
					command.Start();

					while (!command.WaitForExit(3000))
					{
						this.ProgressBarStep();
					}
				}
			}
			catch (Exception rx)
			{
				this.LOG.WriteLine("Exception running process: " + rx.ToString());
			}
			finally
			{
				if (command != null)
				{
					command.Close();
				}
			}

			// Second round...
			try
			{
				command = new Process();
				command.StartInfo.FileName = "CMD.EXE";
				// cmd /C removes the first and last quote when the command holds more than two,
				// leaving CScript.exe with the quoted script path and the quoted install directory
				// as its argument.
				command.StartInfo.Arguments = "/C \"CScript.exe ";
				command.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\\RemoveServer.vbs\" ";
				command.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\"\"";
				command.StartInfo.UseShellExecute = false;
				command.StartInfo.CreateNoWindow = true;
				command.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				this.LOG.WriteLine("Running: " + command.StartInfo.FileName + " " + command.StartInfo.Arguments);
				command.Start();

				while (!command.WaitForExit(3000))
				{
					this.ProgressBarStep();
				}
			}
			catch (Exception sx)
			{
				this.LOG.WriteLine("Exception running process: " + sx.ToString());
			}
			finally
			{
				if (command != null)
				{
					command.Close();
				}
			}

			// Final round...
			logFileShortPath = this.LOG.CreateALogName("ComRegPC2");
			try
			{
				command = new Process();
				command.StartInfo.FileName = "CMD.EXE";
				// The second registration pass uses the same batch file as the first and is logged
				// separately as ComRegPC2.
				command.StartInfo.Arguments = "/C \"" + GD.InstallDirectory + "\\RegisterAllComObjects.bat\"";
				command.StartInfo.Arguments += " >> " + logFileShortPath;
				command.StartInfo.WorkingDirectory = GD.InstallDirectory;
				command.StartInfo.UseShellExecute = false;
				command.StartInfo.CreateNoWindow = true;
				command.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				this.LOG.WriteLine("Running: " + command.StartInfo.FileName + " " + command.StartInfo.Arguments);
				command.Start();

				while (!command.WaitForExit(3000))
				{
					this.ProgressBarStep();
				}
			}
			catch (Exception fx)
			{
				this.LOG.WriteLine("Exception running process:");
				this.LOG.WriteLine(fx.ToString());
			}
			finally
			{
				if (command != null)
				{
					command.Close();
				}

				this.LOG.MergeFile("ComRegPC2", logFileShortPath, true);
			}

			// Final Auth command...
			try
			{
				if (File.Exists(Path.Combine(GD.InstallDirectory, "Auth.exe")))
				{
					command = new Process();
					command.StartInfo.FileName = "CMD.EXE";
					command.StartInfo.Arguments = "/C \"" + GD.InstallDirectory + "\\Auth.exe\" -install";
					command.StartInfo.UseShellExecute = false;
					command.StartInfo.WorkingDirectory = GD.InstallDirectory;
					command.StartInfo.CreateNoWindow = true;
					command.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					this.LOG.WriteLine("Running: " + command.StartInfo.FileName + " " + command.StartInfo.Arguments);
					command.Start();

					while (!command.WaitForExit(3000))
					{
						this.ProgressBarStep();
					}
				}
			}
			catch (Exception cx)
			{
				this.LOG.WriteLine("Exception running process: " + cx.ToString());
			}
			finally
			{
				if (command != null)
				{
					command.Close();
				}
			}

			// Run the PDF workflow setup script
			try
			{
				// Only the Process Manager and Express configurations run the PDF workflow script,
				// and Express uses the EZ variant.
				if (GD.IsAProcessManagerConfig || GD.IsAExpressConfig)
				{
					string account = string.Empty;
					string password = string.Empty;

					// Account and password are read by reference; only the password is passed on
					// the command line below.
					this.UG.GetXdlAdminAccountInformation(ref account, ref password);

					this.LOG.WriteLine("Running SetupPDFWF.vbs ...");
					command = new Process();
					command.StartInfo.FileName = "CMD.EXE";
					command.StartInfo.Arguments = "/C \"CScript.exe ";

					if (GD.IsAExpressConfig)
					{
						command.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\\SetupPDFWFEZ.vbs\" ";
					}
					else
					{
						command.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\\SetupPDFWF.vbs\" ";
					}

					command.StartInfo.Arguments += "\"" + GD.InstallDirectory + "\" ";
					command.StartInfo.Arguments += password + "\"";
					command.StartInfo.UseShellExecute = false;
					command.StartInfo.CreateNoWindow = true;
					command.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					this.LOG.WriteLineSecure(GD.XdlAdminAccountPassword, "Running: " + command.StartInfo.FileName + " " + command.StartInfo.Arguments);
					command.Start();

					while (!command.WaitForExit(3000))
					{
						this.ProgressBarStep();
					}

					command.Close();
				}
			}
			catch (Exception gx)
			{
				this.LOG.WriteLine("Exception running process: " + gx.ToString());
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Installs the web service enhancements, if package is present only
		/// </summary>
		private void InstallWebServiceEnhancements()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.UpdateStatus(Resources.IDS_INSTALL_WSE);
			this.UpdateStatusDetail(string.Empty);
			// The bar is reset to 500 units for the 3-second polling below.
			this.ProgressBarReset(500);

			this.LOG.WriteLine("Installing WebServiceEnhancements");

			Process servicesInstaller = new Process();
			servicesInstaller.StartInfo.FileName = "MsiExec.exe";
			servicesInstaller.StartInfo.Arguments = "/I \"" + Path.Combine(GD.SupportDirectory, @"WebServiceEnhancements");
			// /qb! shows a basic progress window without a Cancel button.
			servicesInstaller.StartInfo.Arguments += @"\Microsoft WSE 3.0 Runtime.msi"" /qb!";
			servicesInstaller.StartInfo.UseShellExecute = false;
			servicesInstaller.StartInfo.WorkingDirectory = Path.Combine(GD.SupportDirectory, "WebServiceEnhancements");
			servicesInstaller.StartInfo.CreateNoWindow = true;
			servicesInstaller.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

			this.LOG.WriteLine("Running: " + servicesInstaller.StartInfo.FileName + " " + servicesInstaller.StartInfo.Arguments);
			// Start and the wait are not guarded, so an exception from Start propagates to
			// CleanUpAndFinalize and ends the worker with an error.
			servicesInstaller.Start();

			while (!servicesInstaller.WaitForExit(3000))
			{
				this.ProgressBarStep();
			}

			// The exit code is not read, so the package's result is not checked.
			servicesInstaller.Close();
			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}

		/// <summary>
		/// Create default workflows
		/// </summary>
		private void CreateDefaultWorkflows()
		{
			this.LOG.TraceEnter(MethodInfo.GetCurrentMethod());
			this.UpdateStatus(InstallerSupport.RM.GetString("IDS_WFUTIL"));
			this.ProgressBarReset(500);

			this.LOG.WriteLine("***  Initialize Database  ***");

			this.UpdateStatus(InstallerSupport.RM.GetString("IDS_WFUTIL"));

			// The service named WFDBServer is started before the utility runs, and the fixed
			// 60-second sleep below gives it time to come up.
			bool serviceStarted = this.IU.StartService("WFDBServer");

			// Wait for database to start...(1 minute)
			Thread.Sleep(60000);

			// Server service was possibly started, but 'operation in progress' so run again, as needed...
			if (!serviceStarted)
			{
				// A false first result can mean a start still in progress, so the start is tried
				// once more after the wait; the second result is not checked.
				this.IU.StartService("WFDBServer");
			}

			Process wfUtil = new Process();

			try
			{
				// Separate log for the workflow utility output...
				InstallerLog wfUtilLog = new InstallerLog("WfUtil", this.LOG.TimePrefix);
				this.LOG.WriteLine("Logging for WFUtil.exe is in: {0}", Path.GetFileName(wfUtilLog.LogFilePath));

				// Run WFUtil.exe /CreateDefaultWorkflows...
				wfUtil.StartInfo.FileName = "CMD.EXE";
				// cmd /C strips the outer pair of quotes, leaving the quoted WFUtil.exe path, its
				// switch and the redirect into the separate log.
				wfUtil.StartInfo.Arguments = "/C \"\"" + GD.InstallDirectory + "\\WFUtil.exe\"";
				wfUtil.StartInfo.Arguments += " /CreateDefaultWorkflows";
				wfUtil.StartInfo.Arguments += " >> " + wfUtilLog.LogFileShortPath + "\"";
				wfUtil.StartInfo.UseShellExecute = false;
				wfUtil.StartInfo.WorkingDirectory = GD.InstallDirectory;
				wfUtil.StartInfo.CreateNoWindow = true;
				wfUtil.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				this.LOG.WriteLine("Launching: " + wfUtil.StartInfo.FileName + " " + wfUtil.StartInfo.Arguments);
				wfUtil.Start();

				while (!wfUtil.WaitForExit(3000))
				{
					this.ProgressBarStep();
				}

				int exitCode = wfUtil.ExitCode;
				wfUtil.Close();
				this.LOG.WriteLine("Returned: " + exitCode.ToString(CultureInfo.InvariantCulture));

				// A non-zero exit adds one warning and logs two manual recovery commands: /init
				// first, then /CreateDefaultWorkflows on its own.
				if (exitCode != 0)
				{
					// Warn and give manual recovery instructions.
					this.LOG.AddWarning(InstallerSupport.RM.GetString("IDS_WARNING_2000"));
					this.LOG.LogWarning("After reboot, try running: {0}", GD.InstallDirectory + "\\WFUtil.exe /init");
					this.LOG.LogWarning("If that fails, try just creating the default workflows by running: {0}", GD.InstallDirectory + "\\WFUtil.exe /CreateDefaultWorkflows");
				}
			}
			catch (Exception wx)
			{
				// An exception here is only logged, and no warning is added.
				this.LOG.WriteLine("Exception initializing database: " + wx.ToString());
			}
			finally
			{
				if (wfUtil != null)
				{
					wfUtil.Close();
				}
			}

			this.LOG.TraceExit(MethodInfo.GetCurrentMethod());
		}
	}
}
