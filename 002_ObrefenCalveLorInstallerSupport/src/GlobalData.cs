/*
 * Holds the installer's settings in one lazily created shared object and moves them between
 * memory, an XML file in the fixed install folder, the registry and the log. Callers reach the
 * object through Instance, whose constructor first works out the operating system, then fill it
 * through properties and persist it with SaveToXml. SaveToXml writes every field whose name lacks
 * "password", sorted by name, and then deletes a registry subtree. A later run reads the file back
 * with RestoreFromXml, or reads registry values when the file is absent, and treats the restored
 * configuration, controller mode and version as the previous install's. Field names double as XML
 * element names, so renaming a private field stops files written earlier from restoring it.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Xml;
using Obrefen.CalveLor.Installer;
using System.Globalization;
using System.Security.Cryptography;
using System.Diagnostics;

namespace Obrefen.CalveLor.Installer.Support
{
    /// <summary>
    /// Sealed with a private constructor, so Instance is the only way to get an object. Most
    /// persistence here works by reflection over the private fields rather than through the
    /// properties, which makes each field's name and type part of the file format.
    /// </summary>
    [Serializable]
    public sealed class GlobalData
    {
        #region Singleton
        /// <summary>
        /// Lock object for creating the instance. It is private and static, so no outside code can
        /// take the same lock.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// volatile lets a thread that reads the field outside the lock see a fully built object
        /// rather than a partly initialised one.
        /// </summary>
        private static volatile GlobalData instance;
        public static GlobalData Instance
        {
            get
            {
                // First check skips the lock once the object exists, so ordinary reads cost no
                // locking.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Second check inside the lock stops two threads that both saw null from
                        // each building an object. If the constructor throws, instance stays null
                        // and the next read tries again.
                        if (instance == null)
                            instance = new GlobalData();
                    }
                }

                return instance;
            }
        }
        /// <summary>
        /// Overwrites this object's private instance fields with newGD's by reflection, one field
        /// at a time. It is a shallow copy: the ScannerInfo struct is copied by value and strings
        /// are shared. Static fields, such as the fixed directory paths and the crypto arrays, are
        /// not visited. A null newGD makes GetValue throw on the first field.
        /// </summary>
        public void CopyValues(GlobalData newGD)
        {
            Type type = typeof(GlobalData); FieldInfo[] fieldInfo;
            fieldInfo = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo field in fieldInfo)
            {
                field.SetValue(this, field.GetValue(newGD));
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// Compile-time literals exposed by read-only properties. SaveToXml's field scan includes
        /// static fields, so it sees and writes them. RestoreFromXml tries to set them as string
        /// fields, but a literal cannot be set through reflection, so that throws and is logged by
        /// its per-field catch.
        /// </summary>
        private const string _xdlAdminAccountName = "XDL_ADMIN";
        private const string _cmsDbUserName = "sa";
        #endregion

        #region Enums
        /// <summary>
        /// Contains the type of install being performed
        /// </summary>
        public enum InstallMode
        {
            /// <summary>
            /// Saved fields of this type go to the XML as integers and come back through
            /// XmlConvert.ToInt32. Renumbering a member makes existing files restore as a different
            /// mode, or as an unnamed value.
            /// </summary>
            None = 0,
            Install = 1000,
            Upgrade = 1020,
            Uninstall = 1040,
            Abort = 1080,
            Reinstall = 1100
        } ;

        /// <summary>
        /// Configuration options that are passed to the setup.hta program
        /// </summary>
        public enum ControlMode
        {
            /// <summary>
            /// AcrobatRequired and WriteConfigFileForFX read the current value of this mode. The
            /// registry fallback reads it with None as the default. Its numbers are persisted like
            /// the other enums, so they must stay fixed.
            /// </summary>
            None = 0,               // configuration mode
            Main = 1000,            // controller configuration mode		
            QuickPrint = 1020,  // non-controller configuration mode
            RemoteClients = 1040,     // remote clients configuration mode
            Restart = 1060,         // restart mode
            FFPMAPP = 1070,             // print manager application
            FFPM = 1075,          // print manager
            RmsSA = 1080,          // standalone rms
            Express = 1090,         // bj express workstation
        } ;

        /// <summary>
        /// Actual configuration that is being installed
        /// </summary>
        public enum Config
        {
            /// <summary>
            /// ProcessManagerMakeReady is the one member that makes both IsAMakeReadyConfig and
            /// IsAProcessManagerConfig true. Each other Is... property matches a single member.
            /// </summary>
            None = 0,
            MakeReady = 1000,                   // Full MakeReady system install 
            ProcessManager = 1040,              // Setup a process manager
            Web = 1080,                         // Setup a web server
            Express = 1140,                     // Setup BJ Express Station
            StandaloneRemoteClients = 1180,     // Standalone Remote Clients
            StandaloneQuickPrint = 1200,        // Standalone Quick Print
            ProcessManagerMakeReady = 1250,     // Setup a Process Manager and a MakeReady workstation
            PrintManagerApp = 1260,             // Standalone application for PCs to use print manager
            PrintManager = 1265,                // Standalone Print Manager
            StandaloneRms = 1280               // Standalone Remote Manager
        } ;

        /// <summary>
        /// Set only by InitOperatingSystemValues. Version 5.1 gives XP and 5.2 gives Server2003. A
        /// major version above 5 gives Vista, Server2008 or None, depending on the product type.
        /// </summary>
        public enum OsProduct
        {
            None = 0,
            XP = 510,
            Server2003 = 520,
            Vista = 600,
            Server2008 = 601
        } ;

        /// <summary>
        /// Denotes the Supported Scanners
        /// </summary>
        public enum ScannerType
        {
            /// <summary>
            /// The ScannerInfo constructor fills in names only for the two nonzero members. None,
            /// and any other number cast in from XML or the registry, gets the "No Scanner"
            /// defaults.
            /// </summary>
            None = 0,
            FireStar112 = 2,
            FireStar16 = 3
        }

        /// <summary>
        /// Database Configuration mode during an install
        /// </summary>
        public enum DatabaseConfigMode
        {
            /// <summary>
            /// The field of this type has no initializer, so it starts at None.
            /// </summary>
            None = 0,
            NewInstall = 1000,
            Recreate = 1020,
            Rerun = 1040,
            Upgrade = 1060
        } ;

        public enum DatabaseActionType
        {
            None = 0,
            Install = 500,
            Configure = 501,
            Remove = 502
        } ;

        /// <summary>
        /// Denotes the Supported Scanners
        /// </summary>
        [Serializable]
        public struct ScannerInfo
        {

            /// <summary>
            /// Public fields. Only Type, as an integer, and color are persisted separately. Every
            /// other field is rebuilt from Type by the constructor when the selection is reloaded.
            /// </summary>
            public ScannerType Type;
            public string Name;
            public string A_SCANTYPE;
            public string FolderName;
            public string GUID;
            /// <summary>
            /// Kept as text and passed through unchanged. The class starts with "1", while the
            /// registry defaults and the empty-XML case use "0".
            /// </summary>
            public string color;
            /// <summary>
            /// With ScannerType.None and color "1" this gives "Name=No
            /// Scanner,Color=1,GUID=,A_ScanType=,FolderName=". SaveToXml stores this text as the
            /// value element for the selection, and RestoreFromXml logs it.
            /// </summary>
            public override string ToString()
            {
                string all = "Name=" + Name;
                all += ",Color=" + color;
                all += ",GUID=" + GUID;
                all += ",A_ScanType=" + A_SCANTYPE;
                all += ",FolderName=" + FolderName;

                return all;
            }

            /// <summary>
            /// Derives every descriptive field from the scanner type and stores col as given. Every
            /// path through the switch assigns all fields, as a struct constructor requires.
            /// </summary>
            public ScannerInfo(ScannerType scanner, String col)
            {
                Type = scanner;
                color = col;

                switch (Type)
                {
                    case ScannerType.FireStar112:
                        Name = "Firestar 1.1.2+";
                        A_SCANTYPE = "DGP";
                        FolderName = "Firestar 1.1.2+";
                        GUID = "{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}"; // Newest Install
                        break;

                    case ScannerType.FireStar16:
                        Name = "Firestar 1.6";
                        A_SCANTYPE = "F16";
                        FolderName = "Firestar 1.6";
                        GUID = "{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}";
                        break;

                    // Reached for None and for any integer with no named member. For example,
                    // (ScannerType)7 from an edited file keeps Type 7, but its names read "No
                    // Scanner" and its other strings are empty.
                    default:
                        Name = "No Scanner";
                        A_SCANTYPE = string.Empty;
                        FolderName = string.Empty;
                        GUID = string.Empty;
                        break;
                }
            }
        } ;

        /// <summary>
        /// Denotes the CMS Respository configuration
        /// </summary>
        public enum CMSConfig
        {
            /// <summary>
            /// Read back as an integer from the XML, and with None as the default from the
            /// registry. The numbers must stay stable for saved values to map to the same member.
            /// </summary>
            None = 0,
            Server = 3000,
            Client = 3020
        } ;


        #endregion

        #region Private Data
        //
        // Directories
        // 
        private static string _fixedDirectory = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "Obrefen" + Path.DirectorySeparatorChar + "CalveLor");
        /// <summary>
        /// Static initializers run in text order, so this field and _controllerXmlFile can build on
        /// _fixedDirectory declared above them. Moving either one above it would pass null to
        /// Path.Combine, which throws when the type loads.
        /// </summary>
        private static string _installerFilesDirectory = Path.Combine(_fixedDirectory, "Install");
        /// <summary>
        /// The one location for persisted settings. SaveToXml writes it; RestoreFromXml,
        /// GetSingleNodeInnerText and the LoadPrevious methods read it. Whether the file exists
        /// decides whether those readers fall back to the registry.
        /// </summary>
        private static string _controllerXmlFile = Path.Combine(_installerFilesDirectory, "Controller.xml");

        /// <summary>
        /// An instance field built from a static one. Static initialization finishes before the
        /// first instance is created, so _fixedDirectory is already set here. No setter is exposed.
        /// </summary>
        private string _logsDirectory = Path.Combine(_fixedDirectory, "Logs");
        /// <summary>
        /// Read once, when the type loads. If WINDIR is unset, the null is treated as empty and the
        /// path starts with a separator.
        /// </summary>
        private static string _dotNetFramework = Environment.GetEnvironmentVariable("WINDIR") + Path.DirectorySeparatorChar + "Microsoft.Net" + Path.DirectorySeparatorChar + "Framework" + Path.DirectorySeparatorChar + @"v2.0.50727";
        
        // Configuration and mode 
        private GlobalData.ControlMode _controllerMode;
        /// <summary>
        /// Previous values are filled in one of two ways. RestoreFromXml copies the restored
        /// current values into them; LoadPreviousValuesFromRegistry sets them directly from the
        /// registry.
        /// </summary>
        private GlobalData.ControlMode _previousControllerMode;

        private GlobalData.Config _configuration;
        private GlobalData.Config _previousConfiguration;

        /// <summary>
        /// Starts at Install rather than None, so a fresh object describes a new install until a
        /// caller changes it.
        /// </summary>
        private GlobalData.InstallMode _installationMode = GlobalData.InstallMode.Install;

        /// <summary>
        /// Starts with color "1", unlike the "0" used by the load methods when nothing is stored.
        /// </summary>
        private GlobalData.ScannerInfo _scannerSelection = new GlobalData.ScannerInfo(GlobalData.ScannerType.None,"1");

        private GlobalData.DatabaseConfigMode _databaseConfigurationMode;

        // Products
        private string _productName = String.Empty;
        private string _productInstallerName = String.Empty;

        // Language
        private string _resourceLanguage = "en";

        // 
        // Directories
        //
        private string _installationSourceDirectory = String.Empty;
        private string _installationTempDirectory = String.Empty;
        private string _installDirectory = String.Empty;

        // Support Files
        private string _installerStaging = "E:\\InstallerTempStaging";
        /// <summary>
        /// GetPathRoot returns the drive with its separator, for example "C:\", so the result is
        /// "C:\CalveLorReinstallBackup" with no extra separator needed. The trailing separator keeps
        /// the argument a path where the Program Files folder is unknown (empty, as under Mono).
        /// </summary>
        private string _reinstallBackupDirectory = Path.GetPathRoot(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\") + "CalveLorReinstallBackup";
        /// <summary>
        /// Only a folder name, with no path, and read-only through UpgradeBackupDirectoryName.
        /// </summary>
        private string _upgradeBackupDirectoryName = "UpgradeBackupDirectory";

        // install directories options
        private string _firstDefaultPath = "E:\\Obrefen\\CalveLor";
        /// <summary>
        /// The three candidates run from E: down to C:. This class only stores them; callers choose
        /// among them.
        /// </summary>
        private string _secondDefaultPath = "D:\\Obrefen\\CalveLor";
        private string _thirdDefaultPath = "C:\\Obrefen\\CalveLor";

        // other options
        private bool _makereadyWithIIS = true;
        private bool _tapeToolOption = true;

        // miscellaneous
        private string _previousVersion = String.Empty;
        private string _version = String.Empty;
        /// <summary>
        /// Captured when the object is built. It has no setter, but it is an ordinary string field,
        /// so a _machineName element in Controller.xml would overwrite it during RestoreFromXml.
        /// </summary>
        private string _machineName = Environment.MachineName;

        // Options selected
        private bool _installWindowsServicePack = false;
        private bool _installInternetInformationServices = false;
        private bool _installAcrobat = false;

        // database
        private bool _removeDatabase = false;

        // process manager
        private string _processManagerAdminAccountName = String.Empty;
        /// <summary>
        /// Handling follows the field name. Any field whose name contains "password", in any case,
        /// is left out of SaveToXml, is shown encoded by DumpGlobalData, and is the only kind of
        /// field WriteConfigFileForFX writes.
        /// </summary>
        private string _processManagerAdminAccountPassword = String.Empty;

        /// <summary>
        /// Group names fixed at construction and exposed read-only. They are still string fields,
        /// so RestoreFromXml can replace them from the file.
        /// </summary>
        private string _processManagerAdministratorsGroup = "Obrefen CalveLor Process Manager Administrators";
        private string _processManagerOperatorsGroup = "Obrefen CalveLor Process Manager Operators";

        /// <summary>
        /// Falls under the same name-based password rule as the process manager password, so
        /// SaveToXml never writes it.
        /// </summary>
        private string _xdlAdminAccountPassword = String.Empty;

        // system
        private bool _rebootRequired = false;

        // Remote Job Manager Client
        private Boolean _remoteJobManagerClientRequested = false;

        // Remote Submission Client
        private Boolean _remoteSubmissionClientRequested = false;

        // FAR
        private string _previousClientNewRepositoryValue = String.Empty;

        // CMS
        private CMSConfig _cmsConfiguration = CMSConfig.None;

        //High Security
        private string _hideHighSecurity = "0";

        //DisplayLanguage
        private string _displayLanguage = "English";

       // Sharepoint Found
        private int _sharePointRequested = 0;

        // Install Counts
        private int _msiCount = 0;

        //Show Page Edit Locense agreement
        private bool _showPageEditLicense = false;

        // CMS Proxy
        private string _cmsProxyServer = String.Empty;
        private string _cmsProxyUserName = String.Empty;
        private string _cmsProxyPassword = String.Empty;

        // CMS DB Authentication
        private string _cmsDbPassword = String.Empty;
        /// <summary>
        /// Defaults to the loopback address. Both LoadPreviousOptionsSelection and the registry
        /// fallback can replace it with an empty string when nothing is stored.
        /// </summary>
        private string _cmsServerAddress = "127.0.0.1";

        private bool _cmsRemoveDatabase = false;

        /// <summary>
        /// Its name contains "Password", so it is treated like the other passwords: left out of
        /// Controller.xml and included in the file for FX.
        /// </summary>
        private string _currentUserPassword = String.Empty;

        // CP Admin Install Directory
        private string _cpAdminInstallDirectory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), @"Obrefen\CalveLor\Common Printer Administration");

        /// <summary>
        /// Built by plain concatenation, with the separator inside the literal, rather than with
        /// Path.Combine like the directory above.
        /// </summary>
        private string _authorizationServiceInstallDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Obrefen\CalveLor Authorization Service";

        // Operating System
        private string _operatingSystemName = string.Empty;
        /// <summary>
        /// Both this field and _operatingSystemName are set only by the constructor, through
        /// InitOperatingSystemValues. No setters exist.
        /// </summary>
        private OsProduct _osProduct;

        #endregion

        #region Constructors
        /// <summary>
        /// Private, so Instance is the only creator. The OS lookup runs here, and any exception it
        /// rethrows stops the object from being built.
        /// </summary>
        private GlobalData()
        {
            InitOperatingSystemValues();
        }
        #endregion

        #region Public Properties

        #region Modes and Control properties

        //*********************************************
        // Controller Mode
        //*********************************************
        public GlobalData.ControlMode ControllerMode
        {
            get { return _controllerMode; }
            set { _controllerMode = value; }
        }

        //*********************************************
        // Previous Controller Mode
        //*********************************************
        public GlobalData.ControlMode PreviousControllerMode
        {
            get { return _previousControllerMode; }
            set { _previousControllerMode = value; }
        }

        //*********************************************
        // Controller Configuration
        //*********************************************
        public GlobalData.Config Configuration
        {
            get { return _configuration; }
            set { _configuration = value; }
        }

        //*********************************************
        // Previous Controller Configuration
        //*********************************************
        public GlobalData.Config PreviousConfiguration
        {
            get { return _previousConfiguration; }
            set { _previousConfiguration = value; }
        }

        //*********************************************
        // ResourceLanguage - default 'en'
        //*********************************************

        public string ResourceLanguage
        {
            get
            {
                return _resourceLanguage;
            }
            set
            {
                _resourceLanguage = value;
            }
        }

        //*********************************************
        // Is A Seamless MakeReady Configuration
        ///*********************************************
        public bool IsAMakeReadyConfig
        {
            get
            {
                // ProcessManagerMakeReady counts here and in IsAProcessManagerConfig. Code that
                // checks both properties runs both paths for that configuration.
                return ((Configuration == GlobalData.Config.MakeReady) ||
                        (Configuration == GlobalData.Config.ProcessManagerMakeReady));
            }
        }
        //*********************************************
        // Is A Process Manager Configuration
        ///*********************************************
        public bool IsAProcessManagerConfig
        {
            get
            {
                return ((Configuration == GlobalData.Config.ProcessManager) ||
                        (Configuration == GlobalData.Config.ProcessManagerMakeReady));
            }
        }
        //*********************************************
        // Is A Standalone Remote Client Configuration
        //*********************************************
        public bool IsAStandaloneRemoteClientConfig
        {
            get { return (Configuration == GlobalData.Config.StandaloneRemoteClients); }
        }
        //*********************************************
        // Is A Print Manager Application Configuration
        //*********************************************
        public bool IsAPrintManagerAppConfig
        {
            get { return (Configuration == GlobalData.Config.PrintManagerApp); }
        }
        //*********************************************
        // Is A Print Manager Configuration
        //*********************************************
        public bool IsAPrintManagerConfig
        {
            get { return (Configuration == GlobalData.Config.PrintManager); }
        }
        //*********************************************
        // Is A Web Configuration
        //*********************************************
        public bool IsAWebConfig
        {
            get { return (Configuration == GlobalData.Config.Web); }
        }
        //*********************************************
        // Is A Standalone RMS Configuration
        //*********************************************
        public bool IsAStandaloneRmsConfig
        {
            get { return (Configuration == GlobalData.Config.StandaloneRms); }
        }

        //*********************************************
        // Is A Express Configuration
        //*********************************************
        public bool IsAExpressConfig
        {
            get { return Configuration == Config.Express; }
        }

        //*********************************************
        // Installation Mode
        //*********************************************
        public GlobalData.InstallMode InstallationMode
        {
            get { return _installationMode; }
            set { _installationMode = value; }
        }

        //*********************************************
        // Database Configuration Mode
        //*********************************************
        public GlobalData.DatabaseConfigMode DatabaseConfigurationMode
        {
            get { return _databaseConfigurationMode; }
            set { _databaseConfigurationMode = value; }
        }

        #endregion

        #region Scanner Support

        /// <summary>
        /// Returns a copy of the struct. Changes made to that copy are not stored, so to change the
        /// selection assign a whole new ScannerInfo.
        /// </summary>
        public GlobalData.ScannerInfo ScannerSelection
        {
            get
            {
                return _scannerSelection;
            }
            set
            {
                _scannerSelection = value;

            }
        }

        #endregion

        #region Installation settings

        //*********************************************
        // Product Name
        //***********************************************
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        //*********************************************
        // Product Installer Name
        //***********************************************
        public string ProductInstallerName
        {
            get { return _productInstallerName; }
            set { _productInstallerName = value; }
        }

        public bool InstallWindowsServicePack
        {
            get { return _installWindowsServicePack; }
            set { _installWindowsServicePack = value; }
        }

        public bool InstallInternetInformationServices
        {
            get { return _installInternetInformationServices; }
            set { _installInternetInformationServices = value; }
        }

        public bool InstallAcrobat
        {
            get { return _installAcrobat; }
            set { _installAcrobat = value; }
        }

        public bool AcrobatRequired
        {
            get
            {
                // Depends on ControllerMode, not Configuration. It is false for RemoteClients,
                // RmsSA, Express and FFPM, and true for every other mode, including None, Main and
                // QuickPrint.
                if (ControllerMode == ControlMode.RemoteClients ||
                    ControllerMode == ControlMode.RmsSA ||
                    ControllerMode == ControlMode.Express ||
                    (ControllerMode == ControlMode.FFPM))
                    return false;
                else
                    return true;
            }
        }

        //*********************************************
        // MakeReady installed together with IIS
        //**********************************************            
        public bool MakereadyWithIIS
        {
            get { return _makereadyWithIIS; }
            set { _makereadyWithIIS = value; }
        }

        //*********************************************
        // Diretory where installer was started
        //**********************************************            
        public string InstallationSourceDirectory
        {
            get { return _installationSourceDirectory; }
            set
            {
                //if we are on the root drive we need to ensure that the slash
                // is not stripped for root directory drivers.
                if (value.EndsWith(":"))
                {
                    // A bare drive such as "D:" becomes "D:\". Without the separator,
                    // SupportDirectory would combine to "D:Support", which is relative to that
                    // drive's current folder. A null value throws at EndsWith above.
                    _installationSourceDirectory = value.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }
                else
                {
                    // Any other value, such as "D:\Setup\" or an empty string, is stored
                    // unchanged.
                    _installationSourceDirectory = value;
                }
            }
        }
        //*********************************************
        // The Support directory of the source directory.
        //***********************************************
        public string SupportDirectory
        {
            get
            {
                // Built on each read, so it follows later changes to the source directory. With an
                // empty source directory it is just "Support".
                return Path.Combine(_installationSourceDirectory, "Support");
            }
        }

        //*********************************************
        //  Temporary directory of the installer
        //**********************************************            
        public string InstallationTempDirectory
        {
            get { return _installationTempDirectory; }
            set
            {
                _installationTempDirectory = value;
            }
        }

        //*********************************************
        // Where product is actually installed
        //**********************************************            
        public string InstallDirectory
        {
            get { return _installDirectory; }
            set { _installDirectory = value; }
        }

        //*********************************************
        // Where directory is always installed
        //**********************************************            
        public string FixedDirectory
        {
            // Static and read-only: the same path for every object, and never touched by
            // CopyValues, which copies only instance fields.
            get { return _fixedDirectory; }
        }


        //*********************************************
        // Logs directory for installer
        //**********************************************
        public string LogsDirectory
        {
            get { return _logsDirectory; }
        }

        //*********************************************
        // Installer files Directory for installer
        //**********************************************
        public string InstallerFilesDirectory
        {
            get { return _installerFilesDirectory; }
        }

        //******************************************************************
        // Controller.xml File location
        // Note it always resites in the installer files directory
        //******************************************************************
        public string ControllerXmlFile
        {
            get { return _controllerXmlFile; }
        }
        //*********************************************
        // Installer staging Area
        //**********************************************
        public string StagingArea
        {
            get { return _installerStaging; }
            set { _installerStaging = value; }

        }
        //*********************************************
        // Reinstall backup directory
        //**********************************************
        public string ReinstallBackupDirectory
        {
            // Defaults to a folder at the root of the Program Files drive; see the note on its
            // field.
            get { return _reinstallBackupDirectory; }
            set { _reinstallBackupDirectory = value; }
        }

        //*********************************************
        // Upgrade backup directory
        //**********************************************
        public string UpgradeBackupDirectoryName
        {
            get { return _upgradeBackupDirectoryName; }
        }

        //*********************************************
        // Install "default" directories
        //**********************************************
        public string FirstDefaultPath
        {
            get { return _firstDefaultPath; }
            set { _firstDefaultPath = value; }
        }
        public string SecondDefaultPath
        {
            get { return _secondDefaultPath; }
            set { _secondDefaultPath = value; }
        }
        public string ThirdDefaultPath
        {
            get { return _thirdDefaultPath; }
            set { _thirdDefaultPath = value; }
        }

        //*********************************************
        // Should tape tool option be run
        //**********************************************
        public bool TapeToolOption
        {
            get { return _tapeToolOption; }
            set { _tapeToolOption = value; }
        }

        //*********************************************
        // Previous install version
        //*********************************************
        public string PreviousVersion
        {
            set
            {
                _previousVersion = value;
            }
            get
            {
                return _previousVersion;
            }
        }
        //*********************************************
        // Version of this install
        //**********************************************            
        public string Version
        {
            set
            {
                _version = value;
            }
            get
            {
                return _version;
            }
        }

        //*********************************************
        // Machine Name
        //**********************************************            
        public string MachineName
        {
            get { return _machineName; }
        }

        //*********************************************
        // RemoveDatabase
        // Do we want to remove the database
        //*********************************************
        public bool RemoveDatabase
        {
            get { return _removeDatabase; }
            set { _removeDatabase = value; }
        }

        //*********************************************
        //  This is the account for which we will setup
        //    process manager security for
        //*********************************************
        public string ProcessManagerAdminAccountName
        {
            get { return _processManagerAdminAccountName; }
            set { _processManagerAdminAccountName = value; }
        }

        //*********************************************
        // Password for the Process Manager Admin Account
        //*********************************************
        public string ProcessManagerAdminAccountPassword
        {
            get
            {
                return _processManagerAdminAccountPassword;
            }

            set
            {
                _processManagerAdminAccountPassword = value;
            }
        }

        //*********************************************
        // Name of the Process Manager Administrators Group
        // These are local builts in accounts/groups and 
        // should never need to be localized
        //*********************************************
        public string ProcessManagerAdministratorsGroup
        {
            get { return _processManagerAdministratorsGroup; }
        }

        //*********************************************
        // Name of the Process Manager Operators Group
        // These are local builts in accounts/groups and 
        // should never need to be localized
        //*********************************************
        public string ProcessManagerOperatorsGroup
        {
            get { return _processManagerOperatorsGroup; }
        }

        public string XdlAdminAccountName
        {
            get { return _xdlAdminAccountName; }
        }

        //*********************************************
        // Password for the XDL Admin Account
        //*********************************************
        public string XdlAdminAccountPassword
        {
            get
            {
                return _xdlAdminAccountPassword;
            }

            set
            {
                _xdlAdminAccountPassword = value;
            }
        }

        
        //*********************************************
        // RebootRequired
        // Do we need to reboot the system at the end of the install?
        //*********************************************
        public bool RebootRequired
        {
            get { return _rebootRequired; }
            set { _rebootRequired = value; }
        }

        public bool RemoteJobManagerClientRequested
        {
            get { return _remoteJobManagerClientRequested; }
            set { _remoteJobManagerClientRequested = value; }
        }

        public bool RemoteSubmissionClientRequested
        {
            get { return _remoteSubmissionClientRequested; }
            set { _remoteSubmissionClientRequested = value; }
        }

        public string PreviousClientNewRepositoryValue
        {
            get { return _previousClientNewRepositoryValue; }
            set { _previousClientNewRepositoryValue = value; }
        }

        #endregion

        #region CMS Re Installed

        /// <summary>
        /// CmsConfiguration for Repository
        /// </summary>
        public CMSConfig CmsConfiguration
        {
            get { return _cmsConfiguration; }
            set { _cmsConfiguration = value; }
        }

        #endregion

        #region Hide High Security Support

        /// <summary>
        /// Held as a string rather than a bool, so it is saved and restored as plain text. It
        /// starts as "0".
        /// </summary>
        public string HideHighSecurity
        {
            get
            {
                return _hideHighSecurity;
            }
            set
            {
                _hideHighSecurity = value;
            }
        }

        #endregion

        #region DisplayLanguage Support

        public string DisplayLanguage
        {
            get
            {
                return _displayLanguage;
            }
            set
            {
                _displayLanguage = value;
            }
        }

        #endregion

        #region Sharepoint Support

        /// <summary>
        /// Note that the property name differs from its field, _sharePointRequested. The XML
        /// element uses the field name. As an int, the field is restored through the integer branch
        /// of RestoreFromXml.
        /// </summary>
        public int SharePointFound
        {
            get { return _sharePointRequested; }
            set { _sharePointRequested = value; }
        }
        #endregion

        #region MSI
        /// <summary>
        ///  Were do we keep how many MSIs
        /// </summary>
        public int MsiCount
        {
            // Restored from the XML through the same integer branch as the other int fields.
            get { return _msiCount; }
            set { _msiCount = value; }
        }
        #endregion

        #region PageEdit Agreement

        public bool ShowPageEditLicense
        {
            get { return _showPageEditLicense; }
            set { _showPageEditLicense = value; }
        }
        #endregion

        #region Miscellaneous Properties

        public string DotNetFramework
        {
            get { return _dotNetFramework; }
        }

        #endregion

        #region CMS support

        public string CmsProxyServer
        {
            get
            {
                return _cmsProxyServer;
            }
            set
            {
                _cmsProxyServer = value;
            }
        }

        public string CmsProxyUserName
        {
            get
            {
                return _cmsProxyUserName;
            }
            set
            {
                _cmsProxyUserName = value;
            }
        }

        public string CmsProxyPassword
        {
            get
            {
                return _cmsProxyPassword;
            }
            set
            {
                _cmsProxyPassword = value;
            }
        }

        public string CmsDBUserName
        {
            get
            {
                return _cmsDbUserName;
            }
        }

        public string CmsDBPassword
        {
            get
            {
                return _cmsDbPassword;
            }
            set
            {
                _cmsDbPassword = value;
            }
        }

        public string CmsServerAddress
        {
            get
            {
                return _cmsServerAddress;
            }
            set
            {
                _cmsServerAddress = value;
            }
        }

        public bool CmsRemoveDatabase
        {
            get
            {
                return _cmsRemoveDatabase;
            }
            set
            {
                _cmsRemoveDatabase = value;
            }
        }

        public string CmsSrvrIni
        {
            get
            {
                // Built on each read from the windir variable. If windir is unset, the result is
                // only the file name with a leading backslash.
                return System.Environment.GetEnvironmentVariable("windir") + "\\CCMSvr.ini";
            }
        }

        public string CmsCrapiIni
        {
            get
            {
                // Follows the same windir rule as CmsSrvrIni.
                return System.Environment.GetEnvironmentVariable("windir") + "\\CRApi.ini";
            }
        }

        #endregion

        #region Non-Persistent State

        /// <summary>
        ///  Password of the current user
        /// </summary>
        public string CurrentUserPassword
        {
            get { return _currentUserPassword; }
            set { _currentUserPassword = value; }
        }

        /// <summary>
        /// Settable. CPStatusInstallDirectory is derived from this value on each read, so changing
        /// it moves both.
        /// </summary>
        public string CPAdminInstallDirectory
        {
            get { return _cpAdminInstallDirectory; }
            set { _cpAdminInstallDirectory = value; }
        }


        public string CPStatusInstallDirectory
        {
            // This swaps the last path segment for the status tool folder. With the default,
            // "...\CalveLor\Common Printer Administration" becomes "...\CalveLor\Common Printer
            // Status Tool". Replace acts on every occurrence of that segment name in the path, not
            // just the last one.
            get { return _cpAdminInstallDirectory.Replace(System.IO.Path.GetFileName(_cpAdminInstallDirectory), @"Common Printer Status Tool"); }
        }


        public string AuthorizationServiceInstallDirectory
        {
            get { return _authorizationServiceInstallDirectory; }
            set { _authorizationServiceInstallDirectory = value; }
        }

        /// <summary>
        /// Read-only. Its value is fixed by the constructor's OS lookup.
        /// </summary>
        public OsProduct OperatingSystem
        {
            get
            {
                return _osProduct;
            }
        }

        public string OperatingSystemName
        {
            get
            {
                return _operatingSystemName;
            }
        }


        #endregion
        #endregion

        #region Public/Private Methods

        /// <summary>
        ///  Initializes the operating system values
        /// </summary>
        private void InitOperatingSystemValues()
        {

            // Fills _osProduct and _operatingSystemName from the running OS version and, on
            // systems newer than version 5, from the product type the native call reports.
            Version osVersion = new Version();

            try
            {

                // Any failure reading the version is rethrown to the constructor, so Instance
                // fails rather than running without an OS value.
                osVersion = System.Environment.OSVersion.Version;

            }
            catch
            {
                throw;
            }

            // Version 5.1 maps to XP and 5.2 to Server 2003. Other 5.x versions and anything older
            // match no branch, so _osProduct stays None and _operatingSystemName stays empty, not
            // "Unknown".
            if ((osVersion.Major == 5) && (osVersion.Minor == 1))
            {
                _osProduct = OsProduct.XP;
                _operatingSystemName = "Windows XP";
            }
            else if ((osVersion.Major == 5) && (osVersion.Minor == 2))
            {
                _osProduct = OsProduct.Server2003;
                _operatingSystemName = "Server 2003";
            }
            else if (osVersion.Major > 5)
            {
                // A product type of 0 matches no case below, so it ends in the default branch with
                // None and "Unknown".
                uint productType = 0;

                try
                {
                    // Passes the major and minor versions plus the high and low 16-bit halves of
                    // the revision number. Any exception is rethrown.
                    NativeMethods.GetProductInfo(osVersion.Major, osVersion.Minor, osVersion.MajorRevision, osVersion.MinorRevision, out productType);
                }
                catch
                {
                    throw;
                }

                // Each known product type sets both the enum and a display name. Adding a type
                // means adding one more case that sets both fields.
                switch (productType)
                {
                    // Info came from here: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/osversioninfoex_str.asp
                    case 0x00000006:
                        _osProduct = OsProduct.Vista;
                        _operatingSystemName = "Vista Business Edition";
                        break;

                    case 0x00000010:
                        _osProduct = OsProduct.Vista;
                        _operatingSystemName = "Vista Business Edition_N";
                        break;

                    case 0x00000004:
                        _osProduct = OsProduct.Vista;
                        _operatingSystemName = "Vista Enterprise Edition";
                        break;

                    case 0x0000001b:
                        _osProduct = OsProduct.Vista;
                        _operatingSystemName = "Vista Enterprise Edition_N";
                        break;

                    case 0x00000001:
                        _osProduct = OsProduct.Vista;
                        _operatingSystemName = "Vista Ultimate Edition";
                        break;

                    case 0x0000001c:
                        _osProduct = OsProduct.Vista;
                        _operatingSystemName = "Vista Ultimate Edition_N";
                        break;

                    case 0x00000007:
                        _osProduct = OsProduct.Server2008;
                        _operatingSystemName = "Server Standard Edition (full installation)";
                        break;

                    case 0x0000000D:
                        _osProduct = OsProduct.Server2008;
                        _operatingSystemName = "Server Standard Edition (core installation)";
                        break;

                    case 0x0000000a:
                        _osProduct = OsProduct.Server2008;
                        _operatingSystemName = "Server Enterprise Edition (full installation)";
                        break;

                    case 0x0000000E:
                        _osProduct = OsProduct.Server2008;
                        _operatingSystemName = "Server Enterprise Edition (core installation)";
                        break;

                    case 0x00000018:
                        _osProduct = OsProduct.Server2008;
                        _operatingSystemName = "Server for Small Business Edition";
                        break;

                    case 0x00000009:
                        _osProduct = OsProduct.Server2008;
                        _operatingSystemName = "Small Business Server";
                        break;

                    case 0x00000019:
                        _osProduct = OsProduct.Server2008;
                        _operatingSystemName = "Small Business Server Premium Edition";
                        break;

                    // Any product type without a case gives None and "Unknown". Callers can use
                    // this to tell an unrecognized newer system from an old one, which leaves the
                    // name empty.
                    default:
                        _osProduct = OsProduct.None;
                        _operatingSystemName = "Unknown";
                        break;
                }
            }
        }

        //********************************************************************
        //
        // Function Name:	DumpGlobalData
        //
        // Description: This porcedure dumps out the global variables to the specified log file
        //
        //
        // Parameters: 
        //		someLog - Log to write informaiton to
        //
        // Note(s): This is designed to be called during the debugging and support
        //
        //*********************************************************************

        public void DumpGlobalData(InstallerLog someLog)
        {
            // A null log is replaced with a new InstallerLog named "GlobalData"; otherwise the
            // caller's log is used.
            InstallerLog LOG = someLog;

            if (someLog == null)
            {
                LOG = new InstallerLog("GlobalData");
            }

            LOG.WriteLine("");
            LOG.SeparatorLine();
            LOG.WriteLine("Begin Dump: GlobalData");

            try
            {
                Type type = typeof(GlobalData);
                FieldInfo[] fieldInfo;

                // Unlike SaveToXml, only instance fields are listed, so static paths, constants
                // and the crypto arrays are not dumped.
                fieldInfo = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Sorted by name, the same order SaveToXml uses, so a dump lines up with the XML
                // file.
                SortFieldInfo(ref fieldInfo);

                for (int x = 0; x < fieldInfo.Length; x++)
                {
                    try
                    {
                        // Password-named fields are logged as EncodeValue output rather than as
                        // their raw text. A failure inside Encrypt shows as "AA==", the base64 of
                        // its one zero byte. A null password field throws at ToString and is
                        // handled by the per-field catch.
                        if (fieldInfo[x].Name.ToUpperInvariant().Contains("PASSWORD"))
                        {
                            LOG.WriteLine("  {0} = {1}", fieldInfo[x].Name, EncodeValue(fieldInfo[x].GetValue(this).ToString()));
                        }
                        else
                        {
                            LOG.WriteLine("  {0} = {1}", fieldInfo[x].Name, fieldInfo[x].GetValue(this));
                        }

                        // Enum fields get an extra line whose name ends in "Txt".
                        if (fieldInfo[x].FieldType.IsEnum)
                        {
                            // add the plain text of the int
                            LOG.WriteLine("  {0} = {1}", fieldInfo[x].Name + "Txt", fieldInfo[x].GetValue(this));
                        }

                    }
                    catch (Exception except)
                    {
                        // Per-field catch: a null value or unreadable field is logged with its
                        // message, and the dump moves on to the next field.
                        LOG.WriteLine("INFO: {0}", except.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only if listing or sorting the fields fails. The label is fixed text,
                // whatever the exception type.
                LOG.WriteLine("FieldAccessException : {0}", e.Message);
            }

            LOG.WriteLine("End Dump: GlobalData");
            LOG.SeparatorLine();
            LOG.WriteLine("");
        }

        /// <summary>
        /// Restores the two client flags and the repository settings, either from Controller.xml
        /// or, when the file is missing, from the registry.
        /// </summary>
        public void LoadPreviousOptionsSelection(InstallerLog log)
        {
            InstallerUtils utilities = new InstallerUtils(log);
            // File existence picks the source. The file and the registry are not merged, so a file
            // that lacks a value does not fall back to the registry for it.
            if (File.Exists(ControllerXmlFile))
            {
                try
                {
                    // Each value has its own try, so one bad node does not stop the others. A
                    // missing node gives "" from GetSingleNodeInnerText; XmlConvert.ToBoolean("")
                    // throws, and the field keeps its current value after the INFO line.
                    string value = GetSingleNodeInnerText("installer/data/_remoteJobManagerClientRequested/value");
                    _remoteJobManagerClientRequested = XmlConvert.ToBoolean(value);
                }
                catch
                {
                    log.WriteLine("INFO: Unable to retrieve previous _remoteJobManagerClientRequested value from XML file.");
                }

                try
                {
                    string value = GetSingleNodeInnerText("installer/data/_remoteSubmissionClientRequested/value");
                    _remoteSubmissionClientRequested = XmlConvert.ToBoolean(value);
                }
                catch
                {
                    log.WriteLine("INFO: Unable to retrieve previous _remoteSubmissionClientRequested value from XML file.");
                }

                try
                {
                    string value = GetSingleNodeInnerText("installer/data/_cmsConfiguration/value");
                    // The integer is cast with no range check. "3020" gives Client, while "5"
                    // gives an unnamed CMSConfig value.
                    _cmsConfiguration = (GlobalData.CMSConfig)(XmlConvert.ToInt32(value));
                }
                catch
                {
                    log.WriteLine("INFO: Unable to retrieve previous _cmsConfiguration value from XML file.");
                }

                try
                {
                    _cmsServerAddress = GetSingleNodeInnerText("installer/data/_cmsServerAddress/value");
                }
                catch
                {
                    log.WriteLine("INFO: Unable to retrieve previous _cmsServerAddress value from XML file.");
                }
            }
            else
            {
                // Only "true", compared without regard to case, sets the flag. "True" gives true;
                // "1" or "yes" give false.
                string sr = (string)utilities.RegistryGetValue(InstallerUtils.HKey.LocalMachine, InstallerUtils.InstallerKeyPrivate, "_remoteJobManagerClientRequested", "false");
                _remoteJobManagerClientRequested = String.Compare(sr, "true", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;

                sr = (string)utilities.RegistryGetValue(InstallerUtils.HKey.LocalMachine, InstallerUtils.InstallerKeyPrivate, "_remoteSubmissionClientRequested", "false");
                _remoteSubmissionClientRequested = String.Compare(sr, "true", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;

                _cmsConfiguration = (CMSConfig)utilities.RegistryGetValue(InstallerUtils.HKey.LocalMachine, InstallerUtils.InstallerKeyPrivate, "_cmsConfiguration", CMSConfig.None);
                _cmsServerAddress = (string)utilities.RegistryGetValue(InstallerUtils.HKey.LocalMachine, InstallerUtils.InstallerKeyPrivate, "_cmsServerAddress", string.Empty);
            }
        }

        /// <summary>
        ///  Loads the previous controller config in order to retrieve the previous scanner selection
        /// </summary>
        /// <param name="log">InstallerLog</param>
        public void LoadPreviousScannerSelection(InstallerLog log)
        {
            // Restores the scanner selection, either from the Type and color children SaveToXml
            // writes or from registry values.
            InstallerUtils utilities = new InstallerUtils(log);
            string color = String.Empty;
            if (File.Exists(ControllerXmlFile))
            {
                try
                {
                    // Each call reloads the whole file, so these two reads parse it twice.
                    string type = GetSingleNodeInnerText("installer/data/_scannerSelection/Type");
                    string scannerColor = GetSingleNodeInnerText("installer/data/_scannerSelection/color");
                    // If either value is missing, the selection is reset to None with color "0"
                    // rather than left as it was.
                    if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(scannerColor))
                    {
                        _scannerSelection = new ScannerInfo(ScannerType.None, "0");
                    }
                    else
                    {
                        // Type is trimmed and parsed as an invariant integer. For Type "3" and
                        // color "1" the result is ScannerType.FireStar16 with color "1".
                        // Non-numeric text throws, is caught below, and leaves the selection
                        // unchanged.
                        _scannerSelection = new ScannerInfo((ScannerType)Convert.ToInt32(type.Trim(), System.Globalization.CultureInfo.InvariantCulture), scannerColor);
                    }
                }
                catch
                {
                    log.WriteLine("INFO: Unable to retrieve previous Scanner values from XML file.");
                }
            }
            else
            {
                // The registry fallback uses None and "0" when the values are absent.
                ScannerType scanner = (ScannerType)utilities.RegistryGetValue(InstallerUtils.HKey.LocalMachine, InstallerUtils.InstallerKeyPrivate, "ScannerSelection.Type", ScannerType.None);
                color = (string)utilities.RegistryGetValue(InstallerUtils.HKey.LocalMachine, InstallerUtils.InstallerKeyPrivate, "ScannerSelection.color", "0");
                _scannerSelection = new ScannerInfo(scanner, color);
            }
        }

        /// <summary>
        ///  Loads the previous admin account from registry
        /// </summary>
        /// <param name="log">InstallerLog</param>
        public void LoadPreviousAdminNameFromRegistry(InstallerLog log)
        {
            InstallerUtils utilities = new InstallerUtils(log);
            // Reads the registry on every call, even when Controller.xml exists. The name becomes
            // "" when no value is stored.
            _processManagerAdminAccountName = (string)utilities.RegistryGetValue(InstallerUtils.HKey.LocalMachine, InstallerUtils.InstallerKeyPrivate, "_processManagerAdminAccountName", string.Empty);
        }

        /// <summary>
        /// Retrieves the inner text of a Controller.xml node
        /// </summary>
        /// <param name="xpath">string</param>
        /// <returns>string</returns>
        private string GetSingleNodeInnerText(string xpath)
        {
            // Starts empty, so a missing node returns "".
            string textValue = string.Empty;

            try
            {
                XmlDocument doc = new XmlDocument();
                // A null XmlResolver stops the loader from fetching external DTDs or entities
                // named in the file.
                doc.XmlResolver = null;
                // The whole file is parsed on every call, so a caller reading several values
                // parses it once per value.
                doc.Load(ControllerXmlFile);
                // Returns the first match or null. The path is relative to the document node, so
                // "installer/data/..." starts at the root element.
                XmlNode xtemp = doc.SelectSingleNode(xpath);

                if (xtemp != null)
                {
                    textValue = xtemp.InnerText;
                }
            }
            catch
            {
                // Any failure, such as a missing file, malformed XML or a bad XPath, also returns
                // "". Callers cannot tell a failure apart from an empty or missing node.
                textValue = string.Empty;
            }

            return textValue;
        }

        //********************************************************************
        //
        // Function Name:	SaveToXml
        //
        // Description: This function serializes the global data to an XML file
        //
        //
        // Parameters: 
        //		log: Where to log the log information
        //		utilities: Used to clean up the registry
        //
        // Note(s): This call will regenerate the XML file.
        //**********************************************************************
        public void SaveToXml(InstallerLog log, InstallerUtils utilities)
        {
            // A null log is replaced with a new InstallerLog named "GlobalData.WriteXml".
            InstallerLog LOG = log;

            if (log == null)
            {
                LOG = new InstallerLog("GlobalData.WriteXml");
            }

            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            try
            {
                // Failures to create the folder are swallowed. If it still does not exist, the
                // XmlTextWriter constructor below fails, and that error is logged and rethrown.
                if (!Directory.Exists(InstallerFilesDirectory))
                    Directory.CreateDirectory(InstallerFilesDirectory);
            }
            catch { }

            // UnicodeEncoding writes UTF-16 with a byte order mark. XmlDocument.Load in the
            // readers detects this on its own.
            System.Text.Encoding encoding = new System.Text.UnicodeEncoding();

            XmlTextWriter textWriter;

            try
            {
                // Creates or overwrites the file, so the old Controller.xml is gone as soon as
                // this succeeds, even if writing later stops partway.
                textWriter = new XmlTextWriter(_controllerXmlFile, encoding);
                textWriter.Formatting = Formatting.Indented;
            }
            catch
            {
                LOG.WriteLine("Unable to serialize global data");
                throw;
            }
            // Write XML data
            textWriter.WriteStartDocument();
            textWriter.WriteComment("CalveLor® Digital Workflow Collection Installer Data");
            textWriter.WriteStartElement("installer");

            // Holds the product name, version and a timestamp formatted from the log's own prefix
            // settings. The readers in this class look only under installer/data.
            textWriter.WriteStartElement("configuration");
            textWriter.WriteElementString("name", ProductName);
            textWriter.WriteElementString("version", Version);
            textWriter.WriteElementString("date", LOG.TimePrefix.ToString(LOG.PrefixFormat, CultureInfo.InvariantCulture));
            textWriter.WriteEndElement();

            textWriter.WriteStartElement("data");

            //
            // Note: Sorting the parameters is crucial as the getter/setters below require a certain order.
            // otherwise you'll get weird unexpected results on the client.
            //

            Type type = typeof(GlobalData);
            // Static fields are included here, unlike in DumpGlobalData, so fixed paths, constants
            // and other statics are written too.
            FieldInfo[] fieldInfo = type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            SortFieldInfo(ref fieldInfo);

            for (int x = 0; x < fieldInfo.Length; x++)
            {
                try
                {
                    // Never serialize passwords
                    if (fieldInfo[x].Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        // Name check: field names containing "password", in any case, are skipped
                        // entirely, with no element written. Otherwise the element name is the
                        // field name, which RestoreFromXml looks up as installer/data plus that
                        // name. Each element holds a type child, a value child and, for enums, an
                        // enum child.
                        textWriter.WriteStartElement(fieldInfo[x].Name);
                        textWriter.WriteElementString("type", fieldInfo[x].FieldType.Name);

                        if (fieldInfo[x].FieldType.IsEnum)
                        {
                            // Enums are written as their integer in invariant culture, plus the
                            // member name; only the integer is read back. For the default install
                            // mode this writes 1000 and Install.
                            textWriter.WriteElementString("value", ((int)fieldInfo[x].GetValue(this)).ToString(CultureInfo.InvariantCulture));
                            textWriter.WriteElementString("enum", fieldInfo[x].GetValue(this).ToString());
                        }
                        else if (fieldInfo[x].FieldType == typeof(bool))
                        {
                            // XmlConvert writes lowercase "true" or "false", which
                            // XmlConvert.ToBoolean reads back on restore.
                            textWriter.WriteElementString("value", XmlConvert.ToString((bool)fieldInfo[x].GetValue(this)));
                        }
                        else
                        {
                            // Everything else goes through ToString: strings as themselves, and
                            // the scanner struct as its Name=... text. A null value throws here
                            // and is handled by the catch below.
                            textWriter.WriteElementString("value", fieldInfo[x].GetValue(this).ToString());
                        }

                        // Special case the scanner struct
                        if (fieldInfo[x].Name.Equals("_scannerSelection", StringComparison.OrdinalIgnoreCase))
                        {
                            // The scanner element also gets Type as an integer and the color text.
                            // RestoreFromXml and LoadPreviousScannerSelection read these rather
                            // than the value text.
                            textWriter.WriteElementString("Type", ((int)ScannerSelection.Type).ToString(CultureInfo.InvariantCulture));
                            textWriter.WriteElementString("color", ScannerSelection.color.ToString());
                        }

                        textWriter.WriteEndElement();
                    }

                }
                catch (Exception except)
                {
                    // Closes the field element opened before the failure, so the closing calls for
                    // data and installer below still match. Whatever part of the field was written
                    // stays in the file.
                    textWriter.WriteEndElement();
                    LOG.WriteLine("INFO: {0}: {1}", fieldInfo[x].Name, except.ToString());

                }

            }
            // Closes data, then installer, the two elements still open.
            textWriter.WriteEndElement();

            textWriter.WriteEndElement();
            textWriter.WriteEndDocument();

            // Close releases the file before the registry is touched. An exception anywhere above
            // leaves the registry subtree in place. A null utilities throws only after the file is
            // complete.
            textWriter.Flush();
            textWriter.Close();

            // Clean up registry after all information is stored in the XML
            utilities.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\CalveLorInst");

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            // Passes the finished file to the log's MergeFile under the name "XmlCfg".
            LOG.MergeFile("XmlCfg", _controllerXmlFile);

        }
        //********************************************************************
        //
        // Function Name:	RestoreFromXml
        //
        // Description: This function restores the global data from an XML file
        //
        //
        // Parameters: 
        //		log: Where to log the log information
        //
        //**********************************************************************
        public void RestoreFromXml(InstallerLog log)
        {
            // Fills the fields from Controller.xml, or from the registry when the file is missing,
            // then records the restored values as the previous install's.
            InstallerLog LOG = log;

            if (log == null)
            {
                LOG = new InstallerLog("GlobalData.ReadXml");
            }

            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            LOG.WriteLine("File: " + _controllerXmlFile);

            // Without the file, settings come only from the registry, which fills the
            // previous-install fields directly instead of copying them as the XML branch does
            // below.
            if (!File.Exists(_controllerXmlFile))
            {
                LoadPreviousValuesFromRegistry(LOG);
            }
            else
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // Uses the same loading rules as GetSingleNodeInnerText, but parses the file
                    // once for the whole field loop.
                    doc.XmlResolver = null;
                    doc.Load(_controllerXmlFile);

                    string xPath = "installer/data/";

                    Type type = typeof(GlobalData);
                    FieldInfo[] fieldInfo = type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    // Uses the same field set and order that SaveToXml writes.
                    SortFieldInfo(ref fieldInfo);
                    for (int x = 0; x < fieldInfo.Length; x++)
                    {
                        try
                        {
                            // A field with no element in the file keeps its current value, so a
                            // file with fewer fields restores what it can.
                            XmlNode xtemp = doc.SelectSingleNode(xPath + fieldInfo[x].Name);
                            if (xtemp != null)
                            {
                                // String fields
                                if (fieldInfo[x].FieldType == typeof(string))
                                {
                                    // Strings are taken verbatim, so an empty value element
                                    // restores an empty string. Constants cannot be set and throw
                                    // here; the per-field catch logs them.
                                    fieldInfo[x].SetValue(this, xtemp.SelectSingleNode("value").InnerText);
                                    LOG.WriteLine("  Restore: {0} = {1}", fieldInfo[x].Name, fieldInfo[x].GetValue(this));

                                }//******************************************************
                                // Bool fields
                                else if (fieldInfo[x].FieldType == typeof(bool))
                                {
                                    // Accepts the forms XmlConvert allows, such as "true",
                                    // "false", "1" and "0". Anything else throws and leaves the
                                    // field as it was.
                                    fieldInfo[x].SetValue(this, XmlConvert.ToBoolean(xtemp.SelectSingleNode("value").InnerText));
                                    LOG.WriteLine("  Restore: {0} = {1}", fieldInfo[x].Name, fieldInfo[x].GetValue(this));
                                }//******************************************************
                                // Int fields
                                else if (fieldInfo[x].FieldType.IsEnum || fieldInfo[x].FieldType == typeof(Int32))
                                {
                                    // Enums and ints share this branch, which parses the value
                                    // element as an integer.
                                    fieldInfo[x].SetValue(this, XmlConvert.ToInt32(xtemp.SelectSingleNode("value").InnerText));
                                    LOG.WriteLine("  Restore: {0} = {1}", fieldInfo[x].Name, fieldInfo[x].GetValue(this));

                                }//******************************************************
                                // Long fields
                                else if (fieldInfo[x].FieldType == typeof(long))
                                {
                                    fieldInfo[x].SetValue(this, XmlConvert.ToInt64(xtemp.SelectSingleNode("value").InnerText));
                                    LOG.WriteLine("  Restore: {0} = {1}", fieldInfo[x].Name, fieldInfo[x].GetValue(this));

                                }//******************************************************
                                // Database config mode field for the Controller GD, we are not saving this so skip this field
                                else if (fieldInfo[x].FieldType == typeof(DatabaseConfigMode))
                                {
                                    LOG.WriteLine("  Skip   : {0}", fieldInfo[x].Name);

                                }//******************************************************
                                else if (fieldInfo[x].Name.Equals("_scannerSelection", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Reads the Type and color children directly. If either is
                                    // missing the current selection stays; a non-integer Type
                                    // throws and is caught per field.
                                    XmlNode xTypeNode = doc.SelectSingleNode("installer/data/_scannerSelection/Type");
                                    XmlNode xColorNode = doc.SelectSingleNode("installer/data/_scannerSelection/color");
                                    if (xTypeNode != null && xColorNode != null)
                                    {
                                        ScannerSelection = new ScannerInfo((ScannerType)XmlConvert.ToInt32(xTypeNode.InnerText), xColorNode.InnerText);
                                    }
                                    LOG.WriteLine("  Restore: {0} = {1}", fieldInfo[x].Name, fieldInfo[x].GetValue(this).ToString());

                                }//******************************************************
                                else
                                {
                                    // Other field types, such as the object and array fields, are
                                    // only logged as Unknown and left unchanged.
                                    LOG.WriteLine("  Unknown: {0}", fieldInfo[x].Name);
                                }
                            }
                        }
                        //************************************
                        // Unable to restore a skip for this one
                        //************************************
                        catch (Exception e)
                        {
                            // Per-field catch: a failure on one field is logged with its name, and
                            // the loop goes on to the next.
                            LOG.WriteLine("  Info   : " + fieldInfo[x].Name + " : " + e.Message);
                        }

                    }

                    //**********************************
                    // Configuration is a hack and better done up above
                    //**********************************

                    try
                    {
                        // Reads a separate _configurationMode node, which loads the file again. An
                        // empty or missing value leaves _configuration as restored above; a
                        // non-integer is dropped by the empty catch.
                        string value = GetSingleNodeInnerText("installer/data/_configurationMode/value");
                        if (!String.IsNullOrEmpty(value))
                        {
                            _configuration = (Config)XmlConvert.ToInt32(value);
                        }
                    }
                    catch
                    {
                    }
                    // The restored values describe the install that wrote the file, so they become
                    // the previous configuration, controller mode and version. This runs after the
                    // _configurationMode step, so that step's value is the one copied.
                    _previousConfiguration = _configuration;
                    _previousControllerMode = _controllerMode;
                    _previousVersion = _version;
                }
                catch (Exception e)
                {
                    // If the file cannot be loaded, for example because the XML is malformed, the
                    // exception is logged, every field stays as it was, and the previous-value
                    // copies are skipped.
                    LOG.WriteLine("  Info: Exception loading GlobalData from XML");
                    LOG.WriteLine(e.ToString());
                }
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A subset of bugs required that we restore the previous 
        /// values from Registry and not via an XML file.
        /// </summary>
        /// <param name="LOG"></param>
        private void LoadPreviousValuesFromRegistry(InstallerLog LOG)
        {
            // Reads settings from values under InstallerKeyPrivate, passing a default for each one
            // that is absent.
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            InstallerUtils utilities = new InstallerUtils(LOG);

            // The registry value name here is "_InstallDirectory". It fills the current install
            // directory, while most values below fill the previous-install fields.
            _installDirectory = (string)utilities.RegistryGetValue(
            InstallerUtils.HKey.LocalMachine,
            InstallerUtils.InstallerKeyPrivate,
            "_InstallDirectory",
            string.Empty);

            // Unlike the XML path, the current configuration, controller mode and version are not
            // set here; only their previous counterparts are.
            _previousConfiguration = (Config)utilities.RegistryGetValue(
                InstallerUtils.HKey.LocalMachine,
                InstallerUtils.InstallerKeyPrivate,
                "_configurationMode",
                Config.None);


            _previousVersion = (string)utilities.RegistryGetValue(
                                        InstallerUtils.HKey.LocalMachine,
                                        InstallerUtils.InstallerKeyPrivate,
                                        "_version",
                                        string.Empty);

            _previousControllerMode = (ControlMode)utilities.RegistryGetValue(
                                        InstallerUtils.HKey.LocalMachine,
                                        InstallerUtils.InstallerKeyPrivate,
                                        "_controllerMode",
                                        ControlMode.None);

            ScannerType type = (GlobalData.ScannerType)utilities.RegistryGetValue(
                                        InstallerUtils.HKey.LocalMachine,
                                        InstallerUtils.InstallerKeyPrivate,
                                        "ScannerSelection.Type",
                                        GlobalData.ScannerType.None);
            //Retrieve Scanner Color Information
            string type_color = (string)utilities.RegistryGetValue(
                                        InstallerUtils.HKey.LocalMachine,
                                        InstallerUtils.InstallerKeyPrivate,
                                        "ScannerSelection.color",
                                        "0");
            // Rebuilt through the constructor so its names match the type. With the defaults the
            // result is None with color "0".
            _scannerSelection = new ScannerInfo(type, type_color);

            _processManagerAdminAccountName = (string)utilities.RegistryGetValue(
                                        InstallerUtils.HKey.LocalMachine,
                                        InstallerUtils.InstallerKeyPrivate,
                                        "_processManagerAdminAccountName",
                                        string.Empty);

            string sRemoteJobManagerClientRequested = (string)utilities.RegistryGetValue(
                                        InstallerUtils.HKey.LocalMachine,
                                        InstallerUtils.InstallerKeyPrivate,
                                        "_remoteJobManagerClientRequested",
                                        "false");

            // Only "true", in any case, sets the flag. Any other text, including the "false"
            // default, clears it.
            _remoteJobManagerClientRequested = String.Compare(sRemoteJobManagerClientRequested, "true", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;

            string sRemoteSubmissionClientRequested = (string)utilities.RegistryGetValue(
                                        InstallerUtils.HKey.LocalMachine,
                                        InstallerUtils.InstallerKeyPrivate,
                                        "_remoteSubmissionClientRequested",
                                        "false");

            _remoteSubmissionClientRequested = String.Compare(sRemoteSubmissionClientRequested, "true", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;

            _cmsConfiguration = (CMSConfig)utilities.RegistryGetValue(
                                        InstallerUtils.HKey.LocalMachine,
                                        InstallerUtils.InstallerKeyPrivate,
                                        "_cmsConfiguration",
                                        CMSConfig.None);

            _cmsServerAddress = (string)utilities.RegistryGetValue(
                                        InstallerUtils.HKey.LocalMachine,
                                        InstallerUtils.InstallerKeyPrivate,
                                        "_cmsServerAddress",
                                        string.Empty);

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Insertion sort, in place, by field name with an ordinal, case-insensitive comparison.
        /// Each element moves left past every larger name, and equal names keep their order. For
        /// example, _version, _cmsServerAddress, _controllerMode ends as _cmsServerAddress,
        /// _controllerMode, _version. Empty and one-element arrays pass through unchanged.
        /// </summary>
        private void SortFieldInfo(ref FieldInfo[] infoArray)
        {
            for (int i = 1; i < infoArray.Length; i++)
            {
                int j;
                FieldInfo temp = infoArray[i];
                // OrdinalIgnoreCase compares upper-case forms, and letters come before the
                // underscore there. Names without a leading underscore, such as syncRoot,
                // therefore sort ahead of every underscore name.
                for (j = i; j > 0 && String.Compare(infoArray[j - 1].Name, temp.Name, StringComparison.OrdinalIgnoreCase) > 0; j--)
                {
                    infoArray[j] = infoArray[j - 1];
                }
                infoArray[j] = temp;
            }
        }

        /// <summary>
        /// Encrypts with Encrypt and returns base64; any exception gives "". For "abc", the three
        /// ASCII bytes pad to one 8-byte RC2 block, so the result is 12 base64 characters. A null
        /// input is caught inside Encrypt and comes back as "AA==".
        /// </summary>
        public string EncodeValue(string clearText)
        {
            string cipherText = String.Empty;

            try
            {
                byte[] encValue = Encrypt(clearText);
                cipherText = Convert.ToBase64String(encValue);
            }
            catch
            {
                cipherText = String.Empty;
            }

            return cipherText;
        }

        /// <summary>
        /// Reverses EncodeValue. Text that is not valid base64 throws in FromBase64String and
        /// returns "", as does any failure inside Decrypt. "AA==" decodes to one byte, too short
        /// for an RC2 block, so it also returns "".
        /// </summary>
        public string DecodeValue(string base64String)
        {
            string clearText = String.Empty;

            try
            {
                clearText = Decrypt(System.Convert.FromBase64String(base64String));
            }
            catch
            {
                clearText = String.Empty;
            }

            return clearText;
        }

        /// <summary>
        /// Uses the class's static key and IV with RC2's default CBC mode and PKCS7 padding. The
        /// text is converted to ASCII first, so characters outside ASCII become "?" and do not
        /// survive a round trip.
        /// </summary>
        private byte[] Encrypt(string plainText)
        {
            MemoryStream emptyStream;

            try
            {
                // Creating Encryption Service provider "RC2", Key, Vector
                RC2CryptoServiceProvider rc2 = new RC2CryptoServiceProvider();
                rc2.Key = key;
                rc2.IV = IV;

                // Creating Encoder, Memory Stream and Crypto Stream.
                ICryptoTransform Encryptor = rc2.CreateEncryptor(key, IV);
                emptyStream = new MemoryStream();
                CryptoStream cs = new CryptoStream(emptyStream, Encryptor, CryptoStreamMode.Write);

                // Get the bytes of the string
                byte[] bytes = Encoding.ASCII.GetBytes(plainText);

                // Finally , write cypher out to memory stream
                cs.Write(bytes, 0, bytes.Length);
                // FlushFinalBlock writes the padded last block. Without it, the array would lack
                // its final block and Decrypt would fail on it.
                cs.FlushFinalBlock();
            }
            catch
            {
                // Force the function to return a 1 char ecrypted string
                byte[] temp = new byte[1];
                // On any failure the result is a single zero byte instead of an exception, so
                // callers always get a non-empty array.
                emptyStream = new MemoryStream(temp);
            }

            return emptyStream.ToArray();
        }

        /// <summary>
        /// Reads the decrypted stream one byte at a time and appends each byte as a char, the
        /// reverse of Encrypt's ASCII conversion.
        /// </summary>
        private string Decrypt(byte[] cipherText)
        {
            StringBuilder retString = new StringBuilder(String.Empty);

            try
            {
                // Creating Decryption Service provider "Rc2", Key, Vector
                RC2CryptoServiceProvider rc2 = new RC2CryptoServiceProvider();
                rc2.Key = key;
                rc2.IV = IV;

                // Create decryptor, memory stream to receive the encrypted chars and the crypto stream
                ICryptoTransform Decryptor = rc2.CreateDecryptor(key, IV);
                MemoryStream ms = new MemoryStream(cipherText);
                CryptoStream cs = new CryptoStream(ms, Decryptor, CryptoStreamMode.Read);

                // Decryption
                int bytesRead = cs.ReadByte();
                // ReadByte returns -1 at the end of the stream. A padding or key mismatch throws
                // inside this loop, and the catch then discards any partial text.
                while (bytesRead != -1)
                {
                    retString.Append((char)bytesRead);
                    bytesRead = cs.ReadByte();
                }
            }
            catch
            {
                // Force the function to return an empty decrypted string
                retString = new StringBuilder(String.Empty);
            }

            return retString.ToString();
        }

        //********************************************************************
        //
        // Function Name:	WriteConfigFileForFX
        //
        // Description: This function writes the configuration file for the FX installer utilities
        //
        //
        // Parameters: 
        //		configFile: Where to store the XML data
        //		log: Where to log the log information
        //
        // Note(s): This call will regenerate the XML file.
        // Note(s): This function writes a file completely different from the SaveToXml() function
        //**********************************************************************

        public int WriteConfigFileForFX(string configFile, InstallerLog log)
        {
            // This variable is never changed, so the method returns 0 whenever it returns.
            // Failures outside the per-field catch propagate as exceptions.
            int returnStatus = 0;

            System.Text.Encoding encoding = new System.Text.UnicodeEncoding();
            // Creates or overwrites configFile in UTF-16, the same encoding as SaveToXml, but with
            // a different layout: a PRODUCT element whose data children carry name and innerText
            // attributes.
            XmlTextWriter textWriter = new XmlTextWriter(configFile, encoding);
            textWriter.Formatting = Formatting.Indented;

            // Write XML data
            textWriter.WriteStartDocument();
            textWriter.WriteComment("CalveLor® Digital Workflow Collection Installer");
            textWriter.WriteComment("Configuration File for Brilanix Obrefen Installer Utilities.");
            textWriter.WriteStartElement("PRODUCT");
            textWriter.WriteAttributeString("name", ProductName);
            // Modes and configuration are written as enum member names, for example "Install" for
            // the default install mode, not as integers.
            textWriter.WriteAttributeString("installmode", InstallationMode.ToString());
            textWriter.WriteAttributeString("controllermode", ControllerMode.ToString());
            textWriter.WriteAttributeString("config", Configuration.ToString());
            textWriter.WriteStartElement("DATALIST");

            FieldInfo[] fieldInfo;
            Type type = typeof(GlobalData);

            // Only instance fields, and unsorted, so the entries follow whatever order GetFields
            // returns.
            fieldInfo = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            for (int x = 0; x < fieldInfo.Length; x++)
            {
                try
                {
                    // We only need to writ out a small subset for FX - just the password.
                    if (fieldInfo[x].Name.ToUpperInvariant().Contains("PASSWORD"))
                    {
                        if (fieldInfo[x].FieldType.IsEnum)
                        {
                            textWriter.WriteStartElement("data");
                            textWriter.WriteAttributeString("name", fieldInfo[x].Name);
                            textWriter.WriteAttributeString("innerText", ((int)fieldInfo[x].GetValue(this)).ToString(CultureInfo.InvariantCulture));
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("data");
                            textWriter.WriteAttributeString("name", fieldInfo[x].Name + "Txt");
                            textWriter.WriteAttributeString("innerText", fieldInfo[x].GetValue(this).ToString());
                            textWriter.WriteEndElement();
                        }
                        else
                        {
                            textWriter.WriteStartElement("data");
                            textWriter.WriteAttributeString("name", fieldInfo[x].Name);
                            // The value is written as its ToString text, not passed through
                            // EncodeValue as DumpGlobalData does. A null password field throws and
                            // is logged by the catch.
                            textWriter.WriteAttributeString("innerText", fieldInfo[x].GetValue(this).ToString());
                            textWriter.WriteEndElement();
                        }
                    }
                }
                catch (Exception except)
                {
                    // log must not be null: this catch writes to it with no null check, and it is
                    // the method's only use of log.
                    textWriter.WriteEndElement();
                    log.WriteLine("INFO: {0}: {1}", fieldInfo[x].Name, except.ToString());
                }
            }

            // Scanner type and color follow the field entries under the names
            // ScannerSelection.Type and ScannerSelection.color, the same names the registry
            // fallbacks read.
            textWriter.WriteStartElement("data");
            textWriter.WriteAttributeString("name", "ScannerSelection.Type");
            textWriter.WriteAttributeString("innerText", ((int)ScannerSelection.Type).ToString(CultureInfo.InvariantCulture));
            textWriter.WriteEndElement();
            textWriter.WriteStartElement("data");
            textWriter.WriteAttributeString("name", "ScannerSelection.color");
            textWriter.WriteAttributeString("innerText", ScannerSelection.color.ToString());
            textWriter.WriteEndElement();


            // Closes DATALIST, then PRODUCT.
            textWriter.WriteEndElement();
            textWriter.WriteEndElement();
            textWriter.WriteEndDocument();

            textWriter.Flush();
            textWriter.Close();

            return returnStatus;
        }
        #endregion

        #region Private Data
        /// <summary>
        /// Static arrays shared by Encrypt and Decrypt; a value decodes only with the same arrays
        /// that encoded it. The IV must match RC2's 8-byte block size, or setting rc2.IV throws.
        /// Both arrays are static, so CopyValues never copies them.
        /// </summary>
        private static byte[] key = { 0, 0, 0, 0, 0, 0 };
        private static byte[] IV = { 0, 0, 0, 0, 0, 0, 0, 0 };
        #endregion
    }
}
