/*
 * Hosts a fixed voting page inside an embedded browser, but only after checking the taps URI given
 * to the constructor. The constructor stores that URI, using a default when it is blank, builds
 * the header, address bar, status bar and browser in code, and then hooks Load and Resize. On load
 * the URI is checked in order: it must be absolute, use the taps scheme, have the ballot.example
 * host and the /vote path. Only then does the browser navigate to a fixed https page, and each
 * failed check goes through ShowError. The Navigating and NewWindow handlers limit where the
 * browser may go, and lblSecure and lblStatus track the session through the connecting, loaded,
 * error and closed states.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TapsRunTime
{
    public class Form1 : Form
    {
        /// <summary>
        /// Set once in the constructor and read again on every Load and Refresh.
        /// </summary>
        private readonly string _tapsUri;

        private Panel pnlHeader;
        private Panel pnlAddressBar;
        private Panel pnlStatusBar;

        private PictureBox picHeaderIcon;
        private PictureBox picUriIcon;

        private Label lblTitle;
        private Label lblSecure;
        private Label lblStatus;

        private TextBox txtTapsUri;
        private Button btnRefresh;
        private Button btnClose;

        private WebBrowser webBrowser1;

        public Form1()
            : this("taps://ballot.example/vote")
        {
        }

        public Form1(string tapsUri)
        {
            // Null, empty or whitespace-only input falls back to the default, so _tapsUri is never
            // blank.
            _tapsUri = string.IsNullOrWhiteSpace(tapsUri)
                ? "taps://ballot.example/vote"
                : tapsUri;

            // The controls are built before Load and Resize are hooked, so those handlers always
            // find them created.
            BuildRuntimeInterface();

            Load += Form1_Load;
            Resize += Form1_Resize;
        }

        private void BuildRuntimeInterface()
        {
            // Layout stays suspended while the controls are added and placed, and
            // ResumeLayout(false) then resumes it without forcing an immediate pass.
            SuspendLayout();

            Text = "TAPS Runtime";
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            MinimumSize = new Size(900, 650);
            BackColor = Color.FromArgb(235, 241, 247);

            BuildHeader();
            BuildAddressBar();
            BuildStatusBar();
            BuildBrowserArea();

            // Docking is processed from the last-added control back to the first. Adding the Fill
            // browser first and the header last puts the header on top, the address bar under it
            // and the status bar at the bottom, and the browser takes the space that remains.
            Controls.Add(webBrowser1);
            Controls.Add(pnlStatusBar);
            Controls.Add(pnlAddressBar);
            Controls.Add(pnlHeader);

            // Places the right-aligned controls once now, and Form1_Resize repeats this after
            // later size changes.
            PositionResponsiveControls();

            ResumeLayout(false);
        }

        private void BuildHeader()
        {
            pnlHeader = new Panel();
            pnlHeader.Dock = DockStyle.Top;
            pnlHeader.Height = 58;
            pnlHeader.BackColor = Color.FromArgb(11, 47, 87);

            picHeaderIcon = new PictureBox();
            picHeaderIcon.Name = "picHeaderIcon";
            picHeaderIcon.Size = new Size(28, 28);
            picHeaderIcon.Location = new Point(18, 15);
            picHeaderIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            // Null when the icon file is missing or unreadable, in which case the PictureBox shows
            // nothing.
            picHeaderIcon.Image = LoadTapsIcon();

            lblTitle = new Label();
            lblTitle.Name = "lblTitle";
            lblTitle.Text = "TAPS Runtime";
            lblTitle.ForeColor = Color.White;
            lblTitle.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            lblTitle.AutoSize = true;
            lblTitle.Location = new Point(56, 15);

            lblSecure = new Label();
            lblSecure.Name = "lblSecure";
            lblSecure.Text = "●  Secure Application Session";
            lblSecure.ForeColor = Color.FromArgb(145, 235, 193);
            lblSecure.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            lblSecure.AutoSize = true;
            lblSecure.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // AutoSize changes the label's width whenever its text changes, for example to
            // "Session Not Established". Rerunning the layout then keeps its right edge 20 pixels
            // from the panel edge.
            lblSecure.SizeChanged += Form1_Resize;

            pnlHeader.Controls.Add(picHeaderIcon);
            pnlHeader.Controls.Add(lblTitle);
            pnlHeader.Controls.Add(lblSecure);
        }

        private void BuildAddressBar()
        {
            pnlAddressBar = new Panel();
            pnlAddressBar.Dock = DockStyle.Top;
            pnlAddressBar.Height = 62;
            pnlAddressBar.BackColor = Color.FromArgb(245, 248, 251);

            picUriIcon = new PictureBox();
            picUriIcon.Name = "picUriIcon";
            picUriIcon.Size = new Size(24, 24);
            picUriIcon.Location = new Point(20, 18);
            picUriIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            picUriIcon.Image = LoadTapsIcon();

            txtTapsUri = new TextBox();
            txtTapsUri.Name = "txtTapsUri";
            // Display only: the box shows the requested URI, and its text never feeds back into
            // what is loaded.
            txtTapsUri.ReadOnly = true;
            txtTapsUri.BorderStyle = BorderStyle.FixedSingle;
            txtTapsUri.BackColor = Color.White;
            txtTapsUri.ForeColor = Color.FromArgb(31, 56, 79);
            txtTapsUri.Font = new Font("Segoe UI", 11F);
            txtTapsUri.Location = new Point(55, 15);
            txtTapsUri.Height = 32;
            txtTapsUri.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            btnRefresh = new Button();
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Text = "Refresh";
            btnRefresh.Size = new Size(92, 34);
            btnRefresh.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnRefresh.FlatStyle = FlatStyle.Flat;
            btnRefresh.FlatAppearance.BorderColor = Color.FromArgb(184, 201, 216);
            btnRefresh.BackColor = Color.White;
            btnRefresh.ForeColor = Color.FromArgb(11, 61, 105);
            btnRefresh.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // Refresh reruns the whole validation and navigation through Form1_Load.
            btnRefresh.Click += btnRefresh_Click;

            pnlAddressBar.Controls.Add(picUriIcon);
            pnlAddressBar.Controls.Add(txtTapsUri);
            pnlAddressBar.Controls.Add(btnRefresh);
        }

        private void BuildStatusBar()
        {
            pnlStatusBar = new Panel();
            pnlStatusBar.Dock = DockStyle.Bottom;
            pnlStatusBar.Height = 52;
            pnlStatusBar.BackColor = Color.White;

            lblStatus = new Label();
            lblStatus.Name = "lblStatus";
            lblStatus.Text = "Status: Waiting...";
            lblStatus.ForeColor = Color.FromArgb(75, 96, 115);
            lblStatus.Font = new Font("Segoe UI", 9.5F);
            lblStatus.AutoSize = true;
            lblStatus.Location = new Point(18, 17);

            btnClose = new Button();
            btnClose.Name = "btnClose";
            btnClose.Text = "Close Session";
            btnClose.Size = new Size(142, 34);
            btnClose.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnClose.FlatStyle = FlatStyle.Flat;
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.BackColor = Color.FromArgb(183, 48, 48);
            btnClose.ForeColor = Color.White;
            btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnClose.Click += btnClose_Click;

            pnlStatusBar.Controls.Add(lblStatus);
            pnlStatusBar.Controls.Add(btnClose);
        }

        private void BuildBrowserArea()
        {
            webBrowser1 = new WebBrowser();
            webBrowser1.Name = "webBrowser1";
            webBrowser1.Dock = DockStyle.Fill;
            // Hides script error dialogs and turns off the control's context menu, keyboard
            // shortcuts and drop-to-navigate.
            webBrowser1.ScriptErrorsSuppressed = true;
            webBrowser1.IsWebBrowserContextMenuEnabled = false;
            webBrowser1.WebBrowserShortcutsEnabled = false;
            webBrowser1.AllowWebBrowserDrop = false;

            webBrowser1.DocumentCompleted += webBrowser1_DocumentCompleted;
            webBrowser1.Navigating += webBrowser1_Navigating;
            webBrowser1.NewWindow += webBrowser1_NewWindow;
        }

        /// <summary>
        /// Returns a new Bitmap of Images\favicon.ico next to the executable, or null when the file
        /// is absent or any step throws. Each call makes its own copy, so each PictureBox owns a
        /// separate image that Dispose frees.
        /// </summary>
        private Image LoadTapsIcon()
        {
            try
            {
                string iconPath = Path.Combine(
                    Application.StartupPath,
                    "Images",
                    "favicon.ico");

                if (!File.Exists(iconPath))
                {
                    return null;
                }

                // Copying into a new Bitmap lets the using block release the loaded image and its
                // file lock, while the copy stays valid after return.
                using (var icon = Image.FromFile(iconPath))
                {
                    return new Bitmap(icon);
                }
            }
            catch
            {
                return null;
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The URI is shown even when a check below fails.
            txtTapsUri.Text = _tapsUri;

            Uri uri;

            // Strings without a scheme fail here; for example, "ballot.example/vote" is not an
            // absolute URI.
            if (!Uri.TryCreate(_tapsUri, UriKind.Absolute, out uri))
            {
                ShowError("The supplied TAPS URI is invalid.");
                return;
            }

            if (!string.Equals(uri.Scheme, "taps", StringComparison.OrdinalIgnoreCase))
            {
                ShowError("Only the taps:// protocol is supported.");
                return;
            }

            if (!string.Equals(uri.Host, "ballot.example", StringComparison.OrdinalIgnoreCase))
            {
                ShowError("Runtime v0.2 accepts only the ballot.example domain.");
                return;
            }

            // Trailing slashes are trimmed and the case is lowered, so "/vote/", "/VOTE" and
            // "/vote" all become "/vote". Query and fragment are not part of AbsolutePath, so they
            // are ignored.
            string requestedPath = uri.AbsolutePath.TrimEnd('/').ToLowerInvariant();

            if (requestedPath != "/vote")
            {
                ShowError("The requested TAPS application route is not authorized.");
                return;
            }

            // The taps URI only decides whether navigation happens, because the target page is
            // fixed.
            LoadVotingApplication();
        }

        private void LoadVotingApplication()
        {
            // The amber establishing state lasts until DocumentCompleted sees the browser fully
            // complete, or until an error or close replaces it.
            lblStatus.Text = "Status: Connecting to authoritative server...";
            lblSecure.Text = "●  Establishing Application Session";
            lblSecure.ForeColor = Color.FromArgb(250, 210, 120);

            webBrowser1.Navigate("https://ballot.example/vote.html");
        }

        private void webBrowser1_DocumentCompleted(
            object sender,
            WebBrowserDocumentCompletedEventArgs e)
        {
            // DocumentCompleted can fire once per frame. Checking the browser's overall ReadyState
            // holds back the connected state until everything has loaded.
            if (webBrowser1.ReadyState != WebBrowserReadyState.Complete)
            {
                return;
            }

            lblStatus.Text = "Status: Connected — application loaded successfully.";
            lblSecure.Text = "●  Secure Application Session";
            lblSecure.ForeColor = Color.FromArgb(145, 235, 193);
        }

        /// <summary>
        /// Checks run in order: a null URL and any about: URL pass, a non-https URL is cancelled
        /// with a warning, and an https URL on another host is also cancelled. Only the scheme and
        /// host are checked, so any https path on ballot.example is allowed.
        /// </summary>
        private void webBrowser1_Navigating(
            object sender,
            WebBrowserNavigatingEventArgs e)
        {
            if (e.Url == null)
            {
                return;
            }

            // Lets about:blank through, which btnClose_Click loads before closing.
            if (string.Equals(e.Url.Scheme, "about", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (!string.Equals(e.Url.Scheme, "https", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;

                MessageBox.Show(
                    "Only secure application content is permitted.",
                    "TAPS Runtime",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            if (!string.Equals(e.Url.Host, "ballot.example", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;

                MessageBox.Show(
                    "Navigation outside ballot.example is not permitted.",
                    "TAPS Runtime",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private void webBrowser1_NewWindow(
            object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            // Every new-window request is refused, whatever its URL.
            e.Cancel = true;

            MessageBox.Show(
                "Opening a new browser window is not permitted.",
                "TAPS Runtime",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Reruns the full check on _tapsUri, so a valid URI reloads the fixed page and puts
            // the labels back into the connecting state, while an invalid one shows the error
            // again.
            Form1_Load(sender, e);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            lblStatus.Text = "Status: Session closed.";
            lblSecure.Text = "●  Session Closed";
            lblSecure.ForeColor = Color.FromArgb(255, 190, 190);

            // Blanks the page before closing; the about: scheme passes the Navigating checks.
            webBrowser1.Navigate("about:blank");
            Close();
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            PositionResponsiveControls();
        }

        /// <summary>
        /// Right-aligns controls from each panel's current client width. For example, with an
        /// address bar 1200 wide, btnRefresh.Left becomes 1200 - 92 - 16 = 1092, and the text box
        /// width becomes 1092 - 55 - 12 = 1025. The null checks let this run before every panel has
        /// been built.
        /// </summary>
        private void PositionResponsiveControls()
        {
            if (pnlHeader != null && lblSecure != null)
            {
                // For example, a header 1200 wide with a label 180 wide gives Left = 1200 - 180 -
                // 20 = 1000.
                lblSecure.Left = pnlHeader.ClientSize.Width - lblSecure.Width - 20;
                lblSecure.Top = 20;
            }

            if (pnlAddressBar != null)
            {
                btnRefresh.Left = pnlAddressBar.ClientSize.Width - btnRefresh.Width - 16;
                btnRefresh.Top = 14;
                txtTapsUri.Width = btnRefresh.Left - txtTapsUri.Left - 12;
            }

            if (pnlStatusBar != null)
            {
                btnClose.Left = pnlStatusBar.ClientSize.Width - btnClose.Width - 16;
                btnClose.Top = 9;
            }
        }

        /// <summary>
        /// Marks the session as failed and shows a modal error. The browser is not touched, so any
        /// page already loaded stays visible.
        /// </summary>
        private void ShowError(string message)
        {
            lblStatus.Text = "Status: Error";
            lblSecure.Text = "●  Session Not Established";
            lblSecure.ForeColor = Color.FromArgb(255, 190, 190);

            MessageBox.Show(
                message,
                "TAPS Runtime",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// Frees the two bitmaps made by LoadTapsIcon and the browser, then lets the base Form
        /// dispose the remaining controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (picHeaderIcon != null && picHeaderIcon.Image != null)
                {
                    picHeaderIcon.Image.Dispose();
                }

                if (picUriIcon != null && picUriIcon.Image != null)
                {
                    picUriIcon.Image.Dispose();
                }

                if (webBrowser1 != null)
                {
                    webBrowser1.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
