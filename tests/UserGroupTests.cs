/*
 * Tests UserGroup on a fresh instance per test, each with its own log and InstallerUtils. The
 * rejection cases compare the returned Status and the message from InstallerSupport.RM. The
 * account tests create and delete real local accounts. The registry tests read
 * Registry.LocalMachine and Registry.Users directly to see what UserGroup wrote.
 */
using System;
using Microsoft.Win32;
using Obrefen.CalveLor.Installer.Support;
using Xunit;

namespace Obrefen.CalveLor.Installer.Tests
{
    /// <summary>
    /// UserGroup: the input rules of the password pages, the stored service account, a local account's life and logon,
    /// and a value in another user's hive. Run with a scratch MONO_REGISTRY_PATH and stand-in log (net's accounts).
    /// </summary>
    public class UserGroupTests
    {
        private readonly UserGroup UG;

        public UserGroupTests()
        {
            InstallerLog log = new InstallerLog("UserGroupTests");
            UG = new UserGroup(log, new InstallerUtils(log));
        }

        /// <summary>
        /// Each row breaks one rule: an empty name, an empty password, or a confirmation that
        /// differs. The row also names the resource key of the expected message.
        /// </summary>
        [Theory]
        [InlineData("", "pw", "pw", UserGroup.Status.STS_NONAME, "IDS_UG_NONAME")]
        [InlineData("user", "", "", UserGroup.Status.STS_NOPASSWORD, "IDS_UG_NOPASSWORD")]
        [InlineData("user", "pw1", "pw2", UserGroup.Status.STS_NOMATCH, "IDS_UG_NOMATCH")]
        public void CheckUserInformationRejectsBadInput(string user, string password, string passwordConfirm, UserGroup.Status expected, string message)
        {
            // Passed by ref; CheckUserInformation fills it with the resource text for the
            // rejection.
            string errMsg = null;
            Assert.Equal(expected, UG.CheckUserInformation(user, password, passwordConfirm, ref errMsg));
            Assert.Equal(InstallerSupport.RM.GetString(message), errMsg);
        }

        [Fact]
        public void StoredAccountIsEncryptedAndReadBack()
        {
            // The password is stored under Constants.KeyCurrentVersion with "Password" appended to
            // the prefix, and it must not equal the plain text.
            UG.PutAccountRegistryInformation("InstallServiceUser", "XDL_ADMIN", "s3cret");
            RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.KeyCurrentVersion);
            Assert.NotEqual("s3cret", key.GetValue("InstallServiceUserPassword"));
            key.Close();

            string account = null;
            string password = null;
            // Returns true and gives back the account and the decrypted password stored under the
            // InstallServiceUser prefix.
            Assert.True(UG.GetXdlAdminAccountInformation(ref account, ref password));
            Assert.Equal("XDL_ADMIN", account);
            Assert.Equal("s3cret", password);
        }

        [Fact]
        public void ServiceAccountIsCreatedFoundAndDeleted()
        {
            // Creates the account and its profile, then checks that it can be found, deleted, and
            // no longer found.
            Assert.True(UG.CreateLocalUser("XDL_ADMIN", "s3cret!", "Obrefen CalveLor Service Account"));
            Assert.True(UG.CreateUserProfile("XDL_ADMIN", "s3cret!"));
            Assert.True(UG.UserExists("XDL_ADMIN"));

            Assert.True(UG.DeleteLocalUser("XDL_ADMIN"));
            Assert.False(UG.UserExists("XDL_ADMIN"));
        }

        [Fact]
        public void WrongPasswordOfAnExistingAccountIsRefused()
        {
            string errMsg = null;
            UG.CreateLocalUser("CalveLorTest", "s3cret!", "Test account");
            // Password and confirmation match, so the input checks pass; STS_NOLOGON comes from
            // the failed logon with the wrong password.
            Assert.Equal(UserGroup.Status.STS_NOLOGON, UG.CheckUserInformation("CalveLorTest", "wrong!", "wrong!", ref errMsg));
            Assert.Equal(UserGroup.Status.STS_OK, UG.CheckUserInformation("CalveLorTest", "s3cret!", "s3cret!", ref errMsg));
            UG.DeleteLocalUser("CalveLorTest");
        }

        [Fact]
        public void ValueOfAnotherUserIsSetAndDeleted()
        {
            // The current user, so that user's hive is present in the scratch registry.
            string user = Environment.UserName;
            // The value is written and deleted through the other user's hive, and each step is
            // checked by reading HKEY_USERS directly.
            Assert.True(UG.RegistrySetValueForAnotherUser(user, "pw", @"Software\CalveLorTest", "UseOnlineContent", 0));
            Assert.Equal(0, ValueInAnyUserHive(@"Software\CalveLorTest", "UseOnlineContent"));

            Assert.True(UG.RegistryDeleteValueForAnotherUser(user, "pw", @"Software\CalveLorTest", "UseOnlineContent"));
            Assert.Null(ValueInAnyUserHive(@"Software\CalveLorTest", "UseOnlineContent"));
        }

        /// <summary>
        /// The value under HKEY_USERS\&lt;any SID&gt;\key (the scratch registry holds only this test's user).
        /// </summary>
        private static object ValueInAnyUserHive(string keyName, string name)
        {
            object value = null;
            // Looks under every SID and keeps the last value found. It returns null when no hive
            // has the key or value, and each opened key is closed.
            foreach (string sid in Registry.Users.GetSubKeyNames())
            {
                RegistryKey key = Registry.Users.OpenSubKey(sid + @"\" + keyName);
                if (key != null)
                {
                    value = key.GetValue(name);
                    key.Close();
                }
            }
            return value;
        }
    }
}
