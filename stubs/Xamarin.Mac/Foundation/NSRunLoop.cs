// Stand-in for Xamarin.Mac's Foundation.NSRunLoop: the main run loop is a queue of actions, run by the thread that
// calls Run (that thread is then the main thread).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Foundation
{
    public class NSRunLoop : NSObject
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public static NSRunLoop Main { get; } = new NSRunLoop();

        internal static Thread MainThread { get; private set; }

        /// <summary>
        /// Runs queued actions on the calling thread until Stop.
        /// </summary>
        public void Run()
        {
            MainThread = Thread.CurrentThread;

            foreach (var action in queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        public void Stop() => Invoke(() => queue.CompleteAdding(), wait: false);

        internal void Invoke(Action action, bool wait)
        {
            if (Thread.CurrentThread == MainThread)
            {
                action();
                return;
            }

            if (!wait)
            {
                queue.Add(action);
                return;
            }

            Exception error = null;
            using var done = new ManualResetEventSlim();
            queue.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();

            if (error != null)
            {
                throw error;
            }
        }
    }
}
