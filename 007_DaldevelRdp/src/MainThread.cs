/*
 * Runs delegates on the Apple main thread through NSRunLoop.Main, and calls them inline when the
 * caller is already on that thread. The InvokeOnMainThread(Action) form blocks until the work has
 * run, and BeginInvokeOnMainThread only queues it. The async forms queue the work and return a
 * task that the queued callback completes with the result or the exception.
 */
using System;
using System.Threading.Tasks;
using Foundation;

namespace Daldevel.Rdp
{
    public static class MainThread
    {
        /// <summary>
        /// Blocks until the factory has run on the main thread, which is why the captured value is
        /// already set when this returns.
        /// </summary>
        internal static T InvokeOnMainThread<T>(Func<T> factory)
        {
            T value = default(T);
            NSRunLoop.Main.InvokeOnMainThread(() => { value = factory(); });
            return value;
        }
        
        public static bool IsMainThread => NSThread.Current.IsMainThread;
	    
        public static void InvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                NSRunLoop.Main.InvokeOnMainThread(() => { action(); });
            }
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                NSRunLoop.Main.BeginInvokeOnMainThread(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            if (IsMainThread)
            {
                action();
                return Task.CompletedTask;
            }
            
            var tcs = new TaskCompletionSource<bool>();

            // Exceptions are caught inside the queued callback and stored in the task, so they
            // reach the awaiting caller rather than the run loop.
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });

            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                return Task.FromResult(func());
            }
            
            var tcs = new TaskCompletionSource<T>();

            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    T result = func();
                    tcs.TrySetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// On the main thread the task from funcTask is returned directly, so an exception funcTask
        /// throws before returning a task reaches the caller at once.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (IsMainThread)
            {
                return funcTask();
            }
            
            var tcs = new TaskCompletionSource<object>();

            // The async lambda runs as an Action that nothing awaits. Its try block is the only
            // way errors reach the returned task, and ConfigureAwait(false) lets completion run
            // off the main thread.
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask().ConfigureAwait(false);
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (IsMainThread)
            {
                return funcTask();
            }
            
            var tcs = new TaskCompletionSource<T>();

            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var result = await funcTask().ConfigureAwait(false);
                    tcs.SetResult(result);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            return tcs.Task;
        }

        public static async Task<System.Threading.SynchronizationContext> GetMainThreadSynchronizationContextAsync()
        {
            System.Threading.SynchronizationContext ret = null;
            // The result is null when the main thread has no synchronization context installed.
            await InvokeOnMainThreadAsync(() => ret = System.Threading.SynchronizationContext.Current).ConfigureAwait(false);
            return ret;
        }
    }
}
