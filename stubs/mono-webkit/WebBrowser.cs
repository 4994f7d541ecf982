// Stand-in for the browser engine that Mono's WebBrowser loads when MONO_BROWSER_ENGINE=webkit.
// It draws and fetches nothing: Go(url) only reports the page as started, then committed and
// finished, so the control raises Navigating, Navigated and DocumentCompleted as with a real
// engine.
using System;
using System.Threading;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events that a page would raise; this stand-in has none

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private bool _shutDown;

        public bool Initialized { get; private set; }
        public IWindow Window { get { return null; } }
        public IDocument Document { get { return null; } }
        public bool Offline { get; set; }
        public INavigation Navigation { get { return this; } }

        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 0; } }

        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;

        /// <summary>Mono's WebBrowser wires its events only when this returns true.</summary>
        public bool Load(IntPtr handle, int width, int height)
        {
            Initialized = true;
            return true;
        }

        /// <summary>Drops a report still pending, so a disposed control completes nothing.</summary>
        public void Shutdown()
        {
            _shutDown = true;
        }

        /// <summary>
        /// Starts the page at once and completes it from the calling thread's message loop, after
        /// Navigate has returned.
        /// </summary>
        public void Go(string url)
        {
            LoadStarted?.Invoke(this, new LoadStartedEventArgs(url, null));

            SynchronizationContext.Current.Post(state =>
            {
                if (_shutDown)
                {
                    return;
                }

                LoadCommited?.Invoke(this, new LoadCommitedEventArgs(url));
                LoadFinished?.Invoke(this, new LoadFinishedEventArgs(url));
            }, null);
        }

        public void Go(string url, LoadFlags flags)
        {
            Go(url);
        }

        // Mono calls Refresh, and so Reload, whenever a modal message box disables the form; a
        // reload there would raise Navigating again and again, so these do nothing.
        public void Reload() { }
        public void Reload(ReloadOption option) { }
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public void Home() { }
        public void Stop() { }
        public void Go(int index) { }
        public void Go(int index, bool relative) { }

        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void Render(byte[] data) { }
        public void Render(string html) { }
        public void Render(string html, string uri, string contentType) { }
        public void ExecuteScript(string script) { }
    }
}
