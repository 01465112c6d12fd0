/*
 * Runs the installer wizard's closing page. When the page is shown, it saves settings, logs
 * diagnostics and removes the staging area. It then sets the label, icon and read-only text box
 * from the shared status code (success, canceled or failure), adding any warnings the log
 * collected. When the user finishes or cancels from this page, an uninstall removes the stored
 * installation registry key, and a pending reboot starts a forced restart through the shutdown
 * command. The two handlers share state through the GlobalData and StatusCode singletons. A
 * canceled run clears RebootRequired on activation, so the later finish step skips the restart.
 */
using System;
using System.Resources;
using System.Text;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

using Obrefen.CalveLor.Installer.Support;
using Obrefen.CalveLor.Installer.Wizard;

namespace Obrefen.CalveLor.Installer
{
	/// <summary>
	/// The designer wires Finish_Finish to both QueryCancel and WizardFinish, and Finish_SetActive
	/// to SetActive, so finishing and canceling take the same path.
	/// </summary>
	public class Finish : WizardFullPage
	{
		private readonly InstallerLog LOG = Program.LOG;
		private readonly InstallerUtils IU = Program.IU;
		private readonly ResourceManager RM = Program.RM;
		private readonly GlobalData GD = GlobalData.Instance;
		private StatusCode SC = StatusCode.Instance;

		private System.Windows.Forms.Label label1;
        private RichTextBox richTextBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        private PictureBox pictureBox1;

		public Finish()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// The wait cursor is set on the page and on both child controls, so every part of the page
		/// shows busy while the registry and shutdown work runs.
		/// </summary>
		private void Finish_Finish(object sender, System.ComponentModel.CancelEventArgs e)
		{
			LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

			Cursor = Cursors.WaitCursor;
			label1.Cursor = Cursors.WaitCursor;
			richTextBox1.Cursor = Cursors.WaitCursor;

			if( GD.InstallationMode == GlobalData.InstallMode.Uninstall )
			{
				// Only a removal drops the stored installation key; other modes keep it.
				IU.RegistryDeleteSubKeyTree( InstallerUtils.HKey.LocalMachine, "Software\\Obrefen\\Documents On Demand\\CurrentVersion\\Installation");
			}

			if( GD.RebootRequired )
			{
				// On XP, unless the controller is in Restart mode, this message is shown and
				// dismissed before the restart is scheduled, since that restart is only 11 seconds
				// away.
				if( GD.OperatingSystem == GlobalData.OsProduct.XP &&
					GlobalData.Instance.ControllerMode != GlobalData.ControlMode.Restart )
				{
					MessageBox.Show( this, RM.GetString( "IDS_FINISH_REBOOT_LOGON" ), GD.ProductInstallerName,
						MessageBoxButtons.OK, MessageBoxIcon.Warning );
				}

                try
                {
                    Process shutdown = new Process();
                    StringBuilder cmdLine = new StringBuilder( "" );
                    // These are the Windows shutdown switches: -r restarts, -f forces running
                    // applications closed, -t 11 waits 11 seconds and -c shows a comment. The
                    // localized message is quoted so its spaces stay one argument, giving for
                    // example shutdown -r -f -t 11 -c "message".
                    cmdLine.AppendFormat( "-r -f -t 11 -c \"{0}\" ", RM.GetString("IDS_REBOOTMESSAGE"));

                    shutdown.StartInfo.FileName = "shutdown";
                    shutdown.StartInfo.Arguments = cmdLine.ToString();
                    // CreateNoWindow only takes effect when UseShellExecute is false.
                    shutdown.StartInfo.UseShellExecute = false;
                    shutdown.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    shutdown.StartInfo.CreateNoWindow = true;
                    LOG.WriteLine( "Shutdown command: {0} {1}", shutdown.StartInfo.FileName, shutdown.StartInfo.Arguments );
                    shutdown.Start();
                }
                catch
                {
                    // If the process cannot be started, the exception is swallowed and the user is
                    // asked to reboot by hand, so finishing still completes.
                    MessageBox.Show( this, RM.GetString( "IDS_REBOOTBYUSER" ), GD.ProductInstallerName,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning );
                    LOG.WriteLine( "INFO: Problem with shutdown command. Requested user reboot." );
                }
			}

			LOG.TraceExit( MethodInfo.GetCurrentMethod() );
		}

		private void Finish_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
		{
			LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

			// The buttons stay disabled while saving and cleanup run; the end of this method
			// re-enables Next and turns it into Finish.
			EnableAllWizardButtons( false );
			SetTopmostWindow( true );

            if (GlobalData.Instance.ControllerMode != GlobalData.ControlMode.Restart)
			{
				// Settings are written only for installs that were not canceled; an uninstall or a
				// canceled run saves nothing.
				if( (GD.InstallationMode != GlobalData.InstallMode.Uninstall) && (SC.Code != StatusCode.Canceled) )
				{
					// Save global data to XML
					GD.SaveToXml( LOG, IU );
				}

				// The diagnostic dumps are skipped on cancel and run for both success and failure.
				if( SC.Code != StatusCode.Canceled )
				{
					LOG.LogDriveInfo();
					LOG.LogEnvironmentVariables();
					LOG.RegistryDump();
					GD.DumpGlobalData( LOG );
				}

				if( Directory.Exists( GD.StagingArea ) ) // might have been canceled
				{
					IU.RemoveDirectoryTree( GD.StagingArea );
				}

				// After Clear, each SelectedText assignment inserts at the caret, which then moves
				// past the new text, so the assignments below append in order.
				richTextBox1.Clear();

				if( SC.Code == StatusCode.Success )
				{
					LOG.WriteLine("****************************************");
					LOG.WriteLine("***   Installation successful.");
					LOG.WriteLine("****************************************");

					// Magenta is the transparency key.
					Bitmap bmp = StatusCode.Instance.ImageList32.Images[(int)StatusCode.Icon.Ok] as Bitmap;
					bmp.MakeTransparent(Color.Magenta);
					pictureBox1.Image = bmp;

					if( GD.InstallationMode == GlobalData.InstallMode.Uninstall )
					{
						label1.Text = RM.GetString( "IDS_FINISH_REMOVE_SUCCESS" );
					}
					else
					{
						label1.Text = RM.GetString( "IDS_FINISH_SUCCESS" );
						// ShowWarnings writes the warnings into the box and returns true only if
						// there were any; then the label and icon switch from success to warning.
						if( ShowWarnings() ) 
						{
							label1.ForeColor = Color.Red;
							label1.Text = RM.GetString( "IDS_FINISH_WARNINGS" );
							label1.Refresh();

							bmp = StatusCode.Instance.ImageList32.Images[(int)StatusCode.Icon.Warning] as Bitmap;
							bmp.MakeTransparent(Color.Magenta);
							pictureBox1.Image = bmp;
						}
					}

					richTextBox1.Refresh();
				}
				else if( SC.Code == StatusCode.Canceled )
				{
					LOG.WriteLine("****************************************");
					LOG.WriteLine("***   Installation Canceled by user");
					LOG.WriteLine("****************************************");
					if( GD.InstallationMode == GlobalData.InstallMode.Uninstall )
					{
						label1.Text = RM.GetString( "IDS_FINISH_USEREXIT_REMOVE" );
						richTextBox1.SelectedText =	RM.GetString( "IDS_FINISH_USEREXIT_MESSAGE_REMOVE" ) + "\n\n";
						richTextBox1.SelectedText = StatusCode.Instance.Message;
					}
					else
					{
						label1.Text = RM.GetString( "IDS_FINISH_USEREXIT" );
						richTextBox1.SelectedText =	RM.GetString( "IDS_FINISH_USEREXIT_MESSAGE" ) + "\n\n";
						richTextBox1.SelectedText = StatusCode.Instance.Message;
					}
					richTextBox1.Refresh();
					// Clearing the flag means neither the reboot note below nor Finish_Finish
					// restarts the machine after a cancel.
					GD.RebootRequired = false;
				}
				else
				{
					LOG.WriteLine("****************************************");
					LOG.WriteLine("***   Installation failed: " + SC.Code);
					LOG.WriteLine("****************************************");

					Bitmap bmp = StatusCode.Instance.ImageList32.Images[(int)StatusCode.Icon.Error] as Bitmap;
					bmp.MakeTransparent(Color.Magenta);
					pictureBox1.Image = bmp;

					label1.ForeColor = Color.Red;
					label1.Text = RM.GetString( "IDS_FINISH_FAILURE" );
					label1.Refresh();
					richTextBox1.SelectedText =	RM.GetString( "IDS_FINISH_FAILURE_MESSAGE" ) + "\n\n";
					// Warnings are inserted between the failure message and the log location; the
					// return value is not needed, since the label already shows failure.
					ShowWarnings();
					richTextBox1.SelectedText = RM.GetString( "IDS_FINISH_FAILURE_LOG" ) + "  ";
					richTextBox1.SelectedText =	GD.LogsDirectory + "\n\n";
					richTextBox1.SelectedText = StatusCode.Instance.Message;
					richTextBox1.Refresh();
				}

				// This runs after the success or failure text, so the reboot note ends up last in
				// the box.
				if( GD.RebootRequired )
				{
					LOG.WriteLine("Reboot is required.");
					richTextBox1.SelectedText =	RM.GetString( "IDS_FINISH_REBOOT" ) + "\n";
					richTextBox1.Refresh();
				}
			}
			else
			{
				// In Restart mode the usual reporting is skipped; the page enables the buttons and
				// presses Cancel itself, so the wizard exits without waiting for the user.
				label1.Text = RM.GetString( "IDS_FINISH_REBOOT_INPROCESS" );
				richTextBox1.Clear();

				LOG.SeparatorLine();
				LOG.SeparatorLine();
				LOG.WriteLine("Exiting for Reboot - Restart");
				LOG.SeparatorLine();
				LOG.SeparatorLine();

				EnableAllWizardButtons( true );
				PressButton( WizardButtons.Cancel );
				richTextBox1.Refresh();
			}

			// The end time is taken here, on activation, not when the user later presses Finish.
			LOG.ProcessTimeEnd = DateTime.Now;
			EnableWizardButton( WizardButtons.Next, true );
			SetWizardButtons( WizardButtons.Finish );

			LOG.TraceExit( MethodInfo.GetCurrentMethod() );
		}

		/// <summary>
		/// If the list is null or empty, nothing is written and the result is false. With two
		/// warnings, it writes the header and the warnings file path, then each warning followed by
		/// a blank line.
		/// </summary>
		private bool ShowWarnings()
		{
			LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

			Collection<string> warnings = LOG.WarningsList;
			bool bWarnings = false;

			if( warnings != null && warnings.Count > 0 )
			{
				richTextBox1.SelectedText =	RM.GetString( "IDS_FINISH_WARNINGS_MESSAGE" ) + "  ";
				richTextBox1.SelectedText =	LOG.WarningsLogFilePath + "\n\n";
				foreach( string warning in warnings )
				{
					richTextBox1.SelectedText = warning + "\n\n";
				}
				bWarnings = true;
				richTextBox1.Refresh();
			}

			LOG.TraceExit( MethodInfo.GetCurrentMethod() );
			return( bWarnings );
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Finish));
            this.label1 = new System.Windows.Forms.Label();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.SystemColors.Window;
            this.label1.Name = "label1";
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.richTextBox1, "richTextBox1");
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // Finish
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.label1);
            resources.ApplyResources(this, "$this");
            this.Name = "Finish";
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.Finish_Finish);
            this.WizardFinish += new System.ComponentModel.CancelEventHandler(this.Finish_Finish);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.Finish_SetActive);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.richTextBox1, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
