using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Messaging;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

using Obrefen.CalveLor.Installer.Support.Properties;

namespace Obrefen.CalveLor.Installer.Support
{
    /// <summary>
    /// This is a utility class that has a bunch of static functions which can be
    /// used by calls to local action libraries.
    /// </summary>
    public class InstallerUtils
    {
        #region allocations

        /// <summary>
        /// The installer's private registry key (HKLM), where GlobalData keeps its saved settings.
        /// </summary>
        public const string InstallerKeyPrivate = Constants.KeyPrivate;

        /// <summary>
        /// These are the enumerations for HKey.xxx().
        /// </summary>
        public enum HKey
        {
            LocalMachine = 0,
            CurrentUser = 1,
            ClassesRoot = 2,
            Users = 3,
            CurrentConfig = 4
        }

        /// <summary>
        /// The OracleExists() results that callers compare with.
        /// </summary>
        public static class DatabaseStatus
        {
            /// <summary>
            /// Oracle is partially installed (indeterminate state).
            /// </summary>
            public const int DATABASE_UNK = 2;
        }

        #endregion   

        #region diagnostics

        /// <summary>
        /// This is the logger that is shared across all of the assemblies that
        /// the InstallerSupport.OneDotNet.dll is called by.
        /// </summary>
        private readonly InstallerLog LOG;

        /// <summary>
        /// This object allows access to the string displayed in the status
        /// bar for each action.
        /// </summary>
        private readonly GlobalData GD = GlobalData.Instance;

        /// <summary>
        /// This object allows access to the MSIEXEC return values.
        /// </summary>
        private StatusCode SC = StatusCode.Instance;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="logToUse">The logger to use with this instance.</param>
        public InstallerUtils(InstallerLog logToUse)
        {
            if (logToUse != null)
            {
                this.LOG = logToUse;
            }
            else
            {
                this.LOG = new InstallerLog("InstallerSupport");
                this.LOG.WriteLine(@"WARNING: InstallerSupport instanciated with a null log parameter");
            }
        }

        #endregion

        #region Register Actions.

        /// <summary>
        /// This function will test for the existence of Oracle10g.
        /// Return value = 1, means that Oracle Exists.
        /// Return value = 0, means Oracle does not exist.
        /// Return value = 2, means Oracle is partially installed (indeterminate state).
        /// This method is used by the InstallerActions.BeginInstallActionGetSystemInfo method.
        /// </summary>
        public int OracleExists()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            int oracleExists = 0;
            int maxChecks = 4;
            int discoveries = 0;
            RegistryKey softwareKey = null;
            string oracleHome = null;

            #region Look for registry key to show that Oracle is installed.

            try
            {
                softwareKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE");
                if (softwareKey.OpenSubKey("ORACLE") != null)
                {
                    softwareKey.Close();

                    LOG.WriteLine(@"Registry key exists: HKLM\SOFTWARE\ORACLE");
                    discoveries++;
                }
                else
                {
                    LOG.WriteLine(@"Registry key does not exist: HKLM\SOFTWARE\ORACLE");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Exception in registry read: {0}", ex.ToString());
            }

            #endregion

            #region Look for the Oracle install directory in the registry.

            try
            {
                LOG.WriteLine(@"Checking Registry entry: HKLM\SOFTWARE\ORACLE\KEY_{0}\ORACLE_HOME", @"OraHome");

                oracleHome = RegistryGetValue(HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_OraHome", @"ORACLE_HOME") as string;

                // When ORACLE_HOME is missing, both this check and the oci.dll check below cannot
                // count. Such a machine can therefore never reach 4 discoveries.
                if (oracleHome != null)
                {
                    if (Directory.Exists(oracleHome))
                    {
                        LOG.WriteLine(@"Directory Exists: {0}", oracleHome);
                        discoveries++;
                    }
                    else
                    {
                        LOG.WriteLine(@"Directory Does Not Exist: {0}", oracleHome);
                    }
                }
                else
                {
                    LOG.WriteLine(@"Registry entry not found.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"Exception checking for Oracle directory: {0}", ex.ToString());
            }

            #endregion

            #region test for presence of a known Oracle file.

            try
            {
                if (oracleHome != null)
                {
                    string ociDllPath = oracleHome + @"\bin\oci.dll";
                    LOG.WriteLine(@"Checking for file: {0}", ociDllPath);

                    if (File.Exists(ociDllPath))
                    {
                        LOG.WriteLine(@"File Exists: {0}", ociDllPath);
                        discoveries++;
                    }
                    else
                    {
                        LOG.WriteLine(@"File Does Not Exist: {0}", ociDllPath);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"Exception finding file: {0}", ex.ToString());
            }

            #endregion

            #region look for Oracle directory in the default install path.

            try
            {
                string oraPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Oracle";

                if (Directory.Exists(oraPath))
                {
                    LOG.WriteLine(@"Directory exists: {0}", oraPath);
                    discoveries++;
                }
                else
                {
                    LOG.WriteLine(@"Directory does not exist: {0}", oraPath);
                }

            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"Exception doing some Oracle logging stuff: {0}", ex.ToString());
            }

            #endregion

            #region  Based on above test results determine if Oracle is installed or not.

            // Oracle counts as present (1) only when all four checks succeed. Any one to three
            // hits gives 2, the partial state. For example, a registry key and a Program
            // Files\Oracle folder with no ORACLE_HOME value give 2 discoveries, so the result is
            // 2.
            if ((maxChecks - discoveries) == 0)
            {
                LOG.WriteLine(@"Oracle Exists.");
                oracleExists = 1;
            }
            else if (discoveries != 0)
            {
                LOG.WriteLine(@"Oracle is partially installed and in an indeterminate state.");
                oracleExists = DatabaseStatus.DATABASE_UNK;
            }
            else
            {
                // Oracle probably doesn't exist, but check the known install locations on all fixed drives.

                LOG.WriteLine(@"Oracle appears not to exist, but we have to run our final checks.");
                DriveInfo[] allDrives = DriveInfo.GetDrives();

                int discoveriesAlternate = 0;
                foreach (DriveInfo d in allDrives)
                {
                    try
                    {
                        // Only fixed drives are probed, so removable and network drives never slow
                        // the scan down or fail it.
                        if (d.DriveType == DriveType.Fixed)
                        {
                            string check = Path.Combine(d.Name, @"Orant\bin\oci.dll");
                            LOG.WriteLine(@"Checking: {0}", check);

                            if (File.Exists(check))
                            {
                                LOG.WriteLine(@"File was found unexpectedly (Orant\bin\oci.dll).");
                                discoveriesAlternate++;
                            }

                            check = Path.Combine(d.Name, @"Orant\10g\bin\oci.dll");
                            LOG.WriteLine(@"Checking: {0}", check);

                            if (File.Exists(check))
                            {
                                LOG.WriteLine(@"File was found unexpectedly (Orant\10g\bin\oci.dll).");
                                discoveriesAlternate++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine(@"Exception scanning drives for oci.dll: {0}", ex.ToString());
                    }
                }

                if (discoveriesAlternate > 0)
                {
                    LOG.WriteLine(@"Oracle is partially installed and in an indeterminate state.");
                    oracleExists = DatabaseStatus.DATABASE_UNK;
                }
                else
                {
                    LOG.WriteLine(@"Confirmed that Oracle does not exist on the machine.");
                }
            }

            #endregion

            #region Miscellaneous logging for debugging purposes only.

            LOG.WriteLine(@"*** Various additional Oracle information that could be useful for troubleshooting.");

            #region For debugging purposes log the PATH environment variable.

            try
            {
                string path = System.Environment.GetEnvironmentVariable(@"PATH");
                if (path != null)
                {
                    LOG.WriteLine(@"INFO: Environment Variable PATH: {0}", path);
                }
                else
                {
                    LOG.WriteLine(@"INFO: There was a problem getting the path environment variable");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Exception getting the PATH environment variable: {0}", ex.ToString());
            }

            #endregion

            #region Test existence of environment variable ORACLE_HOME.

            try
            {
                string oraHome = System.Environment.GetEnvironmentVariable("ORACLE_HOME");
                if (oraHome != null)
                {
                    LOG.WriteLine(@"INFO: Environment variable ORACLE_HOME exists: {0}", oraHome);
                }
                else
                {
                    LOG.WriteLine(@"INFO: Environment variable ORACLE_HOME does not exist.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Exception checking for ORACLE_HOME environment variable: {0}", ex.ToString());
            }

            #endregion

            // The PATH and ORACLE_HOME logging above is informational only and never changes the
            // result.
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return oracleExists;

            #endregion
        }

        /// <summary>
        /// This function will test for the existence of Oracle11g.
        /// True = Oracle 11g exists.
        /// False = Oracle 11g does not exist.
        /// This method is used by the InstallerActions.BeginInstallActionGetSystemInfo method.
        /// </summary>
        public bool Oracle11gExists()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            bool oracle11gExists = false;

            DriveInfo[] allDrives = DriveInfo.GetDrives();

            // Every fixed drive is checked, and no break is taken on a hit. The result is true if
            // any drive has Orant\11g\bin\oci.dll.
            foreach (DriveInfo d in allDrives)
            {
                try
                {
                    if (d.DriveType == DriveType.Fixed)
                    {
                        string check = Path.Combine(d.Name, @"Orant\11g\bin\oci.dll");
                        LOG.WriteLine(@"Checking: {0}", check);

                        if (File.Exists(check))
                        {
                            LOG.WriteLine(@"Oracle 11g file was found.");
                            oracle11gExists = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(ex.ToString());
                    // if exception is encountered, we will assume the oci dll exists.
                    oracle11gExists = true;
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return oracle11gExists;
        }

        /// <summary>
        /// Get Oracle Home from registry.
        /// </summary>
        /// <returns>The Oracle home directory, or null if it is not found.</returns>
        public string GetOracleInstallDirectory()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            string installDirectory = null;

            installDirectory = RegistryGetValue(HKey.LocalMachine, @"SOFTWARE\ORACLE\KEY_OraHome", @"ORACLE_HOME") as string;
            if (installDirectory == null)
            {
                LOG.WriteLine(@"ERROR: Cannot get Oracle Install Directory from the registry.");
            }

            LOG.WriteLine(@"Oracle Install Directory: {0}", installDirectory);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return installDirectory;
        }

        /// <summary>
        /// This function will delete an item from a path determined by a
        /// CSIDL value.
        /// </summary>
        /// <param name="item">A file or directory item.</param>
        /// <param name="csidl">A valid CSIDL value.</param>
        public void DeleteItemFromSpecialFolder(string item, int csidl)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            LOG.WriteLine(@"  item: {0}", item);
            LOG.WriteLine(@"  csidl: {0}", csidl);

            //
            // This is the capacity of the destination for the
            // SHGetFolderPath function.
            //
            StringBuilder path = new StringBuilder(256);

            try
            {
                // Get the path and file from the special folders.
                NativeMethods.SHGetFolderPath(IntPtr.Zero, csidl, IntPtr.Zero, Constants.ShgfpTypeCurrent, path);
                LOG.WriteLine(@"  Item: {0}", item);
                LOG.WriteLine(@"  Path: {0}", path);

                // Create a full path and item string.
                path.Append(@"\" + item);
                LOG.WriteLine(@"  Folder: {0}", path);

                //
                // Check for directories and call recursive method to remove the
                // directory tree.
                //
                if (Directory.Exists(path.ToString()))
                {
                    RemoveDirectoryTree(path.ToString());
                }
                //
                // Check for file before attempting to delete.
                //  
                else if (File.Exists(path.ToString()))
                {
                    File.Delete(path.ToString());
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: {0}", ex.Message);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// This function will stop a service. It also removes the ability to auto start
        /// the service, so that it doesn't restart when the system is restarted or the service
        /// is accidentally started by a spurious service request.
        /// </summary>
        /// <param name="serviceName">Unique service name.</param>
        /// <param name="disable">true = disable the service, false = just stop the service.</param>
        /// <returns>true = service was stoped or did not exist.</returns>
        public bool StopService(string serviceName, bool disable)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"Service name: " + serviceName);
            LOG.WriteLine(@"Disable service: " + disable);

            bool returnValue = false;
            ServiceController theService = new ServiceController();

            if (IsServiceInstalled(serviceName))
            {
                #region Stop the service.

                try
                {
                    theService = new ServiceController(serviceName);

                    // Start=4 marks the service disabled, so it will not come back at boot.
                    // Removing FailureActions stops the service control manager from restarting it
                    // after the Stop below.
                    if (disable)
                    {
                        // Setting this to 4 (disabled) will prevent the service from restarting
                        RegistrySetValue(HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName, @"Start", Constants.ServiceStartDisabled);

                        // Delete the failure recovery actions.
                        RegistryDeleteSubKeyTree(HKey.LocalMachine, @"SYSTEM\CurrentControlSet\Services\" + serviceName + @"\FailureActions");
                    }

                    LOG.WriteLine(@"Checking if {0} service can stop...", serviceName);

                    // A service that reports CanStop=false, for example one still starting, is not
                    // stopped here. returnValue then stays false and the process kill below takes
                    // over.
                    if (theService.CanStop == true)
                    {
                        LOG.WriteLine(@"Stopping {0} service.", serviceName);
                        theService.Stop();

                        // WaitForStatus throws a TimeoutException after five minutes. That
                        // exception lands in the catch below and leaves returnValue false.
                        TimeSpan timeToWaitForStop = new TimeSpan(0, 5, 0);
                        theService.WaitForStatus(ServiceControllerStatus.Stopped, timeToWaitForStop);

                        if (theService.Status.Equals(ServiceControllerStatus.Stopped))
                        {
                            returnValue = true;
                            LOG.WriteLine(@"Service was stopped.");
                        }
                        else
                        {
                            LOG.WriteLine(@"Service would not stop.");
                        }
                    }
                    else
                    {
                        LOG.WriteLine(@"Service not ready for stop command. Status = {0}", (theService.Status).ToString());
                    }
                }
                catch (System.ServiceProcess.TimeoutException ex)
                {
                    LOG.WriteLine(@"INFO: Timeout: " + ex.ToString());
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"INFO: " + ex.ToString());
                }

                #endregion
            }
            else
            {
                LOG.WriteLine(@"Service not installed.");
                // A service that is not installed counts as stopped, so callers can use true to
                // mean "not running".
                returnValue = true;
            }

            if (theService != null)
            {
                theService.Close();
            }

            // Any failure to stop, including a timeout or exception, falls back to killing
            // processes whose name equals the service name. This only reaches the service when its
            // executable carries that same name.
            if (!returnValue)
            {
                KillProcess(serviceName);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// This stops the indicated process if it is running and is
        /// sensitive to its status so that it will not stop if the
        /// process refuses to close in a timely time-out period.
        /// </summary>
        /// <param name="name">The name of the process being stopped.</param>
        private void KillProcess(string name)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            int secondsWaited = 0;
            StringBuilder sb = new StringBuilder(string.Empty);
            try
            {
                Process[] proclist = Process.GetProcessesByName(name);
                foreach (Process p in proclist)
                {
                    sb.AppendFormat(@"Process: {0} {1}", p.Id, p.ProcessName);
                    try
                    {
                        LOG.WriteLine(@"  Stopping...");
                        // A responsive process gets a close request to its main window first. A
                        // hung one is killed at once.
                        if (p.Responding)
                        {
                            LOG.WriteLine(@"  Trying close main window...");
                            p.CloseMainWindow();
                        }
                        else
                        {
                            LOG.WriteLine(@"  Kill running process...");
                            p.Kill();
                        }

                        // This check will prevent closing the app with a harsh stop if it is
                        // just waiting for something from the user to conclude before closing.
                        // Should exit in about 1 second.
                        secondsWaited = 0;
                        // Each wait is 3 seconds, so this waits up to about 183 seconds before a
                        // second Kill.
                        while (!p.WaitForExit(3000) && secondsWaited < 180)
                        {
                            secondsWaited += 3;
                        }
                        if (!p.HasExited)
                        {
                            LOG.WriteLine(@"  Kill it again...");
                            p.Kill();
                        }
                    }
                    catch (Win32Exception ex)
                    {
                        LOG.WriteLine(@"INFO: Unable to stop or kill application!");
                        LOG.WriteLine(@"INFO: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine(@"INFO: " + ex.ToString());
                    }

                    // Should exit in about 1 second.
                    secondsWaited = 0;
                    while (!p.WaitForExit(3000) && secondsWaited < 180)
                    {
                        secondsWaited += 3;
                    }
                    if (!p.HasExited)
                    {
                        LOG.WriteLine(@"Bummer: Process did not stop!");
                    }
                    else
                    {
                        LOG.WriteLine(@"Yeah!: Process stopped.");
                    }
                    sb.Length = 0;
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: {0}", ex.ToString());
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// This function will start a service. Put this at the end prior to turning over
        /// control to the user from the controller GUI.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        /// <returns>Service started or not.</returns>
        public bool StartService(string serviceName)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"Service name: " + serviceName);

            bool returnValue = false;

            ServiceController theService = null;

            // Starting a service that is not installed returns false and only logs it.
            if (IsServiceInstalled(serviceName))
            {
                try
                {
                    theService = new ServiceController(serviceName);

                    theService.Start();

                    // Delay the processing until we know the service is started.
                    // Wait up to 5 minutes.
                    TimeSpan timeToWaitForStart = new TimeSpan(0, 5, 0);
                    theService.WaitForStatus(ServiceControllerStatus.Running, timeToWaitForStart);

                    // Only a Stopped status counts as failure here. A service still in
                    // StartPending after the wait throws a timeout instead, and lands in the
                    // catch.
                    if (theService.Status.Equals(ServiceControllerStatus.Stopped))
                    {
                        LOG.WriteLine(@"Service did not start.");
                    }
                    else
                    {
                        returnValue = true;
                        LOG.WriteLine(@"Service was started.");
                    }
                }
                catch (System.ServiceProcess.TimeoutException ex)
                {
                    LOG.WriteLine(@"INFO: Timeout: " + ex.ToString());
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"INFO: Message: " + ex.Message);
                }
            }
            else
            {
                LOG.WriteLine(@"Service not installed.");
            }

            if (theService != null)
            {
                theService.Close();
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// This function removes a service, but first it checks if it can be removed and then
        /// attempts to stop it the normal way before killing it through the registry.
        /// </summary>
        /// <param name="serviceName">Unique service name.</param>
        /// <returns>True is service removed, otherwise false if it still exists.</returns>
        public bool RemoveService(string serviceName)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"Service name: " + serviceName);

            bool returnValue = true;

            if (IsServiceInstalled(serviceName))
            {
                #region Use InstallUtil to remove the service.

                LOG.WriteLine(@"Removing {0} service...", serviceName);

                #region Look up Service Path

                Process removeProcess = new Process();
                string servicePath = "";
                try
                {
                    RegistryKey serviceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);
                    // ImagePath may be wrapped in quotes. Only one leading and one trailing quote
                    // are stripped, so arguments after a quoted path stay part of the value.
                    servicePath = (string)serviceKey.GetValue(@"ImagePath");
                    serviceKey.Close();

                    if (servicePath.StartsWith("\"", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        servicePath = servicePath.Substring(1);
                    }
                    if (servicePath.EndsWith("\"", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        servicePath = servicePath.Substring(0, servicePath.Length - 1);
                    }

                    LOG.WriteLine(@"Service exe path: {0}", servicePath);

                    // installutil /u is tried first. Each later method runs only if the service is
                    // still listed after the one before it.
                    removeProcess.StartInfo.FileName = GD.DotNetFramework + "\\installutil";
                    removeProcess.StartInfo.Arguments = " /u \"" + servicePath + "\"";
                    removeProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(servicePath);
                    removeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    LOG.WriteLine(@"Run process: {0} {1}", removeProcess.StartInfo.FileName, removeProcess.StartInfo.Arguments);
                    removeProcess.Start();

                    // Should exit in about 1 second.
                    int secondsWaited = 0;
                    // The wait is in 3-second steps up to a count of 300, which is about five
                    // minutes per removal attempt. The exit code is not read, so success is judged
                    // only by the next IsServiceInstalled check.
                    while (!removeProcess.WaitForExit(3000) && secondsWaited < 300)
                    {
                        secondsWaited += 3;
                    }

                    // Can't really tell if process worked.
                    returnValue = true;
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"INFO: running process, service may not be removed.");
                    LOG.WriteLine(ex.ToString());
                    returnValue = false;
                }
                finally
                {
                    if (removeProcess != null)
                    {
                        removeProcess.Close();
                    }
                }

                #endregion

                // servicePath is reused here, so if the registry read above failed it is still
                // empty and Start throws into the catch.
                if (IsServiceInstalled(serviceName))
                {
                    //
                    // ***************************************************************************************
                    // On some systems running under Terminal Services, the Microsoft installutil.exe returns
                    // an error trying to install this service. So we need to look for a provided method to
                    // remove the service from the local workstation.
                    // If this gets this far, let's try the provided service removal -remove methods. The -remove
                    // method is worthless in that it doesn't contain a mechanism to wait for the service to
                    // stop. So we created an -UnregServer method that waits for the service to stop and 
                    // delete it cleanly. Remove is left in as an insurance policy.
                    // ***************************************************************************************
                    //

                    #region Use -remove to remove the service.

                    returnValue = false;

                    LOG.WriteLine(@"Trying to remove {0} as NT service: -remove.", serviceName);
                    removeProcess = new Process();

                    try
                    {
                        removeProcess.StartInfo.FileName = servicePath;
                        removeProcess.StartInfo.Arguments = " -remove";
                        removeProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(servicePath);
                        removeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        LOG.WriteLine(@"Run process: {0} {1}", removeProcess.StartInfo.FileName, removeProcess.StartInfo.Arguments);
                        removeProcess.Start();

                        // Should exit in about 1 second.
                        int secondsWaited = 0;
                        while (!removeProcess.WaitForExit(3000) && secondsWaited < 300)
                        {
                            secondsWaited += 3;
                        }

                        // Can't really tell if process worked.
                        returnValue = true;
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine(@"INFO: Service not removed as NT service. {0}", ex.Message);
                    }
                    finally
                    {
                        if (removeProcess != null)
                        {
                            removeProcess.Close();
                        }
                    }

                    #endregion
                }

                if (IsServiceInstalled(serviceName))
                {
                    #region Use -UnregServer to remove the service.

                    returnValue = false;

                    LOG.WriteLine(@"Trying to remove {0} as NT service: /UnregServer.", serviceName);
                    removeProcess = new Process();

                    try
                    {
                        removeProcess.StartInfo.FileName = servicePath;
                        removeProcess.StartInfo.Arguments = " /UnregServer";
                        removeProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(servicePath);
                        removeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        LOG.WriteLine(@"Run process: {0} {1}", removeProcess.StartInfo.FileName, removeProcess.StartInfo.Arguments);
                        removeProcess.Start();

                        // Should exit in about 1 second.
                        int secondsWaited = 0;
                        while (!removeProcess.WaitForExit(3000) && secondsWaited < 300)
                        {
                            secondsWaited += 3;
                        }

                        // Can't really tell if process worked.
                        returnValue = true;
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine(@"INFO: Service not removed using UnregServer.{0}", ex.Message);
                    }
                    finally
                    {
                        if (removeProcess != null)
                        {
                            removeProcess.Close();
                        }
                    }

                    #endregion
                }

                // Deleting the Services subkey is the last resort. It removes the registration
                // from the registry, and returns true when the delete itself succeeds.
                if (IsServiceInstalled(serviceName))
                {
                    returnValue = false;
                    LOG.WriteLine(@"Dang service is still installed. Blowing aware registry key.");

                    #region Remove the registry key.

                    try
                    {
                        RegistryKey serviceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services", true);
                        serviceKey.DeleteSubKeyTree(serviceName);
                        serviceKey.Close();

                        returnValue = true;
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine(@"INFO: Giving up, can't even delete the registry key.");
                        LOG.WriteLine(ex.ToString());
                        returnValue = false;
                    }

                    #endregion
                }
                else
                {
                    LOG.WriteLine(@"INFO: Yippee, Yippee, Yeah The service was removed.");
                    returnValue = true;
                }

                #endregion
            }
            else
            {
                LOG.WriteLine(@"INFO: Service is NOT Installed: {0}", serviceName);
                returnValue = true;
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// This function determines if a service has been installed.
        /// </summary>
        /// <param name="serviceName">Unique service name.</param>
        /// <returns>True if service exists, false if not.</returns>
        private bool IsServiceInstalled(string serviceName)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"Service name: " + serviceName);

            bool returnValue = false;

            try
            {
                ServiceController[] services = ServiceController.GetServices();

                // Look through the list of services on the local workstation    
                // to see if the service is installed.
                foreach (ServiceController service in services)
                {
                    // Service names are matched without regard to case, like the service control
                    // manager does. Any failure to list services is treated as "not installed".
                    if (string.Compare(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        returnValue = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: {0}", ex.ToString());
                returnValue = false;
            }

            LOG.WriteLine(@"   return: {0}", returnValue);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Function to stop applications.
        /// </summary>
        /// <param name="appName">The application name, not the executable name</param>
        public void StopApp(string appName)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            int secondsWaited = 0;
            Process[] proclist;
            StringBuilder temp = new StringBuilder(@"");

            LOG.WriteLine(@"Checking for running app: " + appName);

            try
            {
                // appName is a process name without ".exe", as GetProcessesByName expects. If the
                // list cannot be built, the method returns without touching anything.
                proclist = Process.GetProcessesByName(appName);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"ERROR: Unable to create a process list.");
                LOG.WriteLine(ex.ToString());
                LOG.WriteLine(@"Exit early, skipping rest of method.");
                LOG.TraceExit(MethodInfo.GetCurrentMethod());
                return;
            }

            foreach (Process p in proclist)
            {
                try
                {
                    temp.AppendFormat(@"Process: {0} {1}", p.Id, p.ProcessName);
                    LOG.WriteLine(@"Stopping application...");

                    if (p.Responding)
                    {
                        p.CloseMainWindow();
                        LOG.WriteLine(@"Trying close main window...");
                    }
                    else
                    {
                        p.Kill();
                        LOG.WriteLine(@"Kill running app...");
                    }

                    // This check will prevent closing the app with a harsh stop if it is
                    // just waiting for something from the user to conclude before closing.
                    // Should exit in about 1 second.
                    secondsWaited = 0;
                    // Each phase waits in 3-second steps up to about 93 seconds. That is half of
                    // KillProcess's limit.
                    while (!p.WaitForExit(3000) && secondsWaited < 90)
                    {
                        secondsWaited += 3;
                    }
                    if (!p.HasExited)
                    {
                        LOG.WriteLine(@"Kill it again...");
                        p.Kill();
                    }

                    // Should exit in about 1 second.
                    secondsWaited = 0;
                    while (!p.WaitForExit(3000) && secondsWaited < 90)
                    {
                        secondsWaited += 3;
                    }
                    if (!p.HasExited)
                    {
                        LOG.WriteLine(@"Bummer: Application did not stop!");
                    }
                    else
                    {
                        LOG.WriteLine(@"Yeah!: Application stopped.");
                    }
                    temp.Length = 0;
                }
                catch (Win32Exception ex)
                {
                    LOG.WriteLine(@"INFO: Unable to stop or kill application!");
                    LOG.WriteLine(@"INFO: " + ex.Message);
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"INFO: " + ex.ToString());
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #region Directory and File Utility Methods

        /// <summary>
        /// This calls the internal recursive copy function to copy all of the directories
        /// and the files that reside in them to another directory. It will copy all files and directories.
        /// </summary>
        /// <param name="source">Source directory.</param>
        /// <param name="destination">Destination directory.</param>
        /// <returns>Overall success or failure.</returns>
        public bool CopyDirectoryTree(string source, string destination)
        {
            return (CopyDirectoryTree(source, destination, "*.*"));
        }

        /// <summary>
        /// This calls the internal recursive copy function to copy all of the directories
        /// and the files that reside in them to another directory.
        /// </summary>
        /// <param name="source">Source directory.</param>
        /// <param name="destination">Destination directory.</param>
        /// <param name="searchPattern">Search pattern.</param>
        /// <returns>Overall success or failure.</returns>
        public bool CopyDirectoryTree(string source, string destination, string searchPattern)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  Source: " + source);
            LOG.WriteLine(@"  Destination: " + destination);
            LOG.WriteLine(@"  Search pattern: " + searchPattern);

            bool returnValue = true;

            // Ensure there is a source directory.
            if (Directory.Exists(source) == true)
            {
                // Obtain directory info for both source and destination.
                DirectoryInfo dir = new DirectoryInfo(source);
                DirectoryInfo dirTarget = new DirectoryInfo(destination);

                returnValue = CopyTree(dir, dirTarget, searchPattern);
            }
            else
            {
                LOG.WriteLine(@"Source directory does not exist. Skipping copy.");
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// This function is private and recursive to copy directories and the
        /// files that reside in them.
        /// </summary>
        /// <param name="source">Source directory, DirectoryInfo object.</param>
        /// <param name="destination">Destination directory, DirectoryInfo object.</param>
        /// <param name="searchPattern">Search pattern.</param>
        /// <returns>Success or failure.</returns>
        private bool CopyTree(DirectoryInfo source, DirectoryInfo destination, string searchPattern)
        {
            bool returnValue = true;

            FileInfo[] files;

            // Create a list of all the files in this directory.
            try
            {
                files = source.GetFiles(searchPattern);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"ERROR in file copy source. ");
                LOG.WriteLine(ex.ToString());
                return false;
            }

            // ************************************
            // Do not make target directory if there
            // are no matching files to copy.
            // ************************************
            try
            {
                // Only the "*.*" pattern always creates the destination. Other patterns create it
                // only when this folder has matches, so an empty match leaves no empty folder
                // behind. Subfolders are still visited, and each decides for itself.
                if (files.Length > 0 || searchPattern == "*.*")
                {
                    if (destination.Exists == false)
                    {
                        destination.Create();
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"ERROR in creating destination folder. ");
                LOG.WriteLine(ex.ToString());
                return false;
            }

            // Copy each file and/or replace any file.
            foreach (FileInfo file in files)
            {
                // This is the full destination path, including the file name.
                string fileDestination = Path.Combine(destination.FullName, file.Name);

                // ************************************
                // Always try to copy the file because
                // the file might be newer, or it
                // might have been deleted.
                // ************************************
                if (File.Exists(fileDestination))
                {
                    // ************************************
                    // We are about to overwrite the file, so
                    // check to see if it has attributes
                    // that might would interfere with
                    // the copy operation.
                    // ************************************
                    try
                    {
                        // Setting the attributes to Normal clears ReadOnly, Hidden and System.
                        // Otherwise CopyTo with overwrite fails on a read-only target.
                        File.SetAttributes(fileDestination, FileAttributes.Normal);
                    }
                    catch (Exception ex)
                    {
                        LOG.WriteLine(@"INFO: Problem setting file attributes: " + ex.Message);
                    }
                }

                try
                {
                    // One failed file marks the whole copy as failed, but the remaining files and
                    // folders are still copied.
                    file.CopyTo(fileDestination, true);
                }
                catch (Exception ex)
                {
                    returnValue = false;
                    LOG.WriteLine(@"File copy error for: {0}", file.Name);
                    LOG.WriteLine(@"Exception Message: " + ex.Message);
                }
            }

            // Copy each subdirectory by recursively calling this function.
            DirectoryInfo[] directories = source.GetDirectories();
            foreach (DirectoryInfo subDirectory in directories)
            {
                string path = Path.Combine(destination.FullName, subDirectory.Name);
                // &= keeps a false from any subtree in the overall result.
                returnValue &= CopyTree(subDirectory, new DirectoryInfo(path), searchPattern);
            }

            return returnValue;
        }

        /// <summary>
        /// This method determines if these path is a valid drive letter path that
        /// is not a read-only drive.
        /// </summary>
        /// <param name="path">The path to be checked.</param>
        /// <returns>True means the path is good. False mean the path is bad.</returns>
        /// <remarks>
        /// We are only allowing installs to the local drives, if the
        /// drive is mapped we are returning false.
        /// We are only allowing install to writable drives, so we 
        /// check the read-only status also.
        /// </remarks>      
        public bool IsGoodDrive(string path)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  path: {0}", path);

            bool returnValue = false;

            // An empty or null path returns false without building a DriveInfo.
            if (!string.IsNullOrEmpty(path))
            {
                DriveInfo target = new DriveInfo(Path.GetPathRoot(path));

                switch (target.DriveType)
                {
                    case DriveType.Fixed:
                        returnValue = true;
                        break;
                    case DriveType.Removable:
                        // This will allow someone to create their own bootable windows installer distribution on a flash drive.
                        // The user may install to a removable drive only if the removable drive and the
                        // system32 directory are on the same drive. So, it's a bootable flash drive.
                        DriveInfo systemDrive = new DriveInfo(Path.GetPathRoot(System.Environment.GetFolderPath(Environment.SpecialFolder.System)));
                        returnValue = (systemDrive.DriveType == DriveType.Removable);
                        break;
                    // Network, CD-ROM, RAM and unknown drive types are all refused.
                    default:
                        returnValue = false;
                        break;
                }

                if (returnValue)
                {
                    // Check the attributes now we know the drive is local.
                    try
                    {
                        // The ReadOnly attribute is read from the drive root. Any error reading it
                        // counts as not writable.
                        returnValue = !((File.GetAttributes(target.RootDirectory.Root.ToString()) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly);
                    }
                    catch (Exception ex)
                    {
                        returnValue = false;
                        LOG.WriteLine(ex.ToString());
                    }
                }
            }
            else
            {
                LOG.WriteLine("Path was null for some reason.");
                returnValue = false;
            }

            LOG.WriteLine(@"  return: {0}", returnValue);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        #endregion

        #region Misc Utilities

        /// <summary>
        /// This method will confirm if the user in fact wished to cancel 
        /// the installation or not.
        /// </summary>
        /// <returns>Status of user's request to cancel.</returns>
        public bool ConfirmCancelEvent()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // If canceled.
            bool returnValue = false;

            string cancel;
            if (GD.InstallationMode == GlobalData.InstallMode.Uninstall)
            {
                cancel = Resources.IDS_CANCEL_QUESTION_REMOVE;
            }
            else
            {
                cancel = Resources.IDS_CANCEL_QUESTION;
            }

            // 1610 marks that a cancel was already confirmed. When it is set, no second prompt
            // appears and the method returns false.
            if (SC.Code != StatusCode.Canceled)
            {
                DialogResult result = MessageBox.Show(cancel,
                    GD.ProductInstallerName, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                if (result == DialogResult.Yes)
                {
                    SC.Code = StatusCode.Canceled;

                    LOG.WriteLine(@"User selected to cancel.");
                    returnValue = false;
                }
                else
                {
                    LOG.WriteLine(@"User change their mind. Not canceling.");
                    SC.Code = StatusCode.Success;
                    returnValue = true;
                }
            }

            LOG.WriteLine(@"  SC.Code: {0}", SC.Code);
            LOG.WriteLine(@"  return: {0}", returnValue);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// This method runs the stop of the MSDTC service and then turns off RPC
        /// security requirements, and then starts it again.
        /// </summary>
        public void ConfigureMsdtcSecurity()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // MSDTC is stopped without disabling it, so the registry changes below take effect on
            // the restart at the end.
            StopService("MSDTC", false);

            RegistryKey msdtcKey = null;
            try
            {
                // CreateSubKey opens the key, or creates it if it is missing, with write access. A
                // failure in one block is logged and does not stop the other blocks or the
                // restart.
                msdtcKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\MSDTC");

                msdtcKey.SetValue(@"AllowOnlySecureRpcCalls", 0);
                msdtcKey.SetValue(@"TurnOffRpcSecurity", 1);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"WARNING: Exception writing MSDTC security values: " + ex.ToString());
            }
            finally
            {
                if (msdtcKey != null)
                {
                    msdtcKey.Close();
                }
            }

            RegistryKey securityKey = null;
            try
            {
                securityKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\MSDTC\Security");

                securityKey.SetValue(@"NetworkDtcAccess", 1);
                securityKey.SetValue(@"NetworkDtcAccessAdmin", 1);
                securityKey.SetValue(@"NetworkDtcAccessTransactions", 1);
                securityKey.SetValue(@"XATransactions", 1);

                securityKey.SetValue(@"NetworkDtcAccessOutbound", 1);
                securityKey.SetValue(@"NetworkDtcAccessInbound", 1);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"WARNING: Exception writing MSDTC security values: " + ex.ToString());
            }
            finally
            {
                if (securityKey != null)
                {
                    securityKey.Close();
                }
            }

            // Enable XADLL support for Oracle transactions.
            RegistrySetValue(HKey.LocalMachine, @"SOFTWARE\Microsoft\MSDTC\XADLL", @"mtxoci.dll", Environment.SystemDirectory + @"\mtxoci.dll");
            // The restart happens even if some of the writes above failed.
            StartService(@"MSDTC");

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// This function parses the command line arguments to determine if the installer
        /// is being run as an uninstaller. No /UNINSTALL switch means local install.
        /// </summary>
        /// <param name="commandArgs">String array of command line arguments.</param>
        /// <returns>true succeed false fail.</returns>
        public bool ParseCommandLine(string[] commandArgs)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            if (commandArgs == null)
            {
                throw new ArgumentNullException(@"commandArgs");
            }

            bool returnValue = true;

            try
            {
                foreach (string commandArg in commandArgs)
                {
                    LOG.WriteLine(@"Reading command line parameter: " + commandArg);

                    if (commandArg.IndexOf(@"/UNINSTALL", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        LOG.WriteLine(@"  uninstall switch");
                        GD.InstallationMode = GlobalData.InstallMode.Uninstall;
                    }
                    else if (commandArg.IndexOf(@"/SD:", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        LOG.WriteLine(@"  installation source directory switch");
                        // Substring(4) drops the first four characters, so this assumes the switch
                        // starts the argument. For example, "/SD:C:\Src\" becomes "C:\Src\", and
                        // its trailing separator is trimmed later.
                        GD.InstallationSourceDirectory = commandArg.Substring(4).Trim();
                    }
                    else if (commandArg.IndexOf(@"/INSTALL", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        LOG.WriteLine(@"  install switch");
                        GD.InstallationMode = GlobalData.InstallMode.Install;
                    }
                    else if (commandArg.IndexOf(@"/TD:", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        LOG.WriteLine(@"  installation temp directory switch");
                        GD.InstallationTempDirectory = commandArg.Substring(4).Trim();
                    }
                    else
                    {
                        LOG.WriteLine(@"Invalid command line parameter: " + commandArg);
                        MessageBox.Show(Resources.IDS_INVALIDS_PARAMETER + commandArg, GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Any argument that matches none of the four switches shows a message box
                        // and then throws. The catch below logs it and rethrows, so the caller
                        // never gets false back for a bad argument.
                        throw new InvalidDataException("Invalid command line parameter:" + commandArg);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"ERROR: Exception reading command line arguments: {0}", ex.ToString());
                throw;
            }

            // Source and temp directories are only required when not uninstalling. A missing one
            // shows a message and throws DirectoryNotFoundException, so returnValue=false is never
            // seen by the caller.
            if (GD.InstallationMode != GlobalData.InstallMode.Uninstall)
            {
                // These command line arguments are only for an installation.

                // Set installation source directory
                if (string.IsNullOrEmpty(GD.InstallationSourceDirectory))
                {
                    LOG.WriteLine(@"ERROR: Installation Source Directory is invalid.");
                    MessageBox.Show(Resources.IDS_LAUNCHWITHSETUP, GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    returnValue = false;
                    throw new DirectoryNotFoundException("Installation Source Directory Not Specified");
                }
                else
                {
                    // Trim trailing separator to make concatenation code easier to read.
                    GD.InstallationSourceDirectory = GD.InstallationSourceDirectory.TrimEnd(Path.DirectorySeparatorChar);

                    LOG.WriteLine(@"Installation Source Directory: " + GD.InstallationSourceDirectory);
                }

                // Set installation temporary work directory.
                if (string.IsNullOrEmpty(GD.InstallationTempDirectory))
                {
                    LOG.WriteLine(@"ERROR: Installation Temp Directory is invalid.");
                    MessageBox.Show(Resources.IDS_LAUNCHWITHSETUP, GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    returnValue = false;
                    throw new DirectoryNotFoundException("Installation Temp Directory Not Specified");
                }
                else
                {
                    // Trim trailing separator to make concatenation code easier to read.
                    GD.InstallationTempDirectory = GD.InstallationTempDirectory.TrimEnd(Path.DirectorySeparatorChar);

                    LOG.WriteLine(@"Installation Temp Directory: " + GD.InstallationTempDirectory);
                }
            }

            LOG.WriteLine(@"  return: {0}", returnValue);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            // The method always returns true when it returns at all; every failure path ends in an
            // exception instead.
            return true;
        }

        #endregion

        #region ini file methods

        /// <summary>
        /// This reads the controller.ini file that should exist in the same
        /// directory as the installer assembly.
        /// </summary>
        public void ReadControllerIni()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Define variables that will hold ini file values. 
            string iniFileValue = "";
            string iniCountry = "";
            string iniLanguage = "";
            string iniFirstPath = string.Empty;
            string iniSecondPath = string.Empty;
            string iniThirdPath = string.Empty;
            string tapeToolOption = "TRUE";

            // This is the path to the controller.ini file.
            string controllerIni = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\controller.ini";

            if (File.Exists(controllerIni))
            {
                LOG.WriteLine(@"Using controller ini: {0}", controllerIni);
            }
            else
            {
                LOG.WriteLine(@"INFO: Unable to locate controller.ini"); // This is an error indicator.
                #region Inform user that we could not find the necessary ini file.
                // A missing controller.ini is fatal. ReadPrivateProfileString would otherwise
                // return empty strings rather than the defaults, because it skips the native call
                // when the file is absent.
                throw new FileNotFoundException(Resources.IDS_ERROR_FATALINIT); // Modal.
                #endregion
            }

            #region Get the system mode, as in express, FFPm or FFPmTrial.

            iniFileValue = ReadPrivateProfileString(@"controller", @"ControllerMode", @"Main", controllerIni);
            // The mode is compared after trimming and upper-casing, so "main " and "Main" match.
            // An unknown value sets status 1620 and throws.
            switch (iniFileValue.ToUpperInvariant().Trim())
            {
                case @"MAIN":
                    GD.ControllerMode = GlobalData.ControlMode.Main;
                    GD.ProductName = Resources.IDS_PRODUCT_NAME_MAIN;
                    GD.ProductInstallerName = Resources.IDS_INSTALLER_NAME;
                    LOG.WriteLine(@" Controller mode = CalveLor Main.");
                    break;
                case @"FFPMAPP":
                    GD.ControllerMode = GlobalData.ControlMode.FFPMAPP;
                    GD.ProductName = Resources.IDS_PRODUCT_NAME_FFPMAPP;
                    GD.ProductInstallerName = Resources.IDS_INSTALLER_NAME_FFPMAPP;
                    LOG.WriteLine(@" Controller mode = Print Manager Advanced Print Path.");
                    break;
                case @"FFPM":
                    GD.ControllerMode = GlobalData.ControlMode.FFPM;

                    // default value is false, which means the full version
                    // if value is true, then this is the trial version
                    if (ReadPrivateProfileString(@"CONFIGURATION", @"ConfigurationVal", @"false", controllerIni).Equals(@"true", StringComparison.OrdinalIgnoreCase))
                    {
                        GD.ProductName = Resources.IDS_PRODUCT_NAME_FFPMTRIAL;
                        GD.ProductInstallerName = Resources.IDS_INSTALLER_NAME_FFPMTRIAL;
                        LOG.WriteLine(@" Controller mode = Print Manager Trial.");
                    }
                    else
                    {
                        GD.ProductName = Resources.IDS_PRODUCT_NAME_FFPM;
                        GD.ProductInstallerName = Resources.IDS_INSTALLER_NAME_FFPM;
                        LOG.WriteLine(@" Controller mode = Print Manager.");
                    }
                    break;
                case @"RSC":
                    GD.ControllerMode = GlobalData.ControlMode.RemoteClients;
                    GD.ProductName = Resources.IDS_PRODUCT_NAME_RSC;
                    GD.ProductInstallerName = Resources.IDS_INSTALLER_NAME_RSC;
                    LOG.WriteLine(@" Controller mode = Standalone Remote Clients.");
                    break;
                case @"SARMS":
                    GD.ControllerMode = GlobalData.ControlMode.RmsSA;
                    GD.ProductName = Resources.IDS_PRODUCT_NAME_SARMS;
                    GD.ProductInstallerName = Resources.IDS_INSTALLER_NAME_SARMS;
                    LOG.WriteLine(@" Controller mode = Standalone RMS.");
                    break;
                case @"EXPRESS":
                    GD.ControllerMode = GlobalData.ControlMode.Express;
                    GD.ProductName = Resources.IDS_PRODUCT_NAME_EXPRESS;
                    GD.ProductInstallerName = Resources.IDS_INSTALLER_NAME_EXPRESS;
                    LOG.WriteLine(@" Controller mode = CalveLor EX.");
                    break;
                default:
                    SC.Code = StatusCode.Failed;
                    LOG.WriteLine(@" Controller mode = Unknown.");
                    throw new ArgumentOutOfRangeException(Resources.IDS_ERROR_FATALINIT);
            }

            #endregion

            #region Get the base paths where all this goes.

            iniFirstPath = ReadPrivateProfileString(@"controller", @"FirstDefaultPath", @"E:\Obrefen\CalveLor", controllerIni);
            LOG.WriteLine(@"First Default Path: {0}", iniFirstPath);
            GD.FirstDefaultPath = iniFirstPath;

            iniSecondPath = ReadPrivateProfileString(@"controller", @"SecondDefaultPath", @"D:\Obrefen\CalveLor", controllerIni);
            LOG.WriteLine(@"Second Default Path: {0}", iniSecondPath);
            GD.SecondDefaultPath = iniSecondPath;

            iniThirdPath = ReadPrivateProfileString(@"controller", @"ThirdDefaultPath", @"C:\Obrefen\CalveLor", controllerIni);
            LOG.WriteLine(@"Third Default Path: {0}", iniThirdPath);
            GD.ThirdDefaultPath = iniThirdPath;

            #endregion

            #region Get the Tape Tool option.

            // Determine Tape Tool Option
            tapeToolOption = ReadPrivateProfileString(@"controller", @"TapeToolOption", @"TRUE", controllerIni);
            // Only an explicit FALSE turns Tape Tool off. Any other value, including an empty one,
            // keeps it.
            if (string.Compare(tapeToolOption, "FALSE", StringComparison.OrdinalIgnoreCase) == 0)
            {
                LOG.WriteLine(@"TapeToolOption = FALSE.  Do not include Tape Tool.");
                GD.TapeToolOption = false;
            }
            else
            {
                LOG.WriteLine(@"Include Tape Tool.");
                GD.TapeToolOption = true;
            }

            #endregion

            #region Get the country and language values.

            // Read the country and language values.
            // Read INI file entries.	
            iniCountry = ReadPrivateProfileString(@"country", @"country", "USA", controllerIni);
            LOG.WriteLine(@"Country code: {0}", iniCountry);

            // This is a substring test, so any country value that contains "CN" anywhere, in any
            // case, hides the high security check box.
            if (iniCountry.IndexOf(@"CN", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                GD.HideHighSecurity = @"1";
                LOG.WriteLine(@"Hiding high security check box for China");
            }

            // Read INI file entries
            iniLanguage = ReadPrivateProfileString(@"language", @"display", "English", controllerIni);
            LOG.WriteLine(@"Display Language: {0}", iniLanguage);
            GD.DisplayLanguage = iniLanguage;

            #endregion

            // Support for Makeready on IIS.
            string value = ReadPrivateProfileString(@"controller", @"MakereadyWithIIS", @"true", controllerIni);
            // Any value other than "true" turns off Makeready with IIS.
            GD.MakereadyWithIIS = value.Equals(@"true", StringComparison.OrdinalIgnoreCase);

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Reads a value from an INI file. Takes four parameters.
        /// </summary>
        /// <param name="sAppSection">Application section header. Do not include [ ], just an identifier.</param>
        /// <param name="sKeyName">An identifier used to read the entry.</param>
        /// <param name="sDefault">Value to use if nothing is found.</param>
        /// <param name="sFileName">Name of INI file.</param>
        /// <returns>Value read from the ini file or the default value which ever is appropriate.</returns>
        public string ReadPrivateProfileString(string sAppSection, string sKeyName, string sDefault, string sFileName)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            LOG.WriteLine(@"  sAppSection: {0}", sAppSection);
            LOG.WriteLine(@"  sKeyName: {0}", sKeyName);
            LOG.WriteLine(@"  sDefault: {0}", sDefault);
            LOG.WriteLine(@"  sFileName: {0}", sFileName);

            // A capacity of 512 caps the value read. A longer value comes back cut to fit the
            // buffer.
            StringBuilder cBuffer = new StringBuilder(string.Empty, 512); // Max section name = 255.

            // When the file does not exist, the native call is skipped and an empty string is
            // returned, not sDefault.
            if (File.Exists(sFileName))
            {
                NativeMethods.GetPrivateProfileString(sAppSection, sKeyName, sDefault, cBuffer, cBuffer.Capacity, sFileName);
            }

            LOG.WriteLine(@"  return: {0}", cBuffer.ToString().Trim());
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return cBuffer.ToString().Trim();
        }

        /// <summary>
        /// This function sets a section/key value pair in an ini file.
        /// </summary>
        /// <param name="section">The section identifier.</param>
        /// <param name="key">The key identifier.</param>
        /// <param name="val">The value to associate with the key identifier.</param>
        /// <param name="filePath">The full path to the ini file.</param>
        /// <returns>The native call's return value, or 1620 on an exception.</returns>
        public int WritePrivateProfileString(string section, string key, string val, string filePath)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  section: {0}", section);
            LOG.WriteLine(@"  key: {0}", key);
            LOG.WriteLine(@"  val: {0}", val);
            LOG.WriteLine(@"  filePath: {0}", filePath);

            int returnValue;

            try
            {
                // The native call returns nonzero on success and zero on failure. 1620 is returned
                // only when the call itself throws.
                returnValue = NativeMethods.WritePrivateProfileString(section, key, val, filePath);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(ex.ToString());
                // 1620 is the same value used elsewhere in this class for failures.
                returnValue = StatusCode.Failed;
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        #endregion

        #region Directory and File Removal Methods

        /// <summary>
        /// Remove an entire directory tree.
        /// </summary>
        /// <param name="dirName">Name of the directory stub.</param>
        public void RemoveDirectoryTree(string dirName)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"Directory name: {0}", dirName);

            try
            {
                if (Directory.Exists(dirName))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(dirName);

                    // Only an existing directory is removed. A missing one is logged and is not an
                    // error.
                    RecursiveDirectoryRemover(dirInfo);
                }
                else
                {
                    LOG.WriteLine(@"Directory does not exist.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Exception removing directory: {0}", ex.ToString());
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// This method removes directories and files that reside in them.
        /// </summary>
        /// <param name="dirInfo">The full path to the directory.</param>
        public void RemoveDirectoryTree(DirectoryInfo dirInfo)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // A null DirectoryInfo is the only case that throws. Every other failure is only
            // logged.
            if (dirInfo == null)
            {
                throw new ArgumentNullException(@"dirInfo");
            }

            LOG.WriteLine(@"Directory name: {0}", dirInfo.FullName);

            try
            {
                #region remove directory

                // We are about to remove the files, so check to see if they have attributes
                // that might would interfere with the removal of the file.
                RecursiveDirectoryRemover(dirInfo);

                #endregion
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Exception removing directory: {0}", ex.ToString());
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// This method removes all of the files and directories in the parameter
        /// directory and then removes itself. It is recursive to do all the lower
        /// directories as well.
        /// </summary>
        /// <param name="dirInfo">A directory info for the directory.</param>
        private void RecursiveDirectoryRemover(DirectoryInfo dirInfo)
        {
            // ************************************
            // Delete all the contained files.
            // ************************************
            FileInfo[] files = dirInfo.GetFiles();
            foreach (FileInfo currentfile in files)
            {
                // ************************************
                // We are about to delete the file, so
                // check to see if it has attributes
                // that might would interfere with
                // the delete operation.
                // ************************************
                try
                {
                    // Clearing attributes first lets read-only files be deleted. A failure here is
                    // logged, and the delete is still tried.
                    File.SetAttributes(currentfile.FullName, FileAttributes.Normal);
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"INFO: Problem setting file attributes: " + ex.Message);
                }

                try
                {
                    File.Delete(currentfile.FullName);
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"INFO: RecursiveDirectoryRemover(): {0}, {1},", dirInfo.FullName, ex.Message);
                }
            }

            // ************************************
            // Recursively delete all the subfolders.
            // ************************************
            DirectoryInfo[] childDirectories = dirInfo.GetDirectories();
            // Children are removed depth first, so each folder's files are cleared with attributes
            // reset before Directory.Delete is called on it.
            foreach (DirectoryInfo childDirectory in childDirectories)
            {
                RecursiveDirectoryRemover(childDirectory);
            }

            // ************************************
            // Now remove the actual directory.
            // ************************************
            try
            {
                // The recursive delete removes anything left behind. Its failure is only logged,
                // so the caller cannot tell whether the tree is gone.
                Directory.Delete(dirInfo.FullName, true);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"Directroy did not delete: {0}: {1}", dirInfo.FullName, ex.Message);
            }
        }

        /// <summary>
        /// This method schedules a command that removes the directory about a minute from now.
        /// This is not guaranteed, but if the user doesn't touch anything the system
        /// will usually get to it within 1 to 5 minutes. The task is created in "once" mode
        /// so that it also works on XP and 2003.
        /// </summary>
        /// <param name="dir">The directory that we want to remove afterall.</param>
        public void RemoveDirectoryTimeDelayed(string dir)
        {
            string arguments = "";
            try
            {
                // A quote in the directory name would close the escaped quotes around the /tr
                // command early, so such names are refused before anything is started.
                if (!string.IsNullOrEmpty(dir) && dir.IndexOf('"') >= 0)
                {
                    LOG.WriteLine(@"Directory name contains a quote, remove not scheduled: {0}", dir);
                    return;
                }

                ProcessStartInfo startinfo = new ProcessStartInfo("net");
                startinfo.Arguments = "start Schedule";
                startinfo.WindowStyle = ProcessWindowStyle.Hidden;
                // The Schedule service is started with "net start" first, because schtasks needs
                // it. This process is not waited on.
                Process.Start(startinfo);

                TimeSpan delay = new TimeSpan(0, 1, 0);
                ProcessStartInfo startup = new ProcessStartInfo("schtasks");
                startup.WindowStyle = ProcessWindowStyle.Hidden;

                arguments = " /create /tn RemoveInstallerDirectory /tr ";
                arguments += "\"";   // open the tr arguments
                arguments += "cmd /c rmdir /s /q ";   // change this to command line cmd
                // The inner quotes are written as \" so they survive inside the outer quoted /tr
                // value. The result looks like /tr "cmd /c rmdir /s /q \"C:\dir\"".
                arguments += "\\\"";     // open the directory
                arguments += dir;
                arguments += "\\\"";     // close the directory
                arguments += "\""; // close the tr arguments
                arguments += " /sc once /st ";  // the /sc method for xp
                DateTime now;
                // try to make the seconds flow over on to the next minute
                do
                {
                    now = DateTime.Now;  // get the current seconds on the system clock
                }
                while (now.Second < 30);
                DateTime time = DateTime.Now + delay; // get the current time plus a minute
                // use the time plus minute for the /st method instead of immediate.
                arguments += time.ToString(@"HH:mm:ss", CultureInfo.InvariantCulture);  // only grab the hour:min:sec part as a string
                arguments += " /ru System";  // run as the system account

                startup.Arguments = arguments;
                Process.Start(startup);

                LOG.WriteLine(@"Remove Installer Directory scheduled: schtasks {0}", arguments);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"Failed to schedule remove directory: schtasks {0}", arguments);
                LOG.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// This runs a command as a process.
        /// </summary>
        /// <param name="exePath">The path to the executable.</param>
        /// <returns>Exit code from command.</returns>
        public int RunCommand(string exePath)
        {
            return RunCommand(exePath, null, null, null);
        }

        /// <summary>
        /// This runs a command as a process.
        /// </summary>
        /// <param name="exePath">The path to the executable</param>
        /// <param name="arguments">The arguments for the executable.</param>
        /// <returns>Exit code from command.</returns>
        public int RunCommand(string exePath, string arguments)
        {
            return RunCommand(exePath, arguments, null, null);
        }

        /// <summary>
        /// This runs a command as a process.
        /// </summary>
        /// <param name="exePath">The path to the executable</param>
        /// <param name="arguments">The arguments for the executable.</param>
        /// <param name="workingDir">The work directory for the executable.</param>
        /// <returns>Exit code from command.</returns>
        public int RunCommand(string exePath, string arguments, string workingDir)
        {
            return RunCommand(exePath, arguments, workingDir, null);
        }

        /// <summary>
        /// This runs a command as a process.
        /// </summary>
        /// <param name="exePath">The path to the executable</param>
        /// <param name="arguments">The arguments for the executable.</param>
        /// <param name="workingDir">The work directory for the executable.</param>
        /// <param name="clearText">A string in the argument list that is sensitive and should be masked.</param>
        /// <returns>Exit code from command.</returns>
        public int RunCommand(string exePath, string arguments, string workingDir, string clearText)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            int returnValue = 0;

            Process p = null;
            string output = string.Empty;
            string errorOutput = string.Empty;

            try
            {
                p = new Process();
                // UseShellExecute must be false to redirect stdout and stderr.
                p.StartInfo.UseShellExecute = false; // We want to read some output so no shell.

                #region Create process arguments.

                // Process name.
                p.StartInfo.FileName = exePath;
                LOG.WriteLine(@"  Exe:  {0}", p.StartInfo.FileName);

                // Command line arguments for process.
                if (!string.IsNullOrEmpty(arguments))
                {
                    p.StartInfo.Arguments = arguments;

                    if (string.IsNullOrEmpty(clearText))
                    {
                        LOG.WriteLine(@"  Args: {0}", p.StartInfo.Arguments);
                    }
                    else
                    {
                        // Every occurrence of clearText is masked in the log only. The process
                        // still receives the real arguments.
                        LOG.WriteLine(@"  Args: {0}", arguments.Replace(clearText, @"*********"));
                    }
                }

                // Working directory.
                if (!string.IsNullOrEmpty(workingDir))
                {
                    p.StartInfo.WorkingDirectory = workingDir;
                    LOG.WriteLine(@"  Dir:  {0}", p.StartInfo.WorkingDirectory);
                }

                #endregion

                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;

                p.Start();

                // Get the output.
                StreamReader errorReader = p.StandardError;
                Thread errorThread = new Thread(new ThreadStart(delegate() { errorOutput = errorReader.ReadToEnd(); }));
                errorThread.Start();
                output = p.StandardOutput.ReadToEnd();
                errorThread.Join();

                // Standard exit and status.
                p.WaitForExit();
                returnValue = p.ExitCode;
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"Exception when running command.");
                LOG.WriteLine(ex.ToString());
                // Start failures are rethrown rather than turned into an exit code. The process is
                // still closed in finally.
                throw;
            }
            finally
            {
                if (p != null)
                {
                    p.Close();
                }
            }

            LOG.WriteLine(@"----- Begin Standard Output -----");
            LOG.WriteLine(output);
            LOG.WriteLine(@"----- End Standard Output -----");

            LOG.WriteLine(@"----- Begin Standard Error -----");
            LOG.WriteLine(errorOutput);
            LOG.WriteLine(@"----- End Standard Error -----");

            LOG.WriteLine(@"  ExitCode: {0}", returnValue);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        #endregion

        #region registry methods

        /// <summary>
        /// This set a key's value. Creates keys and sub keys as needed.
        /// </summary>
        /// <param name="hive">The HKey where the key the value lives.</param>
        /// <param name="key">The key name.</param>
        /// <param name="name">The value name.</param>
        /// <param name="value">The value to set.</param>
        /// <returns>bool indicating true = success, false = failure.</returns>
        public bool RegistrySetValue(HKey hive, string key, string name, object value)
        {
            // An empty key is rejected as well as a null one. The value name may be empty, which
            // addresses the key's default value.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(@"key");
            }
            if (name == null)
            {
                throw new ArgumentNullException(@"name");
            }
            if (value == null)
            {
                throw new ArgumentNullException(@"value");
            }

            LOG.WriteLine(@"RegistrySetValue()-> hive:  {0}", hive);
            LOG.WriteLine(@"RegistrySetValue()-> key:   {0}", key);
            LOG.WriteLine(@"RegistrySetValue()-> name:  {0}", name);

            // Values whose name contains "password", in any case, go through WriteLineSecure with
            // the value as the text to hide.
            if (name.IndexOf(@"password", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                LOG.WriteLineSecure(value.ToString(), @"RegistrySetValue()-> value: {0}", value);
            }
            else
            {
                LOG.WriteLine(@"RegistrySetValue()-> value: {0}", value);
            }

            bool returnValue = true;

            RegistryKey theKey = null;
            try
            {
                switch (hive)
                {
                    case HKey.ClassesRoot:
                        theKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(key);
                        break;

                    case HKey.CurrentConfig:
                        theKey = Microsoft.Win32.Registry.CurrentConfig.CreateSubKey(key);
                        break;

                    case HKey.CurrentUser:
                        theKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key);
                        break;

                    case HKey.LocalMachine:
                        theKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key);
                        break;

                    case HKey.Users:
                        theKey = Microsoft.Win32.Registry.Users.CreateSubKey(key);
                        break;
                }

                // The value type follows the .NET type: an int is written as a DWORD and a string
                // as REG_SZ. Other objects are stored as their ToString text.
                if (theKey != null)
                {
                    theKey.SetValue(name, value);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"RegistrySetValue()-> {0}", ex.Message);
                returnValue = false;
            }
            finally
            {
                if (theKey != null)
                {
                    theKey.Close();
                }
            }

            LOG.WriteLine(@"");
            return returnValue;
        }

        /// <summary>
        /// Convenience method.
        /// </summary>
        /// <param name="hive">The hive key to search.</param>
        /// <param name="key">The key to get the value from.</param>
        /// <param name="name">The value name to get the value of.</param>
        /// <returns>An object containing the value. Use casting to get the type you are expecting.</returns>
        public object RegistryGetValue(HKey hive, string key, string name)
        {
            return RegistryGetValue(hive, key, name, null);
        }

        /// <summary>
        /// This method reads a registry value for a key in a specified hive.
        /// </summary>
        /// <param name="hive">The hive key to search.</param>
        /// <param name="key">The key to get the value from.</param>
        /// <param name="name">The value name to get the value of.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>An object containing the value. Use casting to get the type you are expecting.</returns>
        public object RegistryGetValue(HKey hive, string key, string name, object defaultValue)
        {
            LOG.WriteLine(@"RegistryGetValue()-> hive:    {0}", hive);
            LOG.WriteLine(@"RegistryGetValue()-> key:     {0}", key);
            LOG.WriteLine(@"RegistryGetValue()-> name:    {0}", name);
            LOG.WriteLine(@"RegistryGetValue()-> default: {0}", defaultValue);

            // A missing key, a missing value or any exception all give back defaultValue, which is
            // null in the three-argument overload.
            object returnValue = defaultValue;

            RegistryKey theKey = null;

            try
            {
                switch (hive)
                {
                    case HKey.ClassesRoot:
                        theKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(key);
                        break;

                    case HKey.CurrentConfig:
                        theKey = Microsoft.Win32.Registry.CurrentConfig.OpenSubKey(key);
                        break;

                    case HKey.CurrentUser:
                        theKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key);
                        break;

                    case HKey.LocalMachine:
                        theKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
                        break;

                    case HKey.Users:
                        theKey = Microsoft.Win32.Registry.Users.OpenSubKey(key);
                        break;
                }

                if (theKey != null)
                {
                    returnValue = theKey.GetValue(name, defaultValue);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"RegistryGetValue()-> {0}", ex.Message);
                returnValue = defaultValue;
            }
            finally
            {
                if (theKey != null)
                {
                    theKey.Close();
                }
            }

            LOG.WriteLine(@"RegistryGetValue()-> Returning: " + returnValue);

            LOG.WriteLine(@"");
            return returnValue;
        }

        /// <summary>
        /// This function deletes a value from the registry.
        /// </summary>
        /// <param name="hive">The HKey where the key lives.</param>
        /// <param name="key">The key name.</param>
        /// <param name="name">The value name.</param>
        /// <returns>bool indicating true = success, false = failure.</returns>
        public bool RegistryDeleteValue(HKey hive, string key, string name)
        {
            LOG.WriteLine(@"RegistryDeleteValue()-> hive: {0}", hive);
            LOG.WriteLine(@"RegistryDeleteValue()-> key:  {0}", key);
            LOG.WriteLine(@"RegistryDeleteValue()-> name: {0}", name);

            bool returnValue = true;

            RegistryKey theKey = null;

            try
            {
                switch (hive)
                {
                    case HKey.ClassesRoot:
                        theKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(key, true);
                        break;

                    case HKey.CurrentConfig:
                        theKey = Microsoft.Win32.Registry.CurrentConfig.OpenSubKey(key, true);
                        break;

                    case HKey.CurrentUser:
                        theKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key, true);
                        break;

                    case HKey.LocalMachine:
                        theKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, true);
                        break;

                    case HKey.Users:
                        theKey = Microsoft.Win32.Registry.Users.OpenSubKey(key, true);
                        break;
                }

                if (theKey != null)
                {
                    // DeleteValue throws when the value is missing, so that case returns false. A
                    // missing key logs "Key Not Found" and still returns true.
                    theKey.DeleteValue(name);
                    LOG.WriteLine(@"RegistryDeleteValue()-> Value Deleted");
                }
                else
                {
                    LOG.WriteLine(@"RegistryDeleteValue()-> Key Not Found.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"RegistryDeleteValue()-> {0}", ex.Message);
                returnValue = false;
            }
            finally
            {
                if (theKey != null)
                {
                    theKey.Close();
                }
            }

            LOG.WriteLine(@"");
            return returnValue;
        }

        /// <summary>
        /// This function deletes a sub key from a key in the registry.
        /// </summary>
        /// <param name="hive">The HKey where the key lives.</param>
        /// <param name="subKey">The sub key name</param>
        /// <returns>bool indicating true = success, false = failure.</returns>
        public bool RegistryDeleteSubKey(HKey hive, string subKey)
        {
            LOG.WriteLine(@"RegistryDeleteSubKey()-> HKey:   {0}", hive);
            LOG.WriteLine(@"RegistryDeleteSubKey()-> SubKey: {0}", subKey);

            bool returnValue = true;

            try
            {
                switch (hive)
                {
                    case HKey.ClassesRoot:
                        // DeleteSubKey throws when the key has subkeys or is missing, and both
                        // cases return false. Use RegistryDeleteSubKeyTree for a key with
                        // children.
                        Microsoft.Win32.Registry.ClassesRoot.DeleteSubKey(subKey);
                        break;

                    case HKey.CurrentConfig:
                        Microsoft.Win32.Registry.CurrentConfig.DeleteSubKey(subKey);
                        break;

                    case HKey.CurrentUser:
                        Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(subKey);
                        break;

                    case HKey.LocalMachine:
                        Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(subKey);
                        break;

                    case HKey.Users:
                        Microsoft.Win32.Registry.Users.DeleteSubKey(subKey);
                        break;
                }

                LOG.WriteLine(@"RegistryDeleteSubKey()-> SubKey Deleted.");
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"RegistryDeleteSubKey()-> {0}", ex.Message);
                returnValue = false;
            }

            LOG.WriteLine(@"");
            return returnValue;
        }

        /// <summary>
        /// This function deletes an entire subkeytree from the registry.
        /// </summary>
        /// <param name="hive">The HKey where the key lives.</param>
        /// <param name="subKeyTree">The sub key tree name</param>
        /// <returns>bool indicating true = success, false = failure.</returns>
        public bool RegistryDeleteSubKeyTree(HKey hive, string subKeyTree)
        {
            LOG.WriteLine(@"RegistryDeleteSubKeyTree()-> hive:       {0}", hive);
            LOG.WriteLine(@"RegistryDeleteSubKeyTree()-> subKeyTree: {0}", subKeyTree);

            bool returnValue = true;

            try
            {
                switch (hive)
                {
                    case HKey.ClassesRoot:
                        Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(subKeyTree);
                        break;

                    case HKey.CurrentConfig:
                        Microsoft.Win32.Registry.CurrentConfig.DeleteSubKeyTree(subKeyTree);
                        break;

                    case HKey.CurrentUser:
                        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(subKeyTree);
                        break;

                    case HKey.LocalMachine:
                        Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(subKeyTree);
                        break;

                    case HKey.Users:
                        Microsoft.Win32.Registry.Users.DeleteSubKeyTree(subKeyTree);
                        break;
                }

                LOG.WriteLine(@"RegistryDeleteSubKeyTree()-> SubKeyTree deleted.");
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"RegistryDeleteSubKeyTree()-> {0}", ex.Message);
                returnValue = false;
            }

            LOG.WriteLine(@"");
            return returnValue;
        }

        /// <summary>
        /// This method writes the contents of a registry hive to a file using Regedit and waits for the
        /// process to end.
        /// </summary>
        /// <param name="hive">Registry hive key.</param>
        /// <param name="subKey">The hive sub key</param>
        /// <param name="file">The file to save it all to.</param>
        public int RegistryExport(HKey hive, string subKey, string file)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            int returnValue = 0;

            StringBuilder args = new StringBuilder();
            // The key path is quoted so that names with spaces reach regedit as a single argument.
            args.Append("\"");

            switch (hive)
            {
                case HKey.ClassesRoot:
                    args.Append("HKEY_CLASSES_ROOT\\");
                    break;

                case HKey.CurrentConfig:
                    args.Append("HKEY_CURRENT_CONFIG\\");
                    break;

                case HKey.CurrentUser:
                    args.Append("HKEY_CURRENT_USER\\");
                    break;

                case HKey.LocalMachine:
                    args.Append("HKEY_LOCAL_MACHINE\\");
                    break;

                case HKey.Users:
                    args.Append("HKEY_USERS\\");
                    break;
            }

            args.Append(subKey);
            args.Append("\"");

            LOG.WriteLine(@"Key: {0}, File: {1}", args, file);

            // Quotes in the file or key would break the quoting on regedit's command line, so such
            // calls are skipped and return 1620.
            if ((file ?? string.Empty).IndexOf('"') >= 0 || (subKey ?? string.Empty).IndexOf('"') >= 0)
            {
                LOG.WriteLine(@"Key or file name contains a quote, export skipped.");
                returnValue = StatusCode.Failed;
            }
            else
            {
                // Regedit's exit code is not used. Success is judged only by the export file
                // existing afterwards, so an older file with the same name also counts as success.
                Process.Start("regedit", "/E \"" + file + "\" " + args.ToString()).WaitForExit();

                // Confirm file exists.
                if (File.Exists(file) == false)
                {
                    returnValue = StatusCode.Failed;
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// This method imports a registry file using Regedit and waits for the
        /// process to end.
        /// </summary>
        /// <param name="file">The file name with keys to import into the registry.</param>
        public int RegistryImport(string file)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            int returnValue = 0;

            LOG.WriteLine(@"File: {0}", file);

            if (File.Exists(file))
            {
                // /S suppresses regedit's confirmation dialog. A missing file returns 1620 without
                // running regedit.
                Process.Start("regedit", "/S /I \"" + file + "\"").WaitForExit();
            }
            else
            {
                returnValue = StatusCode.Failed;
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        #endregion

        #region File Tasks

        /// <summary>
        /// This function makes a backup copy of a file and appends a .nnn to it representing
        /// the next available sequence number, starting at 0001.
        /// </summary>
        /// <param name="file">The full path to the file to copy.</param>
        /// <returns>The full path to the new file.</returns>
        public string CreateFileBackupCopy(string file)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // Get the paths.
            string dir = Path.GetDirectoryName(file);

            // We are going to use the StringBuilder for the target file name and extension.
            //  Give it a starting value from the source file name path.
            StringBuilder fileWithExt = new StringBuilder(file);

            // The number we are going to start with is 1.   
            int iExtCount = 1;

            // This is a list of all of the files that already reside at the target directory
            // made up of the source filename and any associated file finds specifier
            // characters such that the extension will be filled with some kind
            // of directory listing data.
            string[] files = new string[0];

            try
            {
                // files[] = full path and file name, which should look like the file parameter here.
                files = Directory.GetFiles(dir, Path.GetFileNameWithoutExtension(file) + @".*");
            }
            catch (Exception ex)
            {
                LOG.WriteLine(ex.ToString());
            }

            foreach (string s in files)
            {
                // Try to convert the extension to a number.
                int k = 0;
                string temp = Path.GetExtension(s).TrimStart(new char[] { '.' });
                try
                {
                    k = Convert.ToInt32(temp, 10);

                    // If the found extension number is larger than current,
                    //  use it as a starting string.
                    if (iExtCount <= k)
                    {
                        iExtCount = k + 1;
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"Creating file extension: {0}", ex.Message);
                    k = 1;
                }
            }

            // This updates the destination file name with the extension type.
            // Format supports magnitude up to 9999.
            fileWithExt.AppendFormat(@".{0:000#}", iExtCount);

            LOG.WriteLine(@"Original file: {0}", file);
            LOG.WriteLine(@"Backup file: {0}", fileWithExt);

            // Now simply copy the file to the backup name.
            try
            {
                // File.Copy is called without overwrite, so an existing target throws and is only
                // logged. The backup name is still returned even when no copy was made.
                File.Copy(file, fileWithExt.ToString());
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"Error: File copy failed");
                LOG.WriteLine(@"Exception: {0}", ex.Message);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return fileWithExt.ToString();
        }

        /// <summary>
        /// This method removes duplicate paths and strips out the staging area
        /// and temp directories. Make sure the data ends with the semi-colon.
        /// </summary>
        /// <param name="data">Semi-colon delineated list of files and file names.</param>
        /// <param name="searchPattern">A string to search for to exclude from the return list.</param>
        /// <returns>the cleaned up PATH string.</returns>
        public string RemoveDupPathsAndStrip(string data, string searchPattern)
        {
            #region initial values

            // Get the list of paths.
            string[] installationEnvironmentDirectoryValues = data.Split(new char[] { ';' });

            bool dupe = false;
            string searchParameter = string.Empty;
            List<string> newEnv = new List<string>();

            // Create the string to search for, removing the environment paths that depend upon
            // drive letter change ie %TEMP%, etc...
            if (string.IsNullOrEmpty(searchPattern))
            {
                // With no pattern, "??" is used as the search text. This only drops entries that
                // literally contain two question marks, so in practice only duplicates are
                // removed.
                searchParameter = "??";
            }
            else
            {
                searchParameter = searchPattern.ToUpperInvariant();
            }

            #endregion

            #region replace

            // Example: "C:\A;c:\a;D:\Temp\x;" with pattern "temp" keeps "C:\A" and the empty entry
            // after the final ';'. The output is "C:\A": the comparison ignores case, the first
            // spelling is kept, and the empty entry's separator is trimmed at the end.
            foreach (string d in installationEnvironmentDirectoryValues)
            {
                // Don't add paths that include one of our specified paths in it, this
                // check is a convenient step. This replaces calculations to remove these
                // system environment paths since they change with each restart.
                // Also placed in an if statement to not add bogus environment paths.
                if (d.ToUpperInvariant().Contains(searchParameter) == false)
                {
                    // Now compare to see if this environment has already been added. These
                    // are path name environment items.
                    dupe = false;
                    foreach (string e in newEnv)
                    {
                        if (d.Equals(e, StringComparison.OrdinalIgnoreCase))
                        {
                            dupe = true;
                        }
                    }

                    // If not found yet, then add it.
                    if (dupe == false)
                    {
                        newEnv.Add(d);
                    }
                }
            }

            #endregion

            #region build result string

            StringBuilder sb = new StringBuilder(string.Empty);
            foreach (string e in newEnv)
            {
                sb.Append(e + @";");
            }

            // Remove the extra semi-colon.
            return sb.ToString().TrimEnd(new char[] { ';' });

            #endregion
        }

        #endregion

        #region MSMQ

        /// <summary>
        /// This functions deletes all of the on demand file conversion message queues.
        /// </summary>
        public void DeleteOnDemandConversionMessageQueues()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // The microsoft distributed transaction service is a prerequiset for
            // the use of queues and must be running.
            bool msdtc = false;
            try
            {
                // The MSDTC status is taken before anything is changed, so it can be put back at
                // the end. An unknown service rethrows, unlike the MSMQ branch, which returns
                // quietly.
                ServiceController msdtcService = new ServiceController(@"MSDTC");
                msdtc = msdtcService.Status == ServiceControllerStatus.Running;
            }
            catch (Exception ex)
            {
                LOG.WriteLine(ex.ToString());
                LOG.WriteLine(@"MSDTC Service not installed.");
                LOG.AddWarning(@"Microsoft Distributed Transaction Service not available.");
                throw;
            }

            // MSMQ must be running and is a prerequisite.
            bool msmq = false;
            try
            {
                ServiceController msmqService = new ServiceController(@"MSMQ");
                msmq = msmqService.Status == ServiceControllerStatus.Running;

                // MSMQ is started only when it was not already running, and it is stopped again
                // afterwards in that case only.
                if (msmq == false)
                {
                    this.StartService(@"MSMQ");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"Skipping Message Queue deletion do to error...");
                LOG.WriteLine(ex.ToString());
                LOG.TraceExit(MethodInfo.GetCurrentMethod());
                return;
            }

            // Delete all 4 of the conversion file status queues.
            this.DeleteQueue(@".\private$\conversionspending");
            this.DeleteQueue(@".\private$\conversionsprocessing");
            this.DeleteQueue(@".\private$\conversionscomplete");
            this.DeleteQueue(@".\private$\conversionsscheduled");

            // Restore services to their original state.
            if (msmq == false)
            {
                this.StopService(@"MSMQ", false);
            }

            // MSDTC is put back to its earlier state: started if it was running, stopped
            // otherwise.
            if (msdtc)
            {
                this.StartService(@"MSDTC");
            }
            else
            {
                this.StopService(@"MSDTC", false);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// This method deletes a queue. This method only works if MSMQ is running.
        /// </summary>
        /// <param name="queueName">The queue to delete.</param>
        public void DeleteQueue(string queueName)
        {
            try
            {
                // MessageQueue.Exists only accepts local paths such as ".\private$\name".
                if (MessageQueue.Exists(queueName))
                {
                    LOG.WriteLine(@"Deleting Queue: " + queueName);
                    MessageQueue.Delete(queueName);
                }
                else
                {
                    LOG.WriteLine(@"Queue not found: " + queueName);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: " + ex.Message);
            }
        }

        #endregion

        #region Acrobat Support

        /// <summary>
        /// This optional method checks for a version of acrobat specified by the build parameters
        /// and returns true if the version meets the check criteria of false if it does not.
        /// </summary>
        /// <param name="major">Minimum version of Acrobat to allow install to continue.</param>
        /// <param name="minor">Minimum version of Acrobat to allow install to continue.</param>
        /// <param name="build">Minimum version of Acrobat to allow install to continue.</param>
        /// <returns>True = Acrobat Installed and version is greater than or equal to cutoff version.</returns>
        public bool IsAcrobatInstalled(int major, int minor, int build)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            bool returnValue = false;

            LOG.WriteLine(@"Looking for Acrobat version: {0}.{1}.{2}", major, minor, build);

            try
            {
                // An empty value name reads the default value of the InstallPath key. This is only
                // ever the Acrobat 8.0 key, whatever major version is asked for.
                string acrobatPath = RegistryGetValue(HKey.LocalMachine, @"SOFTWARE\Adobe\Adobe Acrobat\8.0\InstallPath", string.Empty) as string;

                if (string.IsNullOrEmpty(acrobatPath))
                {
                    LOG.WriteLine(@"Acrobat 8.0 installation path not found.");
                    returnValue = false;
                }
                else
                {
                    LOG.WriteLine("Checking file version: " + acrobatPath + "\\Acrobat.dll");
                    if (File.Exists(acrobatPath + "\\Acrobat.dll"))
                    {
                        // Read the file version and compare.
                        FileVersionInfo f = FileVersionInfo.GetVersionInfo(acrobatPath + "\\Acrobat.dll");
                        LOG.WriteLine(@"Adobe Acrobat {0} detected.", f.FileVersion.ToString());

                        // The major version must match exactly. A newer major version counts as
                        // not installed. Within it, minor and build are minimums: asking for 8.1.0
                        // accepts 8.1.2 and 8.2.0, but refuses 8.0.9.
                        if (f.FileMajorPart != major)
                        {
                            returnValue = false;
                        }
                        else
                        {
                            if (f.FileMinorPart < minor)
                            {
                                returnValue = false;
                            }
                            else
                            {
                                if ((f.FileMinorPart == minor) && (f.FileBuildPart < build))
                                {
                                    returnValue = false;
                                }
                                else
                                {
                                    returnValue = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        LOG.WriteLine("File does not exist: indeterminate version of Adobe Acrobat");
                        returnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Exception checking for Acrobat: {0}", ex.ToString());
                returnValue = false;
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// This method removes the temp directory used by the installer to process the
        /// installation of the software and creates RunOnce entries to remove the temp
        /// directory and the staging area after the next restart.
        /// </summary>
        public void DeleteTempDirectories()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            try
            {
                LOG.WriteLine(@"Deleting Temp Directory: " + GD.InstallationTempDirectory);
                // The tree is removed now where possible. The RunOnce entries below cover whatever
                // is still locked and run at the next logon after a restart.
                this.RemoveDirectoryTree(GD.InstallationTempDirectory);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Exception deleting directory: {0}", ex.ToString());
            }

            // At this point, restarting the machine is likely to be required.
            // Make sure and provide a way to remove the temp directory after restart.
            LOG.WriteLine(@"Creating RunOnce entry to remove temp working directory.");
            StringBuilder command = new StringBuilder(System.Environment.GetEnvironmentVariable(@"ComSpec"));
            // ComSpec plus /C RMDIR /S /Q removes the folder without prompting. The path is
            // quoted, so a path with spaces stays one argument.
            command.Append(@"  /C RMDIR /S /Q  """);
            command.Append(GD.InstallationTempDirectory);
            command.Append("\"");

            // command is a StringBuilder, so RegistrySetValue stores its ToString text as a string
            // value.
            this.RegistrySetValue(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", @"RemoveInstallerTemp", command);

            LOG.WriteLine(@"Creating RunOnce entry to remove staging area.");
            command = new StringBuilder(System.Environment.GetEnvironmentVariable(@"ComSpec"));
            command.Append(@"  /C RMDIR /S /Q  """);
            command.Append(GD.StagingArea);
            command.Append("\"");
            this.RegistrySetValue(HKey.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", @"RemoveInstallerStaging", command);

            // ************************************
            // The C:\InstallerTempSource is created
            // only for Express or FFPm migrations.
            // The RemoveInstallerTemp directory is
            // for the Print Manager install based
            // off of source on the DVD.
            // ************************************
            this.RemoveDirectoryTree(@"C:\InstallerTempSource");

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// This method sanitizes the log files of this run: every password the installer holds in
        /// GlobalData is masked with "*****", as LOG.WriteLineSecure masks it in its own lines.
        /// The logs of the tools the installer started (scripts, MSI logs, spools) may carry a
        /// password in clear text. A log that contains one is written to a temporary copy, which is
        /// then renamed to the log's name. Logs without a password are left untouched.
        /// </summary>
        public void SanitizeLogFiles()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            string[] secrets = new string[] { GD.XdlAdminAccountPassword, GD.ProcessManagerAdminAccountPassword, GD.CmsDBPassword, GD.CmsProxyPassword, GD.CurrentUserPassword };

            // The logs of this run sit beside this log and start with its time prefix, as
            // InstallerLog and CreateALogName name them.
            string prefix = LOG.TimePrefix.ToString(LOG.PrefixFormat, CultureInfo.InvariantCulture);
            string[] files = new string[0];
            try
            {
                files = Directory.GetFiles(Path.GetDirectoryName(LOG.LogFilePath), prefix + "*.log", SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: {0}", ex.ToString());
            }

            foreach (string file in files)
            {
                // This line is written before the file is read, so that it is kept when the file
                // is this log itself.
                LOG.WriteLine(@"Sanitizing log file: {0}", file);
                string tempFile = file + ".tmp";
                try
                {
                    string text;
                    Encoding encoding;
                    // The encoding found (BOM, or UTF-8 without one, as InstallerLog writes) is
                    // kept for the copy.
                    using (StreamReader reader = new StreamReader(file, new UTF8Encoding(false), true))
                    {
                        text = reader.ReadToEnd();
                        encoding = reader.CurrentEncoding;
                    }

                    bool changed = false;
                    foreach (string secret in secrets)
                    {
                        if (!String.IsNullOrEmpty(secret) && text.Contains(secret))
                        {
                            text = text.Replace(secret, "*****");
                            changed = true;
                        }
                    }

                    if (changed)
                    {
                        using (StreamWriter writer = new StreamWriter(tempFile, false, encoding))
                        {
                            writer.Write(text);
                        }
                        File.Delete(file);
                        File.Move(tempFile, file);
                        LOG.WriteLine(@"  Password text masked in: {0}", Path.GetFileName(file));
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"INFO: Unable to sanitize log file: {0}", file);
                    LOG.WriteLine(@"INFO: {0}", ex.ToString());
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #region IIS

        /// <summary>
        /// This method tests if IIS is installed on the local machine or not.
        /// </summary>
        /// <returns>true == IIS installed, false == not installed.</returns>
        public bool IsInternetInformationServerInstalled()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            // The result starts true and any single missing component turns it false for good.
            // Every component is still logged.
            bool returnValue = true;

            int reg;
            string location = string.Empty;
            string[] items;
            string[] items2;

            // XP and Server 2003 read the OC Manager subcomponent flags. Later systems read the
            // InetStp component flags, and every listed component must be present.
            if ((GD.OperatingSystem == GlobalData.OsProduct.XP) || (GD.OperatingSystem == GlobalData.OsProduct.Server2003))
            {
                // Have to use 2 levels to ensure all components are installed correctly.
                location = @"Software\Microsoft\Windows\CurrentVersion\Setup\OC Manager\Subcomponents";
                items = new string[] {
                    @"iis_common",
                    @"iis_inetmgr",
                    @"iis_www" };
                // According to W2003 Peer Guide, these are not installed automatically.
                items2 = new string[] {
                    @"iis_ftp",
                    @"iis_asp",
                    @"iis_internetdataconnector",
                    @"iis_serversideincludes",
                    @"aspnet"
                };
            }
            else
            {
                location = @"SOFTWARE\Microsoft\InetStp\Components";
                items = new string[] {
                    @"ADSICompatibility",
                    @"AnonymousAuthentication",
                    @"AnonymousAuthenticationBinaries",
                    @"ASP",
                    @"ASPBinaries",
                    @"ASPNET",
                    @"BasicAuthentication",
                    @"BasicAuthenticationBinaries",
                    @"Caching",
                    @"CachingBase",
                    @"CompressionBinaries",
                    @"CoreWebEngine",
                    @"DefaultDocument",
                    @"DirectoryBrowse",
                    @"HttpCache",
                    @"HttpCompressionStatic",
                    @"HttpErrors",
                    @"HttpLogging",
                    @"HttpLoggingBinaries",
                    @"HttpProtocol",
                    @"ISAPIExtensions",
                    @"ISAPIFilter",
                    @"LegacyScripts",
                    @"LegacySnapin",
                    @"ManagedCodeAssemblies",
                    @"ManagementConsole",
                    @"Metabase",
                    @"NetFxEnvironment",
                    @"NetFxExtensibility",
                    @"ProcessModel",
                    @"ProcessModelLibraries",
                    @"RequestFiltering",
                    @"RequestFilteringBinaries",
                    @"RequestMonitor",
                    @"SharedLibraries",
                    @"StaticContent",
                    @"W3SVC",
                    @"WASConfigurationAPI",
                    @"WindowsAuthentication",
                    @"WindowsAuthenticationBinaries",
                    @"WMICompatibility" };

                items2 = null;
            }

            #region Loop checking each element in the lists above to see if it is installed.

            foreach (string item in items)
            {
                // Each flag is cast to int, so these values must be DWORDs. A missing value gives
                // 0 and marks IIS as not installed.
                reg = (int)RegistryGetValue(HKey.LocalMachine, location, item, 0);

                if (reg == 0)
                {
                    returnValue = false;
                    LOG.WriteLine(@"{0} not installed.", item);
                }
                else
                {
                    LOG.WriteLine(@"{0} subcomponent found.", item);
                }
            }

            // The second list is checked only on Server 2003. On XP it is built but not checked.
            if (GD.OperatingSystem == GlobalData.OsProduct.Server2003)
            {
                foreach (string item in items2)
                {
                    reg = (int)RegistryGetValue(HKey.LocalMachine, location, item, 0);

                    if (reg == 0)
                    {
                        returnValue = false;
                        LOG.WriteLine(@"{0} not installed.", item);
                    }
                    else
                    {
                        LOG.WriteLine(@"{0} subcomponent found.", item);
                    }
                }
            }

            #endregion

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        #endregion

        #region MSI Installer
        /// <summary>
        /// This function removes a .msi package from the controller. This only works if the
        /// msi package that is referenced is actually installed on the local machine. This
        /// calls the native MsiQueryProductState function as a wrapper.
        /// </summary>
        /// <param name="productCode">Actual Microsoft .msi package name.</param>
        /// <param name="productName">Display name of the product, for logging and errors.</param>
        /// <returns>bool indicating success or failure.</returns>
        public bool RemoveMsiPackage(string productCode, string productName)
        {
            bool returnValue = true;

            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"Package: {0}, Code: {1}", productName, productCode);

            // Only run the uninstall when the product is reported as installed.
            int i = NativeMethods.MsiQueryProductState(productCode);
            // Only INSTALLSTATE_DEFAULT, meaning installed for this user context, triggers
            // removal. Absent, advertised or unknown products are reported as not installed and
            // return true.
            if (i == NativeMethods.INSTALLSTATE_DEFAULT)
            {
                LOG.WriteLine(@"Install state: InstallStateDefault");

                string removeLogFile = LOG.CreateALogName(@"Remove." + productName);
                try
                {
                    Process remove = new Process();
                    remove.StartInfo.FileName = @"msiexec.exe";

                    // Make sure the user is not allowed to cancel the uninstall process.
                    remove.StartInfo.Arguments = " /qb!";
                    remove.StartInfo.Arguments += " /Lv* \"" + removeLogFile + "\"";

                    // Send the value of product code to msiexe.exe to invoke the uninstaller.
                    // Prevent it from automatically rebooting.
                    remove.StartInfo.Arguments += " REBOOT=ReallySuppress /x" + productCode;

                    LOG.WriteLine(@"Run msiexec.exe with arguments: {0}", remove.StartInfo.Arguments);

                    remove.Start();
                    remove.WaitForExit();
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"Error: running msiexec.exe. Ignore maybe Yes? No?.");
                    LOG.WriteLine(@"Exception Message: " + ex.Message);
                    returnValue = false;
                }
            }
            else
            {
                LOG.WriteLine(@"Product is NOT Installed");
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }
        #endregion

        #region Other file methods.

        /// <summary>
        /// This method changes the specified file attributes for a file at a specified
        /// location.
        /// </summary>
        /// <param name="path">Path to directory where file exists.</param>
        /// <param name="searchPattern">wildcard search pattern.</param>
        /// <param name="attributes">Combined file attributes.</param>
        /// <param name="searchOption">Recursive search or not.</param>
        public void SetFileAttributes( string path, string searchPattern, FileAttributes attributes, SearchOption searchOption )
        {
            LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

            try
            {
                // A bad path or pattern is logged and nothing is changed. A failure on one file
                // does not stop the rest.
                DirectoryInfo dir = new DirectoryInfo( path );
                FileInfo[] files = dir.GetFiles( searchPattern, searchOption );

                foreach ( FileInfo file in files )
                {
                    try
                    {
                        // The attributes given replace the whole set on each file; they are not
                        // added to the existing ones.
                        File.SetAttributes( file.FullName, attributes );
                    }
                    catch ( Exception ex )
                    {
                        LOG.WriteLine( "INFO: Problem setting file attributes: " + ex.Message );
                    }
                }
            }
            catch ( Exception ex )
            {
                LOG.WriteLine( @"INFO: {0}", ex.ToString() );
            }

            LOG.TraceExit( MethodInfo.GetCurrentMethod() );
        }
        #endregion
    }
}
