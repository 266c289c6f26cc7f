/*
 * A TaskScheduler that runs queued tasks on thread-pool threads with at most a fixed number of
 * worker loops at once. QueueTask appends under a lock and starts a new worker only while fewer
 * than the maximum are active. Each worker drains the queue in FIFO order and retires when it
 * finds the queue empty. Inline execution is allowed only on a thread that is already running a
 * worker, so running a task inline never raises concurrency above the cap.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Per-thread flag that is true only while this thread is inside a worker loop;
        /// TryExecuteTaskInline relies on it.
        /// </summary>
        [ThreadStatic]
        private static bool _currentThreadIsProcessingItems;

        private readonly int _maxDegreeOfParallelism;
        /// <summary>
        /// Number of worker loops started but not yet retired. It is read and written only while
        /// holding the _tasks lock.
        /// </summary>
        private int _delegatesQueuedOrRunning;
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            // A limit below 1 could never run anything, so it is rejected.
            if (maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        protected sealed override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);

                if (_delegatesQueuedOrRunning < _maxDegreeOfParallelism)
                {
                    ++_delegatesQueuedOrRunning;
                    NotifyThreadPoolOfPendingWork();
                }
            }
        }

        private void NotifyThreadPoolOfPendingWork()
        {
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                _currentThreadIsProcessingItems = true;
                try
                {
                    while (true)
                    {
                        Task item;
                        lock (_tasks)
                        {
                            if (_tasks.Count == 0)
                            {
                                // The decrement happens in the same lock as the empty check. A
                                // concurrent QueueTask therefore either sees this worker still
                                // counted while its task is already queued for it, or sees the
                                // slot free and starts a new worker; a queued task is never
                                // stranded.
                                --_delegatesQueuedOrRunning;
                                break;
                            }

                            item = _tasks.First.Value;
                            _tasks.RemoveFirst();
                        }

                        base.TryExecuteTask(item);
                    }
                }
                finally { _currentThreadIsProcessingItems = false; }
            }, null);
        }

        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!_currentThreadIsProcessingItems) return false;

            // A task that was already queued must first be removed from the list, or a worker
            // could run it a second time.
            if (taskWasPreviouslyQueued)
                return TryDequeue(task) && base.TryExecuteTask(task);
            else
                return base.TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (_tasks) return _tasks.Remove(task);
        }

        public sealed override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            var lockTaken = false;
            try
            {
                // This is intended for debuggers. If the lock is busy, NotSupportedException tells
                // the caller that no snapshot is available.
                Monitor.TryEnter(_tasks, ref lockTaken);
                if (lockTaken) return _tasks;
                else throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(_tasks);
            }
        }
    }
}
