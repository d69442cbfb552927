// A stand-in for CefSharp 63's WinForms browser (an embedded Chromium, which can't be had here), with only the members this project calls.
using System;
using System.Threading;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    /// <summary>
    /// A blank WinForms control that keeps the last page given to it. No browser process runs
    /// behind it: nothing is drawn and no script runs.
    /// </summary>
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private volatile string page = string.Empty;

        public ChromiumWebBrowser()
        {
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public IKeyboardHandler KeyboardHandler { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public IFindHandler FindHandler { get; set; }

        /// <summary>
        /// True from creation on: there is no browser process to wait for.
        /// </summary>
        public bool IsBrowserInitialized
        {
            get { return true; }
        }

        /// <summary>
        /// Null: there is no browser process.
        /// </summary>
        public IBrowser GetBrowser()
        {
            return null;
        }

        /// <summary>
        /// Accepted; no script runs here, so nothing ever calls the object.
        /// </summary>
        public void RegisterJsObject(string name, object objectToBind, BindingOptions options = null)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
        }

        internal string Page
        {
            get { return page; }
        }

        /// <summary>
        /// Keeps the page, then raises FrameLoadEnd from a thread-pool thread, as CEF raises it
        /// from its own thread. When the caller has a synchronization context (the UI thread),
        /// the raise waits until the caller's current work is done, so a handler attached right
        /// after the load still gets it.
        /// </summary>
        internal bool LoadPage(string html)
        {
            page = html ?? string.Empty;
            WaitCallback raise = state =>
            {
                var handler = FrameLoadEnd;
                if (handler != null)
                {
                    handler(this, new FrameLoadEndEventArgs());
                }
            };
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(state => ThreadPool.QueueUserWorkItem(raise), null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(raise);
            }
            return true;
        }
    }
}
