/*
 * Sets the controller run and the two modes in the shared GlobalData singleton, then builds a
 * ControllerSheet and compares the names of its pages, in order, with the sequence each row
 * expects. The modes are set before the sheet is created because the pages it holds differ by
 * mode, as the rows show.
 */
using System;
using System.Collections;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using Xunit;

namespace Obrefen.CalveLor.Installer.Tests
{
    /// <summary>
    /// The page sequence ControllerSheet builds for each controller mode of controller.ini, and for /UNINSTALL.
    /// </summary>
    public class ControllerSheetTests
    {
        /// <summary>
        /// Each row gives a controller mode, an install mode and the expected page names separated
        /// by single spaces. The rows differ in their middle pages: Eula is present only for FFPM
        /// and Express, and LicenseMgr only for Main and FFPMAPP. An uninstall in Main mode keeps
        /// just six pages, with OptionsRemove before ProductRemove.
        /// </summary>
        [Theory]
        [InlineData(GlobalData.ControlMode.Main, GlobalData.InstallMode.Install, "Initialization StatusDisplay Welcome LicenseMgr LicenseMgrEdit Configurations TypeOfInstall OptionsInstall CopyrightManagement Scanners PasswordAdmin PasswordService DestinationFolder ReadyToInstall Preparation CopyDiskFiles LegacyCleaner60 ProductRemove ProductInstall DatabaseInstall ProductConfigure DatabaseConfigure ProductFinalize Finish")]
        [InlineData(GlobalData.ControlMode.FFPM, GlobalData.InstallMode.Install, "Initialization StatusDisplay Welcome Eula TypeOfInstall DestinationFolder ReadyToInstall Preparation LegacyCleaner60 ProductRemove ProductInstall ProductConfigure ProductFinalize Finish")]
        [InlineData(GlobalData.ControlMode.FFPMAPP, GlobalData.InstallMode.Install, "Initialization StatusDisplay Welcome LicenseMgr LicenseMgrEdit TypeOfInstall DestinationFolder ReadyToInstall Preparation LegacyCleaner60 ProductRemove ProductInstall ProductConfigure ProductFinalize Finish")]
        [InlineData(GlobalData.ControlMode.RemoteClients, GlobalData.InstallMode.Install, "Initialization StatusDisplay Welcome TypeOfInstall PasswordService DestinationFolder ReadyToInstall Preparation LegacyCleaner60 ProductRemove ProductInstall ProductConfigure ProductFinalize Finish")]
        [InlineData(GlobalData.ControlMode.RmsSA, GlobalData.InstallMode.Install, "Initialization StatusDisplay Welcome TypeOfInstall DestinationFolder ReadyToInstall Preparation LegacyCleaner60 ProductRemove ProductInstall ProductConfigure ProductFinalize Finish")]
        [InlineData(GlobalData.ControlMode.Express, GlobalData.InstallMode.Install, "Initialization StatusDisplay Welcome Eula TypeOfInstall PasswordService DestinationFolder ReadyToInstall Preparation LegacyCleaner60 ProductRemove ProductInstall ProductConfigure ProductFinalize Finish")]
        [InlineData(GlobalData.ControlMode.Main, GlobalData.InstallMode.Uninstall, "Initialization StatusDisplay Welcome OptionsRemove ProductRemove Finish")]
        public void EachModeBuildsItsPageSequence(GlobalData.ControlMode controllerMode, GlobalData.InstallMode installMode, string pages)
        {
            Started.Controller("Install");
            GlobalData.Instance.ControllerMode = controllerMode;
            GlobalData.Instance.InstallationMode = installMode;

            // The sheet is disposed at the end, so each row checks a sheet built from its own
            // modes.
            using (ControllerSheet sheet = new ControllerSheet())
            {
                IList list = sheet.Pages;
                string[] names = new string[list.Count];
                for (int i = 0; i < list.Count; i++)
                {
                    names[i] = ((WizardPage)list[i]).Name;
                }
                // The names are joined and compared as one string, so a missing, extra or
                // reordered page fails, and the failure message shows both whole sequences.
                Assert.Equal(pages, String.Join(" ", names));
            }
        }
    }
}
