/*
 * Shows the license text from Eula.rtf, stored beside the installer, in a read-only box with Next
 * relabelled to the agree text. It skips itself by replaying the last pressed button when
 * controller.ini's ShowEula key in the controller section holds anything but "true". Load fills
 * the box and message; a file that cannot be loaded records a failure code and jumps to Finish.
 * Custom button 1 prints the plain text: it copies the text into stringToPrint, and the PrintPage
 * handler consumes that field a page at a time. The Next and Back handlers restore the normal Next
 * label when the page is left.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;
using System.IO;
using System.Drawing.Printing;
using System.Drawing;
using System.Text;

namespace Obrefen.CalveLor.Installer
{
    public class Eula : WizardBannerPage
    {
        #region Members

        private IContainer components;
        private RichTextBox eulaTextBox;
        private Label eulaMessage;

        readonly InstallerLog LOG = Program.LOG;
        readonly InstallerUtils IU = Program.IU;
        readonly ResourceManager RM = Program.RM;

        /// <summary>
        /// Resolved once per page instance from the executing assembly's folder.
        /// </summary>
        private readonly String eulaFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Eula.rtf");

        private PrintDocument printDocument1 = new PrintDocument();
        /// <summary>
        /// Shared between the print button and PrintPage; each page removes the characters it
        /// printed.
        /// </summary>
        private string stringToPrint = string.Empty;

        #endregion

        #region Constructor

        public Eula()
        {
            InitializeComponent();
        }

        #endregion
        #region Events

        #region SetActive

        private void Eula_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Determine which buttons are valid.
            SetWizardButtons(WizardButtons.Cancel | WizardButtons.Help | WizardButtons.Next | WizardButtons.CustomButton1);
            EnableAllWizardButtons(true);

            // The default "true" shows the EULA when the file or key is missing, and the
            // case-insensitive test also accepts "TRUE". Any other value, such as "false" or "no",
            // skips the page.
            string showEulaSetting = IU.ReadPrivateProfileString("controller", "ShowEula", "true", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\controller.ini");
            if (showEulaSetting.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                SetWizardButtonLabel(WizardButtons.Next, RM.GetString("IDS_EULA_AGREE"));
            }
            else
            {
                LOG.WriteLine("***** Skipping EULA.");
                // Repeating the last button keeps the user's direction, so Back from the following
                // page also passes over this one.
                PressButton(LastButtonPressed);
            }
            
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Load

        private void Eula_Load(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Set the win7/vista banner on the page.
            Banner.Title = RM.GetString("IDS_EULA_TITLE");
            Banner.Subtitle = String.Empty;

            // Create the main message text.
            StringBuilder strbld = new StringBuilder();
            // The agree label fills the format string's {0} placeholder, so the message names the
            // same text shown on Next; any other placeholder index would make AppendFormat throw.
            strbld.AppendFormat(RM.GetString("IDS_EULA_MESSAGE"), RM.GetString("IDS_EULA_AGREE"));
            eulaMessage.Text = strbld.ToString();

            SetWizardButtonLabel(WizardButtons.CustomButton1, RM.GetString("IDS_BUTTON_PRINT"));
            // Load the eula info into the eulaTextBox.
            this.eulaTextBox.ReadOnly = true;
            try
            {
                // LoadFile throws when the file is missing or is not RTF, and the bare catch
                // handles every exception type.
                this.eulaTextBox.LoadFile(eulaFile, RichTextBoxStreamType.RichText);
            }
            catch
            {
                LOG.WriteLine("ERROR: Unable to load EULA file.");
                LOG.AddWarning(RM.GetString("IDS_EULA_FILEERROR"));
                StatusCode.Instance.Code = Constants.ERROR_INSTALL_FAILURE;
                EnableAllWizardButtons(true);
                Cursor = Cursors.Default;
                // The wizard leaves straight from Load, with the failure code already recorded.
                SetActivePage("Finish");
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region QueryCancel

        private void Eula_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // The user's answer from ConfirmCancelEvent decides whether the cancel request is
            // vetoed.
            e.Cancel = IU.ConfirmCancelEvent();
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }
        #endregion

        private void radioButtonDisagree_CheckedChanged(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            EnableWizardButton(WizardButtons.Next, false);

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void radioButtonAgree_CheckedChanged(object sender, EventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            EnableWizardButton(WizardButtons.Next, true);

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        private void Eula_WizardButton1(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Create dialog to print the EULA string contents.
            PrintDialog printpop = new PrintDialog();
            printpop.Document = printDocument1;
            
            // Show dialog.
            if (printpop.ShowDialog() == DialogResult.OK)
            {
                // Grab everything in the text box and put in stringToPrint for printDocument1_PrintPage to print.
                eulaTextBox.SelectAll(); 
                // SelectedText gives plain text without RTF formatting, which is all PrintPage
                // draws; the whole text stays selected in the box.
                stringToPrint = eulaTextBox.SelectedText; 

                // Print.
                printDocument1.DocumentName = "CalveLor EULA";
                // Removing first keeps a repeated print from attaching the handler twice; removing
                // a handler that is not attached does nothing.
                printDocument1.PrintPage -= new PrintPageEventHandler(this.printDocument1_PrintPage);
                printDocument1.PrintPage += new PrintPageEventHandler(this.printDocument1_PrintPage);
                try
                {
                    // Print raises PrintPage once per page; printer errors are only logged.
                    printDocument1.Print();
                }
                catch (Exception ex)
                {
                    LOG.WriteLine("Error printing EULA.");
                    LOG.WriteLine(ex.ToString());
                }
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        // The PrintPage event is raised for each page to be printed.
        // Args e handles the page. You can check the page settings with MarginBounds.
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                int charactersOnPage = 0;
                int linesPerPage = 0;

                // The lines per page (linesPerPage) and the 
                // number of characters per page (charactersOnPage) are calculated using 
                // the font, the height of a page, and the width of a page.
                Font normal = new Font(FontFamily.GenericSansSerif, 10);
                // Measures with the same font, rectangle and format used for drawing. For example,
                // with 12000 characters and 5000 fitting per page, pages one and two print 5000
                // each and page three prints the last 2000.
                e.Graphics.MeasureString(stringToPrint, normal, e.MarginBounds.Size, StringFormat.GenericTypographic, out charactersOnPage, out linesPerPage);

                // Continue printing the text, drawing text until we have no more text to print.
                e.Graphics.DrawString(stringToPrint, normal, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);

                // charactersOnPage is the number of characters that fit on a printed page. Trim printed text.
                stringToPrint = stringToPrint.Substring(charactersOnPage);

                // If string length = 0 then we are done printing the document.
                e.HasMorePages = stringToPrint.Length > 0;
            }
            catch { }
        }

        private void Eula_WizardNext(object sender, WizardPageEventArgs e)
        {
            // The Next button is shared by every page, so the agree label is replaced on the way
            // out.
            SetWizardButtonLabel(WizardButtons.Next, RM.GetString("IDS_BUTTON_NEXT"));
        }

        private void Eula_WizardBack(object sender, WizardPageEventArgs e)
        {
            SetWizardButtonLabel(WizardButtons.Next, RM.GetString("IDS_BUTTON_NEXT"));
        }
        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.eulaTextBox = new RichTextBox();
            this.eulaMessage = new Label();
            this.SuspendLayout();
            // 
            // eulaTextBox
            // 
            this.eulaTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.eulaTextBox.Location = new Point(15, 72);
            this.eulaTextBox.Name = "eulaTextBox";
            this.eulaTextBox.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.eulaTextBox.Size = new Size(470, 144);
            this.eulaTextBox.TabIndex = 3;
            this.eulaTextBox.Text = "";
            // 
            // eulaMessage
            // 
            this.eulaMessage.AutoSize = true;
            this.eulaMessage.Location = new Point(15, 227);
            this.eulaMessage.MaximumSize = new Size(470, 78);
            this.eulaMessage.MinimumSize = new Size(470, 78);
            this.eulaMessage.Name = "eulaMessage";
            this.eulaMessage.Size = new Size(470, 78);
            this.eulaMessage.TabIndex = 4;
            this.eulaMessage.Text = "EULA Message";
            // 
            // Eula
            // 
            this.Controls.Add(this.eulaMessage);
            this.Controls.Add(this.eulaTextBox);
            this.Name = "Eula";
            this.WizardButton1 += new EventHandler<WizardPageEventArgs>(this.Eula_WizardButton1);
            this.QueryCancel += new CancelEventHandler(this.Eula_QueryCancel);
            this.Load += new EventHandler(this.Eula_Load);
            this.SetActive += new CancelEventHandler(this.Eula_SetActive);
            this.WizardNext += new EventHandler<WizardPageEventArgs>(this.Eula_WizardNext);
            this.WizardBack += new EventHandler<WizardPageEventArgs>(this.Eula_WizardBack);
            this.Controls.SetChildIndex(this.eulaTextBox, 0);
            this.Controls.SetChildIndex(this.eulaMessage, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
