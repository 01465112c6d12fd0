/*
 * Writes a plain-text install log under the Program Files log folder. Each log is one file named
 * "<yyyy.MM.dd.HH.mm>.Install.<feature>.log", and the constructor writes its header. Every write
 * opens the file in append mode, writes and closes it while holding a per-instance lock, and write
 * failures are swallowed. The dump methods (system, network, drives, environment, region and
 * culture) all write through those same helpers. Warnings and registry dumps go to extra
 * InstallerLog instances that share this log's time prefix and are created on demand, and the
 * finalizer appends a closing block with elapsed times.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Text;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;
using System.Globalization;
using System.Diagnostics;

namespace Obrefen.CalveLor.Installer.Support
{
    /// <summary>
    /// Each instance owns one log file; the file path and time prefix are fixed by the constructor,
    /// and later calls only append to that file.
    /// </summary>
    [Serializable()]
    public class InstallerLog
    {
        const string separatorLine = "===================================================================================================";

        /// <summary>
        /// Stays null until AddWarning or a LogWarning overload runs; only AddWarning adds messages
        /// to it.
        /// </summary>
        private Collection<string> _warningsList;
        /// <summary>
        /// Full path of this log, built once in the constructor and used by every write method.
        /// </summary>
        private readonly string _logFile;
        private readonly string _logDir;
        /// <summary>
        /// Empty until the first warning call; that call creates a second InstallerLog and keeps
        /// only its file path here.
        /// </summary>
        private string _warningsLogFile = String.Empty;
        /// <summary>
        /// Readonly, but the constructor replaces it with the start time it is given and may stamp
        /// it again if that file name is taken.
        /// </summary>
        private readonly DateTime _timePrefix = DateTime.Now;
        /// <summary>
        /// Moment of construction; the finalizer measures elapsed and interview time from here, not
        /// from _timePrefix.
        /// </summary>
        private readonly DateTime startTime = DateTime.Now;
        private readonly string logFileName;
        private readonly string logFeatureName;
        /// <summary>
        /// Shared singleton; the constructor writes the version into it, and the finalizer, the
        /// dumps and the secure writes read from it.
        /// </summary>
        private readonly GlobalData GD = GlobalData.Instance;
        /// <summary>
        /// Guards every open-append-close cycle on this instance. Other InstallerLog instances have
        /// their own locks, even if they point at the same file.
        /// </summary>
        private readonly object logFileLock = new object();
        /// <summary>
        /// Both processing times start as the construction moment, so if a caller never sets them
        /// the finalizer reports zero for those spans.
        /// </summary>
        private DateTime _processingTimeStart = DateTime.Now;
        private DateTime _processingTimeEnd = DateTime.Now;

        #region MISCELLANEOUS INSTALLER LOG PROPERTIES
        /// <summary>
        /// Stamp used in this log's file name and passed on to the warnings and registry-dump logs
        /// so their names share the prefix.
        /// </summary>
        public DateTime TimePrefix
        {
            get { return _timePrefix; }
        }

        /// <summary>
        /// Minute resolution, so two logs for the same feature started within the same minute get
        /// the same file name.
        /// </summary>
        public string PrefixFormat
        {
            get { return "yyyy.MM.dd.HH.mm"; }
        }

        /// <summary>
        /// Null until a warning method has been called, so callers must check for null before
        /// enumerating.
        /// </summary>
        public Collection<string> WarningsList
        {
            get { return this._warningsList; }
        }

        public string LogFilePath
        {
            get { return this._logFile; }
        }

        /// <summary>
        /// Asks the native short-path lookup to fill a 260-character buffer. The file already
        /// exists because the constructor wrote its header, and the lookup needs an existing path.
        /// </summary>
        public string LogFileShortPath
        {
            get
            {
                StringBuilder pathBuilder = new StringBuilder(260);
                NativeMethods.GetShortPathName(this._logFile, pathBuilder, pathBuilder.Capacity);
                return pathBuilder.ToString();
            }
        }

        public string WarningsLogFilePath
        {
            get { return this._warningsLogFile; }
        }

        /// <summary>
        /// Returns the short form of the log folder, not the full path held in _logDir.
        /// </summary>
        public string LogDirectory
        {
            get
            {
                StringBuilder pathBuilder = new StringBuilder(260);
                NativeMethods.GetShortPathName(this._logDir, pathBuilder, pathBuilder.Capacity);
                return pathBuilder.ToString();
            }
        }

        /// <summary>
        /// Write-only; the finalizer reads it to split the run into "Interview" (start to here) and
        /// "Process" (here to ProcessTimeEnd).
        /// </summary>
        public DateTime ProcessTimeStart
        {
            set { _processingTimeStart = value; }
        }

        public DateTime ProcessTimeEnd
        {
            set { _processingTimeEnd = value; }
        }


        #endregion

        #region CONSTRUCTORS / DESTRUCTORS
        /// <summary>
        /// Uses the current time as the log's start stamp.
        /// </summary>
        public InstallerLog(string featureName)
            : this(featureName, DateTime.Now)
        {
        }

        /// <summary>
        /// Builds the path "&lt;ProgramFiles&gt;\Obrefen\CalveLor\Logs", creates the folder if
        /// needed (failures propagate to the caller), publishes the installer version into
        /// GlobalData, and writes the header block. For feature "Core" the file is
        /// "&lt;yyyy.MM.dd.HH.mm&gt;.Install.Core.log" in that folder.
        /// </summary>
        public InstallerLog(string featureName, DateTime logStartTime)
        {
            this._timePrefix = logStartTime;
            StringBuilder pathBuilder = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            pathBuilder.Append(@"\Obrefen\CalveLor\Logs");
            this._logDir = pathBuilder.ToString();

            try
            {
                if (!Directory.Exists(this._logDir))
                {
                    Directory.CreateDirectory(this._logDir);
                }
            }
            catch
            {
                throw;
            }

            // The stored feature name already carries the "Install." prefix, and the warning
            // methods reuse it.
            this.logFeatureName = "Install." + featureName;

            // This default is kept for the revision fields if the assembly has no
            // BuildInfoAttribute. In that case the lookup yields null, and the default is kept.
            BuildInfoAttribute buildInfoAttr = new BuildInfoAttribute("0.0.0.0 [unknown]", "000", "000");   //Default in case the attribute cannot be read from the assembly.
            try
            {
                // GetCustomAttribute returns null when the attribute is absent, and the ?? keeps
                // the default. GD.Version is overwritten by every construction, including the
                // warnings and registry-dump logs.
                buildInfoAttr = (BuildInfoAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(BuildInfoAttribute)) ?? buildInfoAttr;
                GD.Version = buildInfoAttr.Version;
            }
            catch
            {
                GD.Version = "0.0.0.0 [unknown]";
            }

            // Every write of the header happens under the instance lock, the same lock the write
            // helpers use.
            lock (this.logFileLock)
            {
                pathBuilder = new StringBuilder(String.Empty);
                pathBuilder.AppendFormat("{0}.{1}.log", TimePrefix.ToString(PrefixFormat, CultureInfo.InvariantCulture), logFeatureName);
                logFileName = pathBuilder.ToString();
                this._logFile = Path.Combine(this._logDir, this.logFileName);

                //If file already exists, then create a new one.
                if (File.Exists(this._logFile))
                {
                    // Re-stamps with the current time. The name changes only if the current minute
                    // differs from the given start time; in the same minute it produces the same
                    // name, and the header is appended to the existing file.
                    this._timePrefix = DateTime.Now;
                    pathBuilder = new StringBuilder(String.Empty);
                    pathBuilder.AppendFormat("{0}.{1}.log", TimePrefix.ToString(PrefixFormat, CultureInfo.InvariantCulture), logFeatureName);
                    logFileName = pathBuilder.ToString();
                    this._logFile = Path.Combine(this._logDir, this.logFileName);
                }

                lock (this.logFileLock)
                {
                    try
                    {
                        // Opening with the append flag creates the file or adds to an existing
                        // one, and every later write appends as well.
                        using (StreamWriter lf_sw = new StreamWriter(this._logFile, true))
                        {
                            // The header records the file name, the full start time in invariant
                            // "F" format, the command line, the version and the two revision
                            // fields of the build attribute.
                            lf_sw.WriteLine(InstallerLog.separatorLine);
                            lf_sw.WriteLine(" \tBegin log: " + this.logFileName);
                            lf_sw.WriteLine("\t{0}", this._timePrefix.ToString("F", CultureInfo.InvariantCulture));
                            lf_sw.WriteLine("\tCommand Line: " + Environment.CommandLine);
                            lf_sw.WriteLine("\tInstaller Version: " + GD.Version);
                            lf_sw.WriteLine("\tRevision Info: {0} : {1}", buildInfoAttr.CalveLorRevision, buildInfoAttr.InstallerRevision);
                            lf_sw.WriteLine(InstallerLog.separatorLine);
                            lf_sw.WriteLine("");
                            lf_sw.Close();
                        }
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the finalizer thread when the object is collected, so the closing block appears
        /// at an unspecified time after the last use. It is skipped entirely when the controller
        /// mode is Restart.
        /// </summary>
        ~InstallerLog()
        {
            if (GlobalData.Instance.ControllerMode != GlobalData.ControlMode.Restart)
            {
                DateTime endTime = DateTime.Now;
                // All three spans come from tick differences. An unset ProcessTimeStart equals
                // construction time, which makes the interview span zero.
                TimeSpan timeElapsed = new TimeSpan(endTime.Ticks - this.startTime.Ticks);
                TimeSpan timeToInterview = new TimeSpan(this._processingTimeStart.Ticks - this.startTime.Ticks);
                TimeSpan processTime = new TimeSpan(this._processingTimeEnd.Ticks - this._processingTimeStart.Ticks);

                lock (this.logFileLock)
                {
                    try
                    {
                        using (StreamWriter lf_sw = new StreamWriter(this._logFile, true))
                        {
                            lf_sw.WriteLine(InstallerLog.separatorLine);
                            lf_sw.WriteLine("\tEnd log: " + this._logFile);
                            lf_sw.WriteLine("\tLog Start: {0}", startTime.ToString("s", CultureInfo.InvariantCulture));
                            lf_sw.WriteLine("\tLog End  : {0}", endTime.ToString("s", CultureInfo.InvariantCulture));
                            lf_sw.WriteLine("");
                            // Only the Hours, Minutes and Seconds components print, without zero
                            // padding, so 3725 seconds prints "1:2:5", and whole days are not
                            // shown.
                            lf_sw.WriteLine("\tElapse Time {0}:{1}:{2}", timeElapsed.Hours, timeElapsed.Minutes, timeElapsed.Seconds);
                            lf_sw.WriteLine("");
                            lf_sw.WriteLine("\tInterview {0}:{1}:{2}", timeToInterview.Hours, timeToInterview.Minutes, timeToInterview.Seconds);
                            lf_sw.WriteLine("\tProcess   {0}:{1}:{2}", processTime.Hours, processTime.Minutes, processTime.Seconds);
                            lf_sw.WriteLine(InstallerLog.separatorLine);
                            lf_sw.WriteLine("");
                            lf_sw.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            GC.KeepAlive(this.logFileLock);     // keep logFileLock alive only so I can lock it!
        }

        #endregion

        #region WRITING INSTALLATION LOG FILES

        /// <summary>
        /// Opens the file in append mode, writes one line, and closes it under the lock, so each
        /// line reaches disk before the call returns. Any exception is swallowed, so logging never
        /// throws to the caller.
        /// </summary>
        private void WriteLineToLog(string logFile, string text)
        {
            lock (this.logFileLock)
            {
                StreamWriter lf_sw;

                try
                {
                    using (lf_sw = new StreamWriter(logFile, true))
                    {
                        lf_sw.WriteLine(text);
                        lf_sw.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// The text is written literally; braces in it are not treated as format items.
        /// </summary>
        public void WriteLine(string text)
        {
            this.WriteLineToLog(this._logFile, text);
        }

        /// <summary>
        /// Calls are removed at the call site, including evaluation of the argument, unless the
        /// caller is built with DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        public void WriteDebugLine(string text)
        {
            this.WriteLineToLog(this._logFile, text);
        }
        /// <summary>
        /// Same open-write-close cycle as the plain overload, but the StreamWriter expands the
        /// format items with its own format provider. A malformed format string throws inside the
        /// try and nothing is written.
        /// </summary>
        private void WriteLineToLog(string logFile, string format, params object[] args)
        {
            lock (this.logFileLock)
            {
                StreamWriter lf_sw;

                try
                {
                    using (lf_sw = new StreamWriter(logFile, true))
                    {
                        lf_sw.WriteLine(format, args);
                        lf_sw.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Passing a single string with no args still binds to the string overload, so only calls
        /// that pass arguments come here.
        /// </summary>
        public void WriteLine(string format, params object[] args)
        {
            this.WriteLineToLog(this._logFile, format, args);
        }

        /// <summary>
        /// Removed from builds without DEBUG defined, like the single-string overload.
        /// </summary>
        [Conditional("DEBUG")]
        public void WriteDebugLine(string format, params object[] args)
        {
            this.WriteLineToLog(this._logFile, format, args);
        }
        /// <summary>
        /// Writes the text with every occurrence of clearText replaced by "*****", then a second
        /// line holding the GlobalData encoding of clearText between "&gt;" and "&lt;". If text is
        /// null or empty, nothing is written at all.
        /// </summary>
        public void WriteLineSecure(string clearText, string text)
        {
            if (!String.IsNullOrEmpty(text))
            {
                try
                {
                    if (!String.IsNullOrEmpty(clearText))
                    {
                        // The masked text goes through the literal WriteLine, so braces in it are
                        // not expanded.
                        WriteLine(text.Replace(clearText, "*****"));
                        WriteLine(">{0}<", GD.EncodeValue(clearText));
                    }
                    else
                    {
                        WriteLine("Skipping secure write. Clear text or text was null or empty.");
                    }
                }
                catch (Exception e)
                {
                    WriteLine("Error writing secure line text: {0}", e.Message);
                }
            }
        }
        /// <summary>
        /// Expands the format first, in the invariant culture, and masks afterwards, so a secret
        /// passed in args is caught too. Example: format "pwd={0}", args "abc" and clearText "abc"
        /// write "pwd=*****", then the encoded line.
        /// </summary>
        public void WriteLineSecure(string clearText, string format, params object[] args)
        {
            try
            {
                if (!String.IsNullOrEmpty(clearText))
                {
                    StringBuilder sb = new StringBuilder("");
                    sb.AppendFormat(CultureInfo.InvariantCulture, format, args);
                    // Replaces all occurrences, including any inside other words or values.
                    sb.Replace(clearText, "*****");
                    WriteLine(sb.ToString());
                    WriteLine(">{0}<", GD.EncodeValue(clearText));
                }
                else
                {
                    WriteLine("Skipping secure write. Clear text was null or empty.");
                }
            }
            catch (Exception e)
            {
                WriteLine("Error stripping clear text: {0}", e.Message);
            }
        }
        /// <summary>
        /// Takes an explicit path so AddWarning can put the separator into the warnings file
        /// instead of this log.
        /// </summary>
        private void SeparatorLine(string logFile)
        {
            lock (this.logFileLock)
            {
                StreamWriter lf_sw;

                try
                {
                    using (lf_sw = new StreamWriter(logFile, true))
                    {
                        lf_sw.WriteLine(InstallerLog.separatorLine);
                        lf_sw.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        public void SeparatorLine()
        {
            this.SeparatorLine(this._logFile);
        }

        /// <summary>
        /// Writes a blank line, then the entry marker, so each traced call starts a visually
        /// separate block. For method Foo of class Bar the marker reads "&gt;&gt;&gt; Enter:
        /// Bar.Foo()".
        /// </summary>
        public void TraceEnter(MemberInfo memberInfo)
        {
            if (memberInfo != null)
            {
                WriteLine("");
                WriteLine(">>> Enter: {0}.{1}()", memberInfo.DeclaringType.Name, memberInfo.Name);
            }
            else
            {
                WriteLine("");
                WriteLine(">>> Enter: Method.Name.Not.Available, memberInfo was null.");
            }
        }

        /// <summary>
        /// Mirrors TraceEnter, with the blank line after the marker, so exit markers close the
        /// block that TraceEnter opened.
        /// </summary>
        public void TraceExit(MemberInfo memberInfo)
        {
            if (memberInfo != null)
            {
                WriteLine("<<< Exit: {0}.{1}()", memberInfo.DeclaringType.Name, memberInfo.Name);
                WriteLine("");
            }
            else
            {
                WriteLine("<<< Exit: Method.Name.Not.Available, memberInfo was null.");
                WriteLine("");
            }
        }

        /// <summary>
        /// The DNS and identity lookups run before the try, so their exceptions reach the caller.
        /// Anything thrown inside the try, including the WMI and screen queries, is swallowed and
        /// leaves a partly written block.
        /// </summary>
        public void LogSystemInfo()
        {
            String hostName = Dns.GetHostName();
            IPHostEntry ipEntry = Dns.GetHostEntry(hostName);
            WindowsIdentity currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(currentIdentity);

            // The whole block is written through one writer held open under the lock, not through
            // WriteLine, so it cannot be interleaved with this instance's other writes.
            lock (this.logFileLock)
            {
                StreamWriter lf_sw;

                try
                {
                    using (lf_sw = new StreamWriter(this._logFile, true))
                    {
                        lf_sw.WriteLine(InstallerLog.separatorLine);
                        lf_sw.WriteLine("SYSTEM INFORMATION:");
                        lf_sw.WriteLine("  OS Product: " + GD.OperatingSystemName);
                        lf_sw.WriteLine("  OS PlatformID: " + Environment.OSVersion.Platform);
                        lf_sw.WriteLine("  OS Version: " + Environment.OSVersion.Version);
                        lf_sw.WriteLine("  OS Service Pack: " + Environment.OSVersion.ServicePack);
                        lf_sw.WriteLine("  Country: " + RegionInfo.CurrentRegion.EnglishName);
                        lf_sw.WriteLine("  UI Language: " + CultureInfo.CurrentUICulture.EnglishName);
                        lf_sw.WriteLine("  Identity: " + currentIdentity.Name);
                        lf_sw.WriteLine("  Is Administrator: " + windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator));
                        lf_sw.WriteLine("  User Name: " + Environment.UserName);
                        lf_sw.WriteLine("  Domain Name: " + Environment.UserDomainName);
                        lf_sw.WriteLine("  Machine Name: " + Environment.MachineName);
                        lf_sw.WriteLine("  IPHostEntry Name: " + ipEntry.HostName);
                        for (int i = 0; i < ipEntry.Aliases.Length; i++)
                        {
                            lf_sw.WriteLine("  IPHostEntry Alias[{0}]: {1}", i, ipEntry.Aliases[i]);
                        }
                        for (int i = 0; i < ipEntry.AddressList.Length; i++)
                        {
                            lf_sw.WriteLine("  IPHostEntry Address[{0}]: {1}", i, ipEntry.AddressList[i]);
                        }
                        lf_sw.WriteLine("  System Directory: " + Environment.SystemDirectory);
                        lf_sw.WriteLine("  Program Files: " + Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles));
                        // Only the first Win32_ComputerSystem instance is read for manufacturer,
                        // model and memory.
                        ManagementClass  managementClass = new ManagementClass("Win32_ComputerSystem");
                        ManagementObjectCollection instances = managementClass.GetInstances();
                        ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = instances.GetEnumerator();
                        managementObjectEnumerator.MoveNext();
                        ManagementObject managementObject = (ManagementObject)managementObjectEnumerator.Current;
                        lf_sw.WriteLine("");
                        lf_sw.WriteLine("  Manufacturer: " + managementObject["Manufacturer"]);
                        lf_sw.WriteLine("  Model: " + managementObject["Model"]);
                        // The second line uses integer division by 10^9, so 8,589,934,592 bytes
                        // prints as 8 GB in decimal units, truncated rather than rounded.
                        lf_sw.WriteLine("  Total Physical Memory:  {0:n0} Bytes", (ulong)managementObject["TotalPhysicalMemory"]);
                        lf_sw.WriteLine("  Total Physical Memory:  {0:n0} GB", ((ulong)managementObject["TotalPhysicalMemory"]) / 1000000000);
                        lf_sw.WriteLine("  Number Of Processors: " + Environment.ProcessorCount);
                        // Reports only the primary screen's bounds and colour depth.
                        lf_sw.WriteLine("  Screen resolution: {0} x {1}", Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
                        lf_sw.WriteLine("  Screen bits per pixel: " + Screen.PrimaryScreen.BitsPerPixel);
                        lf_sw.WriteLine(InstallerLog.separatorLine);
                        lf_sw.WriteLine("");
                        lf_sw.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The WMI query runs outside any try, so a failure there reaches the caller. Adapters are
        /// numbered from 1, counting only those whose IPEnabled is true.
        /// </summary>
        public void LogNetworkInfo()
        {
            ManagementClass manageClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection instances = manageClass.GetInstances();
            int card = 1;

            this.WriteLine(InstallerLog.separatorLine);
            this.WriteLine("NETWORK ADAPTERS:");

            foreach (ManagementObject o in instances)
            {
                if ((bool)o["IPEnabled"] == true)
                {
                    // The counter is bumped only here, so the numbers have no gaps even when
                    // adapters without IP are skipped.
                    this.WriteLine("  Adapter #{0} MAC Address {1}", card++, o["MACAddress"].ToString());
                    try
                    {
                        // A missing DNS value makes ToString throw, and the catch turns that into
                        // the "Not Specified" line instead of aborting the dump.
                        this.WriteLine("    DNS HostName {0}", o["DNSHostName"].ToString());
                    }
                    catch
                    {
                        this.WriteLine("    DNS HostName Not Specified.");
                    }
                    try
                    {
                        this.WriteLine("    DNS Domain   {0}", o["DNSDomain"].ToString());
                    }
                    catch
                    {
                        this.WriteLine("    DNS Domain Not Specified.");
                    }
                    // WMI returns the adapter's addresses as a string array; each entry gets its
                    // own line.
                    String[] hosts = (string[])o["IPAddress"];
                    foreach (string host in hosts)
                    {
                        this.WriteLine("    IP Address: " + host);
                    }
                }
            }
            this.WriteLine(InstallerLog.separatorLine);
            this.WriteLine("");
        }

        /// <summary>
        /// Lists every logical drive. Only fixed disks report sizes; the other types print their
        /// root and a type label.
        /// </summary>
        public void LogDriveInfo()
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            this.SeparatorLine();
            this.WriteLine("LOGICAL DISK DRIVES:");

            foreach (DriveInfo d in drives)
            {
                // Each drive has its own try, so a drive whose size can't be read writes the
                // exception message and the loop goes on to the next drive.
                try
                {
                    switch (d.DriveType)
                    {
                        case DriveType.Fixed:
                            {
                                // Byte counts are divided by Constants.Gigabyte as doubles, then
                                // shown with two decimals right-aligned in eight columns, for
                                // example "  465.76".
                                Double available = d.AvailableFreeSpace / (double)Constants.Gigabyte;
                                Double free = d.TotalFreeSpace / (double)Constants.Gigabyte;
                                Double total = d.TotalSize / (double)Constants.Gigabyte;
                                this.WriteLine("  {0} Fixed Disk: Size {1,8} GB: Available {2,8} GB: Total Free Space {3,8} GB", d.RootDirectory.Root, total.ToString("n2"), available.ToString("n2"), free.ToString("n2"));
                                break;
                            }
                        case DriveType.CDRom:
                            {
                                this.WriteLine("  {0} CDROM Drive.", d.RootDirectory.Root);
                                break;
                            }
                        case DriveType.NoRootDirectory:
                            {
                                this.WriteLine("  {0} No root directory.", d.RootDirectory.Root);
                                break;
                            }
                        case DriveType.Ram:
                            {
                                this.WriteLine("  {0} RAM Disk.", d.RootDirectory.Root);
                                break;
                            }
                        case DriveType.Network:
                            {
                                this.WriteLine("  {0} Remote drive.", d.RootDirectory.Root);
                                break;
                            }
                        case DriveType.Removable:
                            {
                                this.WriteLine("  {0} Removable Media.", d.RootDirectory.Root);
                                break;
                            }
                        default:
                            {
                                this.WriteLine("  {0} Unknown drive type.", d.RootDirectory.Root);
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
                    this.WriteLine(e.Message);
                }
            }
            this.SeparatorLine();
            this.WriteLine("");
        }

        /// <summary>
        /// Writes every environment variable as "name = value", sorted by name. A failure anywhere
        /// is reported as an INFO line, and the end marker and separator are still written.
        /// </summary>
        public void LogEnvironmentVariables()
        {
            this.SeparatorLine();
            this.WriteLine("Begin Dump: Environment Variables");
            try
            {
                System.Collections.IDictionary environmentVariables = Environment.GetEnvironmentVariables();
                int count = environmentVariables.Count;

                // Keys and Values are copied into parallel arrays. The pairing relies on both
                // collections listing entries in the same order, which the Hashtable returned here
                // does.
                System.Collections.ICollection keyCollection = environmentVariables.Keys;
                System.Collections.ICollection valueCollection = environmentVariables.Values;
                // Both arrays are sized from the same Count taken before the copies.
                String[] keyArray = new String[count];
                String[] valueArray = new String[count];
                keyCollection.CopyTo(keyArray, 0);
                valueCollection.CopyTo(valueArray, 0);

                // Sort the arrays alphabetically
                Array.Sort(keyArray, valueArray);

                // After Array.Sort(keys, values) the value at each index still belongs to the key
                // at that index, because both arrays were reordered together.
                for (int i = 0; i < count; i++)
                {
                    this.WriteLine("  {0} = {1}", keyArray[i], valueArray[i]);
                }
            }
            catch (Exception e)
            {
                this.WriteLine("  INFO: Unable to get environent variables: {0}", e.Message);
            }
            this.WriteLine("End Dump: Environment Variables");
            this.SeparatorLine();
            this.WriteLine("");
        }

        /// <summary>
        /// Dumps region, culture and UI culture in three blocks. Each block has its own try, so a
        /// property that throws cuts short only its own block, and the END marker and separator
        /// still follow.
        /// </summary>
        public void LogRegionCultureInfo()
        {
            RegionInfo currRegion = RegionInfo.CurrentRegion;
            this.SeparatorLine();
            this.WriteLine("BEGIN REGION INFORMATION:");
            try
            {
                this.WriteLine("  Name:                         {0}", currRegion.Name);
                this.WriteLine("  DisplayName:                  {0}", currRegion.DisplayName);
                this.WriteLine("  EnglishName:                  {0}", currRegion.EnglishName);
                this.WriteLine("  IsMetric:                     {0}", currRegion.IsMetric);
                this.WriteLine("  ThreeLetterISORegionName:     {0}", currRegion.ThreeLetterISORegionName);
                this.WriteLine("  ThreeLetterWindowsRegionName: {0}", currRegion.ThreeLetterWindowsRegionName);
                this.WriteLine("  TwoLetterISORegionName:       {0}", currRegion.TwoLetterISORegionName);
                this.WriteLine("  CurrencySymbol:               {0}", currRegion.CurrencySymbol);
                this.WriteLine("  ISOCurrencySymbol:            {0}", currRegion.ISOCurrencySymbol);
            }
            catch (Exception e)
            {
                // The exception message is appended with no space between it and the label.
                this.WriteLine("Undefined valued in RegionInfo" + e.Message);
            }
            this.WriteLine("END REGION INFORMATION");
            this.SeparatorLine();
            this.WriteLine("");

            // Reads the current culture, which governs formatting; the next block reads the UI
            // culture, which governs resource lookup.
            CultureInfo currCulture = CultureInfo.CurrentCulture;
            this.SeparatorLine();
            this.WriteLine("BEGIN CULTURE INFORMATION:");
            try
            {
                this.WriteLine("  Name:                           {0}", currCulture.Name);
                this.WriteLine("  NativeName:                     {0}", currCulture.NativeName);
                this.WriteLine("  DisplayName:                    {0}", currCulture.DisplayName);
                this.WriteLine("  EnglishName:                    {0}", currCulture.EnglishName);
                this.WriteLine("  ThreeLetterISOLanguageName:     {0}", currCulture.ThreeLetterISOLanguageName);
                this.WriteLine("  ThreeLetterWindowsLanguageName: {0}", currCulture.ThreeLetterWindowsLanguageName);
                this.WriteLine("  TwoLetterISOLanguageName:       {0}", currCulture.TwoLetterISOLanguageName);
                this.WriteLine("  IsReadOnly:                     {0}", currCulture.IsReadOnly);
                this.WriteLine("  IsNeutralCulture:               {0}", currCulture.IsNeutralCulture);
                this.WriteLine("  LCID:                           {0}", currCulture.LCID);
                this.WriteLine("  CompareInfo:                    {0}", currCulture.CompareInfo);
                this.WriteLine("  Parent:                         {0}", currCulture.Parent);
                this.WriteLine("  TextInfo:                       {0}", currCulture.TextInfo);
            }
            catch (Exception e)
            {
                this.WriteLine("Undefined valued in CultureInfo" + e.Message);
            }
            this.WriteLine("END CULTURE INFORMATION");
            this.SeparatorLine();
            this.WriteLine("");

            CultureInfo currUICulture = CultureInfo.CurrentUICulture;
            this.SeparatorLine();
            this.WriteLine("BEGIN UI CULTURE INFORMATION:");
            try
            {
                this.WriteLine("  Name:                           {0}", currUICulture.Name);
                this.WriteLine("  NativeName:                     {0}", currUICulture.NativeName);
                this.WriteLine("  DisplayName:                    {0}", currUICulture.DisplayName);
                this.WriteLine("  EnglishName:                    {0}", currUICulture.EnglishName);
                this.WriteLine("  ThreeLetterISOLanguageName:     {0}", currUICulture.ThreeLetterISOLanguageName);
                this.WriteLine("  ThreeLetterWindowsLanguageName: {0}", currUICulture.ThreeLetterWindowsLanguageName);
                this.WriteLine("  TwoLetterISOLanguageName:       {0}", currUICulture.TwoLetterISOLanguageName);
                this.WriteLine("  IsReadOnly:                     {0}", currUICulture.IsReadOnly);
                this.WriteLine("  IsNeutralCulture:               {0}", currUICulture.IsNeutralCulture);
                this.WriteLine("  LCID:                           {0}", currUICulture.LCID);
                this.WriteLine("  CompareInfo:                    {0}", currUICulture.CompareInfo);
                this.WriteLine("  Parent:                         {0}", currUICulture.Parent);
                this.WriteLine("  TextInfo:                       {0}", currUICulture.TextInfo);
            }
            catch (Exception e)
            {
                this.WriteLine("Undefined valued in UI CultureInfo" + e.Message);
            }
            this.WriteLine("END UI CULTURE INFORMATION");
            this.SeparatorLine();
            this.WriteLine("");
        }

        #endregion


        #region WARNING HANDLING
        /// <summary>
        /// On first use, creates a companion log named "&lt;same prefix&gt;.Install.Warnings.log",
        /// whose constructor writes its own header. Then it records the message in WarningsList,
        /// points to the warnings file from this log, and writes a separated entry into the
        /// warnings file.
        /// </summary>
        public void AddWarning(string message)
        {
            if (String.IsNullOrEmpty(_warningsLogFile))
            {
                // The companion instance is kept only long enough to read its path. Its finalizer
                // later appends an end block to the warnings file.
                _warningsLogFile = new InstallerLog("Warnings", this._timePrefix).LogFilePath;
            }
            if (this._warningsList == null)
            {
                this._warningsList = new Collection<string>();
            }
            // Only this method adds to WarningsList; the LogWarning overloads write to the file
            // without recording anything in the list.
            this._warningsList.Add(message);
            this.WriteLine("WARNING was put in the warnings log:");
            this.WriteLine("  " + message);
            this.WriteLine("  See \"{0}\" for more information about this warning.", this._warningsLogFile);
            // The warnings file is written with the path overloads because the shared
            // lock-and-append helpers take any target file.
            this.WriteLineToLog(this._warningsLogFile, "");
            this.SeparatorLine(this._warningsLogFile);
            this.WriteLineToLog(this._warningsLogFile, "");
            this.WriteLineToLog(this._warningsLogFile, message);
            this.WriteLineToLog(this._warningsLogFile, "");
        }

        /// <summary>
        /// Writes the text only into the warnings file, with nothing in the main log and nothing
        /// added to WarningsList.
        /// </summary>
        public void LogWarning(string text)
        {
            if (String.IsNullOrEmpty(_warningsLogFile))
            {
                // The name is built from the stored feature name, which already starts with
                // "Install.": for feature "Core" the file is
                // "<prefix>.Install.Install.Core.Warnings.log". AddWarning uses a different name,
                // so which method creates the file first decides which name _warningsLogFile
                // keeps.
                _warningsLogFile = new InstallerLog(this.logFeatureName + ".Warnings", this._timePrefix).LogFilePath;
            }
            if (this._warningsList == null)
            {
                this._warningsList = new Collection<string>();
            }
            this.WriteLineToLog(this._warningsLogFile, text);
        }

        /// <summary>
        /// Same as the text overload, but formats first in the invariant culture.
        /// </summary>
        public void LogWarning(string format, params object[] args)
        {
            if (String.IsNullOrEmpty(_warningsLogFile))
            {
                _warningsLogFile = new InstallerLog(this.logFeatureName + ".Warnings", this._timePrefix).LogFilePath;
            }
            if (this._warningsList == null)
            {
                this._warningsList = new Collection<string>();
            }
            StringBuilder sb = new StringBuilder();
            // Formatting happens here, outside any try, so a malformed format string throws to the
            // caller.
            sb.AppendFormat(CultureInfo.InvariantCulture, format, args);
            this.WriteLineToLog(this._warningsLogFile, sb.ToString());
        }
        #endregion

        #region Registry handling

        /// <summary>
        /// Selects the root key; RegistryTreeDump turns each value into its full "HKEY_..." name.
        /// </summary>
        private enum HKEY
        {
            LOCAL_MACHINE,
            CURRENT_USER,
            CLASSES_ROOT,
            USERS,
            CURRENT_CONFIG,
        }

        /// <summary>
        /// Creates a separate log named "&lt;prefix&gt;.Install.RegDump.&lt;HH.mm.ss&gt;.log", so
        /// each call gets its own file. It notes that file's path in this log, then exports six
        /// fixed keys into it one after another.
        /// </summary>
        public void RegistryDump()
        {
            InstallerLog regDumpLog = new InstallerLog("RegDump." + DateTime.Now.ToString("HH.mm.ss", CultureInfo.InvariantCulture), this.TimePrefix);
            this.SeparatorLine();
            this.WriteLine("Begin Dump: Registry");
            this.WriteLine("  File: {0}", regDumpLog.LogFilePath);
            this.WriteLine("End Dump: Registry");
            this.SeparatorLine();
            this.WriteLine("");
            // The 0 or -1 each dump returns is discarded; failures show only as lines in the dump
            // log.
            RegistryTreeDump(regDumpLog, HKEY.LOCAL_MACHINE, @"Software\Obrefen");
            RegistryTreeDump(regDumpLog, HKEY.LOCAL_MACHINE, @"Software\Oracle");
            RegistryTreeDump(regDumpLog, HKEY.LOCAL_MACHINE, @"Software\Microsoft\MSDTC");
            RegistryTreeDump(regDumpLog, HKEY.LOCAL_MACHINE, @"Software\Microsoft\Rpc\Internet");
            RegistryTreeDump(regDumpLog, HKEY.LOCAL_MACHINE, @"System\CurrentControlSet\Services\TcpIp");
            RegistryTreeDump(regDumpLog, HKEY.CURRENT_USER, @"Software\Obrefen");
        }

        /// <summary>
        /// Exports one key with regedit into a temporary file, then copies that file line by line
        /// into registryLog. Returns 0 on success and -1 when the key produced no output or an
        /// exception occurred.
        /// </summary>
        private int RegistryTreeDump(InstallerLog registryLog, HKEY hive, string subKey)
        {
            // One fixed temporary path serves every dump, so dumps must run one at a time.
            string tempFile = this.GD.FixedDirectory + @"\Logs\temp.log";
            int result = 0;

            // Builds the quoted full key name for the regedit command line; LOCAL_MACHINE with
            // "Software\Obrefen" gives "\"HKEY_LOCAL_MACHINE\Software\Obrefen\"". The switch
            // covers all five enum values.
            StringBuilder keyBuilder = new StringBuilder();
            keyBuilder.Append("\"");
            switch (hive)
            {
                case HKEY.CLASSES_ROOT:
                    {
                        keyBuilder.Append("HKEY_CLASSES_ROOT\\");
                        break;
                    }
                case HKEY.CURRENT_CONFIG:
                    {
                        keyBuilder.Append("HKEY_CURRENT_CONFIG\\");
                        break;
                    }
                case HKEY.CURRENT_USER:
                    {
                        keyBuilder.Append("HKEY_CURRENT_USER\\");
                        break;
                    }
                case HKEY.LOCAL_MACHINE:
                    {
                        keyBuilder.Append("HKEY_LOCAL_MACHINE\\");
                        break;
                    }
                case HKEY.USERS:
                    {
                        keyBuilder.Append("HKEY_USERS\\");
                        break;
                    }
            }
            keyBuilder.Append(subKey);
            keyBuilder.Append("\"");
            registryLog.SeparatorLine();
            // The StringBuilder is passed as a format argument, and its ToString supplies the
            // quoted key name.
            registryLog.WriteLine("BEGIN REGISTRY DUMP: {0}", keyBuilder);
            try
            {
                // Deleting any leftover file first keeps output from an earlier key from being
                // copied when regedit writes nothing for this one.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
                // Force regedit to dump the key and wait until it finishes
                System.Diagnostics.Process.Start("regedit", "/E \"" + tempFile + "\" " + keyBuilder.ToString()).WaitForExit();

                // A missing temp file after regedit exits is treated as the key not existing.
                if (File.Exists(tempFile))
                {
                    StreamReader reader = new StreamReader(tempFile);
                    // Appends by opening the dump log's short path directly rather than going
                    // through registryLog's locked write helpers.
                    StreamWriter writer = new StreamWriter(registryLog.LogFileShortPath, true);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        writer.WriteLine(line);
                    }
                    reader.Close();
                    writer.Close();
                    File.Delete(tempFile);
                }
                else
                {
                    // Reached when regedit wrote no file for the key.
                    registryLog.WriteLine("Registry key not found");
                    result = -1;
                }
            }
            catch (Exception e)
            {
                // Failures such as regedit failing to start are logged as INFO and end this key's
                // dump; the END marker is still written.
                registryLog.WriteLine("INFO: {0}", e.Message);
                result = -1;
            }
            registryLog.WriteLine("END REGISTRY DUMP: {0}", keyBuilder);
            registryLog.SeparatorLine();
            return result;
        }

        #endregion

        #region File Handling
        /// <summary>
        /// Merges without deleting the source file.
        /// </summary>
        public bool MergeFile(string mergeLabel, string sourceFile)
        {
            return this.MergeFile(mergeLabel, sourceFile, false);
        }

        /// <summary>
        /// Copies sourceFile into this log with every line prefixed by mergeLabel, framed by marker
        /// lines. Returns false if the file could not be opened or read; in that case an error
        /// block and the full exception are written instead.
        /// </summary>
        public bool MergeFile(string mergeLabel, string sourceFile, bool deleteSourceOnSuccess)
        {
            bool retVal = true;
            StreamReader streamReader = null;
            try
            {
                // Opening inside the try means a missing source file is reported in the log and
                // makes the method return false.
                streamReader = new StreamReader(sourceFile);
                this.WriteLine("");
                this.WriteLine("{0}  ****************************************************************************************************", mergeLabel);
                this.WriteLine("{0}  File: {1}", mergeLabel, sourceFile);
                this.WriteLine("{0}", sourceFile);
                // Peek returns -1 at end of stream, so the loop copies lines until the file is
                // exhausted, including a last line without a line break.
                while (streamReader.Peek() >= 0)
                {
                    this.WriteLine("{0}  {1}", mergeLabel, streamReader.ReadLine());
                }
                this.WriteLine("{0}", sourceFile);
                this.WriteLine("{0}  ****************************************************************************************************", mergeLabel);
                this.WriteLine("");
            }
            catch (Exception e)
            {
                // A failure partway through leaves the lines already copied in the log, followed
                // by the error block.
                retVal = false;
                this.WriteLine("{0}  Error merging file: {1}", mergeLabel, sourceFile);
                this.WriteLine(e.ToString());
                this.WriteLine("{0}  ****************************************************************************************************", mergeLabel);
                this.WriteLine("");
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }
            // The source is deleted only after a successful merge and only when asked. A failed
            // delete is ignored and the method still returns true.
            if (retVal)
            {
                if (deleteSourceOnSuccess)
                {
                    if (File.Exists(sourceFile))
                    {
                        try
                        {
                            File.Delete(sourceFile);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return retVal;
        }
        #endregion

        /// <summary>
        /// Returns a log path in the same short-form log folder with this log's time prefix: for
        /// feature "Core", "&lt;short dir&gt;\&lt;prefix&gt;.Install.Core.log". It only builds the
        /// name and does not create or check the file.
        /// </summary>
        public string CreateALogName(string featureName)
        {
            StringBuilder logFileBuilder = new StringBuilder(260);
            // Path.PathSeparator is the separator between entries in a list of paths, so TrimEnd
            // removes only trailing characters of that kind from the folder path. The short-path
            // lookup needs the folder to exist, which the constructor ensured.
            NativeMethods.GetShortPathName(this._logDir.TrimEnd(Path.PathSeparator), logFileBuilder, logFileBuilder.Capacity);
            // The backslash is added here because the short folder path is returned without a
            // trailing separator.
            logFileBuilder.AppendFormat(@"\{0}.Install.{1}.log", TimePrefix.ToString(PrefixFormat, CultureInfo.InvariantCulture), featureName);
            return logFileBuilder.ToString();
        }
    }
}
