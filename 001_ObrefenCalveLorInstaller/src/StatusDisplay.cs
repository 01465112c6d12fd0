/*
 * Implements a wizard page that lists the status records held by StatusCode.Instance, three per
 * screen, each with an icon, a message and a recommended action. On activation the page sorts the
 * records and fills the three panels. Pressing Next while unseen records remain cancels navigation
 * and shows the next group, tracked through lastRecordShown. Any displayed record marked
 * ExitOnError sets a flag that turns the banner red, beeps, limits the buttons to Back, and on
 * Finish schedules removal of the temporary and staging directories. With no records the page
 * presses Next itself, and the developer-mode event clears the flag.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.IO;
using System.ServiceProcess;
using System.Management;
using Microsoft.Win32;

using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
	/// <summary>
	/// Summary description for StatusDisplay.
	/// </summary>
	public class StatusDisplay : WizardBannerPage
	{
		/// <summary>
		/// Shared program-wide helpers, cached once per page: the log, installer utilities,
		/// localized strings and global installation data.
		/// </summary>
		private readonly InstallerLog         LOG = Program.LOG;
		private readonly InstallerUtils       IU  = Program.IU;
		private readonly ResourceManager      RM  = Program.RM;
		private readonly GlobalData           GD  = GlobalData .Instance;

		/// <summary>
		/// Sticky flag: ShowInitializationMessages only ever sets it to true, and only
		/// StatusDisplay_EnableDeveloperMode clears it, so one fatal record blocks the rest of the
		/// session.
		/// </summary>
		private bool unrecoverableErrorOccured = false;
		/// <summary>
		/// Index of the last record drawn on screen; StatusDisplay_WizardNext starts the next group
		/// one past it.
		/// </summary>
		private int lastRecordShown            = 0;


		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pictureBox0;
		private System.Windows.Forms.Label message0;
		private System.Windows.Forms.Label action0;
		private System.Windows.Forms.Label actionMessage0;
		private System.Windows.Forms.Panel panel0;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label actionMessage1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label action1;
		private System.Windows.Forms.Label message1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label actionMessage2;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Label action2;
		private System.Windows.Forms.Label message2;

        /// <summary>
        /// Constructor 
        /// </summary>
		public StatusDisplay()
		{	
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


        /// <summary>
        /// Runs each time the page becomes active; the wait cursor set here is restored on both
        /// branches before returning.
        /// </summary>
        private void StatusDisplay_SetActive(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter(MethodBase.GetCurrentMethod());

            // Setup the Banner
            Banner.SubtitleColor = System.Drawing.SystemColors.ControlText;
            // Resets the subtitle and its colour, which an earlier pass may have turned red.
            Banner.Subtitle = RM.GetString("IDS_INIT_STATUS_WARNING");
            Banner.Refresh();

            SetWizardButtons( WizardButtons.Cancel | WizardButtons.Next ) ;
            this.Cursor = Cursors.WaitCursor;

            // Show the initialization Results
            if( StatusCode.Instance.StatusRecords.Count > 0 )
            {
                // Show the records
                StatusCode.Instance.SortRecords() ;
                // Always starts from the first record, so re-entering the page redisplays from the
                // top.
                ShowInitializationMessages( 0 ) ;

                // Done showing the records - If there was an unrecoverable error don't allow them to proceed.
                if( unrecoverableErrorOccured && StatusCode.Instance.StatusRecords.Count < 4 )
                {
                    // The Back-only restriction applies only when the count is under four. With
                    // four or more records Next stays available so StatusDisplay_WizardNext can
                    // page through the rest.
                    SetWizardButtons( WizardButtons.Back );
                }
            }
            else
            {
                // No status so show NEXT immediately.
                LOG.WriteLine( "***** Skipping StatusDisplay" );
                // Empty list: the buttons are enabled and the cursor restored before Next is
                // pressed programmatically, so the user never sees this page.
                EnableAllWizardButtons( true );
                this.Cursor = Cursors.Default;
                PressButton( WizardButtons.Next ) ;
            }

            // Restores the cursor for the branch that displayed records.
            this.Cursor = Cursors.Default;
            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The Engine validated current machine, found missing requirements, and generated custom error messages.
        /// Read those error messages and show them in the GUI.
        /// </summary>
        private void ShowInitializationMessages( int indx )
        {
            // Fills panel0 from record indx and panel1/panel2 from indx+1 and indx+2, hiding any
            // panel past the end. Example with 5 records: indx 0 shows 0–2 (lastRecordShown = 2);
            // indx 3 shows 3–4, hides panel2, and sets lastRecordShown = 4. panel0 is never
            // hidden, so a call with indx beyond the list leaves its previous contents.
            LOG.TraceEnter( MethodBase.GetCurrentMethod() );

            // Show first message
            if( StatusCode.Instance.StatusRecords.Count > indx )
            {
                // IconId is cast to int and used as an index into the 32-pixel image list; magenta
                // pixels are then made transparent before the bitmap is assigned.
                System.Drawing.Bitmap bitmap = StatusCode.Instance.ImageList32.Images[ (int) StatusCode.Instance.StatusRecords[ indx ].IconId] as System.Drawing.Bitmap ;
                bitmap.MakeTransparent( System.Drawing.Color.Magenta ) ;
                pictureBox0.Image = bitmap ;
        
                message0.Text = StatusCode.Instance.StatusRecords[indx].Message ;
                action0.Text = RM.GetString( "IDS_INIT_ACTION" );
                actionMessage0.Text = StatusCode.Instance.StatusRecords[ indx ].ActionMessage ;
                StatusCode.StatusRecord sr = StatusCode.Instance.StatusRecords[indx] ;
                // Any one record with ExitOnError marks the whole session as unrecoverable.
                if( sr.ExitOnError )
                {
                    unrecoverableErrorOccured = true ;
                }
                // Updated after every drawn record, so it ends at the highest index shown.
                lastRecordShown = indx ;
                LOG.WriteLine(StatusCode.Instance.StatusRecords[indx].Message);
            }

            // Show second message
            if( StatusCode.Instance.StatusRecords.Count > (indx + 1) )
            {
                // Visibility is set on every call because an earlier group may have hidden this
                // panel.
                panel1.Visible = true;
                System.Drawing.Bitmap bitmap = StatusCode.Instance.ImageList32.Images[ (int) StatusCode.Instance.StatusRecords[ indx + 1 ].IconId] as System.Drawing.Bitmap  ;
                bitmap.MakeTransparent( System.Drawing.Color.Magenta );
                pictureBox1.Image = bitmap ;
        
                message1.Text = StatusCode.Instance.StatusRecords[indx+1].Message;
                action1.Text  = RM.GetString( "IDS_INIT_ACTION" );
                actionMessage1.Text = StatusCode.Instance.StatusRecords[ indx + 1 ].ActionMessage;
                StatusCode.StatusRecord sr = StatusCode.Instance.StatusRecords[indx + 1];
                if (sr.ExitOnError)
                {
                    unrecoverableErrorOccured = true;
                }
                lastRecordShown = indx + 1;
                LOG.WriteLine(StatusCode.Instance.StatusRecords[indx + 1].Message);
            }
            else
            {
                panel1.Visible = false;
            }

            // Show third message
            if( StatusCode.Instance.StatusRecords.Count > (indx + 2) )
            {
                panel2.Visible = true;
                System.Drawing.Bitmap bitmap = StatusCode.Instance.ImageList32.Images[ (int) StatusCode.Instance.StatusRecords[ indx + 2].IconId] as System.Drawing.Bitmap ;
                bitmap.MakeTransparent( System.Drawing.Color.Magenta ) ;
                pictureBox2.Image = bitmap ;
        
                message2.Text = StatusCode.Instance.StatusRecords[indx+2].Message;
                action2.Text  = RM.GetString( "IDS_INIT_ACTION" );
                actionMessage2.Text = StatusCode.Instance.StatusRecords[indx+2].ActionMessage;
                StatusCode.StatusRecord sr = StatusCode.Instance.StatusRecords[indx + 2];
                if (sr.ExitOnError)
                {
                    unrecoverableErrorOccured = true;
                }
                lastRecordShown = indx + 2;
                LOG.WriteLine(StatusCode.Instance.StatusRecords[indx + 2].Message);
            }
            else
            {
                panel2.Visible = false;
            }

            // Provide instructions on what to do
            if( unrecoverableErrorOccured )
            {
                // This block also runs on later pages while the flag remains set from an earlier
                // page.
                LOG.WriteLine( "Unrecoverable error was detected." ) ;

                Banner.SubtitleColor = System.Drawing.Color.Red;
                Banner.Subtitle = RM.GetString("IDS_INIT_STATUS_ERROR");
                Banner.Refresh();
                
                // Provide audio description of the valiation errors
                System.Console.Beep() ;
                System.Console.Beep() ;
            }

            LOG.TraceExit( MethodBase.GetCurrentMethod() );
        }


        /// <summary>
        /// If records remain beyond lastRecordShown, setting e.Cancel keeps the wizard on this page
        /// and the next group is shown. Once every record has been shown, the event passes through
        /// and navigation proceeds.
        /// </summary>
        private void StatusDisplay_WizardNext(object sender, WizardPageEventArgs e)
        {
            LOG.TraceEnter( MethodBase.GetCurrentMethod() );

            if( StatusCode.Instance.StatusRecords.Count > (lastRecordShown + 1) )
            {
                e.Cancel = true;
                ShowInitializationMessages( lastRecordShown + 1 );

                // Done showing the records - If there was an unrecoverable error don't allow them to proceed.
                if( unrecoverableErrorOccured )
                {
                    // Unlike in StatusDisplay_SetActive, there is no record-count condition here.
                    SetWizardButtons( WizardButtons.Back );
                }
            }
       
            LOG.TraceExit( MethodBase.GetCurrentMethod() );
        }

        private void StatusDisplay_QueryCancel(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter( MethodBase.GetCurrentMethod() );
        
            // The value returned by ConfirmCancelEvent becomes e.Cancel, so a true result keeps
            // the wizard open.
            e.Cancel = IU.ConfirmCancelEvent();
    
            LOG.TraceExit( MethodBase.GetCurrentMethod() );
        }

        /// <summary>
        /// Cleanup runs only when the flag is still set and the temp directory still exists. After
        /// a developer override, or when the directory is already gone, nothing is removed.
        /// </summary>
        private void StatusDisplay_WizardFinish(object sender, CancelEventArgs e)
        {
            LOG.TraceEnter( MethodBase.GetCurrentMethod() );

            if( unrecoverableErrorOccured && Directory.Exists( GD.InstallationTempDirectory ) )
            {
                // If the installation fails, spawn another script process to delete the installation directory
                // when it is safe to do so.  This one we cannot wait around for.
                LOG.WriteLine("Removing temp directory with time delay.");
                // Deletes the temp directories now, then schedules delayed removal of the
                // installation temp directory and the staging area.
                IU.DeleteTempDirectories();
                IU.RemoveDirectoryTimeDelayed( GD.InstallationTempDirectory ) ;
                IU.RemoveDirectoryTimeDelayed( GD.StagingArea ) ;
            }

            LOG.TraceExit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Sets the initial title and subtitle. StatusDisplay_SetActive sets the subtitle again on
        /// each activation.
        /// </summary>
        private void StatusDisplay_Load(object sender, System.EventArgs e)
        {
            this.Banner.Title = RM.GetString( "IDS_INIT_STATUS_TITLE" );
            this.Banner.Subtitle = RM.GetString( "IDS_INIT_STATUS_WARNING" );
        }

        /// <summary>
        /// Re-enables Cancel and Next, warns the user, logs the override, and clears the error
        /// flag. Later groups that include an ExitOnError record set the flag again.
        /// </summary>
        private void StatusDisplay_EnableDeveloperMode(object sender, WizardEnableEventArgs e)
        {
            SetWizardButtons( WizardButtons.Cancel | WizardButtons.Next );
            EnableAllWizardButtons( true );

            MessageBox.Show( this, "Error Condition Being Ignored. Proceed at your own risk. This is not a supported Installation.", GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
            LOG.WriteLine( "Developer Override: Error Condition Being Ignored. Proceed at your own risk. This is not a supported Installation." ) ;
            unrecoverableErrorOccured = false ;
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Releases designer components only on explicit disposal, not during finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox0 = new System.Windows.Forms.PictureBox();
			this.message0 = new System.Windows.Forms.Label();
			this.action0 = new System.Windows.Forms.Label();
			this.actionMessage0 = new System.Windows.Forms.Label();
			this.panel0 = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.actionMessage1 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.action1 = new System.Windows.Forms.Label();
			this.message1 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.actionMessage2 = new System.Windows.Forms.Label();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.action2 = new System.Windows.Forms.Label();
			this.message2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox0)).BeginInit();
			this.panel0.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox0
			// 
			this.pictureBox0.Location = new System.Drawing.Point(0, 0);
			this.pictureBox0.Name = "pictureBox0";
			this.pictureBox0.Size = new System.Drawing.Size(32, 32);
			this.pictureBox0.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox0.TabIndex = 1;
			this.pictureBox0.TabStop = false;
			// 
			// message0
			// 
			this.message0.Location = new System.Drawing.Point(41, 0);
			this.message0.Name = "message0";
			this.message0.Size = new System.Drawing.Size(419, 32);
			this.message0.TabIndex = 2;
			this.message0.Text = "message0";
			this.message0.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// action0
			// 
			this.action0.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.action0.Location = new System.Drawing.Point(41, 35);
			this.action0.Name = "action0";
			this.action0.Size = new System.Drawing.Size(75, 23);
			this.action0.TabIndex = 3;
			this.action0.Text = "action0abc";
			// 
			// actionMessage0
			// 
			this.actionMessage0.Location = new System.Drawing.Point(122, 35);
			this.actionMessage0.Name = "actionMessage0";
			this.actionMessage0.Size = new System.Drawing.Size(338, 42);
			this.actionMessage0.TabIndex = 4;
			this.actionMessage0.Text = "actionMessage0";
			// 
			// panel0
			// 
			this.panel0.Controls.Add(this.actionMessage0);
			this.panel0.Controls.Add(this.pictureBox0);
			this.panel0.Controls.Add(this.action0);
			this.panel0.Controls.Add(this.message0);
			this.panel0.Location = new System.Drawing.Point(20, 64);
			this.panel0.Name = "panel0";
			this.panel0.Size = new System.Drawing.Size(460, 80);
			this.panel0.TabIndex = 6;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.actionMessage1);
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Controls.Add(this.action1);
			this.panel1.Controls.Add(this.message1);
			this.panel1.Location = new System.Drawing.Point(20, 148);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(460, 80);
			this.panel1.TabIndex = 7;
			// 
			// actionMessage1
			// 
			this.actionMessage1.Location = new System.Drawing.Point(122, 35);
			this.actionMessage1.Name = "actionMessage1";
			this.actionMessage1.Size = new System.Drawing.Size(338, 42);
			this.actionMessage1.TabIndex = 4;
			this.actionMessage1.Text = "actionMessage1";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// action1
			// 
			this.action1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.action1.Location = new System.Drawing.Point(41, 35);
			this.action1.Name = "action1";
			this.action1.Size = new System.Drawing.Size(75, 23);
			this.action1.TabIndex = 3;
			this.action1.Text = "action1";
			// 
			// message1
			// 
			this.message1.Location = new System.Drawing.Point(41, 0);
			this.message1.Name = "message1";
			this.message1.Size = new System.Drawing.Size(419, 32);
			this.message1.TabIndex = 2;
			this.message1.Text = "message1";
			this.message1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.actionMessage2);
			this.panel2.Controls.Add(this.pictureBox2);
			this.panel2.Controls.Add(this.action2);
			this.panel2.Controls.Add(this.message2);
			this.panel2.Location = new System.Drawing.Point(20, 232);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(460, 80);
			this.panel2.TabIndex = 8;
			// 
			// actionMessage2
			// 
			this.actionMessage2.Location = new System.Drawing.Point(122, 35);
			this.actionMessage2.Name = "actionMessage2";
			this.actionMessage2.Size = new System.Drawing.Size(338, 42);
			this.actionMessage2.TabIndex = 4;
			this.actionMessage2.Text = "actionMessage2";
			// 
			// pictureBox2
			// 
			this.pictureBox2.Location = new System.Drawing.Point(0, 0);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(32, 32);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox2.TabIndex = 1;
			this.pictureBox2.TabStop = false;
			// 
			// action2
			// 
			this.action2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.action2.Location = new System.Drawing.Point(41, 35);
			this.action2.Name = "action2";
			this.action2.Size = new System.Drawing.Size(75, 23);
			this.action2.TabIndex = 3;
			this.action2.Text = "action2";
			// 
			// message2
			// 
			this.message2.Location = new System.Drawing.Point(41, 0);
			this.message2.Name = "message2";
			this.message2.Size = new System.Drawing.Size(419, 32);
			this.message2.TabIndex = 2;
			this.message2.Text = "message2";
			this.message2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// StatusDisplay
			// 
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel0);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "StatusDisplay";
			this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.StatusDisplay_QueryCancel);
			this.Load += new System.EventHandler(this.StatusDisplay_Load);
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.StatusDisplay_SetActive);
			this.EnableDeveloperMode += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardEnableEventArgs>(this.StatusDisplay_EnableDeveloperMode);
			this.WizardNext += new System.EventHandler<Obrefen.CalveLor.Installer.Wizard.WizardPageEventArgs>(this.StatusDisplay_WizardNext);
			this.WizardFinish += new System.ComponentModel.CancelEventHandler(this.StatusDisplay_WizardFinish);
			this.Controls.SetChildIndex(this.panel0, 0);
			this.Controls.SetChildIndex(this.panel1, 0);
			this.Controls.SetChildIndex(this.panel2, 0);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox0)).EndInit();
			this.panel0.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

	}
}
