using System.Reflection;
using System.Runtime.InteropServices;
using Obrefen.CalveLor.Installer.Support;

// General information about the support library (the project sets GenerateAssemblyInfo to false).
[assembly: AssemblyTitle("InstallerSupport.OneDotNet")]
[assembly: AssemblyDescription("Support library of the CalveLor installer and patch tool")]
[assembly: AssemblyCompany("Obrefen Corporation")]
[assembly: AssemblyProduct("CalveLor")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("7.0.0.0")]
[assembly: AssemblyFileVersion("7.0.0.0")]

// Read by InstallerLog for the log header (GD.Version and the revision line).
[assembly: BuildInfo("7.0.0.0", "0", "0")]
