using System;
using System.Threading;
using Foundation;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ThreadManager
    {
        private static readonly NSObject mainThreadInvoker = new NSObject();

        public static void Invoke(Action action)
        {
            mainThreadInvoker.InvokeOnMainThread(action);
        }

        public static bool InvokeAndReturn(Func<bool> function)
        {
            bool result = false;
            Invoke(() => result = function());
            return result;
        }

        public static void ExecuteInBackground(Action<object> action)
        {
            ThreadPool.QueueUserWorkItem(state => action(state));
        }

        public static void Push(Action action, int delaySeconds)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                mainThreadInvoker.BeginInvokeOnMainThread(action);
            }, null, delaySeconds * 1000, Timeout.Infinite);
        }
    }
}
