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
        /// Result codes of the installer steps (case labels), the same values as the StatusCode
        /// constants. SUCCESS_REBOOT_REQUIRED is also the MSI reboot-required exit code.
        /// </summary>
        public const int RC_SUCCESS = StatusCode.Success;
        public const int RC_CANCEL = StatusCode.Canceled;
        public const int RC_ERROR = StatusCode.Failed;
        public const int SUCCESS = StatusCode.Success;
        public const int SUCCESS_REBOOT_REQUIRED = StatusCode.RebootRequired;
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
