using System.Drawing;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// A page that runs work and shows its progress: under the banner a status line, a detail
    /// line, a progress bar and an animation. The subclasses add no controls of their own. The
    /// status, progress and message box members are called from BackgroundWorker threads, so they
    /// pass to the UI thread when needed (BeginInvoke keeps their order).
    /// </summary>
    public class WizardConfigurePage : WizardBannerPage
    {
        private readonly Label statusLabel;
        private readonly Label statusDetailLabel;
        private readonly ProgressBar workProgressBar;
        private readonly PictureBox animationPictureBox;

        private delegate void TextDelegate(string text);
        private delegate void MaximumDelegate(int maximum);
        private delegate void ImageDelegate(Image image);
        private delegate DialogResult MessageBoxDelegate(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);

        public WizardConfigurePage()
        {
            statusLabel = new Label();
            statusLabel.Location = new Point(20, 76);
            statusLabel.Size = new Size(460, 20);
            statusLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            statusDetailLabel = new Label();
            statusDetailLabel.Location = new Point(20, 100);
            statusDetailLabel.Size = new Size(460, 40);
            statusDetailLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            workProgressBar = new ProgressBar();
            workProgressBar.Location = new Point(20, 148);
            workProgressBar.Size = new Size(460, 20);
            workProgressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            workProgressBar.Step = 1;

            animationPictureBox = new PictureBox();
            animationPictureBox.Location = new Point(20, 180);
            animationPictureBox.Size = new Size(460, 120);
            animationPictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            animationPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;

            Controls.Add(statusLabel);
            Controls.Add(statusDetailLabel);
            Controls.Add(workProgressBar);
            Controls.Add(animationPictureBox);
        }

        /// <summary>
        /// Clears the status line.
        /// </summary>
        protected void UpdateStatus()
        {
            UpdateStatus(string.Empty);
        }

        protected void UpdateStatus(string text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new TextDelegate(UpdateStatus), new object[] { text });
                return;
            }
            statusLabel.Text = text;
            statusLabel.Refresh();
        }

        /// <summary>
        /// Clears the detail line.
        /// </summary>
        protected void UpdateStatusDetail()
        {
            UpdateStatusDetail(string.Empty);
        }

        protected void UpdateStatusDetail(string text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new TextDelegate(UpdateStatusDetail), new object[] { text });
                return;
            }
            statusDetailLabel.Text = text;
            statusDetailLabel.Refresh();
        }

        /// <summary>
        /// Empties the bar, with 100 steps.
        /// </summary>
        protected void ProgressBarReset()
        {
            ProgressBarReset(100);
        }

        protected void ProgressBarReset(int maximum)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MaximumDelegate(ProgressBarReset), new object[] { maximum });
                return;
            }
            workProgressBar.Value = 0;
            workProgressBar.Maximum = maximum;
        }

        /// <summary>
        /// One step on. A full bar starts again from empty: the callers step in open-ended wait
        /// loops, and some step more often than the maximum they set.
        /// </summary>
        protected void ProgressBarStep()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(ProgressBarStep));
                return;
            }
            if (workProgressBar.Value >= workProgressBar.Maximum)
                workProgressBar.Value = workProgressBar.Minimum;
            else
                workProgressBar.PerformStep();
        }

        /// <summary>
        /// Shows the (animated) image; null clears it.
        /// </summary>
        protected void LoadAnimation(Image image)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ImageDelegate(LoadAnimation), new object[] { image });
                return;
            }
            animationPictureBox.Image = image;
        }

        /// <summary>
        /// A message box owned by the sheet (which may be topmost); the worker waits for the answer.
        /// </summary>
        protected DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (InvokeRequired)
            {
                return (DialogResult)Invoke(new MessageBoxDelegate(ShowMessageBox), new object[] { text, caption, buttons, icon });
            }
            return MessageBox.Show(Sheet, text, caption, buttons, icon);
        }
    }
}
