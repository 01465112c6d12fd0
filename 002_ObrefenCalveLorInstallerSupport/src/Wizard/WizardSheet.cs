using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// The wizard window: a page area above a bar of Back, Next, Finish, Cancel, Help and one custom
    /// button. Pages are shown in the order they are added to Pages; only the active page is
    /// visible and only it receives the button events.
    /// </summary>
    public class WizardSheet : Form
    {
        private readonly PageCollection pages;
        private readonly Panel pageHost;
        private readonly FlowLayoutPanel buttonBar;
        private readonly Button backButton;
        private readonly Button nextButton;
        private readonly Button finishButton;
        private readonly Button cancelButton;
        private int activeIndex = -1;
        private WizardButtons buttonSet;
        private WizardButtons lastButtonPressed = WizardButtons.Next;
        private bool finishing;

        /// <summary>
        /// Pages.Add parents the page hidden into the page area and ties it to this sheet.
        /// </summary>
        private class PageCollection : Collection<WizardPage>
        {
            private readonly WizardSheet sheet;

            public PageCollection(WizardSheet sheet)
            {
                this.sheet = sheet;
            }

            protected override void InsertItem(int index, WizardPage page)
            {
                base.InsertItem(index, page);
                page.Sheet = sheet;
                page.Visible = false;
                page.Dock = DockStyle.Fill;
                sheet.pageHost.Controls.Add(page);
            }
        }

        /// <summary>
        /// WizardSheet. Everything exists before the subclass InitializeComponent runs, because it
        /// reads the buttons (AcceptButton).
        /// </summary>
        public WizardSheet()
        {
            pages = new PageCollection(this);

            pageHost = new Panel();
            pageHost.Dock = DockStyle.Fill;

            // Right to left, so the buttons sit at the right in the order Back Next Finish Cancel
            // Help; a hidden button leaves no gap.
            buttonBar = new FlowLayoutPanel();
            buttonBar.Dock = DockStyle.Bottom;
            buttonBar.FlowDirection = FlowDirection.RightToLeft;
            buttonBar.Height = 44;
            buttonBar.Padding = new Padding(8);
            CreateButton(WizardButtons.Help, "&Help");
            cancelButton = CreateButton(WizardButtons.Cancel, "Cancel");
            finishButton = CreateButton(WizardButtons.Finish, "&Finish");
            nextButton = CreateButton(WizardButtons.Next, "&Next >");
            backButton = CreateButton(WizardButtons.Back, "< &Back");
            CreateButton(WizardButtons.CustomButton1, String.Empty);

            // The page area is added first so the docked button bar takes the bottom.
            Controls.Add(pageHost);
            Controls.Add(buttonBar);

            // Esc presses Cancel. Form.CancelButton gives the button DialogResult.Cancel, which would
            // end a modal sheet without asking the page, so that is taken back.
            base.CancelButton = cancelButton;
            cancelButton.DialogResult = DialogResult.None;

            // Without them HelpButton = true shows no "?".
            MinimizeBox = false;
            MaximizeBox = false;

            SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel);
        }

        /// <summary>
        /// CreateButton. The Tag holds the button's WizardButtons value; a click is a PressButton.
        /// </summary>
        private Button CreateButton(WizardButtons id, string text)
        {
            Button button = new Button();
            button.Tag = id;
            button.Text = text;
            button.Click += new EventHandler(this.WizardButton_Click);
            buttonBar.Controls.Add(button);
            return button;
        }

        private void WizardButton_Click(object sender, EventArgs e)
        {
            PressButton((WizardButtons)((Button)sender).Tag);
        }

        /// <summary>
        /// The pages in wizard order.
        /// </summary>
        public Collection<WizardPage> Pages
        {
            get { return pages; }
        }

        /// <summary>
        /// The page shown, null before the sheet is loaded.
        /// </summary>
        public WizardPage ActivePage
        {
            get { return activeIndex < 0 ? null : pages[activeIndex]; }
        }

        public Button BackButton
        {
            get { return backButton; }
        }

        public Button NextButton
        {
            get { return nextButton; }
        }

        public Button FinishButton
        {
            get { return finishButton; }
        }

        /// <summary>
        /// The wizard's Cancel button; Form.CancelButton (an IButtonControl) is set to it.
        /// </summary>
        public new Button CancelButton
        {
            get { return cancelButton; }
        }

        /// <summary>
        /// The navigation button, Back or Next, that led to the current page, pressed by the user or
        /// by PressButton. Skipped pages press it again to pass on in the same direction.
        /// </summary>
        internal WizardButtons LastButtonPressed
        {
            get { return lastButtonPressed; }
        }

        /// <summary>
        /// The first page is activated once the subclass Load handlers have set the captions.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ActivatePage(0);
        }

        /// <summary>
        /// Shows the page at index without raising WizardNext/WizardBack on the page left. The
        /// active page again is a no-op, so its SetActive is not run twice.
        /// </summary>
        public void SetActivePage(int index)
        {
            ActivatePage(index);
        }

        /// <summary>
        /// Shows the page of that Name, ignoring case; failing that, the page of that class name.
        /// An unknown name is traced and ignored.
        /// </summary>
        internal void SetActivePage(string pageName)
        {
            for (int i = 0; i < pages.Count; i++)
            {
                if (String.Compare(pages[i].Name, pageName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ActivatePage(i);
                    return;
                }
            }
            for (int i = 0; i < pages.Count; i++)
            {
                if (String.Compare(pages[i].GetType().Name, pageName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ActivatePage(i);
                    return;
                }
            }
            Trace.WriteLine("WizardSheet: no page named " + pageName);
        }

        /// <summary>
        /// ActivatePage. Handlers of Load and SetActive move on from inside them (PressButton,
        /// SetActivePage), so SetActive is the last thing done here.
        /// </summary>
        private void ActivatePage(int index)
        {
            if (index < 0 || index >= pages.Count || index == activeIndex)
                return;

            WizardPage page = pages[index];
            if (activeIndex >= 0)
                pages[activeIndex].Visible = false;
            activeIndex = index;
            page.Visible = true;
            page.BringToFront();

            // The first activation raises the page's Load, which may already have moved elsewhere.
            page.LoadPage();
            if (ActivePage != page)
                return;

            page.RaiseSetActive(new CancelEventArgs());
        }

        /// <summary>
        /// Does what a click on the button does, even if the button is hidden or disabled. Help
        /// does nothing: no page handles it.
        /// </summary>
        internal void PressButton(WizardButtons button)
        {
            switch (button)
            {
                case WizardButtons.Back:
                    MoveBy(WizardButtons.Back, -1);
                    break;
                case WizardButtons.Next:
                    MoveBy(WizardButtons.Next, 1);
                    break;
                case WizardButtons.Finish:
                case WizardButtons.DisabledFinish:
                    FinishWizard();
                    break;
                case WizardButtons.Cancel:
                    CancelWizard();
                    break;
                case WizardButtons.CustomButton1:
                    if (ActivePage != null)
                        ActivePage.RaiseWizardButton1(new WizardPageEventArgs());
                    break;
            }
        }

        /// <summary>
        /// Back or Next: the active page's WizardBack/WizardNext first. A handler that sets
        /// e.Cancel stays; one that changed the page (SetActivePage) is not moved again.
        /// </summary>
        private void MoveBy(WizardButtons button, int step)
        {
            WizardPage page = ActivePage;
            lastButtonPressed = button;
            if (page == null)
                return;

            WizardPageEventArgs e = new WizardPageEventArgs();
            if (step < 0)
                page.RaiseWizardBack(e);
            else
                page.RaiseWizardNext(e);

            if (e.Cancel || ActivePage != page)
                return;
            ActivatePage(activeIndex + step);
        }

        /// <summary>
        /// Finish before the last page is a Next (LicenseMgrEdit offers Back|Finish). On the last
        /// page WizardFinish is raised on it; if it agrees, on every other page too (StatusDisplay
        /// cleans up there), and the sheet closes.
        /// </summary>
        private void FinishWizard()
        {
            WizardPage page = ActivePage;
            if (page == null)
                return;
            if (activeIndex < pages.Count - 1)
            {
                MoveBy(WizardButtons.Next, 1);
                return;
            }

            CancelEventArgs e = new CancelEventArgs();
            page.RaiseWizardFinish(e);
            if (e.Cancel)
                return;
            foreach (WizardPage other in pages)
            {
                if (other != page)
                    other.RaiseWizardFinish(new CancelEventArgs());
            }

            finishing = true;
            Close();
        }

        /// <summary>
        /// Cancel on the last page ends the wizard as Finish does (the patch tool's last page offers
        /// only Cancel, and reboots in WizardFinish). Elsewhere OnQueryCancel decides.
        /// </summary>
        private void CancelWizard()
        {
            if (ActivePage == null)
                return;
            if (activeIndex == pages.Count - 1)
            {
                FinishWizard();
                return;
            }

            CancelEventArgs e = new CancelEventArgs();
            OnQueryCancel(e);
            if (!e.Cancel)
                Close();
        }

        /// <summary>
        /// Asked by Cancel; the subclasses also call it from their Closing handlers. By default the
        /// active page decides through e.Cancel.
        /// </summary>
        protected virtual void OnQueryCancel(CancelEventArgs e)
        {
            ActivePage.OnQueryCancel(e);
        }

        /// <summary>
        /// A finish the last page accepted closes without the subclasses' Closing handlers: they
        /// refuse while Cancel is disabled, or ask the page a second time.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!finishing)
                base.OnClosing(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (finishing)
                e.Cancel = false;
        }

        /// <summary>
        /// Developer mode: Ctrl+Shift+D raises EnableDeveloperMode (Enabled = true) on the active
        /// page only. No button or menu offers it.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.Shift | Keys.D) && ActivePage != null)
            {
                ActivePage.RaiseEnableDeveloperMode(new WizardEnableEventArgs(true));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Each button is shown and enabled if its flag is in the set, hidden and disabled if not.
        /// DisabledFinish shows Finish disabled.
        /// </summary>
        internal void SetWizardButtons(WizardButtons buttons)
        {
            buttonSet = buttons;
            foreach (Button button in buttonBar.Controls)
            {
                WizardButtons id = (WizardButtons)button.Tag;
                bool shown = (buttons & id) != 0;
                button.Enabled = shown;
                button.Visible = shown || (id == WizardButtons.Finish && (buttons & WizardButtons.DisabledFinish) != 0);
            }
        }

        /// <summary>
        /// False disables every button. True enables only the buttons of the current set, so a
        /// hidden or DisabledFinish Finish stays disabled.
        /// </summary>
        internal void EnableAllWizardButtons(bool enable)
        {
            foreach (Button button in buttonBar.Controls)
            {
                button.Enabled = enable && (buttonSet & (WizardButtons)button.Tag) != 0;
            }
        }

        internal void EnableWizardButton(WizardButtons id, bool enable)
        {
            FindButton(id).Enabled = enable;
        }

        /// <summary>
        /// The caption stays until it is set again, on every page.
        /// </summary>
        internal void SetWizardButtonLabel(WizardButtons id, string text)
        {
            FindButton(id).Text = text;
        }

        private Button FindButton(WizardButtons id)
        {
            if (id == WizardButtons.DisabledFinish)
                id = WizardButtons.Finish;
            foreach (Button button in buttonBar.Controls)
            {
                if ((WizardButtons)button.Tag == id)
                    return button;
            }
            return null;
        }
    }
}
