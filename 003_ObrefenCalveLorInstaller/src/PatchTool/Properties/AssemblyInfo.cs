using System.Reflection;
using System.Runtime.InteropServices;
using Obrefen.CalveLor.Installer.Support;

// General information about the patch tool (the project sets GenerateAssemblyInfo to false).
[assembly: AssemblyTitle("PatchTool")]
[assembly: AssemblyDescription("CalveLor patch tool")]
[assembly: AssemblyCompany("Obrefen Corporation")]
[assembly: AssemblyProduct("CalveLor")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("7.0.1.0")]
[assembly: AssemblyFileVersion("7.0.1.0")]

// Read by Initialization.DoInitialization: must not be empty and must not start with "0". Patchwork
// writes it as the installed Version, which the installer then takes as a 7.0 reinstall.
[assembly: BuildInfo("7.0.1.0", "0", "0")]
