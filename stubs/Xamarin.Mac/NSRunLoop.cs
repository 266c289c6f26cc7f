// Stand-in for Xamarin.Mac's Foundation.NSRunLoop: the main run loop is a queue of actions that the thread which runs
// it (the program's main thread) executes in order, until it is stopped. While no loop runs, an action that must run
// on the main thread runs on the calling thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Foundation
{
    public class NSRunLoop : NSObject
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private volatile Thread thread;
        private volatile bool stopped;

        public static NSRunLoop Main { get; } = new NSRunLoop();

        public bool IsRunning => thread != null;

        public bool IsCurrentThread => thread == Thread.CurrentThread;

        public void Run()
        {
            thread = Thread.CurrentThread;
            stopped = false;
            try
            {
                while (!stopped)
                {
                    if (queue.TryTake(out Action action, Timeout.Infinite))
                    {
                        action();
                    }
                }
            }
            finally
            {
                thread = null;
            }
        }

        public void Stop()
        {
            Post(() => stopped = true);
        }

        internal void Post(Action action)
        {
            queue.Add(action);
        }

        internal void Invoke(Action action)
        {
            if (!IsRunning || IsCurrentThread)
            {
                action();
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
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
            }

            if (error != null)
            {
                throw error;
            }
        }
    }
}
