using System.Drawing;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// A page with a banner across its top. The page's own controls start below it (y 64) and are
    /// brought in front of it by the designers.
    /// </summary>
    public class WizardBannerPage : WizardPage
    {
        private readonly WizardBanner wizardBanner;

        public WizardBannerPage()
        {
            // The page area's size, so the anchored controls of the banner and of the progress
            // pages keep their margins when the sheet docks the page.
            Size = new Size(500, 312);
            wizardBanner = new WizardBanner();
            wizardBanner.Dock = DockStyle.Top;
            Controls.Add(wizardBanner);
        }

        protected WizardBanner Banner
        {
            get { return wizardBanner; }
        }
    }

    /// <summary>
    /// The banner: a bold title over a subtitle. A red SubtitleColor marks a validation error.
    /// </summary>
    public class WizardBanner : UserControl
    {
        private readonly Label titleLabel;
        private readonly Label subtitleLabel;

        public WizardBanner()
        {
            Size = new Size(500, 60);
            titleLabel = new Label();
            titleLabel.Location = new Point(16, 8);
            titleLabel.Size = new Size(460, 18);
            titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            titleLabel.Font = new Font(Font, FontStyle.Bold);

            subtitleLabel = new Label();
            subtitleLabel.Location = new Point(28, 28);
            subtitleLabel.Size = new Size(448, 28);
            subtitleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            BackColor = SystemColors.Window;
            Controls.Add(titleLabel);
            Controls.Add(subtitleLabel);
        }

        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        public string Subtitle
        {
            get { return subtitleLabel.Text; }
            set { subtitleLabel.Text = value; }
        }

        public Color SubtitleColor
        {
            get { return subtitleLabel.ForeColor; }
            set { subtitleLabel.ForeColor = value; }
        }
    }
}
