/*
 * Fills the summary list of the wizard page whose Next button carries the install label, reading
 * every entry from the shared GlobalData settings. Each time the page becomes active the list box
 * is cleared and rebuilt in a fixed order: configuration, options, scanner, third-party software
 * and, for some configurations, licensed options. Each section is a resource-string heading,
 * indented entries and a blank line. Leaving the page either way restores the Next label, disables
 * the buttons, sets a wait cursor and logs the global data and a registry dump; going back also
 * logs every list line first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;

namespace Obrefen.CalveLor.Installer
{
    public partial class ReadyToInstall : Wizard.WizardBannerPage
    {
        /// <summary>
        /// One indent level of six spaces; second-level entries use a literal twelve-space string
        /// instead.
        /// </summary>
        private const string TAB = "      ";
        /// <summary>
        /// Used only for the licence checks in ListLicenseEnabledOptions.
        /// </summary>
        private FlexNetSupport FLEX;

        /// <summary>
        /// Shared instances from Program and the GlobalData singleton; this page only reads the
        /// selections held in GD.
        /// </summary>
        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private readonly ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;


        public ReadyToInstall()
        {
            InitializeComponent();

            // Built once per page instance, after the designer controls exist.
            FLEX = new FlexNetSupport(LOG, IU);
        }

        private void ReadyToInstall_Load(object sender, EventArgs e)
        {
            // Texts are set once on Load, while the list itself is rebuilt on every SetActive.
            Banner.Title = RM.GetString("IDS_READY_TITLE");
            Banner.Subtitle = RM.GetString("IDS_READY_SUBTITLE");
            groupBox1.Text = RM.GetString("IDS_READY_GROUPBOX");

            label1.Text = RM.GetString("IDS_READY_CLICKNEXT");
           
        }

        private void ReadyToInstall_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // Whether the cancel is blocked is decided entirely by what ConfirmCancelEvent
            // returns.
            e.Cancel = IU.ConfirmCancelEvent();
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void ReadyToInstall_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // Next is relabelled with the install text here and set back to the normal label in
            // both the Back and Next handlers.
            SetWizardButtons(Wizard.WizardButtons.Cancel | Wizard.WizardButtons.Back | Wizard.WizardButtons.Next);
            SetWizardButtonLabel(Wizard.WizardButtons.Next, RM.GetString("IDS_BUTTON_INSTALL"));

            // SetActive runs every time the page is shown, for example after going back to change
            // a choice, so without clearing, every section would be appended again.
            listBox1.Items.Clear();

            // The call order fixes the section order in the list; the scanner section comes before
            // third-party software.
            ListConfigurationSelected();
            ListOptionsSelected();
            ListScannerSelection();
            ListThirdPartySoftware();

            // ListLicenseEnabledOptions adds its own checks, so the licence section appears only
            // when all of these configuration tests fail.
            if ((GD.IsAExpressConfig == false) && (GD.IsAPrintManagerConfig == false))
            {
                ListLicenseEnabledOptions();
            }
            listBox1.Refresh();
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }


        private void ListConfigurationSelected()
        {
            string config = "";

            listBox1.Items.Add(RM.GetString("IDS_READY_INSTALL_CONFIG"));

            // MakeReady, ProcessManager and Web map to menu strings; any other configuration shows
            // GD.ProductName instead.
            switch (GD.Configuration)
            {
                case GlobalData.Config.MakeReady:
                    config = TAB + RM.GetString("IDS_CONFIGMENU_MR");
                    break;
                case GlobalData.Config.ProcessManager:
                    config = TAB + RM.GetString("IDS_CONFIGMENU_PM");
                    break;
                case GlobalData.Config.Web:
                    config = TAB + RM.GetString("IDS_CONFIGMENU_WEB");
                    break;
                default:
                    config = TAB + GD.ProductName;
                    break;
            }

            // config already starts with TAB, so this line gets twelve leading spaces: with
            // version 3.2 it reads twelve spaces, the name, two spaces, then "v3.2".
            listBox1.Items.Add(TAB + config + "  v" + GD.Version);
            listBox1.Items.Add("");
        }

        private void ListOptionsSelected()
        {
            // The heading is added even when nothing below applies, leaving just the heading and
            // the blank line.
            listBox1.Items.Add(RM.GetString("IDS_READY_INSTALL_OPTIONS"));

            if (GD.RemoteSubmissionClientRequested)
            {
                listBox1.Items.Add(TAB + RM.GetString("IDS_OPT_RSCSUB"));
            }

            if (GD.RemoteJobManagerClientRequested)
            {
                listBox1.Items.Add(TAB + RM.GetString("IDS_OPT_RSCMGR"));
            }

            // Server and client are exclusive branches; any other CMS value adds no line. A client
            // gets a second, deeper line with the server address.
            if (GD.CmsConfiguration == GlobalData.CMSConfig.Server)
            {
                listBox1.Items.Add(TAB + RM.GetString("IDS_OPT_CMS_SERVER"));
            }
            else if (GD.CmsConfiguration == GlobalData.CMSConfig.Client)
            {
                listBox1.Items.Add(TAB + RM.GetString("IDS_OPT_CMS_CLIENT"));
                listBox1.Items.Add("            " + RM.GetString("IDS_OPT_CMS_SEVERLABEL") + " " + GD.CmsServerAddress);
            }

            listBox1.Items.Add("");
        }

        private void ListThirdPartySoftware()
        {
            // Express configurations return before the heading, so the section is missing entirely
            // rather than empty.
            if (GD.IsAExpressConfig == true) return;

            listBox1.Items.Add(RM.GetString("IDS_READY_INSTALL_THIRDPARTY"));

            if (GD.InstallAcrobat)
            {
                listBox1.Items.Add(TAB + RM.GetString("IDS_3P_ACROBAT"));
            }

            // The service pack line appears only for XP or Server 2003; on any other OS the flag
            // still leaves just the heading.
            if (GD.InstallWindowsServicePack)
            {
                switch (GD.OperatingSystem)
                {
                    case GlobalData.OsProduct.XP:
                        listBox1.Items.Add(TAB + RM.GetString("IDS_3P_WINXP_SP"));
                        break;
                    case GlobalData.OsProduct.Server2003:
                        listBox1.Items.Add(TAB + RM.GetString("IDS_3P_WIN2003_SP"));
                        break;
                    default:
                        break;
                }
            }

            listBox1.Items.Add("");
        }

        private void ListScannerSelection()
        {
            // The heading is always added; a missing model line is covered by the switch below.
            listBox1.Items.Add(RM.GetString("IDS_READY_INSTALL_SCANNER"));

            // None or any unlisted type adds no model line, so only the heading remains.
            switch (GD.ScannerSelection.Type)
            {
                case GlobalData.ScannerType.FireStar112:
                    listBox1.Items.Add(TAB + RM.GetString("IDS_SCANNER_FIRESTAR112"));
                    break;
                case GlobalData.ScannerType.FireStar16:
                    listBox1.Items.Add(TAB + RM.GetString("IDS_SCANNER_FIRESTAR16"));
                    break;
                default:
                    break;
            }

            // The colour line appears for every type except None, unlisted types included. Only
            // "0" shows black and white; any other value shows colour.
            if (GD.ScannerSelection.Type != GlobalData.ScannerType.None)
            {
                if (GD.ScannerSelection.color.Equals("0"))
                {
                    listBox1.Items.Add(TAB + RM.GetString("IDS_SCANNER_GROUPBOX2") + ": " + RM.GetString("IDS_READY_INSTALL_SCANNER_BW"));
                }
                else
                {
                    listBox1.Items.Add(TAB + RM.GetString("IDS_SCANNER_GROUPBOX2") + ": " + RM.GetString("IDS_SCANNER_COLOR"));
                }
            }
            listBox1.Items.Add("");
        }

        private void ListLicenseEnabledOptions()
        {
            // These configurations return before the heading, so no licence section is shown.
            if (GD.IsAStandaloneRemoteClientConfig || GD.IsAStandaloneRmsConfig || GD.IsAExpressConfig) 
                return;

            listBox1.Items.Add(RM.GetString("IDS_READY_INSTALL_LICENSEOPTIONS"));
            listBox1.Items.Add(TAB + RM.GetString("IDS_READY_INSTALL_LICENSEOptionsInstall_NOTE"));
            
            // Total size of FlexNet featurelist
            int t_featurelist = (FlexNetSupport.FeatureArray.GetUpperBound(0)) + 1;
            // t_featurelist is the row count: an upper bound of 9 gives 10 rows, and the loop
            // reads rows 1 to 9, never row 0. Column 0 goes to the licence check, column 1 is the
            // feature's text, and column 2 must equal "OPT" in any case.
            string friendlyfeaturename = "";

            // Loop through all FlexNet features
            for (int i = 1; i < t_featurelist; i++)
            {
                // Only Options
                if (String.Compare(FlexNetSupport.FeatureArray[i, 2], "OPT", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Column 1 already holds the feature's text from the resources.
                    friendlyfeaturename = FlexNetSupport.FeatureArray[i, 1];

                    // Rows with no text are skipped without a licence check.
                    if (friendlyfeaturename != null)
                    {
                        // Only licensed options are listed; if none are, the heading and note are
                        // all that remain.
                        if ((FLEX.IsLicenseValid(FlexNetSupport.FeatureArray[i, 0])))
                        {
                            listBox1.Items.Add("            " + friendlyfeaturename);
                        }
                    }
                }
            }

            listBox1.Items.Add("");
        }

        /// <summary>
        /// Order: restore the Next label, disable the buttons, log the list, then the global data
        /// and registry.
        /// </summary>
        private void ReadyToInstall_WizardBack(object sender, Wizard.WizardPageEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // The wait cursor is not reset here.
            this.Cursor = Cursors.WaitCursor;

            SetWizardButtonLabel(Wizard.WizardButtons.Next, RM.GetString("IDS_BUTTON_NEXT"));
            EnableAllWizardButtons(false);

            LOG.WriteLine("");
            LOG.SeparatorLine();
            LOG.WriteLine("Begin Dump: Ready-To-Install List Box");
            // {0,-80} left-aligns each line in an 80-character field between bars; longer lines
            // are written in full, not cut.
            LOG.WriteLine("  | {0,-80}|", " ");
            foreach (Object item in listBox1.Items) { LOG.WriteLine("  | {0,-80}|", item.ToString()); }
            LOG.WriteLine("  | {0,-80}|", " ");
            LOG.WriteLine("End Dump: Ready-To-Install List Box");
            LOG.SeparatorLine();
            LOG.WriteLine("");

            GD.DumpGlobalData(LOG);
            LOG.RegistryDump();

            SetTopmostWindow(false);
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void ReadyToInstall_WizardNext(object sender, Wizard.WizardPageEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            this.Cursor = Cursors.WaitCursor;
            // Records when Next was pressed on this page before anything else is logged.
            LOG.ProcessTimeStart = System.DateTime.Now;

            SetWizardButtonLabel(Wizard.WizardButtons.Next, RM.GetString("IDS_BUTTON_NEXT"));
            EnableAllWizardButtons(false);

            GD.DumpGlobalData(LOG);
            LOG.RegistryDump();

            // Both exits call SetTopmostWindow(false) as their last step.
            SetTopmostWindow(false);
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
