// Stand-in for Xamarin.Mac's Foundation.NSRunLoop: the main run loop is a queue of actions that the thread which runs
// it (from then on the main thread) executes in order, until it is stopped. While no loop runs, an action that must run
// on the main thread runs on the calling thread. Its SynchronizationContext posts to the queue.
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

        public NSRunLoop()
        {
            SynchronizationContext = new RunLoopSynchronizationContext(this);
        }

        public static NSRunLoop Main { get; } = new NSRunLoop();

        public SynchronizationContext SynchronizationContext { get; }

        internal static Thread MainThread { get; private set; }

        public bool IsRunning => thread != null;

        public bool IsCurrentThread => thread == Thread.CurrentThread;

        public void Run()
        {
            thread = Thread.CurrentThread;
            MainThread = thread;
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

        internal void Invoke(Action action, bool wait)
        {
            if (wait)
            {
                Invoke(action);
            }
            else if (Thread.CurrentThread == MainThread)
            {
                action();
            }
            else
            {
                Post(action);
            }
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

        private sealed class RunLoopSynchronizationContext : SynchronizationContext
        {
            private readonly NSRunLoop loop;

            public RunLoopSynchronizationContext(NSRunLoop loop)
            {
                this.loop = loop;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                loop.Post(() => callback(state));
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                loop.Invoke(() => callback(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
