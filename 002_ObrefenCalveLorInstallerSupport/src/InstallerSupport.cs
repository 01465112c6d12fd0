using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Installer.Support
{
    public sealed class InstallerSupport
    {
        /// <summary>
        /// Private constructor prevents instances; use RM.
        /// </summary>
        private InstallerSupport() { }
        /// <summary>
        /// The base name must match the embedded resources name exactly, or the first lookup throws
        /// MissingManifestResourceException.
        /// </summary>
        private static ResourceManager _resMgr = new ResourceManager("Obrefen.CalveLor.Installer.Support.Properties.Resources",
                                                                        Assembly.GetExecutingAssembly());

        public static ResourceManager RM
        {
            get
            {
                return _resMgr;
            }
        }
    }
}
