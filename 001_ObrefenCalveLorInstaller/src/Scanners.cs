/*
 * Lets the user choose a scanner model and a colour or black-and-white mode, and stores the choice
 * in GlobalData when Next is pressed. Load sets defaults and then overwrites them with the
 * previously stored selection. The model buttons' CheckedChanged handlers set which mode buttons
 * are enabled and checked, based on the model and the cached colour-scanning licence. Only
 * MakeReady configurations stop on this page; for others SetActive forces no scanner and passes
 * straight through. The mode is kept as the string "1" or "0", which the summary page reads back.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using Obrefen.CalveLor.Installer.Support;

namespace Obrefen.CalveLor.Installer
{
    public partial class Scanners : Wizard.WizardBannerPage
    {
        private FlexNetSupport FLEX;
        /// <summary>
        /// Cached licence result read by the FireStar112 handler; false until Load or SetActive
        /// sets it.
        /// </summary>
        private bool ColorScanningLicensed = false;


        private readonly InstallerLog LOG = Program.LOG;
        private readonly InstallerUtils IU = Program.IU;
        private readonly ResourceManager RM = Program.RM;
        private readonly GlobalData GD = GlobalData.Instance;


        public Scanners()
        {
            InitializeComponent();

            FLEX = new FlexNetSupport(LOG, IU);
        }

        private void Scanners_Load(object sender, EventArgs e)
        {
            Banner.Title = RM.GetString("IDS_SCANNER_TITLE");
            Banner.Subtitle = RM.GetString("IDS_SCANNER_SUBTITLE");

            // Default State
            firestar112RadioButton.Checked = false;
            // Setting a radio button true unchecks its siblings in the same group box and runs its
            // own CheckedChanged handler.
            firestar16RadioButton.Checked = true;
            noScannerRadioButton.Checked = false;

            colorRadioButton.Enabled = true;
            colorRadioButton.Checked = true;
            blackWhiteRadioButton.Enabled = false;
            blackWhiteRadioButton.Checked = false;
          
            // Labels
            scannerTypeGroupBox.Text = RM.GetString("IDS_SCANNER_GROUPBOX1");
            firestar112RadioButton.Text = RM.GetString("IDS_SCANNER_FIRESTAR112");
            firestar16RadioButton.Text = RM.GetString("IDS_SCANNER_FIRESTAR16");
            noScannerRadioButton.Text = RM.GetString("IDS_SCANNER_NONE");
     
            ScanningTypeGroupBox.Text = RM.GetString("IDS_SCANNER_GROUPBOX2");
            colorRadioButton.Text = RM.GetString("IDS_SCANNER_COLOR");
            blackWhiteRadioButton.Text = RM.GetString("IDS_SCANNER_BW");
    
            // Must run before LoadPreviousScanners, because checking FireStar112 there runs a
            // handler that reads this flag.
            ColorScanningLicensed = FLEX.IsLicenseValid("ColorScanningXX");

            LoadPreviousScanners();
        }

        private void LoadPreviousScanners()
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // Overwrite defaults
            GD.LoadPreviousScannerSelection(LOG);

            // The mode is set before the model. Checking a model button that was not already
            // checked then runs its handler, which resets the mode buttons for that model.
            if (GD.ScannerSelection.color.Equals("1"))
            {
                colorRadioButton.Checked = true;
            }
            else
            {
                blackWhiteRadioButton.Checked = true;
            }

            switch (GD.ScannerSelection.Type)
            {
                case GlobalData.ScannerType.FireStar112:
                    firestar112RadioButton.Checked = true;
                    break;
                case GlobalData.ScannerType.FireStar16:
                    firestar16RadioButton.Checked = true;
                    break;
                default:
                    noScannerRadioButton.Checked = true;
                    break;
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }


        /// <summary>
        /// Colour is offered only with the licence; black and white is always enabled, and exactly
        /// one of the two ends up checked. Without the licence, colour is disabled and unchecked,
        /// and black and white is checked.
        /// </summary>
        private void firestar112RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (firestar112RadioButton.Checked == true)
            {
                colorRadioButton.Enabled = ColorScanningLicensed;
                colorRadioButton.Checked = ColorScanningLicensed;
                blackWhiteRadioButton.Enabled = true;
                blackWhiteRadioButton.Checked = !ColorScanningLicensed;
            }
        }

        /// <summary>
        /// This model only allows colour: colour is forced on and black and white is disabled.
        /// </summary>
        private void firestar16RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (firestar16RadioButton.Checked == true)
            {
                colorRadioButton.Enabled = true;
                colorRadioButton.Checked = true;
                blackWhiteRadioButton.Enabled = false;
                blackWhiteRadioButton.Checked = false;
            }
        }

        /// <summary>
        /// Both mode buttons end up disabled and unchecked, so WizardNext keeps its default colour
        /// value.
        /// </summary>
        private void noScannerRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (noScannerRadioButton.Checked == true)
            {
                colorRadioButton.Enabled = false;
                colorRadioButton.Checked = false;
                blackWhiteRadioButton.Enabled = false;
                blackWhiteRadioButton.Checked = false;
            }
        }


        private void Scanners_WizardNext(object sender, Wizard.WizardPageEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());

            // With no type button checked, the type stays None. The colour stays "1" for no
            // scanner. "0" is stored only for a scanner set to black and white.
            GlobalData.ScannerType type = GlobalData.ScannerType.None;
            String color = "1";

            if (firestar112RadioButton.Checked == true)
            {
                type = GlobalData.ScannerType.FireStar112;
            }
            else if (firestar16RadioButton.Checked == true)
            {
                type = GlobalData.ScannerType.FireStar16;
            }

            // For example, FireStar112 without the licence has black and white checked, so "0" is
            // stored.
            if (noScannerRadioButton.Checked == false)
            {
                if (colorRadioButton.Checked == true)
                    color = "1";
                else
                    color = "0";
            }

            // Replaces the selection loaded by LoadPreviousScannerSelection with the current
            // choice.
            GD.ScannerSelection = new GlobalData.ScannerInfo(type, color);

            LOG.WriteLine("Scanner Selection: " + GD.ScannerSelection.ToString());
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void Scanners_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            // Whether the cancel is blocked is decided entirely by what ConfirmCancelEvent
            // returns.
            e.Cancel = IU.ConfirmCancelEvent();
            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void Scanners_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(System.Reflection.MethodBase.GetCurrentMethod());
            SetWizardButtons(Wizard.WizardButtons.Cancel | Wizard.WizardButtons.Back | Wizard.WizardButtons.Next);

            if (GD.IsAMakeReadyConfig)
            {
                // The licence is read again each time the page is shown, so the FireStar112
                // handler sees the current result.
                ColorScanningLicensed = FLEX.IsLicenseValid("ColorScanningXX");
                noScannerRadioButton.Enabled = true;
            }
            else
            {
               
                // Other configurations skip this page. No scanner is forced so the selection
                // records None. Buttons and cursor are restored because the page just left may
                // have disabled them and set a wait cursor. Pressing the last button again moves
                // on in the same direction.
                LOG.WriteLine("***** Skipping Scanner Selection");
                noScannerRadioButton.Checked = true;
                EnableAllWizardButtons(true);
                this.Cursor = Cursors.Default;

                PressButton(LastButtonPressed);
               
                
            }

            LOG.TraceExit(System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
