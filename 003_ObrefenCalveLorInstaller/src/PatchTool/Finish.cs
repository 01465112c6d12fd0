using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.PatchTool.Properties;
using Obrefen.CalveLor.Installer.Support;

namespace Obrefen.CalveLor.Installer.PatchTool {
    /// <summary>
    /// This is the final page of the path tool. It controls the content of the final system reboot.
    /// Depending the on successful fullfillment of the Patch operation a custom text is displayed.
    /// 
    /// Upon "Finish" it will check a set value signaling the RebootRequired - and if true it will schedule
    /// a system shut down.
    /// </summary>
    public partial class Finish : Wizard.WizardFullPage {
        internal InstallerLog LOG = Program.Log;
	internal InstallerUtils IU = Program.IU;
	internal GlobalData GD = GlobalData.Instance;

	public Finish() {
	    InitializeComponent();
	} // End.. Finish ...

	private void Finish_SetActive(object sender, CancelEventArgs e) {
	    LOG.TraceEnter(MethodInfo.GetCurrentMethod());

	    // We know this is the last thing in the sequence, so switch our Cancel button
	    // back to Close. Also, even though the 'finish' action has not yet occurred, the
	    // process has completed and the user should have no options to make decisions.
	    // This UI was designed to start and then progress the end of the wizard.
	    SetWizardButtons(Wizard.WizardButtons.Cancel);
	    // Buttons stay disabled while the page is filled in and are enabled again at the end of
	    // this method.
	    EnableAllWizardButtons(false);
	    richTextBox1.Clear();

	    // Code 0 counts as success and 1610 as a user cancel; any other code falls to the failure
	    // branch.
	    if (StatusCode.Instance.Code == StatusCode.Success) {

		LOG.WriteLine("****************************************");
		LOG.WriteLine("***   Patch Successful.");
		LOG.WriteLine("****************************************");

		Bitmap bm = StatusCode.Instance.ImageList32.Images[(int)StatusCode.Icon.Ok] as Bitmap;
		bm.MakeTransparent(Color.Magenta);
		pictureBox1.Image = bm;

		label1.Text = Resources.IDS_FINISH_PATCH_SUCCESS;

		if (ShowWarnings()) {
		    bm = StatusCode.Instance.ImageList32.Images[(int)StatusCode.Icon.Warning] as Bitmap;
		    bm.MakeTransparent(Color.Magenta);
		    pictureBox1.Image = bm;
		    label1.ForeColor = Color.Red;
		    label1.Text = Resources.IDS_FINISH_WARNINGS;
		    // SelectedText inserts at the caret, so this lands after the warnings ShowWarnings
		    // just wrote, separated by a blank line.
		    richTextBox1.SelectedText = "\n\n" + Resources.IDS_FINISH_REBOOTMESSAGE;
		}
		else {
		    richTextBox1.SelectedText = Resources.IDS_FINISH_REBOOTMESSAGE;
		}

		label1.Refresh();
		richTextBox1.Refresh();

		// RebootRequired is set before SaveToXml so the saved state records that a restart is
		// pending.
		GD.RebootRequired = true;
		GD.SaveToXml(LOG, IU);

	    }
	    else if (StatusCode.Instance.Code == StatusCode.Canceled) {
		LOG.WriteLine("****************************************");
		LOG.WriteLine("***   Patch Canceled by user");
		LOG.WriteLine("****************************************");

		Bitmap bm = StatusCode.Instance.ImageList32.Images[(int)StatusCode.Icon.Info] as Bitmap;
		bm.MakeTransparent(Color.Magenta);
		pictureBox1.Image = bm;

		label1.Text = Resources.IDS_FINISH_PATCH_CANCELLED;
		richTextBox1.SelectedText = Resources.IDS_FINISH_CANCEL;
	    }
	    else {
		LOG.WriteLine("****************************************");
		LOG.WriteLine("***   Patch failed");
		LOG.WriteLine("****************************************");

		Bitmap bm = StatusCode.Instance.ImageList32.Images[(int)StatusCode.Icon.Error] as Bitmap;
		bm.MakeTransparent(Color.Magenta);
		pictureBox1.Image = bm;

		label1.ForeColor = Color.Red;
		
		label1.Text = Resources.IDS_FINISH_PATCH_FAILED;
		// Warnings come first here, then the failure text, then the reboot message, because each
		// insert follows the last.
		ShowWarnings();
		richTextBox1.SelectedText = "\n\n" + Resources.IDS_FINISH_FAILURE;
		richTextBox1.SelectedText = "\n\n" + Resources.IDS_FINISH_REBOOTMESSAGE;
		GD.RebootRequired = true;
	    }

	    label1.Refresh();
	    richTextBox1.Refresh();

            GD.DumpGlobalData(LOG);

	    LOG.TraceExit(MethodBase.GetCurrentMethod());
	    EnableAllWizardButtons(true);
	} // End... Finish_SetActive ...


	private void Finish_WizardFinish(object sender, CancelEventArgs e) {
	    LOG.TraceEnter(MethodInfo.GetCurrentMethod());

	    if (GD.RebootRequired) {
		// This command requests a reboot in 11 seconds. We use Process.Start() so that it continues
		// to run and reboots even after we exit.

		try {
		    Process p = new Process();

		    StringBuilder args = new StringBuilder("");
                    // Restart after an 11-second delay, with the resource text as the shutdown
                    // comment.
                    args.AppendFormat("-r -t 11 -c \"{0}\" ", Resources.IDS_REBOOTMESSAGE);

                    p.StartInfo.FileName = "shutdown";
		    p.StartInfo.Arguments = args.ToString();
		    // Starts the shutdown program directly rather than through the shell.
		    p.StartInfo.UseShellExecute = false;

		    LOG.WriteLine("Shutdown command: {0} {1}", p.StartInfo.FileName, p.StartInfo.Arguments);
		    p.Start();
		}
		catch (Exception ex) {
		    MessageBox.Show(this, Resources.IDS_REBOOTBYUSER,
			GD.ProductInstallerName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		    LOG.WriteLine("INFO: Problem with shutdown command. Requested user reboot.");
		    LOG.WriteLine(ex.Message);
		}
	    }

	    LOG.TraceExit(MethodInfo.GetCurrentMethod());
	} // End... Finish_WizardFinish ...


	///<summary>Show the warnings gathered from the log</summary>
	///<returns>True if there were any warnings</returns>
	private Boolean ShowWarnings() {
	    LOG.TraceEnter(MethodInfo.GetCurrentMethod());
	    Collection<string> warningsList = LOG.WarningsList;
	    Boolean areWarnings = false;
	    // A null or empty list writes nothing and returns false.
	    if (warningsList != null && warningsList.Count > 0) {
		richTextBox1.SelectedText = Resources.IDS_FINISH_WARNINGS_MESSAGE + "  ";
		richTextBox1.SelectedText = LOG.WarningsLogFilePath + "\n\n";
		foreach (string warning in warningsList) {
		    richTextBox1.SelectedText = warning + "\n\n";
		}
		areWarnings = true;
		richTextBox1.Refresh();

	    }
	    LOG.TraceExit(MethodInfo.GetCurrentMethod());
	    return areWarnings;
	} // End... ShowWarnings ...


	/// <summary>
	/// Calls to this method are compiled out unless DEBUG is defined; it waits two seconds and then
	/// aborts the pending shutdown.
	/// </summary>
	[Conditional("DEBUG")]
	private void CancelShutdown() {
	    // For debugging; we'll cancel the request to shutdown.
	    System.Threading.Thread.Sleep(2000);
	    IU.RunCommand("shutdown", "/a");
	} // End... CancelShutdown ...
  }
} // End namespace...
