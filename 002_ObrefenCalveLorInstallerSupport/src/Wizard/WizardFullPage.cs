namespace Obrefen.CalveLor.Installer.Wizard
{
    /// <summary>
    /// A page without banner (Welcome, Finish); the page lays out the whole area itself.
    /// </summary>
    public class WizardFullPage : WizardPage
    {
    }
}
