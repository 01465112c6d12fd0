using System;
using System.Reflection;
using System.Resources;
using Obrefen.CalveLor.Installer.Support;

namespace Obrefen.CalveLor.Installer.Tests
{
    /// <summary>
    /// Gives controller.exe's and PatchTool.exe's Program the log, utilities, user group and resources
    /// that their Main creates before the sheet is built (Main itself ends in Application.Run).
    /// </summary>
    internal static class Started
    {
        public static void Controller(string feature)
        {
            InstallerLog log = new InstallerLog(feature);
            InstallerUtils utils = new InstallerUtils(log);
            Set(typeof(Program), "_instLog", log);
            Set(typeof(Program), "_instUtils", utils);
            Set(typeof(Program), "_userGroup", new UserGroup(log, utils));
            Set(typeof(Program), "_rm", new ResourceManager("Obrefen.CalveLor.Installer.Properties.Resources", typeof(Program).Assembly));
        }

        public static void PatchTool()
        {
            InstallerLog log = new InstallerLog("Patch");
            InstallerUtils utils = new InstallerUtils(log);
            Set(typeof(PatchTool.Program), "_instLog", log);
            Set(typeof(PatchTool.Program), "_instUtils", utils);
            Set(typeof(PatchTool.Program), "_userGroup", new UserGroup(log, utils));
        }

        private static void Set(Type program, string field, object value)
        {
            program.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }
    }
}
