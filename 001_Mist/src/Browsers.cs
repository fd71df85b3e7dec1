/*
 * Owns CEF for the whole engine: OneTimeInitialize starts it with off-screen rendering and
 * BrowserProcessHandler, and Destroy shuts it down. Each Browser calls OneTimeInitialize before
 * creating its page, and the Cef.IsInitialized check makes repeat calls return immediately.
 */
using CefSharp;
using System;

namespace Mist
{
    public class Browsers : EngineComponent
    {
        public void OneTimeInitialize()
        {
            if (Cef.IsInitialized)
                return;

            var settings = new CefSharp.CefSettings
            {
                // Setup the cache path, allow persistent sessions on disk
                CachePath = "cache",
                PersistSessionCookies = true,
            };

            // Small performance improvements
            settings.SetOffScreenRenderingBestPerformanceArgs();
            settings.WindowlessRenderingEnabled = true;

            // Both settings come from one local so they always stay opposite; with the value true,
            // the external message pump is off.
            bool multiThreadedMessageLoop = true;
            settings.MultiThreadedMessageLoop = multiThreadedMessageLoop;
            settings.ExternalMessagePump = !multiThreadedMessageLoop;

            settings.FocusedNodeChangedEnabled = true;

            // A failed start throws, which stops the first Browser's initialization.
            if (Cef.Initialize(settings, true, new BrowserProcessHandler()) == false)
                throw new Exception("Unable to Initialize Cef");
        }

        public override void Destroy()
        {
            base.Destroy();
            Cef.Shutdown();
        }
    }
}
