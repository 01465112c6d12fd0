/*
 * Entry point of an installer that lets only one copy run on the machine, requires administrator
 * rights, then picks install or uninstall mode from the command line. Once past those checks it
 * builds shared static services (log, utilities, user-group helper) that other code reaches
 * through static properties. It loads global settings and shows the controller form. A finally
 * block then resets the zone-check environment variable and clears the temporary and staging
 * directories.
 */
using System;
using System.Security.Principal;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;

using Obrefen.CalveLor.Installer.Support;

namespace Obrefen.CalveLor.Installer
{
    /// <summary>
    /// Holds the shared services as static state; they stay null until Main creates them, so
    /// readers must not touch them before startup reaches that point.
    /// </summary>
    public sealed class Program
    {
        static InstallerLog _instLog = null;
        static InstallerUtils _instUtils = null;
        static UserGroup _userGroup = null;
        static ResourceManager _rm = null;

        /// <summary>
        /// Private constructor: the class is only used through its static members.
        /// </summary>
        Program()
        {

        }

        public static InstallerLog LOG
        {
            get
            {
                return _instLog;
            }
        }

        public static InstallerUtils IU
        {
            get
            {
                return _instUtils;
            }
        }

        public static UserGroup UG
        {
            get
            {
                return _userGroup;
            }
        }

        public static ResourceManager RM
        {
            get
            {
                return _rm;
            }
        }

        [STAThread]
        static void Main(string[] args)
        {
            Mutex mainMutex = null;
            bool zoneCheckSet = false;

            do
            {
                try
                {
                    // Loaded first because every error message box below reads its text from RM.
                    _rm = new ResourceManager("Obrefen.CalveLor.Installer.Properties.Resources", Assembly.GetExecutingAssembly());

                    bool issoleInstance = false;
                    // The "Global\" prefix makes the name visible across all sessions on the
                    // machine; issoleInstance is false when another process already owns a mutex
                    // with this name.
                    mainMutex = new Mutex(false, "Global\\CalveLorInstallerRunning", out issoleInstance);
                    if (!issoleInstance)
                    {
                        MessageBox.Show(RM.GetString("IDS_ALREADYRUNNING"),
                                            InstallerSupport.RM.GetString("IDS_INSTALLER_NAME"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                        return ;
                    }

                    WindowsIdentity identity = WindowsIdentity.GetCurrent();
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        MessageBox.Show(RM.GetString("IDS_INT_NOT_ADMINISTRATOR"),
                                        InstallerSupport.RM.GetString("IDS_INSTALLER_NAME"),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                        return ;
                    }

                    // Start from the enum's zero value; both branches below replace it.
                    GlobalData.InstallMode installMode = 0;
                    // Case-insensitive search of the whole command line, and any position after
                    // the first character counts: "setup.exe /Uninstall" gives Uninstall mode and
                    // a log named "Remove".
                    if (Environment.CommandLine.IndexOf("uninstall", StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        _instLog = new InstallerLog("Remove");
                        installMode = GlobalData.InstallMode.Uninstall ;
                    }
                    else
                    {
                        _instLog = new InstallerLog("Install");
                        installMode =  GlobalData.InstallMode.Install ;
                    }
                    // Order matters: UserGroup takes both the log and the utilities object, so
                    // those must exist first.
                    _instUtils = new InstallerUtils(_instLog);
                    _userGroup = new UserGroup(_instLog, _instUtils);

                    //write out some information in the log file
                    LOG.LogSystemInfo();
                    LOG.LogDriveInfo();
                    LOG.LogNetworkInfo();
                    LOG.LogEnvironmentVariables();
                    LOG.RegistryDump();

                    //Parameter process
                    GlobalData.Instance.RestoreFromXml(_instLog);
                    // Assigned after RestoreFromXml, so the mode chosen from the command line is
                    // not overwritten by the restored settings.
                    GlobalData.Instance.InstallationMode = installMode;
                    IU.ParseCommandLine(args);
                    IU.ReadControllerIni();

                    //set local machine to allow server over network
                    System.Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "1", EnvironmentVariableTarget.Machine);
                    // Set just after the machine-wide write, so if that write throws, the finally
                    // block leaves all three scopes untouched.
                    zoneCheckSet = true;
                    //set user to allow server over network
                    System.Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "1", EnvironmentVariableTarget.User);
                    //set current process to allow server over network
                    System.Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "1", EnvironmentVariableTarget.Process);

                    //Create form controller
                    ControllerSheet controllerForm = new ControllerSheet();
                    Application.EnableVisualStyles();
                    Application.DoEvents();
                    // Blocks until the controller form closes; the exit line is logged only after
                    // a normal close.
                    Application.Run(controllerForm);

                    LOG.WriteLine("Exiting...");
                }
                catch (System.Security.SecurityException exSec)
                {
                    // Checked before the general Exception handler, so security failures get their
                    // own message and log entry.
                    MessageBox.Show(RM.GetString("IDS_OVER_NETWORK_ERROR"),
                                        InstallerSupport.RM.GetString("IDS_INSTALLER_NAME"),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                    if (LOG != null)
                    {
                        LOG.WriteLine("Error during startup.");
                        LOG.WriteLine(exSec.Message);
                        LOG.WriteLine(exSec.ToString());
                    }
                    return ;
                }
                catch (System.UnauthorizedAccessException)
                {
                    // Shows a message but writes nothing to the log.
                    MessageBox.Show("\n" + RM.GetString("IDS_INIT_ADMINISTRATOR_FAIL") + "\n\n",
                                        InstallerSupport.RM.GetString("IDS_INSTALLER_NAME"),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                    return ;
                }
                catch (Exception exception)
                {
                    MessageBox.Show(RM.GetString("IDS_FATAL_ERROR") + "\n" + exception.Message,
                                        InstallerSupport.RM.GetString("IDS_INSTALLER_NAME"),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                    if (LOG != null)
                    {
                        LOG.WriteLine("Error during startup.");
                        LOG.WriteLine(exception.Message);
                        LOG.WriteLine(exception.ToString());
                    }
                    return ;
                }
                finally
                {
                    //delete the ALL_OVER_NETWORK setting
                    if (zoneCheckSet)
                    {
                        System.Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "", EnvironmentVariableTarget.Machine);
                        System.Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "", EnvironmentVariableTarget.User);
                        System.Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "", EnvironmentVariableTarget.Process);
                    }

                    // Both are null when startup returned before creating them (another instance
                    // running, or no administrator rights), so cleanup is skipped in that case.
                    if (LOG != null && IU != null)
                    {
                        //attempt to delete temp directory, otherwise schedule on reboot
                        try
                        {
                            LOG.WriteLine("INFO: Deleting file in {0}...", GlobalData.Instance.InstallationTempDirectory);

                            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(GlobalData.Instance.InstallationTempDirectory);
                            // Collects files in all subdirectories; each is deleted on its own so
                            // one locked file does not stop the rest.
                            System.IO.FileInfo[] files = dir.GetFiles("*.*", System.IO.SearchOption.AllDirectories);
                            foreach (System.IO.FileInfo file in files)
                            {
                                try
                                {
                                    System.IO.File.Delete(file.FullName);
                                }
                                catch (Exception exception)
                                {
                                    //can't delete them
                                    LOG.WriteLine(exception.Message);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            //can't delete the directory
                            LOG.WriteLine(exception.Message);
                        }

                        // Runs whether or not the direct deletion above succeeded, and also covers
                        // the staging area, which the loop above does not touch.
                        IU.RemoveDirectoryTimeDelayed(GlobalData.Instance.InstallationTempDirectory);
                        IU.RemoveDirectoryTimeDelayed(GlobalData.Instance.StagingArea);
                    }
                }
            } while (false);

            // Keeps the mutex reachable until this point on the normal path, so the garbage
            // collector does not free it while the form is still open.
            GC.KeepAlive(mainMutex);

            // Only reached when the try block finished normally, because every catch and early
            // check returns from Main, so LOG is set here.
            LOG.WriteLine("Finish, Done, Exit Now, Bye Bye!");
        }
    }

}
