/*
 * An off-screen Chromium browser that raises CEF's cursor changes as a CursorChanged event, by
 * implementing IRenderWebBrowser.SetCursor explicitly.
 */
using CefSharp;
using CefSharp.Internals;
using CefSharp.OffScreen;
using System;

namespace Mist
{
    public class ChromiumWebBrowserWithCursor : ChromiumWebBrowser, IRenderWebBrowser
    {
        public event EventHandler<CefCursorType> CursorChanged;
        /// <summary>
        /// The native handle is ignored; only the cursor kind is passed on, and nothing happens
        /// when there are no subscribers.
        /// </summary>
        void IRenderWebBrowser.SetCursor(IntPtr handle, CefCursorType type)
        {
            if (CursorChanged != null)
                CursorChanged(this, type);
        }

        public ChromiumWebBrowserWithCursor(string address = "", BrowserSettings browserSettings = null, RequestContext requestContext = null, bool automaticallyCreateBrowser = true)
            : base(address, browserSettings, requestContext, automaticallyCreateBrowser)
        {
        }
    }
}
