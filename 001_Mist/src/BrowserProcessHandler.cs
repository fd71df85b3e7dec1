/*
 * Handles CEF browser-process callbacks. Once the global context exists, it configures cookie
 * storage and a plugin preference. It also clamps requested message-pump delays before passing
 * them to an overridable hook whose base version does nothing.
 */
using CefSharp;
using System;

namespace Mist
{
    public class BrowserProcessHandler : IBrowserProcessHandler, IDisposable
    {
        /// <summary>
        /// Integer division gives 16 milliseconds.
        /// </summary>
        protected const int MaxTimerDelay = 1000 / 60;

        void IBrowserProcessHandler.OnContextInitialized()
        {
            ICookieManager cookie = Cef.GetGlobalCookieManager();
            cookie.SetStoragePath("cookies", true);
            cookie.SetSupportedSchemes(new string[] { "custom" });

            using (var globalContext = Cef.GetGlobalRequestContext())
            {
                string error;
                globalContext.SetPreference("webkit.webprefs.plugins_enabled", true, out error);
            }
        }

        void IBrowserProcessHandler.OnScheduleMessagePumpWork(long delay)
        {
            // For example, a requested delay of 40 is passed on as 16; shorter delays pass through
            // unchanged.
            if (delay > MaxTimerDelay) delay = MaxTimerDelay;
            OnScheduleMessagePumpWork((int)delay);
        }

        // To be overriden in the derrived class
        protected virtual void OnScheduleMessagePumpWork(int delay)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
