/*
 * Lets any code post a named notice that reaches OnDoNotify subscribers as a queued delegate.
 * Before an Engine instance exists, notices wait in EarlyNotices; after that they go to the
 * engine's ThreadedEvents.
 */
namespace Mist
{
    public static class DebugEx
    {
        public delegate void DoNotifyFn(string name, string message, NotifyMode mode);
        public static event DoNotifyFn OnDoNotify;
        internal static ThreadedDelegateExecutor EarlyNotices = new ThreadedDelegateExecutor();

        public static void DoNotify(string name, string message, NotifyMode mode = NotifyMode.ShowToUsers)
        {
            (Engine.Instance?.ThreadedEvents ?? EarlyNotices).QueueThreadedDelegate(() =>
            {
                OnDoNotify?.Invoke(name, message, mode);
            });
        }
    }
}
