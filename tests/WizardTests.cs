/*
 * Tests the wizard sheet's navigation by adding three test pages to one sheet and comparing the
 * active page with a shared trace of the events each page writes. xUnit builds a new class
 * instance for every test, so each test gets its own sheet, pages and empty trace. Start shows the
 * sheet and then clears the trace, so the first page's opening events are left out of later
 * comparisons. Flags on each page make it skip itself, refuse Next or refuse Cancel.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Wizard;
using Xunit;

namespace Obrefen.CalveLor.Installer.Tests
{
    /// <summary>
    /// Navigation rules of the wizard sheet, on a shown sheet of test pages that write their
    /// events into one trace.
    /// </summary>
    public class WizardTests
    {
        /// <summary>
        /// Wraps the sheet's protected page members in public ones and writes each event as
        /// "Name.Event " into the trace.
        /// </summary>
        private class TestPage : WizardPage
        {
            /// <summary>
            /// Skip passes the page on when it becomes active, StayOnNext cancels Next and
            /// VetoCancel cancels the cancel request.
            /// </summary>
            public bool Skip, StayOnNext, VetoCancel;
            private readonly StringBuilder trace;

            public TestPage(string name, StringBuilder trace)
            {
                Name = name;
                this.trace = trace;
                // The handlers are attached here, before the page is added to the sheet, so its
                // first Load is already traced.
                Load += new EventHandler(Page_Load);
                SetActive += new CancelEventHandler(Page_SetActive);
                WizardNext += new EventHandler<WizardPageEventArgs>(Page_WizardNext);
                WizardBack += new EventHandler<WizardPageEventArgs>(Page_WizardBack);
                QueryCancel += new CancelEventHandler(Page_QueryCancel);
            }

            private void Page_Load(object sender, EventArgs e) { trace.Append(Name + ".Load "); }
            private void Page_WizardBack(object sender, WizardPageEventArgs e) { trace.Append(Name + ".Back "); }

            private void Page_SetActive(object sender, CancelEventArgs e)
            {
                trace.Append(Name + ".SetActive ");
                // A skipped page passes on in the direction it was entered.
                if (Skip) PressButton(LastButtonPressed);
            }

            private void Page_WizardNext(object sender, WizardPageEventArgs e)
            {
                trace.Append(Name + ".Next ");
                // The test expects a cancelled Next to leave this page active, with no other page
                // loaded.
                e.Cancel = StayOnNext;
            }

            private void Page_QueryCancel(object sender, CancelEventArgs e)
            {
                trace.Append(Name + ".QueryCancel ");
                e.Cancel = VetoCancel;
            }

            public void Press(WizardButtons button) { PressButton(button); }
            public void Go(string pageName) { SetActivePage(pageName); }
            public void Buttons(WizardButtons buttons) { SetWizardButtons(buttons); }
            public WizardButtons Last { get { return LastButtonPressed; } }
        }

        private readonly StringBuilder trace = new StringBuilder();
        private readonly TestPage a, b, c;
        /// <summary>
        /// The pages are added to the sheet in the constructor, so their order is First, Second,
        /// Last.
        /// </summary>
        private readonly WizardSheet sheet = new WizardSheet();

        public WizardTests()
        {
            a = new TestPage("First", trace);
            b = new TestPage("Second", trace);
            c = new TestPage("Last", trace);
            sheet.Pages.Add(a);
            sheet.Pages.Add(b);
            sheet.Pages.Add(c);
        }

        private void Start()
        {
            sheet.Show();
            trace.Length = 0;
        }

        [Fact]
        public void NextAndBackLoadBeforeSetActiveAndPassSkippedPages()
        {
            // Setting Skip before Show means Second passes itself on as soon as it becomes active.
            b.Skip = true;
            sheet.Show();
            Assert.Equal("First.Load First.SetActive ", trace.ToString());

            trace.Length = 0;
            sheet.NextButton.PerformClick();
            Assert.Same(c, sheet.ActivePage);
            // Second is skipped, so it replays Next, the last button pressed; that replay raises
            // Second.Next and Last then loads.
            Assert.Equal("First.Next Second.Load Second.SetActive Second.Next Last.Load Last.SetActive ", trace.ToString());

            trace.Length = 0;
            c.Press(WizardButtons.Back);
            Assert.Same(a, sheet.ActivePage);
            Assert.Equal(WizardButtons.Back, a.Last);
            // Going back raises no second Load for Second: the test expects each page to load only
            // once.
            Assert.Equal("Last.Back Second.SetActive Second.Back First.SetActive ", trace.ToString());
            sheet.Dispose();
        }

        [Fact]
        public void CancelledNextStays()
        {
            Start();
            a.StayOnNext = true;
            a.Press(WizardButtons.Next);
            Assert.Same(a, sheet.ActivePage);
            Assert.Equal("First.Next ", trace.ToString());
            sheet.Dispose();
        }

        [Fact]
        public void SetActivePageByNameOrTypeRaisesNoNextOrBack()
        {
            Start();
            // "LAST" finds the page named "Last", so the name match ignores case.
            a.Go("LAST");
            Assert.Same(c, sheet.ActivePage);
            // A name that matches no page leaves the active page as it was.
            a.Go("Nowhere");
            Assert.Same(c, sheet.ActivePage);
            // "testpage" matches the type name, and of the three TestPages the first, First,
            // becomes active.
            c.Go("testpage");
            Assert.Same(a, sheet.ActivePage);
            // Only Load and SetActive appear, so moving straight to a page raises no Next or Back.
            Assert.Equal("Last.Load Last.SetActive First.SetActive ", trace.ToString());
            sheet.Dispose();
        }

        [Fact]
        public void PressButtonWorksOnHiddenButtonsAndRecordsOnlyBackOrNext()
        {
            Start();
            // None hides the buttons; the presses below still navigate.
            a.Buttons(WizardButtons.None);
            Assert.False(sheet.NextButton.Visible);
            a.Press(WizardButtons.Next);
            Assert.Same(b, sheet.ActivePage);
            b.Press(WizardButtons.Back);
            // The custom button leaves LastButtonPressed at Back, so only Back and Next are
            // recorded.
            b.Press(WizardButtons.CustomButton1);
            Assert.Same(a, sheet.ActivePage);
            Assert.Equal(WizardButtons.Back, a.Last);
            sheet.Dispose();
        }

        [Fact]
        public void CancelAsksTheActivePage()
        {
            Start();
            a.Press(WizardButtons.Next);
            b.VetoCancel = true;
            // The active page, Second, is asked and its veto keeps the sheet open.
            sheet.CancelButton.PerformClick();
            Assert.True(sheet.Visible);
            Assert.Same(b, sheet.ActivePage);

            b.VetoCancel = false;
            sheet.CancelButton.PerformClick();
            Assert.False(sheet.Visible);
            Assert.Equal("First.Next Second.Load Second.SetActive Second.QueryCancel Second.QueryCancel ", trace.ToString());
            sheet.Dispose();
        }
    }
}
