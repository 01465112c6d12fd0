/*
 * Starts the patch tool, which allows only one running instance (enforced with a named mutex) and
 * requires an administrator. Main builds the shared log, utilities and user-group objects that the
 * static properties expose. It then logs system details and makes sure the controller XML
 * configuration exists, rebuilding it from the newest install log that holds configuration lines
 * when the file is missing. Next it loads that configuration, sets SEE_MASK_NOZONECHECKS at
 * machine, user and process scope, and runs the PatchToolSheet form. The finally block clears that
 * variable again once the form closes or startup fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;

using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.PatchTool.Properties;

namespace Obrefen.CalveLor.Installer.PatchTool
{
    /// <summary>
    /// Static-only holder of the shared services; the private constructor prevents instances, and
    /// every member is reached through the class.
    /// </summary>
    public sealed class Program
    {
        // ---- Private data members

        static InstallerLog _instLog = null;
        static InstallerUtils _instUtils = null;
        static UserGroup _userGroup = null;

        
        // ---- Private construction for singleton

        private Program()
        {
        }

        // ---- Singleton item accessor properties

        /// <summary>
        /// Installer Log Access
        /// </summary>
        /// <value>The log.</value>
        public static InstallerLog Log
        {
            // Returns null until Main has created the log, so code running before that point must
            // not rely on it.
            get { return _instLog; }
        }

        /// <summary>
        /// Installer Utils Access
        /// </summary>
        /// <value>The IU.</value>
        public static InstallerUtils IU
        {
            get { return _instUtils; }
        }

        /// <summary>
        /// Userst Group Management Access
        /// </summary>
        /// <value>The UG.</value>
        public static UserGroup UG
        {
            get { return _userGroup; }
        }


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool createdNew = false;
            bool zoneCheckSet = false;
            Mutex installRunningMutex = null;

            try
            {

                // The named mutex enforces one running instance; createdNew is true only for the
                // process that created it, and the finally block relies on that flag.
                installRunningMutex = new Mutex(false, "CalveLorInstallerRunning", out createdNew);
                if (!createdNew)
                {
                    MessageBox.Show(Resources.IDS_ALREADYRUNNING, Resources.IDS_PATCH_TOOL, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Compose for Global log
                _instLog = new InstallerLog("Patch");
                // Construction order matters: the utilities take the log, and the user group takes
                // both the log and the utilities.
                _instUtils = new InstallerUtils(_instLog);
                _userGroup = new UserGroup(_instLog, _instUtils);

                // if the user is not admin then return an error.
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                // A non-administrator is stopped here, before any logging of machine details or
                // any change to configuration or environment variables.
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    MessageBox.Show(Resources.IDS_INT_NOT_ADMINISTRATOR, Resources.IDS_PATCH_TOOL,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _instLog.WriteLine("----- Current User Is Not Administrator -----");
                    return;
                }

                Log.LogSystemInfo();
                Log.LogDriveInfo();
                Log.LogNetworkInfo();
                Log.LogRegionCultureInfo();
                Log.LogEnvironmentVariables();

                // These diagnostic dumps run before the configuration check, so the log records
                // the machine state even if recovery later fails.
                Log.RegistryDump();

                // Check for configuration File existence
                if (File.Exists(GlobalData.Instance.ControllerXmlFile))
                {
                    Log.WriteLine("Whoo Hoo :-) Controller Configuration File is present.");
                }
                else
                {
                    Log.WriteLine("Dang It :-(  Need to recover controller configuration.");
                    // Returns an empty string when no log qualifies, which
                    // RestoreConfigurationFile treats as failure.
                    string abandonedLog = FindLastLogWithConfigurationData();
                    if (RestoreConfigurationFile(abandonedLog))
                    {
                        Log.WriteLine("Configuration file restored.");
                    }
                    else
                    {
                        Log.WriteLine("Unable to restore config file.");
                        // Startup continues after this warning, and RestoreFromXml still runs
                        // against whatever controller file exists.
                        MessageBox.Show(Resources.IDS_INIT_WARN_MAYFAIL, "CalveLor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                }

                // deserialize configuration
                GlobalData.Instance.RestoreFromXml( _instLog );

                // Set the IE Zone Check Not Performed option
                Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "1", EnvironmentVariableTarget.Machine);
                // Set right after the machine-scope write, so the finally block only clears the
                // variable once this process has actually changed it.
                zoneCheckSet = true;
                Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "1", EnvironmentVariableTarget.User);
                Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "1", EnvironmentVariableTarget.Process);

                PatchToolSheet sheet = new PatchToolSheet();

                Application.EnableVisualStyles();
                Application.DoEvents();
                // Blocks until the form closes; after that, the finally block removes the
                // zone-check variable.
                Application.Run(sheet);

            }
            catch (SecurityException se)
            {
                System.Windows.Forms.MessageBox.Show(Resources.IDS_OVER_NETWORK_ERROR, Resources.IDS_PATCH_TOOL,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The log may still be null if the failure happened before it was created.
                if (_instLog != null)
                {
                    _instLog.WriteLine("Error during startup.");
                    _instLog.WriteLine(se.Message);
                    _instLog.WriteLine(se.ToString());
                }
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.IDS_UNKNOWN_ERROR + "\n" + ex.Message, Resources.IDS_PATCH_TOOL,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (_instLog != null)
                {
                    _instLog.WriteLine("Error during startup.");
                    _instLog.WriteLine(ex.Message);
                    _instLog.WriteLine(ex.ToString());
                }
                return;
            }
            finally
            {
                // createdNew is false for a second instance, so that instance never clears a
                // variable the running instance still depends on; an empty value removes the
                // variable at each scope.
                if (createdNew && zoneCheckSet)
                {
                    Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "", EnvironmentVariableTarget.Machine);
                    Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "", EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("SEE_MASK_NOZONECHECKS", "", EnvironmentVariableTarget.Process);
                }
            }

            // Reached only when the form closes normally, because every early return and catch
            // path leaves Main before this line.
            Log.WriteLine("Finish, Done, Exit Now, Bye Bye!");

            // Keeps the mutex object reachable until this point, so it is not collected while the
            // form is running.
            GC.KeepAlive(installRunningMutex);
        }

        /// <summary>
        /// Finds the last log with configuration data, for recovery purposes.
        /// </summary>
        /// <returns></returns>
        static string FindLastLogWithConfigurationData()
        {
            // Searches the logs directory and its subdirectories for install logs. It returns the
            // full path of the last one, in sorted path order, that contains a controller
            // configuration line.
            Log.TraceEnter(MethodInfo.GetCurrentMethod());

            DirectoryInfo logsDir = new DirectoryInfo(GlobalData.Instance.LogsDirectory);
            FileInfo[] allRecentLogs = logsDir.GetFiles("*Install.Install.log", SearchOption.AllDirectories);
            List<string> list = new List<string>();
            string bestLog = string.Empty;
            foreach (FileInfo log in allRecentLogs)
            {
                list.Add( log.FullName );   
            }

            // Paths are sorted with the default string comparer, and the loop below walks from the
            // end; for example, with a.log and b.log, b.log is read first.
            list.Sort();

            // The loop stops as soon as bestLog is set, so only the first qualifying file from the
            // end is used.
            for ( int index = list.Count - 1; string.IsNullOrEmpty(bestLog) && index > -1; index-- )
            {
                string line = string.Empty;
                using (StreamReader sr = new StreamReader(list[index]))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        // A qualifying line starts with XmlCfg after trimming, ignoring case, and
                        // includes the controller mode element, which marks the log as holding the
                        // full configuration.
                        if (line.Trim().StartsWith("XmlCfg", StringComparison.OrdinalIgnoreCase) &&
                            line.Contains("<_controllerMode>"))
                        {
                            bestLog = list[index];
                            break;
                        }
                    }
                    sr.Close();
                }
            }

            Log.TraceExit(MethodInfo.GetCurrentMethod());
            return bestLog;
        }

        /// <summary>
        /// Restores the configuration file from the restoration log.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <returns></returns>
        private static bool RestoreConfigurationFile( string sourceFile )
        {
            // Recreates the controller XML file from the XmlCfg lines of sourceFile. It returns
            // true only if at least one such line was written.
            Log.TraceEnter(MethodInfo.GetCurrentMethod());
            bool returnValue = false;

            // Make the Installer Files Directory
            try
            {
                if (!Directory.Exists(GlobalData.Instance.InstallerFilesDirectory))
                {
                    // A failure to create the directory is logged and ignored; the writer below
                    // will then throw, and that exception reaches Main's catch.
                    Directory.CreateDirectory(GlobalData.Instance.InstallerFilesDirectory);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Error creating Installer Files Directory");
                Log.WriteLine(ex.ToString());
            }

            // With no source log the method returns false, but only after attempting to create the
            // directory.
            if (string.IsNullOrEmpty(sourceFile))
            {
                Log.TraceExit(MethodInfo.GetCurrentMethod());
                return returnValue;
            }

            using (StreamReader sr = new StreamReader(sourceFile))
            {
                // Opened before any line is matched and written as UTF-16, so an existing
                // controller file is overwritten, or an empty one is created, even when nothing
                // qualifies.
                using (StreamWriter sw = new StreamWriter(GlobalData.Instance.ControllerXmlFile, false, Encoding.Unicode))
                {
                    string line = string.Empty;

                    while ((line = sr.ReadLine()) != null)
                    {
                        // Looser than the search filter: any XmlCfg line containing a tag is
                        // copied, so a configuration spread over several log lines is rebuilt in
                        // its original order.
                        if (line.Trim().StartsWith("XmlCfg", StringComparison.OrdinalIgnoreCase) &&
                            line.Contains("<"))
                        {
                            // Drops the first seven characters of the untrimmed line, for example
                            // the prefix "XmlCfg " in "XmlCfg <root>", leaving "<root>" to be
                            // trimmed and written.
                            sw.WriteLine(line.Remove(0, 7).Trim());
                            returnValue = true;
                        }
                    }
                    sw.Flush();
                    sw.Close();
                }
                sr.Close();
            }

            Log.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }
    } // End Class

}
