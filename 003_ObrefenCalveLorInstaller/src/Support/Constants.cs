using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Security.Principal;

namespace Obrefen.CalveLor.Installer.Support
{
	/// <summary>
	/// Contains constants for the installer code.
	/// </summary>
	/// <remarks>
	///	<list type="table">
	///	<listheader><term>Logon32Logon{xx}</term><description>Source: winbase.h</description></listheader>
	///	<listheader><term>MoveFile{xx}</term>            <description>Source: winbase.h</description></listheader>
	///	<listheader><term>Shgfp{xx}</term>               <description>Source: shlobj.h</description></listheader>
	///	<listheader><term>InstallState{xx}</term>        <description>Source: msi.h</description></listheader>
	///	<listheader><term>InstallUILevel{xx}</term>      <description>Source: msiquery.h</description></listheader>
	///	</list>
	/// </remarks>
	public sealed class Constants
	{
		/// <summary>
		/// Name of the Copyright Management Service search users group.
		/// </summary>
		public const string CmsGroupName = "Obrefen CalveLor Copyright Management Service Search Users";

		/// <summary>
		/// Home page of the repository service.
		/// </summary>
		public const string RepositoryHomepage = "RepositoryServiceHome.aspx";

		/// <summary>
		/// Product code of CalveLor.
		/// </summary>
		public const string GuidCalveLor = "{200C1245-AA36-4823-A264-711AFD12022F}";

		/// <summary>
		/// Product code of the Copy Service.
		/// </summary>
		public const string GuidCopyService = "{DF49637A-61AF-4213-AFFE-4AB4F8C638FE}";

		/// <summary>
		/// Product code of Quick Print.
		/// </summary>
		public const string GuidQuickPrint = "{9B586C0E-5F6E-4C95-A16C-31B83FE6D9F5}";

		/// <summary>
		/// Product code of the Remote Clients.
		/// </summary>
		public const string GuidRemoteClients = "{E3AABCCD-E849-47B7-A500-D3FFCE8B80DA}";

		/// <summary>
		/// Product code of FireStar.
		/// </summary>
		public const string GuidFireStar = "{F3C7A358-38A8-11D5-A8C1-00C0F04CC523}";

		/// <summary>
		/// Product code of the Print Manager application.
		/// </summary>
		public const string GuidPrintManagerAPP = "{FE551022-B129-42A7-A1C3-DA96605A5313}";

		/// <summary>
		/// Product code of the Express trial.
		/// </summary>
		public const string GuidExpressTrial = "{B3E7A258-B129-11D5-A264-4AB4F8C638FE}";

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the installer variable.
		/// </summary>
		public const long DSInstaller = 10;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Oracle fixed variable.
		/// </summary>
		public const long DSOraFixed = 1;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Scanner option variable.
		/// </summary>
		public const long DSScannerOption = 90;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Sql Express variable.
		/// </summary>
		public const long DSSqlExpress = 300;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Acrobat variable.
		/// </summary>
		public const long DSAcrobat = 1400;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the CPA/CPS variable.
		/// </summary>
		public const long DSCpaCps = 50;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Windows SP1 variable.
		/// </summary>
		public const long DSWindowsSP = 500;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Authorization service variable.
		/// </summary>
		public const long DSAuthorization = 80;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Make Ready module.
		/// </summary>
		public const long DSMakeReady = 500;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Express To Print module.
		/// </summary>
		public const long DSExpress = 400;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Process Manager module.
		/// </summary>
		public const long DSProcessManager = 550;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Web Services module.
		/// </summary>
		public const long DSWebServices = 400;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Remote Clients module.
		/// </summary>
		public const long DSRemoteClients = 200;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Print module.
		/// </summary>
		public const long DSPrintManagerApp = 200;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the CMS module.
		/// </summary>
		public const long DSRMSServer = 50;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Oracle Install variable.
		/// </summary>
		public const long DSOraInstall = 2500;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Oracle Staging variable.
		/// </summary>
		public const long DSOraStaging = 650;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Sql Express Staging variable.
		/// </summary>
		public const long DSSqlExpresStaging = 600;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Installer Staging variable.
		/// </summary>
		public const long DSInstallerStaging = 100;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Oracle Temp variable.
		/// </summary>
		public const long DSOraTemp = 500;

		/// <summary>
		/// Name of the Disk Space Usage hash table entry that identifies the Acrobat Staging variable.
		/// </summary>
		public const long DSAcrobatStaging = 600;

		/// <summary>
		/// Conversion factor from bytes to kilobytes.
		/// </summary>
		public const long Kilobyte = 1024;              // (bytes/kilobyte)

		/// <summary>
		/// Conversion factor from bytes to megabytes.
		/// </summary>
		public const long Megabyte = 1024 * 1024;       // (bytes/megabyte)

		/// <summary>
		/// Conversion factor from bytes to gigabytes.
		/// </summary>
		public const long Gigabyte = 1024 * 1024 * 1024; // (bytes/gigabyte)

		/// <summary>
		/// {Note}
		/// </summary>
		public static readonly ReadOnlyCollection<string> ServiceNames = new ReadOnlyCollection<string>(new string[] {
            "AuthService",
			"JMFServer",
			"WfTaskMgr",
			"WfFolderMonitor",
			"WfDBServer",
            "UserManagementService",
            "AuthorizationService",
			"Obrefen On-Demand Conversion Service",
            "CalveLorDirectoryServices",
			"remoteodc",
			"EZTemplateMgr",
			"PrinterAdmin",
			"PAServer"
        });

		/// <summary>
		/// {Note}
		/// </summary>
		public static readonly ReadOnlyCollection<string> ApplicationNames = new ReadOnlyCollection<string>(new string[]{"BtSysTray",
			"NetAgtSt",
			"WFJobManager",
			"PrintAdminApp",
			"WFBuilder",
			"WFSubmissionClient",
			"NaAdmin",
			"SecurityCert",
			"PAdmin",
			"DPFileManager",
			"DSMR",
			"DoMgr",
			"FFAdminTool",
			"LibAdmin",
			"LibSearch",
			"ScanAndPrint",
			"ServerManager",
			"XDODDITT",
			"diag",
			"fsdiag",
			"JobManager",
			"TemplateCreationTool",
			"TemplateUtil",
			"netagt",
			"acrotray",
			"XITE"
        });

		/// <summary>
		/// {Note}
		/// </summary>
		public static readonly ReadOnlyCollection<string> WindowsServiceNames = new ReadOnlyCollection<string>(new string[]{"aspnetstate",
			"SMTPSVC",
			"MSFtpsvc",
			"W3SVC",
			"IISADMIN"
        });

        /// <summary>
        /// {Note}
        /// </summary>
        public static readonly ReadOnlyCollection<string> XdlAdminRights = new ReadOnlyCollection<string>(new string[]{"SeAssignPrimaryTokenPrivilege",
			"SeServiceLogonRight",
			"SeBatchLogonRight",
			"SeNetworkLogonRight",
			"SeTcbPrivilege"
        });

		/// <summary>
		/// {Note}
		/// </summary>
		public static readonly ReadOnlyCollection<string> ScannerShortcuts = new ReadOnlyCollection<string>(new string[]{"DocuImage 665 Scanner software",
			"DigiPath Scanner",
			"DocuImage 665s",
			"DocuImage 665",
			"CalveLor 665 Installation",
			"CalveLor Scanner 665 installation",
			"CalveLor Scanner  665",
			"CalveLor Scanner 665"
        });

		#region Registry Keys

		// note: the following registry keys are relative to HKEY_LOCAL_MACHINE
		/// <summary>
		/// {Note}
		/// </summary>
		public const string KeyInstallation = @"Software\Obrefen\Documents On Demand\CurrentVersion\Installation";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string KeyCurrentVersion = @"Software\Obrefen\Documents On Demand\CurrentVersion";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string KeyPrivate = @"Software\Obrefen\CalveLorInst\Installer\Private";

		#endregion

		#region Oracle Constants

		/// <summary>
		/// {Note}
		/// </summary>
		public const string OracleHomeName    = "OraHome";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string OracleSid         = "ORCL";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string OracleGlobalDbName = "DOCDBS";

		#endregion

		#region Service Constants

		/// <summary>
		/// {Note}
		/// </summary>
		public const int           ServiceStartAutomatic = 2;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int           ServiceStartManual    = 3;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int           ServiceStartDisabled  = 4;

		#endregion

		#region P/Invoke constants
		/// <summary>
		/// {Note}
		/// </summary>
		public const int	CsidlCommonPrograms = 0x0017;	// value taken from shlobj.h
		
		/// <summary>
		/// {Documentation}
		/// </summary>
		public const string FlexNetVersion		= "7.0";

		/// <summary>
		/// {Documentation}
		/// </summary>
		public const string FlexNetVersionDgp	= "90";

		/// <summary>
		/// {Documentation}
		/// </summary>
		public const int    LM_RESTRICTIVE		= 0x00000001;

		/// <summary>
		/// {Documentation}
		/// </summary>
		public const int    LM_CHECK_BADDATE	= 0x00000800;

		/// <summary>
		/// {Note}
		/// </summary>
		public const string ProcessManagerXX		        = "ProcessManagerXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string MakeReadyXX			            = "MakeReadyXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebServicesXX		            = "WebServicesXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebServicesNfrXX		        = "WebServicesNFRXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string PrintManagerAppXX               = "PrintManagerAppXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string ExpressToPrintXX	            = "ExpressToPrintXX" ;
		/// <summary>
		/// {Note}
		/// </summary>
		public const string ExpressToPrintNfrXX             = "ExpressToPrintNfrXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string ColorScanningXX		            = "ColorScanningXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string CopyrightManagementXX 	        = "CopyrightManagementXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string UnlimitedConvertXX		        = "UnlimitedConvertXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string UserConversion100XX		        = "100UserConversionXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string SetLabellingXX		            = "SetLabellingXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebVDPXMPieXX		            = "WebVDPXMPieXX" ;
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebSetsXX			            = "WebSetsXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebLinksXX			            = "WebLinksXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebCreditCardXX		            = "WebCreditCardXX" ;
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebDirectMarketXX 		        = "WebDirectMarketXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebDirectSmileXX		        = "WebDirectSmileXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebHagenXX			            = "WebHagenXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebMultiSiteMgmtXX 		        = "WebMultiSiteMgmtXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebLdapXX			            = "WebLdapXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebLaLocalDBXX		            = "WebLaLocalDBXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebManagerXX		            = "WebManagerXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebPrintShopMailXX 		        = "WebPrintShopMailXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebMiWayXX			            = "WebMiWayXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebTecItBarcodeXX		        = "WebTecItBarcodeXX";
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebUsaDataXX		            = "WebUsaDataXX" ;
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebVIPPConnXX		            = "WebVIPPConnXX" ;
		/// <summary>
		/// {Note}
		/// </summary>
		public const string WebXmPieXX			            = "WebXmPieXX"	 ;

		/// <summary>
		/// {Note}
		/// </summary>
		public const int    Logon32ProviderDefault			= 0;

		/// <summary>
		/// {Note}
		/// </summary>
		public const int    Logon32LogonInteractive			= 2;
		
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    Logon32LogonNetwork				= 3;

		/// <summary>
		/// {Note}
		/// </summary>
		public const int    Logon32LogonBatch				= 4;

		/// <summary>
		/// {Note}
		/// </summary>
		public const int    Logon32LogonService				= 5;

		/// <summary>
		/// {Note}
		/// </summary>
		public const int    Logon32LogonUnlock				= 7;

		/// <summary>
		/// {Note}
		/// </summary>
		public const int    Logon32LogonNetworkCleartext	= 8;

		/// <summary>
		/// {Note}
		/// </summary>
		public const int    Logon32LogonNewCredentials		= 9;

		
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    MoveFileReplaceExisting			= 0x00000001;
		
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    MoveFileCopyAllowed				= 0x00000002;
		
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    MoveFileDelayUntilReboot		= 0x00000004;

		/// <summary>
		/// {Note}
		/// </summary>
		public const int    MoveFileWriteThrough			= 0x00000008;

		/// <summary>
		/// {Note}
		/// </summary>
		public const int    ShgfpTypeCurrent				= 0x00000000;

		#region MSI install-state constants
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateNotUsed				= -7;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateBadConfig			= -6;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateIncomplete			= -5;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateSourceAbsent		= -4;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateMoreData			= -3;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateInvalidArg			= -2;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateUnknown				= -1;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateBroken				= 0;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateAdvertised			= 1;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateRemoved				= 1;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateAbsent				= 2;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateLocal				= 3;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateSource				= 4;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallStateDefault				= 5;
		#endregion
	
		#region MSI installer constants
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallUILevelNochange			= 0;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallUILevelDefault			= 1;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallUILevelNone				= 2;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallUILevelBasic				= 3;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallUILevelReduced			= 4;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallUILevelFull				= 5;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallUILevelEndDialog			= 128;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallUILevelProgressonly		= 64;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallUILevelHideCancel		= 32;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallUILevelSourceResOnly		= 256;

		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallLevelDefault				= 0;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallLevelMinimum				= 1;
		/// <summary>
		/// {Note}
		/// </summary>
		public const int    InstallLevelMaximum				= 0xFFFF;
		#endregion
		#endregion P/Invoke constants

		#region Result codes
		// The codes the database pages and the EULA page put into StatusCode.Code, so they take
		// the installer's own values (the Finish page reads 0, 1610 and 1620), not the Windows
		// values of the same names (1602 user exit, 1603 failure).
		/// <summary>
		/// Success.
		/// </summary>
		public const int    ERROR_SUCCESS					= StatusCode.Success;
		/// <summary>
		/// The user cancelled.
		/// </summary>
		public const int    ERROR_INSTALL_USEREXIT			= StatusCode.Canceled;
		/// <summary>
		/// The step failed.
		/// </summary>
		public const int    ERROR_INSTALL_FAILURE			= StatusCode.Failed;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="Constants"/> class.
		/// </summary>
		private Constants()
		{
		}
		#endregion
	}
}
