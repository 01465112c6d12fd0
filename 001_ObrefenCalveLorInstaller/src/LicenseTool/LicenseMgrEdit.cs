/*
 * Lets the user edit one product's license on a wizard page. The user picks a feature in a combo
 * box filled from FlexNetSupport.FeatureArray, enters a key, and chooses either a permanent
 * license or a dated expiry. Save writes a single FEATURE line to a temporary file, checks it
 * against the selected feature, and on success merges it into the main license file and resets the
 * page. The control handlers keep four flags up to date, and EnableApplyButton combines them to
 * decide whether Save is enabled. Selecting a product pre-fills the key and expiry from any
 * matching line already in the license file.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

#endregion

namespace Obrefen.CalveLor.Installer.LicenseTool
{
    /// <summary>
    /// A banner wizard page whose behaviour is driven by the SetActive, WizardNext, WizardBack,
    /// QueryCancel and Load events wired in InitializeComponent.
    /// </summary>
    public class LicenseMgrEdit : WizardBannerPage
    {
        #region Private Variables

        /// <summary>
        /// Created in the constructor with the same log and utilities; supplies the license file
        /// path, validation, merging and FEATURE line parsing used throughout this page.
        /// </summary>
        private readonly FlexNetSupport FlexNetSup = null;
        /// <summary>
        /// Holds GlobalData.Instance; its ShowPageEditLicense flag decides whether this page is
        /// shown at all and whether Next is redirected.
        /// </summary>
        private readonly GlobalData GD = GlobalData.Instance;

        private readonly InstallerLog LOG = null;

        /// <summary>
        /// Set by every picker value change and by pre-filling a dated license; it is one of the
        /// two ways the expiry requirement in EnableApplyButton can be met.
        /// </summary>
        private bool dateChanged = false;

        /// <summary>
        /// True once a combo entry other than index 0 is chosen.
        /// </summary>
        private bool featureSelected = false;
        /// <summary>
        /// True when the key text is longer than 18 characters.
        /// </summary>
        private bool keyEntered = false;
        private bool permanentLicense = false;
        /// <summary>
        /// radioButton1 stands for a permanent license and radioButton2 for a dated expiry, as read
        /// by WriteTempLicenseFile and RadioButton_CheckedChanged.
        /// </summary>
        private ComboBox comboBox1;
        private DateTimePicker dateTimePicker1;
        private Label labelLicenseKey;
        private Label labelHostID;
        private TextBox licenseTextBox;
        private IContainer components;
        private GroupBox groupBox1;
        private Label labelExpireDate;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private Button buttonView;
        private Button buttonSave;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the support helper before InitializeComponent runs, then fills the control texts
        /// from strings fetched by key.
        /// </summary>
        public LicenseMgrEdit(InstallerLog log, InstallerUtils util)
        {
            LOG = log;
            FlexNetSup = new FlexNetSupport(LOG, util);

            InitializeComponent();

            Text = InstallerSupport.RM.GetString("IDS_LM_TITLE");

            groupBox1.Text = InstallerSupport.RM.GetString("IDS_LM_EDIT_PRODUCT");
            labelExpireDate.Text = InstallerSupport.RM.GetString("IDS_LM_EXPIRE_DATE");
            // The label lists the MAC addresses of all IP-enabled adapters, while the written
            // license line uses only the first one.
            labelHostID.Text = InstallerSupport.RM.GetString("IDS_LM_HOSTID") + " " + GetEthernetMacAddress(true);
            labelLicenseKey.Text = InstallerSupport.RM.GetString("IDS_LM_LICENSEKEY");
            radioButton1.Text = InstallerSupport.RM.GetString("IDS_LM_RADIO_PERMLIC");
            radioButton2.Text = InstallerSupport.RM.GetString("IDS_LM_RADIOEXPIRE");
            buttonView.Text = InstallerSupport.RM.GetString("IDS_LM_VIEW_LICENSE");
            buttonSave.Text = InstallerSupport.RM.GetString("IDS_LM_SAVE");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets the page to a blank state and is called on activation and after each successful
        /// save.
        /// </summary>
        private void InitializeControls()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Populate combobox
            comboBox1.Items.Clear();
            // GetUpperBound(0) is the last row index, so adding one gives the row count; a 4-row
            // array gives 3 + 1 = 4 iterations.
            int upperBound = FlexNetSupport.FeatureArray.GetUpperBound(0) + 1;
            for (int row = 0; row < upperBound; row++)
            {
                string description = FlexNetSupport.FeatureArray[row, 1];
                // Rows with a null description add no combo item.
                if (description != null)
                {
                    comboBox1.Items.Add(description);
                }
            }
            // After Clear the index is -1, so this raises SelectedIndexChanged, whose handler
            // treats index 0 as the blank entry and disables Save.
            comboBox1.SelectedIndex = 0;
            comboBox1.Update();

            // Clear actual license on textbox
            licenseTextBox.Text = "";

            dateTimePicker1.Value = DateTime.Now;

            featureSelected = false;
            keyEntered = false;
            // Cleared after the picker reset on the line above, because that reset can raise
            // ValueChanged, which sets the flag to true.
            dateChanged = false;
            permanentLicense = false;

            // In license tool mode with a product ID, the first row from 1 whose feature name
            // (column 0) starts with that ID, ignoring case, is selected and the combo box is
            // locked. Selecting it runs the change handler, so any existing key for that product
            // is loaded.
            if (LicenseMgr.LicenseToolMode && (LicenseMgr.StandAloneProductId.Length > 0))
            {
                // Selected product comes from commandline in License tool mode.

                upperBound = FlexNetSupport.FeatureArray.GetUpperBound(0) + 1;
                for (int row = 1; row < upperBound; row++)
                {
                    if (FlexNetSupport.FeatureArray[row, 0].StartsWith(LicenseMgr.StandAloneProductId, StringComparison.OrdinalIgnoreCase))
                    {
                        comboBox1.SelectedIndex = row;
                        comboBox1.Enabled = false;
                        break;
                    }
                }
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// While the edit page is enabled, Next is cancelled and the wizard returns to the
        /// LicenseMgr page instead of advancing.
        /// </summary>
        private void LicenseMgrEdit_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Cancel page navigation, we want to go to our pages
            if (GD.ShowPageEditLicense)
            {
                e.Cancel = true;
                SetActivePage("LicenseMgr");
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Returns true only when the key written to a temporary file validates for the selected
        /// feature and has been merged. Any exception, including one from the merge or the cleanup,
        /// is logged, marks the shared status as Failed, switches to the Finish page and returns
        /// false.
        /// </summary>
        private bool IsNewLicenseValid()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            
            bool success = false;

            try
            {
                // sets the temp license file in C:\Program Files\Obrefen\CalveLor\License
                string tempFile = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                    + @"\Obrefen\CalveLor\License\tempLic.lic";

                // remove if there is some crap there
                if (File.Exists(tempFile))
                {
                    // Removing a leftover file matters because WriteTempLicenseFile opens the file
                    // in append mode, so older lines would otherwise sit in the file being
                    // validated.
                    File.Delete(tempFile);
                }

                // now write the temp license file
                WriteTempLicenseFile(tempFile);

                // check the temp file for a good FEATURE
                string featurename = FlexNetSupport.FeatureArray[comboBox1.SelectedIndex, 0];

                // now check if license is valid
                success = FlexNetSup.IsLicenseValid(featurename);

                // The merge happens before cleanup; a cleanup failure after a successful merge
                // still lands in the outer catch and returns false.
                if (success)
                {
                    // yep, it's good ... merge it with our permanent license file
                    FlexNetSup.MergeLicenseFile(tempFile);
                }

                // remove the temp file
                try
                {
                    // A cleanup error is rethrown, wrapped, so that the outer handler records it
                    // as a failure.
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }
                catch (Exception ex)
                {
                    LOG.WriteLine(ex.ToString());
                    throw new FileNotFoundException("[Problem with temp license file]", ex);
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine("ERROR: During edit license.");
                LOG.WriteLine(ex.ToString());

                // The failure is recorded in the shared StatusCode before switching to the Finish
                // page.
                success = false;
                StatusCode.Instance.Code = StatusCode.Failed;
                StatusCode.Instance.Message = ex.ToString();

                // go to finish page
                SetActivePage("Finish");
            }

            LOG.WriteLine("Returning: {0}", success.ToString());
            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return (success);
        }

        /// <summary>
        /// Appends one FEATURE line built from the selected feature name, a fixed version 7.0, the
        /// expiry, the trimmed key and the first MAC address as host ID. Write errors are only
        /// logged, not rethrown, so the caller learns of them only through the validation that
        /// follows.
        /// </summary>
        private void WriteTempLicenseFile(string tempFile)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            LOG.WriteLine("File path: {0}", tempFile);

            // set the expiration date
            string permanent = "";
            if (radioButton1.Checked)
            {
                // This is the value that CheckForExistingLicenseAndUpdateControls reads back as a
                // permanent license.
                permanent = "01-jan-0000";
            }
            else
            {
                // Invariant culture keeps English month abbreviations; the fifth of March gives
                // 05-Mar plus the four-digit year, which is lowercased below to 05-mar.
                permanent = dateTimePicker1.Value.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);
            }

            StreamWriter sw = null;
            try
            {
                StringBuilder buf = new StringBuilder("");
                // The feature name comes from column 0 of the FeatureArray row whose index equals
                // the combo box index.
                buf.AppendFormat(CultureInfo.InvariantCulture, "FEATURE {0} xeroxpswd {1} {2} uncounted {3} HOSTID={4} TS_OK",
                    FlexNetSupport.FeatureArray[comboBox1.SelectedIndex, 0],
                    "7.0",
                    permanent.ToLowerInvariant(),
                    licenseTextBox.Text.Trim(),
                    GetEthernetMacAddress(false));

                // Create our license file
                sw = new StreamWriter(tempFile, true);

                // write the FEATURE
                sw.WriteLine(buf.ToString());

                // write it once again in the log for reference
                LOG.WriteLine(buf.ToString());
            }
            catch (Exception ex)
            {
                LOG.WriteLine("ERROR: Something went wrong writing temp license file.");
                LOG.WriteLine(ex.ToString());
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Forwards to the wizard's own Cancel button handling.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            PressButton(WizardButtons.Cancel);

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Resets the key, date, Save button and flags on every selection change. Clearing the text
        /// raises TextChanged and resetting the picker raises ValueChanged, so the flags are
        /// cleared only after those resets.
        /// </summary>
        private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            licenseTextBox.Text = "";
            dateTimePicker1.Value = DateTime.Now;
            buttonSave.Enabled = false;
            featureSelected = false;
            keyEntered = false;
            dateChanged = false;
            permanentLicense = false;

            // If this is NOT the blank option, do the things we need to do when a real option is selected
            if (comboBox1.SelectedIndex != 0)
            {
                // Only entries other than index 0 count as a real product choice.
                featureSelected = true;

                // find the license key associated with the selected product, if any
                CheckForExistingLicenseAndUpdateControls();

                // Evaluated after pre-filling, so an existing license with a long enough key
                // enables Save at once.
                buttonSave.Enabled = EnableApplyButton();
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Scans the whole license file for lines containing FEATURE whose extracted name equals
        /// the selected feature. Each match overwrites the key and expiry controls, so the last
        /// matching line wins. Any read or parse error is logged and ignored, leaving the controls
        /// as they were reset.
        /// </summary>
        private void CheckForExistingLicenseAndUpdateControls()
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            StreamReader sr = null;
            string line = null;

            string featurename = FlexNetSupport.FeatureArray[comboBox1.SelectedIndex, 0];
            string featureFound = "";
            try
            {
                sr = new StreamReader(FlexNetSup.LicenseFile);
                while ((line = sr.ReadLine()) != null)
                {
                    // the given feature request was found
                    if (line.IndexOf("FEATURE", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        featureFound = FlexNetSupport.ExtractFeatureName(line);
                        if (featureFound == featurename)
                        {
                            // put key in place
                            licenseTextBox.Text = FlexNetSupport.ExtractLicenseKey(line);
                            licenseTextBox.Refresh();

                            // set the date to either permanent or real expire date or non permanent
                            if (line.IndexOf("01-jan-0000", StringComparison.OrdinalIgnoreCase) > -1)
                            {
                                // its permanent
                                radioButton1.Checked = true;
                                // Checking radioButton1 above already raises
                                // RadioButton_CheckedChanged, which sets this too; setting it here
                                // keeps the state explicit when the button was already checked.
                                permanentLicense = true;
                                dateTimePicker1.Value = System.DateTime.Now;
                                dateTimePicker1.Enabled = false;
                                dateTimePicker1.Visible = false;
                            }
                            else
                            {
                                // its not permanent - extract the expire date
                                radioButton2.Checked = true;
                                dateTimePicker1.Enabled = true;
                                dateTimePicker1.Visible = true;
                                // The value is read from the matching line; dateChanged is set
                                // explicitly below so that a dated license counts as having an
                                // expiry.
                                dateTimePicker1.Value = FlexNetSup.ExtractExpirationDate(line);
                                dateTimePicker1.Refresh();
                                dateChanged = true;
                            }

                            // if the key is a demo key, display a msgbox showing its a demo key and should not be deleted
                            if (line.IndexOf("HOSTID=DEMO", StringComparison.OrdinalIgnoreCase) > 0)
                            {
                                // Only warns: the demo key is still loaded and can be edited.
                                MessageBox.Show(this,
                                    InstallerSupport.RM.GetString("IDS_LM_EDITDEMO"),
                                    GD.ProductInstallerName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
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
                if (sr != null)
                {
                    sr.Close();
                }
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Shared by both radio buttons, so a switch runs it twice, once for the button being
        /// cleared and once for the one being set. Only the final state matters, because every
        /// value is recomputed from the current Checked properties.
        /// </summary>
        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
                
            if (radioButton2.Checked)
            {
                dateTimePicker1.Enabled = true;
            }
            else
            {
                dateTimePicker1.Enabled = false;
            }

            permanentLicense = radioButton1.Checked;
            buttonSave.Enabled = EnableApplyButton();

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void DateTimePicker1_ValueChanged(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            dateChanged = true;
            buttonSave.Enabled = EnableApplyButton();

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void LicenseTextBox_TextChanged(object sender, EventArgs e)
        {
            // Only a key longer than 18 characters counts as entered; Save follows each change.
            keyEntered = licenseTextBox.Text.Length > 18;
            buttonSave.Enabled = EnableApplyButton();
        }

        /// <summary>
        /// Save needs a chosen feature, a key longer than 18 characters, and either the permanent
        /// option or a set expiry date. For example, a selected feature with a 24-character key and
        /// the dated option with an untouched picker gives true &amp;&amp; true &amp;&amp; (false
        /// || false) = false. When the result is true, the normal subtitle is restored, which
        /// replaces the red error text left by a failed save.
        /// </summary>
        private bool EnableApplyButton()
        {
            bool retVal = featureSelected && keyEntered && (permanentLicense || dateChanged);
            if (retVal)
            {
                Banner.SubtitleColor = SystemColors.ControlText;
                Banner.Subtitle = InstallerSupport.RM.GetString("IDS_LM_SUBTITLE_EDIT");
                Banner.Refresh();
            }

            return (retVal);
        }

        /// <summary>
        /// On success the page resets for another edit. On failure Save stays disabled until a
        /// control change re-enables it, and the banner shows the error in red. An exception inside
        /// IsNewLicenseValid will already have switched to the Finish page.
        /// </summary>
        private void ButtonApply_Click(object sender, EventArgs e)
        {
            if (IsNewLicenseValid())
            {
                InitializeControls();
            }
            else
            {
                buttonSave.Enabled = false;

                Banner.SubtitleColor = Color.Red;
                Banner.Subtitle = InstallerSupport.RM.GetString("IDS_LM_INVALIDLICENSEDATA");
                Banner.Refresh();

                // beep ...
                Console.Beep();
                Console.Beep();
            }
        }

        /// <summary>
        /// Queries WMI Win32_NetworkAdapterConfiguration and collects the MACAddress of each
        /// IP-enabled adapter, joined by "; ". When getAllAddresses is false, it stops at the first
        /// such adapter.
        /// </summary>
        private string GetEthernetMacAddress(bool getAllAddresses)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());
            StringBuilder buf = new StringBuilder("");

            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    try
                    {
                        // An adapter with a missing or non-boolean property throws here, and the
                        // inner catch skips it without ending the loop.
                        if ((bool)mo["IPEnabled"])
                        {
                            if (buf.Length > 0) { buf.Append("; "); }
                            buf.Append(mo["MACAddress"].ToString());
                            if (!getAllAddresses)
                                break;
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
            catch (Exception e)
            {
                LOG.WriteLine( "Exception: {0}", e.Message );
				LOG.WriteLine( "Stack trace: {0}", e.StackTrace );
                // If the query itself fails, any partial result is discarded and the method
                // returns an empty string.
                buf.Length = 0;
            }

            if (buf.Length > 0)
            {
                LOG.WriteLine("MAC Address found: {0}", buf.ToString());
                // Colons are removed, so AA:BB becomes AABB in the host ID.
                buf.Replace(":", "");
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
            return (buf.ToString());
        }

        #endregion

        #region Events

        /// <summary>
        /// Sets the Back and Finish buttons on every activation. When the edit page is disabled,
        /// the page is skipped by pressing the last wizard button again.
        /// </summary>
        private void LicenseMgrEdit_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);
            EnableAllWizardButtons(true);

            if (GD.ShowPageEditLicense)
            {
                InitializeControls();
            }
            else
            {
                LOG.WriteLine("***** Skipping LicenseMgrEdit");

                EnableAllWizardButtons(true);
                Cursor = Cursors.Default;
                PressButton(LastButtonPressed);
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Cancelling on this page never closes the wizard; it returns to the LicenseMgr page.
        /// </summary>
        private void LicenseMgrEdit_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            e.Cancel = true;
            SetActivePage("LicenseMgr");

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Back always leads to the LicenseMgr page, not to the previous page in order.
        /// </summary>
        private void LicenseMgrEdit_WizardBack(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            SetActivePage("LicenseMgr");

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Sets the banner title and the normal subtitle that EnableApplyButton later restores.
        /// </summary>
        private void LicenseMgrEdit_Load(object sender, EventArgs e)
        {
            Banner.Title = InstallerSupport.RM.GetString("IDS_LM_TITLE_EDIT");
            Banner.Subtitle = InstallerSupport.RM.GetString("IDS_LM_SUBTITLE_EDIT");
        }

        /// <summary>
        /// The LicenseMgr page is where the license is viewed, so this button only navigates there.
        /// </summary>
        private void ButtonView_Click(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            SetActivePage("LicenseMgr");

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        #endregion

        #region Windows Designer

        /// <summary>
        /// Disposes the designer components when disposing, then the base page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies their layout from resources, places them all inside
        /// groupBox1, and wires the control and page event handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LicenseMgrEdit));
            this.comboBox1 = new ComboBox();
            this.labelLicenseKey = new Label();
            this.licenseTextBox = new TextBox();
            this.dateTimePicker1 = new DateTimePicker();
            this.labelHostID = new Label();
            this.groupBox1 = new GroupBox();
            this.buttonSave = new Button();
            this.buttonView = new Button();
            this.radioButton2 = new RadioButton();
            this.radioButton1 = new RadioButton();
            this.labelExpireDate = new Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.ComboBox1_SelectedIndexChanged);
            // 
            // labelLicenseKey
            // 
            resources.ApplyResources(this.labelLicenseKey, "labelLicenseKey");
            this.labelLicenseKey.Name = "labelLicenseKey";
            // 
            // licenseTextBox
            // 
            resources.ApplyResources(this.licenseTextBox, "licenseTextBox");
            this.licenseTextBox.Name = "licenseTextBox";
            this.licenseTextBox.TextChanged += new System.EventHandler(this.LicenseTextBox_TextChanged);
            // 
            // dateTimePicker1
            // 
            resources.ApplyResources(this.dateTimePicker1, "dateTimePicker1");
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.ValueChanged += new System.EventHandler(this.DateTimePicker1_ValueChanged);
            // 
            // labelHostID
            // 
            resources.ApplyResources(this.labelHostID, "labelHostID");
            this.labelHostID.Name = "labelHostID";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonSave);
            this.groupBox1.Controls.Add(this.buttonView);
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Controls.Add(this.labelExpireDate);
            this.groupBox1.Controls.Add(this.comboBox1);
            this.groupBox1.Controls.Add(this.labelHostID);
            this.groupBox1.Controls.Add(this.dateTimePicker1);
            this.groupBox1.Controls.Add(this.labelLicenseKey);
            this.groupBox1.Controls.Add(this.licenseTextBox);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // buttonSave
            // 
            resources.ApplyResources(this.buttonSave, "buttonSave");
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.ButtonApply_Click);
            // 
            // buttonView
            // 
            resources.ApplyResources(this.buttonView, "buttonView");
            this.buttonView.Name = "buttonView";
            this.buttonView.UseVisualStyleBackColor = true;
            this.buttonView.Click += new System.EventHandler(this.ButtonView_Click);
            // 
            // radioButton2
            // 
            resources.ApplyResources(this.radioButton2, "radioButton2");
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.TabStop = true;
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // radioButton1
            // 
            resources.ApplyResources(this.radioButton1, "radioButton1");
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.TabStop = true;
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // labelExpireDate
            // 
            resources.ApplyResources(this.labelExpireDate, "labelExpireDate");
            this.labelExpireDate.Name = "labelExpireDate";
            // 
            // LicenseMgrEdit
            // 
            this.Controls.Add(this.groupBox1);
            this.Name = "LicenseMgrEdit";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.LicenseMgrEdit_QueryCancel);
            this.WizardBack += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.LicenseMgrEdit_WizardBack);
            this.Load += new System.EventHandler(this.LicenseMgrEdit_Load);
            this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.LicenseMgrEdit_WizardNext);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.LicenseMgrEdit_SetActive);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
