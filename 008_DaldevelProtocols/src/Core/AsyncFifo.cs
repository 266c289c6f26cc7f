/*
 * Makes a queue whose items can be awaited. A semaphore counts the items in the queue. Enqueue
 * adds an item and then releases one count, and every removal takes one count back. So a pending
 * DequeueAsync or DequeueLastAsync wakes only once something has been queued.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core
{
    internal class AsyncFifo<T>
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(0);
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();

        public int Count => this.queue.Count;

        public bool IsEmpty => this.queue.IsEmpty;

        /// <summary>
        /// Removes everything without waiting. Wait(0) takes one count for each removed item, so
        /// the semaphore keeps matching the queue length.
        /// </summary>
        public T[] DequeAll()
        {
            var result = new List<T>();
            while (this.queue.TryDequeue(out var value))
            {
                result.Add(value);
                this.semaphore.Wait(0);
            }

            return result.ToArray();
        }

        public void Enqueue(T value)
        {
            this.queue.Enqueue(value);
            this.semaphore.Release();
        }

        public async Task<T> DequeueAsync(CancellationToken cancellationToken)
        {
            await this.semaphore.WaitAsync(cancellationToken);
            this.queue.TryDequeue(out var value);
            return value;
        }

        /// <summary>
        /// Waits for one item, then drains the rest and keeps the newest. With A, B and C queued it
        /// returns C and takes all three counts.
        /// </summary>
        public async Task<T> DequeueLastAsync(CancellationToken cancellationToken)
        {
            await this.semaphore.WaitAsync(cancellationToken);

            this.queue.TryDequeue(out var value);

            while (this.queue.TryDequeue(out var nextValue))
            {
                value = nextValue;
                this.semaphore.Wait(0);
            }

            return value;
        }
    }
}
