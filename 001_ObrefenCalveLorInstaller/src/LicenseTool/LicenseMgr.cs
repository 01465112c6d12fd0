/*
 * Wizard page that reads the FlexNet licence file and shows one row per licensed feature, giving
 * its product text, its expiry and a validity icon. Each time the page becomes active it clears
 * the edit-page flag in GlobalData and reloads the list, so a licence added on the following page
 * shows on return. The Add button sets that flag and presses Next itself. The constructor copies
 * the licence tool mode and product id into static fields, so they are shared by every instance
 * and read without a page reference.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

#endregion

namespace Obrefen.CalveLor.Installer.LicenseTool
{
    /// <summary>
    /// Lists the licences installed in license.lic and leads to LicenseMgrEdit to add one. In
    /// licence tool mode, LicenseMgrEdit offers only the stand-alone product given here.
    /// </summary>
    public class LicenseMgr : WizardBannerPage
    {
        #region Private Variables

        /// <summary>
        /// Static, so each construction overwrites the value for the whole process; the last page
        /// built decides what LicenseMgrEdit offers.
        /// </summary>
        private static bool licenseToolMode = false;
        private static string standAloneProductId = string.Empty;

        private readonly FlexNetSupport FlexNetSup = null;
        private readonly GlobalData GD = GlobalData.Instance;

        private readonly InstallerLog LOG = null;
        private readonly InstallerUtils IU = null;

        private IContainer components = null;
        private Label labelInstalled;
        private ListView listView1;
        private ColumnHeader columnProduct;
        private ColumnHeader columnExpire;
        private Label labelNoLicense;
        private Button buttonAdd;

        #endregion

        #region Constructors

        /// <summary>
        /// Normal installer use, with licence tool mode off and no stand-alone product.
        /// </summary>
        public LicenseMgr(InstallerLog log, InstallerUtils util)
            : this(log, util, false, string.Empty)
        {
        }

        public LicenseMgr(InstallerLog log, InstallerUtils util, bool licenseToolMode, string standAloneProductId)
        {
            LOG = log;
            IU = util;
            // Supplies the licence file path and the expiry and validity checks used when the list
            // is built.
            FlexNetSup = new FlexNetSupport(LOG, util);

            // Read by LicenseMgrEdit, which has no reference to this page.
            LicenseMgr.licenseToolMode = licenseToolMode;
            LicenseMgr.standAloneProductId = standAloneProductId;

            // Must run before the text assignments below, because it creates the controls they
            // set.
            InitializeComponent();

            labelInstalled.Text = InstallerSupport.RM.GetString("IDS_LM_LABEL_INST_LIC");
            columnProduct.Text = InstallerSupport.RM.GetString("IDS_LM_PRODUCT");
            columnExpire.Text = InstallerSupport.RM.GetString("IDS_LM_EXPIRE");
            labelNoLicense.Text = InstallerSupport.RM.GetString("IDS_LM_NOLICENSE_1") + Environment.NewLine
                + InstallerSupport.RM.GetString("IDS_LM_NOLICENSE_2") + Environment.NewLine
                + InstallerSupport.RM.GetString("IDS_LM_NOLICENSE_3");
            buttonAdd.Text = InstallerSupport.RM.GetString("IDS_LM_ADDLICENSE");

            // The icon indexes 3 and 0 chosen for each row refer to slots of this shared 16-pixel
            // list.
            listView1.SmallImageList = StatusCode.Instance.ImageList16;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True when the page runs as the licence tool of one stand-alone product.
        /// </summary>
        public static bool LicenseToolMode
        {
            get { return licenseToolMode; }
        }

        /// <summary>
        /// Feature name prefix of that product; empty when none is given.
        /// </summary>
        public static string StandAloneProductId
        {
            get { return standAloneProductId; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Lists each FEATURE line of the licence file with its product text, its expiry and an
        /// icon telling whether the licence checks out. Lines of another vendor have no feature
        /// name and are left out. A missing or unreadable file gives an empty list.
        /// </summary>
        private void RefreshLicenseList()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            listView1.Items.Clear();

            StreamReader sr = null;
            string line = null;
            try
            {
                if (File.Exists(FlexNetSup.LicenseFile))
                {
                    sr = new StreamReader(FlexNetSup.LicenseFile);
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Case-insensitive substring test, so the word may stand anywhere in the
                        // line, not only at its start.
                        if (line.IndexOf("FEATURE", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            string featurename = FlexNetSupport.ExtractFeatureName(line);
                            if (featurename.Length > 0)
                            {
                                string expire;
                                // A line carrying this date gets the permanent-licence text rather
                                // than a parsed date.
                                if (line.IndexOf("01-jan-0000", StringComparison.OrdinalIgnoreCase) > -1)
                                {
                                    expire = InstallerSupport.RM.GetString("IDS_LM_RADIO_PERMLIC");
                                }
                                else
                                {
                                    // Formatted in the short date pattern of the current culture.
                                    expire = FlexNetSup.ExtractExpirationDate(line).ToShortDateString();
                                }

                                // Image list slots: 3 ok, 0 error.
                                ListViewItem item = new ListViewItem(GetFeatureDescription(featurename), FlexNetSup.IsLicenseValid(featurename) ? 3 : 0);
                                item.SubItems.Add(expire);
                                listView1.Items.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("Ignoring error.");
                LOG.WriteLine(ex.ToString());
            }
            finally
            {
                // Still null when the file is absent or the reader could not be opened.
                if (sr != null)
                {
                    sr.Close();
                }
            }

            LOG.WriteLine("Licenses listed: {0}", listView1.Items.Count);

            // The no-licence text takes the place of an empty list.
            labelNoLicense.Visible = (listView1.Items.Count == 0);
            listView1.Visible = !labelNoLicense.Visible;

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Text of the feature in FeatureArray, or the feature name itself for a feature the
        /// table does not know.
        /// </summary>
        private static string GetFeatureDescription(string featurename)
        {
            // Row count of the table, e.g. 5 rows give 5, so the loop checks rows 1 to 4 and never
            // row 0.
            int upperBound = FlexNetSupport.FeatureArray.GetUpperBound(0) + 1;
            for (int row = 1; row < upperBound; row++)
            {
                // Exact, case-sensitive match; a matching row with null text is skipped, so a
                // later row or the raw name is used.
                if (FlexNetSupport.FeatureArray[row, 0] == featurename && FlexNetSupport.FeatureArray[row, 1] != null)
                {
                    return FlexNetSupport.FeatureArray[row, 1];
                }
            }
            return featurename;
        }

        #endregion

        #region Events

        private void LicenseMgr_Load(object sender, EventArgs e)
        {
            // Set once on Load, not on each activation.
            Banner.Title = InstallerSupport.RM.GetString("IDS_LM_TITLE");
            Banner.Subtitle = InstallerSupport.RM.GetString("IDS_LM_SUBTITLE");
        }

        private void LicenseMgr_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Next stays enabled because moving on without adding a licence is allowed.
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
            EnableAllWizardButtons(true);

            // LicenseMgrEdit shows only after the Add button; a plain Next passes over it. The
            // value is also restored from an earlier run, so it is reset on every visit.
            GD.ShowPageEditLicense = false;

            // LicenseMgrEdit may have merged a licence since the last visit.
            RefreshLicenseList();

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Sets the flag before pressing Next, so it is already in place while Next is handled.
        /// </summary>
        private void ButtonAdd_Click(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            GD.ShowPageEditLicense = true;
            PressButton(WizardButtons.Next);

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void LicenseMgr_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // True from the confirmation keeps the wizard open; false lets the cancel go ahead.
            e.Cancel = IU.ConfirmCancelEvent();

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        #endregion

        #region Windows Designer

        protected override void Dispose(bool disposing)
        {
            // Child controls live in Controls and are disposed by base.Dispose.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The list and the no-licence label share the rectangle at (20, 94), 460 by 170; the list
        /// refresh makes only one of them visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelInstalled = new Label();
            this.listView1 = new ListView();
            this.columnProduct = new ColumnHeader();
            this.columnExpire = new ColumnHeader();
            this.labelNoLicense = new Label();
            this.buttonAdd = new Button();
            this.SuspendLayout();
            // 
            // labelInstalled
            // 
            this.labelInstalled.Location = new System.Drawing.Point(20, 72);
            this.labelInstalled.Name = "labelInstalled";
            this.labelInstalled.Size = new System.Drawing.Size(460, 18);
            this.labelInstalled.TabIndex = 0;
            this.labelInstalled.Text = "labelInstalled";
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new ColumnHeader[] {
            this.columnProduct,
            this.columnExpire});
            this.listView1.FullRowSelect = true;
            this.listView1.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(20, 94);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(460, 170);
            this.listView1.TabIndex = 1;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = View.Details;
            // 
            // columnProduct
            // 
            this.columnProduct.Text = "columnProduct";
            this.columnProduct.Width = 300;
            // 
            // columnExpire
            // 
            this.columnExpire.Text = "columnExpire";
            this.columnExpire.Width = 136;
            // 
            // labelNoLicense
            // 
            this.labelNoLicense.BorderStyle = BorderStyle.Fixed3D;
            this.labelNoLicense.Location = new System.Drawing.Point(20, 94);
            this.labelNoLicense.Name = "labelNoLicense";
            this.labelNoLicense.Padding = new Padding(8);
            this.labelNoLicense.Size = new System.Drawing.Size(460, 170);
            this.labelNoLicense.TabIndex = 2;
            this.labelNoLicense.Text = "labelNoLicense";
            this.labelNoLicense.Visible = false;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(330, 272);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(150, 24);
            this.buttonAdd.TabIndex = 3;
            this.buttonAdd.Text = "buttonAdd";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.ButtonAdd_Click);
            // 
            // LicenseMgr
            // 
            this.Controls.Add(this.labelInstalled);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.labelNoLicense);
            this.Controls.Add(this.buttonAdd);
            this.Name = "LicenseMgr";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.LicenseMgr_QueryCancel);
            this.Load += new System.EventHandler(this.LicenseMgr_Load);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.LicenseMgr_SetActive);
            this.Controls.SetChildIndex(this.labelInstalled, 0);
            this.Controls.SetChildIndex(this.listView1, 0);
            this.Controls.SetChildIndex(this.labelNoLicense, 0);
            this.Controls.SetChildIndex(this.buttonAdd, 0);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
