// Stand-in for the System.EnterpriseServices assembly (the global assembly cache), which Mono does not implement
// (Publish throws NotImplementedException). It is not part of the product: put first on MONO_PATH, it keeps the GAC
// as the folder gac beside the stand-in log named by CALVELOR_STUBS_LOG (default $TMPDIR/calvelor-stubs.log), one
// file <assembly name>.dll per assembly, and logs each call to that log, as stubs/bin does. Backslashes in paths are
// separators, as on Windows. Only the members the code calls are here: Mono's System.Data and System.Web also
// reference this assembly (ITransaction, TransactionOption), on paths the programs and the tests do not take.
using System.IO;
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.EnterpriseServices.Internal
{
    public class Publish
    {
        private static readonly string Log = Environment.GetEnvironmentVariable("CALVELOR_STUBS_LOG") ?? Path.Combine(Path.GetTempPath(), "calvelor-stubs.log");

        public Publish()
        {
        }

        /// <summary>
        /// Puts the assembly's file into the GAC under its assembly name, in place of one already there.
        /// </summary>
        public void GacInstall(string AssemblyPath)
        {
            string path = AssemblyPath.Replace('\\', '/');
            File.Copy(path, GacFile(AssemblyName.GetAssemblyName(path).Name), true);
            Record("GacInstall " + AssemblyPath);
        }

        /// <summary>
        /// Takes out of the GAC the assembly of that name, or of that file; nothing when it is not there.
        /// </summary>
        public void GacRemove(string AssemblyPath)
        {
            string path = AssemblyPath.Replace('\\', '/');
            File.Delete(GacFile(File.Exists(path) ? AssemblyName.GetAssemblyName(path).Name : AssemblyPath));
            Record("GacRemove " + AssemblyPath);
        }

        /// <summary>
        /// Records the registration of the assembly for COM in the log.
        /// </summary>
        public void RegisterAssembly(string AssemblyPath)
        {
            Record("RegisterAssembly " + AssemblyPath + " " + AssemblyName.GetAssemblyName(AssemblyPath.Replace('\\', '/')).FullName);
        }

        private static string GacFile(string name)
        {
            return Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(Log), "gac")).FullName, name + ".dll");
        }

        private static void Record(string line)
        {
            File.AppendAllText(Log, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line + "\n");
        }
    }
}
