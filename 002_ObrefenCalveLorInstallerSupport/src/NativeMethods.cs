using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Obrefen.CalveLor.Installer.Support
{
    /// <summary>
    /// The Windows and vendor DLL functions the installer, the patch tool and this library call.
    /// </summary>
    public static class NativeMethods
    {
        public const int INSTALLSTATE_ABSENT = Constants.InstallStateAbsent;
        public const int INSTALLSTATE_DEFAULT = Constants.InstallStateDefault;
        public const uint MOVEFILE_REPLACE_EXISTING = Constants.MoveFileReplaceExisting;
        public const uint MOVEFILE_DELAY_UNTIL_REBOOT = Constants.MoveFileDelayUntilReboot;

        [Flags]
        public enum MoveFileFlags : uint
        {
            MOVEFILE_REPLACE_EXISTING = NativeMethods.MOVEFILE_REPLACE_EXISTING,
            MOVEFILE_DELAY_UNTIL_REBOOT = NativeMethods.MOVEFILE_DELAY_UNTIL_REBOOT
        }

        [DllImport("user32.dll")]
        public static extern uint RegisterWindowMessage(string message);

        [DllImport("kernel32.dll")]
        public static extern bool GetProductInfo(int osMajorVersion, int osMinorVersion, int spMajorVersion, int spMinorVersion, out uint productType);

        [DllImport("kernel32.dll")]
        public static extern uint GetShortPathName(string longPath, StringBuilder shortPath, int bufferSize);

        [DllImport("kernel32.dll")]
        public static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, int size, string fileName);

        [DllImport("kernel32.dll")]
        public static extern int WritePrivateProfileString(string section, string key, string value, string fileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint MoveFileEx(string existingFileName, string newFileName, MoveFileFlags flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint MoveFileEx(string existingFileName, string newFileName, uint flags);

        [DllImport("shell32.dll")]
        public static extern int SHGetFolderPath(IntPtr hwndOwner, int folder, IntPtr token, uint flags, StringBuilder path);

        [DllImport("msi.dll")]
        public static extern int MsiQueryProductState(string productCode);

        [DllImport("msi.dll")]
        public static extern int MsiSetInternalUI(int uiLevel, IntPtr[] window);

        [DllImport("msi.dll")]
        public static extern int MsiConfigureProduct(string productCode, int installLevel, int installState);

        [DllImport("msi.dll")]
        public static extern int MsiOpenPackage(string packagePath, ref int product);

        [DllImport("msi.dll")]
        public static extern int MsiGetProductProperty(int product, string property, StringBuilder value, ref int valueSize);

        [DllImport("msi.dll")]
        public static extern int MsiCloseHandle(int handle);

        [DllImport("mscms.dll")]
        public static extern bool GetColorDirectory(string machineName, StringBuilder buffer, ref uint size);

        [DllImport("mscms.dll", SetLastError = true)]
        public static extern bool InstallColorProfile(string machineName, string profileName);

        [DllImport("mscms.dll")]
        public static extern bool UninstallColorProfile(string machineName, string profileName, bool delete);

        /// <summary>
        /// The FlexNet licence client: checks a feature out of the given licence file; 0 is success, else a FlexNet error code.
        /// </summary>
        [DllImport("lmgr.dll")]
        public static extern int lt_checkout(int flags, string feature, string version, string licenseFile);

        /// <summary>
        /// The password encryption of the Copyright Management Service (CCMSvr.ini DBPassword).
        /// </summary>
        [DllImport("CmsCrypt.dll")]
        public static extern string getEncryptedString(string clearText);

        [DllImport("CmsCrypt.dll")]
        public static extern string getDecryptedString(string cipherText);
    }
}
