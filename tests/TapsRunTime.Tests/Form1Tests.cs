/*
 * Checks how Form1 handles its start link, its layout, its icons and a registry setting made at
 * startup. A rejected link must open exactly one message box with its reason, show the error
 * status, and keep the typed link in the address box. Layout and icon tests show the form under
 * Ui.Run first so its layout has settled. The last test clears the FEATURE_BROWSER_EMULATION key,
 * then calls Program's private static SetBrowserEmulationMode by reflection.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace TapsRunTime.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// Each row breaks one rule: a malformed URI, the wrong scheme, the wrong host, and an
        /// unlisted path.
        /// </summary>
        [Theory]
        [InlineData("not a link", "The supplied TAPS URI is invalid.")]
        [InlineData("https://ballot.example/vote", "Only the taps:// protocol is supported.")]
        [InlineData("taps://evil.example/vote", "Runtime v0.2 accepts only the ballot.example domain.")]
        [InlineData("taps://ballot.example/vote/x", "The requested TAPS application route is not authorized.")]
        public void RejectedLinkShowsItsErrorAndLoadsNothing(string link, string message)
        {
            using (var form = new Form1(link))
            {
                Assert.Equal(new[] { message }, Ui.Run(form.Show));
                Ui.AssertStatus(form, "Status: Error", "●  Session Not Established");
                Assert.Equal(link, Ui.Find<TextBox>(form, "txtTapsUri").Text);
            }
        }

        /// <summary>
        /// An uppercase path with a trailing slash is accepted and shown exactly as typed. A blank
        /// link falls back to the default ballot URI.
        /// </summary>
        [Theory]
        [InlineData("taps://ballot.example/VOTE/", "taps://ballot.example/VOTE/")]
        [InlineData("  ", "taps://ballot.example/vote")]
        public void AcceptedLinkLoadsTheBallot(string link, string shown)
        {
            using (var form = new Form1(link))
            {
                Assert.Empty(Ui.Run(form.Show));
                // Matching the prefix accepts both "Connecting" and "Connected", whichever the
                // pumped loop has reached.
                Assert.StartsWith("Status: Connect", Ui.Find<Label>(form, "lblStatus").Text);
                Assert.Equal(shown, Ui.Find<TextBox>(form, "txtTapsUri").Text);
            }
        }

        [Fact]
        public void ResizeKeepsButtonsAtTheRightEdge()
        {
            using (var form = new Form1())
            {
                Ui.Run(form.Show);
                Ui.Run(() =>
                {
                    // If the form opened maximized, setting Size would not resize it, so the state
                    // is made Normal first.
                    form.WindowState = FormWindowState.Normal;
                    form.Size = new System.Drawing.Size(1000, 700);
                });

                var refresh = Ui.Find<Button>(form, "btnRefresh");
                var uri = Ui.Find<TextBox>(form, "txtTapsUri");
                var close = Ui.Find<Button>(form, "btnClose");
                // For example, with a client width of 984, refresh.Left must be 876, the URI box
                // must end at 864, and close.Left must be 826.
                Assert.Equal(refresh.Parent.ClientSize.Width - 92 - 16, refresh.Left);
                Assert.Equal(refresh.Left - 12, uri.Right);
                Assert.Equal(close.Parent.ClientSize.Width - 142 - 16, close.Left);
            }
        }

        [Fact]
        public void HeaderAndAddressBarShowTheIcon()
        {
            using (var form = new Form1())
            {
                Ui.Run(form.Show);
                Assert.NotNull(Ui.Find<PictureBox>(form, "picHeaderIcon").Image);
                Assert.NotNull(Ui.Find<PictureBox>(form, "picUriIcon").Image);
            }
        }

        [Fact]
        public void BrowserEmulationIsSetForEveryExecutableName()
        {
            const string path = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            // Passing false skips the exception when the key is absent; clearing it first proves
            // the values below come from this call.
            Registry.CurrentUser.DeleteSubKeyTree(path, false);

            typeof(Form1).Assembly.GetType("TapsRunTime.Program")
                .GetMethod("SetBrowserEmulationMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, null);

            using (var key = Registry.CurrentUser.OpenSubKey(path))
            {
                // The last name is the running process's own executable, here the test host, so
                // the setting must cover it too.
                foreach (var name in new[] { "TapsRunTime.exe", "TapsRunTime.vshost.exe", System.IO.Path.GetFileName(Application.ExecutablePath) })
                {
                    // A DWORD value comes back as a boxed int, so it compares equal to the int
                    // 11001.
                    Assert.Equal(11001, key.GetValue(name));
                    Assert.Equal(RegistryValueKind.DWord, key.GetValueKind(name));
                }
            }
        }
    }
}
