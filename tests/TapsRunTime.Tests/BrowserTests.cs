/*
 * Drives Form1's embedded WebBrowser through the engine selected by MONO_BROWSER_ENGINE, whose Go
 * raises LoadStarted at once and posts the page's completion to the message loop. So a test can
 * read the connecting status right after a navigation starts, and the connected status only after
 * Ui.Run has pumped messages. Raise calls the control's protected handlers by reflection with an
 * args object the test keeps, so it can read Cancel afterwards. Ui.Run also returns the texts of
 * any message boxes the handlers opened.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TapsRunTime.Tests
{
    /// <summary>Runs with the stand-in engine selected (MONO_BROWSER_ENGINE=webkit).</summary>
    public class BrowserTests
    {
        private static void AssertConnected(Form form)
        {
            Ui.AssertStatus(form, "Status: Connected — application loaded successfully.", "●  Secure Application Session");
        }

        private static void AssertConnecting(Form form)
        {
            Ui.AssertStatus(form, "Status: Connecting to authoritative server...", "●  Establishing Application Session");

            // The longer text must still end 20 px before the header's right edge.
            var secure = Ui.Find<Label>(form, "lblSecure");
            Assert.Equal(secure.Parent.ClientSize.Width - 20, secure.Right);
        }

        private static object Raise(Form form, string handler, EventArgs args)
        {
            // GetMethod finds the protected OnNavigating or OnNewWindow on WebBrowser, and calling
            // it raises the matching event to Form1's handlers with this exact args object.
            return typeof(WebBrowser).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Ui.Find<WebBrowser>(form, "webBrowser1"), new object[] { args });
        }

        [Fact]
        public void BallotConnectsOnceThePageCompletes()
        {
            using (var form = new Form1("taps://ballot.example/vote"))
            {
                // Show starts the navigation, which sets the connecting texts without any pumping.
                form.Show();
                AssertConnecting(form);
                // The empty action only pumps messages, so the posted commit and finish run, and
                // no message box may appear.
                Assert.Empty(Ui.Run(() => { }));
                AssertConnected(form);
            }
        }

        [Fact]
        public void RefreshReconnects()
        {
            using (var form = new Form1())
            {
                // Running Show under Ui.Run lets the first load finish, so the click below starts
                // a fresh navigation.
                Ui.Run(form.Show);
                Ui.Find<Button>(form, "btnRefresh").PerformClick();
                AssertConnecting(form);
                Assert.Empty(Ui.Run(() => { }));
                AssertConnected(form);
            }
        }

        [Theory]
        [InlineData("http://ballot.example/vote.html", "Only secure application content is permitted.")]
        [InlineData("https://evil.example/vote.html", "Navigation outside ballot.example is not permitted.")]
        [InlineData("about:blank", null)]
        [InlineData("https://ballot.example/other.html", null)]
        public void NavigationFilterCancelsAllButHttpsToTheBallotHost(string url, string warning)
        {
            // The first two rows must each produce exactly one warning and a cancelled navigation.
            // about:blank and another https page on ballot.example must produce no box and leave
            // Cancel false.
            using (var form = new Form1())
            {
                var args = new WebBrowserNavigatingEventArgs(new Uri(url), null);
                var texts = Ui.Run(() => Raise(form, "OnNavigating", args));

                Assert.Equal(warning == null ? new string[0] : new[] { warning }, texts);
                Assert.Equal(warning != null, args.Cancel);
            }
        }

        [Fact]
        public void NewWindowIsCancelled()
        {
            using (var form = new Form1())
            {
                var args = new CancelEventArgs();
                Assert.Equal(new[] { "Opening a new browser window is not permitted." }, Ui.Run(() => Raise(form, "OnNewWindow", args)));
                Assert.True(args.Cancel);
            }
        }

        [Fact]
        public void CloseSessionClosesTheForm()
        {
            // This is not in a using block because the close button disposes the form itself.
            var form = new Form1();
            Ui.Run(form.Show);
            // The controls are looked up while the form is open; their Text is still readable
            // after disposal.
            var close = Ui.Find<Button>(form, "btnClose");
            var status = Ui.Find<Label>(form, "lblStatus");
            var session = Ui.Find<Label>(form, "lblSecure");

            Assert.Empty(Ui.Run(close.PerformClick));

            Assert.Equal("Status: Session closed.", status.Text);
            Assert.Equal("●  Session Closed", session.Text);
            Assert.True(form.IsDisposed);
        }
    }
}
