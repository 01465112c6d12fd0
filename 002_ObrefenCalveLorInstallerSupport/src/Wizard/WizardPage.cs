using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// A page of a WizardSheet. The button members act on the sheet, that is on whatever page is
    /// active at the time, so a worker finishing after its page was left still drives the wizard.
    /// </summary>
    public class WizardPage : UserControl
    {
        private WizardSheet wizardSheet;
        private bool pageLoaded;

        /// <summary>
        /// Each time the page becomes active, after its first Load.
        /// </summary>
        public event CancelEventHandler SetActive;

        /// <summary>
        /// Cancel asked of the page; e.Cancel = true stays in the wizard.
        /// </summary>
        public event CancelEventHandler QueryCancel;

        public event EventHandler<WizardPageEventArgs> WizardNext;
        public event EventHandler<WizardPageEventArgs> WizardBack;
        public event CancelEventHandler WizardFinish;
        public event EventHandler<WizardPageEventArgs> WizardButton1;

        /// <summary>
        /// Raised by the sheet's developer gesture (see WizardSheet.ProcessCmdKey).
        /// </summary>
        public event EventHandler<WizardEnableEventArgs> EnableDeveloperMode;

        /// <summary>
        /// The sheet the page was added to.
        /// </summary>
        internal WizardSheet Sheet
        {
            get { return wizardSheet; }
            set { wizardSheet = value; }
        }

        /// <summary>
        /// Load is raised once, on the first activation, whether or not the handle was created by
        /// then; the handle's own call later finds it done.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (pageLoaded)
                return;
            pageLoaded = true;
            base.OnLoad(e);
        }

        internal void LoadPage()
        {
            OnLoad(EventArgs.Empty);
        }

        internal void RaiseSetActive(CancelEventArgs e)
        {
            if (SetActive != null) SetActive(this, e);
        }

        internal void RaiseWizardNext(WizardPageEventArgs e)
        {
            if (WizardNext != null) WizardNext(this, e);
        }

        internal void RaiseWizardBack(WizardPageEventArgs e)
        {
            if (WizardBack != null) WizardBack(this, e);
        }

        internal void RaiseWizardFinish(CancelEventArgs e)
        {
            if (WizardFinish != null) WizardFinish(this, e);
        }

        internal void RaiseWizardButton1(WizardPageEventArgs e)
        {
            if (WizardButton1 != null) WizardButton1(this, e);
        }

        internal void RaiseEnableDeveloperMode(WizardEnableEventArgs e)
        {
            if (EnableDeveloperMode != null) EnableDeveloperMode(this, e);
        }

        /// <summary>
        /// Raises QueryCancel; called by the sheets' OnQueryCancel.
        /// </summary>
        public void OnQueryCancel(CancelEventArgs e)
        {
            if (QueryCancel != null) QueryCancel(this, e);
        }

        /// <summary>
        /// The buttons shown, each enabled (see WizardSheet.SetWizardButtons).
        /// </summary>
        protected void SetWizardButtons(WizardButtons buttons)
        {
            wizardSheet.SetWizardButtons(buttons);
        }

        protected void EnableWizardButton(WizardButtons button, bool enable)
        {
            wizardSheet.EnableWizardButton(button, enable);
        }

        protected void EnableAllWizardButtons(bool enable)
        {
            wizardSheet.EnableAllWizardButtons(enable);
        }

        protected void SetWizardButtonLabel(WizardButtons button, string text)
        {
            wizardSheet.SetWizardButtonLabel(button, text);
        }

        protected void PressButton(WizardButtons button)
        {
            wizardSheet.PressButton(button);
        }

        protected WizardButtons LastButtonPressed
        {
            get { return wizardSheet.LastButtonPressed; }
        }

        protected void SetActivePage(string pageName)
        {
            wizardSheet.SetActivePage(pageName);
        }

        protected void SetTopmostWindow(bool topmost)
        {
            wizardSheet.TopMost = topmost;
        }
    }
}
