/*
 * Declares the Windows, installer-engine, colour-management, licensing and encryption functions
 * that the support library calls, with the constants and sequential structs they need. The class
 * has no state of its own. In the code shown, UserGroup is the caller. CheckUserInformation calls
 * LogonUser and uses the two password error codes to tell an expired password from a wrong one.
 * LoadProfile and UnloadProfile pair LogonUser and LoadUserProfile with UnloadUserProfile and
 * CloseHandle. CheckLocalAccountPolicy fills the reset input struct, calls
 * NetValidatePasswordPolicy and must release the returned buffer with
 * NetValidatePasswordPolicyFree.
 */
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
        /// <summary>
        /// These repeat the values held in Constants under their Win32 names, so callers can write
        /// the SDK spelling. Changing Constants changes them too.
        /// </summary>
        public const int INSTALLSTATE_ABSENT = Constants.InstallStateAbsent;
        public const int INSTALLSTATE_DEFAULT = Constants.InstallStateDefault;
        public const uint MOVEFILE_REPLACE_EXISTING = Constants.MoveFileReplaceExisting;
        public const uint MOVEFILE_DELAY_UNTIL_REBOOT = Constants.MoveFileDelayUntilReboot;

        /// <summary>
        /// The members take the same values as the uint constants, so either MoveFileEx overload
        /// sends the same bits. Combine them with |, for example MOVEFILE_REPLACE_EXISTING |
        /// MOVEFILE_DELAY_UNTIL_REBOOT.
        /// </summary>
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

        /// <summary>
        /// Returns the length written. If the buffer is too small, it returns the size needed
        /// instead, so compare the result with bufferSize.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetShortPathName(string longPath, StringBuilder shortPath, int bufferSize);

        /// <summary>
        /// Returns the number of characters copied, cut to fit size. When the key is missing,
        /// defaultValue is copied.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, int size, string fileName);

        [DllImport("kernel32.dll")]
        public static extern int WritePrivateProfileString(string section, string key, string value, string fileName);

        /// <summary>
        /// SetLastError lets the caller read Marshal.GetLastWin32Error after a zero (failed)
        /// result.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint MoveFileEx(string existingFileName, string newFileName, MoveFileFlags flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint MoveFileEx(string existingFileName, string newFileName, uint flags);

        /// <summary>
        /// Returns an HRESULT, where 0 is success. The path buffer must hold at least MAX_PATH
        /// characters.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetFolderPath(IntPtr hwndOwner, int folder, IntPtr token, uint flags, StringBuilder path);

        /// <summary>
        /// Compare the result with INSTALLSTATE_ABSENT and INSTALLSTATE_DEFAULT above.
        /// </summary>
        [DllImport("msi.dll")]
        public static extern int MsiQueryProductState(string productCode);

        [DllImport("msi.dll")]
        public static extern int MsiSetInternalUI(int uiLevel, IntPtr[] window);

        [DllImport("msi.dll")]
        public static extern int MsiConfigureProduct(string productCode, int installLevel, int installState);

        /// <summary>
        /// The handle written to product is passed to MsiGetProductProperty and must be released
        /// with MsiCloseHandle.
        /// </summary>
        [DllImport("msi.dll")]
        public static extern int MsiOpenPackage(string packagePath, ref int product);

        /// <summary>
        /// valueSize is in/out: pass the capacity of value, and it returns the length of the
        /// property.
        /// </summary>
        [DllImport("msi.dll")]
        public static extern int MsiGetProductProperty(int product, string property, StringBuilder value, ref int valueSize);

        [DllImport("msi.dll")]
        public static extern int MsiCloseHandle(int handle);

        /// <summary>
        /// size is in/out and counted in bytes, not characters.
        /// </summary>
        [DllImport("mscms.dll")]
        public static extern bool GetColorDirectory(string machineName, StringBuilder buffer, ref uint size);

        [DllImport("mscms.dll", SetLastError = true)]
        public static extern bool InstallColorProfile(string machineName, string profileName);

        [DllImport("mscms.dll")]
        public static extern bool UninstallColorProfile(string machineName, string profileName, bool delete);

        /// <summary>
        /// LogonUser error codes (winerror.h) that mean the password is right but has expired.
        /// </summary>
        public const int ERROR_PASSWORD_EXPIRED = 1330;
        /// <summary>
        /// CheckUserInformation treats this code and ERROR_PASSWORD_EXPIRED alike, as
        /// STS_PASSWORD_EXPIRED.
        /// </summary>
        public const int ERROR_PASSWORD_MUST_CHANGE = 1907;

        /// <summary>
        /// PROFILEINFO.dwFlags (profinfo.h): no message box while the profile loads.
        /// </summary>
        public const int PI_NOUI = 1;

        /// <summary>
        /// NET_VALIDATE_PASSWORD_TYPE (lmaccess.h): an administrator setting a password.
        /// </summary>
        public const int NetValidatePasswordReset = 3;

        /// <summary>
        /// PROFILEINFO (profinfo.h), for LoadUserProfile.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROFILEINFO
        {
            /// <summary>
            /// Must hold the struct's own size. LoadProfile sets it with Marshal.SizeOf before
            /// calling LoadUserProfile.
            /// </summary>
            public int dwSize;
            public int dwFlags;
            public string lpUserName;
            public string lpProfilePath;
            public string lpDefaultPath;
            public string lpServerName;
            public string lpPolicyPath;
            /// <summary>
            /// Filled in by LoadUserProfile. UnloadProfile passes it to UnloadUserProfile only when
            /// it is not zero.
            /// </summary>
            public IntPtr hProfile;
        }

        /// <summary>
        /// NET_VALIDATE_PERSISTED_FIELDS (lmaccess.h).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VALIDATE_PERSISTED_FIELDS
        {
            /// <summary>
            /// CheckLocalAccountPolicy leaves all of these persisted fields at zero, so the check
            /// sees no password history.
            /// </summary>
            public uint PresentFields;
            public System.Runtime.InteropServices.ComTypes.FILETIME PasswordLastSet;
            public System.Runtime.InteropServices.ComTypes.FILETIME BadPasswordTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LockoutTime;
            public uint BadPasswordCount;
            public uint PasswordHistoryLength;
            public IntPtr PasswordHistory;
        }

        /// <summary>
        /// NET_VALIDATE_PASSWORD_HASH (lmaccess.h).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VALIDATE_PASSWORD_HASH
        {
            public uint Length;
            public IntPtr Hash;
        }

        /// <summary>
        /// NET_VALIDATE_PASSWORD_RESET_INPUT_ARG (lmaccess.h).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NET_VALIDATE_PASSWORD_RESET_INPUT_ARG
        {
            /// <summary>
            /// The field order must match lmaccess.h exactly. CharSet.Unicode makes the two strings
            /// marshal as wide strings for the Unicode API.
            /// </summary>
            public NET_VALIDATE_PERSISTED_FIELDS InputPersistedFields;
            public string ClearPassword;
            public string UserAccountName;
            public NET_VALIDATE_PASSWORD_HASH HashedPassword;
            public byte PasswordMustChangeAtNextLogon;
            public byte ClearLockout;
        }

        /// <summary>
        /// NET_VALIDATE_OUTPUT_ARG (lmaccess.h); ValidationStatus 0 = the password meets the policy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_VALIDATE_OUTPUT_ARG
        {
            /// <summary>
            /// This layout is read with Marshal.PtrToStructure from the buffer the API allocates,
            /// so the fields must stay in this order.
            /// </summary>
            public NET_VALIDATE_PERSISTED_FIELDS ChangedPersistedFields;
            public uint ValidationStatus;
        }

        /// <summary>
        /// CheckUserInformation calls this with a network logon and LoadProfile with an interactive
        /// one. Each token that is not zero is closed through CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        /// <summary>
        /// GetUserSid passes a 68-byte SID buffer and a 256-character domain buffer. A false result
        /// is logged with the last error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LookupAccountName(string systemName, string accountName, byte[] sid, ref int sidSize, StringBuilder referencedDomainName, ref int referencedDomainNameSize, out int use);

        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool LoadUserProfile(IntPtr token, ref PROFILEINFO profileInfo);

        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool UnloadUserProfile(IntPtr token, IntPtr profile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Returns 0 on success. Only then does outputArg point to a system-allocated
        /// NET_VALIDATE_OUTPUT_ARG.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetValidatePasswordPolicy(string serverName, IntPtr qualifier, int validationType, ref NET_VALIDATE_PASSWORD_RESET_INPUT_ARG inputArg, out IntPtr outputArg);

        /// <summary>
        /// Must be called once for each non-zero outputArg. CheckLocalAccountPolicy does this in
        /// its finally block.
        /// </summary>
        [DllImport("netapi32.dll")]
        public static extern int NetValidatePasswordPolicyFree(ref IntPtr outputArg);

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

        /// <summary>
        /// Reverses getEncryptedString.
        /// </summary>
        [DllImport("CmsCrypt.dll")]
        public static extern string getDecryptedString(string cipherText);
    }
}
