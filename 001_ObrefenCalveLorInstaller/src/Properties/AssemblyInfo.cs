using System.Reflection;
using System.Runtime.InteropServices;
using Obrefen.CalveLor.Installer.Support;

// General information about the installer wizard (the project sets GenerateAssemblyInfo to false).
[assembly: AssemblyTitle("controller")]
[assembly: AssemblyDescription("CalveLor installer wizard")]
[assembly: AssemblyCompany("Obrefen Corporation")]
[assembly: AssemblyProduct("CalveLor")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("7.0.0.0")]
[assembly: AssemblyFileVersion("7.0.0.0")]

// Read by Initialization: must not be empty and must not start with "0". Its first word must begin
// the Version of the disk label files, and ProductFinalize writes it as the installed Version, which
// a later run of this release treats as a 7.0 reinstall.
[assembly: BuildInfo("7.0.0.0", "0", "0")]
