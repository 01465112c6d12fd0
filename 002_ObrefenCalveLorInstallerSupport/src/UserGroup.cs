using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

using Obrefen.CalveLor.Installer.Support.Properties;

namespace Obrefen.CalveLor.Installer.Support
{
    /// <summary>
    /// Local users and groups, access rights on folders and registry keys, and the service
    /// account's profile and stored credentials. The installer and the patch tool hold one
    /// instance as Program.UG.
    /// </summary>
    public class UserGroup
    {
        #region allocations

        /// <summary>
        /// The result of the account checks of the password pages. Each failure has its own
        /// IDS_UG_* message.
        /// </summary>
        public enum Status
        {
            STS_OK = 0,
            STS_NONAME,
            STS_NOPASSWORD,
            STS_NOMATCH,
            STS_NOLOGON,
            STS_PASSWORD_EXPIRED,
            STS_POLICYCONFLICT
        }

        /// <summary>
        /// The value that holds the service account (XDL_ADMIN), written by ProductInstall and read
        /// back by ProductConfigure and the patch tool. The password is kept beside it, in the same
        /// value name followed by "Password".
        /// </summary>
        private const string InstallServiceUserValue = @"InstallServiceUser";

        /// <summary>
        /// The key of the stored account information (HKLM). Not under Software\Obrefen\CalveLorInst:
        /// GlobalData.SaveToXml deletes that tree at the end of every run.
        /// </summary>
        private const string AccountInformationKey = Constants.KeyCurrentVersion;

        /// <summary>
        /// The list of the profiles of the machine (HKLM), one subkey per SID.
        /// </summary>
        private const string ProfileListKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";

        /// <summary>
        /// The commands that manage local users and groups.
        /// </summary>
        private const string NetCommand = @"net";

        #endregion

        #region diagnostics

        /// <summary>
        /// The shared installer log.
        /// </summary>
        private readonly InstallerLog LOG;

        /// <summary>
        /// Commands and registry access go through the installer utilities.
        /// </summary>
        private readonly InstallerUtils IU;

        /// <summary>
        /// The account names and the encryption of the stored credentials.
        /// </summary>
        private readonly GlobalData GD = GlobalData.Instance;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="log">The logger to use with this instance.</param>
        /// <param name="utils">The installer utilities to use with this instance.</param>
        public UserGroup(InstallerLog log, InstallerUtils utils)
        {
            this.LOG = log;
            this.IU = utils;
        }

        #endregion

        #region Local users and groups

        /// <summary>
        /// Does the local account exist? "net user name" ends with 0 only for an existing account.
        /// </summary>
        /// <param name="user">The account name.</param>
        /// <returns>true = the account exists.</returns>
        public bool UserExists(string user)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  User: {0}", user);

            bool returnValue = false;

            try
            {
                returnValue = (IU.RunCommand(NetCommand, @"user """ + user + @"""") == 0);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: {0}", ex.Message);
            }

            LOG.WriteLine(@"  Exists: {0}", returnValue);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Creates a local account. An existing account gets the new password and description.
        /// </summary>
        /// <param name="user">The account name.</param>
        /// <param name="password">The account's password.</param>
        /// <param name="description">The account's description (comment).</param>
        /// <returns>true = the account was created or updated.</returns>
        public bool CreateLocalUser(string user, string password, string description)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  User: {0}", user);
            LOG.WriteLine(@"  Description: {0}", description);

            bool returnValue = false;

            try
            {
                string arguments = @"user """ + user + @""" """ + password + @"""";
                if (!UserExists(user))
                {
                    arguments += @" /add";
                }
                arguments += @" /comment:""" + description + @"""";

                // RunCommand masks the password in the logged arguments.
                returnValue = (IU.RunCommand(NetCommand, arguments, null, password) == 0);
                if (!returnValue)
                {
                    LOG.WriteLine(@"ERROR: {0} {1}", Resources.IDS_UG_USERCREATION_FAILED, user);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"ERROR: {0}", ex.Message);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Deletes a local account. A missing account is only logged.
        /// </summary>
        /// <param name="user">The account name.</param>
        /// <returns>true = the account was deleted.</returns>
        public bool DeleteLocalUser(string user)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  User: {0}", user);

            bool returnValue = RunNet(@"user """ + user + @""" /delete", String.Format(@"INFO: User not deleted (it may not exist): {0}", user));

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Creates a local group. An existing group is only logged.
        /// </summary>
        /// <param name="group">The group name.</param>
        /// <param name="description">The group's description (comment).</param>
        /// <returns>true = the group was created.</returns>
        public bool CreateLocalGroup(string group, string description)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  Group: {0}", group);
            LOG.WriteLine(@"  Description: {0}", description);

            bool returnValue = RunNet(@"localgroup """ + group + @""" /add /comment:""" + description + @"""", String.Format(@"INFO: Group not created (it may already exist): {0}", group));

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Deletes a local group. A missing group is only logged.
        /// </summary>
        /// <param name="group">The group name.</param>
        /// <returns>true = the group was deleted.</returns>
        public bool DeleteLocalGroup(string group)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  Group: {0}", group);

            bool returnValue = RunNet(@"localgroup """ + group + @""" /delete", String.Format(@"INFO: Group not deleted (it may not exist): {0}", group));

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Adds an account to a local group. An account that is already a member is only logged.
        /// </summary>
        /// <param name="user">The account name.</param>
        /// <param name="group">The group name (see GetLocalName for the built-in groups).</param>
        /// <returns>true = the account was added.</returns>
        public bool AddUserToLocalGroup(string user, string group)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  User: {0}", user);
            LOG.WriteLine(@"  Group: {0}", group);

            bool returnValue = RunNet(@"localgroup """ + group + @""" """ + user + @""" /add", String.Format(@"INFO: {0} {1} -> {2}", Resources.IDS_UG_NOTADDEDTOGROUP, user, group));

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Runs "net" with the given arguments; a failure is logged with the given line, an exception as
        /// information.
        /// </summary>
        /// <returns>true = the command succeeded.</returns>
        private bool RunNet(string arguments, string failure)
        {
            bool returnValue = false;

            try
            {
                returnValue = (IU.RunCommand(NetCommand, arguments) == 0);
                if (!returnValue)
                {
                    LOG.WriteLine(failure);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: {0}", ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Adds NT AUTHORITY\NETWORK SERVICE to the local Administrators group.
        /// </summary>
        public void AddNetworkServiceUserToAdminGroup()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            try
            {
                // The full name (NT AUTHORITY\...) names the built-in account for net localgroup.
                string networkService = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null).Translate(typeof(NTAccount)).Value;
                AddUserToLocalGroup(networkService, GetLocalName(WellKnownSidType.BuiltinAdministratorsSid));
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: {0}", ex.Message);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// The name of a well-known account or group on this machine. The names differ between
        /// Windows languages (Administrators, Administratoren, ...), so they are looked up by SID.
        /// </summary>
        /// <param name="sidType">The well-known SID.</param>
        /// <returns>The bare name, without its domain (BUILTIN, NT AUTHORITY); empty if unknown.</returns>
        public string GetLocalName(WellKnownSidType sidType)
        {
            string localName = string.Empty;

            try
            {
                localName = new SecurityIdentifier(sidType, null).Translate(typeof(NTAccount)).Value;
                localName = localName.Substring(localName.LastIndexOf('\\') + 1);
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: No local name for {0}: {1}", sidType, ex.Message);
            }

            LOG.WriteLine(@"GetLocalName()-> {0}: {1}", sidType, localName);
            return localName;
        }

        #endregion

        #region Access rights

        /// <summary>
        /// Gives an account full control of a folder, inherited by its subfolders and files.
        /// </summary>
        /// <param name="account">The account or group name.</param>
        /// <param name="directory">The folder.</param>
        /// <returns>true = the rule was added.</returns>
        public bool GrantFullAccessToDirectory(string account, string directory)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  Account: {0}", account);
            LOG.WriteLine(@"  Directory: {0}", directory);

            bool returnValue = false;

            try
            {
                if (Directory.Exists(directory))
                {
                    DirectorySecurity security = Directory.GetAccessControl(directory);
                    security.AddAccessRule(new FileSystemAccessRule(account,
                                                                    FileSystemRights.FullControl,
                                                                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                    PropagationFlags.None,
                                                                    AccessControlType.Allow));
                    Directory.SetAccessControl(directory, security);
                    returnValue = true;
                }
                else
                {
                    LOG.WriteLine(@"Directory does not exist.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Exception granting access: {0}", ex.Message);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Gives an account full control of a registry key, inherited by its subkeys.
        /// </summary>
        /// <param name="hive">The hive of the key.</param>
        /// <param name="key">The key name.</param>
        /// <param name="account">The account or group name.</param>
        /// <returns>true = the rule was added.</returns>
        public bool GrantFullControlToRegistryKey(InstallerUtils.HKey hive, string key, string account)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  Hive: {0}", hive);
            LOG.WriteLine(@"  Key: {0}", key);
            LOG.WriteLine(@"  Account: {0}", account);

            bool returnValue = false;

            RegistryKey theKey = null;
            try
            {
                theKey = GetHiveKey(hive).OpenSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree,
                                                     RegistryRights.ReadKey | RegistryRights.ChangePermissions);
                if (theKey != null)
                {
                    RegistrySecurity security = theKey.GetAccessControl();
                    security.AddAccessRule(new RegistryAccessRule(account,
                                                                  RegistryRights.FullControl,
                                                                  InheritanceFlags.ContainerInherit,
                                                                  PropagationFlags.None,
                                                                  AccessControlType.Allow));
                    theKey.SetAccessControl(security);
                    returnValue = true;
                }
                else
                {
                    LOG.WriteLine(@"Key Not Found.");
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Exception granting access: {0}", ex.Message);
            }
            finally
            {
                if (theKey != null)
                {
                    theKey.Close();
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Writes the owner and the access rules of a folder to the log.
        /// </summary>
        /// <param name="directory">The folder.</param>
        public void DumpDirectoryAcl(string directory)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  Directory: {0}", directory);

            try
            {
                DirectorySecurity security = Directory.GetAccessControl(directory);
                LOG.WriteLine(@"  Owner: {0}", security.GetOwner(typeof(NTAccount)));
                foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    LOG.WriteLine(@"  {0}: {1} {2} (inherited: {3}, inheritance: {4}, propagation: {5})",
                                  rule.IdentityReference, rule.AccessControlType, rule.FileSystemRights,
                                  rule.IsInherited, rule.InheritanceFlags, rule.PropagationFlags);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Exception reading the ACL: {0}", ex.Message);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #region Service account profile and credentials

        /// <summary>
        /// Creates the profile (folder and registry hive) of a new account by logging it on and
        /// loading its profile once.
        /// </summary>
        /// <param name="user">The account name.</param>
        /// <param name="password">The account's password.</param>
        /// <returns>true = the profile was loaded.</returns>
        public bool CreateUserProfile(string user, string password)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  User: {0}", user);

            IntPtr token;
            NativeMethods.PROFILEINFO profile;
            bool returnValue = LoadProfile(user, password, out token, out profile);
            UnloadProfile(token, profile);

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Deletes the profile folders of the service account (XDL_ADMIN, XDL_ADMIN.MACHINE, ...)
        /// and their entries in the profile list. Runs after the account itself is deleted, so the
        /// profiles are found by their folder names.
        /// </summary>
        public void CleanUpXdlAdminProfiles()
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            RegistryKey profileList = null;
            try
            {
                profileList = Registry.LocalMachine.OpenSubKey(ProfileListKey);
                if (profileList != null)
                {
                    foreach (string sid in profileList.GetSubKeyNames())
                    {
                        string profilePath = IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, ProfileListKey + @"\" + sid, @"ProfileImagePath", string.Empty) as string;
                        if (string.IsNullOrEmpty(profilePath))
                        {
                            continue;
                        }

                        // A second profile of the same name gets a suffix: XDL_ADMIN.MACHINE, XDL_ADMIN.000.
                        string folder = profilePath.Substring(profilePath.LastIndexOf('\\') + 1);
                        if (folder.Equals(GD.XdlAdminAccountName, StringComparison.OrdinalIgnoreCase) ||
                            folder.StartsWith(GD.XdlAdminAccountName + @".", StringComparison.OrdinalIgnoreCase))
                        {
                            LOG.WriteLine(@"Removing profile {0}: {1}", sid, profilePath);
                            IU.RemoveDirectoryTree(profilePath);
                            IU.RegistryDeleteSubKeyTree(InstallerUtils.HKey.LocalMachine, ProfileListKey + @"\" + sid);
                        }
                    }
                }
                else
                {
                    LOG.WriteLine(@"Key Not Found: {0}", ProfileListKey);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: {0}", ex.Message);
            }
            finally
            {
                if (profileList != null)
                {
                    profileList.Close();
                }
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Stores an account and its password, both encrypted, in HKLM (valueName and
        /// valueName + "Password").
        /// </summary>
        /// <param name="valueName">The value name.</param>
        /// <param name="user">The account name.</param>
        /// <param name="password">The account's password.</param>
        public void PutAccountRegistryInformation(string valueName, string user, string password)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  Value: {0}", valueName);
            LOG.WriteLine(@"  User: {0}", user);

            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, AccountInformationKey, valueName, GD.EncodeValue(user));
            IU.RegistrySetValue(InstallerUtils.HKey.LocalMachine, AccountInformationKey, valueName + @"Password", GD.EncodeValue(password));

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Reads back the service account and its password stored by PutAccountRegistryInformation.
        /// Both stay as they are when nothing is stored.
        /// </summary>
        /// <param name="account">The account name.</param>
        /// <param name="password">The account's password.</param>
        /// <returns>true = the account information was found.</returns>
        public bool GetXdlAdminAccountInformation(ref string account, ref string password)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());

            bool returnValue = false;

            string encodedAccount = IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, AccountInformationKey, InstallServiceUserValue) as string;
            string encodedPassword = IU.RegistryGetValue(InstallerUtils.HKey.LocalMachine, AccountInformationKey, InstallServiceUserValue + @"Password") as string;

            if (encodedAccount != null && encodedPassword != null)
            {
                account = GD.DecodeValue(encodedAccount);
                password = GD.DecodeValue(encodedPassword);
                LOG.WriteLine(@"  Account: {0}", account);
                returnValue = true;
            }
            else
            {
                LOG.WriteLine(@"INFO: No account information stored in {0}", AccountInformationKey);
            }

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Sets a registry value in another user's HKEY_CURRENT_USER, which is HKEY_USERS\&lt;SID&gt;
        /// while the user's profile is loaded.
        /// </summary>
        /// <param name="user">The account name.</param>
        /// <param name="password">The account's password.</param>
        /// <param name="key">The key name, relative to the user's hive.</param>
        /// <param name="name">The value name.</param>
        /// <param name="value">The value to set.</param>
        /// <returns>true = the value was set.</returns>
        public bool RegistrySetValueForAnotherUser(string user, string password, string key, string name, object value)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  User: {0}", user);

            bool returnValue = false;

            IntPtr token;
            NativeMethods.PROFILEINFO profile;
            // A failed load is only logged: the hive is still there while the user is logged on.
            LoadProfile(user, password, out token, out profile);

            string sid = GetUserSid(user);
            if (sid != null)
            {
                returnValue = IU.RegistrySetValue(InstallerUtils.HKey.Users, sid + @"\" + key, name, value);
            }

            UnloadProfile(token, profile);

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Deletes a registry value from another user's HKEY_CURRENT_USER (HKEY_USERS\&lt;SID&gt;).
        /// </summary>
        /// <param name="user">The account name.</param>
        /// <param name="password">The account's password.</param>
        /// <param name="key">The key name, relative to the user's hive.</param>
        /// <param name="name">The value name.</param>
        /// <returns>true = the value was deleted.</returns>
        public bool RegistryDeleteValueForAnotherUser(string user, string password, string key, string name)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  User: {0}", user);

            bool returnValue = false;

            IntPtr token;
            NativeMethods.PROFILEINFO profile;
            LoadProfile(user, password, out token, out profile);

            string sid = GetUserSid(user);
            if (sid != null)
            {
                returnValue = IU.RegistryDeleteValue(InstallerUtils.HKey.Users, sid + @"\" + key, name);
            }

            UnloadProfile(token, profile);

            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        #endregion

        #region Account checks of the password pages

        /// <summary>
        /// Checks the account entered on a password page: a name, a password, the same password
        /// twice, and, for an existing account, a logon with that password. A new account is
        /// created later with the password entered.
        /// </summary>
        /// <param name="user">The account name.</param>
        /// <param name="password">The password.</param>
        /// <param name="passwordConfirm">The password entered again.</param>
        /// <param name="errMsg">The message for the page banner, set on any status but STS_OK.</param>
        /// <returns>STS_OK, STS_PASSWORD_EXPIRED (the password is right but has expired), or a failure.</returns>
        public Status CheckUserInformation(string user, string password, string passwordConfirm, ref string errMsg)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  User: {0}", user);

            Status returnValue = Status.STS_OK;

            if (string.IsNullOrEmpty(user))
            {
                returnValue = Status.STS_NONAME;
                errMsg = Resources.IDS_UG_NONAME;
            }
            else if (string.IsNullOrEmpty(password))
            {
                returnValue = Status.STS_NOPASSWORD;
                errMsg = Resources.IDS_UG_NOPASSWORD;
            }
            else if (!string.Equals(password, passwordConfirm, StringComparison.Ordinal))
            {
                returnValue = Status.STS_NOMATCH;
                errMsg = Resources.IDS_UG_NOMATCH;
            }
            else if (UserExists(user))
            {
                IntPtr token = IntPtr.Zero;
                try
                {
                    if (NativeMethods.LogonUser(user, @".", password, Constants.Logon32LogonNetwork, Constants.Logon32ProviderDefault, out token))
                    {
                        LOG.WriteLine(@"Logon succeeded.");
                    }
                    else
                    {
                        int error = Marshal.GetLastWin32Error();
                        LOG.WriteLine(@"Logon failed, error: {0}", error);
                        if (error == NativeMethods.ERROR_PASSWORD_EXPIRED || error == NativeMethods.ERROR_PASSWORD_MUST_CHANGE)
                        {
                            returnValue = Status.STS_PASSWORD_EXPIRED;
                        }
                        else
                        {
                            returnValue = Status.STS_NOLOGON;
                        }
                        errMsg = Resources.IDS_UG_NOLOGON;
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"ERROR: {0}", ex.Message);
                    returnValue = Status.STS_NOLOGON;
                    errMsg = Resources.IDS_UG_NOLOGON;
                }
                finally
                {
                    CloseToken(token);
                }
            }

            LOG.WriteLine(@"  Status: {0}", returnValue);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        /// <summary>
        /// Checks a password against the local password policy (length, complexity). When the
        /// policy cannot be read, the password is let through and the account creation reports.
        /// </summary>
        /// <param name="user">The account name.</param>
        /// <param name="password">The password.</param>
        /// <param name="errMsg">The message for the page banner, set on STS_POLICYCONFLICT.</param>
        /// <returns>STS_OK or STS_POLICYCONFLICT.</returns>
        public Status CheckLocalAccountPolicy(string user, string password, ref string errMsg)
        {
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine(@"  User: {0}", user);

            Status returnValue = Status.STS_OK;

            IntPtr output = IntPtr.Zero;
            try
            {
                NativeMethods.NET_VALIDATE_PASSWORD_RESET_INPUT_ARG input = new NativeMethods.NET_VALIDATE_PASSWORD_RESET_INPUT_ARG();
                input.ClearPassword = password;
                input.UserAccountName = user;

                int result = NativeMethods.NetValidatePasswordPolicy(null, IntPtr.Zero, NativeMethods.NetValidatePasswordReset, ref input, out output);
                if (result == 0 && output != IntPtr.Zero)
                {
                    NativeMethods.NET_VALIDATE_OUTPUT_ARG outputArg = (NativeMethods.NET_VALIDATE_OUTPUT_ARG)Marshal.PtrToStructure(output, typeof(NativeMethods.NET_VALIDATE_OUTPUT_ARG));
                    LOG.WriteLine(@"  Validation status: {0}", outputArg.ValidationStatus);
                    if (outputArg.ValidationStatus != 0)
                    {
                        returnValue = Status.STS_POLICYCONFLICT;
                        errMsg = Resources.IDS_UG_POLICYCONFLICT;
                    }
                }
                else
                {
                    LOG.WriteLine(@"INFO: Password policy not checked, error: {0}", result);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Password policy not checked: {0}", ex.Message);
            }
            finally
            {
                try
                {
                    if (output != IntPtr.Zero)
                    {
                        NativeMethods.NetValidatePasswordPolicyFree(ref output);
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(@"INFO: {0}", ex.Message);
                }
            }

            LOG.WriteLine(@"  Status: {0}", returnValue);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return returnValue;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Logs the user on and loads the user's profile, which creates it the first time and puts
        /// the user's hive under HKEY_USERS\&lt;SID&gt;. Failures are logged. Pass the results to
        /// UnloadProfile.
        /// </summary>
        private bool LoadProfile(string user, string password, out IntPtr token, out NativeMethods.PROFILEINFO profile)
        {
            token = IntPtr.Zero;
            profile = new NativeMethods.PROFILEINFO();
            profile.dwSize = Marshal.SizeOf(typeof(NativeMethods.PROFILEINFO));
            profile.dwFlags = NativeMethods.PI_NOUI;
            profile.lpUserName = user;

            bool returnValue = false;

            try
            {
                if (!NativeMethods.LogonUser(user, @".", password, Constants.Logon32LogonInteractive, Constants.Logon32ProviderDefault, out token))
                {
                    LOG.WriteLine(@"INFO: Logon failed for {0}, error: {1}", user, Marshal.GetLastWin32Error());
                }
                else if (!NativeMethods.LoadUserProfile(token, ref profile))
                {
                    LOG.WriteLine(@"INFO: Profile not loaded for {0}, error: {1}", user, Marshal.GetLastWin32Error());
                }
                else
                {
                    LOG.WriteLine(@"Profile loaded for {0}", user);
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Profile not loaded for {0}: {1}", user, ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Unloads what LoadProfile loaded and closes the logon token.
        /// </summary>
        private void UnloadProfile(IntPtr token, NativeMethods.PROFILEINFO profile)
        {
            try
            {
                if (profile.hProfile != IntPtr.Zero)
                {
                    NativeMethods.UnloadUserProfile(token, profile.hProfile);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: {0}", ex.Message);
            }

            CloseToken(token);
        }

        /// <summary>
        /// Closes a logon token.
        /// </summary>
        private void CloseToken(IntPtr token)
        {
            try
            {
                if (token != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(token);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: {0}", ex.Message);
            }
        }

        /// <summary>
        /// The SID (S-1-5-...) of a local account, or null if the account is not found.
        /// </summary>
        private string GetUserSid(string user)
        {
            string sid = null;

            // SECURITY_MAX_SID_SIZE is 68 bytes.
            byte[] sidBuffer = new byte[68];
            int sidSize = sidBuffer.Length;
            StringBuilder domain = new StringBuilder(256);
            int domainSize = domain.Capacity;
            int use;

            try
            {
                if (NativeMethods.LookupAccountName(null, user, sidBuffer, ref sidSize, domain, ref domainSize, out use))
                {
                    sid = new SecurityIdentifier(sidBuffer, 0).Value;
                    LOG.WriteLine(@"  SID of {0}\{1}: {2}", domain, user, sid);
                }
                else
                {
                    LOG.WriteLine(@"INFO: Account not found: {0}, error: {1}", user, Marshal.GetLastWin32Error());
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(@"INFO: Account not found: {0}: {1}", user, ex.Message);
            }

            return sid;
        }

        /// <summary>
        /// The base key of a hive.
        /// </summary>
        private static RegistryKey GetHiveKey(InstallerUtils.HKey hive)
        {
            switch (hive)
            {
                case InstallerUtils.HKey.ClassesRoot:
                    return Registry.ClassesRoot;

                case InstallerUtils.HKey.CurrentConfig:
                    return Registry.CurrentConfig;

                case InstallerUtils.HKey.CurrentUser:
                    return Registry.CurrentUser;

                case InstallerUtils.HKey.Users:
                    return Registry.Users;

                default:
                    return Registry.LocalMachine;
            }
        }

        #endregion
    }
}
