using System;
using System.ComponentModel;

namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// The buttons of the wizard sheet. SetWizardButtons takes an OR-ed set of them; the other
    /// button members take a single one.
    /// </summary>
    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        Finish = 4,
        /// <summary>
        /// Finish shown but disabled.
        /// </summary>
        DisabledFinish = 8,
        Cancel = 16,
        Help = 32,
        /// <summary>
        /// The page's own button; a click raises WizardButton1 on the active page.
        /// </summary>
        CustomButton1 = 64
    }

    /// <summary>
    /// Arguments of WizardNext, WizardBack and WizardButton1. Cancel = true keeps the wizard on the
    /// page.
    /// </summary>
    public class WizardPageEventArgs : CancelEventArgs
    {
    }

    /// <summary>
    /// Arguments of EnableDeveloperMode.
    /// </summary>
    public class WizardEnableEventArgs : EventArgs
    {
        private readonly bool enabled;

        public WizardEnableEventArgs(bool enabled)
        {
            this.enabled = enabled;
        }

        public bool Enabled
        {
            get { return enabled; }
        }
    }
}
