/*
 * A wizard page lets the user choose the product install folder and a separate administration
 * folder, keeps both in the shared GlobalData singleton, and on Next checks them before the wizard
 * moves on. SetActive fills the labels from GD and Load sets the localized texts, while the two
 * Change buttons loop on a folder dialog until a path is accepted or the dialog is cancelled. On
 * Next the two folders must differ, then ComputeDiskSpaceRequirements sets four megabyte totals
 * from GD options and EnoughFreeSpace charges them against the free space of each fixed drive.
 * EnoughFreeSpace may also move GD.StagingArea to another drive, and any failed check cancels the
 * page change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
    /// Provide the user with a file browser to browse to select a destination folder
    /// for installation. The path that is chosen will display in the window behind
    /// the browsing window.

  public partial class DestinationFolder : WizardBannerPage
    {
        #region Private Fields
        /// <summary>
        /// Megabyte requirements that ComputeDiskSpaceRequirements rebuilds on every Next: fixed is
        /// charged to the drive of GD.FixedDirectory, temp to the drive of %temp% and configuration
        /// to the install drive, while staging may go to whichever drive has room.
        /// </summary>
        private long diskSpaceFixed;
        private long diskSpaceStaging;
        private long diskSpaceTemp;
        private long diskSpaceConfiguration;

        /// <summary>
        /// Shared helpers come from Program, and GD is the singleton state that this page reads and
        /// writes for the rest of the wizard.
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private readonly ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;

        /// <summary>
        /// A fixed en-US format makes the log read the same on any machine; "N" gives two decimals
        /// with commas, so 1234.5 prints as "1,234.50".
        /// </summary>
        private NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
        #endregion

        public DestinationFolder() {
            InitializeComponent();
        }

        #region Private Event Methods
        private void changeButton_Click(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            LOG.WriteLine("Destination Directory: {0}", GD.InstallDirectory);

            try
            {
                // The dialog opens at the root of the current install folder, for example "C:\"
                // for "C:\A\B".
                folderBrowserDialog1.SelectedPath = Path.GetPathRoot(GD.InstallDirectory);
                folderBrowserDialog1.Description = RM.GetString("IDS_DESTINATION_BROWSE");

                bool askAgain = true;
                string dir = string.Empty;
                // The loop ends when a path is accepted or the dialog is cancelled, and a cancel
                // leaves GD.InstallDirectory unchanged.
                while (askAgain && folderBrowserDialog1.ShowDialog(this) != DialogResult.Cancel)
                {
                    dir = folderBrowserDialog1.SelectedPath;
                    // A path that IU.IsGoodDrive rejects shows an error and leaves askAgain true,
                    // so the dialog opens again.
                    if(!IU.IsGoodDrive(dir))
                    {
                        MessageBox.Show(this, RM.GetString("IDS_DESTINATION_NOT_VALID"), GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        askAgain = true;
                    }
                    // Check if root folder is selected
                    else if (Path.GetPathRoot(dir).Equals(dir))
                    {
                        // A bare root gets the default path with its first three characters
                        // dropped, which assumes the default starts with a root such as "C:\";
                        // picking "D:\" with the default "C:\X\Y" gives "D:\X\Y". This branch runs
                        // no space or character check on the combined path, and its root test is
                        // case-sensitive.
                        dir = Path.Combine(dir, GD.FirstDefaultPath.Substring(3));
                        askAgain = false;
                        GD.InstallDirectory = dir;
                        selectedInstallDirectory.Text = GD.InstallDirectory;
                    }
                    else if(HasSpaceOrNonAsciiCharacter(dir))
                    {
                            MessageBox.Show(this, RM.GetString("IDS_DESTINATION_PATH_ERROR"), GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            askAgain = true;
                    }
                    else
                    {
                        askAgain = false;
                        GD.InstallDirectory = dir;
                        selectedInstallDirectory.Text = GD.InstallDirectory;
                        LOG.WriteLine("New Directory: {0}", GD.InstallDirectory);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception puts the install folder back to GD.FirstDefaultPath and updates
                // the label to match.
                LOG.WriteLine("INFO: Exception changing the destination folder: {0}", ex.ToString());
                GD.InstallDirectory = GD.FirstDefaultPath;
                selectedInstallDirectory.Text = GD.InstallDirectory;
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Determines if the destination contains a char outside the range of 33-255
        /// (32-255 when spaces are allowed in the path)
        /// </summary>
        /// <param name="destination">the path to check</param>
        /// <returns>true, if the destination contains a special characters</returns>
        private bool HasSpaceOrNonAsciiCharacter(String destination)
        {
            // The check rejects control characters and anything above 255, and it rejects the
            // space too unless controller.ini next to the running assembly sets AllowSpaceInPath
            // to true in the controller section. For example, "C:\Program Files" fails by default
            // because the space (32) is below 33, while 'é' (233) passes; an empty string returns
            // false.
            bool retVal = false;
            char leftBound = (char)33;
            String profileEntry = IU.ReadPrivateProfileString("controller", "AllowSpaceInPath", "false", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\controller.ini");
            if (profileEntry.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                leftBound = (char)32;
            }
            foreach (char ch in destination)
            {
                if (leftBound > ch || ch > (char)255)
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        private void DestinationFolder_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // verify the Install to directory does not equal the Admin directory
            if (GD.InstallDirectory.Equals(GD.CPAdminInstallDirectory, StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(this, RM.GetString("IDS_CPA_CALVELOR_SAME"), GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                e.Cancel = true;
                return;
            }
            else if (EnoughFreeSpace() == true)
            {
                // EnoughFreeSpace shows its own messages and may already have changed
                // GD.StagingArea, so this handler only logs the folder or sets e.Cancel.
                LOG.WriteLine("Install Directory: " + GD.InstallDirectory);

                // remove previous staging area from disk
                if (Directory.Exists(GD.StagingArea))
                {
                    // This deletes the directory at GD.StagingArea as EnoughFreeSpace has just set
                    // it, so the install starts without leftover staging content.
                    IU.RemoveDirectoryTree(GD.StagingArea);
                }
            }
            else
            {
                e.Cancel = true;
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        private bool EnoughFreeSpace()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            bool retValue = true;
            string drive = string.Empty;
            double available = 0.0;
            // The totals are rebuilt on each call because other pages can change the GD options
            // between visits.
            ComputeDiskSpaceRequirements();

            // make up local disk list
            DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();
            // Keys are drive roots such as "C:\" and values are free megabytes, AvailableFreeSpace
            // divided by Constants.Megabyte.
            Dictionary<string, double> driveList = new Dictionary<string, double>();

            foreach (DriveInfo d in allDrives)
            {
                // Only fixed drives are listed, so a folder on another drive type finds no entry
                // and its requirement is not subtracted.
                if (d.DriveType == DriveType.Fixed)
                {
                        drive = d.RootDirectory.Root.ToString();
                        available = ((double)d.AvailableFreeSpace) / Constants.Megabyte;
                        driveList.Add(drive, available);
                        LOG.WriteLine("Drive: {0} Available: {1,14} MB", drive, available.ToString("N", nfi));
                }
            }

            LOG.WriteLine("");
            drive = Path.GetPathRoot(GD.FixedDirectory);
            if (driveList.TryGetValue(drive, out available))
            {
                // Each requirement is subtracted from the entry for the drive holding its folder,
                // and charges add up when folders share a drive. With 5,000 MB free on C:, fixed
                // 400, temp 250 and configuration 300 all on C:, the entry drops to 4,050 MB, and
                // it drops by Constants.DSCpaCps more if the administration folder is also on C:.
                driveList[drive] = available - diskSpaceFixed;
                LOG.WriteLine("Fixed:  {0} Remaining: {1,14} MB", drive, available.ToString("N", nfi));
            }
            // Common Printing Administration always have 50 MB required
            drive = Path.GetPathRoot(GD.CPAdminInstallDirectory);
            if (driveList.TryGetValue(drive, out available))
            {
                driveList[drive] = available - Constants.DSCpaCps;
                LOG.WriteLine("CpaCps: {0} Remaining: {1,14} MB", drive, available.ToString("N", nfi));
            }

            drive = Path.GetPathRoot(Environment.GetEnvironmentVariable("temp"));
            if (driveList.TryGetValue(drive, out available))
            {
                driveList[drive] = available - diskSpaceTemp;
                LOG.WriteLine("Temp:   {0} Remaining: {1,14} MB", drive, available.ToString("N", nfi));
            }

            drive = Path.GetPathRoot(GD.InstallDirectory);
            if (driveList.TryGetValue(drive, out available))
            {
                driveList[drive] = available - diskSpaceConfiguration;
                LOG.WriteLine("Config: {0} Remaining: {1,14} MB", drive, available.ToString("N", nfi));
            }

            // need to see if any drive has required space
            drive = null;
            foreach (KeyValuePair<string, double> pair in driveList)
            {
                // The first entry the enumeration yields with more than the staging requirement
                // strictly left is picked; with a staging need of 0, any drive with a positive
                // remainder qualifies.
                if (pair.Value > diskSpaceStaging)
                {
                    drive = pair.Key;
                    break;
                }
            }

            // if drive is still null, then prompt disk full and cancel setup
            if (string.IsNullOrEmpty(drive))
            {
                MessageBox.Show(this, RM.GetString("IDS_DISK_FULL_GENERAL"), GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                retValue = false;
                LOG.WriteLine("INFO: Not enough space for staging area.");
            }
            // subtract space and change the staging directory
            else
            {
                available = driveList[drive];
                // The staging need is charged to the chosen drive, so the checks below see the
                // space left after staging.
                driveList[drive] = available - diskSpaceStaging;

                // change the staging directory to meet user's requirement
                GD.StagingArea = Path.Combine(drive, Path.GetFileNameWithoutExtension(GD.StagingArea));
                LOG.WriteLine("Staging:{0} Remaining: {1,14} MB", drive, available.ToString("N", nfi));
            }

            // Check if the destination don't have enough space to install the product at all
            LOG.WriteLine("");
            drive = Path.GetPathRoot(GD.InstallDirectory);
            // The install drive must keep at least 200 MB after all charges, and a failure here,
            // like a staging failure, skips the per-drive check below, so only one of those two
            // drive messages can appear.
            if (driveList.TryGetValue(drive, out available) && available < 200)
            {
                MessageBox.Show(this, RM.GetString("IDS_DISK_FULL_DESTINATION"), GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                retValue = false;
                // will not check other drives
            }
            if (retValue)
            {
                // need to check whether every drive has at least 100 MB
                drive = null;
                LOG.WriteLine("Checking all disk for enough space...");
                foreach (KeyValuePair<string, double> pair in driveList)
                {
                    LOG.WriteLine("Drive = {0}, Remaining = {1,14} MB", pair.Key, pair.Value.ToString("N", nfi));
                    // Every listed fixed drive must keep 100 MB, even one that carries no
                    // requirement, and the first drive below that limit is named in the message
                    // and ends the check.
                    if (pair.Value < 100)
                    {
                        MessageBox.Show(this, RM.GetString("IDS_DISK_FULL_GENERAL") + "\n\n Disk = " + pair.Key,
                                        GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        retValue = false;
                        break;
                    }
                }
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return retValue;
        }

        private void DestinationFolder_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // There is no Back button
            this.SetWizardButtons(WizardButtons.Next | WizardButtons.Cancel);
            selectedInstallDirectory.Text = GD.InstallDirectory;
            cpaInstallDirectory.Text = GD.CPAdminInstallDirectory;

            // If an upgrade then disable because its already set
            if (GD.InstallationMode == GlobalData.InstallMode.Upgrade || GD.InstallationMode == GlobalData.InstallMode.Reinstall)
            {
                // Upgrade and Reinstall keep the existing install folder, so only the
                // administration folder stays editable.
                groupBox1.Enabled = false;
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Each call starts from base values and adds per-option amounts. Fixed, staging and
        /// configuration are sums, but temp uses Math.Max, so it holds the largest single need:
        /// Acrobat plus a service pack gives 300 MB, not 600.
        /// </summary>
        private void ComputeDiskSpaceRequirements()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // initial disk space requirements in megabytes
            diskSpaceFixed = Constants.DSInstaller;
            diskSpaceStaging = 0;
            diskSpaceConfiguration = 0;
            diskSpaceTemp = 250;

            // Base Clean Install echo disk space requirements
            if (GD.InstallationMode == GlobalData.InstallMode.Install)
            {
                // Only a clean Install adds a product-type amount, and in this chain the first
                // matching configuration flag wins.
                if (GD.IsAProcessManagerConfig)
                {
                    diskSpaceConfiguration += Constants.DSProcessManager;
                }
                else if (GD.IsAMakeReadyConfig)
                {
                    diskSpaceConfiguration += Constants.DSMakeReady;
                }
                else if (GD.IsAWebConfig)
                {
                    diskSpaceConfiguration += Constants.DSWebServices;
                }
                else if (GD.IsAExpressConfig)
                {
                    diskSpaceConfiguration += Constants.DSExpress;
                }
                else if (GD.IsAStandaloneRemoteClientConfig)
                {
                    diskSpaceConfiguration += Constants.DSRemoteClients;
                }
                else if (GD.IsAPrintManagerAppConfig || GD.IsAPrintManagerConfig)
                {
                    diskSpaceConfiguration += Constants.DSPrintManagerApp;
                }
                else if (GD.IsAStandaloneRmsConfig)
                {
                    diskSpaceConfiguration += Constants.DSRMSServer;
                }
            }
            // other disk space requirements
            if ((GD.DatabaseConfigurationMode != GlobalData.DatabaseConfigMode.None) &&
                (GD.DatabaseConfigurationMode == GlobalData.DatabaseConfigMode.NewInstall))
            {
                // The first half of the condition is implied by the second, so this block runs
                // only for a NewInstall database.
                diskSpaceFixed += Constants.DSOraFixed;
                diskSpaceStaging += Constants.DSOraStaging;
                diskSpaceConfiguration += Constants.DSOraInstall;
                diskSpaceTemp = Math.Max(diskSpaceTemp, Constants.DSOraTemp);
            }
            if (GD.CmsConfiguration == GlobalData.CMSConfig.Server)
            {
                diskSpaceFixed += Constants.DSSqlExpress;
                // A CMS server adds the SQL Express constant plus another 600 MB to the fixed
                // drive.
                diskSpaceFixed += 600;
                diskSpaceTemp = Math.Max(diskSpaceTemp, 300);
            }
            if (GD.ScannerSelection.Type == GlobalData.ScannerType.FireStar112 ||
                GD.ScannerSelection.Type == GlobalData.ScannerType.FireStar16)
            {
                diskSpaceFixed += Constants.DSScannerOption;
                diskSpaceTemp = Math.Max(diskSpaceTemp, 150);
            }
            if (GD.InstallAcrobat)
            {
                diskSpaceFixed += Constants.DSAcrobat;
                diskSpaceStaging += Constants.DSAcrobatStaging;
                diskSpaceTemp = Math.Max(diskSpaceTemp, 300);
            }
            if (GD.InstallWindowsServicePack)
            {
                diskSpaceFixed += Constants.DSWindowsSP;
                diskSpaceStaging += Constants.DSWindowsSP;
                diskSpaceTemp = Math.Max(diskSpaceTemp, 300);
            }

            // write it out
            LOG.WriteLine("Required Fixed:  {0,9} MB", diskSpaceFixed.ToString("N",nfi));
            LOG.WriteLine("Required Temp:   {0,9} MB", diskSpaceTemp.ToString("N",nfi));
            LOG.WriteLine("Required Stage:  {0,9} MB", diskSpaceStaging.ToString("N",nfi));
            LOG.WriteLine("Required Config: {0,9} MB", diskSpaceConfiguration.ToString("N",nfi));

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void DestinationFolder_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // e.Cancel takes whatever IU.ConfirmCancelEvent returns.
            e.Cancel = IU.ConfirmCancelEvent();

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        /// <summary>
        /// Unlike the install folder, the administration folder gets no space or character check,
        /// its root test ignores case, and an exception is only logged without resetting
        /// GD.CPAdminInstallDirectory.
        /// </summary>
        private void changeButtonCpa_Click(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            LOG.WriteLine("Destination Directory: {0}", GD.CPAdminInstallDirectory);

            try
            {
                folderBrowserDialog1.SelectedPath = Path.GetPathRoot(GD.CPAdminInstallDirectory);
                folderBrowserDialog1.Description = RM.GetString("IDS_DESTINATION_BROWSE");

                bool askAgain = true;
                string dir = string.Empty;
                while (askAgain && folderBrowserDialog1.ShowDialog(this) != DialogResult.Cancel)
                {
                    dir = folderBrowserDialog1.SelectedPath;
                    if (!IU.IsGoodDrive(dir))
                    {
                        MessageBox.Show(this, RM.GetString("IDS_DESTINATION_NOT_VALID"), GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        askAgain = true;
                    }
                    // Check if root folder is selected
                    else if (string.Compare(Path.GetPathRoot(dir), dir, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        askAgain = false;
                        // A bare root gets a fixed subfolder, so "E:\" becomes "E:\Obrefen\Common
                        // Printer Administration".
                        dir = Path.Combine(dir, "Obrefen\\Common Printer Administration");
                        askAgain = false;
                        GD.CPAdminInstallDirectory     = dir;
                        cpaInstallDirectory.Text = GD.CPAdminInstallDirectory;
                    }
                    else
                    {
                        askAgain = false;
                        GD.CPAdminInstallDirectory = dir;
                        cpaInstallDirectory.Text = GD.CPAdminInstallDirectory;
                        LOG.WriteLine("New Directory: {0}", GD.CPAdminInstallDirectory);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("INFO: Exception changing the destination folder: {0}", ex.ToString());
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void DestinationFolder_Load(object sender, EventArgs e)
        {
            Banner.Title   = RM.GetString("IDS_DESTINATION_TITLE");
            Banner.Subtitle   = RM.GetString("IDS_DESTINATION_SUBTITLE");
            groupBox1.Text = RM.GetString("IDS_DESTINATION_GB_FOLDER");
            groupBox3.Text = RM.GetString("IDS_DESTINATION_GB_CPA");
            changeButton.Text = RM.GetString("IDS_BUTTON_CHANGE");
            changeButtonCpa.Text = RM.GetString("IDS_BUTTON_CHANGE_CPA");

            // The group is hidden, but GD.CPAdminInstallDirectory is still compared on Next, and
            // EnoughFreeSpace still charges Constants.DSCpaCps to its drive.
            if (GD.IsAStandaloneRmsConfig)
            {
                // for standalone install don't show the CPA
                groupBox3.Enabled = false;
                groupBox3.Hide();
            }
        }
    }
}
